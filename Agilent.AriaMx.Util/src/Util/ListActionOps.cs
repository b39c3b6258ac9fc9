using System.Collections.Generic;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// Runs a delegate once for each index of a list.
    /// </summary>
    public class ListActionOps
    {
        /// <summary>
        /// Delegate used by ListAction to perform some action on each element
        /// of the list specified.  Typically this will represent a method with
        /// a set of statements that initialize or manipulate the data in the
        /// appropriate list.
        /// 
        /// Only the simplest cases are supported (void => void).
        /// </summary>
        public delegate void ListElementAction<T>(List<T> list, int i);

        /// <summary>
        /// Encapsulates logic to traverse an array and make calls to a provided
        /// ListElementInitializer.
        /// </summary>
        /// <typeparam name="T">Type of list elements.</typeparam>
        /// <param name="list">System.Collections.Generic.List to operate on.</param>
        /// <param name="elementInitializer">ListElementInitializer to invoke to modify or action on each list element.</param>
        public static void ListAction<T>(List<T> list, ListElementAction<T> elementInitializer)
        {
            for (int i = 0 ; i < list.Count ; i++)
            {
                // The delegate gets the list and the index, so it can replace elements in place.
                // The count is read on every pass, so adding elements extends the loop.
                elementInitializer(list, i) ;
            }
        }
    }
}
