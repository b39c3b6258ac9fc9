/*
 * Backs the plate-setup panel where wells get a type, sample name, biological replicate, display
 * name, normalizer dye and reference dye. MEF exports it with NonShared creation, so each import
 * gets a new instance. Most setters audit the old and new value in compliance mode, then pass the
 * change to helpers such as UpdateSelectedWell, UpdateWellName, SetWellNamesToDisplay and
 * SetReferenceDye. Several setters wrap their work in StartAction/EndAction on this Key's
 * "PlateSetup" undo/redo manager, so one user change becomes one undo step. Results go out as
 * event-aggregator events tagged with Key, so listeners can tell which experiment they belong to.
 */
namespace Agilent.AriaMx.Module.PlateSetup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Input;

    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.AuditTrailServices;
    using Agilent.AriaMx.Localization;
    using Microsoft.Office.Interop.Excel;
    using Microsoft.Practices.Prism.Events;
    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.Module.PlateSetup.Models;
    using Agilent.AriaMx.UndoRedo;

    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public partial class WellTypesSettingPanelViewModel :
        PlateSetupViewModelBase,
        IDataErrorInfo, Agilent.AriaMx.UndoRedo.INotifyAction
    {
        #region Private Fields
        /// <summary>
        /// Starting value for NumberOfInitialDisplayDyes; the backing field below is seeded from
        /// it.
        /// </summary>
        public const int NUMBER_OF_INITIAL_DISPLAY_DYES = 10;
        private int m_numberOfInitialDisplayDyes = NUMBER_OF_INITIAL_DISPLAY_DYES;
        private ObservableCollection<DyeInfo> m_recentSelectedDyeList;

        /// <summary>
        /// The dye lists start as empty collections, not null, so bindings and code that enumerate
        /// them never see null before they are filled.
        /// </summary>
        private ObservableCollection<string> m_normalizerDyes = new ObservableCollection<string>();
        private ObservableCollection<NormalizerDyeData> m_normalizerDyes2 = new ObservableCollection<NormalizerDyeData>();
        private ObservableCollection<string> m_referenceDyes = new ObservableCollection<string>();

        private QpcrWellType m_selectedWellType;
        private PlateBlockType m_blockType;
        private PlateSetupWellContextMenuItems m_contextMenuItemsClearWellSelection;

        private bool m_showSampleName;
        private bool m_showNormalizerDye;
        private bool m_showBioReplicate;

        private bool m_isSampleName;
        private bool m_isWellNamesToDisplay;
        private bool m_is96WellSelected;
        private string m_extension = string.Empty;
        private string m_importExcelErrorMessage = string.Empty;
        private string m_fileName = string.Empty;
        private bool m_selectPath = true;
        private bool m_isModeSwitchEnabled = false;

        private bool m_isUpdatingUI;
        private bool m_isImport;
        private bool m_isTypeSelected;
        private bool m_isNameSelected;
        private bool m_isSampleSelected;
        /// <summary>
        /// Set to true at the start of the matching IsTypeSelected/IsNameSelected setter and
        /// cleared at its end. Inside that window the other setter knows this flag already holds
        /// its new value, so the value it records for undo is the negation.
        /// </summary>
        private bool m_isSelectedTypeChanged; 
        private bool m_isSelectedNameChanged;
        private bool m_isSelectedSampleChanged;
        private bool m_isUndoSyncOpticModule;
        /// <summary>
        /// True while the SelectedWellType setter is running, so that nested calls back into the
        /// setter add no second audit entry.
        /// </summary>
        private bool m_ignoreAuditTrail;

        private int m_selectedPlateIndex;
        private ObservableCollection<DyeSettingInfo> m_dyeSettings;

        private NormalizerDyeData m_selectedNormalizerDye;
        private string m_biologicalReplicateId;
        private string m_sampleName;
        private string m_wellNamesToDisplay;
        private string m_currentQuandrant;
        private string m_referenceDye;
        private string m_previousReferenceDye;
        /// <summary>
        /// The localized "None" text is read once, when the field is initialized.
        /// </summary>
        private string m_noneDye = LocalizationManager.GetLocalizedString("None");

        private ReadOnlyCollection<QpcrWellType> m_wellTypes;
        private bool m_isConfigurationEnabled;
        private bool m_showTargetName;
        private bool m_suppressUpdateTargetColorEvent;
        private bool m_showExclamationMark;

        private List<DyeInfo> m_defaultOpticPathBeforeSync = new List<DyeInfo>();

        private StreamReader m_importWellNameReader;
        private BackgroundWorker m_importWellNameWorker;
        private int m_totalSheets;
        private int m_wellIdColumnCounter;
        private int m_wellNameColumnCounter;
        private bool m_hasWellID;
        private bool m_hasWellName;

        private Workbook m_workbook;
        private Microsoft.Office.Interop.Excel.Worksheet m_worksheet;
        private bool m_isShowingActiveWellInfo;
        private string m_errorMessage;
        /// <summary>
        /// When true, SelectedNormalizerDye2 publishes its change events and SelectedWellType skips
        /// its audit entry.
        /// </summary>
        private bool m_triggerNormalizerChangedEvent;
        /// <summary>
        /// Gate for the SelectedWellType setter. It starts false, so any assignment is ignored
        /// until this is set to true.
        /// </summary>
        private bool m_updateSelectedWell;

        /// <summary>
        /// Tokens returned by Prism event subscriptions; a token is the handle Unsubscribe takes to
        /// remove that subscription.
        /// </summary>
        private SubscriptionToken m_plateSetupGridContextMenuItemSelectedToken;
        private SubscriptionToken m_updateDyeColorToken;
        private SubscriptionToken m_updateDyeStatusWithInstrumentToken;
        private SubscriptionToken m_runStatusUpdatedToken;
        private SubscriptionToken m_updateUIOnUndoRedoToken;
        private SubscriptionToken m_undoRedoTriggeredEventToken;
        private SubscriptionToken m_dyeSettingInfoChangedToken;
        private SubscriptionToken m_importWellNameToken;
        private SubscriptionToken m_updateReferenceListToken;
        private SubscriptionToken m_closeMiniMapChangedToken;
        private SubscriptionToken m_updateHasInstrumentDataChangedEventToken;
        private SubscriptionToken m_importInstrumentDataChangedEventToken;
        private SubscriptionToken m_assignEmptyPlateSetupEventToken;
        private SubscriptionToken m_undoSyncInstrumentFilterSetToken;
        private SubscriptionToken m_inputSampleNameInBatchModeToken;
        private SubscriptionToken m_plateIndexChangedToken;

        #endregion

        #region Public Properties
        private bool m_isValidateWithInstrument;
        private bool m_isPerformingUndoRedo;
        private int m_maxTargetNameLength;
        /// <summary>
        /// This initial 2 only survives when the parameterless constructor is used. The importing
        /// constructor always overwrites it, with the configured value, with 3 when the setting is
        /// absent, or with 0 when it is not numeric.
        /// </summary>
        private int m_maxReplicateBiologicalLength = 2;
        private bool m_isInSampleNameBatchInputMode;
        #endregion

        #region Delegates 
        /// <summary>
        /// Both delegates are null until the host assigns them.
        /// </summary>
        public Action<string> ShowInformationMessageAction { get; set; }

        public Func<string> OpenWellNameFileFunction { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Does no undo registration and reads no configuration, so m_maxTargetNameLength stays 0
        /// and m_maxReplicateBiologicalLength stays 2.
        /// </summary>
        public WellTypesSettingPanelViewModel()
        {
        }

        [System.ComponentModel.Composition.ImportingConstructor]
        public WellTypesSettingPanelViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Registers this instance as an INotifyAction with the same manager that the setters
            // later bracket with StartAction and EndAction.
            m_experimentService.GetUndoRedoManager(Key, "PlateSetup").Register(this);

            // A missing setting falls back to "8". A non-numeric setting makes TryParse store 0,
            // because TryParse sets its out value to 0 when it fails.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxTargetNameLength") ?? "8",
                out m_maxTargetNameLength);

            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxReplicateBiologicalLength") ?? "3",
                out m_maxReplicateBiologicalLength);

            // Picks the highest-indexed plate that is not filtered. For example, with PlateCount 4
            // and plate 3 filtered, the scan tests 3, then 2, and selects 2. If every plate is
            // filtered, the index stays at its default of 0.
            if (this.m_multiPlateRunScreenSetModel != null && service.IsSelectedExperimentSupportMEA)
            {
                for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; --i)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        m_selectedPlateIndex = i;
                        break;
                    }
                }
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Compares by reference, so assigning the same collection instance raises no notification.
        /// </summary>
        public virtual ReadOnlyCollection<QpcrWellType> WellTypes
        {
            get
            {
                return m_wellTypes;
            }
            set
            {
                if (m_wellTypes == value)
                {
                    return;
                }

                m_wellTypes = value;
                RaisePropertyChanged(() => WellTypes);
            }
        }

        public QpcrWellType SelectedWellType
        {
            get
            {
                return m_selectedWellType;
            }

            set
            {
                // Assignments are dropped silently unless m_updateSelectedWell has been set.
                if (!m_updateSelectedWell)
                {
                    return;
                }
                // Everything up to EndAction counts as one undo step: the type change, the well
                // update and the events it triggers.
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                // In this audit the old value is shown as BLANK when no type was selected yet. The
                // entry is skipped during a nested call (m_ignoreAuditTrail) and during a
                // normalizer-triggered update.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail && !m_triggerNormalizerChangedEvent)
                {
                    string wellTypeName;
                    if (m_selectedWellType == null)
                    {
                        wellTypeName = QpcrWellType.BLANK.ToString();
                    }
                    else
                    {
                        wellTypeName = m_selectedWellType.ToString();
                    }
                    AddAuditTrail(AuditTrailStringBuilder.Compose(
                        AuditComponent.WellEdit,
                        AuditPropertyType.WellType,
                        wellTypeName,
                        value.ToString()));
                }
                m_selectedWellType = value;
                m_ignoreAuditTrail = true;

                // A pending context-menu clear takes precedence over the normal update; only one
                // of ClearWells and UpdateSelectedWell runs.
                if (m_contextMenuItemsClearWellSelection != PlateSetupWellContextMenuItems.None)
                {
                    ClearWells(m_contextMenuItemsClearWellSelection);
                }
                else
                {
                    UpdateSelectedWell();
                }

                UpdateActiveWellSelection();

                // Configuration is enabled for any type except BLANK and NULL. Through the
                // IsConfigurationEnabled setter this also refreshes the two derived "Enabled"
                // properties.
                IsConfigurationEnabled = m_selectedWellType != QpcrWellType.BLANK && m_selectedWellType != QpcrWellType.NULL;

                // No events are published when there is no aggregator, as is the case after the
                // parameterless constructor.
                if(m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Publish(new KeyValuePair<string, QpcrWellType>(Key, value));
                    m_eventAggregator.GetEvent<UpdateMinimapWellsEvent>().Publish(Key);
                }
                RaisePropertyChanged(() => SelectedWellType);
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                m_ignoreAuditTrail = false;
            }
        }
        /// <summary>
        /// No equality check here, so every assignment raises a notification, even one that repeats
        /// the value.
        /// </summary>
        public int NumberOfInitialDisplayDyes 
        { 
            get 
            { 
                return m_numberOfInitialDisplayDyes; 
            } 
            set 
            {
                m_numberOfInitialDisplayDyes = value;
                RaisePropertyChanged(() => NumberOfInitialDisplayDyes);
            } 
        }

        /// <summary>
        /// The visibility update runs only after the notification and only when the value really
        /// changes.
        /// </summary>
        public bool ShowTargetName
        {
            get
            {
                return m_showTargetName;
            }
            set
            {
                if(m_showTargetName == value)
                {
                    return;
                }

                m_showTargetName = value;
                RaisePropertyChanged(() => ShowTargetName);
 
                UpdateTargetNameVisibilityStatus();
            }
        }

        public bool ShowSampleName
        {
            get
            {
                return m_showSampleName;
            }
            set
            {
                if (m_showSampleName == value)
                {
                    return;
                }

                m_showSampleName = value;
                RaisePropertyChanged(() => ShowSampleName);
            }
        }

        /// <summary>
        /// IsWellNamesToDisplayEnabled and IsSampleNameEnabled are computed from this value, so
        /// their notifications are raised here as well.
        /// </summary>
        public bool IsConfigurationEnabled
        {
            get
            {
                return m_isConfigurationEnabled;
            }
            set
            {
                if (m_isConfigurationEnabled == value)
                {
                    return;
                }

                m_isConfigurationEnabled = value;

                RaisePropertyChanged(() => IsConfigurationEnabled);
                RaisePropertyChanged(() => IsWellNamesToDisplayEnabled);
                RaisePropertyChanged(() => IsSampleNameEnabled);
            }
        }

        public bool IsWellNamesToDisplay
        {
            get
            {
                return m_isWellNamesToDisplay;
            }
            set
            {
                if (value == m_isWellNamesToDisplay)
                {
                    return;
                }

                m_isWellNamesToDisplay = value;
                RaisePropertyChanged(() => IsWellNamesToDisplay);
                RaisePropertyChanged(() => IsWellNamesToDisplayEnabled);
            }
        }

        public bool IsSampleName
        {
            get
            {
                return m_isSampleName;
            }
            set
            {
                if (value == m_isSampleName)
                {
                    return;
                }

                m_isSampleName = value;
                RaisePropertyChanged(() => IsSampleName);
                RaisePropertyChanged(() => IsSampleNameEnabled);
            }
        }

        /// <summary>
        /// Both inputs must be true. For example, with configuration enabled and IsSampleName false
        /// the result is false.
        /// </summary>
        public bool IsSampleNameEnabled
        {
            get
            {
                return IsConfigurationEnabled && IsSampleName;
            }
        }
        public bool IsWellNamesToDisplayEnabled
        {
            get
            {
                return IsConfigurationEnabled && IsWellNamesToDisplay;
            }
        }

        public bool ShowNormalizerDye
        {
            get
            {
                return m_showNormalizerDye;
            }
            set
            {
                if (m_showNormalizerDye == value)
                {
                    return;
                }

                m_showNormalizerDye = value;

                RaisePropertyChanged(() => ShowNormalizerDye);
            }
        }

        public bool ShowBioReplicate
        {
            get
            {
                return m_showBioReplicate;
            }
            set
            {
                if (m_showBioReplicate == value)
                {
                    return;
                }

                m_showBioReplicate = value;

                RaisePropertyChanged(() => ShowBioReplicate);
            }
        }

        public ObservableCollection<DyeSettingInfo> DyeSettings
        {
            get
            {
                return m_dyeSettings;
            }
            set
            {
                if (m_dyeSettings == value)
                {
                    return;
                }
                m_dyeSettings = value;
                RaisePropertyChanged(() => DyeSettings);
            }
        }

        /// <summary>
        /// Returns the dye configuration's collection directly; this class raises no change
        /// notification for it.
        /// </summary>
        public ObservableCollection<DyeInfo> AvailableDyes
        {
            get
            {
                return PlateProtocolModel.AriaMxDyeConfiguration.Dyes;
            }
        }

        /// <summary>
        /// Without m_triggerNormalizerChangedEvent the change is only reflected in the binding.
        /// With it, listeners also get a reference-list refresh carrying a null value and a
        /// normalizer-changed flag of true.
        /// </summary>
        public NormalizerDyeData SelectedNormalizerDye2
        {
            get
            {
                return m_selectedNormalizerDye;
            }
            set
            {
                if (m_selectedNormalizerDye == value)
                {
                    return;
                }
                m_selectedNormalizerDye = value;
                RaisePropertyChanged(() => SelectedNormalizerDye2);

                if (m_triggerNormalizerChangedEvent)
                {
                    m_eventAggregator.GetEvent<UpdateReferenceListEvent>().Publish(new KeyValuePair<string, string>(Key, null));
                    m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Publish(new KeyValuePair<string, bool>(Key, true));
                }
            }
        }

        /// <summary>
        /// value must not be null, since Trim is called on it. The trimmed text is compared and
        /// stored, but validation receives the untrimmed text together with the current sample
        /// name. When validation fails, the old id stays and no notification is raised.
        /// </summary>
        public string BiologicalReplicateId
        {
            get
            {
                return m_biologicalReplicateId;
            }
            set
            {
                var val = value.Trim();
                if (m_biologicalReplicateId == val)
                {
                    return;
                }

                if (!ValidateWellName(m_sampleName, value))
                {
                    return;
                }

                m_biologicalReplicateId = val;
                RaisePropertyChanged(() => BiologicalReplicateId);

                UpdateWellName();
            }
        }

        /// <summary>
        /// Trims and validates like BiologicalReplicateId, with the sample name and id roles
        /// swapped. This setter is not wrapped in an undo action.
        /// </summary>
        public string SampleName
        {
            get
            {
                return m_sampleName;
            }
            set
            {
                var val = value.Trim();
                if (m_sampleName == val)
                {
                    return;
                }

                if (!ValidateWellName(value, m_biologicalReplicateId))
                {
                    return;
                }

                // The audit entry is written before assignment, so it records the old and new
                // sample names.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(
                        AuditComponent.WellEdit,
                        AuditPropertyType.SampleName,
                        m_sampleName,
                        val));
                }

                m_sampleName = val;
                RaisePropertyChanged(() => SampleName);
                UpdateWellName();
                // In batch input mode the active well moves on to the next selected well. For
                // example, with selection [5, 6, 9] and active well 6, the active well becomes 9.
                // If the active well is the last selected one, or not in the selection, it stays
                // put.
                if (IsInSampleNameBatchInputMode)
                {
                    var wells = this.PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                    for (int i = 0; i < wells.Length; ++i)
                    {
                        if (wells[i] == this.PlateSetupScreenModel.PlateProtocol.ActiveWellIndex && i < wells.Length - 1)
                        {
                            this.PlateSetupScreenModel.PlateProtocol.ActiveWellIndex = wells[i + 1];
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trimmed like the other name setters, but here the audit, the assignment and
        /// SetWellNamesToDisplay all fall inside one undo action.
        /// </summary>
        public string WellNamesToDisplay
        {
            get
            {
                return m_wellNamesToDisplay;
            }
            set
            {
                var val = value.Trim();
                if (m_wellNamesToDisplay == val)
                {
                    return;
                }
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(
                        AuditComponent.WellEdit,
                        AuditPropertyType.WellName,
                        m_wellNamesToDisplay,
                        val));
                }

                m_wellNamesToDisplay = val;
                RaisePropertyChanged(() => WellNamesToDisplay);
                SetWellNamesToDisplay(m_wellNamesToDisplay);
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }
        }

        public ObservableCollection<NormalizerDyeData> NormalizerDyes2
        {
            get { return m_normalizerDyes2; }
            set
            {
                if (m_normalizerDyes2 == value)
                    return;

                m_normalizerDyes2 = value;
                RaisePropertyChanged(() => NormalizerDyes2);
            }
        }

        public bool ShowExclamationMark
        {
            get
            {
                return m_showExclamationMark;
            }
            set
            {
                if (m_showExclamationMark == value)
                {
                    return;
                }

                m_showExclamationMark = value;
                RaisePropertyChanged(() => ShowExclamationMark);
            }
        }

        public bool IsValidateWithInstrument
        {
            get
            {
                return m_isValidateWithInstrument;
            }
            set
            {
                if (m_isValidateWithInstrument == value)
                {
                    return;
                }

                m_isValidateWithInstrument = value;

                RaisePropertyChanged(() => IsValidateWithInstrument);
            }
        }

        /// <summary>
        /// Null until the host assigns it.
        /// </summary>
        public Func<string, bool> OverwriteTargetConfirmation { get; set; }

        public string SelectedQuandrantString
        {
            get
            {
                return m_currentQuandrant;
            }
            set
            {
                if (m_currentQuandrant == value)
                {
                    return;
                }

                m_currentQuandrant = value;
                RaisePropertyChanged(() => SelectedQuandrantString);
            }
        }

        public ICommand OpenMinimap { get; private set; }

        public bool IsModeSwitchEnabled
        {
            get
            {
                return m_isModeSwitchEnabled;
            }
            set
            {
                if (m_isModeSwitchEnabled == value)
                {
                    return;
                }

                m_isModeSwitchEnabled = value;
                RaisePropertyChanged(() => IsModeSwitchEnabled);
            }
        }

        /// <summary>
        /// The old value is kept in m_previousReferenceDye so SetReferenceDye can receive both the
        /// new and the old dye. The audit is skipped when there was no previous dye.
        /// </summary>
        public string ReferenceDye
        {
            get
            {
                return m_referenceDye;
            }
            set
            {
                if (m_referenceDye == value)
                {
                    return;
                }

                m_previousReferenceDye = m_referenceDye;

                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && m_referenceDye != null)
                {
                    AddAuditTrail(AuditTrailStringBuilder.Compose(
                        AuditComponent.WellEdit,
                        AuditPropertyType.ReferenceDye,
                        m_referenceDye.ToString(),
                        value));
                }

                m_referenceDye = value;
                RaisePropertyChanged(() => ReferenceDye);

                // When SetReferenceDye returns false, m_referenceDye already holds the new value;
                // the reference list is then rebuilt with UpdateReferenceDyes.
                if (!SetReferenceDye(value, m_previousReferenceDye))
                {
                    UpdateReferenceDyes();
                }
            }
        }

        public ObservableCollection<string> ReferenceDyes
        {
            get
            {
                return m_referenceDyes;
            }
            set
            {
                if (m_referenceDyes == value)
                    return;

                m_referenceDyes = value;
                RaisePropertyChanged(() => ReferenceDyes);
            }
        }


        /// <summary>
        /// Changes are ignored unless this view model's Key is the selected experiment. Only
        /// turning the flag on opens an undo action. That action first records the current name and
        /// sample selection states, then this flag's own prior value, through NotifyUndoRedo.
        /// Turning it off just assigns the flag, raises notifications and clears the change
        /// markers.
        /// </summary>
        public bool IsTypeSelected
        {
            get
            {
                return m_isTypeSelected;
            }
            set
            {
                if(Key != m_experimentService.SelectedExperimentKey)
                {
                    return;
                }
                if (value == m_isTypeSelected)
                {
                    return;
                }
                if (value)
                {
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                    // If IsNameSelected is running further up the stack, m_isNameSelected already
                    // holds its new value, so its prior state is recorded as the negation.
                    if (m_isSelectedNameChanged)
                        NotifyUndoRedo("IsNameSelected", !m_isNameSelected);
                    else
                        NotifyUndoRedo("IsNameSelected", m_isNameSelected);

                    if (m_isSelectedSampleChanged)
                        NotifyUndoRedo("IsSampleSelected", !m_isSampleSelected);
                    else
                        NotifyUndoRedo("IsSampleSelected", m_isSampleSelected);
                    NotifyUndoRedo("IsTypeSelected", m_isTypeSelected);
                }
                // Marks this flag as changed so a nested IsNameSelected call records the negation
                // of m_isTypeSelected as its prior state.
                m_isSelectedTypeChanged = true;
                m_isTypeSelected = value;
                if (value)
                {
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(
                            AuditComponent.WellEdit,
                            LocalizationManager.GetLocalizedString("AuditShowType")));
                    }
                    // Showing types turns off both the well-name and the sample-name display flags
                    // before the display label is switched to WellType.
                    IsWellNamesToDisplay = false;
                    IsSampleName = false;
                    m_eventAggregator.GetEvent<ChangeWellNameEvent>().Publish(new KeyValuePair<string, WellNameDisplayLabel>(Key, WellNameDisplayLabel.WellType));
                }
                // All three selection properties are raised, since a change to one of them can
                // affect how the others are shown.
                RaisePropertyChanged(() => IsTypeSelected);
                RaisePropertyChanged(() => IsNameSelected);
                RaisePropertyChanged(() => IsSampleSelected);
                if (value)
                {
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                }
                // Every change marker is cleared at the end of the setter, including the markers
                // of any setter further up the stack.
                m_isSelectedTypeChanged = false;
                m_isSelectedNameChanged = false;
                m_isSelectedSampleChanged = false;
            }
        }
        /// <summary>
        /// Same flow as IsTypeSelected, with the roles of the type and name flags swapped.
        /// Selecting it turns IsWellNamesToDisplay on, turns IsSampleName off, and switches the
        /// display label to WellName.
        /// </summary>
        public bool IsNameSelected
        {
            get
            {
                return m_isNameSelected;
            }
            set
            {
                if(Key != m_experimentService.SelectedExperimentKey)
                {
                    return;
                }
                if (value == m_isNameSelected)
                {
                    return;
                }
                if (value)
                {
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                    // Records the negation of m_isTypeSelected when IsTypeSelected is running
                    // further up the stack, because that flag already holds its new value.
                    if (m_isSelectedTypeChanged)
                        NotifyUndoRedo("IsTypeSelected", !m_isTypeSelected);
                    else
                        NotifyUndoRedo("IsTypeSelected", m_isTypeSelected);

                    if (m_isSelectedSampleChanged)
                        NotifyUndoRedo("IsSampleSelected", !m_isSampleSelected);
                    else
                        NotifyUndoRedo("IsSampleSelected", m_isSampleSelected);
                    NotifyUndoRedo("IsNameSelected", m_isNameSelected);
                }
                // Marks this flag as changed so a nested IsTypeSelected call records the negation
                // of m_isNameSelected.
                m_isSelectedNameChanged = true;
                m_isNameSelected = value;
                if (value)
                {
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(
                            AuditComponent.WellEdit,
                            LocalizationManager.GetLocalizedString("AuditShowName")));
                    }
                    IsWellNamesToDisplay = true;
                    IsSampleName = false;
                    m_eventAggregator.GetEvent<ChangeWellNameEvent>().Publish(new KeyValuePair<string, WellNameDisplayLabel>(Key, WellNameDisplayLabel.WellName));
                }
                RaisePropertyChanged(() => IsTypeSelected);
                RaisePropertyChanged(() => IsNameSelected);
                RaisePropertyChanged(() => IsSampleSelected);
                // The undo action is closed only when it was opened, which happens only when the
                // flag is turned on.
                if(value)
                {
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                }
                m_isSelectedTypeChanged = false;
                m_isSelectedNameChanged = false;
                m_isSelectedSampleChanged = false;
            }
        }   
        #endregion
    }
}
