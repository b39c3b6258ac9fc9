using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// A text box that tells when its text has reached MaxLength, and holds a line limit for its user.
    /// </summary>
    public class ExtTextBox : TextBox
    {
        /// <summary>
        /// Identifies the MaxLinesCount dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxLinesCountProperty =
            DependencyProperty.Register("MaxLinesCount", typeof(int), typeof(ExtTextBox), new PropertyMetadata(int.MaxValue));

        /// <summary>
        /// Identifies the IsTextLimitReached dependency property.
        /// </summary>
        public static readonly DependencyProperty IsTextLimitReachedProperty =
            DependencyProperty.Register("IsTextLimitReached", typeof(bool), typeof(ExtTextBox),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gets or sets the number of lines the user may fill.
        /// </summary>
        public int MaxLinesCount
        {
            get { return (int)GetValue(MaxLinesCountProperty); }
            set { SetValue(MaxLinesCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text has reached MaxLength.
        /// </summary>
        public bool IsTextLimitReached
        {
            get { return (bool)GetValue(IsTextLimitReachedProperty); }
            set { SetValue(IsTextLimitReachedProperty, value); }
        }

        /// <summary>
        /// Sets IsTextLimitReached from the text length and MaxLength (0 means no limit).
        /// </summary>
        public void CheckForLimit()
        {
            IsTextLimitReached = MaxLength > 0 && Text.Length >= MaxLength;
        }

        /// <summary>
        /// Keeps IsTextLimitReached up to date as the text changes.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            CheckForLimit();
        }
    }
}
