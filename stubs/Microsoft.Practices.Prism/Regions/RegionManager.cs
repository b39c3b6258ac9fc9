// A stand-in for the Prism 4 region manager, written for this project: only the RegionName attached property.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.codeplex.com/prism", "Microsoft.Practices.Prism.Regions")]

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Names regions in XAML. When a <see cref="ContentControl"/> gets a region name and
    /// <see cref="ViewResolver"/> is set, the control's content becomes the view it returns for that name.
    /// </summary>
    public static class RegionManager
    {
        private static Func<string, object> m_viewResolver;

        /// <summary>
        /// The attached RegionName property.
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        /// <summary>
        /// Gives the view for a region name (null when there is none); set by the start before views load.
        /// </summary>
        public static Func<string, object> ViewResolver
        {
            get { return m_viewResolver; }
            set { m_viewResolver = value; }
        }

        /// <summary>
        /// Gets the region name of an element.
        /// </summary>
        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        /// <summary>
        /// Sets the region name of an element.
        /// </summary>
        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ContentControl contentControl = d as ContentControl;
            Func<string, object> resolver = m_viewResolver;
            if (contentControl == null || resolver == null || e.NewValue == null)
            {
                return;
            }
            object view = resolver((string)e.NewValue);
            if (view != null)
            {
                contentControl.Content = view;
            }
        }
    }
}
