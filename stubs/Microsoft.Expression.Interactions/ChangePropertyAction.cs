// A stand-in for the Microsoft.Expression.Interactions action library, written for this project:
// the action that sets a property of a named element.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>
    /// Sets the property named by PropertyName, on the element named by TargetName (or on the
    /// trigger's element when no name is given), to Value; a text value is converted to the
    /// property's type (e.g. "True" to a bool).
    /// </summary>
    public class ChangePropertyAction : TriggerAction<FrameworkElement>
    {
        /// <summary>
        /// The TargetName property.
        /// </summary>
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.Register(
            "TargetName", typeof(string), typeof(ChangePropertyAction), new PropertyMetadata(null));

        /// <summary>
        /// The PropertyName property.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
            "PropertyName", typeof(string), typeof(ChangePropertyAction), new PropertyMetadata(null));

        /// <summary>
        /// The Value property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(ChangePropertyAction), new PropertyMetadata(null));

        /// <summary>
        /// The name, in the element's name scope, of the element to change.
        /// </summary>
        public string TargetName
        {
            get { return (string)GetValue(TargetNameProperty); }
            set { SetValue(TargetNameProperty, value); }
        }

        /// <summary>
        /// The name of the property to set.
        /// </summary>
        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        /// <summary>
        /// The value to set.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            object target = string.IsNullOrEmpty(TargetName) ? AssociatedObject : AssociatedObject.FindName(TargetName);
            if (target == null)
            {
                throw new InvalidOperationException(string.Format("No element named {0} was found.", TargetName));
            }
            PropertyInfo property = target.GetType().GetProperty(PropertyName);
            if (property == null)
            {
                throw new ArgumentException(string.Format("{0} has no property named {1}.", target.GetType().Name, PropertyName));
            }
            object value = Value;
            if (value is string && property.PropertyType != typeof(string) && property.PropertyType != typeof(object))
            {
                value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
            property.SetValue(target, value, null);
        }
    }
}
