using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Represent an extended WPF progress bar control 
    /// that has a progress indicator and a text for displaying progress messages.
    /// </summary>
    public class ExtProgressBar : ProgressBar
    {
        /// <summary>
        /// Identified the ProgressPercentage dependency properies.
        /// </summary>
        public static readonly DependencyProperty ProgressPercentageProperty =
            DependencyProperty.Register("ProgressPercentage", typeof(double),
                typeof(ExtProgressBar), new UIPropertyMetadata(0.0));
        /// <summary>
        /// Identified the ProgressPercentageVisibility dependency properies.
        /// </summary>
        public static readonly DependencyProperty ProgressPercentageVisibilityProperty =
            DependencyProperty.Register("ProgressPercentageVisibility", typeof(Visibility),
                typeof(ExtProgressBar), new UIPropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// Identified the Text dependency properies.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string),
                typeof(ExtProgressBar), new UIPropertyMetadata("Please wait..."));
        /// <summary>
        /// Identified the ProgressBarVisiblity dependency property.
        /// </summary>
        public static readonly DependencyProperty ProgressBarVisiblityProperty =
            DependencyProperty.Register("ProgressBarVisiblity", typeof(Visibility),
                typeof(ExtProgressBar), new UIPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Identified the TextVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty TextVisibilityProperty =
            DependencyProperty.Register("TextVisibility", typeof(Visibility),
                typeof(ExtProgressBar), new UIPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Identified the CircleWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty CircleWidthProperty =
            DependencyProperty.Register("CircleWidth", typeof(double),
                typeof(ExtProgressBar), new UIPropertyMetadata(30.0));
        /// <summary>
        /// Identified the CircleHeight dependency property.
        /// </summary>
        public static readonly DependencyProperty CircleHeightProperty =
            DependencyProperty.Register("CircleHeight", typeof(double),
                typeof(ExtProgressBar), new UIPropertyMetadata(30.0));
        /// <summary>
        /// Identified the EnableAnimation dependency property.
        /// </summary>
        public static readonly DependencyProperty EnableAnimationProperty =
            DependencyProperty.Register("EnableAnimation", typeof(bool),
                typeof(ExtProgressBar), new UIPropertyMetadata(true));

        /// <summary>
        /// Initializes a new instance of ExtProgressBar.
        /// </summary>
        public ExtProgressBar()
        {   
        }

        /// <summary>
        /// Get the bar's progress percentage.
        /// </summary>
        public double ProgressPercentage
        {
            // Holds a value from 0 to 100 rather than a fraction, so templates can show it
            // directly as a percentage.
            get { return (double)GetValue(ProgressPercentageProperty); }
            // Private so that only OnValueChanged sets it. It is recomputed only when Value
            // changes, so changing Minimum or Maximum alone keeps the old figure unless Value
            // changes too.
            private set { SetValue(ProgressPercentageProperty, value); }
        }

        /// <summary>
        /// Get or set the progress percentage visibility.
        /// </summary>
        public Visibility ProgressPercentageVisibility
        {
            // Defaults to Collapsed, so the percentage stays hidden unless a caller turns it on.
            get { return (Visibility)GetValue(ProgressPercentageVisibilityProperty); }
            set { SetValue(ProgressPercentageVisibilityProperty, value); }
        }

        /// <summary>
        /// Get or set the bar's progress text.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            // Falls back to "Please wait..." when never set.
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Get or set the bar's progress indicator visibility.
        /// </summary>
        public Visibility ProgressBarVisiblity
        {
            // Bindings, styles and templates must use the registered name ProgressBarVisiblity
            // exactly as spelled, or they will not find the property.
            get { return (Visibility)GetValue(ProgressBarVisiblityProperty); }
            set { SetValue(ProgressBarVisiblityProperty, value); }
        }

        /// <summary>
        /// Get or set the bar's progress text visibility.
        /// </summary>
        public Visibility TextVisibility
        {
            get { return (Visibility)GetValue(TextVisibilityProperty); }
            set { SetValue(TextVisibilityProperty, value); }
        }

        /// <summary>
        /// Get or set the bar's circle width.
        /// </summary>
        public double CircleWidth
        {
            get { return (double)GetValue(CircleWidthProperty); }
            set { SetValue(CircleWidthProperty, value); }
        }

        /// <summary>
        /// Get or set the bar's circle height.
        /// </summary>
        public double CircleHeight
        {
            get { return (double)GetValue(CircleHeightProperty); }
            set { SetValue(CircleHeightProperty, value); }
        }

        /// <summary>
        /// Get or set to enable or disable animation.
        /// </summary>
        public bool EnableAnimation
        {
            get { return (bool)GetValue(EnableAnimationProperty); }
            set { SetValue(EnableAnimationProperty, value); }
        }

        /// <summary>
        /// This method is invoked when the Value property changes. Overriding this method in derived
        /// classes causes the control to call this method whenever the effective value of Value changes.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            // The base call comes first so the usual ProgressBar handling, including raising the
            // ValueChanged event, runs before the percentage is updated.
            base.OnValueChanged(oldValue, newValue);
            // An empty range would divide by zero in the formula below and give NaN or infinity,
            // so it is shown as 0 percent.
            if (Maximum == Minimum)
            {
                ProgressPercentage = 0;
            }
            else if (newValue > Maximum)
            {
                // Out-of-range values are clamped so the percentage never leaves 0 to 100.
                ProgressPercentage = 100;
            }
            else if (newValue < Minimum)
            {
                ProgressPercentage = 0;
            }
            else
            {
                // Linear position within the range. For example, Minimum 20, Maximum 70 and Value
                // 45 give 100 * 25 / 50 = 50.
                ProgressPercentage = (100 * (newValue - Minimum)) / (Maximum - Minimum);
            }
        }
    }
}
