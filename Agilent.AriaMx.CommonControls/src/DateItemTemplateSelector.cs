/*
 * Chooses the date-column template for a tree item by its type: snapshot nodes get the snapshot
 * date template and any other non-null item gets the blank one, both looked up as resources from
 * the container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.CommonControls
{
    public class DateItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if (element != null && item != null)
            {
                if (item is SnapshotNode)
                {
                    return element.FindResource("SnapshotDateTimeDataTemplate") as DataTemplate;
                }
                else
                {
                    return element.FindResource("BlankDateTimeDataTemplate") as DataTemplate;
                }
            }
            // A null item, or a container that is not a FrameworkElement, yields no template.
            return null;
        }
    }
}
