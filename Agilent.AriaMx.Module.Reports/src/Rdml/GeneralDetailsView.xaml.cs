using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Windows.Resources;
using System.Windows.Xps.Packaging;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Reports.Rdml
{
    /// <summary>
    /// Interaction logic for GeneralDetailsView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExportAttribute(RegionName = "GeneralDetails")]
    public partial class GeneralDetailsView : UserControl
    {
        #region Constructor

        
        public GeneralDetailsView()
        {
            InitializeComponent();
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        [Import]
        public ViewModels.GeneralDetailsViewModel ViewModel
        {
            get
            {
                return this.DataContext as ViewModels.GeneralDetailsViewModel;
            }
            set
            {
                // The cleanup hook is detached from the old view model before switching, so only
                // the current one can call back into this view.
                if (this.ViewModel != null)
                {
                    this.ViewModel.CleanupAction = null;
                }
                this.DataContext = value;
                if (this.ViewModel != null)
                {
                    this.ViewModel.CleanupAction = new Action(Cleanup);
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        private void Cleanup()
        {
            // Clearing the view model also detaches the hook through the setter. The validation
            // error flags are then reset on both validated boxes.
            this.ViewModel = null;
            ValidationBehavior.ClearHasErrorProperty(this.publisherNameTextBox);
            ValidationBehavior.ClearHasErrorProperty(this.serialNumberTextBox);
        }

        /// <summary>
        /// Handles the TextChanged event of the NameTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Publisher name and serial number are required together. Each validator is enabled
            // only while the other field has text, so both empty passes and one filled alone
            // fails. The other validator is toggled before its binding is pushed, so the rerun
            // uses the new state.
            this.SerialNumberValidator.IsEnabled = !string.IsNullOrEmpty(this.publisherNameTextBox.Text);
            this.serialNumberTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            // This box's own validator follows the serial number text, set after the push so the
            // rule stays symmetric.
            this.NameValidator.IsEnabled = !string.IsNullOrEmpty(this.serialNumberTextBox.Text);
        }
        /// <summary>
        /// Handles the TextChanged event of the SerialNumberTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void SerialNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Mirrors the publisher-name handler with the two fields swapped.
            this.NameValidator.IsEnabled = !string.IsNullOrEmpty(this.serialNumberTextBox.Text);
            this.publisherNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            this.SerialNumberValidator.IsEnabled = !string.IsNullOrEmpty(this.publisherNameTextBox.Text);
        }
        #endregion
        
    }
}
