using System;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// Simple 1D Range:  start -> end
    /// </summary>
    public class Range
    {
        #region Constructors

        /// <summary>
        /// Range
        /// </summary>
        public Range (int start, int end)
        {
            // No check that start <= end; an empty or reversed range is stored as given, and
            // Invert treats a reversed span as empty.
            Start = start;
            End = end;
        }
        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Start
        /// </summary>
        public int Start
        {
            get;
            set;
        }

        /// <summary>
        /// End
        /// </summary>
        public int End
        {
            get;
            set;
        }

        #endregion // Properties

        #region Overrides
        /// <summary>
        /// Get Hash Code.
        /// </summary>
        /// <returns>The Hash Code</returns>
        public override int GetHashCode()
        {
            // Range is mutable and compared by value, so it must not be used as a dictionary key
            // or in a hash set; this throws to make such use fail at once.
            throw new NotSupportedException(); // Equals() is supported, GetHashCode() is not.
        }

        /// <summary>
        /// Returns true whether 'obj' equals this Range.
        /// </summary>
        /// <param name="obj">Object to compare to this</param>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The "as" cast also rejects subclasses' unrelated types; two Ranges are equal only
            // when both Start and End match.
            Range range = obj as Range;
            if (range == null)
            {
                return false;
            }

            // At this point, 'range' is of type 'Range' and is not null.
            bool eq = (Start == range.Start)
                      && (End == range.End);
            return eq;
        }

        /// <summary>
        /// To String
        /// </summary>
        /// <returns>String value</returns>
        public override string ToString()
        {
            // Formats as "<start=3,end=7>"; the format has no culture-dependent parts since both
            // values are ints.
            return "<"
                     + "start="
                     + Start
                     + ","
                     + "end="
                     + End
                     + ">";
        }
        #endregion // Overrides
    }
}
