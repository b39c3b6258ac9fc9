/*
 * Picks a DataTemplate for each row of the flat experiment list from the depth of its tree node,
 * so levels 0, 1 and 2 each get the matching template property set in XAML.
 */
using System.Windows.Controls;
using System.Windows;

namespace Agilent.AriaMx.Infrastructure
{
    public class LevelDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Level0DataTemplate
        {
            get;
            set;
        }

        public DataTemplate Level1DataTemplate
        {
            get;
            set;
        }

        public DataTemplate Level2DataTemplate
        {
            get;
            set;
        }

        public override System.Windows.DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FlatDataInfo<ExperimentDataInfo> flatDataInfo = item as FlatDataInfo<ExperimentDataInfo>;
            if (flatDataInfo != null)
            {
                if (flatDataInfo.Link.Level == 0)
                    return Level0DataTemplate;
                else if (flatDataInfo.Link.Level == 1)
                    return Level1DataTemplate;
                else if (flatDataInfo.Link.Level == 2)
                    return Level2DataTemplate;

            }

            // Items of any other type, and nodes deeper than level 2, fall back to the base
            // selector, which returns null.
            return base.SelectTemplate(item, container);
        }
    }
}
