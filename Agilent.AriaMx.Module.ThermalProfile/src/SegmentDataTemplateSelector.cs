/*
 * Chooses the data template for a segment item: the NewSegmentTemplate resource for a new segment,
 * otherwise SegmentTemplate. It returns null for items that are not SegmentViewModel or containers
 * that are not FrameworkElement.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    using System.Windows;
    using System.Windows.Controls;

    public class SegmentDataTemplateSelector:DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, DependencyObject container)
        { 
            var segmentViewModel = item as SegmentViewModel;
            var element = container as FrameworkElement;

            if (segmentViewModel != null && element != null)
            {
                // evaluate (return) the corresponding template depending on the type
                if (segmentViewModel.IsNewSegment)
                {
                    // FindResource searches upward from the container and throws if the key is not
                    // found.
                    return element.FindResource("NewSegmentTemplate") as DataTemplate;
                }
                else
                {
                    return element.FindResource("SegmentTemplate") as DataTemplate;
                }
            }

            return null;
        }
    }
}
