/*
 * Builds the cover page of a generated report for one experiment key, holding a CoverPageSettings
 * object that the view binds to and filling it from the experiment container and service with
 * instrument, operator, run times, title and dates. Prism event subscriptions, each filtered by
 * Key, feed in description changes, refresh the details when a report section loads and open the
 * edit dialog from the ribbon. After the edit dialog closes, the title and description are
 * compared with the last generated values, so later refreshes keep any text the user typed. In
 * multi-experiment mode it also keeps a list of plates not excluded by the analysis filter,
 * rebuilt only after the filter has changed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.ServiceLocation;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CoverPageReportViewModel : ResultPageViewModelBase
    {
        #region Fields

        /// <summary>
        /// Settings the page binds to; the instance is swapped only through the CoverPageSettings
        /// property so bindings are notified.
        /// </summary>
        private CoverPageSettings m_coverPageSettings = new CoverPageSettings();
        /// <summary>
        /// Refilled by SetDefaultSettings each time the edit dialog is opened, giving the dialog a
        /// set of default values alongside the current ones.
        /// </summary>
        private CoverPageSettings m_defaultSettings = new CoverPageSettings();
        private Brush m_charcoalGrayBrush = new SolidColorBrush(Color.FromArgb(255, 44, 44, 44));
        /// <summary>
        /// Starts true so the first multi-experiment refresh builds the experiment list;
        /// FilterModel_FilterChanged and a new screen set model set it again.
        /// </summary>
        private bool m_isExperimentListModified = true;
        private Brush m_titleForeground = new SolidColorBrush(Color.FromArgb(255, 157, 30, 101));
        private IAccessControlService m_accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService>();
        private const string DATE_FORMAT = "dd MMM yyyy";
        private const string ENABLE_SIGNATURE = "EnableSignature";
        /// <summary>
        /// Lazily filled image path; once set it is never cleared, but the getter still returns
        /// null whenever graphics are hidden.
        /// </summary>
        string m_backgroundImage;

        /// <summary>
        /// True once the user's description differs from the last generated one; while true,
        /// incoming description events no longer overwrite the user's text.
        /// </summary>
        bool m_isDescriptionChanged;
        /// <summary>
        /// Same rule as for the description, applied to the report title in UpdateCoverPageDetails.
        /// </summary>
        bool m_isExperimentNameChanged;
        /// <summary>
        /// Last description received from the description event; SetDefaultSettings uses it and the
        /// edit check compares against it.
        /// </summary>
        private string m_originalDescription;
        /// <summary>
        /// Generated title such as "&lt;experiment name&gt; Report", built in
        /// UpdateCoverPageDetails; used for defaults and the edit check.
        /// </summary>
        private string m_originalExperimentName;
        private SubscriptionToken m_coverPageDescriptionModifiedEvent;
        private SubscriptionToken m_reportSectionLoadedSection;

        // subscription to the ribbon dropdown menu for the edit dialog option.
        private SubscriptionToken m_openCoverPageEditDialogEventToken;

        private ICommand m_editCommand;

        #endregion // Fields

        #region Constructor

        [ImportingConstructor]
        public CoverPageReportViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            :base(eventAggregator, service, container)
        {
            ExperimentInfoList = new ObservableCollection<ExperimentInformation>();
            // Computed once here from the major and minor parts only, giving for example "<name>
            // v1.2"; SetDefaultSettings copies this value back instead of recomputing it.
            CoverPageSettings.SoftwareVersion = string.Format("{0} v{1}.{2}", LocalizationManager.ReportPageSoftwareName,
                ApplicationConfigurations.SoftwareVersion.ProductMajorPart, ApplicationConfigurations.SoftwareVersion.ProductMinorPart);
        }
        #endregion // Constructor

        #region Properties

        /// <summary>
        /// Gets the footer foreground brush.
        /// </summary>
        /// <value>
        /// White when the graphics are visible, otherwise the charcoal gray brush.
        /// </value>
        public Brush FooterForeground
        {
            get
            {
                // White text sits on the background image; without graphics the page is plain, so
                // the darker gray is used instead.
                if (CoverPageSettings.IsGraphicsVisible)
                    return Brushes.White;

                return m_charcoalGrayBrush;
            }
        }

        /// <summary>
        /// Gets the charcoal gray brush.
        /// </summary>
        /// <value>
        /// The charcoal gray brush.
        /// </value>
        public Brush BodyForeground
        {
            get
            {
                return m_charcoalGrayBrush;
            }
        }

        /// <summary>
        /// Gets the title foreground brush.
        /// </summary>
        /// <value>
        /// The title foreground brush.
        /// </value>
        public Brush TitleForeground
        {
            get
            {
                return m_titleForeground;
            }
        }

        public bool IsDescriptionBorderVisible
        {
            get
            {
                // Null and empty descriptions both hide the border.
                return !string.IsNullOrEmpty(CoverPageSettings.ReportDescription);
            }
        }

        /// <summary>
        /// Gets the background image.
        /// </summary>
        /// <value>
        /// The background image.
        /// </value>
        public string BackgroundImage
        {
            get
            {
                // Hidden graphics yield null, which gives the page no background image.
                if (!CoverPageSettings.IsGraphicsVisible)
                    return null;

                if (m_backgroundImage == null)
                    m_backgroundImage = "/Agilent.AriaMx.Images;component/Images/Cover_Page_1350x1012.jpg";

                return m_backgroundImage;
            }
        }

        /// <summary>
        /// Gate for the section-loaded event: details are refreshed by that event only while this
        /// is true.
        /// </summary>
        public bool AddedInUI { get; set; }

        public ObservableCollection<ExperimentInformation> ExperimentInfoList
        {
            get;
            set;
        }

        /// <summary>
        /// Expected to show the edit dialog and return when it closes; EditCoverPageOptions does
        /// nothing while this is null.
        /// </summary>
        public Action EditCoverPage { get; set; }

        public ICommand EditCommand
        {
            get { return m_editCommand; }
            set
            {
                // Assigning the current command again raises no change notification.
                if (m_editCommand == value)
                    return;

                m_editCommand = value;
                RaisePropertyChanged(() => EditCommand);
            }
        }

        /// <summary>
        /// Gets or sets the cover page settings.
        /// </summary>
        public CoverPageSettings CoverPageSettings
        {
            get { return m_coverPageSettings; }
            set
            {
                // Assigning the settings already held raises no notification; properties changed
                // inside the same instance are not announced here.
                if (m_coverPageSettings == value)
                    return;

                m_coverPageSettings = value;
                RaisePropertyChanged(() => CoverPageSettings);
            }
        }

        /// <summary>
        /// Gets or sets the default settings.
        /// </summary>
        public CoverPageSettings DefaultSettings
        {
            get { return m_defaultSettings; }
            set
            {
                if (m_defaultSettings == value)
                    return;

                m_defaultSettings = value;
                RaisePropertyChanged(() => DefaultSettings);
            }
        }

        #endregion //Properties

        #region Methods

        /// <summary>
        /// The edit command can always execute; the actual work is skipped later if no
        /// EditCoverPage action has been supplied.
        /// </summary>
        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            // EditCommand initialization
            EditCommand = new RelayCommand(
                p => { EditCoverPageOptions(); },
                p => { return true; });
        }

        /// <summary>
        /// Order matters: defaults are refreshed before the dialog opens, and the edit flags are
        /// computed only after Invoke returns. If the user restores the generated title exactly,
        /// m_isExperimentNameChanged becomes false again and refreshes resume updating it.
        /// </summary>
        private void EditCoverPageOptions()
        {
            if (EditCoverPage != null)
            {
                // Update the default settings for edit page
                SetDefaultSettings(DefaultSettings);

                EditCoverPage.Invoke();

                m_isDescriptionChanged = CoverPageSettings.ReportDescription != m_originalDescription;
                m_isExperimentNameChanged = CoverPageSettings.ReportTitle != m_originalExperimentName;

                // These getters derive from settings the dialog may have changed, so the view must
                // be told to read them again.
                RaisePropertyChanged(() => BackgroundImage);
                RaisePropertyChanged(() => FooterForeground);
                RaisePropertyChanged(() => IsDescriptionBorderVisible);
            }
        }

        /// <summary>
        /// Initialize or subscribe to any event aggregators
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // Each subscription below passes true for keeping a strong subscriber reference, so
            // each token must be released in UnsubscribeEventAggregatorEvents or the view model
            // stays alive.
            base.InitializeAggregateEvents();

            //subscribe to cover page description notepad change event.
            this.m_coverPageDescriptionModifiedEvent = m_eventAggregator.GetEvent<CoverPageDescriptionModifiedEvent>().Subscribe(n =>
            {
                // The new description is always remembered as the generated value, but it is
                // applied to the page only while the user has not edited it.
                m_originalDescription = n.Value;
                if (!m_isDescriptionChanged)
                    CoverPageSettings.ReportDescription = m_originalDescription;
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            // subscribe to report section loaded event.
            this.m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Subscribe(n =>
            {
                // Section-loaded events for this key are ignored until the page has been added in
                // the UI.
                if (!AddedInUI)
                    return;

                UpdateCoverPageDetails();

            }, ThreadOption.UIThread, true, n => n == Key);

            // subscribe to cover page edit dialogue event from ribbon dropdown.
            m_openCoverPageEditDialogEventToken = m_eventAggregator.GetEvent<OpenEditDialogEvent>().Subscribe(n =>
            {
                // Fires only for this key, the report generation module and the cover page type,
                // so other pages' edit requests are not handled here.
                this.EditCoverPageOptions();
            }, ThreadOption.UIThread, true, n => (n.Key == Key) && n.Value.Key == ResultsModule.ReportGeneration && n.Value.Value == PageType.CoverPage);
        }
        
        /// <summary>
        /// Unsubscribe from the filter model events
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            // Detaches FilterChanged from the current model's filter before the base swaps models,
            // so the old filter no longer marks this list as modified.
            UnsubscribeEvent();
        }

        private void UnsubscribeEvent()
        {
            // Each link of the chain may be null; without a filter model there is nothing to
            // detach.
            if (m_multiPlateRunScreenSetModel != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_FilterChanged;
            }
        }

        /// <summary>
        /// Each token is released and set to null, so calling this a second time has no effect.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            UnsubscribeEvent();
            if (m_coverPageDescriptionModifiedEvent != null)
            {
                m_eventAggregator.GetEvent<CoverPageDescriptionModifiedEvent>().Unsubscribe(m_coverPageDescriptionModifiedEvent);
                m_coverPageDescriptionModifiedEvent = null;
            }
            if (m_reportSectionLoadedSection != null)
            {
                m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportSectionLoadedSection);
                m_reportSectionLoadedSection = null;
            }

            if(m_openCoverPageEditDialogEventToken != null)
            {
                m_eventAggregator.GetEvent<OpenEditDialogEvent>().Unsubscribe(m_openCoverPageEditDialogEventToken);
                m_openCoverPageEditDialogEventToken = null;
            }
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            // Called with CoverPageSettings itself, the copy-back lines at the end assign each
            // run-data field to itself, so run data is kept while visibility flags and texts
            // return to defaults.
            SetDefaultSettings(CoverPageSettings);

            if (m_plateRunScreenSetModel != null)
            {
                CoverPageSettings.ExperimentType =
                    ApplicationConfigurations.GetExperimentType(m_multiPlateRunScreenSetModel);
                // Multi-experiment reports show the plate list instead of the single-experiment
                // block, and single ones the reverse.
                CoverPageSettings.ShowExperimentsList = this.IsMultipleExperimentsType;
                CoverPageSettings.ShowExperimentInfo = !this.IsMultipleExperimentsType;

                if (IsMultipleExperimentsType &&
                    m_multiPlateRunScreenSetModel != null &&
                    m_multiPlateRunScreenSetModel.AnalysisModel != null &&
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
                {
                    // The handler is attached only for multi-experiment models, matching the list
                    // that only those models display.
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_FilterChanged;
                }

                // Set the flag to recalculate
                if (IsMultipleExperimentsType)
                {
                    // A new model may hold different plates, so the list is rebuilt on the next
                    // refresh.
                    m_isExperimentListModified = true;
                }
            }
        }

        #region -- IDisposable Members --

        /// <summary>
        /// Performs the tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            // IsCleaned makes repeated cleanup skip the unsubscribing and list clearing; the base
            // cleanup is still called each time.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    UnsubscribeEvent();
                    ExperimentInfoList.Clear();
                    ExperimentInfoList = null;
                    EditCommand = null;
                }
            }

            base.Cleanup(isCleaning);
        }

        #endregion

        /// <summary>
        /// Returns true only when the EnableSignature app setting parses as true with bool.TryParse
        /// and the application is in compliance mode; a missing or unparsable setting counts as
        /// false. Only on true does it also write the signature into the settings.
        /// </summary>
        public bool CheckForESignature()
        {
            bool result = false;
            if (!bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting(ENABLE_SIGNATURE), out result))
                result = false;

            if (ApplicationConfigurations.InComplianceMode)
            {
                if (result)
                {
                    CoverPageSettings.ESignature = ApplicationConfigurations.GetESignature();
                    return true;
                }
            }

            return false;
        }

        public void ResetESignature()
        {
            CoverPageSettings.ESignature = string.Empty;
        }

        /// <summary>
        /// Sets the default settings.
        /// </summary>
        private void SetDefaultSettings(CoverPageSettings coverPageSetting)
        {
            // Resets the target's visibility flags and texts to defaults and then copies the run
            // data from the current CoverPageSettings. The title and description come from the
            // generated originals, so any user edits are dropped in the target.
            coverPageSetting.CenterText = LocalizationManager.Confidential;
            coverPageSetting.ExperimentType = CoverPageSettings.ExperimentType;
            coverPageSetting.IsFooterVisible = true;
            coverPageSetting.IsGraphicsVisible = true;
            coverPageSetting.IsInstrumentNameVisible = true;
            coverPageSetting.IsInstrumentTypeVisible = true;
            coverPageSetting.IsLastModifiedDateTimeVisible = true;
            coverPageSetting.IsReportGenerationDateVisible = true;
            coverPageSetting.IsRunByVisible = true;
            coverPageSetting.IsRunDateVisible = true;
            coverPageSetting.IsRunTimeVisible = true;
            coverPageSetting.IsSoftwareVersionVisible = true;
            coverPageSetting.IsFirmwareVersionVisible = true;
            coverPageSetting.IsSerialNoVisible = true;
            // The database host line is shown by default only in compliance mode.
            if (ApplicationConfigurations.InComplianceMode)
                coverPageSetting.IsDatabaseHostVisible = true;
            else
                coverPageSetting.IsDatabaseHostVisible = false;            
            coverPageSetting.LeftText = LocalizationManager.Report;
            coverPageSetting.ReportDescription = m_originalDescription;
            coverPageSetting.ReportTitle = m_originalExperimentName;
            coverPageSetting.RightText = string.Empty;
            coverPageSetting.ShowExperimentInfo = !IsMultipleExperimentsType;
            coverPageSetting.ShowExperimentsList = this.IsMultipleExperimentsType;
            // The date uses DATE_FORMAT, two-digit day, abbreviated month and four-digit year,
            // with the en-US culture so month names do not follow the user's locale.
            coverPageSetting.ReportGeneratedDate = DateTime.Now.ToString(DATE_FORMAT,
                LocalizationManager.EnUSCulture);
            
            // Set the data back
            coverPageSetting.RunStartDateTime = CoverPageSettings.RunStartDateTime;
            coverPageSetting.RunEndDateTime = CoverPageSettings.RunEndDateTime;
            coverPageSetting.RunBy = CoverPageSettings.RunBy;
            coverPageSetting.InstrumentName = CoverPageSettings.InstrumentName;
            coverPageSetting.InstrumentType = CoverPageSettings.InstrumentType;
            coverPageSetting.SoftwareVersion = CoverPageSettings.SoftwareVersion;
            coverPageSetting.FirmwareVersion = CoverPageSettings.FirmwareVersion;
            coverPageSetting.SerialNo = CoverPageSettings.SerialNo;
            coverPageSetting.DatabaseHost = CoverPageSettings.DatabaseHost;
            coverPageSetting.ElapsedTime = CoverPageSettings.ElapsedTime;
            coverPageSetting.LastModifiedDateTime = CoverPageSettings.LastModifiedDateTime;
        }

        /// <summary>
        /// Updates the cover page details.
        /// </summary>
        public void UpdateCoverPageDetails()
        {
            // Instrument, firmware, serial number and operator are read from the first plate of
            // the multi-plate model for this key.
            SinglePlateRunScreenSetModel plateRunScreenSetModel =
                (m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel)[0];
            if (plateRunScreenSetModel == null)
                return;

            // Instrument name
            if (plateRunScreenSetModel.ExperimentInfo != null)
            {
                if (plateRunScreenSetModel.ExperimentInfo.Instrument != null)
                {
                    CoverPageSettings.InstrumentName =
                        plateRunScreenSetModel.ExperimentInfo.Instrument.Name;
                    // The instrument type shown is always the application name, not a value read
                    // from the instrument.
                    CoverPageSettings.InstrumentType = LocalizationManager.ApplicationName;
                    // Firmware and serial number are overwritten only with non-empty values, so
                    // earlier values survive when the model lacks them.
                    if (!string.IsNullOrEmpty(plateRunScreenSetModel.ExperimentInfo.FWVersion))
                        CoverPageSettings.FirmwareVersion = plateRunScreenSetModel.ExperimentInfo.FWVersion;

                    if (!string.IsNullOrEmpty(plateRunScreenSetModel.ExperimentInfo.Instrument.SerialNo))
                        CoverPageSettings.SerialNo = plateRunScreenSetModel.ExperimentInfo.Instrument.SerialNo;
                }
                // The instrument name.
                if (string.IsNullOrEmpty(CoverPageSettings.InstrumentName))
                    CoverPageSettings.InstrumentName = LocalizationManager.InstrumentNameNotAvailable;

                // The operator shown is the "primed by" user; when that is empty the
                // instrument-not-available text is shown in its place.
                if (plateRunScreenSetModel.ExperimentInfo.Experiment != null)
                {
                    CoverPageSettings.RunBy =
                        plateRunScreenSetModel.ExperimentInfo.Experiment.PrimedBy;
                }
                // Fallback when the "Primed by" user is not available.
                if (string.IsNullOrEmpty(CoverPageSettings.RunBy))
                    CoverPageSettings.RunBy = LocalizationManager.InstrumentNameNotAvailable;
            }

            // Get Experiment name
            m_originalExperimentName = m_experimentService.SelectedExperimentName;
            // time stamp added to the experiment name in Cover Page
            if (ApplicationConfigurations.InComplianceMode
                && ((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo != null)
            {
                var date = ((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo.Date;
                if (!date.Equals(DateTime.MinValue))
                {
                    // In compliance mode a known date is appended with two spaces between date and
                    // time; DateTime.MinValue means no date and adds nothing.
                    m_originalExperimentName = m_originalExperimentName + " " +
                        ((IExtendedExperimentService)m_experimentService).SelectedExperimentInfo.Date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                }
            }

            if (this.IsMultipleExperimentsType)
            {
                // Multi-experiment reports swap the localized word for experiment with the word
                // for project, then every title gets the localized report word. For a
                // single-experiment discovery run named "Run1" the title becomes "Run1 Report".
                m_originalExperimentName = m_originalExperimentName.Replace(LocalizationManager.Experiment, LocalizationManager.Project);
            }
            m_originalExperimentName = m_originalExperimentName + " " + LocalizationManager.Report;

            // The generated title is always recomputed but replaces the shown one only while the
            // user has not edited it.
            if (!m_isExperimentNameChanged)
                CoverPageSettings.ReportTitle = m_originalExperimentName;
            
            // Run Start Date Time
            SinglePlateRunScreenSetModel runModel = m_plateRunScreenSetModel as SinglePlateRunScreenSetModel;
            // DateTime.MinValue stands for an unknown time throughout, and an unknown start or end
            // leaves its text empty.
            bool hasExperiment = runModel.ExperimentInfo != null && runModel.ExperimentInfo.Experiment != null;
            DateTime runDateTime = hasExperiment ? runModel.ExperimentInfo.Experiment.GetStartTime() : DateTime.MinValue;
            CoverPageSettings.RunStartDateTime = runDateTime != DateTime.MinValue ?
                runDateTime.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture)
                : string.Empty;
            // Run End Date Time
            DateTime endDateTime = hasExperiment ? runModel.ExperimentInfo.Experiment.GetEndTime() : DateTime.MinValue;
            CoverPageSettings.RunEndDateTime = endDateTime != DateTime.MinValue ?
                endDateTime.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture)
                : string.Empty;

            // Elapsed time is written only when both ends are known; otherwise the earlier value
            // stays. Only the Hours component is used, without padding, so 1 h 5 min 9 s gives "1
            // : 5 : 9" and whole days are dropped.
            if (runDateTime != DateTime.MinValue && endDateTime != DateTime.MinValue)
            {
                TimeSpan elapsedTime = endDateTime - runDateTime;
                CoverPageSettings.ElapsedTime = string.Format("{0} : {1} : {2}", elapsedTime.Hours,
                    elapsedTime.Minutes, elapsedTime.Seconds);
            }

            // Last Modifing Data & Time
            CoverPageSettings.LastModifiedDateTime = string.Empty;
            // Find the file saved time.
            if (ApplicationConfigurations.InComplianceMode)
            {
                // In compliance mode.
                var complianceExperimentInfo = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key)
                    as Agilent.AriaMx.Infrastructure.ComplianceExperimentInfo;
                // In compliance mode the last-modified time comes from the compliance record, and
                // the database host is filled in only when that record exists.
                if (complianceExperimentInfo != null)
                {
                    CoverPageSettings.LastModifiedDateTime = complianceExperimentInfo.Date.ToString("dd MMM yyyy  HH:mm:ss",
                    LocalizationManager.EnUSCulture);

                    CoverPageSettings.DatabaseHost = m_accessControlService.DatabaseInfo.Host;
                }
            }
            else
            {
                // In discovery mode.
                string location = m_experimentService.SavedFileName.ContainsKey(Key) ? m_experimentService.SavedFileName[Key] : string.Empty;

                // In discovery mode the saved file's last write time is used; a key with no saved
                // file gives an empty path, which File.Exists rejects.
                if (File.Exists(location))
                {
                    var fileInfo = new FileInfo(location);
                    CoverPageSettings.LastModifiedDateTime = fileInfo.LastWriteTime.ToString("dd MMM yyyy  HH:mm:ss",
                        LocalizationManager.EnUSCulture);
                }
            }

            // Report Genration Date
            CoverPageSettings.ReportGeneratedDate = DateTime.Now.ToString(DATE_FORMAT,
                LocalizationManager.EnUSCulture);

            CoverPageSettings.ExperimentType =
                ApplicationConfigurations.GetExperimentType(m_multiPlateRunScreenSetModel);

            // When no save time could be found, the run end time is shown instead, which may
            // itself be empty.
            if (string.IsNullOrEmpty(CoverPageSettings.LastModifiedDateTime))
                CoverPageSettings.LastModifiedDateTime = CoverPageSettings.RunEndDateTime;

            // The plate list is rebuilt only when flagged, so refreshes without a filter or model
            // change reuse it.
            if (IsMultipleExperimentsType && m_isExperimentListModified)
            {
                UpdateExperimentsList();
            }
        }

        private void UpdateExperimentsList()
        {
            ExperimentInfoList.Clear();

            // The model field is re-read from the container, so the list always reflects the
            // experiment currently held for this key.
            m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
            for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
            {
                var plateRunInfo = m_multiPlateRunScreenSetModel[i];

                // Plates named in the experiment filter are left out, but PathIndex keeps the
                // 1-based plate position, so with three plates and the second filtered the entries
                // are 1 and 3.
                if (!m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.ExperimentFilter.Contains(plateRunInfo.Name))
                {
                    DateTime startTime = plateRunInfo.PlateRunInstrumentData.ExperimentRunTime;

                    // The experiment's own start time wins; the instrument's run time is used only
                    // when the start time is DateTime.MinValue.
                    DateTime runTime = plateRunInfo.ExperimentInfo.Experiment.GetStartTime();
                    if (runTime != DateTime.MinValue)
                        startTime = runTime;

                    ExperimentInfoList.Add(new ExperimentInformation()
                        {
                            PathIndex = i + 1,
                            PlateName = plateRunInfo.Name,
                            RunDate = startTime.ToString("dd MMM yyyy  HH:mm:ss",
                                LocalizationManager.EnUSCulture)
                        });
                }
            }

            // Cleared only after a full rebuild, so a failure part way through leaves the list
            // flagged for the next refresh.
            m_isExperimentListModified = false;
        }

        void FilterModel_FilterChanged(object sender, FilterChangedEventArgs e)
        {
            // Only marks the list as stale; the rebuild happens during the next
            // UpdateCoverPageDetails.
            m_isExperimentListModified = true;
        }

        #endregion // Methods
    }
}
