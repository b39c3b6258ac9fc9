/*
 * Implements a numeric up/down input whose text box is bound to PreviewValue, while the committed
 * Value is updated from PreviewValue either at once or after a short timer delay. Buttons, arrow
 * keys and the mouse wheel step PreviewValue by Interval. Typed text is filtered key by key and
 * parsed when the box loses focus or Enter is pressed; the colon form "1:30" becomes 90. Every
 * candidate value goes through GetValidValue, which clamps it to MinValue..MaxValue and rounds it
 * to DecimalRoundingValue places. A committed Value is copied back into PreviewValue and
 * LastValidValue and raised as the bubbling ValueChanged routed event.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl, ICleanable
    {
        /// <summary>
        /// Extra milliseconds added to the longer of the two button intervals to get the commit
        /// timer's period.
        /// </summary>
        private const int TIMER_INTERVAL_DELAY = 200;

        /// <summary>
        /// Optional converter for the text box binding; it is also checked in PreviewTextInput to
        /// switch to time-style input.
        /// </summary>
        private IValueConverter m_textConverter;
        /// <summary>
        /// One-shot timer that commits PreviewValue into Value; ValueChangerTimer_Tick stops it
        /// after each firing.
        /// </summary>
        private DispatcherTimer m_valueChangerTimer;
        private int m_valueChangerTimerInterval;
        /// <summary>
        /// Mirrors the DecoupleValueUpdate dependency property and starts true to match that
        /// property's default; OnPreviewValueChanged reads this field instead of the property.
        /// </summary>
        private bool m_isDecoupleValueUpdate = true;
        /// <summary>
        /// Marks that the pending change came from a step, Enter or a text commit; while
        /// SpinnerUpdateOnly is true, only a flagged change reaches Value, and the flag is cleared
        /// when it does.
        /// </summary>
        private bool m_valueUpdatedBySpinner;
        /// <summary>
        /// True only while the Enter-key handler raises LostFocus, so LostFocus listeners can tell
        /// an Enter commit from a real focus change.
        /// </summary>
        public bool IsEnterButtonClick = false;
        /// <summary>
        /// Set when the numeric keypad decimal key goes down and consumed by the next
        /// PreviewTextInput, which then replaces the typed character instead of filtering it.
        /// </summary>
        private bool m_isDecimalKeyDown = false;

        /// <summary>
        /// Use Min or Max value to set to unfocus box if there is an invalid value
        /// </summary>
        public bool UseMinMaxValueWhenInvalid
        {
            get { return (bool)GetValue(UseMinMaxValueWhenInvalidProperty); }
            set { SetValue(UseMinMaxValueWhenInvalidProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so an out-of-range entry reverts to LastValidValue rather than being
        /// clamped.
        /// </summary>
        public static readonly DependencyProperty UseMinMaxValueWhenInvalidProperty =
            DependencyProperty.Register("UseMinMaxValueWhenInvalid", typeof(bool), typeof(Spinner));

        #region Public Properties
        /// <summary>
        /// Allow to key in decimal 
        /// </summary>
        public bool AllowDecimal
        {
            get;
            set;
        }

        /// <summary>
        /// When true, clearing the box on commit sets Value to null; when false, empty text falls
        /// into the parse-failure branch and reverts to LastValidValue.
        /// </summary>
        public bool AllowNull
        {
            get;
            set;
        }

        /// <summary>
        /// Backed by a dependency property registered as "MaxLengthAllowed" with a default of 20.
        /// </summary>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthAllowedProperty); }
            set { SetValue(MaxLengthAllowedProperty, value); }
        }

        /// <summary>
        /// Number of decimal places used by Value, MaxValue and GetValidValue; the constructor sets
        /// it to 3, and until then it is 0.
        /// </summary>
        public int DecimalRoundingValue
        {
            get;
            set;
        }

        /// <summary>
        /// Setting a converter rebuilds the text binding at once, so the box reformats with the new
        /// converter.
        /// </summary>
        public IValueConverter TextConverter
        {
            get
            {
                return m_textConverter;
            }
            set
            {
                m_textConverter = value;
                SetBinding();
            }
        }

        public decimal MinValue
        {
            get { return (decimal)GetValue(MinValueProperty); }
            // Pulls a non-null Value that is now below the new minimum up to it. This runs only
            // through this CLR setter; bindings, styles and XAML attributes write the dependency
            // property directly and skip the check.
            set
            {
                SetValue(MinValueProperty, value);
                if (Value < MinValue && Value != null)
                {
                    SetValue(ValueProperty, MinValue);
                }
            }
        }

        public decimal MaxValue
        {
            get
            {
                // MaxValue, if not round to certain decimal numbers, there seems to be floating point issue
                // in comparing value.  The comparing for LastValue (which are not limited by MinValue/MaxValue)
                // could be larger than MaxValue even when Value is set to MaxValue.
                return System.Math.Round((decimal)GetValue(MaxValueProperty), DecimalRoundingValue);
            }
            set
            {
                // MaxValue, if not round to certain decimal numbers, there seems to be floating point issue
                // in comparing value.  The comparing for LastValue (which are not limited by MinValue/MaxValue)
                // could be larger than MaxValue even when Value is set to MaxValue.
                SetValue(MaxValueProperty, System.Math.Round(value, DecimalRoundingValue));
            }
        }

        /// <summary>
        /// Update the value only via spinner
        /// </summary>
        public bool SpinnerUpdateOnly
        {
            get { return (bool)GetValue(SpinnerUpdateOnlyProperty); }
            set { SetValue(SpinnerUpdateOnlyProperty, value); }
        }

        /// <summary>
        /// The getter rounds on every read. The setter does not write Value directly: it clamps the
        /// value and stores it in PreviewValue, and Value follows through OnPreviewValueChanged,
        /// either immediately or when the timer fires.
        /// </summary>
        public decimal? Value
        {
            get
            {
                if (GetValue(ValueProperty) == null) return null;
                else return System.Math.Round((decimal)GetValue(ValueProperty), DecimalRoundingValue);
            }
            set
            {
                var tempValue = GetValidValue(value);
                SetPreviewValueDependencyProperty(this, tempValue);
            }
        }

        /// <summary>
        /// Value currently shown in the text box; steps and typing change this first, and the
        /// commit path copies it into Value.
        /// </summary>
        public decimal? PreviewValue
        {
            get { return GetValue(PreviewValueProperty) as decimal?; }
            set { SetValue(PreviewValueProperty, value); }
        }

        /// <summary>
        /// True (the default) delays commits by the timer; false makes every PreviewValue change
        /// commit immediately.
        /// </summary>
        public bool DecoupleValueUpdate
        {
            get { return (bool)GetValue(DecoupleValueUpdateProperty); }
            set { SetValue(DecoupleValueUpdateProperty, value); }
        }

        /// <summary>
        /// Step size for OnIncrease and OnDecrease, defaulting to 1.
        /// </summary>
        public decimal Interval
        {
            get { return (decimal)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        /// <summary>
        /// this property should be set to true, in the case that the measurementbox is used alone.
        /// Scenario - measurementbox is 1 of the tabs in the expander, and when user click on the
        /// next tab, focus is activated on the measurementbox.
        /// </summary>
        public bool FocusOnVisibilityChange
        {
            get;
            set;
        }

        public static readonly DependencyProperty MaxLengthAllowedProperty =
            DependencyProperty.Register("MaxLengthAllowed",
                                        typeof(int),
                                        typeof(Spinner),
                                        new UIPropertyMetadata(20, null, null));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue",
                                        typeof(decimal),
                                        typeof(Spinner),
                                        new UIPropertyMetadata(Decimal.MinValue, null, null));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
                                        typeof(decimal),
                                        typeof(Spinner),
                                        new UIPropertyMetadata(Decimal.MaxValue, null, null));

        /// <summary>
        /// Defaults to 0. CoerceValue clamps and rounds every write before OnValueChanged sees it,
        /// so a write of 12.5 with MaxValue 10 stores 10.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                                        typeof(Nullable<decimal>),
                                        typeof(Spinner),
                                        new FrameworkPropertyMetadata(
                                        new decimal(0),
                                        new PropertyChangedCallback(OnValueChanged),
                                        new CoerceValueCallback(CoerceValue)));

        /// <summary>
        /// Defaults to 0 and has no coercion; OnIncrease, OnDecrease and the Value setter clamp
        /// before writing, but the text binding's UpdateSource can push an unclamped value here.
        /// </summary>
        public static readonly DependencyProperty PreviewValueProperty =
            DependencyProperty.Register("PreviewValue",
                                        typeof(Nullable<decimal>),
                                        typeof(Spinner),
                                        new FrameworkPropertyMetadata(
                                        new decimal(0),
                                        new PropertyChangedCallback(OnPreviewValueChanged)));

        /// <summary>
        /// Its callback copies the new setting into m_isDecoupleValueUpdate and flushes any pending
        /// commit when it is turned off.
        /// </summary>
        public static readonly DependencyProperty DecoupleValueUpdateProperty =
            DependencyProperty.Register("DecoupleValueUpdate",
                                        typeof(bool),
                                        typeof(Spinner),
                                        new FrameworkPropertyMetadata(
                                        true,
                                        new PropertyChangedCallback(OnDecoupleValueUpdateChanged)));

        public static readonly DependencyProperty SpinnerUpdateOnlyProperty = DependencyProperty.Register("SpinnerUpdateOnly", typeof(bool), typeof(Spinner));

        public static readonly DependencyProperty IntervalProperty =
             DependencyProperty.Register("Interval",
                                         typeof(decimal),
                                         typeof(Spinner),
                                         new UIPropertyMetadata(new decimal(1), null, null));

        /// <summary>
        /// Raised by the text commit path when the box text is rewritten to the value's invariant
        /// form.
        /// </summary>
        public event EventHandler SameValueUpdated;
        /// <summary>
        /// Raised when the step button is released, after PreviewMouseUpValue is recorded.
        /// </summary>
        public event EventHandler ValueUpdated;
        #endregion

        #region Routed Command
        /// <summary>
        /// Shared by all instances; InitializeCommand binds them to the Up and Down keys at class
        /// level.
        /// </summary>
        private static readonly RoutedCommand m_increaseCommand = new RoutedCommand("IncreaseCommand", typeof(Spinner));
        private static readonly RoutedCommand m_decreaseCommand = new RoutedCommand("DecreaseCommand", typeof(Spinner));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<Nullable<decimal>>),
                                             typeof(Spinner));

        public static RoutedCommand IncreaseCommand
        {
            get { return m_increaseCommand; }
        }

        public static RoutedCommand DecreaseCommand
        {
            get { return m_decreaseCommand; }
        }
        #endregion Routed Command

        #region Constructor
        /// <summary>
        /// Class-level command and key bindings must be registered once per type, so they are set
        /// up here and not per instance.
        /// </summary>
        static Spinner()
        {
            InitializeCommand();
        }

        /// <summary>
        /// InitializeTimer reads the buttons' Interval values, so it must run after
        /// InitializeComponent has created them; SetBinding then attaches the text box to
        /// PreviewValue.
        /// </summary>
        public Spinner()
        {
            InitializeComponent();
            InitializeTimer();

            AllowDecimal = true;
            DecimalRoundingValue = 3;
            txtValue.TabIndex = 100;
            SetBinding();
            UseMinMaxValueWhenInvalid = false;

           
         }
        #endregion Constructor

       
        #region Private Methods

        /// <summary>
        /// Updated by OnValueChanged on every committed change, and used to restore the box after
        /// an invalid or unparsable entry.
        /// </summary>
        public Nullable<decimal> LastValidValue { get; set; }

        public event RoutedPropertyChangedEventHandler<Nullable<decimal>> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        // To set focus when becomes visible, otherwise mouse up/down not trigger
        // If a button is focus on, then up/down arrow/value will work too
        public static void Focus(UIElement element)
        {
            // The thread-pool hop followed by BeginInvoke defers focusing to a later dispatcher
            // pass instead of doing it inside the current event.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                var elem = (UIElement)state;
                elem.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    (MethodInvoker)(() =>
                    {
                        elem.Focus();
                        Keyboard.Focus(elem);
                    }));
            }, element);
        }

        /// <summary>
        /// Replaces any existing Text binding on txtValue with a new one to PreviewValue, so
        /// calling it again after a converter change is safe.
        /// </summary>
        private void SetBinding()
        {
            //TextProperty
            var myBinding = new Binding
            {
                Source = this,
                Path = new PropertyPath(PreviewValueProperty)
            };

            if (m_textConverter != null)
            {
                myBinding.Converter = m_textConverter;
            }
            txtValue.SetBinding(TextBox.TextProperty, myBinding);
        }

        /// <summary>
        /// The class command binding passes the Spinner as sender; any other sender is ignored.
        /// </summary>
        private static void OnIncreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var spinnerControl = sender as Spinner;
            if (spinnerControl != null)
                spinnerControl.OnIncrease();
        }

        private static void OnDecreaseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var spinnerControl = sender as Spinner;
            if (spinnerControl != null)
                spinnerControl.OnDecrease();
        }

        /// <summary>
        /// A null PreviewValue jumps to MinValue instead of stepping. For example, with
        /// PreviewValue 9.5, Interval 1 and MaxValue 10, the step gives 10.5, which GetValidValue
        /// clamps to 10.
        /// </summary>
        protected virtual void OnIncrease()
        {
            m_valueUpdatedBySpinner = true;
            PreviewValue = PreviewValue == null ? MinValue : GetValidValue(PreviewValue + Interval);
        }

        /// <summary>
        /// The mirror of OnIncrease: a null PreviewValue jumps to MaxValue, and otherwise the
        /// result is clamped at MinValue.
        /// </summary>
        protected virtual void OnDecrease()
        {
            m_valueUpdatedBySpinner = true;
            PreviewValue = PreviewValue == null ? MaxValue : GetValidValue(PreviewValue - Interval);
        }

        /// <summary>
        /// Maps the Up and Down keys to the two commands for every Spinner instance.
        /// </summary>
        private static void InitializeCommand()
        {
            // increase command and binding
            CommandManager.RegisterClassCommandBinding(typeof(Spinner),
                new CommandBinding(m_increaseCommand, OnIncreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(Spinner),
                new InputBinding(m_increaseCommand, new KeyGesture(Key.Up)));

            // decrease command and binding
            CommandManager.RegisterClassCommandBinding(typeof(Spinner),
                new CommandBinding(m_decreaseCommand, OnDecreaseCommand));
            CommandManager.RegisterClassInputBinding(typeof(Spinner),
                new InputBinding(m_decreaseCommand, new KeyGesture(Key.Down)));
        }

        // Disables Cut / Copy / Paste in General
        private void CancelPasteCommnad(object sender, DataObjectPastingEventArgs e)
        {
            // Cancels the paste operation so text can enter the box only by typing, which keeps
            // PreviewTextInput's filtering in force.
            e.CancelCommand();
        }
        private void CancelCopyCommnad(object sender, DataObjectCopyingEventArgs e)
        {
            e.CancelCommand();
        }

        /// <summary>
        /// Runs after CoerceValue, so newValue is already clamped and rounded. It pushes the value
        /// back into PreviewValue so the box shows what was stored; that write does not change
        /// PreviewValue when the two already match, and it then records LastValidValue and raises
        /// the routed event.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var spinnerControl = (Spinner)obj;
            var oldValue = (Nullable<decimal>)args.OldValue;
            var newValue = (Nullable<decimal>)args.NewValue;

            spinnerControl.SetValue(PreviewValueProperty, newValue);

            RoutedPropertyChangedEventArgs<Nullable<decimal>> e = new RoutedPropertyChangedEventArgs<Nullable<decimal>>(oldValue, newValue, ValueChangedEvent);

            spinnerControl.LastValidValue = newValue;

            spinnerControl.OnValueChanged(e);
        }

        /// <summary>
        /// While decoupling is on, each change restarts the timer, so a burst of steps produces one
        /// commit after the last one; otherwise the value is committed right away.
        /// </summary>
        private static void OnPreviewValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Spinner control = obj as Spinner;
            if (control.m_isDecoupleValueUpdate)
            {
                control.RestartTimer();
            }
            else
            {
                control.SetValueDependencyProperty(control, args.NewValue);
            }
        }

        /// <summary>
        /// Turning decoupling off stops any pending tick and commits the current PreviewValue at
        /// once, so no delayed change is lost.
        /// </summary>
        private static void OnDecoupleValueUpdateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Spinner control = obj as Spinner;
            bool newValue = (bool)args.NewValue;

            control.m_isDecoupleValueUpdate = newValue;

            if (!newValue)
            {
                control.m_valueChangerTimer.Stop();
                control.SetValueDependencyProperty(control, control.PreviewValue);
            }
        }

        /// <summary>
        /// Overridable hook that raises ValueChangedEvent, which bubbles up through the visual
        /// tree.
        /// </summary>
        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<Nullable<decimal>> args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Coercion for ValueProperty; clamps and rounds through the same rules as the setter and
        /// the step methods.
        /// </summary>
        private static object CoerceValue(DependencyObject element, object value)
        {
            return ((Spinner)element).GetValidValue((Nullable<decimal>)value);
        }

        /// <summary>
        /// Returns null for null, MinValue or MaxValue when the input is out of range, and
        /// otherwise the input rounded to DecimalRoundingValue places. With Min 0, Max 10 and 3
        /// places: 3.14159 gives 3.142, -1 gives 0 and 12 gives 10. Math.Round on decimal rounds
        /// midpoints to even, so 2.0005 gives 2.000.
        /// </summary>
        private Nullable<decimal> GetValidValue(Nullable<decimal> currentValue)
        {
            if ((currentValue != null) && (currentValue >= MinValue) && (currentValue <= MaxValue))
            {
                return System.Math.Round(currentValue.Value, DecimalRoundingValue);
            }

            // Comparisons with null are false in C#, so a null input skips both bound checks and
            // falls through to the end.
            if (currentValue < MinValue)
            {
                return MinValue;
            }

            if (currentValue > MaxValue)
            {
                return MaxValue;
            }

            // currentValue can only be null at this point because all non-null cases are covered in the if and if-else expressions.
            if (currentValue != null)
            {
                return System.Math.Round(currentValue.Value, DecimalRoundingValue);
            }

            return null;
        }

        private bool IsNegative(char character)
        {
            return character == '-';
        }

        private bool IsNumeric(char character)
        {
            return char.IsDigit(character);
        }

        private bool IsDoubleColon(char character)
        {
            return character == ':';
        }

        private bool IsDecimal(char character)
        {
            return character == '.';
        }

        /// <summary>
        /// Example: button intervals of 33 and 50 ms give a period of 250 ms. Because that period
        /// is longer than either button's Interval, repeated steps arriving at the button's pace
        /// each restart the timer before it fires.
        /// </summary>
        private void InitializeTimer()
        {
            m_valueChangerTimerInterval = System.Math.Max(upButton.Interval, downButton.Interval) + TIMER_INTERVAL_DELAY;
            m_valueChangerTimer = new DispatcherTimer();
            m_valueChangerTimer.Interval = new TimeSpan(0, 0, 0, 0, m_valueChangerTimerInterval);
            m_valueChangerTimer.Tick += new EventHandler(ValueChangerTimer_Tick);
        }

        /// <summary>
        /// Stop followed by Start restarts the full period from now, which is what makes the commit
        /// wait for the last change.
        /// </summary>
        private void RestartTimer()
        {
            m_valueChangerTimer.Stop();
            m_valueChangerTimer.Start();
        }

        private void SetPreviewValueDependencyProperty(DependencyObject obj, object value)
        {
            obj.SetValue(PreviewValueProperty, value);
        }

        /// <summary>
        /// With SpinnerUpdateOnly set, a write goes through only when m_valueUpdatedBySpinner is
        /// set, and it clears the flag so the next unflagged change is blocked again; without
        /// SpinnerUpdateOnly every write goes through.
        /// </summary>
        private void SetValueDependencyProperty(DependencyObject obj, object value)
        {
            if (SpinnerUpdateOnly)
            {
                if (m_valueUpdatedBySpinner)
                {
                    obj.SetValue(ValueProperty, value);
                    m_valueUpdatedBySpinner = false;
                }
            }
            else
            {
                obj.SetValue(ValueProperty, value);
            }
        }
        #endregion Private Methods

        #region Private Event Handler
        /// <summary>
        /// Focuses the text box and selects its text whenever the control becomes visible, but only
        /// if FocusOnVisibilityChange is set.
        /// </summary>
        private void Spinner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (FocusOnVisibilityChange && (bool)e.NewValue)
            {
                Focus(txtValue);
                txtValue.SelectAll();
            }
        }

        /// <summary>
        /// if user enters an invalid input, revert back to the last valid value
        /// </summary>
        private void Control_LostFocus(object sender, RoutedEventArgs e)
        {
            // Also called directly from the Enter key handlers. Without a Text binding there is
            // nothing to commit, and only the focus check at the end runs.
            BindingExpression binding = txtValue.GetBindingExpression(TextBox.TextProperty);

            if (binding != null)
            {
                decimal newValue;
                var text = txtValue.Text.Trim();
                // Text with one or two colons is read as seconds, minutes and optionally hours,
                // counted from the right: "1:30" gives 30 + 1×60 = 90, and "1:02:03" gives 3 + 120
                // + 3600 = 3723.
                var tmpText = text.Split(":".ToCharArray());
                if (tmpText.Length > 1 && tmpText.Length <= 3)
                {
                    // need negative value
                    decimal totalValue = 0;
                    for (int cnt = 0; cnt < tmpText.Length; cnt++)
                    {
                        // A segment that fails to parse leaves newValue at 0 and so adds nothing;
                        // segment signs are dropped by Abs.
                        decimal.TryParse(tmpText[tmpText.Length - 1 - cnt], NumberStyles.Any, CultureInfo.InvariantCulture, out newValue);
                        totalValue += System.Math.Abs(newValue) * (Decimal)System.Math.Pow(60.0, cnt);
                    }

                    // The sign is taken only from the first character, so "-1:30" becomes -90.
                    if (text[0].ToString().Contains('-'))
                    {
                        totalValue *= -1;
                    }

                    // The summed seconds replace the text, so the parse below treats the colon
                    // form as a plain number.
                    text = totalValue.ToString(CultureInfo.InvariantCulture);
                }

                // Update value base on the binding source value
                if ((AllowNull && string.IsNullOrEmpty(txtValue.Text)) || (!string.IsNullOrEmpty(txtValue.Text) && decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue)))
                {
                    // Stays null only in the AllowNull case with an empty box; otherwise it holds
                    // the parsed value rounded to DecimalRoundingValue places.
                    Nullable<decimal> previewValueToUpdate = null;
                    if (!string.IsNullOrEmpty(txtValue.Text))
                    {
                        decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue);
                        previewValueToUpdate = System.Math.Round(newValue, DecimalRoundingValue);
                    }

                    // A value differs from its clamped form only when it lies outside
                    // MinValue..MaxValue, so this branch handles out-of-range entries.
                    if (previewValueToUpdate != GetValidValue(previewValueToUpdate))
                    {
                        previewValueToUpdate = GetValidValue(previewValueToUpdate);
                        // Reassigns the literal 0 so a clamped zero such as 0.000 loses its
                        // trailing scale.
                        if (previewValueToUpdate == 0)
                        {
                            previewValueToUpdate = 0;
                        }

                        // Discards the typed text by redisplaying the current PreviewValue before
                        // Value is reset.
                        binding.UpdateTarget();
                        // Clamped value or last valid value, as chosen by
                        // UseMinMaxValueWhenInvalid.
                        if (UseMinMaxValueWhenInvalid)
                        {                            
                            Value = previewValueToUpdate;
                        }
                        else
                        {
                            Value = LastValidValue;
                        }
                    }
                    else
                    {
                        // An in-range entry: the Value setter writes PreviewValue, and
                        // UpdateSource then pushes the text through the binding and its converter
                        // before UpdateTarget reformats the box.
                        Value = previewValueToUpdate;
                        binding.UpdateSource();
                        binding.UpdateTarget();

                        // Flags the change so that, with SpinnerUpdateOnly on, the resulting
                        // commit is allowed into Value.
                        m_valueUpdatedBySpinner = true;
                        var previewValueToStr = previewValueToUpdate != null ? previewValueToUpdate.Value.ToString(CultureInfo.InvariantCulture) : String.Empty;
                        // Only for plain numbers: if the box still shows a string other than the
                        // value's invariant form, the box is overwritten with that form and
                        // SameValueUpdated is raised.
                        if (tmpText.Length == 1 && txtValue.Text != previewValueToStr && previewValueToUpdate != null)
                        {
                            txtValue.Text = previewValueToStr;

                            if (SameValueUpdated != null)
                            {
                                SameValueUpdated(this, EventArgs.Empty);
                            }
                        }
                    }
                }
                else
                {
                    // Unparsable text, or empty text without AllowNull, is thrown away and Value
                    // goes back to LastValidValue.
                    binding.UpdateTarget();
                    Value = LastValidValue;
                }
            }
            // Focus has only moved between this control's own parts, so the event is marked
            // handled and stops bubbling out of the control.
            if ((Keyboard.FocusedElement == this.downButton) || (Keyboard.FocusedElement == this.upButton) || (Keyboard.FocusedElement == this.txtValue))
            {
                e.Handled = true;
            }
        }

        private void Spinner_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooked on Loaded and removed on Unloaded and in CleanUp. Removing with a new
            // delegate works because delegates to the same target and method compare equal.
            DataObject.AddPastingHandler(txtValue, new DataObjectPastingEventHandler(CancelPasteCommnad));
            DataObject.AddCopyingHandler(txtValue, new DataObjectCopyingEventHandler(CancelCopyCommnad));
        }

        private void Spinner_Unloaded(object sender, RoutedEventArgs e)
        {
            DataObject.RemovePastingHandler(txtValue, new DataObjectPastingEventHandler(CancelPasteCommnad));
            DataObject.RemoveCopyingHandler(txtValue, new DataObjectCopyingEventHandler(CancelCopyCommnad));
        }

        private void SpinnerControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the text and then raises LostFocus on this control, so listeners react
            // as if focus had left, even though focus stays put.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                Control_LostFocus(sender, e);
                
                // Set only around the synthetic LostFocus so handlers can check it during that
                // call.
                IsEnterButtonClick = true;
                base.OnLostFocus(new RoutedEventArgs(FocusManager.LostFocusEvent, this));
                IsEnterButtonClick = false;
            }
            else if (e.Key == Key.Up)
            {
                this.OnIncrease();
            }
            else if (e.Key == Key.Down)
            {
                this.OnDecrease();
            }
            else if (e.Key == Key.Space)
            {
                // Marked handled so spaces never reach the text box.
                e.Handled = true;
            }
            else if (e.Key == Key.Decimal)
            {
                // CR requirement, don't call replaceInvariantFormatDecimalPoint because the different culture
                // info is not used so the keyDown event is not suppressed, in this case the Decimal is '.' and
                // in PreviewTextInput we don't recognize the keydown as Decimal
                m_isDecimalKeyDown = true;
            }
        }

        private void SpinnerControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch up steps once up and each notch down steps once down; a zero delta
            // does nothing.
            if (e.Delta > 0)
            {
                this.OnIncrease();
            }
            else if (e.Delta < 0)
            {
                this.OnDecrease();
            }
        }

        /// <summary>
        /// commits the entered value when enter key is entered
        /// </summary>
        private void ValueTextbox_KeyUp(object sender, KeyEventArgs e)
        {
            // Also commits on key release. m_valueUpdatedBySpinner is set first so that, with
            // SpinnerUpdateOnly on, the commit is allowed into Value.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                m_valueUpdatedBySpinner = true;
                Control_LostFocus(sender, e);
                base.OnLostFocus(new RoutedEventArgs(FocusManager.LostFocusEvent, this));
            }
        }

        private void ValueTextbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char character in e.Text)
            {
                // With a TimeToStringConverter, only digits and ':' are accepted; this check comes
                // before AllowDecimal, so decimals and '-' are rejected in time mode.
                if (m_textConverter != null && typeof(TimeToStringConverter).Equals(m_textConverter.GetType()))
                {
                    e.Handled = (!IsDoubleColon(character) && !IsNumeric(character));
                }
                else if (AllowDecimal)
                {
                    // After a keypad decimal key press, the typed character is suppressed and
                    // ReplaceInvariantFormatDecimalPoint is called on the box instead.
                    if (m_isDecimalKeyDown)
                    {
                        e.Handled = true;

                        TextBox txt = sender as TextBox;
                        if (txt != null)
                        {
                            txt.ReplaceInvariantFormatDecimalPoint();
                        }
                    }
                    else
                    {
                        // Accepts digits, '.' and '-' anywhere in the text; the position and count
                        // of '-' and '.' are checked only when the text is parsed on commit.
                        e.Handled = (!IsDecimal(character) && !IsNumeric(character) && !IsNegative(character));
                    }
                }
                else
                {
                    // Without AllowDecimal, the '.' character is rejected, leaving digits and '-'.
                    e.Handled = (!IsNumeric(character) && !IsNegative(character));
                }
            }

            // Cleared after every text input, so the keypad flag affects only the input that
            // directly follows the key press.
            m_isDecimalKeyDown = false;
        }

        /// <summary>
        /// Double-clicking selects the whole entry so it can be retyped.
        /// </summary>
        private void ValueTextbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        private void ValueChangerTimer_Tick(object sender, EventArgs e)
        {
            // Commits whatever PreviewValue holds when the timer fires, not the value that started
            // it.
            object newValue = GetValue(PreviewValueProperty);
            SetValueDependencyProperty(this, newValue);
            // Stopping here makes the timer one-shot; the next change restarts it.
            m_valueChangerTimer.Stop();
        }

        private void UpButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Snapshot of PreviewValue when the button is pressed; callers can compare it with
            // PreviewMouseUpValue.
            PreviewMouseDownValue = PreviewValue;
        }

        private void UpButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // the previewmouseup is triggered when user releases the hold of the button
            // so no flagging is needed
            PreviewMouseUpValue = PreviewValue;

            // ValueUpdated fires on every release, whether or not the value changed.
            if (ValueUpdated != null)
            {
                ValueUpdated(this, EventArgs.Empty);
            }
        }

        #endregion Private Event Handler

        /// <summary>
        /// Set on the step button's release; it is the PreviewValue at that moment, which may not
        /// yet be committed to Value.
        /// </summary>
        public Nullable<decimal> PreviewMouseUpValue
        {
            get;
            set;
        }

        public Nullable<decimal> PreviewMouseDownValue
        {
            get;
            set;
        }

        /// <summary>
        /// Stops and drops the timer and detaches the copy and paste handlers. The timer null check
        /// lets it run more than once, but a second call still removes the DataObject handlers.
        /// </summary>
        public void CleanUp()
        {
            if (m_valueChangerTimer != null)
            {
                m_valueChangerTimer.Stop();
                m_valueChangerTimer.Tick -= new EventHandler(ValueChangerTimer_Tick);
                m_valueChangerTimer = null;
            }

            DataObject.RemovePastingHandler(txtValue, new DataObjectPastingEventHandler(CancelPasteCommnad));
            DataObject.RemoveCopyingHandler(txtValue, new DataObjectCopyingEventHandler(CancelCopyCommnad));
        }

        /// <summary>
        /// Runs the same teardown as CleanUp when the object is finalized.
        /// </summary>
        ~Spinner() 
        {
            CleanUp();
        }

        /// <summary>
        /// Parameterless delegate used to cast the lambda in Focus, since Dispatcher.BeginInvoke
        /// takes a Delegate.
        /// </summary>
        private delegate void MethodInvoker();
    }
}
