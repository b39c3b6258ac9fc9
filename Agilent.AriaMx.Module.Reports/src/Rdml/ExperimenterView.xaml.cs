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
    /// Interaction logic for ExperimenterView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExportAttribute(RegionName = "Experimenter")]
    public partial class ExperimenterView : UserControl
    {

        #region Constructor

        public ExperimenterView()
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
        public ViewModels.ExperimenterViewModel ViewModel
        {
            get
            {
                return this.DataContext as ViewModels.ExperimenterViewModel;
            }
            set
            {
                // The cleanup hook is detached from the old view model and attached to the new
                // one, so a replaced view model cannot clear this view.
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
            // Only these three boxes validate through data errors; lab name and address have no
            // validation to reset.
            this.ViewModel = null;
            ValidationBehavior.ClearHasErrorProperty(this.firstNameTextBox);
            ValidationBehavior.ClearHasErrorProperty(this.lastNameTextBox);
            ValidationBehavior.ClearHasErrorProperty(this.emailAddressTextBox);
        }


        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushing first and last name on load runs their data-error checks at once, before the
            // user types. The e-mail box is checked only once edited.
            this.firstNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            this.lastNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
        #endregion
       

        
    }
}
