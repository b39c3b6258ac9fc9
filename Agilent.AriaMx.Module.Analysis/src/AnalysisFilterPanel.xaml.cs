/*
 * A WPF user control, composed through MEF, that hosts two imported filter panels, one for dyes
 * and one for wells, and acts as the view for an imported view model. The constructor resolves its
 * services from the service locator, loads the stored list of recently used HCP files and
 * subscribes to three event aggregator events. The view model receives ShowOpenHCPFileDialog and
 * ShowMessageDialog as delegates and executes BrowseHCPFileCommand. The panel rebuilds a context
 * menu either of recently used HCP files or, in compliance mode, of compliance experiments. When
 * the selected experiment's cleanup events arrive, it detaches a handler, drops its subscription
 * tokens and nulls its tri-state button fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using System.IO;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Model.Analysis;
using System.Diagnostics;
using System.Windows.Threading;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Localization;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for AnalysisFilterPanel.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AnalysisFilterPanel : UserControl
    {
        #region Member variables

        IExperimentService m_experimentService;
        IEventAggregator m_eventAggregator;
        IUserConfigStorage m_userConfigManager;
        /// <summary>
        /// Stored recently-used-file config. It is reloaded whenever
        /// GetMostRecentUsedHCPFileListEvent fires outside compliance mode.
        /// </summary>
        MostRecentUsedHCPFile m_mruHCPFileList;
        /// <summary>
        /// Copy of the config's file list. UpdateMRUHCPFileMenuItems reassigns it each time it
        /// builds the menu.
        /// </summary>
        List<HCPFileInfo> m_mruHCPFileDataList;
        /// <summary>
        /// The three tokens are kept so UnsubscribeEventAggregatorEvents can detach each
        /// subscription, and each is set to null once it is released.
        /// </summary>
        SubscriptionToken m_unsubscribeEventAggregatorToken;
        SubscriptionToken m_unsubscribeEventHandlersToken;
        SubscriptionToken m_getMostRecentUsedHCPFileToken;

        /// <summary>
        /// The default is PlotView, so assigning PlotView first does not reach the view model.
        /// </summary>
        private AnalysisFilterPanelType m_analysisFilterPanelType = AnalysisFilterPanelType.PlotView;

        #endregion

        // Using a DependencyProperty as the backing store for IsShowSelectData.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsShowSelectDataProperty =
            DependencyProperty.Register("IsShowSelectData", typeof(bool), typeof(AnalysisFilterPanel), new PropertyMetadata(true));

        #region Constructor

        public AnalysisFilterPanel()
        {
            // InitializeComponent runs first so that named elements and resources exist before any
            // subscription handler can use them.
            InitializeComponent();

            // retrieve services        
            m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();
            // A missing stored config falls back to a new, empty object, so later reads of
            // MostRecentUsedHCPFileList do not dereference null.
            m_mruHCPFileList = m_userConfigManager.LoadConfig<MostRecentUsedHCPFile>() ?? new MostRecentUsedHCPFile();

            // initialize eventAggregator
            InitializeEventAggregator();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter dereferences value, so a null import throws. It hands the dialog callbacks to
        /// the view model and then makes it the DataContext. The getter returns null while the
        /// DataContext is anything else.
        /// </summary>
        [Import]
        public AnalysisFilterPanelViewModel ViewModel
        {
            get
            {
                return DataContext as AnalysisFilterPanelViewModel;
            }
            set
            {
                value.OpenHCPFileFunction = ShowOpenHCPFileDialog;
                value.ShowMessageBox = ShowMessageDialog;
                DataContext = value;
            }
        }

        /// <summary>
        /// The setter tags the imported panel as the dye filter before placing it in its content
        /// control.
        /// </summary>
        [Import]
        public FilterPanel TargetFilterPanel
        {
            get
            {
                return targetFilterContentControl.Content as FilterPanel;
            }
            set
            {
                value.FilterType = FilterType.Dye;
                targetFilterContentControl.Content = value;
            }
        }

        /// <summary>
        /// The setter tags the imported panel as the well filter before placing it in its content
        /// control.
        /// </summary>
        [Import]
        public FilterPanel WellTypeFilterPanel
        {
            get
            {
                return wellTypeFilterContentControl.Content as FilterPanel;
            }
            set
            {
                value.FilterType = FilterType.Well;
                wellTypeFilterContentControl.Content = value;
            }
        }

        /// <summary>
        /// The setter always pushes the page to both filter panels, even when the value is
        /// unchanged. Only a real change reaches the view model. For example, PlotView maps to
        /// GraphicalDisplayPage and any other value maps to SetAnalysisCriteriaPage.
        /// </summary>
        public AnalysisFilterPanelType AnalysisFilterPanelType
        {
            get { return m_analysisFilterPanelType; }
            set
            {
                TargetFilterPanel.FilterPanelPage = (value == AnalysisFilterPanelType.PlotView) ? Pages.GraphicalDisplayPage : Pages.SetAnalysisCriteriaPage;
                WellTypeFilterPanel.FilterPanelPage = TargetFilterPanel.FilterPanelPage;

                if (m_analysisFilterPanelType == value)
                    return;

                m_analysisFilterPanelType = value;
                ViewModel.AnalysisFilterPanelType = m_analysisFilterPanelType;
            }
        }

        public List<HCPFileInfo> MRUHCPFileList
        {
            set
            {
                m_mruHCPFileDataList = value;
            }
            get
            {
                return m_mruHCPFileDataList;
            }
        }

        public bool IsShowSelectData
        {
            get { return (bool)GetValue(IsShowSelectDataProperty); }
            set { SetValue(IsShowSelectDataProperty, value); }
        }

        #endregion

        #region Private Functions

        private void InitializeEventAggregator()
        {
            // get the list of most recent used HCP files
            m_getMostRecentUsedHCPFileToken = m_eventAggregator.GetEvent<GetMostRecentUsedHCPFileListEvent>()
                .Subscribe((n) =>
                {
                    // In compliance mode the file config is not reloaded, and the menu is built
                    // from the view model's compliance collection instead.
                    if (!ApplicationConfigurations.InComplianceMode)
                    {
                        m_mruHCPFileList = m_userConfigManager.LoadConfig<MostRecentUsedHCPFile>() ?? new MostRecentUsedHCPFile();
                        MRUHCPFileList = m_mruHCPFileList.MostRecentUsedHCPFileList;
                    }
                    // The third argument to Subscribe keeps a strong reference to the handler, so
                    // the handler stays alive until the token is unsubscribed.
                    UpdateMRUHCPFileMenuItems();
                }, ThreadOption.PublisherThread, true);

            if (m_eventAggregator != null)
            {
                //unsubscribes all eventHandlers from all views
                m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>()
                    .Subscribe((n) => { UnsubscribeEvents(); }, ThreadOption.PublisherThread, true, n => n == m_experimentService.SelectedExperimentKey);

                //unsubscribes all AggregatorEvents (and cleans them up), called on ExperimentClosed
                m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>()
                    .Subscribe((n) => { UnsubscribeEventAggregatorEvents(); }, ThreadOption.PublisherThread, true, n => n == m_experimentService.SelectedExperimentKey);
            }
        }

        /// <summary>
        /// Only the Checked handler of the calibration toggle button is detached here. The token
        /// subscriptions are released separately.
        /// </summary>
        private void UnsubscribeEvents()
        {
            applyHRMCalibrationToggleButton.Checked -= new System.Windows.RoutedEventHandler(ApplyHRMCalibrationToggleButton_Checked);
        }

        /// <summary>
        /// Each token is released behind a null check and then cleared, so a second call does not
        /// unsubscribe again. CleanUp still runs each time.
        /// </summary>
        private void UnsubscribeEventAggregatorEvents()
        {
            if (m_eventAggregator != null)
            {
                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_unsubscribeEventAggregatorToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                    m_unsubscribeEventAggregatorToken = null;
                }

                // unsubscription for most recently used HCP files
                if (m_getMostRecentUsedHCPFileToken != null)
                {
                    m_eventAggregator.GetEvent<GetMostRecentUsedHCPFileListEvent>().Unsubscribe(m_getMostRecentUsedHCPFileToken);
                    m_getMostRecentUsedHCPFileToken = null;
                }
                //Last usage of M_eventAggregator on the way out to clean up!
            }
            CleanUp();
        }

        /// <summary>
        /// File.Exists runs on a separate task, and the caller waits at most 3000 ms. A timeout
        /// counts as missing, so a path on a share that does not answer within three seconds
        /// returns false.
        /// </summary>
        private bool IsFileExist(string filePath)
        {
            Task<bool> hasFileTask = new Task<bool>(() =>
                    {
                        return File.Exists(filePath);
                    });

            hasFileTask.Start();
            return hasFileTask.Wait(3000) && hasFileTask.Result;
        }

        /// <summary>
        /// The menu is cleared and rebuilt on every call. Calls come from the MRU event and from
        /// each opening of the toggle button.
        /// </summary>
        private void UpdateMRUHCPFileMenuItems()
        {
            if (!ApplicationConfigurations.InComplianceMode)
            {
                MostRecentlyUsedHCPFileMenuItem hRMCalibrationFilesMenuItem = this.FindResource("MostRecentlyUsedHCPFileMenuItems") as MostRecentlyUsedHCPFileMenuItem;
                hRMCalibrationFilesMenuItem.Clear();

                // The list is taken from the stored config again, not from whatever MRUHCPFileList
                // last held.
                MRUHCPFileList = m_mruHCPFileList.MostRecentUsedHCPFileList;

                if (MRUHCPFileList != null && MRUHCPFileList.Count > 0)
                {
                    // Files are ordered newest first by LastOpenedDateTime.
                    var orderedFileList = MRUHCPFileList.OrderByDescending(x => x.LastOpenedDateTime);

                    foreach (HCPFileInfo mruHCPFile in orderedFileList)
                    {
                        var menuItem = new MenuItem();
                        menuItem.Header = Path.GetFileNameWithoutExtension(mruHCPFile.Path);
                        menuItem.Command = ViewModel.BrowseHCPFileCommand;
                        // The file path is the command parameter. Compliance items use a
                        // different, combined parameter.
                        menuItem.CommandParameter = mruHCPFile.Path;
                        // Disable MRU list item that has no physical file
                        menuItem.IsEnabled = IsFileExist(mruHCPFile.Path);
                        menuItem.ToolTip = menuItem.IsEnabled ? mruHCPFile.Path :
                                                                string.Format(LocalizationManager.HCPFileNotExists, mruHCPFile.Path);

                        // The tooltip still shows on a disabled item, so the user can see why a
                        // file cannot be chosen.
                        ToolTipService.SetShowOnDisabled(menuItem, true);
                        hRMCalibrationFilesMenuItem.Add(menuItem);
                    }
                }
                else
                {
                    // A null or empty list produces a single disabled N/A item.
                    hRMCalibrationFilesMenuItem.Add(new MenuItem() { Header = "N/A", IsEnabled = false });
                    return;
                }
            }
            else
            {
                MostRecentlyUsedHCPFileMenuItem hRMCalibrationFilesMenuItem = this.FindResource("MostRecentlyUsedHCPFileMenuItems") as MostRecentlyUsedHCPFileMenuItem;
                hRMCalibrationFilesMenuItem.Clear();

                // Only a null collection produces N/A. An empty collection leaves the menu with no
                // items.
                if (ViewModel.ComplianceExperimentInfoCollection != null)
                {
                    ObservableCollection<ComplianceExperimentInfo> complianceExperimentInfoCollection = ViewModel.ComplianceExperimentInfoCollection;
                    
                    var orderedComplianceList = complianceExperimentInfoCollection.OrderByDescending(x => x.Date);

                    foreach (ComplianceExperimentInfo complianceExperiment in orderedComplianceList)
                    {
                        var menuItem = new MenuItem();
                        menuItem.Header = complianceExperiment.ExperimentName;
                        menuItem.Command = ViewModel.BrowseHCPFileCommand;
                        // The parameter joins two ids with a semicolon. For example, ExperimentId
                        // "12" and ExperimentDataId "7" give "12;7".
                        menuItem.CommandParameter = complianceExperiment.ExperimentId + ";" + complianceExperiment.ExperimentDataId;

                        hRMCalibrationFilesMenuItem.Add(menuItem);
                    }
                }
                else
                {
                    hRMCalibrationFilesMenuItem.Add(new MenuItem() { Header = "N/A", IsEnabled = false });
                }
            }
        }

        /// <summary>
        /// Returns the chosen file path or experiment id, or null when nothing valid is picked.
        /// IsImportedHCPFile is recomputed before returning null.
        /// </summary>
        private string ShowOpenHCPFileDialog()
        {
            if(ViewModel != null)
            {
                // IsImportedHCPFile is true only when calibration data exists and its
                // TemperatureOffsetList has at least one entry.
                ViewModel.IsImportedHCPFile = (ViewModel.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null &&
                                               ViewModel.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() > 0);
            }

            if (ApplicationConfigurations.InComplianceMode)
            {
                // The dialog is resolved as a Window so that its owner can be set. The compliance
                // data is passed in through the IFileOpenDialog interface.
                var openFileDialog = ServiceLocator.Current.GetInstance<IFileOpenDialog>() as Window;
                openFileDialog.Owner = System.Windows.Application.Current.MainWindow;
                ((IFileOpenDialog)openFileDialog).ExperimentInfoCollection = ViewModel.ExperimentInfoCollection;
                openFileDialog.ShowDialog();
                bool? dialogResult = openFileDialog.DialogResult;

                // Returns an id only when the dialog returned true and an experiment was selected.
                // Otherwise the stored compliance selection is cleared.
                if (dialogResult.HasValue && dialogResult.Value && ((IFileOpenDialog)openFileDialog).SelectedExperimentInfo != null)
                {
                    ViewModel.SelectedExperimentComplianceInfo = ((IFileOpenDialog)openFileDialog).SelectedExperimentInfo;
                    return ((IFileOpenDialog)openFileDialog).SelectedExperimentInfo.ExperimentId;
                }
                else
                    ViewModel.SelectedExperimentComplianceInfo = null;
            }
            else
            {
                // show HCP Registration File
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Multiselect = false;
                // The filter and default extension are both built from StorageData.EXPERIMENT_EXT.
                openFileDialog.Filter = string.Format("HCP Experiment Files(*{0})|*{0}", StorageData.EXPERIMENT_EXT);
                openFileDialog.DefaultExt = StorageData.EXPERIMENT_EXT;
                bool? dialogResult = openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow);

                // Process input if the user clicked OK.
                if (dialogResult == true && dialogResult.HasValue)
                {
                    // if filename is empty or file is not HCP Registration File
                    if (String.IsNullOrWhiteSpace(openFileDialog.FileName) ||
                        !Path.GetExtension(openFileDialog.FileName).ToLower().Equals(StorageData.EXPERIMENT_EXT))
                    {
                        // A blank name or a file whose lower-cased extension does not equal
                        // EXPERIMENT_EXT shows an error, and the method then falls through to
                        // return null.
                        this.ShowErrorMessageBox(LocalizationManager.GetLocalizedString("FileTypeNotRecognized"));
                    }
                    else
                    {
                        return openFileDialog.FileName;
                    }
                }
            }

            // Cancelled or rejected selections reach this point.
            ViewModel.IsImportedHCPFile = (ViewModel.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData != null &&
                                           ViewModel.PlateRunScreenSetModel.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() > 0);
            return null;
        }

        ///<summary>
        /// Invoke A Message Dialog
        /// </summary>
        public MessageBoxCustomResult ShowMessageDialog(string msgText, string caption, MessageBoxCustomButton messagebuttons, MessageBoxCustomIcon uiimage)
        {
            MessageBoxCustom messageDlg = new MessageBoxCustom(msgText, caption, messagebuttons, uiimage);
            // When the main window is itself a MessageDialog, OK is returned without showing the
            // box.
            if (System.Windows.Application.Current.MainWindow as MessageDialog != null)
                return MessageBoxCustomResult.OK;

            messageDlg.Dialog.Owner = Application.Current.MainWindow;
            messageDlg.ShowDialog();
            return messageDlg.Result.DialogResult;
        }

        private void CleanUp()
        {
            // The named tri-state button fields are released after the experiment's events are
            // unsubscribed.
            wellTypeTriStatesButton = null;
            wellTypeFilterTriStatesButton = null;
            targetsDisplayTriStatesButton = null;
            selectTargetsTriStatesButton = null;
        }

        #endregion

        #region Event handlers
        private void ApplyHRMCalibrationToggleButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Both buttons execute the command with a null parameter, whereas MRU items pass a
                // path or an id pair.
                ViewModel.BrowseHCPFileCommand.Execute(null);
            }
        }

        private void applyHRMCalibrationButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.BrowseHCPFileCommand.Execute(null);
            }
        }

        private void HRMCalibrationContextMenu_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing the menu unchecks the toggle, so the next click raises Checked again and
            // reopens it.
            MRUHCPFileToggleButton.IsChecked = false;
        }

        private void MRUHCPFileToggleButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The menu is anchored to the toggle that raised the event, opened, and then filled.
            HRMCalibrationContextMenu.PlacementTarget = (sender as ToggleButton);
            HRMCalibrationContextMenu.IsOpen = true;
            UpdateMRUHCPFileMenuItems();
        }

        private void SelectTargetsPopup_Opened(object sender, EventArgs e)
        {
            // Setting Topmost on and then off brings the main window to the front without leaving
            // it always on top. Focus then returns to it.
            Application.Current.MainWindow.Topmost = true;
            Application.Current.MainWindow.Topmost = false;
            Application.Current.MainWindow.Focus();
        }

        private void selectTargetsPopup_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the popup clears the stay-open flag and disposes the view model's timer.
            ViewModel.TargetFilterPanelStayOpen = false;
            ViewModel.DisposeTimer();
        }

        private void selectTargetsPopup_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the popup turns off target-color customization only while the stay-open flag
            // is false.
            if (!ViewModel.TargetFilterPanelStayOpen)
                ViewModel.IsCustomizeTargetColor = false;
        }

        #endregion
    }
}
