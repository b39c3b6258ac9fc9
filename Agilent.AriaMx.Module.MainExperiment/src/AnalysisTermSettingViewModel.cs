/*
 * Backs a settings screen for analysis criteria (threshold cycle range, sigma multiplier,
 * baseline, smoothing, Savitzky-Golay points and replicate use) and a grid of per-row
 * baseline-correction cycle ranges. The constructor gets the manager from the service locator,
 * deep-copies its selected template (or a new default one), and copies those values into fields,
 * several as paired on/off flags. Setters write user edits back into that working copy and raise
 * the analysis-criteria apply flag; SaveAnalysisSettingToCurrentTemplate serializes the copy and
 * hands the manager a fresh copy of it. The grid holds 576 rows labelled A1 to H12 in groups of
 * six. Selecting rows loads the first selected row's cycles into two numeric fields, and editing
 * those fields pushes the value to every selected row; two guard flags stop that push while the
 * view itself is being loaded.
 */
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Input;
using SavitskyGolayFilter = Agilent.AriaMx.Math.Math.SavitskyGolayFilter;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Exported to MEF with a non-shared creation policy, so each import gets its own instance and
    /// therefore its own working copy of the settings.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AnalysisTermSettingViewModel : NotificationObject, ICleanable
    {
        /// <summary>
        /// File name placed at the start of every message written by LogErrorMessage.
        /// </summary>
        private const string ANALYSIS_TERM_SETTING_VIEW_MODEL_CS = "AnalysisTermSettingViewModel.cs";
        #region Private Constants

        /// <summary>
        /// Upper bound for threshold cycles, exposed as MaxCycleValue, and passed to each
        /// BaselineCorrectionDataPresenter that GeneratePresentationData creates.
        /// </summary>
        private const int MAX_AMPLIFICATION_CYCLE = 255;

        /// <summary>
        /// Defaults restored by ResetAnalysisCriteriaSetting through the public setters, so the
        /// start/end adjustment in those setters applies to them too.
        /// </summary>
        private const int DEFAULT_THRESHOLD_START_CYCLE = 5;
        private const int DEFAULT_THRESHOLD_END_CYCLE = 9;

        private const double DEFAULT_SIGMA_MULTIPLIER = 10;

        /// <summary>
        /// DEFAULT_DISABLE_BASELINE is assigned to BaselineOff and DEFAULT_SMOOTHING to
        /// SmoothingOn, so each targets a different side of its on/off pair.
        /// </summary>
        private const bool DEFAULT_SAVITZKY_GOLAY = true;
        private const bool DEFAULT_SMOOTHING = true;
        private const bool DEFAULT_DISABLE_BASELINE = true;
        private const SavitskyGolayFilter DEFAULT_SAVITZKY_POINT = SavitskyGolayFilter.NinePoints;
        private const bool DEFAULT_NOT_USE_REPLICATES = false;
        private const bool DEFAULT_USE_REPLICATES = true;

        /// <summary>
        /// Baseline-correction range shown in the numeric fields after Initialize and written to
        /// every selected row by ResetCommand.
        /// </summary>
        private const int DEFAULT_BASELINE_START_CYCLE = 3;
        private const int DEFAULT_BASELINE_END_CYCLE = 15;
        #endregion Private Constants

        #region Private Variables
        /// <summary>
        /// Threshold range mirrored from the working settings; the setters keep start no greater
        /// than end by moving the other bound.
        /// </summary>
        private int m_thresholdFluorescenceStartCycle;
        private int m_thresholdFluorescenceEndCycle;

        /// <summary>
        /// Mirrored into the working settings' SigmaMultiplier on every change.
        /// </summary>
        private double m_sigmaMultiplier;

        /// <summary>
        /// Each On/Off pair mirrors one boolean choice. The constructor sets the two as opposites,
        /// but only the On side (UseReplicates for the replicate pair) writes the working settings;
        /// the Off side only tracks its own value and enables apply.
        /// </summary>
        private bool m_baselineOn;
        private bool m_baselineOff;
        private bool m_smoothingOn;
        private bool m_smoothingOff;
        private bool m_SavitzkyGolayOn;
        private bool m_SavitzkyGolayOff;

        private bool m_useReplicates;
        private bool m_notUseReplicates;
        /// <summary>
        /// Title text built once in the constructor from localized labels and the selected template
        /// name.
        /// </summary>
        private string m_selectedSet;

        /// <summary>
        /// Savitzky-Golay window choice; its integer value is what gets stored as the working
        /// settings' point count.
        /// </summary>
        private SavitskyGolayFilter m_smoothingPointsValue;

        /// <summary>
        /// Working copy that the setters edit, that every grid row receives, and that is serialized
        /// on save; the template obtained from the manager is not edited in place by this class.
        /// </summary>
        private Agilent.AriaMx.Model.Analysis.PreSetAnalysisTermSettings m_analysisTermSetting;
        /// <summary>
        /// Template as returned by the manager, or a new default object; used only as the source of
        /// the working copy.
        /// </summary>
        private Agilent.AriaMx.Model.Analysis.PreSetAnalysisTermSettings m_masterCopyAnalysisTermSetting;

        /// <summary>
        /// Save file name: the selected template name plus .xml, fixed at construction.
        /// </summary>
        private string m_tempTemplateXMLName;

        /// <summary>
        /// Source of SelectedTemplateName for the title and the save file name.
        /// </summary>
        private AnalysisTermSettingTemplateCollectionList m_analysisTermSettingCollectionList;
        /// <summary>
        /// Rows currently selected in the grid, refilled in place by OnSelectionChanged; edits to
        /// the baseline-correction fields and ResetCommand act on all of them.
        /// </summary>
        private List<BaselineCorrectionDataPresenter> m_cycleDataGridSelectedItems = new List<BaselineCorrectionDataPresenter>();

        /// <summary>
        /// Set by any criteria edit; cleared only by a successful save.
        /// </summary>
        private bool m_isAnalysisCriteriaApplyButtonEnabled;
        /// <summary>
        /// Set by the row handler on a WellIdentifier change; cleared by a successful save.
        /// </summary>
        private bool m_isApplyButtonEnabled;
        /// <summary>
        /// Values of the two baseline-correction numeric fields. They are not part of the working
        /// settings and are only pushed into selected rows.
        /// </summary>
        private int m_baselineCorrectionStartCycle;
        private int m_baselineCorrectionEndCycle;

        /// <summary>
        /// Grid source; after Initialize it is the same collection as
        /// m_baselineCorrectionDataPresenter.
        /// </summary>
        private ObservableCollection<BaselineCorrectionDataPresenter> m_cycleSource;
        private BaselineCorrectionDataPresenter m_cycleDataGridSelectedItem;
        private bool m_isCycleNumericUpDownEnabled;
        /// <summary>
        /// Guard set while the fields are loaded from a selected row, so the field setters do not
        /// write back into the selected rows.
        /// </summary>
        private bool m_isSelectionChanged;
        private ObservableCollection<BaselineCorrectionDataPresenter> m_baselineCorrectionDataPresenter;
        private RelayCommand m_resetCommand;
        /// <summary>
        /// Same guard during ResetCommand, whose rows have already been set before the fields are
        /// updated.
        /// </summary>
        private bool m_isResetTriggered;

        /// <summary>
        /// Resolved from the service locator; supplies the template list, the selected template,
        /// the save path and the serializer.
        /// </summary>
        private IAnalysisTermSettingManager m_analysisTermSettingManager;
        #endregion Private Variables

        #region Public Constructor/Destructor
        /// <summary>
        /// Default Constructor which will be called when the object for this class is created
        /// </summary>
        [ImportingConstructor]
        public AnalysisTermSettingViewModel()
        {
            // Dependencies come from the service locator rather than from constructor parameters,
            // which is why the importing constructor takes none.
            m_analysisTermSettingManager = ServiceLocator.Current.GetInstance<IAnalysisTermSettingManager>();
            m_analysisTermSettingCollectionList = m_analysisTermSettingManager.AnalysisCollectionList;

            // Get the latest loaded analysis term setting template; with none chosen the screen
            // starts from the default settings.
            m_masterCopyAnalysisTermSetting = m_analysisTermSettingManager.SelectedAnalysisCriteriaTemplate ?? new PreSetAnalysisTermSettings();
            // Here, we don't use the reference directly, instead we work on a copy of it.
            m_analysisTermSetting = m_masterCopyAnalysisTermSetting.DeepCopy();
            // Built once here; later changes to the manager's template selection do not update
            // this title.
            SelectedSet = string.Format("{0} ({1} {2})", LocalizationManager.AnalysisTermSettings, LocalizationManager.SelectedTemplateMsg, m_analysisTermSettingCollectionList.SelectedTemplateName);
            
            // Saves from this instance always go to this name, even if the manager's selected
            // template changes later.
            m_tempTemplateXMLName = string.Format("{0}.xml", m_analysisTermSettingCollectionList.SelectedTemplateName);

            
            // set the start and end cycle values
            m_thresholdFluorescenceStartCycle = m_analysisTermSetting.BackgroundThresholdStartCycle;
            m_thresholdFluorescenceEndCycle = m_analysisTermSetting.BackgroundThresholdEndCycle;

            m_sigmaMultiplier = m_analysisTermSetting.SigmaMultiplier;

            // Fields are assigned directly instead of through the setters, so loading raises no
            // notifications and does not enable apply; a stored threshold start above its end is
            // kept as stored.
            if (m_analysisTermSetting.UseBaseline)
            {
                m_baselineOn = true;
                m_baselineOff = false;
            }
            else
            {
                m_baselineOn = false;
                m_baselineOff = true;
            }

            if (m_analysisTermSetting.UseSmoothing)
            {
                m_smoothingOn = true;
                m_smoothingOff = false;
            }
            else
            {
                m_smoothingOn = false;
                m_smoothingOff = true;
            }

            if (m_analysisTermSetting.UseReplicates)
            {
                m_useReplicates = true;
                m_notUseReplicates = false;
            }
            else
            {
                m_useReplicates = false;
                m_notUseReplicates = true;
            }

            if (m_analysisTermSetting.SmoothingSavitzkyGolay)
            {
                m_SavitzkyGolayOn = true;
                m_SavitzkyGolayOff = false;
            }
            else
            {
                m_SavitzkyGolayOn = false;
                m_SavitzkyGolayOff = true;
            }
            // match default smoothPoints field with xml value
            if (m_analysisTermSetting.SavitzkyGolaySmoothingPoint == 5)
            {
                // Stored counts of 5, 7 and 11 map to their enum members; every other stored value
                // yields NinePoints.
                m_smoothingPointsValue = SavitskyGolayFilter.FivePoints;
            }
            else if (m_analysisTermSetting.SavitzkyGolaySmoothingPoint == 7)
            {
                m_smoothingPointsValue = SavitskyGolayFilter.SevenPoints;
            }
            else if (m_analysisTermSetting.SavitzkyGolaySmoothingPoint == 11)
            {
                m_smoothingPointsValue = SavitskyGolayFilter.ElevenPoints;
            }
            else
            {
                m_smoothingPointsValue = SavitskyGolayFilter.NinePoints;
                // A stored count such as 13 is not 5, 7 or 11 and does not equal the default
                // constant, so it is overwritten with
                // CommonConstants.DefaultSavitzkyGolayFilterPoints, logged to the temp log, and
                // saved immediately.
                if (m_analysisTermSetting.SavitzkyGolaySmoothingPoint != CommonConstants.DefaultSavitzkyGolayFilterPoints)
                {
                    m_analysisTermSetting.SavitzkyGolaySmoothingPoint = CommonConstants.DefaultSavitzkyGolayFilterPoints;
                    LogErrorMessage("Invalid SavitzkyGolay Smoothing Point. SavitzkyGolay Smoothing Point is set to default value 9.", "AnalysisTermSettingViewModel()");
                    // Runs during construction, before the grid rows exist: it serializes the
                    // corrected working copy, clears both apply flags and gives the manager a copy
                    // as its selected template.
                    SaveAnalysisSettingToCurrentTemplate();
                }
            }

            // Created empty here; Initialize fills it with the grid rows.
            m_baselineCorrectionDataPresenter = new ObservableCollection<BaselineCorrectionDataPresenter>();

            // Runs last because the rows it builds take the working copy, which the steps above
            // may have corrected.
            Initialize();
        }
        #endregion Public Constructor/Destructor

        #region Public Bindable Properties


        /// <summary>
        /// Assigned in Initialize; runs ResetAnalysisCriteriaSetting.
        /// </summary>
        public ICommand ResetAnalysisCriteriaButtonCommand { get; private set; }
        public RelayCommand CycleDataGridSelectionChangedCommand{ get; private set; }

        /// <summary>
        /// Created on first read and cached in CycleDataGridSelectionChangedCommand; the command
        /// parameter is handed to OnSelectionChanged as the grid's selected items.
        /// </summary>
        public RelayCommand CycleDataGridSelectionChanged
        {
            get
            {
                if (CycleDataGridSelectionChangedCommand == null )
                {
                    CycleDataGridSelectionChangedCommand = new RelayCommand(OnSelectionChanged);
                }
                return CycleDataGridSelectionChangedCommand;
            }
        }

        /// <summary>
        /// Created on first read; restores the default baseline-correction range on every selected
        /// row.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                if (m_resetCommand == null)
                {
                    m_resetCommand = new RelayCommand((p) => { ResetSelectedBaselineCorrectionCycleData(); });
                }
                return m_resetCommand;
            }
        }

        /// <summary>
        /// Provides ShowErrmessage property for the UI to use for displaying 
        /// messages in the author window alert box
        /// </summary>
        public Action<string> ShowErrorMessageAction { get; set; }

        public string SelectedSet
        {
            get
            {
                return m_selectedSet;
            }
            set
            {
                if (m_selectedSet == value)
                {
                    return;
                }
                m_selectedSet = value;
                RaisePropertyChanged(() => SelectedSet);
            }
        }

        /// <summary>
        /// Tracks only the radio state; the replicate flag in the working settings is written by
        /// UseReplicates.
        /// </summary>
        public bool NotUseReplicates
        {
            get
            {
                return m_notUseReplicates;
            }
            set
            {
                // Any change enables apply, and the equality check that follows makes a same-value
                // assignment do nothing else; several setters below follow this pattern.
                if (m_notUseReplicates != value)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }
                if (m_notUseReplicates == value)
                {
                    return;
                }
                m_notUseReplicates = value;
                RaisePropertyChanged(() => NotUseReplicates);
            }
        }

        public bool UseReplicates
        {
            get
            {
                return m_useReplicates;
            }
            set
            {
                if (m_useReplicates != value)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }

                if (m_useReplicates == value)
                {
                    return;
                }
                m_useReplicates = value;
                m_analysisTermSetting.UseReplicates = value;
                RaisePropertyChanged(() => UseReplicates);
            }
        }

        public bool BaselineOn
        {
            get
            {
                return m_baselineOn;
            }
            set
            {

                if (m_baselineOn == value)
                {
                    return;
                }

                IsAnalysisCriteriaApplyButtonEnabled = true;

                m_baselineOn = value;
                // Only this side of the baseline pair writes UseBaseline in the working settings.
                m_analysisTermSetting.UseBaseline = value;
                RaisePropertyChanged(() => BaselineOn);
            }
        }

        public bool BaselineOff
        {
            get
            {
                return m_baselineOff;
            }
            set
            {
                if (m_baselineOff == value)
                {
                    return;
                }

                IsAnalysisCriteriaApplyButtonEnabled = true;

                m_baselineOff = value;
                RaisePropertyChanged(() => BaselineOff);
            }
        }

        public bool SmoothingOn
        {
            get
            {
                return m_smoothingOn;
            }
            set
            {
                if (m_smoothingOn != value)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }

                if (m_smoothingOn == value)
                {
                    return;
                }

                m_smoothingOn = value;
                m_analysisTermSetting.UseSmoothing = value;
                RaisePropertyChanged(() => SmoothingOn);
            }
        }

        public bool SmoothingOff
        {
            get
            {
                return m_smoothingOff;
            }
            set
            {
                if (m_smoothingOff != value)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }

                if (m_smoothingOff == value)
                {
                    return;
                }

                m_smoothingOff = value;
                RaisePropertyChanged(() => SmoothingOff);
            }
        }

        public bool SavitzkyGolayOn
        {
            get
            {
                return m_SavitzkyGolayOn;
            }
            set
            {
                if (m_SavitzkyGolayOn == value)
                {
                    return;
                }

                m_SavitzkyGolayOn = value;
                RaisePropertyChanged(() => SavitzkyGolayOn);

                // The guard only skips a redundant assignment, because the flag's own setter
                // already ignores equal values.
                if (!IsAnalysisCriteriaApplyButtonEnabled)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }

                m_analysisTermSetting.SmoothingSavitzkyGolay = value;

                // if Savitzky-Golay is switched on, then hard-set the smooth points to 9
                if (value == true)
                {
                    // Goes through the SmoothingPointsValue setter, so the working settings' point
                    // count changes too; turning Savitzky-Golay off leaves the point count
                    // unchanged.
                    SmoothingPointsValue = SavitskyGolayFilter.NinePoints;
                }
            }
        }

        public bool SavitzkyGolayOff
        {
            get
            {
                return m_SavitzkyGolayOff;
            }
            set
            {

                if (m_SavitzkyGolayOff == value)
                {
                    return;
                }

                m_SavitzkyGolayOff = value;
                RaisePropertyChanged(() => SavitzkyGolayOff);

                if (!IsAnalysisCriteriaApplyButtonEnabled)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }
            }
        }

        /// <summary>
        /// Moving start above end drags end up with it. For example, with start 5 and end 9,
        /// setting start to 12 makes end 12 as well; end is written to the field and working
        /// settings directly, without running the end setter.
        /// </summary>
        public int ThresholdFluorescenceStartCycle
        {
            get
            {
                return m_thresholdFluorescenceStartCycle;
            }
            set
            {
                if (m_thresholdFluorescenceStartCycle == value)
                {
                    return;
                }

                if (m_thresholdFluorescenceStartCycle != value)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }
                m_thresholdFluorescenceStartCycle = value;
                m_analysisTermSetting.BackgroundThresholdStartCycle = value;
                // Both limits are fixed values, so these notifications only make bound controls
                // re-read their limits.
                RaisePropertyChanged(() => MinCycleValue);
                RaisePropertyChanged(() => MaxCycleValue);
                RaisePropertyChanged(() => ThresholdFluorescenceStartCycle);
                if (ThresholdFluorescenceEndCycle < ThresholdFluorescenceStartCycle)
                {
                    m_thresholdFluorescenceEndCycle = m_thresholdFluorescenceStartCycle;
                    m_analysisTermSetting.BackgroundThresholdEndCycle = m_thresholdFluorescenceEndCycle;
                    RaisePropertyChanged(() => ThresholdFluorescenceEndCycle);

                }
            }
        }

        /// <summary>
        /// Returns the Minimum Value allowed for threshold Start and End cycles
        /// </summary>
        public int MinCycleValue
        {
            get
            {
                // Evaluates to 1, because MaxCycleValue is 255.
                return System.Math.Min(MaxCycleValue, 1);
            }
        }

        /// <summary>
        /// Returns the Maximum Value allowed for threshold Start and End cycles
        /// </summary>
        public int MaxCycleValue
        {
            get
            {
                return MAX_AMPLIFICATION_CYCLE;
            }
        }

        /// <summary>
        /// Setting end below start drags start down with it. For example, with start 5, setting end
        /// to 3 makes start 3, written directly without running the start setter.
        /// </summary>
        public int ThresholdFluorescenceEndCycle
        {
            get
            {
                return m_thresholdFluorescenceEndCycle;
            }
            set
            {
                if (m_thresholdFluorescenceEndCycle == value)
                {
                    return;
                }
                if (m_thresholdFluorescenceEndCycle != value)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }
                m_thresholdFluorescenceEndCycle = value;
                RaisePropertyChanged(() => MinCycleValue);
                RaisePropertyChanged(() => MaxCycleValue);
                RaisePropertyChanged(() => ThresholdFluorescenceEndCycle);
                m_analysisTermSetting.BackgroundThresholdEndCycle = value;
                if (ThresholdFluorescenceEndCycle < ThresholdFluorescenceStartCycle)
                {
                    m_thresholdFluorescenceStartCycle = m_thresholdFluorescenceEndCycle;
                    m_analysisTermSetting.BackgroundThresholdStartCycle = m_thresholdFluorescenceStartCycle;
                    RaisePropertyChanged(() => ThresholdFluorescenceStartCycle);
                }

            }
        }

        /// <summary>
        /// Uses exact double equality, so any different value, however small the step, enables
        /// apply.
        /// </summary>
        public double SigmaMultiplier
        {
            get
            {
                return m_sigmaMultiplier;
            }
            set
            {
                if (m_sigmaMultiplier != value)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }

                if (m_sigmaMultiplier == value)
                {
                    return;
                }

                m_sigmaMultiplier = value;
                m_analysisTermSetting.SigmaMultiplier = value;
                RaisePropertyChanged(() => SigmaMultiplier);
            }
        }

        /// <summary>
        /// The enum value cast to int is stored as the working settings' point count. The apply
        /// flag is raised even when that count already matches.
        /// </summary>
        public SavitskyGolayFilter SmoothingPointsValue
        {
            get
            {
                return m_smoothingPointsValue;
            }
            set
            {
                if (m_smoothingPointsValue == value)
                {
                    return;
                }
                m_smoothingPointsValue = value;
                RaisePropertyChanged(() => SmoothingPointsValue);

                if (!IsAnalysisCriteriaApplyButtonEnabled)
                {
                    IsAnalysisCriteriaApplyButtonEnabled = true;
                }

                int sgPoint = (int)value;
                if (m_analysisTermSetting.SavitzkyGolaySmoothingPoint != sgPoint)
                {
                    m_analysisTermSetting.SavitzkyGolaySmoothingPoint = sgPoint;
                }
            }
        }

        /// <summary>
        /// Unless a selection load or reset is in progress, a new start is written to every
        /// selected row and the end field is raised to at least the start. Example: with start 3
        /// and end 15, setting start to 20 gives each selected row start 20 and end max(its end,
        /// 20), and the end field becomes 20.
        /// </summary>
        public int BaselineCorrectionStartCycle
        {
            get
            {
                return m_baselineCorrectionStartCycle;
            }
            set
            {
                if (m_baselineCorrectionStartCycle == value)
                {
                    return;
                }
                m_baselineCorrectionStartCycle = value;
                RaisePropertyChanged(() => BaselineCorrectionStartCycle);


                
                if (!m_isResetTriggered && !m_isSelectionChanged)
                {
                    UpdateBaselineCorrectionCycleDataSource(BaselineCorrectionCycle.StartCycle);
                    // The field is written directly so that the end setter does not run and push
                    // to the rows a second time.
                    m_baselineCorrectionEndCycle = System.Math.Max(m_baselineCorrectionEndCycle, m_baselineCorrectionStartCycle);
                    RaisePropertyChanged(() => BaselineCorrectionEndCycle);
                }

            }
        }
        /// <summary>
        /// Mirrors the start setter. Example: with start 3, setting end to 2 gives each selected
        /// row end 2 and start min(its start, 2), and the start field becomes 2.
        /// </summary>
        public int BaselineCorrectionEndCycle
        {
            get
            {
                return m_baselineCorrectionEndCycle;
            }
            set
            {
                if (m_baselineCorrectionEndCycle == value)
                {
                    return;
                }
                m_baselineCorrectionEndCycle = value;
                RaisePropertyChanged(() => BaselineCorrectionEndCycle);

                if (!m_isResetTriggered && !m_isSelectionChanged)
                {
                    UpdateBaselineCorrectionCycleDataSource(BaselineCorrectionCycle.EndCycle);
                    m_baselineCorrectionStartCycle = System.Math.Min(m_baselineCorrectionStartCycle, m_baselineCorrectionEndCycle);
                    RaisePropertyChanged(() => BaselineCorrectionStartCycle);



                }
            }
        }

        public BaselineCorrectionDataPresenter CycleDataGridSelectedItem
        {
            get
            {
                return m_cycleDataGridSelectedItem;
            }
            set
            {
                // The value is assigned without an equality check. A non-null item's cycles are
                // shown under the selection sync flag, so no row in CycleDataGridSelectedItems
                // changes.
                m_cycleDataGridSelectedItem = value;
                RaisePropertyChanged(() => CycleDataGridSelectedItem);
                var selection = m_cycleDataGridSelectedItem;
                // A null selection leaves the numeric fields showing their previous values.
                if (selection != null)
                {
                    m_isSelectionChanged = true;
                    BaselineCorrectionStartCycle = selection.StartCycle;
                    BaselineCorrectionEndCycle = selection.EndCycle;
                    m_isSelectionChanged = false;
                }
            }
        }

        /// <summary>
        /// Compares references, so assigning the same list raises nothing. OnSelectionChanged
        /// changes this list in place, so selection changes never raise this notification.
        /// </summary>
        public List<BaselineCorrectionDataPresenter> CycleDataGridSelectedItems
        {
            get
            {
                return m_cycleDataGridSelectedItems;
            }
            set
            {
                if (m_cycleDataGridSelectedItems == value)
                {
                    return;
                }
                m_cycleDataGridSelectedItems = value;
                RaisePropertyChanged(() => CycleDataGridSelectedItems);
            }
        }
        public ObservableCollection<BaselineCorrectionDataPresenter> CycleDataSource
        {
            get
            {
                return m_cycleSource;
            }
            set
            {
                if (m_cycleSource == value)
                {
                    return;
                }
                m_cycleSource = value; 
                RaisePropertyChanged(() => CycleDataSource);
            }
        }

        /// <summary>
        /// Enabled by the row handler and cleared by a save; Initialize sets its field to false
        /// directly, without a notification.
        /// </summary>
        public bool IsApplyButtonEnabled
        {
            get
            {
                return m_isApplyButtonEnabled;
            }
            set
            {
                if (m_isApplyButtonEnabled == value)
                {
                    return;
                }
                m_isApplyButtonEnabled = value;
                RaisePropertyChanged(()=>IsApplyButtonEnabled);
            }
        }

        /// <summary>
        /// Set by the criteria setters and cleared only by SaveAnalysisSettingToCurrentTemplate.
        /// </summary>
        public bool IsAnalysisCriteriaApplyButtonEnabled
        {
            get
            {
                return m_isAnalysisCriteriaApplyButtonEnabled;
            }
            set
            {
                if (m_isAnalysisCriteriaApplyButtonEnabled == value)
                {
                    return;
                }
                m_isAnalysisCriteriaApplyButtonEnabled = value;
                RaisePropertyChanged(()=>IsAnalysisCriteriaApplyButtonEnabled);
            }
        }

        /// <summary>
        /// Enabled by OnSelectionChanged when at least one row is selected and disabled when the
        /// selection is empty.
        /// </summary>
        public bool IsCycleNumericUpDownEnabled
        {
            get
            {
                return m_isCycleNumericUpDownEnabled;
            }
            set
            {
                if (value == m_isCycleNumericUpDownEnabled)
                {
                    return;
                }

                m_isCycleNumericUpDownEnabled = value;
                RaisePropertyChanged(()=>IsCycleNumericUpDownEnabled);
            }
        }
        #endregion Public Bindable Properties

        #region Private Methods

        /// <summary>
        /// Applies the numeric field that changed to each selected row, then adjusts that row's
        /// other bound so start never exceeds end; the cycle argument says which field leads. An
        /// exception is logged and swallowed, and rows updated before it keep their new values.
        /// </summary>
        private void UpdateBaselineCorrectionCycleDataSource(BaselineCorrectionCycle cycle)
        {
            try
            {
                if (CycleDataGridSelectedItems != null)
                {
                    foreach (var presenter in CycleDataGridSelectedItems)
                    {
                        if (cycle == BaselineCorrectionCycle.StartCycle)
                        {
                            presenter.StartCycle = BaselineCorrectionStartCycle;
                            presenter.EndCycle = System.Math.Max(presenter.EndCycle, presenter.StartCycle);
                        }
                        else
                        {
                            presenter.EndCycle = BaselineCorrectionEndCycle;
                            presenter.StartCycle = System.Math.Min(presenter.StartCycle, presenter.EndCycle);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
            }
        }

        /// <summary>
        /// Writes the default 3 and 15 to every selected row, then loads the same values into the
        /// fields under m_isResetTriggered so their setters do not rewrite the rows. With no rows
        /// selected, the fields keep their values.
        /// </summary>
        private void ResetSelectedBaselineCorrectionCycleData()
        {
            try
            {
                if (CycleDataGridSelectedItems != null)
                {
                    foreach (var presenter in CycleDataGridSelectedItems)
                    {
                        presenter.StartCycle = DEFAULT_BASELINE_START_CYCLE;
                        presenter.EndCycle = DEFAULT_BASELINE_END_CYCLE;
                    }
                    if (CycleDataGridSelectedItems.Count > 0)
                    {
                        m_isResetTriggered = true;
                        BaselineCorrectionStartCycle = DEFAULT_BASELINE_START_CYCLE;
                        BaselineCorrectionEndCycle = DEFAULT_BASELINE_END_CYCLE;
                        m_isResetTriggered = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
            }
        }
        #endregion Private Methods
        /// <summary>
        /// Saves the analysis term setting changes to the user's session copy
        /// </summary>
        public void SaveAnalysisSettingToCurrentTemplate()
        {
            // Serializes the working copy to the manager's AnalysisTermSettingFullPath under the
            // fixed file name. It then clears both apply flags and gives the manager a deep copy,
            // so later edits here reach the manager only on the next save. If serializing throws,
            // the flags and the manager's template stay as they were, and the error is logged and
            // also shown when ShowErrorMessageAction is set.
            try
            {
                m_analysisTermSettingManager.SerializeFile(m_analysisTermSettingManager.AnalysisTermSettingFullPath, m_tempTemplateXMLName, m_analysisTermSetting);
                
                IsApplyButtonEnabled = false;
                IsAnalysisCriteriaApplyButtonEnabled = false;
                m_analysisTermSettingManager.SelectedAnalysisCriteriaTemplate = m_analysisTermSetting.DeepCopy();
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                if (ShowErrorMessageAction != null)
                {
                    ShowErrorMessageAction(LocalizationManager.ExceptionMsgOnSavingAnalysisTemplate);
                }
            }
        }

        /// <summary>
        /// Goes through the public setters, so each value that differs enables apply and is written
        /// to the working settings where that setter does so. Threshold start is set before end, so
        /// an old range of 1 to 2 passes through 5 to 5 before becoming 5 to 9.
        /// </summary>
        public void ResetAnalysisCriteriaSetting()
        {
            ThresholdFluorescenceStartCycle = DEFAULT_THRESHOLD_START_CYCLE;
            ThresholdFluorescenceEndCycle = DEFAULT_THRESHOLD_END_CYCLE;
            SigmaMultiplier = DEFAULT_SIGMA_MULTIPLIER;
            SavitzkyGolayOn = DEFAULT_SAVITZKY_GOLAY;
            // Turning Savitzky-Golay on in the line above already forces NinePoints, so this
            // assignment normally changes nothing.
            SmoothingPointsValue = DEFAULT_SAVITZKY_POINT;
            NotUseReplicates = DEFAULT_NOT_USE_REPLICATES;
            UseReplicates = DEFAULT_USE_REPLICATES;
            SmoothingOn = DEFAULT_SMOOTHING;
            BaselineOff = DEFAULT_DISABLE_BASELINE;
        }

        #region private methods


        /// <summary>
        /// Initializes the data in this object
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Initialize the page data
                GeneratePresentationData();

                // By default, the button must be disabled!!!
                m_isApplyButtonEnabled = false;

                // The grid binds to the same collection object that CleanUp later detaches from.
                CycleDataSource = m_baselineCorrectionDataPresenter;

                // Handlers are attached only after the rows are labelled, so the WellIdentifier
                // values assigned in GeneratePresentationData do not enable apply.
                foreach (BaselineCorrectionDataPresenter it in m_baselineCorrectionDataPresenter)
                {
                    it.PropertyChanged += BaselineCorrectionDataPresenter_PropertyChanged;
                }

                // Set through the setters with no guard flag; no rows are selected yet, so the
                // push to selected rows changes nothing.
                BaselineCorrectionStartCycle = DEFAULT_BASELINE_START_CYCLE;
                BaselineCorrectionEndCycle = DEFAULT_BASELINE_END_CYCLE;

                ResetAnalysisCriteriaButtonCommand = new RelayCommand(n => ResetAnalysisCriteriaSetting());
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
            }
        }

        /// <summary>
        /// Builds 96 × 6 = 576 rows, each given the working settings, the two loop indices and the
        /// 255-cycle limit. It then labels them so that six consecutive rows share a label, the
        /// number rises every six rows, and every 72 rows the letter advances and the number
        /// restarts at 1. Trace: rows 0–5 are A1, 66–71 are A12, 72–77 are B1, and 570–575 are H12.
        /// </summary>
        private void GeneratePresentationData()
        {
            try
            {
                BaselineCorrectionDataPresenter baseImportPresenter;

                for (int plateIndex = 0; plateIndex < 96; plateIndex++)
                {
                    for (int wellIndex = 0; wellIndex < 6; wellIndex++)
                    {
                        baseImportPresenter = new BaselineCorrectionDataPresenter(m_analysisTermSetting, plateIndex, wellIndex, MAX_AMPLIFICATION_CYCLE);
                        m_baselineCorrectionDataPresenter.Add(baseImportPresenter);
                    }
                }
                int sampleCounter = 0, wellSampleCount = 0, wellIdentifier = 1, dyeCount = 1;
                for (int i = 0; i < m_baselineCorrectionDataPresenter.Count; i++)
                {
                    m_baselineCorrectionDataPresenter[i].WellIdentifier = string.Format("{0}{1}", ConvertWellIndexToWellID(dyeCount, true), wellIdentifier);
                    sampleCounter++;
                    wellSampleCount++;
                    if (wellSampleCount == 6)
                    {
                        wellSampleCount = 0;
                        wellIdentifier++;
                    }
                    // At the 72nd row the check above has just raised the number to 13; resetting
                    // it to 1 here starts the next letter at 1.
                    if (sampleCounter == 72)
                    {

                        sampleCounter = 0;
                        dyeCount++;
                        wellIdentifier = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
            }
        }

        /// <summary>
        /// Convert the wellIndex to wellID
        /// </summary>
        /// <param name="number"></param>
        /// <param name="isCaps"></param>
        /// <returns></returns>
        private string ConvertWellIndexToWellID(int number, bool isCaps)
        {
            // ASCII arithmetic: 65 is 'A' and 97 is 'a', so number 1 gives A and 8 gives H. The
            // number is 1-based and is not range-checked.
            char c = (char)((isCaps ? 65 : 97) + (number - 1));
            return c.ToString();
        }

        /// <summary>
        /// Fires when a row selection changed event happens
        /// </summary>
        /// <param name="o"></param>
        private void OnSelectionChanged(object o)
        {
            // Cleared and refilled in place, so the CycleDataGridSelectedItems reference stays the
            // same.
            m_cycleDataGridSelectedItems.Clear();
            var list = o as System.Collections.IList;
            foreach (BaselineCorrectionDataPresenter item in list)
            {
                m_cycleDataGridSelectedItems.Add(item);
            }

            if (m_cycleDataGridSelectedItems.Count > 0)
            {
                IsCycleNumericUpDownEnabled = true;
                // The first selected row's range is loaded into the fields under
                // m_isSelectionChanged, so the other selected rows keep their own ranges until a
                // field is edited.
                m_isSelectionChanged = true;
                BaselineCorrectionStartCycle = m_cycleDataGridSelectedItems[0].StartCycle;
                BaselineCorrectionEndCycle = m_cycleDataGridSelectedItems[0].EndCycle;
                m_isSelectionChanged = false;
            }
            else
            {
                // Disables editing but leaves the fields showing their last values.
                IsCycleNumericUpDownEnabled = false;
            }
            list = null;
            
        }
        /// <summary>
        /// Helper function to log errors
        /// (Use the ToTemp version because exceptions may occur while logging to the default log)
        /// </summary>
        /// <param name="errorLogMessage"></param>
        /// <param name="errorMethodName"></param>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            // Message format is file name, method name, then the text.
            Logger.LogToTemp(string.Format("{0} - {1}: {2}", ANALYSIS_TERM_SETTING_VIEW_MODEL_CS, errorMethodName, errorLogMessage));
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The event handler when changing the analysis target cycle values or Baseline Correction cycle values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaselineCorrectionDataPresenter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a WellIdentifier change enables the general apply button. A row's cycle
            // setters raise it with every edit.
            if (!IsApplyButtonEnabled && e.PropertyName == "WellIdentifier")
            {
                IsApplyButtonEnabled = true;
            }
                
        }
        #endregion Event Handlers
        
        /// <summary>
        /// Try to release references
        /// </summary>
        public void CleanUp()
        {
            // Unregister event
            if (m_baselineCorrectionDataPresenter != null)
            {
                // Detaches the row handler so that the rows' PropertyChanged events no longer hold
                // references to this object.
                foreach (var baselineCorrectionDataPresenter in m_baselineCorrectionDataPresenter)
                {
                    baselineCorrectionDataPresenter.PropertyChanged -= BaselineCorrectionDataPresenter_PropertyChanged;
                }
            }
            // Setting the property raises a notification, so bound views drop the grid source.
            CycleDataSource = null;
            m_baselineCorrectionDataPresenter = null;
            m_cycleSource = null;
            m_analysisTermSettingCollectionList = null;
        }
    }


}
