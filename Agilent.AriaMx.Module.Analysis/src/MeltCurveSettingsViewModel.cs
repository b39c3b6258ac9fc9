/*
 * Backs the melt-curve settings panel. It mirrors a MeltCurveAnalysisSettingData object into
 * bindable properties and writes each user edit back into it. In compliance mode it adds
 * audit-trail entries, and it announces changes by publishing MeltCurveSettingsChangedEvent
 * through the Prism event aggregator. Initialize builds the data object from the analysis model's
 * screen settings, hooks the melt-curve result, chart setting and term settings, and loads the
 * stored values through the setters with auditing off. PropertyChanged handlers on the data
 * object, the chart setting with its first axis, and the term settings keep both sides in step,
 * and inequality checks in the setters stop written-back values from looping. Key-filtered
 * aggregator subscriptions drive re-initialization, peak-height limits and HRM run-state updates,
 * and UnsubscribeEventAggregatorEvents and UnsubscribeEvents release them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis.Results.Model;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Math.Math;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// The Melt Curve settings ViewModel base class
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class MeltCurveSettingsViewModel : MultiExperimentsPlotsControlViewModel
    {
        /// <summary>
        /// Resolved from the service locator as a field initializer, so the lookup happens when the
        /// instance is created, before the constructor body runs.
        /// </summary>
        private IAnalysisTermSettingManager m_analysisTermSettingManager = ServiceLocator.Current.GetInstance<IAnalysisTermSettingManager>();
        private AnalysisTerm m_selectedFluorescenceTerm;
        /// <summary>
        /// Melt-curve chart setting for the current analysis mode and plate or target. Its own
        /// PropertyChanged and that of its first axis both go to ChartSetting_PropertyChanged, and
        /// both handlers are detached before the field is replaced or cleared.
        /// </summary>
        private ChartSetting m_chartSetting;
        /// <summary>
        /// Term settings of the analysis model. Its DissociationTerm is kept equal to
        /// SelectedFluorescenceTerm in both directions: the setter writes it, and
        /// TermSettings_PropertyChanged reads it back.
        /// </summary>
        private AnalysisTermSettings m_termSettings;
        /// <summary>
        /// Holds one AnalysisTermData per selectable term, each with
        /// AnalysisTermData_PropertyChanged attached. The handlers are detached before the
        /// collection is cleared or rebuilt.
        /// </summary>
        private ObservableCollection<AnalysisTermData> m_fluorescenceTermDataCollection;
        private bool m_isApplySmoothing;
        /// <summary>
        /// Kept as the negation of m_isApplySmoothing by the IsApplySmoothing setter, so views can
        /// bind to the off state directly.
        /// </summary>
        private bool m_applySmoothingOff;
        private bool m_isShowMeltingTemperatureControls;
        private bool m_isShowProductMeltingTemperature;
        private bool m_isEnableMinPeakHeight;
        /// <summary>
        /// Kept as the negation of m_isEnableMinPeakHeight by the IsEnableMinPeakHeight setter and
        /// by UpdateAnalysisSettingsData.
        /// </summary>
        private bool m_disableMinPeakHeight;
        private SavitskyGolayFilter m_smoothingPointsValue;
        private bool m_isNormalizationNone;
        private bool m_isNormalizationMinMax;
        /// <summary>
        /// Holds either "None" or "Min/Max"; UpdateAnalysisSettingsData rewrites a stored
        /// "Endpoint" to "Min/Max" before it reaches this field.
        /// </summary>
        private string m_NormalizationType;
        /// <summary>
        /// Lower limit, upper limit and step of the minimum-peak-height control. The limits arrive
        /// through SetMinPeakHeightControlValues, and the step follows NormalizationType.
        /// </summary>
        private double m_minProductNumberMin;
        private double m_minProductNumberMax;
        private double m_minProductNumberChange;
        /// <summary>
        /// Value shown in the minimum-peak-height control. The two fields below keep separate
        /// copies for the -R and -Rn terms, and the MinPeakHeight setter routes each edit to one of
        /// them.
        /// </summary>
        private double m_minPeakHeight;
        private double m_minPeakHeightR;
        private double m_minPeakHeightMinusRn;
        private int m_maxNumberOfTmProducts;
        /// <summary>
        /// Chosen lower and upper ends of the temperature range, then the allowed bounds for each
        /// of them. Setting one end moves the bound of the other to it plus or minus 0.1.
        /// </summary>
        private double m_minTemperatureRangeValue;
        private double m_maxTemperatureRangeValue;
        private double m_minTemperatureRangeMin;
        private double m_minTemperatureRangeMax;
        private double m_maxTemperatureRangeMin;
        private double m_maxTemperatureRangeMax;
        private bool m_isExperimentConfigurationEnabled;
        private bool m_showRawDerivativeSettings;
        /// <summary>
        /// True when plate 0 has an HRM segment in its thermal profile and is not running; set by
        /// SetIsRunStateMeltSegment and read by IsEnabledRawDerivative.
        /// </summary>
        private bool m_isRunStateHRMMelt = false;

        /// <summary>
        /// Melt-curve result taken from the plate analysis in Initialize; its AnalysisResultChanged
        /// event is hooked there and unhooked in UnsubscribeEvents.
        /// </summary>
        private MeltCurveAnalysisResult m_meltCurveAnalysisResult;

        private bool m_isMoreSetting;
        /// <summary>
        /// While true, the setters add no audit entries. It is set around Initialize,
        /// SetMinPeakHeightControlValues and chart-driven range updates, so loaded and computed
        /// values are not recorded as user edits.
        /// </summary>
        private bool m_ignoreAuditTrail;

        /// <summary>
        /// While true, PublishMeltCurveSettingEvent publishes nothing. It is set only while
        /// ChartSetting_PropertyChanged pushes chart limits into the range properties.
        /// </summary>
        private bool m_isUpdatingTemperatureRange;

        /// <summary>
        /// One token per aggregator subscription made in InitializeAggregateEvents. Each token is
        /// unsubscribed and nulled in UnsubscribeEventAggregatorEvents.
        /// </summary>
        private SubscriptionToken m_updateMeltCurveChartMinProductNumberChangedToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken;
        private SubscriptionToken m_activePlotsChangedToken;
        private SubscriptionToken m_importInstrumentDataCompletedEventToken;
        private SubscriptionToken m_experimentRunStatusChangedToken;
        private SubscriptionToken m_HRMCalibrationDataChangedToken;
        private SubscriptionToken m_getMRUHCPFileListToken;
        private SubscriptionToken m_applyAnalysisCompleteToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeltCurveSettingsViewModel" /> class
        /// </summary>
        /// <param name="eventAggregator">an instance of PRISM event aggregator</param>
        /// <param name="service">an instance of experiment services</param>
        /// <param name="container">an instance of experiment container</param>
        [ImportingConstructor]
        public MeltCurveSettingsViewModel(IEventAggregator eventAggregator, IExperimentService service,
            IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Enabled has no other writer in this class, so every instance starts enabled.
            Enabled = true;
        }

        #region Public Properties and Commands

        /// <summary>
        /// Gets or sets a value indicating whether IsExperimentConfigurationEnabled
        /// </summary>
        public bool IsExperimentConfigurationEnabled
        {
            get
            {
                return m_isExperimentConfigurationEnabled;
            }
            set
            {
                // True only in Experiment analysis mode; AnalysisModeChanged writes it each time
                // the mode is applied.
                if (m_isExperimentConfigurationEnabled != value)
                {
                    m_isExperimentConfigurationEnabled = value;
                    RaisePropertyChanged(() => IsExperimentConfigurationEnabled);
                }
            }
        }
        /// <summary>
        /// Gets or Sets MeltCurveSettingData
        /// </summary>
        public MeltCurveAnalysisSettingData MeltCurveSettingData { get; set; }

        /// <summary>
        /// Gets the less mode command.
        /// </summary>
        public ICommand IsLessModeCommand { get; private set; }

        /// <summary>
        /// Gets reset command.
        /// </summary>
        public ICommand ResetCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsMore
        /// </summary>
        public bool IsMoreSetting
        {
            get
            {
                return m_isMoreSetting;
            }
            set
            {
                // The data object is written only on a real change, but the notification is raised
                // in both branches, so bound controls re-read the value even when it is set to
                // what it already was.
                if (m_isMoreSetting != value)
                {
                    m_isMoreSetting = value;
                    MeltCurveSettingData.IsMoreSetting = m_isMoreSetting;
                    RaisePropertyChanged(() => IsMoreSetting);
                }
                else
                {
                    RaisePropertyChanged(() => IsMoreSetting);
                }
            }
        }
        /// <summary>
        /// Gets or sets fluorescence term data collection.
        /// </summary>
        public ObservableCollection<AnalysisTermData> FluorescenceTermDataCollection
        {
            get
            {
                return m_fluorescenceTermDataCollection;
            }
            set
            {
                if (m_fluorescenceTermDataCollection != value)
                {
                    m_fluorescenceTermDataCollection = value;
                    RaisePropertyChanged(() => FluorescenceTermDataCollection);
                }
            }
        }

        /// <summary>
        /// Gets or sets value of SelectedFluorescenceTerm.
        /// </summary>
        public AnalysisTerm SelectedFluorescenceTerm
        {
            get
            {
                return m_selectedFluorescenceTerm;
            }
            set
            {
                if (m_selectedFluorescenceTerm != value)
                {
                    m_selectedFluorescenceTerm = value;

                    // The product melting temperature control applies only to the derivative
                    // terms: -R and -Rn show it, while R and Rn hide it.
                    IsShowProductMeltingTemperature = m_selectedFluorescenceTerm == AnalysisTerm.MinusR || m_selectedFluorescenceTerm == AnalysisTerm.MinusRn;
                    // Must come after the line above, because the label state is computed from
                    // IsShowProductMeltingTemperature together with the data object's
                    // IsMinPeakHeightEnabled.
                    UpdateIsShowValueLabel(MeltCurveSettingsProperty.EnableProductMeltingTemperatureControl);

                    // The field is already updated, so if this write makes
                    // TermSettings_PropertyChanged run, that handler sees the selection equal to
                    // the new term and returns at once.
                    if (m_termSettings != null && m_termSettings.DissociationTerm != value)
                    {
                        m_termSettings.DissociationTerm = value;
                    }

                    RaisePropertyChanged(() => SelectedFluorescenceTerm);

                    // Announces the term change under the current plate index, unless a
                    // chart-driven range update is in progress.
                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.FluorescenceTerm);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to apply smoothing.
        /// </summary>
        public bool IsApplySmoothing
        {
            get
            {
                return m_isApplySmoothing;
            }
            set
            {
                if (m_isApplySmoothing != value)
                {
                    m_isApplySmoothing = value;
                    // Smoothing cannot be on with no filter width; nine points (the default) are substituted when
                    // smoothing is switched on with points set to None.
                    if (m_isApplySmoothing && SmoothingPointsValue == SavitskyGolayFilter.None)
                    {
                        SmoothingPointsValue = SavitskyGolayFilter.NinePoints;
                    }

                    // The entry records only the new on or off state. It is skipped while
                    // m_ignoreAuditTrail is set, for example during Initialize.
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings,
                                                   AuditProperty.SmoothingOperation,
                                                   m_isApplySmoothing,
                                                   TwoStateMode.OnOff));
                    }

                    ApplySmoothingOff = !m_isApplySmoothing;
                    MeltCurveSettingData.IsApplySmoothing = m_isApplySmoothing;
                    RaisePropertyChanged(() => IsApplySmoothing);

                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.ApplySmoothing);
                }
                else
                {
                    // Resynchronizes the negated flag even when the value did not change, so a
                    // caller that set ApplySmoothingOff directly is pulled back in line.
                    ApplySmoothingOff = !m_isApplySmoothing;
                }
            }
        }

        /// <summary>
        /// Gets or sets applySmoothingOff status
        /// </summary>
        public bool ApplySmoothingOff
        {
            get
            {
                return m_applySmoothingOff;
            }
            set
            {
                if (m_applySmoothingOff != value)
                {
                    m_applySmoothingOff = value;
                    RaisePropertyChanged(() => ApplySmoothingOff);
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating smoothing item.
        /// </summary>
        public SavitskyGolayFilter SmoothingPointsValue
        {
            get
            {
                return m_smoothingPointsValue;
            }
            set
            {
                if (m_smoothingPointsValue != value)
                {
                    // The audit entry records the old and new filter settings as their integer
                    // enum values, and it is written before the field changes so the old value is
                    // still available.
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings,
                                                                        AuditPropertyType.Points,
                                                                        ((int)m_smoothingPointsValue).ToString(),
                                                                        ((int)value).ToString()));
                    }

                    m_smoothingPointsValue = value;
                    // Writes through to the data object. If that raises a SmoothingPoints change,
                    // the handler sets the same value back, and the inequality check above ends
                    // the round trip.
                    MeltCurveSettingData.SmoothingPoints = m_smoothingPointsValue;
                    RaisePropertyChanged(() => SmoothingPointsValue);

                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.SmoothingPoints);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether normalization is not set.
        /// </summary>
        public bool IsNormalizationNone
        {
            get
            {
                return m_isNormalizationNone;
            }
            set
            {
                if (m_isNormalizationNone != value)
                {
                    if (m_plateRunScreenSetModel != null
                        && m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.HRMCalibrationPlate)
                    {
                        // Custom HCP protocol can not select "None" radio button.
                        // Therefore pretend "None" is always selected
                        value = true;
                    }
                    // Only a true value writes NormalizationType. Setting the flag to false
                    // changes neither the type string nor the Min/Max flag.
                    m_isNormalizationNone = value;
                    if (m_isNormalizationNone)
                    {
                        NormalizationType = "None";
                    }
                    RaisePropertyChanged(() => IsNormalizationNone);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether criteria the normalization should
        /// be controlled by the Min/Max radio button.
        /// </summary>
        public bool IsNormalizationMinMax
        {
            get
            {
                return m_isNormalizationMinMax;
            }
            set
            {
                if (m_isNormalizationMinMax != value)
                {
                    if (m_plateRunScreenSetModel != null
                        && m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.HRMCalibrationPlate)
                    {
                        // Custom HPC protocol can not select "Min/Max" radio button.
                        // Therefore pretend "Min/Max" is always selected
                        value = false;
                    }
                    // As with IsNormalizationNone, only a true value writes NormalizationType.
                    m_isNormalizationMinMax = value;
                    if (m_isNormalizationMinMax)
                    {
                        NormalizationType = "Min/Max";
                    }
                    RaisePropertyChanged(() => IsNormalizationMinMax);
                }
            }
        }

        /// <summary>
        /// Gets or Sets the normalization type.
        /// </summary>
        public string NormalizationType
        {
            get
            {
                return m_NormalizationType;
            }
            set
            {
                if (m_NormalizationType != value)
                {
                    m_NormalizationType = value;

                    // The entry logs normalization as On for "Min/Max" and Off for anything else.
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings,
                                                    AuditProperty.Normalization,
                                                    NormalizationType == "Min/Max",
                                                    TwoStateMode.OnOff));
                    }

                    MeltCurveSettingData.Normalization = m_NormalizationType;

                    // The peak-height control steps by whole units without normalization and by
                    // hundredths with it. Switching to "Min/Max" sets MinProductNumberChange to
                    // 0.01, and switching back to "None" sets it to 1.
                    if (value == "None")
                    {
                        MinProductNumberChange = 1;
                    }
                    else
                    {
                        MinProductNumberChange = 0.01;
                    }
                    RaisePropertyChanged(() => NormalizationType);

                    // Published after the data object and the step are updated, so listeners read
                    // the new normalization.
                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.Normalization);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show product melting temperature.
        /// </summary>
        public bool IsShowProductMeltingTemperature
        {
            get
            {
                return m_isShowProductMeltingTemperature;
            }
            set
            {
                if (m_isShowProductMeltingTemperature != value)
                {
                    m_isShowProductMeltingTemperature = value;
                    RaisePropertyChanged(() => IsShowProductMeltingTemperature);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show minimum peak height and temperature range controls.
        /// </summary>
        public bool IsShowMeltingTemperatureControls
        {
            get
            {
                return m_isShowMeltingTemperatureControls;
            }
            set
            {
                if (m_isShowMeltingTemperatureControls != value)
                {
                    m_isShowMeltingTemperatureControls = value;
                    // The label state depends on this flag, so it is recomputed before the change
                    // notification goes out.
                    UpdateIsShowValueLabel(MeltCurveSettingsProperty.MeltingTemperatureControlsVisibility);
                    RaisePropertyChanged(() => IsShowMeltingTemperatureControls);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of minimum product number in minimum peak height control.
        /// </summary>
        public double MinProductNumberMinValue
        {
            get
            {
                return m_minProductNumberMin;
            }
            set
            {
                if (m_minProductNumberMin != value)
                {
                    // A NaN limit from the chart is stored as 0. This keeps the control's limits
                    // numeric; the same rule applies to the maximum and the step.
                    if (double.IsNaN(value))
                    {
                        value = 0;
                    }
                    m_minProductNumberMin = value;
                    RaisePropertyChanged(() => MinProductNumberMinValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of maximum product number in minimum peak height control.
        /// </summary>
        public double MinProductNumberMaxValue
        {
            get
            {
                return m_minProductNumberMax;
            }
            set
            {
                if (m_minProductNumberMax != value)
                {
                    if (double.IsNaN(value))
                    {
                        value = 0;
                    }
                    m_minProductNumberMax = value;
                    RaisePropertyChanged(() => MinProductNumberMaxValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the changed value in minimum peak height control.
        /// </summary>
        public double MinProductNumberChange
        {
            get
            {
                return m_minProductNumberChange;
            }
            set
            {
                if (m_minProductNumberChange != value)
                {
                    if (double.IsNaN(value))
                    {
                        value = 0;
                    }

                    m_minProductNumberChange = value;
                    RaisePropertyChanged(() => MinProductNumberChange);
                }
            }
        }

        /// <summary>
        /// Gets or sets value of MinPeakHeight.
        /// </summary>
        public double MinPeakHeight
        {
            get
            {
                return m_minPeakHeight;
            }
            set
            {
                if (m_minPeakHeight != value)
                {
                    // Audit entries for the minimum peak height are added only in compliance mode
                    // and only when auditing is not suspended.
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        // Compares the old value rounded to three places with the new one. For
                        // example, an old 0.1234 and a new 0.123 record nothing, while a new 0.124
                        // records 0.1234 to 0.124.
                        if (System.Math.Round(m_minPeakHeight, 3) != value)
                        {
                            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings,
                                                                        AuditPropertyType.MinPeakHeight,
                                                                        m_minPeakHeight.ToString(),
                                                                        value.ToString()));
                        }
                    }

                    m_minPeakHeight = value;
                    // The edit is stored per term only when minimum peak height is enabled and the
                    // term is -R or -Rn. Otherwise only the displayed field changes, and nothing
                    // is written or published.
                    if (IsEnableMinPeakHeight)
                    {
                        if (this.SelectedFluorescenceTerm == AnalysisTerm.MinusR)
                        {
                            MinPeakHeightR = value;
                        }
                        else if (this.SelectedFluorescenceTerm == AnalysisTerm.MinusRn)
                        {
                            MinPeakHeightRn = value;
                        }
                    }

                    RaisePropertyChanged(() => MinPeakHeight);
                }
                else {
                    // Notifies even when unchanged, so the bound control re-reads the value.
                    RaisePropertyChanged(() => MinPeakHeight);
                }
            }
        }

        /// <summary>
        ///  Gets or sets value of MinPeakHeightR.
        /// </summary>
        public double MinPeakHeightR
        {
            get
            {
                return m_minPeakHeightR;
            }
            set
            {
                if (m_minPeakHeightR != value)
                {
                    m_minPeakHeightR = value;
                    RaisePropertyChanged(() => MinPeakHeightR);  

                    // Writes the data object only when it differs; if the write raises a
                    // MinPeakHeight change, the handler's call back into MinPeakHeight finds the
                    // value unchanged.
                    if (m_minPeakHeightR != MeltCurveSettingData.MinPeakHeight)
                    {
                        MeltCurveSettingData.MinPeakHeight = m_minPeakHeightR;
                    }
                    
                    // Publishes on every change of this field, whether or not the data object
                    // needed updating.
                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.MinPeakHeight);
                }
            }
        }

        /// <summary>
        /// Gets or sets value of MinPeakHeightRn.
        /// </summary>
        public double MinPeakHeightRn
        {
            get
            {
                return m_minPeakHeightMinusRn;
            }
            set
            {
                if (m_minPeakHeightMinusRn != value)
                {
                    m_minPeakHeightMinusRn = value;
                    RaisePropertyChanged(() => MinPeakHeightRn);

                    // Same pattern as MinPeakHeightR, but for the -Rn copy and its own settings
                    // property.
                    if (m_minPeakHeightMinusRn != MeltCurveSettingData.MinPeakHeightMinusRn)
                    {
                        MeltCurveSettingData.MinPeakHeightMinusRn = m_minPeakHeightMinusRn;
                    }
                    
                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.MinPeakHeightMinusRn);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of melting temperature products a well can have.
        /// </summary>
        public int MaxNumberOfTmProducts
        {
            get
            {
                return m_maxNumberOfTmProducts;
            }
            set
            {
                if (m_maxNumberOfTmProducts != value)
                {
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings,
                                                                                AuditPropertyType.ProductMeltingTemperatureMaxNumber,
                                                                                m_maxNumberOfTmProducts.ToString(),
                                                                                value.ToString()));
                    }

                    m_maxNumberOfTmProducts = value;
                    RaisePropertyChanged(() => MaxNumberOfTmProducts);

                    // Publishes only when the data object disagrees. For example,
                    // UpdateAnalysisSettingsData copies 3 from the data object, the comparison
                    // then finds 3 equal to 3, and no event is published on load.
                    if (m_maxNumberOfTmProducts != MeltCurveSettingData.MaxNumberOfTmProducts)
                    {
                        MeltCurveSettingData.MaxNumberOfTmProducts = m_maxNumberOfTmProducts;
                        PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.MaxNumberOfTmProducts);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable minimum peak height.
        /// </summary>
        public bool IsEnableMinPeakHeight
        {
            get
            {
                return m_isEnableMinPeakHeight;
            }
            set
            {
                if (m_isEnableMinPeakHeight != value)
                {
                    m_isEnableMinPeakHeight = value;

                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings,
                                                                    AuditProperty.MinPeakHeightOperation,
                                                                    m_isEnableMinPeakHeight,
                                                                    TwoStateMode.OnOff));
                    }

                    // Keeps the negated flag in step before the data object is written and the
                    // change is published.
                    DisableMinPeakHeight = !m_isEnableMinPeakHeight;
                    // Guarded so that a value that came from the data object's own change handler
                    // is not written back to it.
                    if (m_isEnableMinPeakHeight != MeltCurveSettingData.IsMinPeakHeightEnabled)
                    {
                        MeltCurveSettingData.IsMinPeakHeightEnabled = m_isEnableMinPeakHeight;
                    }
                    RaisePropertyChanged(() => IsEnableMinPeakHeight);
                    
                    // Published unconditionally on a change. UpdateIsShowValueLabel is not called
                    // here, so the value-label state refreshes only on the next term or visibility
                    // change.
                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.EnableMinPeakHeight);
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether to disable minimum peak height.
        /// </summary>
        public bool DisableMinPeakHeight
        {
            get
            {
                return m_disableMinPeakHeight;
            }
            set
            {
                if (m_disableMinPeakHeight != value)
                {
                    m_disableMinPeakHeight = value;
                    RaisePropertyChanged(() => DisableMinPeakHeight);                   
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum temperature range value.
        /// </summary>
        public double MinTemperatureRangeValue
        {
            get
            {
                return m_minTemperatureRangeValue;
            }
            set
            {
                // NaN is dropped without notification, so the previous lower end stays in effect.
                if (double.IsNaN(value)) return;

                if (m_minTemperatureRangeValue != value)
                {
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        // The old value is rounded to two places before comparing. For example,
                        // old 60.004 and new 60.00 record nothing, while new 60.01 records the
                        // change.
                        if (System.Math.Round(m_minTemperatureRangeValue, 2) != value)
                        {
                            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings,
                                                                        AuditPropertyType.TemperatureRangeLower,
                                                                        m_minTemperatureRangeValue.ToString(),
                                                                        value.ToString()));
                        }
                    }

                    m_minTemperatureRangeValue = value;
                    // The upper end's lower bound follows the requested value. For example,
                    // setting 60 makes MaxTemperatureRangeMin 60.1.
                    MaxTemperatureRangeMin = m_minTemperatureRangeValue + 0.1;

                    // An upper end of 0 counts as not yet set and is not clamped against. For
                    // example, with the upper end at 95, a requested 96 is stored as 94.9.
                    if (m_minTemperatureRangeValue >= MaxTemperatureRangeValue && MaxTemperatureRangeValue != 0)
                    {
                        m_minTemperatureRangeValue = MaxTemperatureRangeValue - 0.1;
                    }

                    RaisePropertyChanged(() => MinTemperatureRangeValue);
                    // Writes the possibly clamped value to the data object only when it differs,
                    // so the data handler's call back into this setter ends at the inequality
                    // check.
                    if (m_minTemperatureRangeValue != MeltCurveSettingData.MinTempRangeValue)
                    {
                        MeltCurveSettingData.MinTempRangeValue = m_minTemperatureRangeValue;
                    }
                  
                    // Suppressed while ChartSetting_PropertyChanged is applying chart limits.
                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.TemperatureRangeLower);

                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum temperature range min value.
        /// </summary>
        public double MinTemperatureRangeMin
        {
            get
            {
                return m_minTemperatureRangeMin;
            }
            set
            {
                if (double.IsNaN(value)) return;

                if (m_minTemperatureRangeMin != value)
                {
                    // Bounds only feed the view's input limits. They are not audited, stored in
                    // the data object or published.
                    m_minTemperatureRangeMin = value;
                    RaisePropertyChanged(() => MinTemperatureRangeMin);
                }

            }
        }

        /// <summary>
        /// Gets or sets the minimum temperature range maximum value.
        /// </summary>
        public double MinTemperatureRangeMax
        {
            get
            {
                return m_minTemperatureRangeMax;
            }
            set
            {
                if (double.IsNaN(value)) return;

                if (m_minTemperatureRangeMax != value)
                {
                    m_minTemperatureRangeMax = value;
                    RaisePropertyChanged(() => MinTemperatureRangeMax);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum temperature range value.
        /// </summary>
        public double MaxTemperatureRangeValue
        {
            get
            {
                return m_maxTemperatureRangeValue;
            }
            set
            {
                if (double.IsNaN(value)) return;

                if (m_maxTemperatureRangeValue != value)
                {
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {

                        // Unlike the lower end, the old value is not rounded before auditing, so
                        // any difference is recorded.
                        AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings,
                                                                        AuditPropertyType.TemperatureRangeUpper,
                                                                        m_maxTemperatureRangeValue.ToString(),
                                                                        value.ToString()));
                    }

                    m_maxTemperatureRangeValue = value;
                    // The lower end's upper bound follows the requested value. For example,
                    // setting 95 makes MinTemperatureRangeMax 94.9.
                    MinTemperatureRangeMax = m_maxTemperatureRangeValue - 0.1;

                    // There is no zero exemption here. For example, with the lower end at 60, a
                    // requested 55 is stored as 60.1.
                    if (m_maxTemperatureRangeValue <= MinTemperatureRangeValue)
                    {
                        m_maxTemperatureRangeValue = MinTemperatureRangeValue + 0.1;
                    }

                    RaisePropertyChanged(() => MaxTemperatureRangeValue);

                    // Writes the clamped value to the data object only when it differs, which ends
                    // any round trip through MeltCurveAnalysisSettingData_PropertyChanged.
                    if (m_maxTemperatureRangeValue != MeltCurveSettingData.MaxTempRangeValue)
                    {
                        MeltCurveSettingData.MaxTempRangeValue = m_maxTemperatureRangeValue;
                    }

                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.TemperatureRangeUpper);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum temperature range min value.
        /// </summary>
        public double MaxTemperatureRangeMin
        {
            get
            {
                return m_maxTemperatureRangeMin;
            }
            set
            {
                if (double.IsNaN(value)) return;

                if (m_maxTemperatureRangeMin != value)
                {
                    m_maxTemperatureRangeMin = value;
                    RaisePropertyChanged(() => MaxTemperatureRangeMin);
                }

            }
        }

        /// <summary>
        /// Gets or sets the maximum temperature range max value.
        /// </summary>
        public double MaxTemperatureRangeMax
        {
            get
            {
                return m_maxTemperatureRangeMax;
            }
            set
            {
                if (double.IsNaN(value)) return;

                if (m_maxTemperatureRangeMax != value)
                {
                    m_maxTemperatureRangeMax = value;
                    RaisePropertyChanged(() => MaxTemperatureRangeMax);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show raw and derivative settings.
        /// </summary>
        public bool IsShowRawDerivativeSettings
        {
            get
            {
                return m_showRawDerivativeSettings;
            }
            set
            {
                if (m_showRawDerivativeSettings != value)
                {
                    m_showRawDerivativeSettings = value;
                    RaisePropertyChanged(() => IsShowRawDerivativeSettings);
                }
            }
        }

        /// <summary>
        /// Gets and sets a value whether the run state is Analysis 
        /// or Setup and has an ongoing HRM melt step
        /// </summary>
        public bool IsRunStateHRMMelt
        {
            get
            {
                return m_isRunStateHRMMelt;
            }
            set
            {
                if (m_isRunStateHRMMelt != value)
                {
                    m_isRunStateHRMMelt = value;
                    RaisePropertyChanged(() => this.IsRunStateHRMMelt);
                    // IsEnabledRawDerivative is computed from this flag and has no setter, so its
                    // change is raised here as well.
                    RaisePropertyChanged(() => this.IsEnabledRawDerivative);
                }
            }
        }

        /// <summary>
        /// Gets and sets a value whether the run state is Complete 
        /// and has an ongoing HRM melt step
        /// </summary>
        public bool IsHRMMelt
        {
            get
            {
                // Uses the protocol the run was created with, not the current one; the protocol
                // check alone is not enough, and plate 0 must also have an HRM segment.
                ProtocolType currentProtocolType = m_plateRunScreenSetModel.OriginalProtocolType;

                // even in alleleCallMode, the protocol may be HRM
                if ((currentProtocolType == ProtocolType.HRM ||
                    currentProtocolType == ProtocolType.HRMCall) &&
                    m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets and sets a value, the state options for the HRM Melt after run 
        /// is complete, when the HRM Calibration exists.
        /// </summary>
        public bool IsCompleteStateHRMMeltRawDerivative
        {
            get
            {
                // The HRM calibration plate protocol always reports false, which makes
                // SetIsRunStateMeltSegment force normalization to None.
                if (m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.HRMCalibrationPlate)
                {
                    return false;
                }

                // Return true as long as HRM data has not been loaded because there should
                // be enough indication to the users on the plot itself that the HRM data is
                // not imported yet and cannot apply rawDerivative melt
                if (!IsHRMMelt || m_multiPlateRunScreenSetModel[0] == null)
                {
                    // Without an HRM melt, or without plate 0, the option stays available.
                    return true;
                }
                else
                {
                    // For an HRM melt, the option is available only when calibration data with at
                    // least one temperature offset is loaded.
                    return ((m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData != null)
                        && (m_multiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() > 0));
                }

            }
        }

        /// <summary>
        /// Gets and sets a value, the state options for the HRM Melt after run 
        /// is complete, when the HRM Calibration exists.
        /// </summary>
        public bool IsEnabledRawDerivative
        {
            get
            {
                // Raw and derivative settings stay enabled for a selected experiment that supports
                // MEA, or for any run without an HRM melt. Otherwise they are disabled while plate
                // 0 is in the not-running HRM state.
                if (m_experimentService.IsSelectedExperimentSupportMEA || !IsHRMMelt)
                {
                    return true;
                }
                return !m_isRunStateHRMMelt;
            }
        }

         /// <summary>
         /// Enabled is set to true by the constructor; neither flag has other writers in this
         /// class.
         /// </summary>
         public bool Enabled { get; set; }
        public bool IsLocked { get; set; }

        #endregion

        #region Private Methods
        /// <summary>
        /// Initializes the commands.
        /// </summary>
        protected override void InitializeCommands()
        {
            // The command parameter's string form is handed to LessMode, which acts only on
            // "Visibility" or "Collapsed".
            this.IsLessModeCommand = new RelayCommand(n =>
            {
                this.LessMode(n.ToString());
            });

            // Reset changes no local state; it only publishes ResetMinPeak for listeners keyed to
            // this view.
            this.ResetCommand = new RelayCommand(n =>
            {
                PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.ResetMinPeak);
            });
        }

        /// <summary>
        /// Event raised when activePlotChanged, to update the minPeakHeightControl
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            // Base subscriptions are made first; every subscription below passes true for
            // keepSubscriberReferenceAlive, so the aggregator holds strong references until
            // UnsubscribeEventAggregatorEvents runs.
            base.InitializeAggregateEvents();

            // The payload value is a tuple of plate index, plot type and analysis mode. Only
            // events for this view's key, for multiple-experiment views, and for this plot type
            // with an index below PlateCount are applied.
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(n =>
            {
                if (n.Value.Item2 == this.PlotType && m_multiPlateRunScreenSetModel.PlateCount > n.Value.Item1)
                {
                    this.PlateIndex = n.Value.Item1;
                    // The mode is written to the backing field and its change is raised by hand,
                    // so the AnalysisMode property setter does not run.
                    m_analysisMode = n.Value.Item3;
                    RaisePropertyChanged(() => this.AnalysisMode);
                }
            }, ThreadOption.UIThread, true, n => n.Key == this.Key && IsMultipleExperimentsType);

            m_updateMeltCurveChartMinProductNumberChangedToken = m_eventAggregator.GetEvent<UpdateMeltCurveChartMinProductNumberChangedEvent>()
            .Subscribe(n =>
            {
                // Takes the control's limits and current value from the chart, applied with
                // auditing off by SetMinPeakHeightControlValues.
                SetMinPeakHeightControlValues(n.Value.MaxValue, n.Value.MinValue, n.Value.MinProductNumber);
            }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            // Runs on the publisher thread, and its filter compares the payload itself with Key.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>()
                .Subscribe(n =>
                {
                    // This is needed for switching the selected experiments onto a screen
                    // that was not saved to any file(was from a database or Workflow).
                    // Since no file is associated with the selected experiments and they
                    // were not in memory, make sure they are cleaned up from the memory.
                    this.UnsubscribeEvents();
                }, ThreadOption.PublisherThread, true, n => n == this.Key);

            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>()
                .Subscribe(n =>
                {
                    // The MEA options are shown when the payload value is false and hidden when it
                    // is true.
                    ShowMEAOptions = !n.Value;
                }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            m_importInstrumentDataCompletedEventToken = m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().
                Subscribe(n =>
                {
                    // Runs only for a true completion value; it rebuilds the term list from the
                    // current term settings.
                    this.InitializeFluorescenceTerm();
                }, ThreadOption.UIThread, true, n => n.Key == this.Key && n.Value == true);

            m_experimentRunStatusChangedToken = m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>()
                .Subscribe(n =>
                {
                    // Acts only once the plate analysis contains a melt-curve result.
                    if (m_multiPlateRunScreenSetModel != null
                        && m_multiPlateRunScreenSetModel.AnalysisModel != null
                        && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null
                        && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
                    {
                        // The first status change after such a result appears performs the full
                        // Initialize. Later ones only refresh the HRM run state, and only for HRM
                        // melt runs.
                        if (this.m_meltCurveAnalysisResult == null)
                        {
                            this.Initialize();
                        }
                        else
                        {
                            if (IsHRMMelt)
                            {
                                this.SetIsRunStateMeltSegment();
                            }

                        }
                    }

                }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            m_HRMCalibrationDataChangedToken = m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().
                Subscribe(n =>
                {
                    //ASM:35665 & ASM:35742: HRMCalibrationData null case(Disable Snap to Peak & T Product)
                    IsEnableMinPeakHeight = false;

                    // An empty or null payload means no calibration data, so the HRM run state and
                    // the normalization forcing are re-evaluated.
                    if(string.IsNullOrEmpty(n.Value))
                    {
                        this.SetIsRunStateMeltSegment();
                    }
                }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            m_getMRUHCPFileListToken = m_eventAggregator.GetEvent<GetMostRecentUsedHCPFileListEvent>()
                .Subscribe(n =>
                {
                    // The filter compares the payload directly with Key; each match re-evaluates
                    // the HRM run state.
                    this.SetIsRunStateMeltSegment();
                }, ThreadOption.UIThread,true,n=>n==this.Key);

            this.m_applyAnalysisCompleteToken = m_eventAggregator.GetEvent<ApplyAnalysisSettingCompleteEvent>()
                .Subscribe(n =>
                {
                    
                    if (MeltCurveSettingData != null)
                    {
                        // Reads the applied values from the screen-settings dictionary. Points are
                        // set before the smoothing flag, as in UpdateAnalysisSettingsData, so the
                        // None-to-nine-points substitution sees the new filter value.
                        this.SmoothingPointsValue = (SavitskyGolayFilter)m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings.ScreenSettings["Raw/Derivative Curves#SavitzkyGolayFilterPoints"];
                        this.IsApplySmoothing = (bool)m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings.ScreenSettings["Raw/Derivative Curves#ApplySavitzkyGolaySmoothing"];

                    }
                },ThreadOption.PublisherThread, true, n => n == this.Key);
        }

        /// <summary>
        /// Update analysis mode and unsubscribe al aggregate events
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            // Base subscriptions are released first. Each token below is nulled after
            // unsubscribing, so a repeated call does nothing.
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator != null)
            {
                if (m_activePlotsChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                    m_activePlotsChangedToken = null;
                }

                if (m_updateMeltCurveChartMinProductNumberChangedToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateMeltCurveChartMinProductNumberChangedEvent>().Unsubscribe(m_updateMeltCurveChartMinProductNumberChangedToken);
                    m_updateMeltCurveChartMinProductNumberChangedToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_toggleSelectedExperimentModeEventToken != null)
                {
                    m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                    m_toggleSelectedExperimentModeEventToken = null;
                }

                if (m_importInstrumentDataCompletedEventToken != null)
                {
                    m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Unsubscribe(m_importInstrumentDataCompletedEventToken);
                    m_importInstrumentDataCompletedEventToken = null;
                }

                if (m_experimentRunStatusChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStatusChangedEvent>().Unsubscribe(m_experimentRunStatusChangedToken);
                    m_experimentRunStatusChangedToken = null;
                }

                if (m_HRMCalibrationDataChangedToken != null)
                {
                    m_eventAggregator.GetEvent<HRMCalibrationDataChangedEvent>().Unsubscribe(m_HRMCalibrationDataChangedToken);
                    m_HRMCalibrationDataChangedToken = null;
                }

                if(m_getMRUHCPFileListToken != null)
                {
                    m_eventAggregator.GetEvent<GetMostRecentUsedHCPFileListEvent>().Unsubscribe(m_getMRUHCPFileListToken);
                    m_getMRUHCPFileListToken = null;
                }

                if(this.m_applyAnalysisCompleteToken != null)
                {
                    m_eventAggregator.GetEvent<ApplyAnalysisSettingCompleteEvent>().Unsubscribe(m_applyAnalysisCompleteToken);
                    m_applyAnalysisCompleteToken = null;
                }
            }
        }

        /// <summary>
        /// Called when [analysis mode changed].
        /// </summary>
        /// <param name="publishAnalysisModeChangedEvent">if set to <c>true</c> [publish analysis mode changed event].</param>
        protected override void AnalysisModeChanged(bool publishAnalysisModeChangedEvent)
        {
            // The plot type reported for this panel is always the derivative melt curve.
            Plots type = Plots.Melt_DerivativeCurve;
            IsExperimentConfigurationEnabled = AnalysisMode == AnalysisMode.Experiment;

            // Clean up any ChartSetting before Initializing
            if (m_chartSetting != null)
            {
                // Both handlers come off the old chart setting before InitializeChartSetting
                // attaches them again, so a setting that is found again does not receive duplicate
                // handlers.
                m_chartSetting.PropertyChanged -= ChartSetting_PropertyChanged;
                m_chartSetting.AxisSettings[0].PropertyChanged -= ChartSetting_PropertyChanged;
            }

            // Find the corresponding ChartSetting from AnalysisModel Base on AnalysisMode
            InitializeChartSetting();

            // Clears any plot error for this key, mode and plot type.
            m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, new PlotsErrorMessageData()
            {
                AnalysisMode = AnalysisMode,
                PlotType = type,
                HasError = false
            }));

            if (publishAnalysisModeChangedEvent)
            {
                m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Publish(new KeyValuePair<string, Tuple<Plots, AnalysisMode>>(Key,
                    Tuple.Create(type, AnalysisMode)));

                // Queued at ContextIdle so that it runs after pending higher-priority dispatcher
                // work. It then writes the current range into the data object and the melt result
                // and publishes both range properties.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Publish new chart settings
                    MeltCurveSettingData.MinTempRangeValue = m_minTemperatureRangeValue;
                    MeltCurveSettingData.MaxTempRangeValue = m_maxTemperatureRangeValue;
                    m_meltCurveAnalysisResult.MinTemperatureRange = this.MinTemperatureRangeValue;
                    m_meltCurveAnalysisResult.MaxTemperatureRange = this.MaxTemperatureRangeValue;

                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.TemperatureRangeLower);
                    PublishMeltCurveSettingEvent(MeltCurveSettingsProperty.TemperatureRangeUpper);
                }), DispatcherPriority.ContextIdle, null);
            }
        }

        /// <summary>
        /// Re-initializes the view model after a new multi plate run screen set model is set.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Drops handlers on the old models and nulls MeltCurveSettingData, so Initialize below
            // rebuilds the data object from the new screen settings.
            this.UnsubscribeEvents();
            // MEA options are shown only for multiple-experiment views with more than one plate.
            ShowMEAOptions = IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1;

            if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                // Scans from the last plate down and takes the first one that is not filtered. If
                // every plate is filtered, PlateIndex keeps its previous value.
                for (int index = m_multiPlateRunScreenSetModel.PlateCount - 1; index >= 0; index--)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(index))
                    {
                        this.PlateIndex = index;
                        break;
                    }
                }
            }
            else
            {
                this.PlateIndex = 0;
            }

            // The mode is reset through the backing field, so AnalysisModeChanged is not triggered
            // here.
            m_analysisMode = AnalysisMode.Experiment;

            AnalysisScreenModel analysisModel = base.MultiPlateRunScreenSetModel.AnalysisModel;
            // Without a melt-curve result, initialization is skipped.
            // ExperimentRunStatusChangedEvent calls Initialize later once the result exists and
            // m_meltCurveAnalysisResult is still null.
            if (analysisModel.PlateAnalysis == null || !analysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
            {
                return;
            }

            this.Initialize();
        }

        /// <summary>
        /// refresh after convert from endpoint to multplex or vice versa
        /// </summary>
        protected override void RefreshAfterConvertExperiment()
        {
            // Conversion is handled as a full model replacement.
            this.PostUpdateForNewMultiPlateRunScreenSetModel();
        }
        /// <summary>
        /// Determines whether [is complete state hrm melt raw derivative].
        /// </summary>
        public void SetIsRunStateMeltSegment()
        {
            // An empty plate set leaves the run state and normalization untouched.
            if (m_multiPlateRunScreenSetModel.PlateCount == 0)
            {
                return;
            }

            if (m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
            {
                // The HRM run state is true only while plate 0 is not running.
                IsRunStateHRMMelt = (m_multiPlateRunScreenSetModel[0].CurrentPlateRunState == PlateRunState.NotRunning);

                if (IsRunStateHRMMelt)
                {
                    // Normalization is forced to None in that state. This is audited, since
                    // Initialize clears m_ignoreAuditTrail before calling here.
                    IsNormalizationNone = true;
                }
            }

            // Also forces None when raw/derivative melt is unavailable, such as for the
            // calibration plate protocol or for an HRM melt without calibration offsets.
            if(!IsCompleteStateHRMMeltRawDerivative)
            {
                IsNormalizationNone = true;
            }

            // Both properties are computed and have no setters, so their changes must be raised by
            // hand.
            RaisePropertyChanged(() => IsEnabledRawDerivative);
            RaisePropertyChanged(() => IsCompleteStateHRMMeltRawDerivative);
        }

        #region initialize
        /// <summary>
        /// Initialize data, Call back function with aggregate events
        /// </summary>
        private void Initialize()
        {
            // Everything loaded from the models through the setters below is kept out of the audit
            // trail.
            m_ignoreAuditTrail = true;

            m_termSettings = m_multiPlateRunScreenSetModel.AnalysisModel.TermSettings;

            if (base.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null && base.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
            {
                // The result is hooked so that a chart setting missing now can be picked up when
                // the result changes.
                m_meltCurveAnalysisResult = (MeltCurveAnalysisResult)base.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult];

                if (m_meltCurveAnalysisResult != null)
                {
                    m_meltCurveAnalysisResult.AnalysisResultChanged += MeltCurveAnalysisResult_AnalysisResultChanged;
                }
            }

            // A new data object is built only when none exists.
            // PostUpdateForNewMultiPlateRunScreenSetModel nulls it through UnsubscribeEvents to
            // force a rebuild.
            if (base.MultiPlateRunScreenSetModel != null
                && base.MultiPlateRunScreenSetModel.AnalysisModel != null
                && base.MultiPlateRunScreenSetModel.AnalysisModel.ScreenSettings != null
                && MeltCurveSettingData == null)
            {
                // Loads every stored setting through the property setters before the data handler
                // is attached, so the write-backs during loading do not re-enter the handler.
                UpdateAnalysisSettingsData(new MeltCurveAnalysisSettingData(base.MultiPlateRunScreenSetModel.AnalysisModel.ScreenSettings));
                UpdateIsShowValueLabel(MeltCurveSettingsProperty.EnableProductMeltingTemperatureControl);

                MeltCurveSettingData.PropertyChanged += MeltCurveAnalysisSettingData_PropertyChanged;
            }

            // Attaches to the chart setting for the current mode and plate or target.
            InitializeChartSetting();

            IsMoreSetting = MeltCurveSettingData.IsMoreSetting;
            // Builds the four term entries; the entry matching the term settings becomes
            // SelectedFluorescenceTerm.
            InitializeFluorescenceTerm();

            if (m_termSettings != null)
            {
                // Attached after the terms are built, so the initial selection does not run
                // through TermSettings_PropertyChanged.
                m_termSettings.PropertyChanged += TermSettings_PropertyChanged;
            }

            // Auditing is restored before SetIsRunStateMeltSegment, so its normalization forcing
            // is recorded.
            m_ignoreAuditTrail = false;

            if (m_multiPlateRunScreenSetModel == null)
            {
                return;
            }

            SetIsRunStateMeltSegment();
        }



        /// <summary>
        /// Find the corresponding ChartSetting from AnalysisModel Base on AnalysisMode
        /// </summary>
        private void InitializeChartSetting()
        {
            // The chart setting is looked up by plate index in Experiment mode and by target name
            // in Target mode. In any other mode the id stays empty.
            string id = string.Empty;
            if (AnalysisMode == AnalysisMode.Experiment)
            {
                id = PlateIndex.ToString();
            }
            else if (AnalysisMode == AnalysisMode.Target)
            {
                // Without a target name there is nothing to look up, and the current chart setting
                // is left as it is.
                if (string.IsNullOrEmpty(TargetName))
                {
                    return;
                }

                id = TargetName;
            }

            // When no matching chart setting exists, m_chartSetting keeps its previous value, and
            // the handlers are attached to that setting.
            if (base.MultiPlateRunScreenSetModel.AnalysisModel.ChartSettings.ContainsChartSetting(AnalysisMode, id, ChartSettingKey.MeltCurve))
            {
                m_chartSetting = base.MultiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetChartSetting(AnalysisMode, id, ChartSettingKey.MeltCurve);
            }

            if(m_chartSetting != null)
            {
                m_chartSetting.PropertyChanged += ChartSetting_PropertyChanged;
                m_chartSetting.AxisSettings[0].PropertyChanged += ChartSetting_PropertyChanged;
            }
        }

        /// <summary>
        /// UnsubscribeEvents
        /// </summary>
        private void UnsubscribeEvents()
        {
            // Item handlers are detached before the collection is cleared.
            if (this.FluorescenceTermDataCollection != null)
            {
                foreach (AnalysisTermData d in this.FluorescenceTermDataCollection)
                {
                    d.PropertyChanged -= AnalysisTermData_PropertyChanged;
                }

                this.FluorescenceTermDataCollection.Clear();
            }

            // m_meltCurveAnalysisResult itself is kept, so a later ExperimentRunStatusChangedEvent
            // takes the lighter refresh path instead of calling Initialize.
            if (m_meltCurveAnalysisResult != null)
            {
                m_meltCurveAnalysisResult.AnalysisResultChanged -= MeltCurveAnalysisResult_AnalysisResultChanged;
            }

            if (m_termSettings != null)
            {
                m_termSettings.PropertyChanged -= TermSettings_PropertyChanged;
            }

            if (this.MeltCurveSettingData != null)
            {
                MeltCurveSettingData.PropertyChanged -= MeltCurveAnalysisSettingData_PropertyChanged;
                // Nulling the data object makes the next Initialize build a fresh one.
                MeltCurveSettingData = null;
            }

            if (m_chartSetting != null)
            {
                m_chartSetting.PropertyChanged -= ChartSetting_PropertyChanged;
                m_chartSetting.AxisSettings[0].PropertyChanged -= ChartSetting_PropertyChanged;
                // Nulling the chart setting lets MeltCurveAnalysisResult_AnalysisResultChanged
                // look it up again.
                m_chartSetting = null;
            }
        }

        /// <summary>
        /// Initializes fluorescence term.
        /// </summary>
        private void InitializeFluorescenceTerm()
        {
            // Old entries lose their handlers before they are discarded.
            if (this.FluorescenceTermDataCollection != null)
            {
                foreach (AnalysisTermData d in this.FluorescenceTermDataCollection)
                {
                    d.PropertyChanged -= AnalysisTermData_PropertyChanged;
                }

                this.FluorescenceTermDataCollection.Clear();
            }

            // A new collection replaces the old one; its items are added through the field, and a
            // final change notification follows.
            this.FluorescenceTermDataCollection = new ObservableCollection<AnalysisTermData>();

            // Melt curve doesn't support Re, FRe Dissociation Terms
            AnalysisTermData analysisTermData = this.CreateAnalysisTermDataInstance(AnalysisTerm.Rn);

            // Terms are added in the order Rn, R, -R, -Rn, which sets their order in the list.
            this.m_fluorescenceTermDataCollection.Add(analysisTermData);

            analysisTermData = this.CreateAnalysisTermDataInstance(AnalysisTerm.R);
            this.m_fluorescenceTermDataCollection.Add(analysisTermData);

            analysisTermData = this.CreateAnalysisTermDataInstance(AnalysisTerm.MinusR);
            this.m_fluorescenceTermDataCollection.Add(analysisTermData);
            analysisTermData = this.CreateAnalysisTermDataInstance(AnalysisTerm.MinusRn);
            this.m_fluorescenceTermDataCollection.Add(analysisTermData);

            this.RaisePropertyChanged(() => this.FluorescenceTermDataCollection);
        }

        /// <summary>
        /// Creates analysisTerm analysisDataTerm instance.
        /// </summary>
        /// <param name="analysisTerm">analysis Term data</param>
        /// <returns>analysis term data</returns>
        private AnalysisTermData CreateAnalysisTermDataInstance(AnalysisTerm analysisTerm)
        {
            AnalysisTermData analysisTermData = new AnalysisTermData();
            analysisTermData.AnalysisTerm = analysisTerm;
            analysisTermData.Description = AnalysisTermSettings.TermsDescription[analysisTermData.AnalysisTerm];
            // IsChecked is set before the handler is attached, so marking the stored term does not
            // run AnalysisTermData_PropertyChanged, its allele warning check or its audit entry.
            analysisTermData.IsChecked = this.m_termSettings.DissociationTerm == analysisTermData.AnalysisTerm;
            analysisTermData.PropertyChanged += AnalysisTermData_PropertyChanged;

            // The entry matching the stored dissociation term becomes the selection. If none
            // matches, SelectedFluorescenceTerm keeps its earlier value.
            if (analysisTermData.IsChecked)
            {
                this.SelectedFluorescenceTerm = analysisTermData.AnalysisTerm;
            }

            return analysisTermData;
        }


        /// <summary>
        /// Updates analysis settings data.
        /// </summary>
        /// <param name="data">MeltCurve analysis setting data</param>
        private void UpdateAnalysisSettingsData(MeltCurveAnalysisSettingData data)
        {
            // Every setter below writes back to this object and may publish events; audit entries
            // are suppressed only while m_ignoreAuditTrail is set, as it is during Initialize.
            MeltCurveSettingData = data;

            // Points are loaded before the smoothing flag, so the substitution in IsApplySmoothing
            // sees the stored filter. For example, stored None with smoothing on turns into nine
            // points when the flag goes from false to true.
            SmoothingPointsValue = MeltCurveSettingData.SmoothingPoints;
            IsApplySmoothing = MeltCurveSettingData.IsApplySmoothing;
            // If Normalization value is 'Endpoint', change it to 'Min/Max'
            if (MeltCurveSettingData.Normalization == "Endpoint")
            {
                // The data object itself is rewritten, so the stored setting becomes "Min/Max" as
                // well.
                MeltCurveSettingData.Normalization = "Min/Max";
            }

            NormalizationType = MeltCurveSettingData.Normalization;
            IsMoreSetting = MeltCurveSettingData.IsMoreSetting;
            // The radio flags follow the type string; any other string sets neither flag.
            if (NormalizationType == "None")
            {
                IsNormalizationNone = true;
            }
            else if (NormalizationType == "Min/Max")
            {
                IsNormalizationMinMax = true;
            }

            IsEnableMinPeakHeight = MeltCurveSettingData.IsMinPeakHeightEnabled;
            DisableMinPeakHeight = !IsEnableMinPeakHeight;

            // When this value is copied from the data object, no change event is published.
            MaxNumberOfTmProducts = MeltCurveSettingData.MaxNumberOfTmProducts;

            // With both stored range ends present, the range is applied through
            // UpdateTemperatureRangeValues, which also sets bounds on first use.
            if (double.IsNaN(MeltCurveSettingData.MinTempRangeValue) == false &&
                double.IsNaN(MeltCurveSettingData.MaxTempRangeValue) == false)
            {
                this.UpdateTemperatureRangeValues(MeltCurveSettingData.MaxTempRangeValue, MeltCurveSettingData.MinTempRangeValue);
            }
            else if (!double.IsNaN(m_maxTemperatureRangeValue) && !double.IsNaN(m_minTemperatureRangeValue))
            {
                // Otherwise all six range fields are zeroed directly, bypassing the setters, so
                // there is no clamping, write-back, audit entry or publish. Change notifications
                // are then raised by hand.
                this.m_minTemperatureRangeMin = 0;
                this.m_minTemperatureRangeMax = 0;
                this.m_minTemperatureRangeValue = 0;
                this.RaisePropertyChanged(() => this.MinTemperatureRangeMin);
                this.RaisePropertyChanged(() => this.MinTemperatureRangeMax);
                this.RaisePropertyChanged(() => this.MinTemperatureRangeValue);

                this.m_maxTemperatureRangeMin = 0;
                this.m_maxTemperatureRangeMax = 0;
                this.m_maxTemperatureRangeValue = 0;
                this.RaisePropertyChanged(() => this.MaxTemperatureRangeMin);
                this.RaisePropertyChanged(() => this.MaxTemperatureRangeMax);
                this.RaisePropertyChanged(() => this.MaxTemperatureRangeValue);
            }

            // Zero counts as missing: the bounds come from the measured R-value temperatures only
            // when the result has data and both extremes are nonzero.
            if (this.m_meltCurveAnalysisResult != null && this.m_meltCurveAnalysisResult.HasData &&
                this.m_meltCurveAnalysisResult.RValues.MaximumTemperature != 0 &&
                this.m_meltCurveAnalysisResult.RValues.MinimumTemperature != 0)
            {
                // Only bounds change here, unless a range end is still 0 or NaN or the chart axis
                // is on auto limit.
                this.ReSetTemperatureRangeValues(this.m_meltCurveAnalysisResult.RValues.MaximumTemperature, this.m_meltCurveAnalysisResult.RValues.MinimumTemperature);

            }
        }


        #endregion

        /// <summary>
        /// Updates is show value label based on property.
        /// </summary>
        /// <param name="property">value to indicate which criteria to be applied</param>
        private void UpdateIsShowValueLabel(MeltCurveSettingsProperty property)
        {
            // Before Initialize builds the data object, no label state is published.
            if (MeltCurveSettingData == null)
            {
                return;
            }

            // Properties other than the two handled cases publish true.
            bool isShow = true;
            switch (property)
            {
                case MeltCurveSettingsProperty.EnableProductMeltingTemperatureControl:
                    // The value label is shown only for -R or -Rn with minimum peak height enabled
                    // in the data object.
                    isShow = IsShowProductMeltingTemperature && MeltCurveSettingData.IsMinPeakHeightEnabled;
                    break;
                case MeltCurveSettingsProperty.MeltingTemperatureControlsVisibility:
                    if (!IsShowMeltingTemperatureControls)
                    {
                        isShow = false;
                    }
                    else
                    {
                        // Hidden controls hide the label; visible controls use the same rule as
                        // the term case.
                        isShow = IsShowProductMeltingTemperature && MeltCurveSettingData.IsMinPeakHeightEnabled;
                    }
                    break;                
                default:
                    break;
            }

            // Publishes the state under this view's key for the chart to pick up.
            if (m_eventAggregator != null)
            {
                m_eventAggregator.GetEvent<MeltCurveShowValueLabelStateChangedEvent>().Publish(new KeyValuePair<string, bool>(this.Key, isShow));
            }
        }

        /// <summary>
        /// Sets the minimum peak height control value.
        /// </summary>
        /// <param name="max">the maximum value</param>
        /// <param name="min">the minimum value</param>
        /// <param name="value">real value</param>
        public void SetMinPeakHeightControlValues(double max, double min, double value)
        {
            // Chart-supplied limits and value are applied with auditing off, so only user edits of
            // the peak height are recorded.
            m_ignoreAuditTrail = true;
            this.MinProductNumberMinValue = min;
            this.MinProductNumberMaxValue = max;
            this.MinPeakHeight = value;
            m_ignoreAuditTrail = false;
        }

        /// <summary>
        /// Resets temperature range values.
        /// </summary>
        /// <param name="maxTemp">maximum temperature</param>
        /// <param name="minTemp">minimum temperature</param>
        public void ReSetTemperatureRangeValues(double maxTemp, double minTemp)
        {
            // A zero lower temperature counts as missing, and equal ends give no range, so both
            // leave the bounds as they are.
            if (minTemp == 0 || minTemp == maxTemp)
            {
                return;
            }

            // Reversed input is corrected and rounded to two places. For example, max 60 with min
            // 95 gives a new min of 59.9 and a new max of 95.1, while max 95.004 with min 60.126
            // gives 60.13 and 95.
            double newMinTemp = System.Math.Round((minTemp < maxTemp) ? minTemp : (maxTemp - 0.1), 2);
            double newMaxTemp = System.Math.Round((maxTemp > minTemp) ? maxTemp : (minTemp + 0.1), 2);

            if (!double.IsNaN(newMinTemp)) 
            {
                // The lower end's upper bound follows the current upper end when it is set, and
                // the new maximum otherwise. For example, with the upper end at 95 the bound
                // becomes 94.9.
                if (!double.IsNaN(MaxTemperatureRangeValue) && MaxTemperatureRangeValue != 0)
                {
                    // Set proper min value
                    MinTemperatureRangeMax = MaxTemperatureRangeValue - 0.1;
                }
                else {
                    // Otherwise, use MaxTemperatureRangeValue
                    MinTemperatureRangeMax = newMaxTemp - 0.1;
                }
                
                MinTemperatureRangeMin = newMinTemp;
                // The chosen lower end is replaced only when it is unset (NaN or 0) or the x axis
                // is on auto limit. For example, with 60 chosen and auto limit off, a call with 55
                // to 90 keeps 60.
                if (double.IsNaN(MinTemperatureRangeValue) || MinTemperatureRangeValue == 0 ||
                     (m_chartSetting != null && m_chartSetting.AxisSettings[0] != null && m_chartSetting.AxisSettings[0].IsAutoLimit == true))
                {
                    MinTemperatureRangeValue = newMinTemp;
                }
            }

            if (!double.IsNaN(newMaxTemp)) 
            {
                // The upper end's lower bound follows the just-settled lower end. Continuing that
                // example, it becomes 60.1 while the upper bound becomes 90.
                if (!double.IsNaN(MinTemperatureRangeValue))
                {
                    MaxTemperatureRangeMin = MinTemperatureRangeValue + 0.1;
                }
                else {
                    MaxTemperatureRangeMin = newMinTemp + 0.1;
                }

                MaxTemperatureRangeMax = newMaxTemp;
                // Same replacement rule as the lower end: the chosen upper end is kept unless it
                // is unset or the axis is on auto limit.
                if (double.IsNaN(MaxTemperatureRangeValue) || MaxTemperatureRangeValue == 0 || 
                    (m_chartSetting != null && m_chartSetting.AxisSettings[0] != null && m_chartSetting.AxisSettings[0].IsAutoLimit == true))
                {
                    MaxTemperatureRangeValue = newMaxTemp;
                }
            }
      
        }

        /// <summary>
        /// Updates temperature range values.
        /// </summary>
        /// <param name="maxTemp">maximum temperature</param>
        /// <param name="minTemp">minimum temperature</param>
        private void UpdateTemperatureRangeValues(double maxTemp, double minTemp)
        {
            // A NaN on either end discards the whole update.
            if (double.IsNaN(maxTemp) || double.IsNaN(minTemp)) return;

            // With the axis on auto limit and nonzero chart defaults, the chart's default x range
            // replaces the requested values, first as bounds and then as the chosen range.
            if (m_chartSetting != null && m_chartSetting.AxisSettings[0] != null && m_chartSetting.AxisSettings[0].IsAutoLimit && m_chartSetting.DefaultXmin != 0)
            {
                this.ReSetTemperatureRangeValues(m_chartSetting.DefaultXmax, m_chartSetting.DefaultXmin);
                MinTemperatureRangeValue = m_chartSetting.DefaultXmin;
                MaxTemperatureRangeValue = m_chartSetting.DefaultXmax;
                return;
            }

            // A lower bound of 0 means no bounds have been set yet, so they are derived from the
            // requested range first.
            if (MinTemperatureRangeMin == 0)
            {
                this.ReSetTemperatureRangeValues(maxTemp, minTemp);
            }

            // Min is assigned before max, except that max moves first when the new range lies
            // wholly above the current one; each setter clamps against the other.
            if (minTemp >= this.MaxTemperatureRangeValue)
            {
                // For example, moving 60-70 to 80-90 sets the upper end to 90 first. Assigning min
                // 80 to a range that still ended at 70 would have clamped it to 69.9.
                this.MaxTemperatureRangeValue = maxTemp;
            }

            this.MinTemperatureRangeValue = minTemp;
            this.MaxTemperatureRangeValue = maxTemp;
           
        }

        /// <summary>
        /// Publishes the melt curve setting event.
        /// </summary>
        /// <param name="property"> the property value</param>
        public void PublishMeltCurveSettingEvent(MeltCurveSettingsProperty property)
        {
            // Publishes only when an aggregator exists and no chart-driven range update is
            // running. The payload pairs Key with the plate index and the changed property.
            if (m_eventAggregator != null && m_isUpdatingTemperatureRange == false)
            {
                m_eventAggregator.GetEvent<MeltCurveSettingsChangedEvent>().Publish(new KeyValuePair<string, Tuple<int, MeltCurveSettingsProperty>>(Key, Tuple.Create(this.PlateIndex, property)));
            }
        }

        #endregion

        #region ButtonCommand
        /// <summary>
        /// Lesses the mode.
        /// </summary>
        /// <param name="n">it change the value of IsMoreSetting</param>
        public void LessMode(string n)
        {
            // The strings match visibility names passed by the view; any other value leaves
            // IsMoreSetting unchanged.
            if (n == "Visibility")
            {
                IsMoreSetting = true;
            }
            else if (n == "Collapsed")
            {
                IsMoreSetting = false;
            }
        }
        #endregion

        #region ViewModel
        /// <summary>
        /// When MeltCurveAnalysisSettingData property is changed, execute the method
        /// </summary>
        /// <param name="sender">an object has been changed</param>
        /// <param name="e">the event data</param>
        private void MeltCurveAnalysisSettingData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Maps data-object changes back into the view-model setters. Their inequality checks
            // end the loop that starts when a setter writes the same value into the data object.
            switch (e.PropertyName)
            {
                case "IsApplySmoothing":
                    this.IsApplySmoothing = MeltCurveSettingData.IsApplySmoothing;
                    break;
                case "SmoothingPoints":
                    this.SmoothingPointsValue = MeltCurveSettingData.SmoothingPoints;
                    break;
                case "MinTempRangeValue":
                    // Assigning one end alone can clamp it against the other end's current value,
                    // as the range setters describe.
                    this.MinTemperatureRangeValue = MeltCurveSettingData.MinTempRangeValue;
                    break;
                case "MaxTempRangeValue":
                    this.MaxTemperatureRangeValue = MeltCurveSettingData.MaxTempRangeValue;
                    break;
                case "IsMinPeakHeightEnabled":
                    this.IsEnableMinPeakHeight = MeltCurveSettingData.IsMinPeakHeightEnabled;
                    break;
                case "Normalization":
                    this.NormalizationType = MeltCurveSettingData.Normalization;
                    break;
                case "MinPeakHeight":
                    this.MinPeakHeight = MeltCurveSettingData.MinPeakHeight;
                    break;
                case "MinPeakHeightMinusRn":
                    // Both stored peak heights feed the single displayed MinPeakHeight, whose
                    // setter then routes the value by the selected term.
                    this.MinPeakHeight = MeltCurveSettingData.MinPeakHeightMinusRn;
                    break;
            }
        }



        /// <summary>
        /// When MeltCurveAnalysisResult property is changed, execute the method
        /// </summary>
        /// <param name="sender">an object has been changed</param>
        /// <param name="e">the event data</param>
        private void MeltCurveAnalysisResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            // Once a chart setting is attached, result changes are ignored; this handler only
            // retries the lookup while none has been found.
            if (m_chartSetting != null)
            {
                return;
            }

            InitializeChartSetting();
        }

        /// <summary>
        /// Handles the PropertyChanged event of the analysisTerms control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void TermSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Matches any property name ending in DissociationTerm, so prefixed names also trigger
            // the sync.
            if (e.PropertyName.EndsWith("DissociationTerm"))
            {
                if (this.SelectedFluorescenceTerm == this.m_termSettings.DissociationTerm)
                {
                    return;
                }

                // The selection is set before the checkboxes are updated. Ticking the matching
                // entry then reaches AnalysisTermData_PropertyChanged with the term already
                // selected, so that handler returns without a warning or an audit entry.
                this.SelectedFluorescenceTerm = m_termSettings.DissociationTerm;

                var result = from d in this.FluorescenceTermDataCollection
                             where d.AnalysisTerm == this.m_termSettings.DissociationTerm
                             select d;

                // If no entry matches, the selection still changes but the checkboxes stay as they
                // were.
                if (result.Count() > 0)
                {
                    AnalysisTermData analysisTermData = result.ElementAt(0);
                    // The matching entry is ticked and all others are unticked; unticking does
                    // nothing in AnalysisTermData_PropertyChanged.
                    analysisTermData.IsChecked = true;
                    foreach (AnalysisTermData d in this.FluorescenceTermDataCollection)
                    {
                        if (d != analysisTermData)
                        {
                            d.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the fluorescence terms control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void AnalysisTermData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsChecked")
            {
                return;
            }

            // Looks up the collection entry with the sender's term and uses the first match.
            var result = from d in this.FluorescenceTermDataCollection
                         where d.AnalysisTerm == (sender as AnalysisTermData).AnalysisTerm
                         select d;

            if (result.Count() > 0)
            {
                AnalysisTermData analysisTermData = result.ElementAt(0);
                // Unticking is ignored; only a newly ticked term changes the selection.
                if (analysisTermData.IsChecked)
                {
                    // Re-ticking the current term does nothing, which also ends the round trip
                    // started by TermSettings_PropertyChanged.
                    if (analysisTermData.AnalysisTerm == this.m_selectedFluorescenceTerm)
                    {
                        return;
                    }
                    //If Alleles or Manual Call is checked show warning and proceed based on user action.
                    if (!CheckForAlleleManualGenotypeCall(analysisTermData)) return;

                    // This audit check does not consult m_ignoreAuditTrail, so any term change
                    // made through a checkbox is eligible for an entry.
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
                    {
                        string oldValue = this.SelectedFluorescenceTerm.ToString();
                        string newValue = analysisTermData.AnalysisTerm.ToString();

                        // An entry is written only when both term names are also AuditProperty
                        // names, parsed case-insensitively; otherwise the change goes unrecorded.
                        if (Enum.IsDefined(typeof(AuditProperty), oldValue) && Enum.IsDefined(typeof(AuditProperty), newValue))
                        {
                            AuditProperty oldProperty = (AuditProperty)Enum.Parse(typeof(AuditProperty), oldValue, true);
                            AuditProperty newProperty = (AuditProperty)Enum.Parse(typeof(AuditProperty), newValue, true);
                            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.MeltCurveSettings, AuditPropertyType.FluorescenceTerm, oldProperty, newProperty));
                        }

                    }

                    // The setter syncs the term settings, updates the label state and publishes
                    // FluorescenceTerm.
                    this.SelectedFluorescenceTerm = analysisTermData.AnalysisTerm;
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the chartSetting plots and [0] control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ChartSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Chart-driven range changes are applied with auditing off, so only user edits of the
            // range boxes reach the audit trail. The early return on a NaN axis limit clears
            // m_ignoreAuditTrail first.
            m_ignoreAuditTrail = true;

            // The same handler serves both the chart setting and its first axis; the sender's type
            // decides which branch runs.
            if (sender is ChartSetting)
            {
                if (e.PropertyName == "DefaultXmin" || e.PropertyName == "DefaultXmax")
                {
                    // Default limits are applied only when they form a real range with a nonzero
                    // minimum. For example, defaults 60 to 95 reset the bounds, while defaults 0
                    // to 95 are ignored.
                    if (m_chartSetting.DefaultXmax > m_chartSetting.DefaultXmin && m_chartSetting.DefaultXmin != 0)
                    {
                        // Publishing is suppressed while chart values are pushed into the range
                        // properties.
                        m_isUpdatingTemperatureRange = true;
                        this.ReSetTemperatureRangeValues(m_chartSetting.DefaultXmax, m_chartSetting.DefaultXmin);
                        m_isUpdatingTemperatureRange = false;
                    }
                }
            }

            if (sender is ChartAxisSetting)
            {
                if (e.PropertyName == "Max" || e.PropertyName == "Min")
                {
                    if (double.IsNaN(m_chartSetting.AxisSettings[0].Min) || double.IsNaN(m_chartSetting.AxisSettings[0].Max))
                    {
                        m_ignoreAuditTrail = false;
                        return;
                    }

                    // Axis edits go through UpdateTemperatureRangeValues, which orders the two
                    // assignments so that neither end clamps against a stale value.
                    m_isUpdatingTemperatureRange = true;
                    UpdateTemperatureRangeValues(m_chartSetting.AxisSettings[0].Max, m_chartSetting.AxisSettings[0].Min);
                    m_isUpdatingTemperatureRange = false;

                }
            }

            // Auditing is restored once the chart-driven update has finished.
            m_ignoreAuditTrail = false;
        }
        #endregion
    }
}
