/*
 * Hosts the file explorer window and supplies its view model with the desktop dialogs and window
 * actions it calls back into: a save dialog for experiments or templates, a folder picker, message
 * boxes, closing, and enabling the title-bar close button. User actions go the other way:
 * searching, double-clicking a directory and picking a template file to upload call straight into
 * the view model. Closing is gated by the view model's CanClose, and CleanUp detaches the handlers
 * and drops the view model.
 */
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Interaction logic for FileExplorerView.xaml
    /// </summary>
    public partial class FileExplorerView : Window, ICleanable
    {
        /// <summary>
        /// Builds the view and its view model, and hands the view model the dialogs it opens.
        /// </summary>
        public FileExplorerView()
        {
            InitializeComponent();
            ViewModel = new FileExplorerViewModel();
            ViewModel.SaveAsExperimentFunction = ShowSaveExperimentDialog;
            ViewModel.ShowMessageBox = (message, caption, button, icon) => this.ShowMessageBox(message, caption, button, icon);
            ViewModel.OpenDefaultCopyLocationFunction = ShowCopyLocationDialog;
            ViewModel.CloseDialog = CloseDialog;
            ViewModel.EnableWindowCloseButton = EnableCloseWindowButton;
        }

        /// <summary>
        /// Returns the folder chosen from the current one, or null when the dialog is cancelled.
        /// </summary>
        private string ShowCopyLocationDialog(string currentFolder)
        {
            var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.SelectedPath = currentFolder;
            return folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? folderDialog.SelectedPath : null;
        }

        public FileExplorerViewModel ViewModel
        {
            get { return DataContext as FileExplorerViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Returns the full path to save to, with the default extension added, or null when the
        /// dialog is cancelled or the user declines to shorten an overlong name. The template flag
        /// picks both the filter and the default extension.
        /// </summary>
        private string ShowSaveExperimentDialog(string fileName, string filePath,
            bool isTemplateFile)
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.FileName = fileName;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = filePath;

            if (isTemplateFile)
            {
                saveFileDialog.Filter = StorageData.s_fileDialogTemplateFilter;
                saveFileDialog.DefaultExt = StorageData.TEMPLATE_EXT;
            }
            else
            {
                saveFileDialog.Filter = StorageData.s_fileDialogSingleExperimentOnlyFilter;
                saveFileDialog.DefaultExt = StorageData.EXPERIMENT_EXT;
            }

            if (saveFileDialog.ShowDialog() == true)
            {
                // Only the name without its extension is limited to 90 characters; e.g. a
                // 95-character name prompts, and Yes keeps its first 90 characters in the chosen
                // folder.
                if (System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.SafeFileName).Length > 90)
                {
                    var result = ExtensionsMethod.ShowMessageBox(this, string.Format(LocalizationManager.MaxLengthOfExperimentFilenameMessage, 90),
                        LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question);
                    /// Yes
                    if (result == MessageBoxCustomResult.Yes)
                    {
                        // Cut the original file name into 90 characters
                        var cutFileName = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.SafeFileName).Substring(0, 90);
                        // The cut name has lost its extension, so the path is rebuilt from the
                        // chosen folder and that name, then passed to AddDefaultFileExtension with
                        // the dialog's default extension.
                        var saveFileFullPath = $"{System.IO.Path.GetDirectoryName(saveFileDialog.FileName)}\\{cutFileName}";
                        return saveFileFullPath.AddDefaultFileExtension(saveFileDialog.DefaultExt);
                    }
                    else
                        return null;
                }
                else
                    return saveFileDialog.FileName.AddDefaultFileExtension(saveFileDialog.DefaultExt);
            }
            return null;
        }

        public void EnableCloseWindowButton(bool enabled)
        {
            // Marshals to the UI thread through the application dispatcher, so callers need not be
            // on it; Invoke blocks until the handle is read and the button state set.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                Win32API.EnableCloseWindowButton(hwnd, enabled);
            }));
        }

        public void CloseDialog()
        {
            Close();
        }

        private void searchTxtBox_OnSearch(object sender, RoutedEventArgs e)
        {
            // The search box raises a routed event whose arguments carry the keyword; marking it
            // handled stops it from bubbling further.
            var searchTextEventArgs = e as SearchTextEventArgs;
            ViewModel.SearchFiles(searchTextEventArgs.Keyword);
            e.Handled = true;
        }

        private void SendTemplateImageButton_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = StorageData.s_fileDialogTemplateFilter;
            openFileDialog.DefaultExt = StorageData.TEMPLATE_EXT;
            if (openFileDialog.ShowDialog() == true)
            {
                var newFilePath = openFileDialog.FileName;
                // The filter does not stop the user from typing another file name, so the lowered
                // extension is checked again before the upload.
                if (System.IO.Path.GetExtension(newFilePath).ToLower() == StorageData.TEMPLATE_EXT)
                {
                    ViewModel.UploadTemplateFile(openFileDialog.FileName, openFileDialog.SafeFileName);
                }
                else
                {
                    this.ShowErrorMessageBox(LocalizationManager.GetLocalizedString("FileTypeNotRecognized"));
                }
            }
            e.Handled = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window open while the view model reports it cannot close;
            // otherwise the view model is told to close before the window goes.
            if (!ViewModel.CanClose())
            {
                e.Cancel = true;
            }
            else
            {
                ViewModel.Close();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the window becomes visible, the close button is enabled only if no progress bar
            // is showing.
            if (e.NewValue is bool && (bool)e.NewValue == true)
            {
                EnableCloseWindowButton(!ViewModel.ShowProgressBar);
            }
        }

        private void ListBoxItem_DoubleClick(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // The item's content is its FileViewModel; only directories react to a double-click,
            // by being opened in the view model.
            FileViewModel fileViewModel = (FileViewModel)((ListBoxItem)sender).Content;
            if (fileViewModel.FileType == FileType.Directory)
            {
                ViewModel.OpenSubDirectory(fileViewModel);
            }
        }

        public void CleanUp()
        {
            // Detaches the button and search handlers, then cleans up the view model and clears
            // the data context.
            sendTemplateImageButton.Click -= SendTemplateImageButton_Click;
            searchTxtBox.OnSearch -= searchTxtBox_OnSearch;
            ViewModel.CleanUp();
            ViewModel = null;
        }
    }
}
