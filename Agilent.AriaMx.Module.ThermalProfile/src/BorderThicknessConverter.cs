/*
 * Picks the border Thickness of a segment in a multi-binding from three values: two flags that
 * must parse as Boolean and an ItemControlIndexer position. The only item and the last item get a
 * full one-unit border. The first item and every other item get the same border with the right
 * edge left off.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class BorderThicknessConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Methods

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            Thickness thickness;
            // whether the current segment is selected
            bool isSelected = false;
            // whether the control is in mini mode
            bool isMiniMode = false;

            // Fewer than three bound values, or a flag whose text Boolean.TryParse rejects, yields
            // UnsetValue, so the binding uses its fallback or default value instead.
            if (values.Length < 3)
            {
                return DependencyProperty.UnsetValue;
            }

            if (!Boolean.TryParse(values[0].ToString(), out isSelected))
            {
                return DependencyProperty.UnsetValue;
            }
            if (!Boolean.TryParse(values[1].ToString(), out isMiniMode))
            {
                return DependencyProperty.UnsetValue;
            }

            // The third value must already be an ItemControlIndexer, because the direct cast
            // throws for any other type.
            var itemIndex = (ItemControlIndexer)values[2];
            if (itemIndex == ItemControlIndexer.OnlyOne)
            {
                thickness = new Thickness(1, 1, 1, 1);
            }
            else if (itemIndex == ItemControlIndexer.First)
            {
                thickness = new Thickness(1, 1, 0, 1);
            }
            else if (itemIndex == ItemControlIndexer.Last)
            {
                thickness = new Thickness(1, 1, 1, 1);
            }
            else
            {
                thickness = new Thickness(1, 1, 0, 1);
            }

            return thickness;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IMultiValueConverter Methods
    }
}
