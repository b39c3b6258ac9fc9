using System;
using System.Text;
using System.Collections;
using System.ComponentModel;


namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Orders result rows by well label, comparing digit runs as numbers so that "A2" sorts before
    /// "A10".
    /// </summary>
    public class WellComparer : IComparer
    {
        private ListSortDirection _direction;

        public WellComparer(ListSortDirection direction)
        {
            this._direction = direction;
        }

        /// <summary>
        /// Implementing the compare functionality for
        /// WellComparer class based on well value.
        /// </summary>
        /// <param name="x"> The well to compare.</param>
        /// <param name="y"> The well to compare with.</param>
        /// <returns></returns>
        public int Compare(Object x, Object y)
        {
            // Both items must implement IResultDataRowItem. Otherwise the cast yields null and
            // reading Well throws.
            string str1 = (x as IResultDataRowItem).Well;
            string str2 = (y as IResultDataRowItem).Well;

            if (_direction == ListSortDirection.Ascending)
            {
                return GetSortableStringValue(str1).CompareTo(GetSortableStringValue(str2));
            }
            else
            {
                return GetSortableStringValue(str2).CompareTo(GetSortableStringValue(str1));
            }
        }

        /// <summary>
        ///  Introduce a sortable version of the string.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string GetSortableStringValue(string text)
        {
            StringBuilder sortable = new StringBuilder();
            StringBuilder number = new StringBuilder();

            foreach (var ch in text)
            {
                if (Char.IsDigit(ch))
                    number.Append(ch);
                else
                {
                    if (number.Length > 0)
                    {
                        // Each digit run is left-padded to four characters, so "A2" becomes
                        // "A0002" and "A10" becomes "A0010". Runs of four or more digits are left
                        // as they are.
                        sortable.Append(number.ToString().PadLeft(4, '0'));
                        number.Clear();
                    }
                    sortable.Append(ch);
                }

            }
            // A digit run at the end of the label is only added here, after the loop.
            if (number.Length > 0)
                sortable.Append(number.ToString().PadLeft(4, '0'));
            return sortable.ToString();
        }
    }
}
