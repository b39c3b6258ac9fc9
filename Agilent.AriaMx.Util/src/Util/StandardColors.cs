using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// Access to standard colors.
    /// </summary>
    public class StandardColors
    {
        #region Methods - public

        /// <summary>
        /// Return an iterator to all standard colors.
        /// </summary>
        /// <returns>An iterator to all standard colors.</returns>
        public static IEnumerable<string> GetStandardColorNames()
        {
            // Reflection lists every public static property of the WPF Colors class, so each name
            // is one that Colors can resolve.
            PropertyInfo[] info = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static);
            foreach (var property in info)
            {
                yield return property.Name;
            }
        }

        #endregion // Methods - public

        #region Fields

        /// <summary>
        /// This holds the lazy iterator, not a list, so reflection runs again on every enumeration
        /// of ColorNames.
        /// </summary>
        private static IEnumerable<string> colors = GetStandardColorNames();

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Return an iterator of names of all standard colors.
        /// </summary>
        public static IEnumerable<string> ColorNames
        {
            get { return colors; }
        }

        #endregion // Properties
    }
}
