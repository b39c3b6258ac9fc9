/*
 * Holds the view state of one experiment tab: its experiment and display names, run, pause,
 * warm-up and waiting flags, progress, protocol and the multi-plate run model bound to the view.
 * Most setters return early on an equal value and raise a change notification, and several
 * cascade: WaitingMode rewrites DisplayName, Protocol calls UpdateExperimentType, and clearing
 * HideBody invokes ShowBodyAction. GetProtocolType and CurrentExperimentType translate between
 * experiment type names, ProtocolType values and localized labels. The constructor wires a
 * background worker and subscribes to event-aggregator events, several of them filtered by this
 * instance's Key so that events published for other tabs are ignored; in compliance mode it adds
 * auto-save, user-lock, application-closing and load-completion handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Threading;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Module.MainExperiment
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExperimentViewModel : NotificationObject
    {
        private const string EXPERIMENT_VIEW_MODEL_CS = "ExperimentViewModel.cs";
        private const string CHECK_EXPERIMENT_SIZE_FROM_DATABASE = "CheckExperimentSizeFromDatabase()";
        private const string LOAD_EXPERIMENT_FROM_DATABASE = "LoadExperimentFromDatabase()";

        private const int MAX_AMPLIFICATION_CYCLE = 255;

        private RelayCommand m_closeCommand;
        private RelayCommand m_saveCurrentCommand;
        private RelayCommand m_saveCommand;
        /// <summary>
        /// Starts true, so the body stays hidden until HideBody is set to false, which is also the
        /// moment ShowBodyAction runs.
        /// </summary>
        private bool m_hideBody = true;
        /// <summary>
        /// Resolved from the service locator when the instance is created, so the locator must be
        /// configured before construction; the constructor subscribes through this field, not
        /// through the EventAggregator property.
        /// </summary>
        private IEventAggregator m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        private string m_displayName;
        private string m_experimentName;
        private string m_displayExperimentType;
        private ProtocolType m_protocol;
        private bool m_isRunning;
        private bool m_isWarmingUp;
        private bool m_isPause;
        private bool m_closeBtn = true;
        private bool m_isConverted = false;
        /// <summary>
        /// Snapshot of IsEnableSaveActionCommand taken when the user is locked; the unlock handler
        /// reads it to decide whether pending plate-setup changes count as saved.
        /// </summary>
        private bool m_isSavePostRunExperiment;
        /// <summary>
        /// Backing field for WaitingMode; each change of it also rewrites DisplayName.
        /// </summary>
        private WaitingMode m_waitingInstrument;
        private long m_experimentFileSize = 0;
        private double m_percentageCompleted;
        private bool m_isAnalysisTermSettingApplied;
        private bool m_isAddNewExpButtonVisible = true;
        private double m_xValue;
        /// <summary>
        /// Read by CurrentExperimentType for the allele discrimination message text and, at index
        /// 0, by the compliance auto-save handler, so it must hold at least one plate by the time a
        /// Completed state arrives.
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunSreenSetModel;
        private ComplianceExperimentInfo m_complianceExperimentInfo;
        private bool m_closeAfterSaved;
        private bool m_displayChangedWellsMessage;
        private bool m_displayNoMeltAnalysisMessage;
        private IAnalysisTermSettingManager m_analysisTermSettingManager;
        /// <summary>
        /// Created with the instance; the constructor turns on progress reporting and cancellation
        /// and attaches its three handlers.
        /// </summary>
        private BackgroundWorker m_loadMultipleExperimentsWorker = new BackgroundWorker();
        private bool m_addNewExperiment;
        Visibility m_helpVisibility;
        bool m_isExperimentLoaded;
        object m_tempLoadedMultiPlateModel;
        private ExperimentError m_experimentError;

        public IStorage StorageManager { get; set; }
        public IExtendedExperimentService ExperimentService { get; set; }
        public IAuditTrailService AuditTrailService { get; internal set; }
        public IExtendedExperimentContainer ExperimentsContainers { get; set; }
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Each token identifies one subscription made in the constructor and is what Unsubscribe
        /// needs; the subscriptions passing true keep a strong reference to their handler, and with
        /// it to this instance, until removed.
        /// </summary>
        private SubscriptionToken m_plateIndexChangedToken;
        private SubscriptionToken m_autoSaveExperimentEventToken;
        private SubscriptionToken m_userLockedEventToken;
        private SubscriptionToken m_applicationClosingEventToken;
        private SubscriptionToken m_changeWellNameToken;
        private SubscriptionToken m_experimentRunStopEventToken;
        private SubscriptionToken m_loadWorkerCompletedEventToken;

        /// <summary>
        /// Plain storage with no change notification, so bindings are not refreshed when it is
        /// replaced.
        /// </summary>
        public ExperimentError ExperimentError
        {
            set
            {
                m_experimentError = value;
            }
            get
            {
                return m_experimentError;
            }
        }

        /// <summary>
        /// Read-only view of m_closeAfterSaved; the user-unlock handler checks it before
        /// re-enabling the close button.
        /// </summary>
        public bool ClosedAfterSaved
        {
            get{
                return m_closeAfterSaved;
            }
        }

        /// <summary>
        /// Identifies this experiment tab; the event filters compare the Key carried by a payload
        /// with this value.
        /// </summary>
        public string Key { get; set; }

        public string ExperimentId { get; set; }

        public string TemplateId { get; set; }

        public Func<string> SaveAsExperimentFunction { get; set; }

        public Func<AssignAlleleDyeDialogViewModel> OpenAssignAllelesDialog { get; set; }

        public bool IsNewExperiment { get; internal set; }

        /// <summary>
        /// After the change is announced, switching to false calls ShowBodyAction with
        /// IsNewExperiment; switching back to true calls nothing.
        /// </summary>
        public bool HideBody
        {
            get
            {
                return m_hideBody;
            }
            set
            {
                if (value == m_hideBody)
                {
                    return;
                }

                m_hideBody = value;

                RaisePropertyChanged(() => HideBody);

                if (!m_hideBody && ShowBodyAction != null)
                {
                    this.ShowBodyAction.Invoke(this.IsNewExperiment);
                }
            }
        }

        public bool DirectLoadExperiment { get; set; }

        int m_selectedPlateIndex;

        public bool IsConverted
        {
            get
            {
                return m_isConverted;
            }

            set
            {
                if (value == m_isConverted)
                {
                    return;
                }

                m_isConverted = value;
                RaisePropertyChanged(() => IsConverted);
            }
        }

        public bool IsAnalysisTermSettingApplied
        {
            get
            {
                return m_isAnalysisTermSettingApplied;
            }

            // Stores the flag without raising a change notification, unlike most setters here.
            set
            {
                if (value == m_isAnalysisTermSettingApplied)
                {
                    return;
                }

                m_isAnalysisTermSettingApplied = value;
            }
        }
        /// <summary>
        /// Keeps the first value that actually changed DisplayName; later assignments leave it as
        /// it is.
        /// </summary>
        string m_defaultDisplayName = null;

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set
            {
                if (value == m_displayName)
                {
                    return;
                }

                m_displayName = value;
                RaisePropertyChanged(() => DisplayName);

                // Only the first effective assignment is captured, because the early return above
                // skips equal values and this field is set while still null.
                if(m_defaultDisplayName == null)
                    m_defaultDisplayName = value;
            }
        }

        public string ExperimentName
        {
            get
            {
                return m_experimentName;
            }
            set
            {
                if (value == m_experimentName)
                {
                    return;
                }

                m_experimentName = value;
                RaisePropertyChanged(() => ExperimentName);
            }
        }

        public bool IsMultipleExperimentsType { get; set; }

        public bool IsRunning
        {
            get
            {
                return m_isRunning;
            }
            set
            {
                if (value == m_isRunning)
                {
                    return;
                }

                m_isRunning = value;
                RaisePropertyChanged(() => IsRunning);
            }
        }

        public bool IsWarmingUp
        {
            get
            {
                return m_isWarmingUp;
            }
            set
            {
                if (value == m_isWarmingUp)
                {
                    return;
                }

                m_isWarmingUp = value;
                RaisePropertyChanged(() => IsWarmingUp);
            }
        }

        /// <summary>
        /// DisplayName follows the mode: NotWaiting shows the compliance tab name or the experiment
        /// name, WaitSaving and WaitProcessing show the localized Saving or Processing label, and
        /// any other mode leaves DisplayName unchanged. The mode's own notification is raised after
        /// DisplayName has been updated.
        /// </summary>
        public WaitingMode WaitingMode
        {
            get
            {
                return m_waitingInstrument;
            }
            set
            {
                if (value == m_waitingInstrument)
                {
                    return;
                }

                m_waitingInstrument = value;

                if (WaitingMode.NotWaiting == m_waitingInstrument)
                {
                    // The compliance tab name needs all three conditions; for example in
                    // compliance mode with AllowSaveToDatabase false, the plain m_experimentName
                    // is shown instead.
                    if (ApplicationConfigurations.InComplianceMode &&
                        ExperimentService.SelectedExperimentInfo != null &&
                        AllowSaveToDatabase)
                    {
                        DisplayName = GenerateTabNameForCompliance(ExperimentService.SelectedExperimentInfo);
                    }
                    else
                    {
                        DisplayName = m_experimentName;
                    }
                }
                else if (WaitingMode.WaitSaving == m_waitingInstrument)
                {
                    DisplayName = LocalizationManager.Saving;
                }
                else if (WaitingMode.WaitProcessing == m_waitingInstrument)
                {
                    DisplayName = LocalizationManager.Processing;
                }

                RaisePropertyChanged(() => WaitingMode);
            }
        }

        /// <summary>
        /// Raises a notification even when the value is unchanged; CloseCommand's can-execute check
        /// reads this property.
        /// </summary>
        public bool CloseButtonStatus
        {
            set
            {
                m_closeBtn = value;
                RaisePropertyChanged(() => CloseButtonStatus);
            }
            get
            {
                return m_closeBtn;
            }
        }

        public bool IsPause
        {
            get
            {
                return m_isPause;
            }
            set
            {
                if (value == m_isPause)
                {
                    return;
                }
                m_isPause = value;

                RaisePropertyChanged(() => IsPause);
            }
        }

        public bool IsAddNewExpButtonVisible
        {
            get
            {
                return m_isAddNewExpButtonVisible;
            }
            // Stores and notifies on every assignment, with no equality check.
            set
            {
                m_isAddNewExpButtonVisible = value;

                RaisePropertyChanged(() => IsAddNewExpButtonVisible);
            }
        }

        public double PercentageCompleted
        {
            get
            {
                return m_percentageCompleted;
            }
            set
            {
                if (value == m_percentageCompleted)
                {
                    return;
                }
                m_percentageCompleted = value;

                RaisePropertyChanged(() => PercentageCompleted);
            }
        }

        public double XValue
        {
            get
            {
                return m_xValue;
            }
            set
            {
                if (value == m_xValue)
                {
                    return;
                }

                m_xValue = value;
                RaisePropertyChanged(() => XValue);
            }
        }

        public ProtocolType Protocol
        {
            get { return m_protocol; }
            set
            {
                if (value == m_protocol)
                {
                    return;
                }

                m_protocol = value;
                RaisePropertyChanged(() => Protocol);
                // Runs after the notification, so listeners of Protocol may see the previous
                // DisplayExperimentType until UpdateExperimentType sets it.
                UpdateExperimentType();
            }
        }

        public string DisplayExperimentType
        {
            get
            {
                return m_displayExperimentType;
            }
            set
            {
                if (value == m_displayExperimentType)
                {
                    return;
                }
                m_displayExperimentType = value;
                RaisePropertyChanged(() => DisplayExperimentType);
            }
        }

        /// <summary>
        /// Maps an experiment type name and subtype name to a ProtocolType by exact, case-sensitive
        /// matching; any unmatched pair yields Unassigned. For example "Quantitative PCR" with
        /// "Fluorescence Probe" gives FMProbe, while "DNA Binding Dye" gives QPCRdsDNABindingDye
        /// whatever the subtype is.
        /// </summary>
        public ProtocolType GetProtocolType(string newExperimentType, string newExperimentSubType)
        {
            ProtocolType protocolType = ProtocolType.Unassigned;
            switch (newExperimentType)
            {
                case "Allele Discrimination":
                    // Equals is called on the subtype itself, so for this type and for
                    // "Quantitative PCR" the subtype must not be null; an unknown subtype leaves
                    // Unassigned.
                    if (newExperimentSubType.Equals("DNA Binding Dye (With HRM)"))
                    {
                        protocolType = Configuration.ProtocolType.BinDyeWithHRM;
                    }
                    else if (newExperimentSubType.Equals("Fluorescence Probe"))
                    {
                        protocolType = Configuration.ProtocolType.AD_FMProbe;
                    }
                    break;
                case "DNA Binding Dye":
                    protocolType = ProtocolType.QPCRdsDNABindingDye;
                    break;
                case "Quantitative PCR":
                    if (newExperimentSubType.Equals("DNA Binding Dye"))
                    {
                        protocolType = ProtocolType.QPCRdsDNABindingDye;
                    }
                    else if (newExperimentSubType.Equals("Fluorescence Probe"))
                    {
                        protocolType = Configuration.ProtocolType.FMProbe;
                    }
                    break;

                // These two types ignore the subtype entirely.
                case "Comparative Quantitation":
                    protocolType = Configuration.ProtocolType.StdCurve;
                    break;
                case "User Defined":
                    protocolType = Configuration.ProtocolType.UserDefined;
                    break;
                default:
                    break;
            }
            return protocolType;
        }

        /// <summary>
        /// Gives the display text for a protocol, by the names ApplicationConfigurations.GetExperimentType
        /// uses; isMessage selects the longer type-plus-chemistry wording, for example
        /// AlleleDiscriminationFluorescenceProbe becomes the generic allele discrimination name or the
        /// fluorescence-probe variant.
        /// </summary>
        public string CurrentExperimentType(ProtocolType protocolType, bool isMessage)
        {
            // Any protocol without its own case, such as Unassigned, is shown as the unassigned
            // label wrapped in angle brackets.
            string defaultType = string.Format("<{0}>", LocalizationManager.UnassignedExperimentType);
            string currentExpType = string.Empty;
            // When isMessage is false the chemistry variants collapse to their family name, so all
            // three allele discrimination values give AlleleDiscrimination and both qPCR values
            // give QuantitativePCR; the last four cases return the same text for either flag.
            switch (protocolType)
            {
                // A new allele discrimination experiment tells its chemistry by the probe flag of its plate.
                case ProtocolType.AlleleDiscrimination:
                    if (!isMessage)
                    {
                        currentExpType = LocalizationManager.AlleleDiscrimination;
                    }
                    else
                    {
                        currentExpType = ApplicationConfigurations.GetExperimentType(m_multiPlateRunSreenSetModel);
                    }
                    break;
                case ProtocolType.AlleleDiscriminationRealTime:
                    if (!isMessage)
                    {
                        currentExpType = LocalizationManager.AlleleDiscrimination;
                    }
                    else
                    {
                        currentExpType = LocalizationManager.AlleleDiscriminationRealTimeExperimentType;
                    }
                    break;
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                    if (!isMessage)
                    {
                        currentExpType = LocalizationManager.AlleleDiscrimination;
                    }
                    else
                    {
                        currentExpType = LocalizationManager.AlleleDiscriminationFluorescenceProbeExperimentType;
                    }
                    break;
                case ProtocolType.QPCRdsDNABindingDye:
                    if (!isMessage)
                    {
                        currentExpType = LocalizationManager.QuantitativePCR;
                    }
                    else
                    {
                        currentExpType = LocalizationManager.QPCRdsDNABindingDyeExperimentType;
                    }
                    break;
                case ProtocolType.QPCRFluorescentProbe:
                    if (!isMessage)
                    {
                        currentExpType = LocalizationManager.QuantitativePCR;
                    }
                    else
                    {
                        currentExpType = LocalizationManager.QPCRFluorescentProbeExperimentType;
                    }
                    break;
                case ProtocolType.ComparativeQuantitation:
                    currentExpType = LocalizationManager.ComparativeQuantitation;
                    break;
                case ProtocolType.UserDefined:
                    currentExpType = LocalizationManager.UserDefined;
                    break;
                case ProtocolType.HRMCalibrationPlate:
                    currentExpType = LocalizationManager.HRMCalibrationPlateExperimentType;
                    break;
                case ProtocolType.QualificationTestResults:
                    currentExpType = LocalizationManager.QualificationTestResultsExperimentType;
                    break;
                default:
                    currentExpType = defaultType;
                    break;
            }
            return currentExpType;
        }

        public MultiPlateRunScreenSetModel MultiPlateRunScreenModel
        {
            get
            {
                return m_multiPlateRunSreenSetModel;
            }
            set
            {
                // Compared by reference, so assigning the same model object again raises no
                // notification.
                if (m_multiPlateRunSreenSetModel == value)
                {
                    return;
                }

                m_multiPlateRunSreenSetModel = value;
                RaisePropertyChanged(() => MultiPlateRunScreenModel);

            }
        }

        public bool ComplainceModeOperationsOnDatabase { get; set; }

        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

        public Action<string> ShowErrorMessageAction { get; set; }

        public Action<bool> ShowBodyAction { get; set; }

        public Action CloseExperimentAction { get; set; }

        public bool AllowSaveToDatabase { get; set; }

        public string BannerImageSource
        {
            get { return LocalizationManager.BannerFile; }
        }

        public Visibility HelpVisibility
        {
            get
            {
                // Visible only when the configured application version equals the Mx or Dx label;
                // otherwise Hidden, which in WPF still reserves the layout space.
                if (ApplicationConfigurations.ApplicationVersion.Equals(LocalizationManager.Mx) ||
                    ApplicationConfigurations.ApplicationVersion.Equals(LocalizationManager.Dx))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }

            set
            {
                if (value == m_helpVisibility)
                {
                    return;
                }

                m_helpVisibility = value;
                RaisePropertyChanged(() => HelpVisibility);
            }
        }

        #region Command Handlers
        public event EventHandler RequestClose;

        public event EventHandler MultipleExperimentsLoaded;

        public ICommand CloseCommand
        {
            get
            {
                if (m_closeCommand == null)
                {
                    // The close command is created lazily once and can execute only while
                    // CloseButtonStatus is true, which it is from the start.
                    m_closeCommand = new RelayCommand(
                                      param => OnRequestClose(), param => this.CloseButtonStatus);
                }
                return m_closeCommand;
            }
        }

        #endregion
        #region Other private methods (Load experiment, Parse Experiment file, Autosave experiment, Events)

        /// <summary>
        /// Sets up the background worker before any subscription, then subscribes on the shared
        /// event aggregator; the compliance-only subscriptions are made just when compliance mode
        /// is on at construction time.
        /// </summary>
        public ExperimentViewModel()
        {
            m_loadMultipleExperimentsWorker.WorkerReportsProgress = true;
            m_loadMultipleExperimentsWorker.WorkerSupportsCancellation = true;
            m_loadMultipleExperimentsWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            m_loadMultipleExperimentsWorker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
            m_loadMultipleExperimentsWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);

            // Records the selected plate index published for this tab, running on the publisher's
            // thread, so the update happens synchronously with the publish.
            m_plateIndexChangedToken = m_eventAggregator.GetEvent<PlateIndexChangedEvent>().
                Subscribe(selectedIndex =>
                {
                    m_selectedPlateIndex = selectedIndex.Value;
                }, ThreadOption.PublisherThread, true, selectedIndex =>
                {
                    return this.Key == selectedIndex.Key;
                });


            // Marshalled to the UI thread because the handler changes well labels that views are
            // bound to; other tabs' well changes are filtered out by Key.
            m_changeWellNameToken = m_eventAggregator.GetEvent<ChangeWellNameEvent>().
                Subscribe(wellInfo =>
                {
                    OnWellNameDisplayLabelChanged(wellInfo);
                }, ThreadOption.UIThread, true, wellInfo =>
                {
                    return this.Key == wellInfo.Key;
                }
                );

            // The filter accepts every payload, so a stop or abort of any experiment, not only
            // this tab's, calls AddNewExpBtnEnable.
            m_experimentRunStopEventToken =
               m_eventAggregator.GetEvent<ExperimentRunStopEvent>().
                   Subscribe(experimentState =>
                   {
                       if (experimentState.Value == PlateRunState.Stopped || experimentState.Value == PlateRunState.Aborted)
                       {
                           AddNewExpBtnEnable();
                       }
                   }, ThreadOption.PublisherThread, true, experimentState =>
                   {
                       return true;
                   });

            if (ApplicationConfigurations.InComplianceMode)
            {
                m_autoSaveExperimentEventToken = m_eventAggregator.GetEvent<AutoSaveExperimentEvent>().
                  Subscribe(experimentState =>
                  {
                      // A Saving state triggers SaveCurrentExperiment; a Completed state whose
                      // first plate has SaveData false instead reports the auto-save failure.
                      if (experimentState.Value == PlateRunState.Saving)
                      {
                          SaveCurrentExperiment();
                      }
                      else if ((experimentState.Value == PlateRunState.Completed) &&
                               (!m_multiPlateRunSreenSetModel[0].PlateRunInstrumentData.SaveData))
                      {
                          // The close button is re-enabled only when the message box returns OK.
                          if (ShowMessageBox(LocalizationManager.AutoSaveFail, LocalizationManager.AutoSaveFailCap,
                              MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error, MessageBoxCustomResult.OK) ==
                              MessageBoxCustomResult.OK)
                          {
                              CloseButtonStatus = true;
                              RaisePropertyChanged(() => CloseButtonStatus);
                          }
                      }

                  }, ThreadOption.UIThread, true, experimentState =>
                  {
                      return this.Key == experimentState.Key;
                  });

                m_userLockedEventToken =
                m_eventAggregator.GetEvent<UserLockedEvent>().
                    Subscribe(userLocked =>
                    {
                        // On lock, the save-command state is captured before
                        // ActionCommandForActiveExperiment(false) disables the actions, so the
                        // unlock branch can use the state from before the lock.
                        if (userLocked)
                        {
                            m_isConverted = IsConverted;
                            m_isSavePostRunExperiment = IsEnableSaveActionCommand;
                            ActionCommandForActiveExperiment(false);
                        }
                        else
                        {
                            // On unlock the actions are restored first; bindings are refreshed
                            // here only when the selected experiment's status is not Opened.
                            ActionCommandForActiveExperiment(true);
                            if (ExperimentService.SelectedExperimentInfo.Status != ExperimentStatus.Opened)
                            {
                                RaisePropertyChanged(() => IsConverted);
                                RaisePropertyChanged(() => IsAddSelectTemplateButtonVisible);
                                RaisePropertyChanged(() => IsEnableSaveActionCommand);
                                RaisePropertyChanged(() => CloseButtonStatus);
                            }

                            // Pending plate-setup changes are treated as saved when the experiment
                            // is not converted, or when saving was enabled before the lock and the
                            // user is not an admin: the change flag is cleared and a save-success
                            // event carries this Key and IsConverted.
                            if (ExperimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged)
                            {
                                if ((!IsConverted) ||
                                    (m_isSavePostRunExperiment && (ExperimentService.CurrentUserDetails.Role != Role.Admin)))
                                {
                                    ExperimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = false;
                                    // Send an event after Experiment Save.
                                    m_eventAggregator.GetEvent<SaveExperimentSucccessEvent>().Publish(new KeyValuePair<string, bool>(Key, IsConverted));
                                    RaisePropertyChanged(() => IsConverted);

                                    RaisePropertyChanged(() => IsAddSelectTemplateButtonVisible);
                                    RaisePropertyChanged(() => IsEnableSaveActionCommand);

                                    // Closing is re-enabled only if a close-after-save was
                                    // requested or the current user is an admin.
                                    if (ClosedAfterSaved ||
                                        ExperimentService.CurrentUserDetails.Role == Role.Admin)
                                    {
                                        CloseButtonStatus = true;
                                        RaisePropertyChanged(() => CloseButtonStatus);
                                    }
                                }
                            }
                        }
                    }, ThreadOption.UIThread, true);

                // Subscribed with the default options, so it runs on the publisher's thread and
                // holds no strong reference; the page index payload is not used.
                m_applicationClosingEventToken =
                m_eventAggregator.GetEvent<ApplicationClosingEvent>().
                    Subscribe(pageIndex =>
                    {
                        SaveAllReports();
                    });

                m_loadWorkerCompletedEventToken =
                m_eventAggregator.GetEvent<LoadWorkerRunCompletedEvent>().
                    Subscribe(getlocalpath =>
                    {
                        // BackUpExperiment runs on its own named thread so the publisher is not
                        // blocked; the thread is not marked as background, so the process waits
                        // for it to finish before exiting.
                        var loadWorkerThread = new Thread(() => BackUpExperiment(getlocalpath));
                        loadWorkerThread.Name = "LoadWorker";
                        loadWorkerThread.Start();
                    }, ThreadOption.PublisherThread, true);
            }

        }
    }
}
#endregion
