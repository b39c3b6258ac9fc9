using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Reports
{
    /// <seealso cref="System.Windows.Window" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    [SuppressMessage(
        "ReSharper",
        "PartialTypeWithSinglePart")]
    public partial class AddNewPreferenceWindow
        : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddNewPreferenceWindow" /> class.
        /// </summary>
        public AddNewPreferenceWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the name of the preference is to be created.
        /// </summary>
        /// <value>
        /// The name of the preference.
        /// </value>
        public string PreferenceName
        {
            get { return this.preferenceNameTextBox.Text; }
            set { this.preferenceNameTextBox.Text = value; }
        }
        /// <summary>
        /// Gets or sets the existing names.
        /// </summary>
        /// <value>
        /// The existing names.
        /// </value>
        public List<string> ExistingNames { get; set; }

        /// <summary>
        /// Gets a value indicating whether [used current setting].
        /// </summary>
        /// <value>
        /// <c>true</c> if [used current setting]; otherwise, <c>false</c>.
        /// </value>
        public bool UseCurrentSetting
        {
            // A null (indeterminate) check state counts as false.
            get { return this.useCurrentSettingCheckBox.IsChecked == true; }
        }

        /// <summary>
        /// Gets or sets the is use current setting visible.
        /// </summary>
        /// <value>
        /// The is use current setting visible.
        /// </value>
        public Visibility IsUseCurrentSettingVisible
        {
            get { return this.useCurrentSettingCheckBox.Visibility; }
            set { this.useCurrentSettingCheckBox.Visibility = value; }
        }

        private void OkButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Matching is exact and case-sensitive through List.Contains, so "Default" and
            // "default" count as different names. ExistingNames must be set before OK is clicked,
            // or this throws. An empty name is not rejected here.
            if (this.ExistingNames.Contains(this.preferenceNameTextBox.Text))
            {
                this.ErrorTextBlock.Visibility = Visibility.Visible;

                // Selecting the whole name lets the user type a replacement straight away. The
                // dialog stays open because DialogResult is left unset.
                this.preferenceNameTextBox.SelectAll();
                return;
            }

            // The error is hidden again so it does not stay visible from an earlier rejected
            // attempt.
            this.ErrorTextBlock.Visibility = Visibility.Collapsed;
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            // Cancel returns false through IsCancel.
            this.DialogResult = true;
        }

        private void Window_Loaded(
            object sender,
            RoutedEventArgs e)
        {
            // Focus is set before SelectAll so a preset PreferenceName appears highlighted and is
            // replaced by typing.
            this.preferenceNameTextBox.Focus();
            this.preferenceNameTextBox.SelectAll();
        }
    }
}
