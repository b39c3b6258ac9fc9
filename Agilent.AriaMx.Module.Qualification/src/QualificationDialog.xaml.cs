using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Login;
using Microsoft.Win32;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// qualification dialog export service
    /// </summary>
    [Export(typeof(IQualificationDialog)), PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]    
    public partial class QualificationDialog : Window, IQualificationDialog
    {
        #region Data members
        /// <summary>
        /// view model
        /// </summary>

        private QualificationViewModel m_viewModel;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the view model for qualification.
        /// </summary>
        [Import]
        public QualificationViewModel ViewModel
        {
            get { return m_viewModel; }
            set
            {          
                // Assigning the same view model again returns early, so the callbacks and
                // DataContext are not reset.
                if (value == m_viewModel)
                    return;

                m_viewModel = value;

                // DataContext and the view model callbacks are set together, so the view model can
                // only raise dialogs after it is bound to this window.
                DataContext = value;
                // Each callback makes its dialog owned by this window, so the prompts stay above
                // it while a test is running.
                value.ShowErrorMessageAction = ShowErrorMessage;
                value.ShowInputDialogAction = ShowInputDialog;
                value.ShowFileDialogAction = ShowFileDialog;
                value.ShowLoginFunc = ShowLogin;
                value.ShowFileSaveDialogForReportFileNameAction = ShowFileSaveDialogForReportFileName;
                value.ShowMessageBoxFunc = ShowMessageBox;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initialize a new instance of the <see cref="QualificationDialog" />.
        /// </summary>
        public QualificationDialog()
        {
            InitializeComponent();
            HelpProvider.SetState(Infrastructure.Pages.IQOQPQ);
        }
        #endregion

        #region Private methods        
        /// <summary>
        /// Shows the login dialog.
        /// </summary>
        /// <param name="viewModel">Login view model.</param>
        /// <returns>true if logged in successfully, false otherwise.</returns>
        private bool ShowLogin(object viewModel)
        {
            LoginViewModel loginViewModel = viewModel as LoginViewModel;
            // The view model passed in is cast with "as"; an object that is not a LoginViewModel
            // leaves it null and fails at the AccessCleared read.
            LoginDialog dialog = new LoginDialog() { LoginViewModel = loginViewModel, Owner = this };
            dialog.ShowDialog();

            // The result comes from the view model, not the dialog's return value, so closing the
            // login window without signing in gives false.
            return loginViewModel.AccessCleared;
        }

        /// <summary>
        /// Action for showing input dialog.
        /// </summary>
        /// <param name="window">window.</param>
        private void ShowInputDialog(Window window)
        {
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Show file dialog.
        /// </summary>
        /// <returns>The selected fine name.</returns>
        private string ShowFileDialog()
        {
            FileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }

            // Null means the user cancelled; callers must handle it rather than an empty string.
            return null;
        }

        /// <summary>
        /// Action for displaying error message.
        /// </summary>
        /// <param name="message">message.</param>
        private void ShowErrorMessage(string message)
        {
            MessageBoxCustom messagebox = new MessageBoxCustom(message, LocalizationManager.GetLocalizedString("Error"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
            messagebox.Dialog.Owner = this;
            messagebox.ShowDialog();
        }

        /// <summary>
        /// file save dialog window for report file name.
        /// </summary>
        private void ShowFileSaveDialogForReportFileName()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = System.IO.Path.GetFileName(ViewModel.ReportFileName);
            dialog.Filter = "PDF (*.pdf)|*.pdf";
            dialog.AddExtension = true;            
            // Path and file checks are off so a new file, or a folder that does not exist yet, can
            // be picked for the report.
            dialog.CheckPathExists = false;
            dialog.CheckFileExists = false;
            // With a bare file name and no folder this yields an empty string, and the dialog
            // opens in its default folder.
            dialog.InitialDirectory = System.IO.Path.GetDirectoryName(ViewModel.ReportFileName);
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // A confirmed dialog can still return an empty name; in that case the report name is
            // left unchanged.
            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }

            //In order to automatically extend the file. User input path from text box, populate via two-way binding is binded with user instance, however loaded project 
            //may mandatorily assign with its own path. So assign the file name directly to textbox isntead of bindingexpression.
            this.reportNameTextBox.Text = dialog.FileName.AddDefaultFileExtension(".pdf");
            //Force binding due to path update
            BindingExpression exp = this.reportNameTextBox.GetBindingExpression(TextBox.TextProperty);
            // The text box was written directly, so the binding source is pushed by hand; without
            // this the view model keeps the old file name.
            exp.UpdateSource();
            ScrollReportNameTextToEnd();
        }

        /// <summary>
        /// show message box
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">caption.</param>
        /// <param name="buttons">Buttons.</param>
        /// <param name="icon">icon.</param>
        /// <returns></returns>
        private MessageBoxCustomResult ShowMessageBox(string message, string caption, MessageBoxCustomButton buttons, MessageBoxCustomIcon icon)
        {
            MessageBoxCustom messagebox = new MessageBoxCustom(message, caption, buttons, icon);
            messagebox.Dialog.Owner = this;
            messagebox.ShowDialog();

            return messagebox.Result.DialogResult;
        }
        /// <summary>
        /// set caret index to end
        /// </summary>
        private void ScrollReportNameTextToEnd()
        {
            //Put focus back to report name text box
            this.reportNameTextBox.Focus();
            //Move cursor to end
            this.reportNameTextBox.CaretIndex = this.reportNameTextBox.Text.Length;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// handles the event when change button of report name is clicked.
        /// </summary>
        /// <param name="sender">event raiser.</param>
        /// <param name="e">Routed event args.</param>        
        private void ReportNameChangeButton_Click(object sender, RoutedEventArgs e)
        {
            ShowFileSaveDialogForReportFileName();
        }

        /// <summary>
        /// handles the text changed event of text box showing the status of the qualification progress.
        /// </summary>
        /// <param name="sender">event raiser.</param>
        /// <param name="e">text changed event args.</param>
        private void StatusTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // Scrolling on every change keeps the latest status line in view as progress is
            // appended.
            textbox.ScrollToEnd();
        }

        /// <summary>
        /// Checks if the dialog can be closed.
        /// </summary>
        /// <param name="sender">event raiser.</param>
        /// <param name="e">Cancel event args.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ViewModel.IsRunning)
            {
                // Closing is refused while a test runs; the view model is then not disposed and
                // the test keeps its dialog and callbacks.
                e.Cancel = true;
                this.ShowErrorMessageBox(LocalizationManager.QualificationMessageCannotClose);                
                return;
            }
           // adding help ID brfore dispose
            string CurrentPage = HelpProvider.GetCurrentState();
            // Both branches set the same startup help page, so the help state is always reset
            // whatever page was current.
            if (CurrentPage == "IQOQPQ")
            {
                HelpProvider.SetState(Infrastructure.Pages.GettingStarted);
            }
            else
            {
                HelpProvider.SetState(Infrastructure.Pages.GettingStarted);
            }
            // Dispose runs only after the running check passes, so a cancelled close never tears
            // down a live view model.
            ViewModel.Dispose();
        }

        /// <summary>
        /// Handles the event when window is loaded.
        /// </summary>
        /// <param name="sender">event raiser.</param>
        /// <param name="e">routed event args.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.ScrollReportNameTextToEnd();
        }

        /// <summary>
        /// Handles the event the content of report file name is changed.
        /// </summary>
        /// <param name="sender">event raiser.</param>
        /// <param name="e">content changed event args.</param>
        private void ReportNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ScrollReportNameTextToEnd();
        }
        #endregion
    }
}
