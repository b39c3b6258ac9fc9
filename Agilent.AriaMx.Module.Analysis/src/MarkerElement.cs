/*
 * WPF control with one dependency property, IsHorizontal, that defaults to false. Because it is a
 * dependency property, it can be bound or styled from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Analysis
{
    public class MarkerElement : Control
    {
        public static readonly DependencyProperty IsHorizontalProperty =
          DependencyProperty.Register("IsHorizontal", typeof(bool), typeof(MarkerElement), new PropertyMetadata(false));

        public bool IsHorizontal
        {
            get
            {
                return (bool)GetValue(IsHorizontalProperty);
            }
            set
            {
                SetValue(IsHorizontalProperty, value);
            }
        }
    }
}
