/*
 * Maps a FileType value to a pack URI string for a 28x28 icon image in the Agilent.AriaMx.Images
 * assembly, so an image source can be bound to a file type. Directories have a second image,
 * chosen by the converter parameter.
 */
using System;
using System.Windows.Data;
using Agilent.AriaMx.Communication;
using System.Windows;

namespace Agilent.AriaMx.Module.Communication
{
    [ValueConversion(typeof(FileType), typeof(string))]
    public class FileTypeToIconConverter:IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast requires the bound value to be a FileType.
            FileType type = (FileType)value;
            string strParameter = parameter as string;

            switch (type)
            {
                case FileType.Directory:

                    // Only directories use the parameter: the exact string "MouseOver" selects the
                    // alternate folder image, and any other parameter gives the standard one.
                    if( strParameter == "MouseOver")
                        return "/Agilent.AriaMx.Images;component/Images/Folder Icon_28x28B.png";

                    return "/Agilent.AriaMx.Images;component/Images/Folder Icon_28x28A.png";

                case FileType.ExperimentFile:
                    return "/Agilent.AriaMx.Images;component/Images/D_28x28.png";

                case FileType.TemplateFile:
                    return "/Agilent.AriaMx.Images;component/Images/T_28x28.png";

                default:
                    // Returning UnsetValue lets WPF fall back to the binding's FallbackValue or
                    // the property default instead of using a bad image path.
                    return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
