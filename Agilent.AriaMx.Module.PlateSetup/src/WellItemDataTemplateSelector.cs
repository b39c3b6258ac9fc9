using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// The well item data template selector.
    /// </summary>
    public class WellItemDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the zoom path data data template.
        /// </summary>
        public DataTemplate ZoomPathDataDataTemplate
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the well path data template.
        /// </summary>
        public DataTemplate WellPathDataTemplate  
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Gets or sets the well run data template.
        /// </summary>
        public DataTemplate WellRunDataTemplate  
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Selects the well item data template.
        /// </summary>
        /// <param name="item">The item's data content.</param>
        /// <param name="container">The container.</param>
        /// <returns>The template selected.</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            Well well = item as Well;
            if (well != null)
            {
                // ZoomPathData and RunData have their own templates; every other display mode uses
                // the path template.
                switch (well.DisplayMode)
                {
                    case WellDisplayMode.ZoomPathData:
                        return ZoomPathDataDataTemplate;
                    case WellDisplayMode.RunData:
                        return WellRunDataTemplate;
                    default:
                        return WellPathDataTemplate;                   
                }
            }

            // A null result for items that are not wells lets WPF fall back to its default
            // template choice.
            return null;
        }
    }
}
