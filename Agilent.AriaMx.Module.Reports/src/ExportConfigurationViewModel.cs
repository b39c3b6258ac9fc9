/*
 * Keeps a list of named export settings for each protocol type, shows the selected one as editable
 * page, column, RDML and LIMS choices, and saves those choices to user config storage when the
 * user confirms. Settings are loaded by LoadConfigurations, which a background worker's completion
 * queues on the UI dispatcher whenever a new plate-run model arrives or a run stops. An export is
 * event driven. The ExportData command asks through the event aggregator for a page count and for
 * each checked page. The ExportDataAvailableEvent handler collects the answers, and once the count
 * is reached it writes Excel worksheets, CSV or tab text files, or LIMS data files through the
 * shared m_streamWriter. Subscriptions are filtered on this view model's Key, and most published
 * events carry it. Selection changes made in code must set m_isInternal first, or the setter
 * offers to save the previous setting.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// NonShared makes the container build a new instance for each import, so each result page
    /// keeps its own selection, page list and pending export state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ExportConfigurationViewModel : ResultPageViewModelBase
    {
        #region Consts
        const int MAX_TAB_NAME = 31; //Excel worksheet name cannot exceed 31 chars
        #endregion

        #region Fields

        /// <summary>
        /// Raw dirty flag behind IsCofigurationModified. The property hides it while the Default
        /// setting is selected, so read the property, not the field, when deciding whether to save.
        /// </summary>
        bool m_IsCofigurationModified;

        /// <summary>
        /// Destination folder of the export in progress. Excel export sets it to an empty string,
        /// and Text and CSV take the chosen folder. LIMS takes the folder, or the directory part of
        /// the chosen single-file path. The writers read it only after the page data has come back
        /// through the event aggregator.
        /// </summary>
        string m_folderPath = string.Empty;

        /// <summary>
        /// Setting whose pages, columns, RDML sections and save type the screen is editing. Pages
        /// and LIMS options are edited on copies and written back by SetCurrentSetting, while the
        /// RDML section objects are attached directly.
        /// </summary>
        ExportSetting m_selectedExportSetting;

        /// <summary>
        /// Subscription tokens are kept so UnsubscribeEventAggregatorEvents can detach the
        /// aggregator handlers registered in InitializeAggregateEvents.
        /// </summary>
        SubscriptionToken m_exportDataAvailable;

        /// <summary>
        /// Protocol type of the single-plate model, set in
        /// PostUpdateForNewMultiPlateRunScreenSetModel. It filters which stored settings are
        /// listed, which names the name dialog receives, and which default pages are built.
        /// </summary>
        ProtocolType m_currentProtocolType;

        /// <summary>
        /// Settings offered for choice: Default first, then the stored settings of the current
        /// protocol type. ExportConfiguration.ExportSettingCollection holds the settings of every
        /// protocol type.
        /// </summary>
        ObservableCollection<ExportSetting> m_exportSettingCollection;
        /// <summary>
        /// Created on first need with no DoWork handler. Starting it only leads to its
        /// RunWorkerCompleted handler, which queues LoadConfigurations. The IsBusy checks keep a
        /// second start from throwing while one is pending.
        /// </summary>
        BackgroundWorker m_loadConfigurationWorker;

        SubscriptionToken m_experimentRunStopEventToken;
        SubscriptionToken m_rdmlValidationStateChangedEventToken;

        /// <summary>
        /// Next worksheet index for ExportDataToExcel. It is reset to 1 when an export starts and
        /// raised by one per page, so worksheets are numbered 1, 2, 3 in the order the pages
        /// arrived.
        /// </summary>
        int m_itemCount;
        /// <summary>
        /// Number of pages the running export waits for, set by ExportPageCountAvailableEvent. The
        /// writers start only when m_receivedItemList.Count equals it, so it must be answered
        /// before the last page arrives.
        /// </summary>
        int m_maxItemsCount;

        /// <summary>
        /// Result of RDML validation. CanExportData returns it when the save type is Rdml, so the
        /// export command stays disabled while it is false.
        /// </summary>
        bool m_isRdmlSectionValid = true;

        SubscriptionToken m_rdmlSectionValidationStateChangedEventToken;

        /// <summary>
        /// Loads and saves ExportConfiguration. Every caller here checks the loaded result for null
        /// and treats null as nothing stored yet.
        /// </summary>
        IUserConfigStorage m_userConfigManager;

        bool m_isLimsVisible;

        /// <summary>
        /// RDML sections currently reported invalid. New section rows read it to set HasError, and
        /// m_isRdmlSectionValid is recomputed when the list turns empty or non-empty.
        /// </summary>
        List<RdmlSection> m_invalidSectionList;

        /// <summary>
        /// Pages answered through ExportDataAvailableEvent for the export in progress. The list is
        /// cleared when an export starts and handed to a writer once it reaches m_maxItemsCount.
        /// </summary>
        List<ExportData> m_receivedItemList = new List<ExportData>();

        SubscriptionToken m_exportSectionLoadedSection;

        /// <summary>
        /// One visibility state per plot page type. The list itself is sent with
        /// GetPlotsVisibilityEvent and afterwards read by IsPageSupported, whose Visibility flags
        /// decide which plot pages are offered.
        /// </summary>
        List<PlotVisibilityState> m_plotVisibilityState;

        SubscriptionToken m_selectedWellTypeChangedToken;

        /// <summary>
        /// Set when analysis results, the well type or the plate-run model change. The
        /// ExportDataSectionLoadedEvent handler then rebuilds the page list once and clears the
        /// flag.
        /// </summary>
        bool m_isRefreshNeeded = true;
        /// <summary>
        /// One-shot flag. When true, the next SelectedExportSetting assignment skips the save
        /// prompt for the old setting, and the setter resets the flag to false on that assignment.
        /// </summary>
        bool m_isInternal;

        SubscriptionToken m_exportPageCountAvailableEventToken;

        /// <summary>
        /// Plate setup page held aside while LIMS export is chosen, so UpdatePageDataSettings can
        /// put the same object back afterwards.
        /// </summary>
        PageData m_curPlateSetupPageData;

        /// <summary>
        /// Save type the setting had when it was selected or last saved.
        /// ValidateAndSaveConfiguration restores it when the user declines to save.
        /// </summary>
        ExportSaveType m_lastExportSaveType;

        /// <summary>
        /// Working copy of the selected setting's LIMS options. It is cloned on selection so edits
        /// stay apart from the stored setting until SetCurrentSetting clones it back.
        /// </summary>
        LimsDataExportSetting m_limsDataExportSetting = new LimsDataExportSetting();

        #endregion

        /// <summary>
        /// The container supplies the event aggregator, experiment service and container for the
        /// base class, plus the storage used to load and save settings. ExcelService and
        /// ExportManager arrive later through property imports, so they cannot be used here.
        /// </summary>
        [ImportingConstructor]
        public ExportConfigurationViewModel(IEventAggregator eventAggregator,
                                            IExperimentService service,
                                            IExperimentsContainer container,
                                            IUserConfigStorage userConfigStorage) :
                                      base(eventAggregator, service, container)
        {
            // The collections start empty and are filled by LoadConfigurations once a plate-run
            // model arrives.
            ExportConfiguration = new ExportConfiguration();

            ExportSettingCollection = new ObservableCollection<ExportSetting>();

            PageDataCollection = new ObservableCollection<PageData>();

            m_invalidSectionList = new List<RdmlSection>();

            m_userConfigManager = userConfigStorage;

            // IsPageSupported looks entries up by PageType, so their order carries no meaning. A
            // plot type with no entry here would be treated as supported.
            m_plotVisibilityState = new List<PlotVisibilityState>();
            m_plotVisibilityState.Add(new PlotVisibilityState() { PageType = PageType.AmplificationPlots });
            m_plotVisibilityState.Add(new PlotVisibilityState() { PageType = PageType.MeltDifferentialPlots });
            m_plotVisibilityState.Add(new PlotVisibilityState() { PageType = PageType.MeltRawDerivativePlots });
            m_plotVisibilityState.Add(new PlotVisibilityState() { PageType = PageType.EndpointPlots });
            m_plotVisibilityState.Add(new PlotVisibilityState() { PageType = PageType.RelativeQuantityPlots });
            m_plotVisibilityState.Add(new PlotVisibilityState() { PageType = PageType.AllelePlots });
            m_plotVisibilityState.Add(new PlotVisibilityState() { PageType = PageType.PopulationDistribution });

            // LIMS export is hidden for one configured application version and in compliance mode,
            // and shown otherwise.
            if (ApplicationConfigurations.ApplicationVersion == LocalizationManager.SelvoTec ||ApplicationConfigurations.InComplianceMode)
            {
                this.IsLimsVisible = false;
            }
            else
            {
                this.IsLimsVisible = true;
            }
        }

        #region Properties

        public ICommand OpenEditDialogCommand { get; private set; }
        /// <summary>
        /// Callbacks supplied by the view. Each caller tests for null and skips its action when the
        /// callback is missing. SaveConfirmation receives the setting name and returns true to
        /// save.
        /// </summary>
        public Func<string, bool> SaveConfirmation { get; set; }
        /// <summary>
        /// One-shot request read by AddNewConfiguration. When it is true, the new setting starts as
        /// a copy of the current screen state instead of the defaults, and the flag is reset.
        /// </summary>
        public bool UserCurrentSettings { get; set; }
        [Import]
        public IExcel ExcelService { get; set; }
        public Action<string, string> ShowError { get; set; }
        /// <summary>
        /// Receives the setting name; returning true lets DeleteExportSetting remove it.
        /// </summary>
        public Func<string, bool> GetDeleteConfirmation { get; set; }
        /// <summary>
        /// Receives the existing names and whether a save dialog is wanted, and returns the chosen
        /// name. Null or empty cancels.
        /// </summary>
        public Func<List<string>, bool, string> GetPreferenceName { get; set; }
        /// <summary>
        /// Returns the chosen folder; null or empty means the dialog was cancelled.
        /// </summary>
        public Func<string> OpenFolderSelectionDialog { get; set; }
        /// <summary>
        /// Receives a suggested file name and returns the full path picked for a single LIMS file.
        /// An empty result cancels.
        /// </summary>
        public Func<string, string> GetLimsDataExportSingleFilePath { get; set; }
        /// <summary>
        /// Pages shown for the selected setting. They are fresh objects built from the defaults,
        /// not the stored setting's own PageData, and PageData_PropertyChanged is attached to each
        /// one.
        /// </summary>
        public ObservableCollection<PageData> PageDataCollection { get; set; }

        /// <summary>
        /// RDML needs a single experiment, so it is unavailable when several experiments are shown.
        /// PostUpdateForNewMultiPlateRunScreenSetModel raises a change for this property.
        /// </summary>
        public bool IsRdmlApplicable
        {
            get
            {
                return !IsMultipleExperimentsType;
            }
        }

        public ObservableCollection<ExportSetting> ExportSettingCollection
        {
            get
            {
                return m_exportSettingCollection;
            }

            set
            {
                if (m_exportSettingCollection == value)
                {
                    return;
                }

                m_exportSettingCollection = value;
                RaisePropertyChanged(() => ExportSettingCollection);
            }
        }

        public ExportConfiguration ExportConfiguration { get; set; }

        public bool IsCofigurationModified
        {
            get
            {
                // Reads false whenever Default is selected, even when the field is set, so Default
                // can't be saved over.
                return m_IsCofigurationModified && SelectedExportSetting != null && SelectedExportSetting.Name != LocalizationManager.Default;
            }

            set
            {
                // Writes are ignored while Default is selected, so changes made on Default never
                // mark it dirty.
                if (m_IsCofigurationModified == value ||
                    SelectedExportSetting != null && SelectedExportSetting.Name == LocalizationManager.Default)
                {
                    return;
                }

                m_IsCofigurationModified = value;
                RaisePropertyChanged(() => IsCofigurationModified);
            }
        }

        public ExportSetting SelectedExportSetting
        {
            get
            {
                return m_selectedExportSetting;
            }

            set
            {
                // When leaving the previous setting, the user is offered a save unless the change
                // was made in code. Then every handler is detached, so the old objects stop
                // marking the screen dirty or publishing.
                if (m_selectedExportSetting != null)
                {
                    if (!m_isInternal)
                    {
                        ValidateAndSaveConfiguration();
                    }

                    // The one-shot flag is consumed here whether or not it was set.
                    m_isInternal = false;

                    m_selectedExportSetting.PropertyChanged -= SelectedExportSetting_PropertyChanged;
                    // Handlers are removed before IsChecked is cleared, so the reset does not mark
                    // the configuration modified. The unchecked state is still published for each
                    // old page.
                    foreach (PageData pageData in PageDataCollection)
                    {
                        pageData.PropertyChanged -= PageData_PropertyChanged;
                        pageData.IsChecked = false;
                        PublishExportDataItemSelectionEvent(pageData);
                    }

                    foreach (RdmlSectionData rdmlSectionData in m_selectedExportSetting.RdmlSectionDataCollection)
                    {
                        rdmlSectionData.PropertyChanged -= RdmlSection_PropertyChanged;
                        foreach (RdmlSectionItemData sectionItem in rdmlSectionData.RdmlSectionItemDataCollection)
                        {
                            sectionItem.PropertyChanged -= RdmlItem_PropertyChanged;
                        }
                    }

                    LIMSDataExportSettings.PropertyChanged -= LimsDataExportSetting_PropertyChanged;
                }
                // Cleared even when value is null, so a null selection leaves no pages and
                // CanExportData returns false.
                PageDataCollection.Clear();

                m_selectedExportSetting = value;

                if (m_selectedExportSetting == null)
                {
                    return;
                }

                // Remembered so that a declined save can put the save type back.
                m_lastExportSaveType = m_selectedExportSetting.ExportSaveType;

                m_selectedExportSetting.PropertyChanged += SelectedExportSetting_PropertyChanged;

                // The new save type is published before the pages are rebuilt.
                PublishExportSaveTypeChangedEvent(this.SelectedExportSetting.ExportSaveType);

                // Invoking an empty action at ContextIdle waits until the dispatcher has drained
                // work queued at higher priority. Work triggered by the published save-type change
                // therefore runs before the page list is rebuilt.
                Application.Current.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.ContextIdle);

                // Pages are rebuilt from the defaults for the current protocol type, and plot
                // pages hidden by m_plotVisibilityState are left out. A stored page of the same
                // type supplies the checked state; a default page with no stored match keeps its
                // default state of checked.
                foreach (PageData pageData in GetDefaultPageDataCollection(m_currentProtocolType))
                {
                    if (IsPageSupported(pageData.PageType))
                    {
                        foreach (PageData data in m_selectedExportSetting.PageDataCollection.Where(data => { return data.PageType == pageData.PageType; }))
                        {
                            pageData.IsChecked = data.IsChecked;

                            // Default keeps the default columns; named settings copy their stored
                            // column choices over them.
                            if (m_selectedExportSetting.Name != LocalizationManager.Default)
                            {
                                foreach (ColumnConfigInfo selCol in data.ColumnConfigInfoCollection)
                                {
                                    // Columns are matched by FieldType. A stored column that the
                                    // defaults lack is added as a clone, so it is not shared with
                                    // the stored setting. A matched column takes the stored
                                    // checked state and index.
                                    ColumnConfigInfo currentCol = pageData.ColumnConfigInfoCollection.Where(c => { return c.FieldType == selCol.FieldType; }).FirstOrDefault();
                                    if (currentCol == null)
                                    {
                                        currentCol = selCol.Clone() as ColumnConfigInfo;
                                        pageData.ColumnConfigInfoCollection.Add(currentCol);
                                    }
                                    else
                                    {
                                        currentCol.IsChecked = selCol.IsChecked;
                                        if (currentCol.ColumnIndex != selCol.ColumnIndex)
                                        {
                                            currentCol.ColumnIndex = selCol.ColumnIndex;
                                        }
                                    }
                                }
                            }
                        }

                        // Published before PageData_PropertyChanged is attached, so building the
                        // list does not mark the setting modified.
                        PublishExportDataItemSelectionEvent(pageData);
                        pageData.PropertyChanged += PageData_PropertyChanged;
                        PageDataCollection.Add(pageData);
                    }
                }

                // Each section, then each of its items, is published so listeners receive the
                // whole RDML selection of the new setting. The RDML objects are attached directly,
                // so edits to them change the stored setting object itself.
                foreach (RdmlSectionData rdmlSectionData in m_selectedExportSetting.RdmlSectionDataCollection)
                {
                    // Section IsChecked has three states. Null means some items are checked and is
                    // published as checked. The item argument 0 marks a section-level change.
                    PublishRdmlSectionSelectionChanged(rdmlSectionData.SectionType,0,rdmlSectionData.IsChecked == true || rdmlSectionData.IsChecked == null);
                    rdmlSectionData.PropertyChanged += RdmlSection_PropertyChanged;
                    foreach (RdmlSectionItemData sectionItem in rdmlSectionData.RdmlSectionItemDataCollection)
                    {
                        PublishRdmlSectionSelectionChanged(rdmlSectionData.SectionType, sectionItem.RdmlSectionItem, sectionItem.IsChecked);
                        sectionItem.PropertyChanged += RdmlItem_PropertyChanged;
                    }
                }

                // Named settings get a clone of their LIMS options, and Default starts from new
                // options. Either way the stored setting is untouched until it is saved.
                if (m_selectedExportSetting.Name != LocalizationManager.Default)
                {
                    LIMSDataExportSettings = m_selectedExportSetting.LIMSDataExportSettings.Clone() as LimsDataExportSetting;
                }
                else
                {
                    LIMSDataExportSettings = new LimsDataExportSetting();
                }
                // Attached only after the assignment, so loading the options does not mark the
                // setting modified.
                LIMSDataExportSettings.PropertyChanged += LimsDataExportSetting_PropertyChanged;
                RaisePropertyChanged(() => LIMSDataExportSettings);
                RaisePropertyChanged(() => SelectedExportSetting);
                // Raised last so the shown dirty state matches the new selection.
                RaisePropertyChanged(() => IsCofigurationModified);
            }
        }

        /// <summary>
        /// Imported under the IExport contract but typed as the concrete ExportManager. It turns
        /// pages into strings or worksheet data and, for text export, writes each file.
        /// </summary>
        [Import(typeof(IExport))]
        public ExportManager ExportManager { get; set; }

        public bool IsLimsVisible
        {
            get
            {
                return m_isLimsVisible;
            }

            set
            {
                if (value == m_isLimsVisible)
                {
                    return;
                }

                m_isLimsVisible = value;
                RaisePropertyChanged(() => IsLimsVisible);
            }
        }

        public LimsDataExportSetting LIMSDataExportSettings
        {
            get
            {
                return m_limsDataExportSetting;
            }

            set
            {
                if (m_limsDataExportSetting == value)
                {
                    return;
                }

                m_limsDataExportSetting = value;
                RaisePropertyChanged(() => LIMSDataExportSettings);
            }
        }

        public char SelectedLimsFileDelimiter
        {
            get
            {
                // Numbers written with a decimal comma keep their fields apart by a semicolon.
                char delimiter = LIMSDataExportSettings.DelimiterChar;
                // Example: with a decimal separator of "," and a comma delimiter, fields are split
                // by ';'. A tab delimiter is kept as it is.
                return delimiter.ToString() == ApplicationConfigurations.ExportDecimalSeparator ? ExportManager.DELIMITER_SEMICOLON : delimiter;
            }
        }

        public ItemsControl ExportConfigItems { get; set; }
        public ICommand AddNewConfigurationCommand { get; private set; }
        public ICommand SaveConfiguration { get; private set; }
        public ICommand SaveAsConfiguration { get; private set; }
        public ICommand ExportData { get; private set; }
        public ICommand DeleteConfiguration { get; private set; }
        /// <summary>
        /// File name part of the path chosen for single-file LIMS export. ExportDataToLimsDataFile
        /// joins it to m_folderPath.
        /// </summary>
        private string m_limsExportSingleFileName = string.Empty;
        /// <summary>
        /// Checked state the plate setup page had when it was removed for LIMS, restored together
        /// with the page.
        /// </summary>
        private bool m_curIsPlateSetupPageData = true;

        #endregion

        #region Events Subscription

        /// <summary>
        /// Every property change marks the setting modified. Only IsChecked changes are also
        /// published as a page selection event.
        /// </summary>
        void PageData_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                PageData pageData = sender as PageData;
                PublishExportDataItemSelectionEvent(pageData);
            }
            IsCofigurationModified = true;
        }

        /// <summary>
        /// Any change to the working LIMS options marks the setting modified.
        /// </summary>
        void LimsDataExportSetting_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            IsCofigurationModified = true;
        }

        /// <summary>
        /// Any property change of the setting marks it modified. A save-type change is published.
        /// Then, after the dispatcher drains higher-priority work, the full RDML selection is
        /// published again for single-experiment views.
        /// </summary>
        void SelectedExportSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsCofigurationModified = true;

            if (e.PropertyName == "ExportSaveType")
            {
                PublishExportSaveTypeChangedEvent(this.SelectedExportSetting.ExportSaveType);

                Application.Current.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.ContextIdle);

                if (this.IsRdmlApplicable == true)
                {
                    foreach (RdmlSectionData rdmlSectionData in m_selectedExportSetting.RdmlSectionDataCollection)
                    {
                        PublishRdmlSectionSelectionChanged(rdmlSectionData.SectionType, 0, rdmlSectionData.IsChecked == true || rdmlSectionData.IsChecked == null);
                        foreach (RdmlSectionItemData sectionItem in rdmlSectionData.RdmlSectionItemDataCollection)
                        {
                            PublishRdmlSectionSelectionChanged(rdmlSectionData.SectionType, sectionItem.RdmlSectionItem, sectionItem.IsChecked);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only flags a refresh; the pages are rebuilt on the next ExportDataSectionLoadedEvent for
        /// this Key.
        /// </summary>
        void PlateAnalysis_AnalysisResultChanged(Object sender, PlateAnalysisEventArgs e)
        {
            m_isRefreshNeeded = true;
        }

        /// <summary>
        /// BeginInvoke queues LoadConfigurations on the UI dispatcher, which that method needs
        /// because it changes bound collections and the selection.
        /// </summary>
        void LoadConfigurationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadConfigurations();
            }));
        }

        /// <summary>
        /// Recomputes the owning section's three-state check from its items, then publishes the
        /// item change. Example: items true and false give null, all items true give true, and no
        /// item true gives false. Setting the section's IsChecked fires
        /// RdmlSection_PropertyChanged, which publishes the section as well.
        /// </summary>
        private void RdmlItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsChecked")
            {
                return;
            }

            RdmlSectionItemData sectionItem = sender as RdmlSectionItemData;
            if (sectionItem == null)
            {
                return;
            }

            // Sections are searched by reference to find the one holding the changed item.
            IEnumerable<RdmlSectionData> sectionDatas = SelectedExportSetting.RdmlSectionDataCollection.Where<RdmlSectionData>(delegate (RdmlSectionData sectionData)
            {
                return sectionData.RdmlSectionItemDataCollection.Any<RdmlSectionItemData>(item => item == sectionItem);
            });

            foreach (RdmlSectionData sectionData in sectionDatas)
            {
                if (sectionData.RdmlSectionItemDataCollection.Any<RdmlSectionItemData>(rdmlItem => rdmlItem.IsChecked == true))
                {
                    if (
                        sectionData.RdmlSectionItemDataCollection.Any<RdmlSectionItemData>(
                            rdmlItem => rdmlItem.IsChecked == false))
                    {
                        sectionData.IsChecked = null;
                    }
                    else
                    {
                        sectionData.IsChecked = true;
                    }
                }
                else
                {
                    sectionData.IsChecked = false;
                }

                PublishRdmlSectionSelectionChanged(sectionData.SectionType, sectionItem.RdmlSectionItem, sectionItem.IsChecked);
            }
            IsCofigurationModified = true;
        }
        /// <summary>
        /// A section change is published as checked when all or some of its items are checked, with
        /// item 0 standing for the whole section.
        /// </summary>
        private void RdmlSection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsChecked")
            {
                return;
            }

            RdmlSectionData sectionData = sender as RdmlSectionData;
            if (sectionData == null)
            {
                return;
            }

            PublishRdmlSectionSelectionChanged(sectionData.SectionType, 0, sectionData.IsChecked == true || sectionData.IsChecked == null);
            IsCofigurationModified = true;
        }
        /// <summary>
        /// Asks the view whether to save pending edits on the current setting. Yes saves through
        /// SaveConfigurations, and no puts the save type back. With no edits or no callback,
        /// nothing happens.
        /// </summary>
        private void ValidateAndSaveConfiguration()
        {
            if (IsCofigurationModified == false || SaveConfirmation == null)
            {
                return;
            }

            if (SaveConfirmation(m_selectedExportSetting.Name))
            {
                SaveConfigurations();
            }
            else
            {
                // Restoring the save type fires SelectedExportSetting_PropertyChanged, which sets
                // the flag again, so the flag is cleared below either way. Page, column and LIMS
                // edits need no undo because they live on copies that are replaced when the
                // selection changes.
                SelectedExportSetting.ExportSaveType = m_lastExportSaveType;
            }

            this.IsCofigurationModified = false;
        }

        #endregion

        #region Private Methods

        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            // Pending edits are handled before the name dialog, so the new setting is created from
            // a saved or reverted state.
            AddNewConfigurationCommand = new RelayCommand(param =>
            {
                ValidateAndSaveConfiguration();

                // true asks the name dialog to behave as a save dialog. A cancelled or empty name
                // stops the command here.
                string userPrefName = GetPreferenceNameFromUser(true);
                if (string.IsNullOrEmpty(userPrefName))
                {
                    return;
                }

                AddNewConfiguration(userPrefName, true);
            },
            param =>
            {
                return true;
            });

            // Save is enabled only while IsCofigurationModified is true, which it never is for
            // Default.
            SaveConfiguration = new RelayCommand(param =>
            {
                SaveConfigurations();
            },
            param =>
            {
                return IsCofigurationModified;
            });

            // Save As clones the current setting under a new name; a cancelled or empty name
            // stops.
            SaveAsConfiguration = new RelayCommand(param =>
            {
                string userPrefName = GetPreferenceNameFromUser(false);
                if (string.IsNullOrEmpty(userPrefName))
                {
                    return;
                }

                SaveAsExportConfiguration(userPrefName);
            },
            param =>
            {
                return true;
            });

            // Export starts from the selected setting's save type. In compliance mode, a single
            // experiment with unsaved changes is saved first by publishing
            // SaveCurrentExperimentEvent with its key and whether it already has a saved id.
            ExportData = new RelayCommand(param =>
            {
                if (SelectedExportSetting == null)
                {
                    return;
                }

                if (ApplicationConfigurations.InComplianceMode && !IsMultipleExperimentsType)
                {
                    Dictionary<string, IActionManager> undoRedoManagers = m_experimentService.GetUndoRedoManagers(m_experimentService.SelectedExperimentKey);
                    if (undoRedoManagers != null)
                    {
                        // The experiment counts as dirty when any of its undo-redo managers
                        // reports changes.
                        bool isDirty = undoRedoManagers.Any(n => n.Value.IsChanged);
                        if (isDirty)
                        {
                            m_eventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(
                                m_experimentService.SelectedExperimentKey,
                                ((IExtendedExperimentService)m_experimentService).SavedExperimentId.ContainsKey(m_experimentService.SelectedExperimentKey)));
                        }
                    }
                }

                switch (SelectedExportSetting.ExportSaveType)
                {
                    case ExportSaveType.Excel:
                        if (SelectedExportSetting.ExportSaveType == ExportSaveType.Excel)
                        {
                            // Excel export goes through COM. GetTypeFromProgID returns null when
                            // no Excel class is registered, and the user then sees an error
                            // instead of a failed export.
                            Type officeType = Type.GetTypeFromProgID("Excel.Application");
                            if (officeType == null)
                            {
                                if (ShowError != null)
                                {
                                    ShowError(LocalizationManager.GetLocalizedString("ExcelNotInstalledMessage"), LocalizationManager.GetLocalizedString("Error"));
                                }

                                return;
                            }
                        }
                        // Excel needs no folder, so an empty folder path is passed.
                        ExportDataToReportFolder(string.Empty);
                        break;
                    case ExportSaveType.Text:
                    case ExportSaveType.CSV:
                        // Text and CSV ask for a folder. No callback or a cancelled dialog exports
                        // nothing.
                        if (OpenFolderSelectionDialog == null)
                        {
                            return;
                        }

                        var folderPathtxt = OpenFolderSelectionDialog();

                        if (!string.IsNullOrEmpty(folderPathtxt))
                        {
                            ExportDataToReportFolder(folderPathtxt);
                        }
                        break;
                    case ExportSaveType.LIMS:
                        // LIMS file names read the plate-run model, so nothing runs without one.
                        if (m_multiPlateRunScreenSetModel == null)
                        {
                            return;
                        }

                        // Single-file mode needs the file-path callback, and the folder callback
                        // is required in both modes.
                        if ((LIMSDataExportSettings.SingleFile && GetLimsDataExportSingleFilePath == null) ||
                            OpenFolderSelectionDialog == null)
                        {
                            return;
                        }

                        var folderPath = string.Empty;
                        if (LIMSDataExportSettings.SingleFile)
                        {
                            // The suggested file name is the field prefix from
                            // GetLimsDataFileNamePrefixString followed by the all-in-one suffix.
                            StringBuilder sbSuggestFilename = new StringBuilder();
                            sbSuggestFilename.Append(GetLimsDataFileNamePrefixString(m_plateRunScreenSetModel as SinglePlateRunScreenSetModel, LIMSDataExportSettings));
                            sbSuggestFilename.Append(LocalizationManager.SuffixAllInOne);
                            var suggestFileName = sbSuggestFilename.ToString();
                            folderPath = GetLimsDataExportSingleFilePath(suggestFileName);
                        }
                        else
                        {
                            folderPath = OpenFolderSelectionDialog();
                        }

                        if (string.IsNullOrEmpty(folderPath))
                        {
                            return;
                        }

                        if (LIMSDataExportSettings.SingleFile)
                        {
                            // A path without a file name counts as cancelled.
                            if (string.IsNullOrEmpty(Path.GetFileNameWithoutExtension(folderPath)))
                            {
                                return;
                            }

                            // The single-file path is split into folder and name, which
                            // ExportDataToLimsDataFile joins back with a backslash.
                            m_folderPath = Path.GetDirectoryName(folderPath);
                            m_limsExportSingleFileName = Path.GetFileName(folderPath);
                        }
                        else
                        {
                            // Per-file mode writes into the chosen folder itself.
                            m_folderPath = folderPath;
                        }

                        ExportDataInBackground();
                        break;
                    case ExportSaveType.Rdml:
                        // RDML export is handed off by event, and no pages are requested.
                        m_eventAggregator.GetEvent<ExportToRdmlEvent>().Publish(Key);
                        break;
                }
            },
            param =>
            {
                // The parameter is cast to string, so it must be null or a string. CanExportData
                // does not read it.
                return CanExportData((String)param);
            });

            DeleteConfiguration = new RelayCommand(param =>
            {
                // Delete is enabled only for named settings, and DeleteExportSetting also refuses
                // index 0.
                DeleteExportSetting(SelectedExportSetting);
            },
            param =>
            {
                return SelectedExportSetting != null && SelectedExportSetting.Name != LocalizationManager.Default;
            });

            OpenEditDialogCommand = new RelayCommand(param =>
            {
                if (param == null)
                    return;

                // The parameter is a PageType name, and Enum.Parse throws for an unknown name.
                // Only editable pages on the current list open the column dialog, which receives
                // this Key, the Export module and the page.
                PageType pageType = (PageType)System.Enum.Parse(typeof(PageType), param.ToString());

                PageData data = PageDataCollection.Where(p => { return p.PageType == pageType; }).FirstOrDefault();

                if (data != null && data.IsEditable)
                {
                    m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, PageData>>(Key, new KeyValuePair<ResultsModule, PageData>(ResultsModule.Export, data)));
                }
            },
            param =>
            {
                return true;
            });
        }

        /// <summary>
        /// Builds the name list for the dialog: Default plus every stored setting of the current
        /// protocol type, of any save type. Returns null when no callback is set, and callers treat
        /// null or empty as cancel.
        /// </summary>
        private string GetPreferenceNameFromUser(bool showSaveDialog)
        {
            if (GetPreferenceName == null)
            {
                return null;
            }

            List<string> pfNames = new List<string>();
            pfNames.Add(LocalizationManager.Default);
            foreach (ExportSetting setting in ExportConfiguration.ExportSettingCollection)
            {
                if (setting.ProtocolType == this.m_currentProtocolType)
                {
                    pfNames.Add(setting.Name);
                }
            }

            return GetPreferenceName(pfNames, showSaveDialog);
        }

        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Detaches from the old model's analysis while that model is still in place.
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            UnsubscribeEvents();
        }

        /// <summary>
        /// Runs after a model swap. Detaching first keeps a second attach to the same analysis from
        /// doubling the handler. Then the protocol type is refreshed, the analysis is observed
        /// again and the settings are reloaded through the worker.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            UnsubscribeEvents();

            m_isRefreshNeeded = true;

            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_plateRunScreenSetModel != null)
                {
                    this.m_currentProtocolType = this.m_plateRunScreenSetModel.CurrentProtocolType;
                }

                if (m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged += PlateAnalysis_AnalysisResultChanged;
                }

                // The worker is created once and reused, and its completion handler queues
                // LoadConfigurations.
                if (m_loadConfigurationWorker == null)
                {
                    m_loadConfigurationWorker = new BackgroundWorker();
                    m_loadConfigurationWorker.WorkerSupportsCancellation = true;
                    m_loadConfigurationWorker.RunWorkerCompleted += LoadConfigurationWorker_RunWorkerCompleted;
                }
                RaisePropertyChanged(() => IsRdmlApplicable);
                // If a reload is already pending, no second one is started, since RunWorkerAsync
                // throws while the worker is busy.
                if (m_loadConfigurationWorker.IsBusy == false)
                {
                    m_loadConfigurationWorker.RunWorkerAsync();
                }
            }
        }

        protected override void Cleanup(bool isCleaning)
        {
            // On the first clean-up with isCleaning true, handlers are released and the selection
            // is cleared with m_isInternal set, so clean-up does not ask to save. The base
            // clean-up runs in every case.
            if (this.IsCleaned == false)
            {
                if (isCleaning == true)
                {
                    UnsubscribeEventAggregatorEvents();

                    UnsubscribeEvents();

                    m_isInternal = true;
                    SelectedExportSetting = null;
                }
            }

            base.Cleanup(isCleaning);
        }

        /// <summary>
        /// Detaches only the analysis-result handler of the current model. The null checks allow a
        /// call before any model exists.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged -= PlateAnalysis_AnalysisResultChanged;
                }
            }
        }

        /// <summary>
        /// Enables the export command. It needs a selection, and then either RDML validity for Rdml
        /// or at least one checked page for the other save types.
        /// </summary>
        bool CanExportData(string folderPath)
        {
            if (SelectedExportSetting == null)
            {
                return false;
            }

            if (SelectedExportSetting.ExportSaveType == ExportSaveType.Rdml)
            {
                return m_isRdmlSectionValid;
            }

            if (PageDataCollection != null)
            {
                return PageDataCollection.Any(pageSetting => pageSetting.IsChecked == true);
            }

            return false;
        }

        void ExportDataToReportFolder(string folderPath)
        {
            // Records the folder for the writers and starts the request round.
            m_folderPath = folderPath;

            ExportDataInBackground();
        }

        /// <summary>
        /// Starts an export without writing anything. The page count is requested first so
        /// m_maxItemsCount can be set, m_itemCount restarts at 1, the received list is emptied and
        /// each checked page is requested. Writing happens later in the ExportDataAvailableEvent
        /// handler. Nothing starts without ExcelService, even for text or LIMS export.
        /// </summary>
        void ExportDataInBackground()
        {
            if (ExcelService != null && PageDataCollection != null)
            {
                m_eventAggregator.GetEvent<GetExportPageCountEvent>().Publish(Key);
                // start pushing the data for export
                m_itemCount = 1;

                m_receivedItemList.Clear();
                foreach (PageData pageData in PageDataCollection)
                {
                    if (pageData.IsChecked == true)
                        m_eventAggregator.GetEvent<ExportDataEvent>().Publish(new KeyValuePair<string, PageType>(Key, pageData.PageType));
                }
            }
        }

        /// <summary>
        /// Works in two passes. If any page cannot be turned into text, the whole export stops
        /// before a file is written. In the write pass a failed file is logged and the other files
        /// are still written. CSV writes comma separated .csv files, Text tab separated .txt files.
        /// </summary>
        private bool ExportDataToTextFile(List<ExportData> itemsToExport)
        {
            // CSV uses commas and .csv files, and Text uses tabs and .txt files, in both passes.
            bool isCsv = SelectedExportSetting.ExportSaveType == ExportSaveType.CSV;
            //1st Round to get all the export string
            List<string> exportData = new List<string>();
            for (int i = 0; i < itemsToExport.Count; i++)
            {
                var data = itemsToExport[i];
                try
                {
                    var dataAsString = this.ExportManager.GetExportDataAsString(data, isCsv ? "," : "\t", isCsv);
                    // Strings are kept by position, so exportData[i] belongs to itemsToExport[i]
                    // in the write pass.
                    exportData.Add(dataAsString);
                }
                catch (Exception ex)
                {
                    // The failure is wrapped with the format name and the localized page name,
                    // keeping the original as the inner exception.
                    var errorMessage = string.Format(LocalizationManager.ExportDataFailedDetails, LocalizationManager.Text, LocalizationManager.GetLocalizedString(data.PageType.ToString()));
                    throw new Exception(errorMessage, ex);
                }
            }

            //2nd Round to write the export string to text file
            StringBuilder sbUnloggedExport = new StringBuilder();
            int exportSuccessCount = 0;
            for (int i = 0; i < itemsToExport.Count; i++)
            {
                var data = itemsToExport[i];
                try
                {
                    //get the filename
                    string fileName = string.Empty;
                    fileName = data.Title;
                    string filePath;
                    // Finds a free name by adding a counter. If "Name.csv" exists, the next try is
                    // "Name (1).csv", then "Name (2).csv". Only files already on disk are checked,
                    // so two pages with the same title in one export also end up with different
                    // names.
                    double counter = 0;
                    StringBuilder sbFilePath = new StringBuilder();
                    do
                    {
                        sbFilePath.Append(fileName);
                        sbFilePath.Append(counter == 0 ? "" : string.Format(" ({0})", counter));
                        sbFilePath.Append(isCsv ? ".csv" : ".txt");
                        filePath = sbFilePath.ToString();

                        sbFilePath.Clear();
                        counter = counter + 1;
                    }
                    while (System.IO.File.Exists(Path.Combine(m_folderPath, filePath)));

                    // Written with the string prepared for this page in the first pass.
                    ExportManager.ExportToNote(filePath, m_folderPath, exportData[i], isCsv);

                    exportSuccessCount += 1;
                }
                catch (Exception ex)
                {
                    // log the error message
                    Logger.Log(ex);
                    // add the unsaved information
                    if (sbUnloggedExport.Length != 0)
                    {
                        sbUnloggedExport.Append(", ");
                    }

                    // Failed titles are joined with commas for the final error message.
                    sbUnloggedExport.Append(data.Title);
                }
            }

            // The folder notification appears when at least one file was written, with a
            // partial-success text if any page failed.
            if (exportSuccessCount > 0)
            {
                string notificationMessage = (sbUnloggedExport.Length == 0) ?
                                              LocalizationManager.GetLocalizedString("NotificationMsg_ExportTextFiles") :
                                              LocalizationManager.GetLocalizedString("NotificationMsg_ExportTextPartiallySucceeded");
                m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(notificationMessage,
                                                                                         NotificationType.Information,
                                                                                         true,
                                                                                         LocalizationManager.GetLocalizedString("NotificationMsg_Click"),
                                                                                         LocalizationManager.GetLocalizedString("NotificationMsg_HERE"),
                                                                                         LocalizationManager.GetLocalizedString("NotificationMsg_ToAccessFolder"),
                                                                                         m_folderPath));
            }

            // got the unsaved information
            if (sbUnloggedExport.Length != 0)
            {
                // replace the last "," with "and"
                int index = sbUnloggedExport.ToString().LastIndexOf(",");
                // Example: "A, B, C" becomes "A, B and C", because the last comma is swapped for a
                // space and the localized word for and.
                if (index != -1)
                {
                    sbUnloggedExport.Remove(index, 1);
                    sbUnloggedExport.Insert(index, string.Format(" {0}", LocalizationManager.And));
                }

                // publish export fail message
                throw new Exception(string.Format(LocalizationManager.ExportDataFailedWhileWritingMessage, SelectedExportSetting.ExportSaveType, sbUnloggedExport.ToString()));
            }

            // Any failed page ends in an exception after the notification, which the
            // ExportDataAvailableEvent handler logs and shows. Otherwise the result is true.
            return true;
        }

        private bool ExportDataToExcel(List<ExportData> itemsToExport)
        {
            // Renames the received pages in place to unique, Excel-legal sheet names before
            // worksheets are built. The handler passes this same list as itemsToExport.
            this.UpdateTabName(this.m_receivedItemList);

            List<WorkSheetData> workSheetData = new List<WorkSheetData>();
            // Keyed by the titles made unique by UpdateTabName, so each worksheet finds its own
            // replicate rows.
            Dictionary<string, List<int>> rowRplInfo = new Dictionary<string, List<int>>();

            foreach (ExportData data in itemsToExport)
            {
                try
                {
                    List<int> replicateRowInfo = new List<int>();
                    // Worksheet data is built for every page first, so one page that fails to
                    // convert stops the export before Excel is started.
                    var workSheet = new WorkSheetData()
                    {
                        Title = data.Title,
                        WorkSheetIndex = m_itemCount,
                        Data = this.ExportManager.GetExportData(data, ref replicateRowInfo)
                    };

                    // GetExportData fills the replicate row list through ref, and the list is
                    // stored per title for SendToWorkSheet.
                    if (!rowRplInfo.ContainsKey(data.Title))
                    {
                        rowRplInfo.Add(data.Title, replicateRowInfo);
                    }

                    // Worksheet indexes follow m_itemCount, which ExportDataInBackground reset to
                    // 1.
                    ++m_itemCount;
                    workSheetData.Add(workSheet);
                }
                catch (Exception ex)
                {
                    var errorMessage = string.Format(LocalizationManager.ExportDataFailedDetails, LocalizationManager.Excel, LocalizationManager.GetLocalizedString(data.PageType.ToString()));
                    throw new Exception(errorMessage, ex);
                }
            }

            try
            {
                // Excel is prepared with the expected worksheet count before any data is sent. A
                // failure here is rethrown with the same message.
                ExcelService.ResetWorkSheetAmount();
                ExcelService.ReportWorkSheetQuantity(m_maxItemsCount);
                ExcelService.CreateNewInstance(true);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }

            {
                StringBuilder unloggedExport = new StringBuilder();

                foreach (var workSheet in workSheetData)
                {
                    // Pages whose data came back null are skipped without being reported as
                    // failed.
                    if (workSheet.Data != null)
                    {
                        try
                        {
                            if (rowRplInfo.ContainsKey(workSheet.Title))
                            {
                                ExcelService.SendToWorkSheet(workSheet, false, rowRplInfo[workSheet.Title]);
                            }
                            else
                            {
                                // Pages without stored replicate rows are sent with null.
                                ExcelService.SendToWorkSheet(workSheet, false, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            // log the error message
                            Logger.Log(ex);
                            // add the unsaved information
                            if (unloggedExport.Length != 0)
                            {
                                unloggedExport.Append(", ");
                            }

                            unloggedExport.Append(workSheet.Title);
                        }
                    }
                }

                // got the unsaved information
                if (unloggedExport.Length != 0)
                {
                    // replace the last "," with "and"
                    int index = unloggedExport.ToString().LastIndexOf(",");
                    // Same join as in the text export: the last comma becomes the localized word
                    // for and.
                    if (index != -1)
                    {
                        unloggedExport.Remove(index, 1);
                        unloggedExport.Insert(index, string.Format(" {0}", LocalizationManager.And));
                    }

                    // publish export fail message
                    throw new Exception(string.Format(LocalizationManager.ExportDataFailedWhileWritingMessage, SelectedExportSetting.ExportSaveType, unloggedExport.ToString()));
                }

                // true unless a sheet failed, in which case the exception above is raised instead.
                return true;
            }
        }

        /// <summary>
        /// Returns one file-name part for the chosen field type. A type not listed returns an empty
        /// string, which the prefix builder skips. The end time is read first for every field type,
        /// so m_plateRunScreenSetModel must be a single-plate model with experiment info.
        /// </summary>
        private string GetLimsDataFileNameFieldString(SinglePlateRunScreenSetModel plateRunScreenSetModel, ExportFileNameFieldType filedType)
        {
            DateTime endTime = ((m_plateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Experiment.GetEndTime());

            string result = string.Empty;
            switch (filedType)
            {
                case ExportFileNameFieldType.InstrumentSN:
                    result = plateRunScreenSetModel.ExperimentInfo.Instrument.SerialNo;                    
                    break;
                case ExportFileNameFieldType.ProjectName:
                    result = m_experimentService.SelectedExperimentName;                    
                    break;
                case ExportFileNameFieldType.RunCompletionDateTime:
                    DateTime runTime = plateRunScreenSetModel.ExperimentInfo.Experiment.GetEndTime();
                    // The date comes from the passed model's end time as yyyyMMdd, then the text
                    // Run, then the time of day from endTime as HHmmss: 8 digits, Run, 6 digits.
                    result = string.Format("{0}Run{1}", runTime.ToString("yyyyMMdd"), endTime.ToString("HHmmss"));                    
                    break;
                case ExportFileNameFieldType.AriaMx:
                    result = LocalizationManager.FileNameFieldAriaMxExport;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Joins the four configured fields with underscores, leaving out empty ones. Example:
        /// fields giving "", "SN1", "" and "X" produce "SN1_X", because an underscore is added only
        /// once something precedes it.
        /// </summary>
        string GetLimsDataFileNamePrefixString(SinglePlateRunScreenSetModel plateRunScreenSetModel, LimsDataExportSetting exportSetting)
        {
            StringBuilder sbPrefix = new StringBuilder();
            string result = GetLimsDataFileNameFieldString(plateRunScreenSetModel, exportSetting.FileNameField1);
            sbPrefix.Append(result);
            string field2 = string.Empty;
            field2 = GetLimsDataFileNameFieldString(plateRunScreenSetModel, exportSetting.FileNameField2);
            if (field2 != string.Empty)
            {
                if (sbPrefix.Length != 0)
                {
                    sbPrefix.Append("_");
                }
                sbPrefix.Append(field2);
            }
            field2 = GetLimsDataFileNameFieldString(plateRunScreenSetModel, exportSetting.FileNameField3);
            if (field2 != string.Empty)
            {
                if (sbPrefix.Length != 0)
                {
                    sbPrefix.Append("_");
                }
                sbPrefix.Append(field2);
            }
            field2 = GetLimsDataFileNameFieldString(plateRunScreenSetModel, exportSetting.FileNameField4);
            if (field2 != string.Empty)
            {
                if (sbPrefix.Length != 0)
                {
                    sbPrefix.Append("_");
                }
                sbPrefix.Append(field2);
            }

            return sbPrefix.ToString();
        }

        /// <summary>
        /// Writer shared by the LIMS helpers. ExportDataToLimsDataFile opens it per page type or
        /// once for a single file, the helpers write through it, and that method's finally block
        /// closes it and sets it to null.
        /// </summary>
        private StreamWriter m_streamWriter;

        /// <summary>
        /// Writes the series of one plot page. Amplification, melt, allele and population pages use
        /// ExportPlotData, and endpoint pages use StandardPlotData. Other types, or no series,
        /// write nothing and leave plateName empty.
        /// </summary>
        private void ExportPlotDataAsLimsDataStrings(ExportData pageToExport, out string plateName)
        {
            plateName = string.Empty;

            string xLabel = string.Empty;
            string yLabel = string.Empty;
            IList<PlotDataSeries> dataSeriesList = null;
            switch (pageToExport.PageType)
            {
                case PageType.AmplificationPlots:
                case PageType.MeltDifferentialPlots:
                case PageType.MeltRawDerivativePlots:
                case PageType.AllelePlots:
                case PageType.PopulationDistribution:
                    if (pageToExport.ExportPlotData != null)
                    {
                        dataSeriesList = pageToExport.ExportPlotData.DataSeriesInfo;
                        xLabel = pageToExport.ExportPlotData.XLabel;
                        yLabel = pageToExport.ExportPlotData.YLabel;
                    }
                    break;
                case PageType.EndpointPlots:
                    if (pageToExport.StandardPlotData != null)
                    {
                        dataSeriesList = pageToExport.StandardPlotData.DataSeries;
                        xLabel = pageToExport.StandardPlotData.XLabel;
                        yLabel = pageToExport.StandardPlotData.YLabel;
                    }
                    break;
            }

            if (dataSeriesList == null || dataSeriesList.Count == 0)
            {
                return;
            }

            // The plate name comes from the first series. With several experiments it is written
            // as a heading before the series.
            plateName = dataSeriesList[0].PlateName;
            if (IsMultipleExperimentsType)
            {
                m_streamWriter.WriteLine(string.Format("[{0}]", plateName));
            }

            StringBuilder sbData = new StringBuilder();
            StringBuilder sbHeader = new StringBuilder();
            // The configured decimal separator is used as NumberDecimalSeparator whenever a number
            // is formatted.
            string exportSeparator = ApplicationConfigurations.ExportDecimalSeparator;

            try
            {
                foreach (var dataSeries in dataSeriesList)
                {
                    sbData.Clear();
                    sbHeader.Clear();

                    // i.e. Well F06 (Pa):
                    m_streamWriter.WriteLine(string.Format("[{0}, {1}:{2}]", dataSeries.Label, LocalizationManager.TFdRThresholdValue, GetStringToExport(dataSeries.TFdRValue, exportSeparator)));   // Threshold:xx


                    // Vertical Format or Horizontal Format
                    if (this.LIMSDataExportSettings.PlotTabularFormatV)
                    {
                        // Vertical Format
                        {
                            // Vertical layout: a header of the x and y labels, then one row per
                            // point. Example with labels X and Y and delimiter ';': "X;Y", then
                            // rows such as "1;0.5".
                            sbHeader.Append(string.Format("{0}{1}{2}", xLabel, SelectedLimsFileDelimiter, yLabel));
                            m_streamWriter.WriteLine(sbHeader.ToString());
                            // Values[i] is read for each index of XValues, so both lists are
                            // expected to have the same length.
                            for (int i = 0; i < dataSeries.XValues.Count; i++)
                            {
                                sbData.Clear();
                                sbData.Append(string.Format("{0}{1}{2}", GetStringToExport(dataSeries.XValues[i], exportSeparator), SelectedLimsFileDelimiter, GetStringToExport(dataSeries.Values[i], exportSeparator)));

                                m_streamWriter.WriteLine(sbData.ToString());
                            }
                        }
                    }
                    else
                    {
                        // Horizontal Format
                        {

                            // Horizontal layout: one header naming each point, such as
                            // "X_1_Y;X_2_Y", then one row holding all the values. The delimiter
                            // goes between items, not after the last one.
                            for (int i = 0; i < dataSeries.XValues.Count; i++)
                            {
                                sbHeader.Append(string.Format("{0}_{1}_{2}", xLabel, GetStringToExport(dataSeries.XValues[i], exportSeparator), yLabel));
                                if (i < dataSeries.XValues.Count - 1)
                                {
                                    sbHeader.Append(SelectedLimsFileDelimiter);
                                }
                            }
                            m_streamWriter.WriteLine(sbHeader.ToString());

                            for (int i = 0; i < dataSeries.XValues.Count; i++)
                            {
                                sbData.Append(GetStringToExport(dataSeries.Values[i], exportSeparator));
                                if (i < dataSeries.XValues.Count - 1)
                                {
                                    sbData.Append(SelectedLimsFileDelimiter);
                                }
                            }
                            m_streamWriter.WriteLine(sbData.ToString());
                        }
                    }

                    // add an empty line
                    m_streamWriter.WriteLine();
                }
            }
            catch (Exception ex)
            {
                // Rethrown with the message only. ExportDataToLimsDataFile logs it and lists the
                // page title as failed.
                throw new Exception(ex.Message);
            }
            // A blank line after all series ends the page block.
            m_streamWriter.WriteLine();
        }


        /// <summary>
        /// Writes relative quantity plots. XValues hold 1-based positions into XLabels, so an x
        /// value of 3 prints XLabels[2]. Error-bar columns or blocks are added when the low or high
        /// lists have entries, and the loops stop at the shorter of Values and XLabels.
        /// </summary>
        private void ExportRelativePlotDataAsLimsDataStrings(ExportData pageToExport, out string plateName)
        {
            try
            {
                plateName = string.Empty;

                // No data, no series or no x labels writes nothing and leaves plateName empty.
                if (pageToExport.RelativePlotData == null ||
                    pageToExport.RelativePlotData.DataSeries == null ||
                    pageToExport.RelativePlotData.DataSeries.Count == 0 ||
                    pageToExport.RelativePlotData.XLabels.Count == 0)
                {
                    return;
                }

                plateName = pageToExport.RelativePlotData.DataSeries[0].PlateName;

                // With several experiments the plate name heads the page block, taken from the
                // first series.
                if (IsMultipleExperimentsType)
                {
                    m_streamWriter.WriteLine(string.Format("[{0}]", plateName));
                }

                string exportSeparator = ApplicationConfigurations.ExportDecimalSeparator;

                string xLabel = pageToExport.RelativePlotData.XLabel;
                string yLabel = pageToExport.RelativePlotData.YLabel;
                // Error bar columns are added only when the low or high lists have entries, and
                // each row then takes the error bar at its point's x position.
                bool containsLowError = (pageToExport.RelativePlotData.HiLoSeries != null && pageToExport.RelativePlotData.HiLoSeries.LowValues.Count > 0);
                bool containsHighError = (pageToExport.RelativePlotData.HiLoSeries != null && pageToExport.RelativePlotData.HiLoSeries.HighValues.Count > 0);

                StringBuilder sbData = new StringBuilder();
                StringBuilder sbHeader = new StringBuilder();

                foreach (var dataSeries in pageToExport.RelativePlotData.DataSeries)
                {
                    sbData.Clear();
                    sbHeader.Clear();
                    if (this.LIMSDataExportSettings.PlotTabularFormatV)
                    {
                            // Each series starts with a heading of its label and threshold.
                            m_streamWriter.WriteLine(string.Format("[{0}, {1}:{2}]", dataSeries.Label, LocalizationManager.TFdRThresholdValue, GetStringToExport(dataSeries.TFdRValue, exportSeparator)));   // Threshold:xx

                        sbHeader.Append(string.Format("{0}{1}{2}", xLabel, SelectedLimsFileDelimiter, yLabel));

                        // Error-bar headers follow the value column, in the same order as the
                        // error values appended to each row below.
                        if (containsLowError)
                        {
                            sbHeader.Append(string.Concat(SelectedLimsFileDelimiter, LocalizationManager.UpperErrorBars));
                        }

                        if (containsHighError)
                        {
                            sbHeader.Append(string.Concat(SelectedLimsFileDelimiter, LocalizationManager.LowerErrorBars));
                        }

                        m_streamWriter.WriteLine(sbHeader.ToString());

                        // Vertical Format
                        {
                            // Bounded by both lists, so extra values or extra labels are not
                            // written.
                            for (int i = 0; i < dataSeries.Values.Count && i < pageToExport.RelativePlotData.XLabels.Count; i++)
                            {
                                sbData.Clear();

                                // The cast truncates the x value to a whole index, and the minus
                                // one turns the 1-based position into a 0-based index into
                                // XLabels.
                                string label = pageToExport.RelativePlotData.XLabels[(int)dataSeries.XValues[i] - 1];

                                string value = GetStringToExport(dataSeries.Values[i], exportSeparator);

                                sbData.Append(String.Format("{0}{1}{2}", label, SelectedLimsFileDelimiter, value));

                                if (containsLowError)
                                {
                                    // GetErrorBarToExport looks up the point's x value in the
                                    // error-bar x list, so a point without an error bar gets an
                                    // empty cell.
                                    string errorData = GetErrorBarToExport(pageToExport.RelativePlotData.HiLoSeries.XValues, pageToExport.RelativePlotData.HiLoSeries.LowValues, dataSeries.XValues[i], exportSeparator);

                                    sbData.Append(string.Concat(SelectedLimsFileDelimiter, errorData));
                                }

                                if (containsHighError)
                                {
                                    string errorData = GetErrorBarToExport(pageToExport.RelativePlotData.HiLoSeries.XValues, pageToExport.RelativePlotData.HiLoSeries.HighValues, dataSeries.XValues[i], exportSeparator);

                                    sbData.Append(string.Concat(SelectedLimsFileDelimiter, errorData));
                                }

                                m_streamWriter.WriteLine(sbData.ToString());
                            }
                        }
                    }
                    else
                    {
                            m_streamWriter.WriteLine(string.Format("[{0}, {1}:{2}]", dataSeries.Label, LocalizationManager.TFdRThresholdValue, GetStringToExport(dataSeries.TFdRValue, exportSeparator)));   // Threshold:xx

                        // Horizontal Format
                        {
                            for (int i = 0; i < dataSeries.Values.Count && i < pageToExport.RelativePlotData.XLabels.Count; i++)
                            {
                                string label = pageToExport.RelativePlotData.XLabels[(int)dataSeries.XValues[i] - 1];

                                sbHeader.Append(string.Format("{0}_{1}_{2}", xLabel, label, yLabel));
                                // A delimiter follows an item unless i is the last index of both
                                // lists.
                                if (i < dataSeries.Values.Count - 1 || i < pageToExport.RelativePlotData.XLabels.Count - 1)
                                {
                                    sbHeader.Append(SelectedLimsFileDelimiter);
                                }
                            }
                            m_streamWriter.WriteLine(sbHeader.ToString());

                            for (int i = 0; i < dataSeries.Values.Count && i < pageToExport.RelativePlotData.XLabels.Count; i++)
                            {
                                string value = GetStringToExport(dataSeries.Values[i], exportSeparator);

                                sbData.Append(string.Format("{0}", value));
                                if (i < dataSeries.Values.Count - 1 || i < pageToExport.RelativePlotData.XLabels.Count - 1)
                                {
                                    sbData.Append(SelectedLimsFileDelimiter);
                                }
                            }
                            m_streamWriter.WriteLine(sbData.ToString());

                            // The horizontal layout writes each error-bar list as its own block
                            // after the values: a blank line, a bracketed heading holding the
                            // delimiter and the label, a header row and a value row.
                            if (containsLowError == true)
                            {
                                // Upper Error Bars
                                {
                                    {
                                        m_streamWriter.WriteLine();
                                        m_streamWriter.WriteLine(string.Format("[{0}, {1}]", SelectedLimsFileDelimiter, LocalizationManager.UpperErrorBars));
                                        sbHeader.Clear();
                                        sbData.Clear();

                                        for (int i = 0; i < dataSeries.Values.Count && i < pageToExport.RelativePlotData.XLabels.Count; i++)
                                        {
                                            string label = pageToExport.RelativePlotData.XLabels[(int)dataSeries.XValues[i] - 1];

                                            sbHeader.Append(string.Format("{0}_{1}_{2}", xLabel, label, "UpperErrorBars"));
                                            if (i < dataSeries.Values.Count - 1 || i < pageToExport.RelativePlotData.XLabels.Count - 1)
                                            {
                                                sbHeader.Append(SelectedLimsFileDelimiter);
                                            }
                                        }
                                        for (int i = 0; i < dataSeries.Values.Count && i < pageToExport.RelativePlotData.XLabels.Count; i++)
                                        {
                                            string value = GetErrorBarToExport(pageToExport.RelativePlotData.HiLoSeries.XValues, pageToExport.RelativePlotData.HiLoSeries.LowValues, dataSeries.XValues[i], exportSeparator);

                                            sbData.Append(value);
                                            if (i < dataSeries.Values.Count - 1 || i < pageToExport.RelativePlotData.XLabels.Count - 1)
                                            {
                                                sbData.Append(SelectedLimsFileDelimiter);
                                            }
                                        }
                                        m_streamWriter.WriteLine(sbHeader.ToString());
                                        m_streamWriter.WriteLine(sbData.ToString());
                                    }
                                }
                            }

                            if (containsHighError == true)
                            {
                                // Lower Error Bars
                                {
                                    {
                                        m_streamWriter.WriteLine();
                                        m_streamWriter.WriteLine(string.Format("[{0}, {1}]", SelectedLimsFileDelimiter, LocalizationManager.LowerErrorBars));
                                        sbHeader.Clear();
                                        sbData.Clear();

                                        for (int i = 0; i < dataSeries.Values.Count && i < pageToExport.RelativePlotData.XLabels.Count; i++)
                                        {
                                            string label = pageToExport.RelativePlotData.XLabels[(int)dataSeries.XValues[i] - 1];

                                            sbHeader.Append(string.Format("{0}_{1}_{2}", xLabel, label, "LowerErrorBars"));
                                            if (i < dataSeries.Values.Count - 1 || i < pageToExport.RelativePlotData.XLabels.Count - 1)
                                            {
                                                sbHeader.Append(SelectedLimsFileDelimiter);
                                            }
                                        }
                                        for (int i = 0; i < dataSeries.Values.Count && i < pageToExport.RelativePlotData.XLabels.Count; i++)
                                        {
                                            string value = GetErrorBarToExport(pageToExport.RelativePlotData.HiLoSeries.XValues, pageToExport.RelativePlotData.HiLoSeries.HighValues, dataSeries.XValues[i], exportSeparator);

                                            sbData.Append(value);
                                            if (i < dataSeries.Values.Count - 1 || i < pageToExport.RelativePlotData.XLabels.Count - 1)
                                            {
                                                sbData.Append(SelectedLimsFileDelimiter);
                                            }
                                        }
                                        m_streamWriter.WriteLine(sbHeader.ToString());
                                        m_streamWriter.WriteLine(sbData.ToString());
                                    }
                                }
                            }
                        }
                    }

                    // add an empty line
                    m_streamWriter.WriteLine();
                }

                // add an empty line
                m_streamWriter.WriteLine();
            }
            catch (Exception ex)
            {
                // plateName is cleared before the exception is rethrown with the message only.
                plateName = string.Empty;
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Used for tabular pages. The page is rendered to a tab-separated string, and each line is
        /// re-split and joined with SelectedLimsFileDelimiter. The first non-empty line fixes the
        /// column count, and the first later line with another count ends the block. Example: a
        /// 4-column header followed by a 2-column line stops after the header.
        /// </summary>
        private void ExportDataAsLimsDataStrings(ExportData pageToExport)
        {
            try
            {
                // get the page as a tab delimited string
                string tabDelimitedString = this.ExportManager.GetExportDataAsString(pageToExport, "\t", true);
                // An empty rendering writes nothing, not even the trailing blank line.
                if (tabDelimitedString == string.Empty)
                {
                    return;
                }

                using (StringReader reader = new StringReader(tabDelimitedString))
                {
                    string[] tabSplitedStrings;
                    string wellValue = string.Empty;

                    int itemCount = 0;
                    StringBuilder sbData = new StringBuilder();
                    while (reader.Peek() != -1)
                    {
                        wellValue = reader.ReadLine();

                        if (wellValue == string.Empty)
                        {
                            continue;
                        }

                        // Trailing tabs are trimmed before splitting, so a row ending in empty
                        // cells has fewer columns and ends the block.
                        wellValue = wellValue.TrimEnd(new char[] { '\t' });
                        tabSplitedStrings = wellValue.Split('\t');

                        // column count limit
                        if (tabSplitedStrings.Length == 0 ||
                            (itemCount > 0 && tabSplitedStrings.Length != itemCount))
                        {
                            break;
                        }

                        if (itemCount == 0)
                        {
                            itemCount = tabSplitedStrings.Length;
                        }

                        sbData.Clear();
                        for (int i = 0; i < tabSplitedStrings.Length; ++i)
                        {
                            string value = tabSplitedStrings[i];
                            // Values are trimmed of spaces, and the three-dash placeholder is
                            // replaced by a space.
                            value = value.Trim(new char[] { ' ' });
                            value = value.Replace(LocalizationManager.ThreeDash, " ");
                            sbData.Append(value);
                            if (i < tabSplitedStrings.Length - 1)
                            {
                                sbData.Append(SelectedLimsFileDelimiter);
                            }
                        }
                        m_streamWriter.WriteLine(sbData.ToString());
                    }
                }

                // add an empty line
                m_streamWriter.WriteLine();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Formats a number with only the decimal separator changed; the rest of the new
        /// NumberFormatInfo is culture-invariant. Example: 1.5 with "," gives "1,5". With
        /// isLogScale, zero or negative values give #N/A.
        /// </summary>
        static string GetStringToExport(double value, string format, bool isLogScale = false)
        {
            if (isLogScale && value <= 0)
            {
                return "#N/A";
            }

            return value.ToString(new NumberFormatInfo { NumberDecimalSeparator = format });
        }

        /// <summary>
        /// Writes the error bar of the point at the x position, or an empty string when that point
        /// has none: the error-bar values run beside the x positions of the points that have one.
        /// </summary>
        static string GetErrorBarToExport(IList<double> xValues, IList<double> values, double xValue, string format)
        {
            // IndexOf compares doubles exactly, so the x value must equal a stored one. Example: x
            // values 1 and 3 with errors 0.2 and 0.4 give "0.4" for x 3 and an empty string for x
            // 2.
            int index = xValues.IndexOf(xValue);
            return index < 0 ? string.Empty : GetStringToExport(values[index], format);
        }

        /// <summary>
        /// Text that parses as a number in the current culture is re-formatted with the export
        /// separator. Other text is returned unchanged, and null stays null, which a StringBuilder
        /// appends as nothing.
        /// </summary>
        static string GetStringToExport(string value, string format, bool isLogScale = false)
        {
            if (value == null)
            {
                return null;
            }

            double v;
            if (double.TryParse(value.ToString(), out v))
            {
                if (isLogScale && v <= 0)
                {
                    return "#N/A";
                }

                return v.ToString(new NumberFormatInfo { NumberDecimalSeparator = format });
            }

            return value.ToString();
        }

        /// <summary>
        /// Writes one plate's thermal profile rows. Columns are the visible ones except quality
        /// flag and comments. The header is written on every call, so in a multi-experiment export
        /// each plate gets its own header. Rows of other plates are skipped.
        /// </summary>
        private void ThermalProfileAsLIMSDataString(ExportData exportData, string targetPlateName, char dataSeperator)
        {
            try
            {

                if (exportData.PageType != PageType.TemperatureProfile)
                {
                    return;
                }

                if (IsMultipleExperimentsType)
                {
                    m_streamWriter.WriteLine(string.Format("[{0}]", targetPlateName));
                }

                if (exportData.ThermalProfileDataRowCollection != null &&
                    exportData.ThermalProfileDataRowCollection.Count > 0)
                {
                    StringBuilder sbValue = new StringBuilder();
                    string fieldValue = string.Empty;

                    string exportSeparator = ApplicationConfigurations.ExportDecimalSeparator;

                    // Header Line
                    {
                        StringBuilder sbLine = new StringBuilder();
                        foreach (var header in exportData.ColumnHeaderDataCollection)
                        {
                            if (header.IsVisible &&
                                header.TypeOfField != ColumnFieldType.QualityFlag &&
                                header.TypeOfField != ColumnFieldType.Comments)
                            {
                                if (sbLine.Length != 0)
                                {
                                    sbLine.Append(dataSeperator);
                                }
                                sbLine.Append(header.Name);
                            }
                        }
                        m_streamWriter.WriteLine(sbLine.ToString());
                    }

                    // Data Line
                    foreach (ThermalProfileExportData thermalProfileData in exportData.ThermalProfileDataRowCollection)
                    {
                        // for multiple plate rune case, just matched one can be exported
                        if (thermalProfileData.PlateName != targetPlateName)
                        {
                            continue;
                        }
                        StringBuilder sbLine = new StringBuilder();
                        foreach (var header in exportData.ColumnHeaderDataCollection)
                        {
                            if (header.IsVisible &&
                                header.TypeOfField != ColumnFieldType.QualityFlag &&
                                header.TypeOfField != ColumnFieldType.Comments)
                            {
                                sbValue.Clear();
                                fieldValue = string.Empty;
                                // A value that can't be obtained leaves the cell as a single
                                // space.
                                if (thermalProfileData.GetDisplayValue(header.PropertyField, out fieldValue))
                                {
                                    sbValue.Append(GetStringToExport(fieldValue, exportSeparator));
                                }
                                // should be cell empty, but in excel
                                if (sbValue.Length == 0)
                                {
                                    sbValue.Append(' ');
                                }

                                if (sbLine.Length != 0)
                                {
                                    sbLine.Append(dataSeperator);
                                }
                                sbLine.Append(sbValue.ToString());
                            }
                        }
                        m_streamWriter.WriteLine(sbLine.ToString());
                    }
                }

                // add an empty line
                m_streamWriter.WriteLine();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same layout as the thermal profile, for experiment notes, but it writes no trailing
        /// blank line; the multi-experiment caller adds one after each plate. Single-experiment
        /// export uses ExportDataAsLimsDataStrings instead.
        /// </summary>
        private void GetExprimentNoteAsLIMSDataString(ExportData exportData, string targetPlateName, char dataSeperator)
        {
            try
            {

                if (exportData.PageType != PageType.ExperimentNotes)
                {
                    return;
                }

                if (IsMultipleExperimentsType)
                {
                    m_streamWriter.WriteLine(string.Format("[{0}]", targetPlateName));
                }

                if (exportData.ExperimentNotesDataRowCollection != null &&
                    exportData.ExperimentNotesDataRowCollection.Count > 0)
                {
                    StringBuilder sbValue = new StringBuilder();
                    string fieldValue = string.Empty;

                    string exportSeparator = ApplicationConfigurations.ExportDecimalSeparator;

                    // Header Line
                    {
                        StringBuilder sbLine = new StringBuilder();
                        foreach (var header in exportData.ColumnHeaderDataCollection)
                        {
                            if (header.IsVisible &&
                                header.TypeOfField != ColumnFieldType.QualityFlag &&
                                header.TypeOfField != ColumnFieldType.Comments)
                            {
                                if (sbLine.Length != 0)
                                {
                                    sbLine.Append(dataSeperator);
                                }
                                sbLine.Append(header.Name);
                            }
                        }
                        m_streamWriter.WriteLine(sbLine.ToString());
                    }

                    // Data Line
                    foreach (ExperimentNotesData experimentNotes in exportData.ExperimentNotesDataRowCollection)
                    {
                        // for multiple plate rune case, just matched one can be exported
                        if (experimentNotes.PlateName != targetPlateName)
                        {
                            continue;
                        }
                        StringBuilder sbLine = new StringBuilder();
                        foreach (var header in exportData.ColumnHeaderDataCollection)
                        {
                            if (header.IsVisible &&
                                header.TypeOfField != ColumnFieldType.QualityFlag &&
                                header.TypeOfField != ColumnFieldType.Comments)
                            {
                                sbValue.Clear();
                                fieldValue = string.Empty;
                                if (experimentNotes.GetDisplayValue(header.PropertyField, ref fieldValue))
                                {
                                    sbValue.Append(GetStringToExport(fieldValue, exportSeparator));
                                }
                                // should be cell empty, but in excel
                                if (sbValue.Length == 0)
                                {
                                    sbValue.Append(' ');
                                }

                                if (sbLine.Length != 0)
                                {
                                    sbLine.Append(dataSeperator);
                                }
                                sbLine.Append(sbValue.ToString());
                            }
                        }
                        m_streamWriter.WriteLine(sbLine.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Writes one plate's rows of plate setup or analysis results, with the same column filter
        /// and a header on each call. Rows are cast by page type to read PlateName, so the row type
        /// must match the page type.
        /// </summary>
        private void ResultDataRowAsLIMSDataString(ExportData exportData, string targetPlateName, char dataSeperator)
        {
            try
            {
                if (exportData.PageType != PageType.PlateSetup &&
                    exportData.PageType != PageType.AnalysisResult)
                {
                    return;
                }

                if (IsMultipleExperimentsType)
                {
                    m_streamWriter.WriteLine(string.Format("[{0}]", targetPlateName));
                }

                if (exportData.ResultDataRowCollection != null &&
                    exportData.ResultDataRowCollection.Count > 0)
                {
                    StringBuilder sbValue = new StringBuilder();
                    string fieldValue = string.Empty;

                    string exportSeparator = ApplicationConfigurations.ExportDecimalSeparator;

                    // Header Line
                    {
                        StringBuilder sbLine = new StringBuilder();
                        foreach (var header in exportData.ColumnHeaderDataCollection)
                        {
                            if (header.IsVisible &&
                                header.TypeOfField != ColumnFieldType.QualityFlag &&
                                header.TypeOfField != ColumnFieldType.Comments)
                            {
                                if (sbLine.Length != 0)
                                {
                                    sbLine.Append(dataSeperator);
                                }
                                sbLine.Append(header.Name);
                            }
                        }
                        m_streamWriter.WriteLine(sbLine.ToString());
                    }

                    // Data Line
                    string plateName = string.Empty;
                    foreach (var dataRow in exportData.ResultDataRowCollection)
                    {
                        plateName = (exportData.PageType == PageType.PlateSetup) ?
                            ((PlateSetupData)dataRow).PlateName : ((AnalysisResultDataRowItem)dataRow).PlateName;

                        // for multiple plate runs, just matched one can be exported
                        if (plateName != targetPlateName)
                        {
                            continue;
                        }
                        StringBuilder sbLine = new StringBuilder();
                        foreach (var header in exportData.ColumnHeaderDataCollection)
                        {
                            if (header.IsVisible &&
                                header.TypeOfField != ColumnFieldType.QualityFlag &&
                                header.TypeOfField != ColumnFieldType.Comments)
                            {
                                sbValue.Clear();
                                // in plate setup page, the replicate field value should not displayed
                                if (header.PropertyField == "Replicate" && dataRow.Replicate < 0)
                                {
                                    // A negative replicate is written as a blank cell instead of
                                    // its value.
                                    sbValue.Append(' ');
                                }
                                else
                                {
                                    fieldValue = string.Empty;
                                    // The boolean result is not checked, and an empty or null
                                    // value ends as a single space below.
                                    dataRow.GetDisplayValue(header.PropertyField, out fieldValue);
                                    sbValue.Append(GetStringToExport(fieldValue, exportSeparator));
                                }
                                // should be cell empty, but in excel
                                if (sbValue.Length == 0)
                                {
                                    sbValue.Append(' ');
                                }

                                if (sbLine.Length != 0)
                                {
                                    sbLine.Append(dataSeperator);
                                }
                                sbLine.Append(sbValue.ToString());
                            }
                        }
                        m_streamWriter.WriteLine(sbLine.ToString());
                    }
                }

                // add an empty line
                m_streamWriter.WriteLine();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        

        /// <summary>
        /// Writes the received pages to LIMS text or CSV. Per-file mode opens one file per page
        /// type, named from the prefix and page type with a counter if the name is taken.
        /// Single-file mode opens the chosen file once. A helper chosen by page type writes each
        /// page, and a failure is logged, its title collected and the loop continued.
        /// </summary>
        private bool ExportDataToLimsDataFile(List<ExportData> pagesToExport)
        {
            try
            {
                var singleFileExported = false;

                var itemCount = 0;
                string fileName = string.Empty;
                var unloggedExport = new StringBuilder();

                var filePath = string.Empty;

                // The prefix is built once from the configured fields and reused for every file
                // name.
                var fileNamePrefix = this.GetLimsDataFileNamePrefixString((m_plateRunScreenSetModel as SinglePlateRunScreenSetModel),
                                                                          this.LIMSDataExportSettings);

                // Page types that already have a file and a heading. Later plot pages of the same
                // type reuse the open writer and skip the heading.
                var exportedPageType = new List<string>();

                var stringBuilder1 = new StringBuilder();
                var sbFilePath = new StringBuilder();

                string exportFileExt = null;
                // The file format only picks the extension; the field delimiter comes from
                // SelectedLimsFileDelimiter.
                if (this.LIMSDataExportSettings.ExportFileFormat == LimsExportFileFormat.Csv)
                {
                    exportFileExt = ".csv";
                }
                else
                {
                    exportFileExt = ".txt";
                }

                foreach (var exportData in pagesToExport)
                {
                    try
                    {
                        fileName = exportData.PageType.ToString();

                        if (this.LIMSDataExportSettings.SingleFile == false)
                        {
                            if (exportedPageType.Contains(fileName) == false)
                            {
                                // get the file path
                                stringBuilder1.Clear();

                                // Example: prefix "SN1_X" and page AnalysisResult give
                                // "SN1_X_AnalysisResult.txt", or "SN1_X_AnalysisResult (1).txt" if
                                // that name is taken.
                                if (fileNamePrefix != string.Empty)
                                {
                                    stringBuilder1.Append(string.Format("{0}_", fileNamePrefix));
                                }
                                stringBuilder1.Append(fileName);

                                itemCount = 0;
                                do
                                {
                                    sbFilePath.Append(stringBuilder1.ToString());
                                    sbFilePath.Append(((itemCount == 0) ? string.Empty : string.Format(" ({0})", (itemCount))));
                                    sbFilePath.Append(exportFileExt);
                                    filePath = sbFilePath.ToString();
                                    sbFilePath.Clear();

                                    itemCount = itemCount + 1;
                                }
                                while (File.Exists(Path.Combine(m_folderPath, filePath)));

                                // The folder and name are joined with a backslash.
                                string filePath1 = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", m_folderPath, filePath);

                                // Opening a new file closes the previous page type's file first.
                                if (m_streamWriter != null)
                                {
                                    m_streamWriter.Close();
                                }

                                // FileMode.Create would overwrite an existing file, but the loop
                                // above chose a name not yet on disk.
                                FileStream fileStream = new FileStream(filePath1, FileMode.Create);
                                m_streamWriter = new StreamWriter(fileStream);
                            }
                        }
                        else
                        {
                            // single file
                            if (singleFileExported == false)
                            {
                                // In single-file mode the user's file is created once, overwriting
                                // any existing file of that name.
                                filePath = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}", m_folderPath, m_limsExportSingleFileName);
                                singleFileExported = true;

                                // create file
                                FileStream fileStream = new FileStream(filePath, FileMode.Create);
                                m_streamWriter = new StreamWriter(fileStream);
                            }
                        }

                        switch (exportData.PageType)
                        {
                            case PageType.AmplificationPlots:
                            case PageType.MeltDifferentialPlots:
                            case PageType.MeltRawDerivativePlots:
                            case PageType.EndpointPlots:
                            case PageType.AllelePlots:
                            case PageType.PopulationDistribution:
                                {
                                    // The heading is written once per plot type, before the first
                                    // page of that type.
                                    if (!exportedPageType.Contains(fileName))
                                    {
                                        exportedPageType.Add(fileName);
                                        m_streamWriter.WriteLine(string.Format("[{0}]", LocalizationManager.GetLocalizedString(exportData.PageType.ToString())));
                                    }

                                    string plateName;
                                    ExportPlotDataAsLimsDataStrings(exportData, out plateName);
                                }
                                break;
                            case PageType.RelativeQuantityPlots:
                                {
                                    if (!exportedPageType.Contains(fileName))
                                    {
                                        exportedPageType.Add(fileName);
                                        m_streamWriter.WriteLine(string.Format("[{0}]", LocalizationManager.GetLocalizedString(exportData.PageType.ToString())));
                                    }

                                    string plateName;
                                    ExportRelativePlotDataAsLimsDataStrings(exportData, out plateName);
                                }
                                break;
                            case PageType.PlateSetup:
                            case PageType.AnalysisResult:
                                {
                                    // Tabular pages always write their heading. With several
                                    // experiments the rows are written plate by plate, otherwise
                                    // from the rendered string.
                                    m_streamWriter.WriteLine(string.Format("[{0}]", LocalizationManager.GetLocalizedString(exportData.PageType.ToString())));
                                    if (IsMultipleExperimentsType)
                                    {
                                        // Plates are visited in model order, and each call writes
                                        // only the rows whose plate name matches.
                                        for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                                        {
                                            string plateName = m_multiPlateRunScreenSetModel[i].Name;
                                            ResultDataRowAsLIMSDataString(exportData, plateName, this.SelectedLimsFileDelimiter);
                                        }
                                    }
                                    else
                                    {
                                        ExportDataAsLimsDataStrings(exportData);
                                    }
                                }
                                break;
                            case PageType.ExperimentNotes:
                                {
                                    m_streamWriter.WriteLine(string.Format("[{0}]", LocalizationManager.GetLocalizedString(exportData.PageType.ToString())));

                                    if (IsMultipleExperimentsType)
                                    {
                                        for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                                        {
                                            string plateName = m_multiPlateRunScreenSetModel[i].Name;
                                            GetExprimentNoteAsLIMSDataString(exportData, plateName, this.SelectedLimsFileDelimiter);

                                            m_streamWriter.WriteLine();
                                        }
                                        // As for one experiment, the single file stays open for
                                        // the pages that are answered after the notes (plots).
                                        if (this.LIMSDataExportSettings.SingleFile == false)
                                        {
                                            m_streamWriter.Close();
                                        }
                                    }
                                    else
                                    {
                                        ExportDataAsLimsDataStrings(exportData);
                                        if (this.LIMSDataExportSettings.SingleFile == false)
                                        {
                                            m_streamWriter.Close();
                                        }
                                    }
                                }
                                break;
                            case PageType.TemperatureProfile:
                                {
                                    m_streamWriter.WriteLine(string.Format("[{0}]", LocalizationManager.GetLocalizedString(fileName)));

                                    // Thermal profile rows are written plate by plate whether one
                                    // or several experiments are shown.
                                    for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                                    {
                                        string plateName = m_multiPlateRunScreenSetModel[i].Name;
                                        ThermalProfileAsLIMSDataString(exportData, plateName, this.SelectedLimsFileDelimiter);
                                    }
                                }
                                break;
                            case PageType.AmplificationStatus:
                                {
                                    m_streamWriter.WriteLine(string.Format("[{0}]", LocalizationManager.GetLocalizedString(exportData.PageType.ToString())));
                                    ExportDataAsLimsDataStrings(exportData);
                                }
                                break;
                            // Other page types throw, and the catch below logs that and records
                            // the page as failed.
                            default:
                                throw new NotSupportedException();
                        }
                    }
                    catch (Exception ex)
                    {
                        // log the exception
                        Logger.Log(ex);
                        // record which one is unlogged
                        if (unloggedExport.Length != 0)
                        {
                            unloggedExport.Append(", ");
                        }

                        unloggedExport.Append(exportData.Title);
                    }
                }

                // Unlike text export, the folder notification is published even when every page
                // failed.
                string notificationMessage = (unloggedExport.Length == 0) ?
                    LocalizationManager.GetLocalizedString("NotificationMsg_ExportTextFiles") :
                    LocalizationManager.GetLocalizedString("NotificationMsg_ExportTextPartiallySucceeded");
                m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(notificationMessage,
                                                                                         NotificationType.Information,
                                                                                         true,
                                                                                         LocalizationManager.GetLocalizedString("NotificationMsg_Click"),
                                                                                         LocalizationManager.GetLocalizedString("NotificationMsg_HERE"),
                                                                                         LocalizationManager.GetLocalizedString("NotificationMsg_ToAccessFolder"),
                                                                                         m_folderPath));

                // got the unsaved information
                if (unloggedExport.Length != 0)
                {
                    // replace the last "," with "and"
                    int index = unloggedExport.ToString().LastIndexOf(",", StringComparison.InvariantCulture);
                    if (index != -1)
                    {
                        unloggedExport.Remove(index, 1);
                        unloggedExport.Insert(index, string.Format(" {0}", LocalizationManager.And));
                    }

                    // publish export fail message
                    throw new Exception(string.Format(LocalizationManager.ExportDataFailedWhileWritingMessage, SelectedExportSetting.ExportSaveType, unloggedExport.ToString()));
                }
            }
            catch (Exception ex)
            {
                // Rethrown with the message only, for the ExportDataAvailableEvent handler to log
                // and show.
                throw new Exception(ex.Message);
            }
            finally
            {
                // The writer is closed and cleared on every exit, success or failure.
                if (m_streamWriter != null)
                {
                    m_streamWriter.Close();
                    m_streamWriter = null;
                }
            }

            return true;
        }

        public void UpdatePageDataSettings(bool isForLims)
        {
            // With isForLims true, the plate setup page is taken off the list with its checked
            // state remembered, then unchecked and published. With false, it is put back at the
            // front with that state, unless a plate setup page is already there.
            if (isForLims)
            {
                // Cleared first, so when no plate setup page is on the list there is nothing to
                // restore later.
                m_curPlateSetupPageData = null;
                foreach (PageData data in PageDataCollection)
                {
                    if (data.PageType == PageType.PlateSetup)
                    {
                        m_curPlateSetupPageData = data;
                        m_curIsPlateSetupPageData = m_curPlateSetupPageData.IsChecked;
                        break;
                    }
                }
                if (m_curPlateSetupPageData != null)
                {
                    this.PageDataCollection.Remove(m_curPlateSetupPageData);
                    m_curPlateSetupPageData.IsChecked = false;
                    PublishExportDataItemSelectionEvent(m_curPlateSetupPageData);
                }
            }
            else
            {
                if (PageDataCollection.Count > 0 && m_curPlateSetupPageData != null)
                {
                    foreach (PageData data in PageDataCollection)
                    {
                        if (data.PageType == PageType.PlateSetup)
                        {
                            return;
                        }
                    }
                    // Inserted at index 0, the place the default lists give plate setup.
                    PageDataCollection.Insert(0, m_curPlateSetupPageData);
                    m_curPlateSetupPageData.IsChecked = m_curIsPlateSetupPageData;
                    PublishExportDataItemSelectionEvent(m_curPlateSetupPageData);
                }
            }
        }

        /// <summary>
        /// Index 0 holds Default, so it can't be deleted. After confirmation the setting is removed
        /// from the shown list, from ExportConfiguration and from the stored file, matched there by
        /// name only. Then the previous entry is selected without a save prompt.
        /// </summary>
        void DeleteExportSetting(ExportSetting exportSetting)
        {
            int index = ExportSettingCollection.IndexOf(exportSetting);
            if (index >= 1 && GetDeleteConfirmation != null && GetDeleteConfirmation(exportSetting.Name))
            {
                // Set before the removal, so a selection change during it does not offer to save
                // the setting being deleted.
                m_isInternal = true;
                ExportSettingCollection.Remove(exportSetting);
                ExportConfiguration.ExportSettingCollection.Remove(exportSetting);
                var curExportConfiguration = m_userConfigManager.LoadConfig<ExportConfiguration>();
                if (curExportConfiguration != null)
                {
                    ExportSetting current = curExportConfiguration.ExportSettingCollection.Where(s => s.Name == exportSetting.Name).FirstOrDefault();
                    if (current != null)
                    {
                        curExportConfiguration.ExportSettingCollection.Remove(current);
                        m_userConfigManager.SaveConfig(curExportConfiguration);
                    }
                }
                m_isInternal = true;
                SelectedExportSetting = ExportSettingCollection[index - 1];
            }
        }

        /// <summary>
        /// Clones the selected setting, copies the screen state into the clone and names it. It
        /// then adds the clone to the full list and, for the current protocol type, to the shown
        /// list, selects it without a prompt and saves.
        /// </summary>
        void SaveAsExportConfiguration(string configurationName)
        {
            ExportSetting newConfigData = (ExportSetting)SelectedExportSetting.Clone();

            if (newConfigData != null && newConfigData.PageDataCollection != null)
            {
                this.SetCurrentSetting(newConfigData);
            }

            newConfigData.Name = configurationName;
            
            ExportConfiguration.ExportSettingCollection.Add(newConfigData);

            if (newConfigData.ProtocolType == this.m_currentProtocolType)
            {
                ExportSettingCollection.Add(newConfigData);
            }

            m_isInternal = true;
            SelectedExportSetting = newConfigData;

            SaveConfigurations();
        }

        /// <summary>
        /// Rebuilds the setting lists from storage. Plot visibility is refreshed first, so Default
        /// is built with the current page set. The selection is cleared without a prompt, then
        /// Default is added unsaved at index 0 and selected. Stored settings follow: all go into
        /// ExportConfiguration, but only those of the current protocol type are shown, and RDML
        /// ones only for a single experiment.
        /// </summary>
        void LoadConfigurations()
        {
            m_eventAggregator.GetEvent<GetPlotsVisibilityEvent>().Publish(new KeyValuePair<string, List<PlotVisibilityState>>(Key, m_plotVisibilityState));

            if (PageDataCollection != null)
            {
                foreach (PageData pageData in PageDataCollection)
                {
                    pageData.IsChecked = false;
                    pageData.PropertyChanged -= PageData_PropertyChanged;
                }
                PageDataCollection.Clear();
            }

            m_isInternal = true;
            SelectedExportSetting = null;
            ExportConfiguration.ExportSettingCollection.Clear();
            ExportSettingCollection.Clear();

            AddNewConfiguration(LocalizationManager.Default, false);

            // Stored settings don't change the selection, so Default stays selected after a load.
            var userConfigData = m_userConfigManager.LoadConfig<ExportConfiguration>();
            if (userConfigData != null)
            {
                foreach (var exportSetting in userConfigData.ExportSettingCollection)
                {
                    ExportConfiguration.ExportSettingCollection.Add(exportSetting);

                    if (exportSetting.ProtocolType == this.m_currentProtocolType)
                    {
                        if (exportSetting.ExportSaveType != ExportSaveType.Rdml)
                        {
                            ExportSettingCollection.Add(exportSetting);
                        }
                        else
                        {
                            if (!IsMultipleExperimentsType)
                            {
                                ExportSettingCollection.Add(exportSetting);
                            }
                        }
                    }
                }
            }
        }

        bool IsPageSupported(PageType pageType)
        {
            // Plot pages are supported when their visibility state says so. Other pages, and plot
            // types with no state entry, are supported.
            switch (pageType)
            {
                case PageType.AmplificationPlots:
                case PageType.MeltDifferentialPlots:
                case PageType.MeltRawDerivativePlots:
                case PageType.EndpointPlots:
                case PageType.RelativeQuantityPlots:
                case PageType.AllelePlots:
                case PageType.PopulationDistribution:
                    {
                        PlotVisibilityState plotVisibilityState = m_plotVisibilityState.Where(p => p.PageType == pageType).FirstOrDefault();
                        if (plotVisibilityState != null)
                        {
                            return plotVisibilityState.Visibility;
                        }
                    }
                    break;
                default:
                    break;
            }

            return true;
        }

        ExportSetting GetDefaultConfiguration(ProtocolType protocolType)
        {
            // New settings start with the default pages, the RDML sections and Excel as the save
            // type.
            ExportSetting exportSetting = new ExportSetting();

            exportSetting.PageDataCollection = GetDefaultPageDataCollection(protocolType);
            AddRdmlItems(exportSetting);
            exportSetting.ExportSaveType = ExportSaveType.Excel;
            exportSetting.ProtocolType = protocolType;
            return exportSetting;
        }

        /// <summary>
        /// Builds the default page list: plate setup and temperature profile, the visible plot
        /// pages, analysis results, amplification status for several experiments only, and
        /// experiment notes. Every page starts checked. PageIndex numbers the pages from 0 in list
        /// order, so hiding a plot shifts the later indexes: with amplification plots hidden, melt
        /// differential plots get index 2.
        /// </summary>
        ObservableCollection<PageData> GetDefaultPageDataCollection(ProtocolType protocolType)
        {
            ObservableCollection<PageData> pageDataCollection = new ObservableCollection<PageData>();

            pageDataCollection.Add(new PageData() { PageType = PageType.PlateSetup, IsChecked = true, IsEditable = true });
            pageDataCollection.Add(new PageData() { PageType = PageType.TemperatureProfile, IsChecked = true, IsEditable = true });

            if (IsPageSupported(PageType.AmplificationPlots))
            {
                pageDataCollection.Add(new PageData() { PageType = PageType.AmplificationPlots, IsChecked = true });
            }

            if (IsPageSupported(PageType.MeltDifferentialPlots))
            {
                pageDataCollection.Add(new PageData() { PageType = PageType.MeltDifferentialPlots, IsChecked = true });
            }

            if (IsPageSupported(PageType.MeltRawDerivativePlots))
            {
                pageDataCollection.Add(new PageData() { PageType = PageType.MeltRawDerivativePlots, IsChecked = true });
            }

            if (IsPageSupported(PageType.EndpointPlots))
            {
                pageDataCollection.Add(new PageData() { PageType = PageType.EndpointPlots, IsChecked = true });
            }

            if (IsPageSupported(PageType.RelativeQuantityPlots))
            {
                pageDataCollection.Add(new PageData() { PageType = PageType.RelativeQuantityPlots, IsChecked = true });
            }

            if (IsPageSupported(PageType.AllelePlots))
            {
                pageDataCollection.Add(new PageData() { PageType = PageType.AllelePlots, IsChecked = true });
            }

            if (IsPageSupported(PageType.PopulationDistribution))
            {
                pageDataCollection.Add(new PageData() { PageType = PageType.PopulationDistribution, IsChecked = true });
            }

            pageDataCollection.Add(new PageData() { PageType = PageType.AnalysisResult, IsChecked = true, IsEditable = true });

            if (IsMultipleExperimentsType)
            {
                pageDataCollection.Add(new PageData() { PageType = PageType.AmplificationStatus, IsChecked = true, IsEditable = true });

            }
            pageDataCollection.Add(new PageData() { PageType = PageType.ExperimentNotes, IsChecked = true, IsEditable = true });

            int pageIndex = 0;
            // Indexes are assigned after all pages are added, so they match positions in the
            // returned list.
            foreach (PageData data in pageDataCollection)
            {
                data.PageIndex = pageIndex++;
            }
            return pageDataCollection;
        }

        /// <summary>
        /// Adds the seven RDML sections with their items. Only the experimenter section and its
        /// first and last name items start checked, and HasError marks sections found in
        /// m_invalidSectionList. A setting without a section collection gets none.
        /// </summary>
        void AddRdmlItems(ExportSetting itemPanelData)
        {
            if (itemPanelData.RdmlSectionDataCollection == null)
            {
                return;
            }

            RdmlSectionData experimenterRdmlSectionDatam = new RdmlSectionData()
            {
                SectionType = RdmlSection.Experimenter,
                HasError = m_invalidSectionList.Any(sect => sect == RdmlSection.Experimenter),
                IsChecked = true
            };
            experimenterRdmlSectionDatam.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { IsChecked = true, RdmlSectionItem = RdmlSectionItem.FirstName });
            experimenterRdmlSectionDatam.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { IsChecked = true, RdmlSectionItem = RdmlSectionItem.LastName });
            experimenterRdmlSectionDatam.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.EmailAddress });
            experimenterRdmlSectionDatam.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.LabName });
            experimenterRdmlSectionDatam.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.LabAddress });

            RdmlSectionData publicationInfoRdmlSectionData = new RdmlSectionData()
            {
                SectionType = RdmlSection.GeneralDetails,
                HasError = m_invalidSectionList.Any(sect => sect == RdmlSection.GeneralDetails),
                IsChecked = false
            };
            publicationInfoRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.Details });

            RdmlSectionData documentationRdmlSectionData = new RdmlSectionData()
            {
                SectionType = RdmlSection.Documentation,
                HasError = m_invalidSectionList.Any(sect => sect == RdmlSection.Documentation),
                IsChecked = false
            };
            documentationRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.Text });

            RdmlSectionData dyeRdmlSectionData = new RdmlSectionData()
            {
                SectionType = RdmlSection.Dye,
                HasError = m_invalidSectionList.Any(sect => sect == RdmlSection.Dye),
                IsChecked = false
            };
            dyeRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.Description });

            RdmlSectionData sampleRdmlSectionData = new RdmlSectionData()
            {
                SectionType = RdmlSection.Sample,
                HasError = m_invalidSectionList.Any(sect => sect == RdmlSection.Sample),
                IsChecked = false
            };
            sampleRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.CDNASynthesisMethod });
            sampleRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.TemplateRNAQuality });
            sampleRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.TemplateRNAQuantity });
            sampleRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.TemplateDNAQuality });
            sampleRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.TemplateDNAQuantity });

            RdmlSectionData targetRdmlSectionData = new RdmlSectionData()
            {
                SectionType = RdmlSection.Target,
                HasError = m_invalidSectionList.Any(sect => sect == RdmlSection.Target),
                IsChecked = false
            };
            targetRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.Description });
            targetRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.AmplificationEfficiencyMethod });
            targetRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.Sequences });
            targetRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.CommercialAssay });

            RdmlSectionData runRdmlSectionData = new RdmlSectionData()
            {
                SectionType = RdmlSection.Run,
                HasError = m_invalidSectionList.Any(sect => sect == RdmlSection.Run),
                IsChecked = false
            };
            runRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.Description });
            runRdmlSectionData.RdmlSectionItemDataCollection.Add(new RdmlSectionItemData() { RdmlSectionItem = RdmlSectionItem.BackgroundDeterminationMethod });

            itemPanelData.RdmlSectionDataCollection.Add(experimenterRdmlSectionDatam);
            itemPanelData.RdmlSectionDataCollection.Add(publicationInfoRdmlSectionData);
            itemPanelData.RdmlSectionDataCollection.Add(documentationRdmlSectionData);
            itemPanelData.RdmlSectionDataCollection.Add(dyeRdmlSectionData);
            itemPanelData.RdmlSectionDataCollection.Add(sampleRdmlSectionData);
            itemPanelData.RdmlSectionDataCollection.Add(targetRdmlSectionData);
            itemPanelData.RdmlSectionDataCollection.Add(runRdmlSectionData);
        }

        /// <summary>
        /// Saves the selected setting. The screen state is copied into it and the stored
        /// configuration is loaded. The stored entry with the same name and protocol type is
        /// updated, or the setting is appended. With nothing stored yet, the whole in-memory
        /// configuration is written. Finally the save type is remembered and the dirty flag
        /// cleared.
        /// </summary>
        void SaveConfigurations()
        {
            if (m_selectedExportSetting == null)
            {
                return;
            }

            if (m_selectedExportSetting.PageDataCollection == null)
            {
                return;
            }

            this.SetCurrentSetting(m_selectedExportSetting);

            var curExportConfiguration = m_userConfigManager.LoadConfig<ExportConfiguration>();
            if (curExportConfiguration == null)
            {
                curExportConfiguration = this.ExportConfiguration;
            }
            else
            {
                // An existing entry is updated in place through SetCurrentSetting, which also
                // copies the RDML choices because that entry is not the selected object.
                var current = curExportConfiguration.ExportSettingCollection.Where(setting => { return setting.Name == this.SelectedExportSetting.Name && setting.ProtocolType == this.SelectedExportSetting.ProtocolType; }).FirstOrDefault();
                if (current != null)
                {
                    SetCurrentSetting(current);
                }
                else
                {
                    curExportConfiguration.ExportSettingCollection.Add(this.SelectedExportSetting);
                }
            }

            m_userConfigManager.SaveConfig(curExportConfiguration);
            m_lastExportSaveType = m_selectedExportSetting.ExportSaveType;
            IsCofigurationModified = false;
        }

        /// <summary>
        /// Copies the screen state into a setting: the checked state, page index and columns of
        /// each shown page, the RDML choices when the target is another object, the save type and a
        /// clone of the LIMS options.
        /// </summary>
        void SetCurrentSetting(ExportSetting exportConfiguration)
        {
            foreach (PageData pageData in PageDataCollection)
            {
                var destPageData = exportConfiguration.PageDataCollection.Where(data => { return data.PageType == pageData.PageType; }).FirstOrDefault();
                if (destPageData == null)
                {
                    destPageData = new PageData()
                    {
                        IsEditable = pageData.IsEditable,
                        PageIndex = pageData.PageIndex,
                        PageType = pageData.PageType
                    };

                    // A page missing from the target is inserted at its screen index, so the
                    // stored order matches the screen; a setting saved with fewer pages takes it
                    // at its end.
                    exportConfiguration.PageDataCollection.Insert(System.Math.Min(destPageData.PageIndex, exportConfiguration.PageDataCollection.Count), destPageData);
                }
                destPageData.IsChecked = pageData.IsChecked;
                destPageData.PageIndex = pageData.PageIndex;

                foreach (ColumnConfigInfo updatedCol in pageData.ColumnConfigInfoCollection)
                {
                    // Columns are matched by FieldType. A new column is added as a clone, so the
                    // target doesn't share objects with the screen.
                    ColumnConfigInfo currentCol = destPageData.ColumnConfigInfoCollection.Where(c => { return c.FieldType == updatedCol.FieldType; }).FirstOrDefault();
                    if (currentCol == null)
                    {
                        currentCol = updatedCol.Clone() as ColumnConfigInfo;
                        destPageData.ColumnConfigInfoCollection.Add(currentCol);
                    }
                    else
                    {
                        currentCol.IsChecked = updatedCol.IsChecked;
                        currentCol.ColumnIndex = updatedCol.ColumnIndex;
                    }
                }
            }

            // When the target is the selected setting, its RDML objects are the edited ones and
            // need no copy. Otherwise each section and item is matched by type on the selected
            // setting, which must hold every one that the target has.
            if (exportConfiguration != this.SelectedExportSetting)
            {
                foreach (var rdmlSectionData in exportConfiguration.RdmlSectionDataCollection)
                {
                    var currentRdmlSectionData = SelectedExportSetting.RdmlSectionDataCollection.Where(data => data.SectionType == rdmlSectionData.SectionType).FirstOrDefault();
                    rdmlSectionData.IsChecked = currentRdmlSectionData.IsChecked;
                    foreach (var rdmlSectionItem in rdmlSectionData.RdmlSectionItemDataCollection)
                    {
                        var curRdmlSectionItem = currentRdmlSectionData.RdmlSectionItemDataCollection.Where(data => data.RdmlSectionItem == rdmlSectionItem.RdmlSectionItem).FirstOrDefault();
                        rdmlSectionItem.IsChecked = curRdmlSectionItem.IsChecked;
                    }
                }
            }
            exportConfiguration.ExportSaveType = this.SelectedExportSetting.ExportSaveType;
            // Cloned so later edits on the screen don't change the saved setting.
            exportConfiguration.LIMSDataExportSettings = this.LIMSDataExportSettings.Clone() as LimsDataExportSetting;
        }

        /// <summary>
        /// Creates a setting, from the current screen when UserCurrentSettings is set and otherwise
        /// from the defaults. It then names, lists and selects the setting without a prompt.
        /// saveToFile false, used for Default at load, keeps it out of ExportConfiguration and
        /// storage.
        /// </summary>
        void AddNewConfiguration(string configurationName, bool saveToFile)
        {
            ExportSetting exportConfiguration = null;
            if (UserCurrentSettings)
            {
                exportConfiguration = (ExportSetting)SelectedExportSetting.Clone();

                SetCurrentSetting(exportConfiguration);
                UserCurrentSettings = false;
            }
            else
            {
                exportConfiguration = GetDefaultConfiguration(m_currentProtocolType);
            }

            exportConfiguration.Name = configurationName;

            if (string.IsNullOrEmpty(exportConfiguration.Name))
            {
                // An empty name becomes Preference N, where N is the count of all settings: with 3
                // settings the name is "Preference 3".
                exportConfiguration.Name = string.Format("Preference {0}", ExportConfiguration.ExportSettingCollection.Count);
            }

            if (saveToFile)
            {
                ExportConfiguration.ExportSettingCollection.Add(exportConfiguration);
            }

            // A setting cloned from the current one keeps that one's protocol type, so it is shown
            // whenever the selected setting was.
            if (exportConfiguration.ProtocolType == this.m_currentProtocolType)
            {
                ExportSettingCollection.Add(exportConfiguration);
            }

            m_isInternal = true;
            SelectedExportSetting = exportConfiguration;

            if (saveToFile)
            {
                SaveConfigurations();
            }

            // Raised even though the collection object is unchanged, so bindings read it again.
            RaisePropertyChanged(() => ExportSettingCollection);
        }

        protected override void InitializeAggregateEvents()
        {
            // Registers the aggregator handlers. Each one filters on this Key, so events for other
            // result pages are ignored.
            base.InitializeAggregateEvents();

            m_exportPageCountAvailableEventToken = m_eventAggregator.GetEvent<ExportPageCountAvailableEvent>().Subscribe(n =>
             {
                 // Holds the page count the running export waits for.
                 m_maxItemsCount = n.Value;
             }, true, n => n.Key == Key);

            m_exportDataAvailable = m_eventAggregator.GetEvent<ExportDataAvailableEvent>().Subscribe(n =>
            {
                // Pages collect until the count is reached, then the writer for the save type
                // runs. Failures are logged and shown through ShowError, so no exception leaves
                // the handler. Rdml has no case here.
                m_receivedItemList.Add(n.Value);
                if (m_maxItemsCount == m_receivedItemList.Count)
                {
                    try
                    {
                        switch (SelectedExportSetting.ExportSaveType)
                        {
                            case ExportSaveType.Text:
                            case ExportSaveType.CSV:
                                ExportDataToTextFile(m_receivedItemList);
                                break;
                            case ExportSaveType.Excel:
                                ExportDataToExcel(m_receivedItemList);
                                break;
                            case ExportSaveType.LIMS:
                                ExportDataToLimsDataFile(m_receivedItemList);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                        if (ShowError != null)
                        {
                            ShowError(ex.Message, LocalizationManager.ExportFailed);
                        }
                    }
                }
            }, true, n => n.Key == Key);

            m_exportSectionLoadedSection = m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Subscribe(n =>
            {
                // Rebuilds the page list once after a refresh was flagged, keeping the user's
                // checks. The pages are cloned, and the selection is assigned to itself without a
                // prompt, which rebuilds the pages from the defaults and visibility. Then the
                // checked states are copied back by page type.
                if (m_isRefreshNeeded)
                {
                    m_eventAggregator.GetEvent<GetPlotsVisibilityEvent>().Publish(new KeyValuePair<string, List<PlotVisibilityState>>(Key, m_plotVisibilityState));

                    List<PageData> pageDataCollection = null;
                    if (PageDataCollection != null)
                    {
                        pageDataCollection = new List<PageData>();
                        foreach (PageData pageData in PageDataCollection)
                        {
                            pageDataCollection.Add((PageData)pageData.Clone());
                        }
                    }

                    m_isInternal = true;
                    // The self-assignment runs the full setter: handlers are detached and
                    // reattached, events republished and pages rebuilt.
                    SelectedExportSetting = SelectedExportSetting;

                    if (pageDataCollection != null)
                    {
                        foreach (PageData pageData in pageDataCollection)
                        {
                            PageData destPageData = PageDataCollection.Where(data => { return data.PageType == pageData.PageType; }).FirstOrDefault();

                            if (destPageData != null)
                            {
                                destPageData.IsChecked = pageData.IsChecked;
                            }
                            // Copying the checks back fires PageData_PropertyChanged, so the dirty
                            // flag is cleared after each copy.
                            IsCofigurationModified = false;
                        }
                    }

                    m_isRefreshNeeded = false;
                }
            }, ThreadOption.UIThread, true, n => n == this.Key);

            m_selectedWellTypeChangedToken = m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Subscribe(n =>
            {
                // A well type change only flags a refresh for the next section load.
                m_isRefreshNeeded = true;
            },
            ThreadOption.UIThread, true, n => n.Key == Key);

            m_experimentRunStopEventToken = m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Subscribe(n =>
            {
                // A stopped or failed run reloads the settings through the worker if no reload is
                // pending.
                if (n.Value == PlateRunState.Stopped || n.Value == PlateRunState.Failure)
                {
                    if (m_loadConfigurationWorker == null)
                    {
                        m_loadConfigurationWorker = new BackgroundWorker();
                        m_loadConfigurationWorker.WorkerSupportsCancellation = true;
                        m_loadConfigurationWorker.RunWorkerCompleted += LoadConfigurationWorker_RunWorkerCompleted;
                    }
                    if (m_loadConfigurationWorker.IsBusy == false)
                    {
                        m_loadConfigurationWorker.RunWorkerAsync();
                    }
                }
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            m_rdmlValidationStateChangedEventToken = m_eventAggregator.GetEvent<RdmlValidationStateChangedEvent>().Subscribe(
              n =>
              {
                  // Overall RDML validity as reported for this Key.
                  m_isRdmlSectionValid = n.Value;
              }, true, n => n.Key == Key);

            m_rdmlSectionValidationStateChangedEventToken = m_eventAggregator.GetEvent<RdmlSectionValidationStateChangedEvent>().Subscribe(
              n =>
              {
                  // Per-section validity. A true value adds the section to the invalid list, and
                  // false removes it. Overall validity changes only when the list turns from empty
                  // to non-empty or back. Example: a first invalid section makes it false, a
                  // second changes nothing, and only when both are valid again does it become
                  // true.
                  bool isChanged = false;
                  if (n.Value.Value)
                  {
                      if (m_invalidSectionList.Count == 0)
                      {
                          isChanged = true;
                      }
                      m_invalidSectionList.Add(n.Value.Key);
                  }
                  else
                  {
                      if (m_invalidSectionList.Contains(n.Value.Key))
                      {
                          m_invalidSectionList.Remove(n.Value.Key);
                          if (m_invalidSectionList.Count == 0)
                          {
                              isChanged = true;
                          }
                      }
                  }
                  // The matching section of the selected setting has its HasError updated from the
                  // invalid list.
                  if (m_selectedExportSetting != null && m_selectedExportSetting.RdmlSectionDataCollection != null)
                  {
                      RdmlSectionData rdmlSection = m_selectedExportSetting.RdmlSectionDataCollection.Where(section => section.SectionType == n.Value.Key).FirstOrDefault();
                      if (rdmlSection != null)
                      {
                          rdmlSection.HasError = m_invalidSectionList.Any(sect => sect == rdmlSection.SectionType);
                      }
                  }

                  if (isChanged)
                  {
                      m_isRdmlSectionValid = m_invalidSectionList.Count == 0;
                  }
              }, true, n => n.Key == Key);

        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Releases the aggregator handlers, the analysis handler and the worker's completion
            // handler, so a pending reload does not call LoadConfigurations afterwards.
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator == null)
            {
                return;
            }

            UnsubscribeEvents();
            if (m_loadConfigurationWorker != null)
            {
                m_loadConfigurationWorker.RunWorkerCompleted -= LoadConfigurationWorker_RunWorkerCompleted;
            }

            if (m_exportPageCountAvailableEventToken != null)
            {
                m_eventAggregator.GetEvent<ExportPageCountAvailableEvent>().Unsubscribe(m_exportPageCountAvailableEventToken);
                m_exportPageCountAvailableEventToken = null;
            }

            if (m_exportSectionLoadedSection != null)
            {
                m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Unsubscribe(m_exportSectionLoadedSection);
                m_exportSectionLoadedSection = null;
            }

            if (m_exportDataAvailable != null)
            {
                m_eventAggregator.GetEvent<ExportDataAvailableEvent>().Unsubscribe(m_exportDataAvailable);
                m_exportDataAvailable = null;
            }

            if (m_experimentRunStopEventToken != null)
            {
                m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Unsubscribe(m_experimentRunStopEventToken);
            }

            if (m_rdmlValidationStateChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<RdmlValidationStateChangedEvent>().Unsubscribe(m_rdmlValidationStateChangedEventToken);
            }

            if (m_rdmlSectionValidationStateChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<RdmlSectionValidationStateChangedEvent>().Unsubscribe(m_rdmlSectionValidationStateChangedEventToken);
                m_rdmlSectionValidationStateChangedEventToken = null;
            }

            if (m_selectedWellTypeChangedToken != null)
            {
                m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Unsubscribe(m_selectedWellTypeChangedToken);
                m_selectedWellTypeChangedToken = null;
            }
        }

        void PublishExportDataItemSelectionEvent(PageData pageData)
        {
            // Publishes a page's current selection with this Key.
            m_eventAggregator.GetEvent<ExportDataItemSelectionEvent>().Publish(new KeyValuePair<string, PageData>(Key, pageData));
        }

        void PublishExportSaveTypeChangedEvent(ExportSaveType saveType)
        {
            // Publishes the save type with this Key.
            m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Publish(new KeyValuePair<string, ExportSaveType>(Key, saveType));
        }

        void PublishRdmlSectionSelectionChanged(RdmlSection section, RdmlSectionItem item, bool isChecked)
        {
            // Publishes one RDML selection change with this Key. Section-level changes pass item
            // 0.
            m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Publish(new KeyValuePair<string, RdmlItemChangeInformation>(Key, new RdmlItemChangeInformation()
            {
                IsChecked = isChecked,
                RdmlSection = section,
                RdmlSectionItem = item,
            }));
        }

        /// <summary>
        /// Makes worksheet titles legal and unique. Fixed pages take their localized name, square
        /// brackets become parentheses, and titles are cut to 31 characters. Each title is blanked
        /// while checked so it doesn't match itself, and while another page has the same title a
        /// numbered prefix is tried: two pages named Plots become "1.Plots" and "Plots".
        /// </summary>
        void UpdateTabName(List<ExportData> exportItemList)
        {
            foreach (var exportData in exportItemList)
            {
                if (exportData.PageType == PageType.PlateSetup
                    || exportData.PageType == PageType.TemperatureProfile
                    || exportData.PageType == PageType.AnalysisResult
                    || exportData.PageType == PageType.ExperimentNotes
                    || exportData.PageType == PageType.AmplificationStatus)
                {
                    exportData.Title = LocalizationManager.GetLocalizedString(exportData.PageType.ToString());
                }

                exportData.Title = exportData.Title.Replace("[", "(");
                exportData.Title = exportData.Title.Replace("]", ")");

                if (exportData.Title.Length > MAX_TAB_NAME)
                {
                    exportData.Title = exportData.Title.Remove(MAX_TAB_NAME);
                }

                int i = 0;
                string title = exportData.Title;
                exportData.Title = string.Empty;

                string titlePrefix = string.Empty;
                while (exportItemList.Any(export => export.Title == titlePrefix + title))
                {
                    i++;
                    titlePrefix = string.Format("{0}.", i);
                    int titleRemovePrefixLength = (title + titlePrefix).Length;
                    //Remove the end char which causes the total length of tite is longer than MAX_TAB_NAME.
                    if (titleRemovePrefixLength > MAX_TAB_NAME)
                    {
                        // Cuts one character more than the overflow: a 31-character title with
                        // prefix "1." is cut to 28 characters, 30 with the prefix.
                        title = title.Remove(title.Length - (titleRemovePrefixLength - MAX_TAB_NAME) - 1);
                    }
                }

                exportData.Title = titlePrefix + title;
            }
        }
        #endregion
    }
}
