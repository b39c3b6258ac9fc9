/*
 * Lets XAML elements derive a string from an inherited attached property. LocalName registers a
 * BaseName attached property whose value flows down the element tree. LocalNameExtension reads
 * BaseName from its target element once, when the markup is evaluated, and appends an optional
 * qualifier. Because a plain string is returned, later changes to BaseName are not reflected.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Agilent.AriaMx.Infrastructure
{
    public class LocalName
    {
        /// <summary>
        /// With the Inherits option, a BaseName set on a container is read by every descendant that
        /// does not set its own.
        /// </summary>
        public static readonly DependencyProperty BaseNameProperty = 
            DependencyProperty.RegisterAttached("BaseName", typeof (string), typeof (LocalName),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static string GetBaseName(FrameworkElement obj)
        {
            return (string) obj.GetValue(BaseNameProperty);
        }

        public static void SetBaseName(FrameworkElement obj, string value)
        {
            obj.SetValue(BaseNameProperty, value);
        }
    }

    public class LocalNameExtension : MarkupExtension
    {
        private string m_qualifier;

        public LocalNameExtension()
        {
        }

        public LocalNameExtension(string qualifier)
        {
            m_qualifier = qualifier;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var provideValueTarget = (IProvideValueTarget) serviceProvider.GetService(typeof (IProvideValueTarget));
            // When the target is not a dependency object, the extension returns itself instead of
            // a string.
            if (provideValueTarget.TargetObject is DependencyObject)
            {
                // The cast throws for a dependency object that is not a FrameworkElement.
                var component = (FrameworkElement) provideValueTarget.TargetObject;
                string localName = LocalName.GetBaseName(component);
                // For example, BaseName "Plate" with qualifier "Title" gives "PlateTitle". A null
                // BaseName with that qualifier gives just "Title".
                if (m_qualifier != null)
                {
                    localName += m_qualifier;
                }
                return localName;
            }
            return this;
        }
    }
}
