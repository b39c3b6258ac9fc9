/*
 * A spin-box control that holds a nullable decimal Value between MinValue and MaxValue and offers
 * increase and decrease commands that step it by Interval. Every change of Value runs
 * OnValueChanged, which clamps it into range and sets IsIncreaseEnabled and IsDecreaseEnabled, so
 * the commands and any direct assignment share one set of bounds rules. A separate attached
 * property is set on an input element to one of that element's dependency properties. It hooks
 * PreviewKeyDown so that Enter pushes that property's binding to its source, and keys other than
 * digits, period, decimal, minus and a few editing keys are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.CommonControls
{
    public class NumericUpDown : System.Windows.Controls.Control
    {
        /// <summary>
        /// Null means no value; OnValueChanged returns early for it and leaves both enable flags as
        /// they were.
        /// </summary>
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(decimal?), typeof(NumericUpDown),
            new UIPropertyMetadata(null,
                                   OnValueChanged));

        /// <summary>
        /// Changing MaxValue or MinValue triggers no callback, so a current Value outside a new
        /// range is only clamped when Value next changes.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty
            = DependencyProperty.Register("MaxValue", typeof(decimal), typeof(NumericUpDown),
            new UIPropertyMetadata((decimal)100));

        public static readonly DependencyProperty MinValueProperty
            = DependencyProperty.Register("MinValue", typeof(decimal), typeof(NumericUpDown),
            new UIPropertyMetadata((decimal)0));

        public static readonly DependencyProperty IntervalProperty
            = DependencyProperty.Register("Interval", typeof(decimal), typeof(NumericUpDown),
            new UIPropertyMetadata((decimal)1));

        public static readonly DependencyProperty IncreaseValueCommandProperty
            = DependencyProperty.Register("IncreaseValueCommand", typeof(ICommand), typeof(NumericUpDown));

        public static readonly DependencyProperty DecreaseValueCommandProperty
            = DependencyProperty.Register("DecreaseValueCommand", typeof(ICommand), typeof(NumericUpDown));

        /// <summary>
        /// Turned off when Value reaches MaxValue and turned back on when Value changes to anything
        /// below it.
        /// </summary>
        public static readonly DependencyProperty IsIncreaseEnabledProperty
            = DependencyProperty.Register("IsIncreaseEnabled", typeof(bool), typeof(NumericUpDown),
            new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsDecreaseEnabledProperty
            = DependencyProperty.Register("IsDecreaseEnabled", typeof(bool), typeof(NumericUpDown),
            new UIPropertyMetadata(true));

        /// <summary>
        /// The attached value is itself a DependencyProperty of the element it is set on, naming
        /// the property whose binding is updated when Enter is pressed; a non-null value subscribes
        /// the key handler and clearing it unsubscribes.
        /// </summary>
        public static readonly DependencyProperty UpdatePropertySourceWhenEnterPressedProperty =
            DependencyProperty.RegisterAttached("UpdatePropertySourceWhenEnterPressed", typeof(DependencyProperty),
            typeof(NumericUpDown), new PropertyMetadata(null, OnUpdatePropertySourceWhenEnterPressedPropertyChanged));

        public decimal Interval
        {
            get { return (decimal)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value);}
        }

        public decimal MaxValue
        {
            get { return (decimal)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public decimal MinValue
        {
            get { return (decimal)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public ICommand IncreaseValueCommand
        {
            get { return (ICommand)GetValue(IncreaseValueCommandProperty); }
            set { SetValue(IncreaseValueCommandProperty, value); }
        }

        public ICommand DecreaseValueCommand
        {
            get { return (ICommand)GetValue(DecreaseValueCommandProperty); }
            set { SetValue(DecreaseValueCommandProperty, value); }
        }

        public bool IsIncreaseEnabled
        {
            get { return (bool)GetValue(IsIncreaseEnabledProperty); }
            set { SetValue(IsIncreaseEnabledProperty, value); }
        }

        public bool IsDecreaseEnabled
        {
            get { return (bool)GetValue(IsDecreaseEnabledProperty); }
            set { SetValue(IsDecreaseEnabledProperty, value); }
        }

        public static void SetUpdatePropertySourceWhenEnterPressed(DependencyObject dp, DependencyProperty value)
        {
            dp.SetValue(UpdatePropertySourceWhenEnterPressedProperty, value);
        }

        public static DependencyProperty GetUpdatePropertySourceWhenEnterPressed(DependencyObject dp)
        {
            return (DependencyProperty)dp.GetValue(UpdatePropertySourceWhenEnterPressedProperty);
        }

        /// <summary>
        /// Makes the control look up its style under its own type key, so its look comes from a
        /// style for NumericUpDown rather than from the base Control style.
        /// </summary>
        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public NumericUpDown()
        {
            InitializeCommands();
        }

        /// <summary>
        /// Both command bodies ignore their parameter. Each assignment to Value re-enters
        /// OnValueChanged, which already clamps: Value 99.5 with Interval 1 and MaxValue 100
        /// becomes 100.5, is reset to 100 with increase disabled inside the callback, and the check
        /// that follows here finds 100 not above MaxValue.
        /// </summary>
        private void InitializeCommands()
        {

            IncreaseValueCommand = new RelayCommand(delegate(object n)
            {
                // From no value, the first increase lands on MinValue, which the callback treats
                // as the lower bound and so disables decrease.
                if (Value == null)
                {
                    Value = MinValue;                     
                    return;
                }

                Value += Interval;

                if (Value > MaxValue)
                {
                    Value = MaxValue;
                    IsIncreaseEnabled = false;
                }
            });

            DecreaseValueCommand = new RelayCommand(delegate(object n)
            {
                if (Value == null)
                {
                    // Mirror of the increase case: from no value, the first decrease jumps to
                    // MaxValue and leaves increase disabled.
                    Value = MaxValue;
                    return;
                }

                Value -= Interval;

                if (Value < MinValue)
                {
                    Value = MinValue;
                    IsDecreaseEnabled = false;
                }
            });
        }
    
        /// <summary>
        /// The subscription follows the attached value, and removing the old handler before adding
        /// keeps a change from one non-null value to another from subscribing twice. Targets that
        /// are not UIElements are ignored.
        /// </summary>
        private static void OnUpdatePropertySourceWhenEnterPressedPropertyChanged(
            DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var element = dp as UIElement;

            if (element == null)
            {
                return;
            }

            if (e.OldValue != null)
            {
                element.PreviewKeyDown -= HandlePreviewKeyDown;
            }

            if (e.NewValue != null)
            {
                element.PreviewKeyDown += HandlePreviewKeyDown;
            }
        }

        /// <summary>
        /// Enter first updates the binding and then, being an action key, still passes through. Any
        /// other key is marked handled unless it is a digit from either row, period, decimal,
        /// minus, subtract, Delete, Backspace, Left or Right, so a letter such as A is swallowed
        /// before the element sees it.
        /// </summary>
        private static void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DoUpdateSource(e.Source);
            }
            // Boundaries of numeric keys on keyboard are 34-43.
            // Boundaries of numeric keys on numirical keypad are 74-83.
            e.Handled = (!IsNumeric(e.Key) && e.Key != Key.OemPeriod) && e.Key != Key.OemMinus
                        && !IsActionKey(e.Key) && !isDecimal(e.Key);
        }

        // Boundaries of numeric keys on keyboard are 34-43.
        // Boundaries of numeric keys on numirical keypad are 74-83.
        private static bool IsNumeric(Key inKey)
        {
            // A key counts as numeric when it falls in either range; only a key outside both
            // returns false.
            if (inKey < Key.D0 || inKey > Key.D9)
            {
                if (inKey < Key.NumPad0 || inKey > Key.NumPad9)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsActionKey(Key inKey)
        {
            return inKey == Key.Delete || inKey == Key.Back || inKey == Key.Return
                   || inKey == Key.Right || inKey == Key.Left || inKey == Key.OemMinus || inKey == Key.Subtract;
        }

        private static bool isDecimal(Key inKey)
        {
            return inKey == Key.Decimal || inKey == Key.OemPeriod;
        }

        /// <summary>
        /// Reads the attached property from the key event's Source and updates the binding on that
        /// property. It returns without effect when the property is unset, the source is not a
        /// UIElement, or the property has no binding.
        /// </summary>
        private static void DoUpdateSource(object source)
        {
            var property = GetUpdatePropertySourceWhenEnterPressed(source as DependencyObject);

            if (property == null)
            {
                return;
            }

            var elt = source as UIElement;

            if (elt == null)
            {
                return;
            }

            BindingExpression binding = BindingOperations.GetBindingExpression(elt, property);
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }

        /// <summary>
        /// Runs on every Value change, including those made here. Assigning a bound back to Value
        /// re-enters this method with the bound itself, which matches the same branch and changes
        /// nothing more.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            if (e.NewValue == null)
            {
               return;   
            }

            // With MinValue 0 and MaxValue 100, a new Value of 150 becomes 100 with only decrease
            // enabled, and -3 becomes 0 with only increase enabled.
            var currentValue = (decimal?) e.NewValue;
            // Reaching a bound exactly, not only passing it, disables that direction and turns
            // the opposite button back on.
            if (currentValue >= control.MaxValue)
            {
                control.Value = control.MaxValue;
                control.IsIncreaseEnabled = false;
                control.IsDecreaseEnabled = true;
                return;
            }
            if (currentValue <= control.MinValue)
            {
                control.Value = control.MinValue;
                control.IsDecreaseEnabled = false;
                control.IsIncreaseEnabled = true;
                return;
            }

            // Strictly inside the range both directions are enabled; the checks only skip setting
            // a flag that is already true.
            if (!control.IsDecreaseEnabled)
            {
                control.IsDecreaseEnabled = true;
            }

            if (!control.IsIncreaseEnabled)
            {
                control.IsIncreaseEnabled = true;
            }
        }
    }
}
