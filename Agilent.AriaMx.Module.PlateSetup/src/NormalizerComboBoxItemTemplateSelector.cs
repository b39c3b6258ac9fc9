using Agilent.AriaMx.Infrastructure;
using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Chooses the template by where the item is rendered: the closed box's selection area or the
    /// open drop-down list.
    /// </summary>
    public class NormalizerComboBoxItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Instantiation of Selected Normalizer Combo Box Item
        /// </summary>
        public DataTemplate SelectedTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Instantiation of DropDown Normalizer Combo Box Item
        /// </summary>
        public DataTemplate DropDownTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Select the type of Normalizer Combo Box.
        /// </summary>
        /// <param name="item">Normalizer Combo Box</param>
        /// <param name="container">Normalizer item</param>
        /// <returns>Normalizer ComboBox(Selected and Drop Down)</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // When no ComboBoxItem is found above the container, the item is treated as the
            // selected-item display. Otherwise it is treated as a drop-down entry.
            ComboBoxItem comboboxItem = TreeHelper.FindParent<ComboBoxItem>(container);
            if (comboboxItem == null)
            {
                return SelectedTemplate;
            }

            return DropDownTemplate;
        }
    }
}
