/*
 * Code-behind for the LIMS import wizard view, with a new instance made for each import and
 * exported to the LimsDataImportWizardRegion region. The imported view model becomes the
 * DataContext and is given callbacks for message boxes. Wizard events then drive it: finishing
 * runs the import, and browsing sets the file name and loads the file. Unselect and unload
 * handlers on the file info and preview pages toggle an idle flag and wizard buttons.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using ActiproSoftware.Windows.Controls.Wizard;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.ImportFromLimsFile.ViewModels;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.ImportFromLimsFile.Views
{
    [PartCreationPolicy(CreationPolicy.NonShared), ViewExport(RegionName = "LimsDataImportWizardRegion")]
    public partial class ImportFromLimsFileWizard : UserControl
    {
        #region Member Variables

        private IEventAggregator m_eventAggregator = null;
        private SubscriptionToken m_unsubscribeEventAggregatorToken = null;

        #endregion Member Variables

        #region Constructors
        public ImportFromLimsFileWizard()
        {
            this.InitializeComponent();
        }
        #endregion Constructors

        #region Properties

        [Import]
        public IEventAggregator EventAggregator
        {
            set
            {
                m_eventAggregator = value;
                // Subscribes on the UI thread with a kept-alive subscriber, filtered to payloads
                // equal to ViewModel.Key. ViewModel is read when an event is published, not here,
                // so the order in which the two imports are set does not matter. The first
                // matching event removes the subscription and clears the token.
                m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(n =>
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                }, ThreadOption.UIThread, true, n => n == ViewModel.Key);
            }
        }

        /// <summary>
        /// The setter stores the view model as DataContext, which the getter casts back. It also
        /// hands the view model delegates that route its message box requests through this control.
        /// </summary>
        [Import]
        public ImportFromLimsFileWizardViewModel ViewModel { get { return DataContext as ImportFromLimsFileWizardViewModel; } set { DataContext = value; value.ShowMessageBoxFunc = (m, c, b, i) => this.ShowMessageBox(m, c, b, i); value.ShowErrorMessageAction = this.ShowErrorMessageBox; } }
        #endregion Properties

        private void Wizard_Finished(object sender, RoutedEventArgs e)
        {
            ViewModel.DoImport();
        }

        private void PlateSetupMappedPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {            
            ViewModel.DoRaisePropertyChanged();
        }

        private void OnLimsFileBrowser_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = false;
            // Each extension appears twice, once in the label and once as the pattern. This gives
            // two entries: the localized LimsDataFiles label with *.csv and the TextFiles label
            // with *.txt.
            fileDialog.Filter = String.Format("{0} (*{1})|*{1}|{2} (*{3})|*{3}", LocalizationManager.GetLocalizedString("LimsDataFiles"), ".csv", LocalizationManager.GetLocalizedString("TextFiles"), ".txt");
            fileDialog.DefaultExt = ".txt"; 
            fileDialog.FilterIndex = 3;
            bool? result = fileDialog.ShowDialog();
            if (result == true)
            {
                // The chosen file is read at once, as the view model's own browse command does.
                ViewModel.LimsFileName = fileDialog.FileName;
                // If CanExecute refuses, the file name is still stored but nothing is loaded.
                if (ViewModel.LoadLimsFileCommand.CanExecute(null))
                {
                    ViewModel.LoadLimsFileCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// The flag and this Next button are both cleared here; the button is turned back on only
        /// in PlateSetupPreviewPagee_Unloaded.
        /// </summary>
        private void FileInfoPage_Unselecting(object sender, WizardSelectedPageChangeEventArgs e)
        {
            this.ViewModel.IsLimsFileDataPageIdle = false;
            this.fileInfoPage.NextButtonEnabled = false;
        }

        /// <summary>
        /// This mirrors the file info handler: the preview page's Back button returns only in
        /// FileInfoPage_Unloaded, and either unload sets the idle flag back to true.
        /// </summary>
        private void PlateSetupPreviewPagee_Unselecting(object sender, WizardSelectedPageChangeEventArgs e)
        {
            this.ViewModel.IsLimsFileDataPageIdle = false;
            this.PlateSetupPreviewPagee.BackButtonEnabled = false;
        }

        private void PlateSetupPreviewPagee_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsLimsFileDataPageIdle = true;
            this.fileInfoPage.NextButtonEnabled = true;
        }

        private void FileInfoPage_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.IsLimsFileDataPageIdle = true;
            this.PlateSetupPreviewPagee.BackButtonEnabled = true;
        }
    }
}
