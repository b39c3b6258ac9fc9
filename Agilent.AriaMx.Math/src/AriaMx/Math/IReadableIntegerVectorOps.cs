/*
 * Equality and text formatting for IReadableIntegerVector, matching the double versions. Equality
 * needs both to be null, or the same length with identical values. ToString appends each value and
 * lets StringOps decide where delimiters and line breaks go.
 */
using System;
using System.Linq;
using System.Text;
using Agilent.AriaMx.Util;
namespace Agilent.AriaMx.Math
{
    public static class IReadableIntegerVectorOps
    {
		public static bool Equals(IReadableIntegerVector vector1, IReadableIntegerVector vector2)
		{
			if (vector1 == null && vector2 == null)
			{
				return true;
			}

			if (vector1 == null != (vector2 == null))
			{
				return false;
			}

			// A length mismatch ends the check before any element is read.
			if (vector1.Length != vector2.Length)
			{
				return false;
			}

			int length = vector1.Length;
			if (vector1 != null && vector2 != null)
			{
				for (int i = 0; i < length; i++)
				{
					if (vector1[i] != vector2[i])
					{
						return false;
					}
				}
			}

			return true;
		}

		public static string ToString(IReadableIntegerVector vector)
        {
            // Defaults to a stride of -1 and a comma delimiter.
            return ToString(vector, -1, ",");
        }

		public static string ToString(IReadableIntegerVector vector, int scanlineStride, string delimiter)
        {
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < vector.Length; i++)
            {
				sb.Append(vector[i]);
				
				if (StringOps.NeedDelimiter(i, vector.Length))
                {
                    sb.Append(delimiter);
                }


				if (StringOps.NeedNewline(scanlineStride, delimiter, i))
                {
                    sb.Append("\n");
                }
            }

            return sb.ToString();
        }
    }
}
