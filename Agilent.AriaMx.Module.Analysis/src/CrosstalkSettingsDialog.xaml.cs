/*
 * Window that hosts the crosstalk settings view model. MEF imports the view model into ViewModel,
 * which makes it the DataContext and gives it this window's CloseDialog, so the view model can
 * close the dialog.
 */
using System.Windows;
using System.Windows.Controls;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for CrosstalkSettingsDialog.xaml
    /// </summary>
    public partial class CrosstalkSettingsDialog : Window
    {
        
        public CrosstalkSettingsDialog()
        {
            InitializeComponent();
        }

        [Import]
        public CrosstalkSettingsViewModel ViewModel
        {
            get { return DataContext as CrosstalkSettingsViewModel; }

            set
            {
                DataContext = value;
                value.CloseDialogAction = CloseDialog;
            }

        }
        /// <summary>
        /// Clearing CloseDialogAction drops the view model's link back to this window. When the
        /// close starts in the view model, CleanUp runs a second time here.
        /// </summary>
        public void CloseDialog()
        {
            ViewModel.CleanUp();
            ViewModel.CloseDialogAction = null;
            Close();
        }
    }

}
