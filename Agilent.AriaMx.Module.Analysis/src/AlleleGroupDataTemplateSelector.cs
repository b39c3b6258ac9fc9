/*
 * Chooses a WPF data template for legend entries by comparing each entry's series target text with
 * the name of an AlleleGroup value, then looking up the matching resource from the container
 * element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

using Agilent.AriaMx.Model.Analysis;

using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    public class AlleleGroupDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var fe = container as FrameworkElement;
            // A FrameworkElement container is needed for the resource lookup; any other item type
            // or container falls through to null.
            if (fe != null && item != null && item is LegendListInfo)
            {
                var legendListInfo = item as LegendListInfo;

                // Targets are compared with enum names; for example, a target "AlleleA" selects
                // the AlleleATemplate resource, while AlleleExcluded maps to CrossTemplate.
                // TryFindResource gives null rather than throwing when a key is missing.
                if (legendListInfo.SeriesInfo.Target == AlleleGroup.AlleleA.ToString())
                    return fe.TryFindResource("AlleleATemplate") as DataTemplate;
                if (legendListInfo.SeriesInfo.Target == AlleleGroup.AlleleB.ToString())
                    return fe.TryFindResource("AlleleBTemplate") as DataTemplate;
                if (legendListInfo.SeriesInfo.Target == AlleleGroup.AlleleBoth.ToString())
                    return fe.TryFindResource("AlleleBothTemplate") as DataTemplate;
                if (legendListInfo.SeriesInfo.Target == AlleleGroup.AlleleNone.ToString())
                    return fe.TryFindResource("AlleleNoneTemplate") as DataTemplate;
                if (legendListInfo.SeriesInfo.Target == AlleleGroup.AlleleExcluded.ToString())
                    return fe.TryFindResource("CrossTemplate") as DataTemplate;
            }

            // Returning null leaves the template choice to WPF's default behaviour.
            return null;
        }
    }
}
