using System;
using System.Text;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// String Operations
    /// </summary>
    public class StringOps
    {
        #region Constants

        /// <summary> const
        /// </summary>
        public const string NEWLINE = "\n" ;

        #endregion // Constants


        #region Methods

        /// <summary>
        /// PrintReportService - Should this newline be added
        /// </summary>
        /// <param name="scanlineStride"></param>
        /// <param name="delimiter"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static bool NeedNewline(int scanlineStride, string delimiter, int i)
        {
            // A stride of -1 or 0 means no line breaks, and a newline delimiter already breaks
            // every line, so no extra break is added.
            if (scanlineStride == -1 || scanlineStride == 0 || delimiter.Equals(StringOps.NEWLINE))
            {
                return false; // Not applicable
            }

            if (scanlineStride == 1)
            {
                return true;
            }

            // With stride 5, breaks follow indices 4, 9, 14, so five items go on each line; the i
            // != 0 check matters only for strides below 2.
            if (i != 0 && (i + 1) % scanlineStride == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// PrintReportService - This delimiter should be added.
        /// </summary>
        /// <param name="i"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static bool NeedDelimiter(int i, int count)
        {
            // The delimiter goes between items only, so three items get two delimiters and none
            // trails the last.
            return (i < (count - 1));
        }

        /// <summary> Provide a convenient way to print 1D or 2D structures.
        /// 
        /// SCANLINESTRIDE = 1, means one new array element per line (for 1D arrays).
        /// String example (for soln program).  Note scanlineStride = 1
        /// array:
        /// -------------------
        /// 1 S~
        /// 2 S3
        /// 3 S1
        /// 4 S4
        /// 5 S2
        /// 6 S5
        /// -------------------
        /// output:
        /// -------------------
        /// 1 S~
        /// 2 S3
        /// 3 S1
        /// 4 S4
        /// 5 S2
        /// 6 S5
        /// -------------------
        ///
        /// SCANLINESTRIDE = X <newline> is used after each X.
        /// EX: 5
        /// 1 S~
        /// 2 S3
        /// 3 S1
        /// 4 S4
        /// 5 S2
        /// 6 S5
        /// -------------------
        /// output:
        /// -------------------
        /// prnt_str = 1 S~     2 S3    3 S1    4 S4    5 S2
        ///            6 S5
        /// -------------------
        ///
        /// SCANLINESTRIDE = -1 <newline> not used.
        /// String example (for soln program) Note scanlineStride = -1:
        /// -------------------
        /// 1 S~     2 S3    3 S1    4 S4    5 S2
        /// 6 S5
        /// -------------------
        /// output:
        /// -------------------
        /// prnt_str =
        /// 1 S~
        /// 2 S3
        /// 3 S1
        /// 4 S4
        /// 5 S2
        /// 6 S5
        /// -------------------
        ///
        ///
        /// A 2D example (for soln program):
        ///
        /// intArray:
        /// -------------------
        /// .\s\Selex02_8NT.5P.3gaParaLogLin_300tb3.EncSigma.sln
        /// 33   5
        /// 1 S~
        /// 2 S3
        /// 3 S1
        /// 4 S4
        /// 5 S2
        /// 6 S5
        /// 7 S2
        /// 8 S3
        /// 9 S8
        /// 10 S1
        /// 11 S4
        /// 12 S3
        /// 13 S2
        /// 14 S5
        /// 15 S3
        /// 16 S8
        /// 17 S5
        /// 18 S2
        /// 19 S4
        /// 20 S3
        /// 21 S1
        /// 22 S3
        /// 23 S8
        /// 24 S6
        /// 25 S7
        /// 26 S1
        /// 27 S4
        /// 28 S2
        /// 29 S5
        /// 30 S3
        /// 31 S8
        /// 32 S1
        /// 33 S4
        /// -------------------
        /// output file: Selex02_8NT.5P.3gaParaLogLin_300tb3.EncSigma.txt
        /// output:
        /// -------------------
        /// prnt_str = .\s\Selex02_8NT.5P.3gaParaLogLin_300tb3.Sigma0.sln
        /// 33   5
        /// 1 S~     2 S3    3 S1    4 S4    5 S2
        /// 6 S5     7 S2    8 S3    9 S8    10 S11
        /// 11 S6     12 S12    13 S1    14 S7    15 S4
        /// 16 S3     17 S2    18 S5    19 S3    20 S8
        /// 21 S5     22 S2    23 S4    24 S3    25 S1
        /// 26 S3     27 S8    28 S6    29 S10    30 S1
        /// 31 S4     32 S2    33 S5
        /// -------------------
        /// </summary>
        public static string ToString(
            object[]  array,
            int       scanlineStride,
            string    delimiter)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; ++i)
            {
                // Null elements print as "null" instead of throwing, so arrays with gaps can still
                // be shown.
                if (array[i] == null)
                {
                    sb.Append("null");
                }
                else
                {
                    sb.Append(array[i].ToString());
                }

                // The delimiter is appended before the newline, so a broken line ends with the
                // delimiter followed by "\n".
                if (NeedDelimiter(i, array.Length))
                {
                    sb.Append(delimiter);
                }

                if (NeedNewline(scanlineStride, delimiter, i))
                {
                    sb.Append("\n");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Find all occurances of 'substring' in 'input'.  Example:
        ///
        /// input = "dog"
        /// substring = "dog"
        /// returns (Range{int=0,int=2}) (in a 'Ranges' object)
        ///
        /// input = "dogblueabclitkliksdogoolklogsdogtoczztt"
        /// substring = "dog"
        /// returns (Range{int=0;int=2};Range{int=17;int=19};Range{int=34;int=36}) (in a 'Ranges' object)
        /// </summary>
        public static Ranges Find(string input, string substring)
        {
            Ranges rv = new Ranges();
            // An empty substring would match at every position and never advance, so it returns no
            // ranges.
            if (string.IsNullOrEmpty(substring))
            {
                return rv;
            }

            bool done = false;
            int index = 0;
            while (!done)
            {
                // IndexOf(System.String,System.Int32)
                // Reports the index of the first occurrence of the specified string in this instance.
                // The search starts at a specified character position.
                index = input.IndexOf(substring, index);
                bool found = (index != -1);
                if (found)
                {
                    int start = index;
                    // Ranges are inclusive: "dog" found at 17 gives 17..19.
                    int end = start + substring.Length - 1;
                    Range range = new Range(start, end);
                    rv.Add(range);
                }
                else
                {
                    done = true;
                }
                // Searching resumes after the whole match, so matches never overlap: "aaaa"
                // searched for "aa" gives 0..1 and 2..3 only.
                index += substring.Length;
            }

            return rv;
        }

        /// <summary>
        /// Returns 'input' with ALL occurrences of 'remove' removed.
        /// </summary>
        public static string Remove(string input, string remove)
        {
            Ranges find_ranges = Find(input, remove);
            // Find returns sorted, non-overlapping ranges, which is what Invert needs; an empty
            // input gives span 0..-1 and an empty result.
            Ranges not_found_ranges = find_ranges.Invert(0, input.Length - 1);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < not_found_ranges.Count; ++i)
            {
                int start = not_found_ranges[i].Start;
                int end = not_found_ranges[i].End;

                // Both ends are inclusive, so 5..6 copies two characters.
                int length = end - start + 1;
                sb.Append(input.Substring(start, length));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Removes 'remove' from 'input'.
        /// </summary>
        public static string RemoveAll(string input, string[] remove)
        {
            string rv = input;
            // Removals run in order on the text left by the previous one, so a removal can join
            // pieces into a new match for a later entry, e.g. removing "b" then "ac" from "abc"
            // leaves "".
            for (int i = 0; i < remove.Length; ++i)
            {
                rv = Remove(rv, remove[i]);
            }

            return rv;
        }

        #endregion // Methods
    }
}
