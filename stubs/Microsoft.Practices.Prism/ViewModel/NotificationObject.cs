// A stand-in for the Prism 4 view-model base, written for this project: only the members the code calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.Practices.Prism.ViewModel
{
    /// <summary>
    /// Base class that raises <see cref="INotifyPropertyChanged.PropertyChanged"/>. Every raising form
    /// goes through the string form, which derived classes may override.
    /// </summary>
    [Serializable]
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for each named property in turn.
        /// </summary>
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property named by the expression (e.g. <c>() => Name</c>).
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(PropertySupport.ExtractPropertyName(propertyExpression));
        }
    }

    /// <summary>
    /// Helpers for property expressions.
    /// </summary>
    public static class PropertySupport
    {
        /// <summary>
        /// Returns the name of the property that the expression's body reads.
        /// </summary>
        /// <exception cref="ArgumentNullException">The expression is null.</exception>
        /// <exception cref="ArgumentException">The body is not a property access.</exception>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }
            MemberExpression member = propertyExpression.Body as MemberExpression;
            PropertyInfo property = member == null ? null : member.Member as PropertyInfo;
            if (property == null)
            {
                throw new ArgumentException("The expression is not a property access.", "propertyExpression");
            }
            return property.Name;
        }
    }
}
