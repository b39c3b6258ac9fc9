/*
 * Shows the user management view model in a window and decides whether the window may close.
 * Setting ViewModel makes it the DataContext and, if it has no close action yet, gives it one that
 * closes this window. On closing, the view model's close constraints are checked: a constraint
 * flagged false shows an OK message and keeps the window open, while one flagged true asks a
 * Yes/No question and allows closing only on Yes. Once closing goes ahead, the view model drops
 * its event aggregator subscriptions.
 */
namespace Agilent.AriaMx.Module.UserManagement
{
    using Agilent.AriaMx.CommonControls;
    using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using Telerik.Reporting.Processing;
    using Telerik.Reporting;
    using System.Windows.Markup;

    [Export(typeof(IUserManagementDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class UserManagementDialog : Window, IUserManagementDialog
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public UserManagementDialog()
        {
           
            this.InitializeComponent();
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        [Import]
        public UserManagementViewModel ViewModel
        {
            get
            {
                return this.DataContext as UserManagementViewModel;
            }
            set
            {
                this.DataContext = value;

                // An existing close action is kept, so a view model already wired to another
                // window still closes that one; a null value only clears the DataContext.
                if (value != null && value.CloseDialogAction == null)
                {
                    value.CloseDialogAction = new Action(this.CloseDialog);
                }
            }
        }

        /// <summary>
        /// Check the According Dialog close constraints
        /// </summary>
        /// <returns>bool</returns>
        private bool CanCloseDialog()
        {
            // Each constraint value pairs a message with a flag. Any false entry is shown before
            // any true entry, whatever their order; among entries with the same flag, the first
            // found in Values is used.
            if (this.ViewModel.DialogCloseConstraints.Count > 0)
            {
                var userNameCond = this.ViewModel.DialogCloseConstraints.Values.Where(p => (p.Item2) == false).FirstOrDefault();
                if (userNameCond != null)
                {
                    return ErrorMessageDialog(userNameCond);
                }
                else
                {
                    var cond = this.ViewModel.DialogCloseConstraints.Values.Where(p => p.Item2 == true).FirstOrDefault();
                    if (cond == null)
                        return true;
                    else
                    {
                        return ErrorMessageDialog(cond);
                    }

                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Close Window
        /// </summary>
        private void CloseDialog()
        {
            this.Close();
        }

        /// <summary>
        /// Error message dialog on closing
        /// </summary>
        /// <param name="closureDetails">details</param>
        /// <returns>bool</returns>
        private bool ErrorMessageDialog(Tuple<string, bool> closureDetails)
        {
            // A true flag asks Yes/No and lets the user decide. A false flag only informs and
            // always blocks closing.
            if (closureDetails.Item2)
            {
                var dlg = new MessageBoxCustom(closureDetails.Item1, LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question);
                // Configure dialog box
                dlg.Dialog.Owner = Application.Current.MainWindow;

                // Open dialog box modally 
                dlg.ShowDialog();

                // Any result other than Yes, for example dismissing the box, counts as No and
                // keeps the window open.
                if (dlg.Result.DialogResult == MessageBoxCustomResult.Yes)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                var dlg = new MessageBoxCustom(closureDetails.Item1, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Question);
                // Configure dialog box
                dlg.Dialog.Owner = Application.Current.MainWindow;

                // Open dialog box modally 
                dlg.ShowDialog();
                return false;


            }
        }
        
        private void UserManagement_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window open and leaves the view model's subscriptions in place.
            if (!this.CanCloseDialog())
            {
                e.Cancel = true;
            }
            else
            {


                // This runs only after closing is certain, so a cancelled close still leaves the
                // window receiving events.
                ViewModel.UnsubscribeEventAggregatorEvents();

            }
        }
    }
}
