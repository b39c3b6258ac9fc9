/*
 * Dialog window whose view model is injected through the imported ViewModel property. The setter
 * points the view model's CloseWindow and CleanupAction delegates at this window and clears them
 * on any view model it replaces. When the view model runs CleanupAction, the window sets ViewModel
 * to null, which detaches both sides.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace Agilent.AriaMx.Module.Reports
{
    [Export(typeof(ValidateUserWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ValidateUserWindow : Window
    {
        #region Constructors
        public ValidateUserWindow()
        {
            this.InitializeComponent();
        }

        #endregion
       
        #region Properties

        [Import]
        public ValidateUserViewModel ViewModel
        {
            get { return this.DataContext as ValidateUserViewModel; }
            set
            {
                // Clearing the old view model's delegates stops it from closing or cleaning up
                // this window after it has been replaced.
                if (ViewModel != null)
                {
                    ViewModel.CloseWindow = null;
                    ViewModel.CleanupAction = null;
                }

                this.DataContext = value;

                if (ViewModel != null)
                {
                    ViewModel.CloseWindow = this.CloseWindow;
                    ViewModel.CleanupAction = Cleanup;
                }
            }
        }

        #endregion
        
        #region Methods
        private void CloseWindow(bool dialogResult)
        {
            DialogResult = dialogResult;
        }

        private void Cleanup()
        {
            // Going through the setter clears both delegates before DataContext becomes null.
            ViewModel = null;
        }

        #endregion
        
    }
}
