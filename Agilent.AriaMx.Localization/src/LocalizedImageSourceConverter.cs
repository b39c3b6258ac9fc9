using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;

namespace Agilent.AriaMx.Localization
{
    /// <summary>
    /// Puts the bound value in place of each "(version)" in the path parameter. For example,
    /// "img_(version).png" with the value "2" gives "img_2.png". A null value removes the
    /// placeholder.
    /// </summary>
    public class LocalizedImageSourceConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        // Value is the image source reosource path that will be modified by the ConvertParameter
        // TargetType should be BitmapSource (any kind of image)
        public object Convert(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // replace the "(version)" placeholder in the path passed as parameter with the bound value
            return ((string)parameter).Replace("(version)", (string)values);
        }
      
        /// <summary>
        /// This converter supports one-way use only. A binding that writes back throws here.
        /// </summary>
        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
