using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.Analysis
{
  /// <summary>
  /// Defines ApplyFoldChange, ApplyStandardCurve and ApplyErrorBar settings data and UI.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.NonShared)]
  [Export]
  public class RelativeQuantityPlotSettingsViewModel : MultiExperimentsPlotsControlViewModel, IUnsubscribable
  {
    #region members

    /// <summary>
    /// local variable for selected term value
    /// </summary>
    private AnalysisTerm m_selectedFluorescenceTerm;

    /// <summary>
    /// term list shown onscreen
    /// </summary>
    private ObservableCollection<AnalysisTermData> m_thresholdTermDataCollection;

    /// <summary>
    /// Flag for fold change
    /// </summary>
    private bool m_isFoldChange;

    /// <summary>
    /// Apply fold change off
    /// </summary>
    private bool m_applyFoldChangeOff;

    /// <summary>
    /// Flag for error bar
    /// </summary>
    private bool m_isApplyErrorBar;

    /// <summary>
    /// Apply Error Bar Off
    /// </summary>
    private bool m_applyErrorBarOff;

    /// <summary>
    /// More Setting
    /// </summary>
    private bool m_isMoreSetting;

    /// <summary>
    /// Distinguish if normalizer dyes exist.
    /// </summary>
    private bool m_isNormalizerDyesExist = true;

    /// <summary>
    /// LIVAK warning message indicator
    /// </summary>
    private bool m_showLivakWarningMessage;

    /// <summary>
    /// Flag for ΔΔ Ct mode
    /// </summary>
    private bool m_isDeltaDelatCtSelected;

    /// <summary>
    /// Flag for using Std Curve Eefficiencies To CQResult
    /// </summary>
    private bool m_isApplyStdCurveEfficienciesToCQResult;

    /// <summary>
    /// Flag for ignoring audit trail recording 
    /// </summary>
    private bool m_ignoreAuditTrail;

    /// <summary>
    /// Is Efficiencies Editable
    /// </summary>
    private bool m_isEfficienciesEditable = true;

    /// <summary>
    /// Flag for recompute RelativeQuantityAnalysisResult
    /// </summary>
    private bool m_recomputeRelativeQuantityResult;

    /// <summary>
    /// ApplyStdCurveT oCQResult enabled
    /// </summary>
    private bool m_isApplyStdCurveEfficienciesToCQResultEnabled = true;

    /// <summary>
    /// Whether enable experiment configurations setting in the relative quantification settings tab and MEA settings tab, this flag defines enablement for both tabs.
    /// </summary>
    private bool m_isExperimentConfigurationEnabled = true;

    /// <summary>
    /// RQ Analysis Mode. 
    /// </summary>
    private RQAnalysisMode m_RQAnalysisMode;

    /// <summary>
    /// Whether suppress the message box to be shown.
    /// </summary>
    private bool m_suppressMessageBox;

    /// <summary>
    /// Dye efficiencies of the current plate
    /// </summary>
    private DyeEfficiencies m_dyeEfficiencies;

    #endregion

    #region constructor

    /// <summary>
    /// RelativeQuantityPlotSettingsViewModel constructor
    /// </summary>
    /// <param name="eventAggregator">PRISM event aggregator</param>
    /// <param name="service">Experiment service</param>
    /// <param name="container">Experiments container</param>
    [ImportingConstructor]
    public RelativeQuantityPlotSettingsViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
      : base(eventAggregator, service, container)
    {
    }

    #endregion

    #region properties

    /// <summary>
    /// Relative Quantity Setting Data
    /// </summary>
    public RelativeQuantityAnalysisSettingData RelativeQuantitySettingData { get; set; }

    /// <summary>
    /// MessageBox action
    /// </summary>
    public Action<string, string, MessageBoxCustomButton, MessageBoxCustomIcon> ShowMessageBoxAction { get; set; }

    /// <summary>
    /// MessageBox Function
    /// </summary>
    public Func<string, bool?> ShowMessageBoxFunc { get; set; }

    /// <summary>
    /// Shows and hides combobox with threshold terms onscreen.
    /// </summary>
    public ICommand MoreLessCommand { get; private set; }

    /// <summary>
    /// More Setting
    /// </summary>
    public bool IsMoreSetting
    {
      get
      {
        return m_isMoreSetting;
      }

      set
      {
        if (m_isMoreSetting == value)
        {
          return;
        }

        m_isMoreSetting = value;
        RaisePropertyChanged(() => IsMoreSetting);
        RelativeQuantitySettingData.IsMoreSetting = m_isMoreSetting;
      }
    }

    /// <summary>
    /// Provides a list of terms and their descriptions mapped to a plot
    /// </summary>
    public ObservableCollection<AnalysisTermData> ThresholdTermDataCollection
    {
      get
      {
        return m_thresholdTermDataCollection;
      }

      set
      {
        if (m_thresholdTermDataCollection == value)
        {
          return;
        }

        m_thresholdTermDataCollection = value;
        RaisePropertyChanged(() => ThresholdTermDataCollection);
      }
    }

    /// <summary>
    /// Flag for Fold change
    /// </summary>
    public bool IsFoldChange
    {
      get
      {
        return m_isFoldChange;
      }

      set
      {
        if (m_isFoldChange == value)
        {
          return;
        }

        m_isFoldChange = value;
        ApplyFoldChangeOff = !m_isFoldChange;
        // Before the settings object exists, only the local flags change; there is no audit, no
        // notification and no event.
        if (RelativeQuantitySettingData == null)
        {
          return;
        }

        RelativeQuantitySettingData.IsApplyFoldChange = m_isFoldChange;
        if (ApplicationConfigurations.InComplianceMode)
        {
          if (AuditTrailService != null && !m_ignoreAuditTrail)
          {
            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.SettingsModel, AuditProperty.ApplyFoldChange, m_isFoldChange, TwoStateMode.EnabledDisabled));
          }
        }
        RaisePropertyChanged(() => IsFoldChange);
        if (m_eventAggregator != null)
        {
          m_eventAggregator.GetEvent<RelativeQuantityChangedEvent>().Publish(new KeyValuePair<string, RelativeQuantitySettingsProperty>(Key, RelativeQuantitySettingsProperty.ApplyFoldChange));
        }
      }
    }

    /// <summary>
    /// Apply Fold Change Off
    /// </summary>
    public bool ApplyFoldChangeOff
    {
      get
      {
        return m_applyFoldChangeOff;
      }

      set
      {
        if (m_applyFoldChangeOff == value)
        {
          return;
        }

        m_applyFoldChangeOff = value;
        RaisePropertyChanged(() => ApplyFoldChangeOff);
      }
    }

    /// <summary>
    /// Flag for error bar
    /// </summary>
    public bool IsApplyErrorBar
    {
      get
      {
        return m_isApplyErrorBar;
      }

      set
      {
        if (m_isApplyErrorBar == value)
        {
          return;
        }

        // Error bars need replicates. Turning them on without replicates shows a warning and
        // returns before anything is stored, so the checkbox reverts.
        if ((value) && !(PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates) && ShowMessageBoxAction != null)
        {
          ShowMessageBoxAction(LocalizationManager.GetLocalizedString("ErrorBarUsageMessage"), LocalizationManager.ErrorBar, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);

          return;
        }

        m_isApplyErrorBar = value;
        ApplyErrorBarOff = !m_isApplyErrorBar;
        // The shared settings object must already exist. It is set in
        // PostUpdateForNewMultiPlateRunScreenSetModel or through
        // RelativeQuantityAnalysisDataCreateEvent.
        RelativeQuantitySettingData.IsApplyErrorBar = m_isApplyErrorBar;
        if (ApplicationConfigurations.InComplianceMode)
        {
          if (AuditTrailService != null && !m_ignoreAuditTrail)
          {
            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.SettingsModel, AuditProperty.ErrorBar, m_isApplyErrorBar, TwoStateMode.EnabledDisabled));
          }
        }
        RaisePropertyChanged(() => IsApplyErrorBar);
        if (m_eventAggregator != null)
        {
          m_eventAggregator.GetEvent<RelativeQuantityChangedEvent>().Publish(new KeyValuePair<string, RelativeQuantitySettingsProperty>(Key, RelativeQuantitySettingsProperty.ApplyErrorBar));
        }
      }
    }

    /// <summary>
    /// Apply Error Bar Off
    /// </summary>
    public bool ApplyErrorBarOff
    {
      get
      {
        return m_applyErrorBarOff;
      }

      set
      {
        if (m_applyErrorBarOff == value)
        {
          return;
        }

        m_applyErrorBarOff = value;
        RaisePropertyChanged(() => ApplyErrorBarOff);
      }
    }

    private ObservableCollection<DyeAmplificationEfficiency> m_amplificationEfficienciesDataSource = new ObservableCollection<DyeAmplificationEfficiency>();
    public ObservableCollection<DyeAmplificationEfficiency> AmplificationEfficiencies
    {
      get { return m_amplificationEfficienciesDataSource; }
      set
      {
        if (m_amplificationEfficienciesDataSource == value) return;
        m_amplificationEfficienciesDataSource = value;
        RaisePropertyChanged(() => AmplificationEfficiencies);
      }
    }

    /// <summary>
    /// LIVAK warning message indicator
    /// </summary>
    public bool ShowLivakWarningMessage
    {
      get
      {
        return m_showLivakWarningMessage;
      }

      set
      {
        if (m_showLivakWarningMessage == value)
        {
          return;
        }

        m_showLivakWarningMessage = value;
        RaisePropertyChanged(() => ShowLivakWarningMessage);
      }
    }

    private Dictionary<string, double> m_previousAmplificationValue = new Dictionary<string, double>();

    #endregion

    /// <summary>
    /// RQ Analysis Mode. 
    /// </summary>
    public RQAnalysisMode RQAnalysisMode
    {
      get
      {
        return m_RQAnalysisMode;
      }
      set
      {
        if (m_RQAnalysisMode == value)
          return;

        // The confirmation is only asked when moving to ΔΔCt while some efficiency is not exactly
        // 1.0, and not during programmatic changes (m_suppressMessageBox). If the user cancels or
        // closes the box (false or null), the mode is left unchanged and no audit entry is made.
        if (value == RQAnalysisMode.Livak && IsAllEfficiencies100Percent() == false && ShowMessageBoxFunc != null && m_suppressMessageBox == false)
        {
          var state = ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("PfafflToLivakWarning"));

          if (state == false || state == null)
            return;
        }

        // The audit entry is written before the field changes, so that m_RQAnalysisMode still
        // holds the old value for the "from" part of the entry.
        if (ApplicationConfigurations.InComplianceMode)
        {
          if (AuditTrailService != null && !m_ignoreAuditTrail)
          {
            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.SettingsModel, AuditPropertyType.RQMode, m_RQAnalysisMode.ToString(), value.ToString()));
          }
        }
        m_RQAnalysisMode = value;
          RaisePropertyChanged(() => RQAnalysisMode);

        // Efficiencies are editable only in Livak or Pfaffl, and only while standard-curve
        // efficiencies are not being applied. The setter also forces false outside RQ analysis
        // mode.
        IsEfficienciesEditable = value != RQAnalysisMode.Livak && !m_isApplyStdCurveEfficienciesToCQResult;
        IsDeltaDeltaCtSelected = value == RQAnalysisMode.Livak;
        if (value == RQAnalysisMode.Livak)
        {
          // ΔΔCt cannot use standard-curve efficiencies. Disabling the option also clears it (see
          // the IsApplyStdCurveEfficienciesToCQResultEnabled setter), and the other settings area
          // is told to disable its own copy.
          IsApplyStdCurveEfficienciesToCQResultEnabled = false;
          if (m_eventAggregator != null)
            m_eventAggregator.GetEvent<SynchronizeEfficienciesEnabledEvent>().Publish(Tuple.Create(Key, EfficienciesSettingsArea.RelativeQuantity, false));
        }

        // Outside ΔΔCt the enabled state is re-evaluated and shared with the other settings area.
        // In ΔΔCt the option stays disabled.
        if (value != RQAnalysisMode.Livak && AnalysisMode == AnalysisMode.Experiment)
        {
          UpdateApplyStdCurveEfficienciesToCQResultEnabledState(false);
        }

        // Passing false keeps the current list and only applies or undoes the 1.0 override for the
        // new mode.
        UpdateAmplificationEfficiencies(false);

        // The mode is written to every plate so that all plates are computed with the same method.
        for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
        {
          m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.RQAnalysisMode = value;
        }
          
        // The result is recomputed after the mode is stored on the plates, because the computation
        // reads the mode from there.
        if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
        {
          if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
          {
            var rqAnalysisResult = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
            if (rqAnalysisResult != null)
              rqAnalysisResult.ComputeAnalysisResult();
          }
        }
      }
    }

    #region Public Properties

    /// <summary>
    /// Is Efficiencies Editable
    /// </summary>
    public bool IsEfficienciesEditable
    {
      get
      {
        return m_isEfficienciesEditable;
      }
      set
      {
        if (m_isEfficienciesEditable == value)
        {
          return;
        }
        else
        {
          // MEA mode can't editable, due to the efficiency grid shows all dye efficiency from all plates and experiments, 
          // and need to be synchronized to all experimental grid and plate grids, the modification of which would be too much 
          // to be implemented in current stage.
          if (AnalysisMode != AnalysisMode.Experiment)
            value = false;

          m_isEfficienciesEditable = value;
          RaisePropertyChanged(() => IsEfficienciesEditable);
        }
      }
    }

    /// <summary>
    /// Is Normalizer Dye Exist.
    /// </summary>
    public bool IsNormalizerDyesExist
    {
      get
      {
        return m_isNormalizerDyesExist;
      }

      set
      {
        if (m_isNormalizerDyesExist == value)
        {
          return;
        }

        m_isNormalizerDyesExist = value;
        RaisePropertyChanged(() => IsNormalizerDyesExist);
      }
    }

    /// <summary>
    /// Flag for DeltaDeltaCt
    /// </summary>
    public bool IsDeltaDeltaCtSelected
    {
      get
      {
        return m_isDeltaDelatCtSelected;
      }
      set
      {
        if (m_isDeltaDelatCtSelected == value)
          return;
        m_isDeltaDelatCtSelected = value;
        RaisePropertyChanged(() => IsDeltaDeltaCtSelected);
      }
    }

    /// <summary>
    /// Flag for apply std curve efficiencies to cq result.
    /// </summary>
    public bool IsApplyStdCurveEfficienciesToCQResult
    {
      get
      {
        return m_isApplyStdCurveEfficienciesToCQResult;
      }
      set
      {
        if (m_isApplyStdCurveEfficienciesToCQResult == value)
          return;

        m_isApplyStdCurveEfficienciesToCQResult = value;
        RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResult);

        if (ApplicationConfigurations.InComplianceMode)
        {
          if (AuditTrailService != null && !m_ignoreAuditTrail)
          {
            AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.SettingsModel, AuditProperty.ApplyStdCurveEfficienciesToCQResults, m_isApplyStdCurveEfficienciesToCQResult, TwoStateMode.Standard));
          }
        }
        // The flag is stored on every plate; AssignStandardCurveAnalysisDataToEfficiencies reads
        // it per plate.
        for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
        {
          m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult = value;
        }

        if (value == true)
        {
          IsEfficienciesEditable = false;
          // Applying the standard-curve efficiencies here overwrites the current plate's values.
          GetStandardCurveAnalysisData();
        }
        else if (!IsDeltaDeltaCtSelected)
        {
          IsEfficienciesEditable = true;
        }

        if (m_eventAggregator != null)
        {
          // The Standard Curve settings area with the same Key receives this and mirrors the
          // checkbox.
          m_eventAggregator.GetEvent<SynchronizeEfficienciesEvent>().Publish(new KeyValuePair<string, bool>(Key, value));
        }
      }
    }

    /// <summary>
    /// Flag for IsApplyStdCurveEfficienciesToCQResult state.
    /// </summary>
    public bool IsApplyStdCurveEfficienciesToCQResultEnabled
    {
      get
      {
        return m_isApplyStdCurveEfficienciesToCQResultEnabled;
      }
      set
      {
        if (m_isApplyStdCurveEfficienciesToCQResultEnabled == value)
          return;

        // Outside RQ analysis mode the option is always disabled, whatever value is requested.
        if (AnalysisMode != AnalysisMode.Experiment)
          value = false;

        m_isApplyStdCurveEfficienciesToCQResultEnabled = value;
        RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResultEnabled);

        // A disabled option cannot stay checked. Unchecking goes through its setter, which writes
        // the plates, records an audit entry and broadcasts the change.
        if (value == false)
          IsApplyStdCurveEfficienciesToCQResult = false;
      }
    }

    /// <summary>
    /// IsExperimentConfigurationEnabled, this flag indicates whether enable experiment configuration related settings (in relative quantification settings tab and MEA settings tab).
    /// There're two types of enablement behaviors: behavior X and behavior Y, they will be applied to configurations individually, for instance, the apply standard effiency to cq result config could be 
    /// done on behavior X, and the RQ analysis mode config could be done on behavior Y.
    /// 
    /// Behavior X'
    /// Toggle by analysis mode change.
    /// In MEA mode the configuration is readonly.
    /// In RQ mode the configuration is editable.
    /// 
    /// Behavior Y
    /// Toggle by enablement variables change.
    /// If variable changes to True, configuration is editable.
    /// If variable changes to False, configuration is readonly.
    /// </summary>
    public bool IsExperimentConfigurationEnabled
    {
      get
      {
        return m_isExperimentConfigurationEnabled;
      }
      set
      {
        if (m_isExperimentConfigurationEnabled == value)
          return;

        m_isExperimentConfigurationEnabled = value;
        RaisePropertyChanged(() => IsExperimentConfigurationEnabled);
      }
    }

    #endregion

    protected override void AnalysisModeChanged(bool publishAnalysisModeChangedEvent)
    {
      // Experiment configuration can only be edited in RQ analysis mode.
      IsExperimentConfigurationEnabled = AnalysisMode == AnalysisMode.Experiment ? true : false;

      m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, new PlotsErrorMessageData()
      {
        PlotType = Plots.RelativeQuantity,
        HasError = false,
      }));

      if (publishAnalysisModeChangedEvent)
      {
        m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Publish(new KeyValuePair<string, Tuple<Plots, AnalysisMode>>(Key, Tuple.Create(Plots.RelativeQuantity, this.AnalysisMode)));
      }

      // Outside RQ mode efficiencies are never editable. Inside it, the same rule as in the
      // RQAnalysisMode setter applies.
      if (AnalysisMode != AnalysisMode.Experiment)
      {
        IsEfficienciesEditable = false;
      }
      else
      {
        IsEfficienciesEditable = RQAnalysisMode != RQAnalysisMode.Livak && !m_isApplyStdCurveEfficienciesToCQResult;
      }
    }

    /// <summary>
    /// Gets the default dye name of the optical path the target is assigned to.
    /// </summary>
    /// <param name="model">Single plate run screen set model</param>
    /// <param name="target">Assigned dye name</param>
    /// <returns>The default dye name, or the target when it is not assigned</returns>
    private string GetDyenameforTarget(SinglePlateRunScreenSetModel model, string target)
    {
      foreach (PlateProtocolWell well in model.PlateSetupScreenModel.PlateProtocol)
      {
        for (int i = 0; i < well.OpticalPathList.ElementCount; i++)
        {
          if (well.OpticalPathList[i].AssignedDyeName == target)
          {
            // The optical path is matched by position: index i in the well corresponds to index i
            // in DefaultOpticalPathList.
            return model.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeName;
          }
        }
      }

      return target;
    }

    /// <summary>
    /// Whether the dye is the reference dye of the plate protocol.
    /// </summary>
    /// <param name="singleModel">Single plate run screen set model</param>
    /// <param name="dyename">Dye name</param>
    /// <returns>True if the dye is the reference dye</returns>
    private bool IsReferenceDye(SinglePlateRunScreenSetModel singleModel, string dyename)
    {
      return singleModel.PlateSetupScreenModel.PlateProtocol.ReferenceDye == dyename;
    }

    /// <summary>
    /// SynchronizeEfficienciesToken
    /// </summary>
    private SubscriptionToken m_relativeQuantityAnalysisDataCreateToken = null;

    /// <summary>
    /// SynchronizeEfficienciesToken
    /// </summary>
    private SubscriptionToken m_synchronizeEfficienciesToken = null;

    /// <summary>
    /// SynchronizeEfficienciesEnabledToken
    /// </summary>
    private SubscriptionToken m_synchronizeEfficienciesEnabledToken = null;

    /// <summary>
    /// m_updateConvertedExperimentEvent
    /// Inits/heats RelativeQuantityPlotSettingsViewModel
    /// This has "Create" name but also updates the experiment's analysis data.
    /// </summary>
    private SubscriptionToken m_updateConvertedExperiment = null;

    /// <summary>
    /// Should we allow a toggle to MEA mode based on the experiment
    /// </summary>
    private SubscriptionToken m_toggleSelectedExperimentModeEventToken = null;

    /// <summary>
    /// Used to initiate disposal of local resources
    /// </summary>
    private SubscriptionToken m_unsubscribeEventHandlersEventToken = null;

    /// <summary>
    /// Load Instrument Data Completed Event Token
    /// </summary>
    private SubscriptionToken m_importInstrumentDataCompletedEventToken = null;

    /// <summary>
    /// Update plot config is Apply std curve to cqresult is enabled for MEA mode 
    /// </summary>
    private SubscriptionToken m_activePlotsChangedToken = null;

    #region methods

    /// <summary>
    /// Update new ViewModel settings.
    /// </summary>
    /// <param name="plateIndex">Plate index</param>
    private void UpdateNewPlateRunScreenSetModelSettings(int plateIndex)
    {
      // In ΔΔCt mode the shown efficiencies were forced to 1.0, so the saved real values go back
      // into the current plate's efficiency objects before the plate is switched. Otherwise 1.0
      // would stay stored on the plate that is being left.
      if (RQAnalysisMode == RQAnalysisMode.Livak)
      {
        for (int i = 0; i < AmplificationEfficiencies.Count; ++i)
        {
          foreach(var pair in m_previousAmplificationValue)
          {
            if (pair.Key == AmplificationEfficiencies[i].DyeName)
            {
              AmplificationEfficiencies[i].Efficiency = pair.Value;
            }
          }
        }
      }

      PlateIndex = plateIndex;
      PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[plateIndex];

      // The list is rebuilt from the new plate's DyeEfficiencies. Those live in its
      // AnalysisCriteria and are edited in place, not copied.
      m_dyeEfficiencies = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies;
     
      UpdateAmplificationEfficiencies(true);

      // The real values of the new plate are taken here, before
      // UpdateAmplificationEfficiencies(false) forces them to 1.0 in ΔΔCt mode. If the order were
      // swapped, 1.0 would be saved as the value to restore.
      m_previousAmplificationValue.Clear();

      for (int i = 0; i < AmplificationEfficiencies.Count; ++i)
      {
        m_previousAmplificationValue.Add(AmplificationEfficiencies[i].DyeName, AmplificationEfficiencies[i].Efficiency);
      }

      // This applies the current mode to the fresh list: in ΔΔCt every efficiency becomes 1.0,
      // otherwise the values just saved are written back.
      UpdateAmplificationEfficiencies(false);
    }

    #region Initialize/Dispose

    /// <summary>
    /// Initializes the commands.
    /// </summary>
    protected override void InitializeCommands()
    {
      base.InitializeCommands();

      MoreLessCommand = new RelayCommand(parameter =>
      {
        // Any command parameter other than the text "Visibility" collapses the extra settings.
        IsMoreSetting = parameter.ToString() == "Visibility";
      });
    }

    /// <summary>
    /// Subscribes to the event aggregator events.
    /// </summary>
    protected override void InitializeAggregateEvents()
    {
      base.InitializeAggregateEvents();

      m_relativeQuantityAnalysisDataCreateToken = m_eventAggregator.GetEvent<RelativeQuantityAnalysisDataCreateEvent>().Subscribe(
        data =>
        {
          // The handler is detached from the previous settings object before
          // UpdateAnalysisSettingsData replaces it, so it is not attached twice.
          if (RelativeQuantitySettingData != null)
          {
            RelativeQuantitySettingData.PropertyChanged -= RelativeQuantityAnalysisSettingData_PropertyChanged;
          }

          UpdateAnalysisSettingsData(data.Value);
        },
        ThreadOption.UIThread, true, data => data.Key == Key);

      m_synchronizeEfficienciesToken = m_eventAggregator.GetEvent<SynchronizeEfficienciesEvent>().Subscribe(
        data =>
        {
          IsApplyStdCurveEfficienciesToCQResult = data.Value;
        },
        ThreadOption.UIThread, true, data => data.Key == Key);

      m_synchronizeEfficienciesEnabledToken = m_eventAggregator.GetEvent<SynchronizeEfficienciesEnabledEvent>().Subscribe(
        data =>
        {
          IsApplyStdCurveEfficienciesToCQResultEnabled = data.Item3;
        },
        ThreadOption.UIThread, true, data => data.Item1 == Key && data.Item2 != EfficienciesSettingsArea.RelativeQuantity);

      m_updateConvertedExperiment = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe(
        data =>
        {
          PostUpdateForNewMultiPlateRunScreenSetModel();
        },
        ThreadOption.UIThread, true, data => data.Key == Key);

      m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Subscribe(
        data =>
        {
          ShowMEAOptions = !data.Value;
        },
        ThreadOption.UIThread, true, data => data.Key == Key);

      m_unsubscribeEventHandlersEventToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(
        key =>
        {
          UnsubscribeEvents();
        },
        ThreadOption.PublisherThread, true, key => key == Key);

      m_importInstrumentDataCompletedEventToken = m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Subscribe(
        data =>
        {
          InitializeFluorescenceTerm();
        },
        ThreadOption.UIThread, true, data => data.Key == Key);

      m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(
        ActivePlotsChanged,
        ThreadOption.UIThread, true, data => data.Key == Key && IsMultipleExperimentsType && data.Value.Item2 == Plots.RelativeQuantity);
    }

    /// <summary>
    /// Unsubscribe event aggregator events
    /// </summary>
    protected override void UnsubscribeEventAggregatorEvents()
    {
      base.UnsubscribeEventAggregatorEvents();

      if (m_eventAggregator != null && m_relativeQuantityAnalysisDataCreateToken != null)
      {
        m_eventAggregator.GetEvent<RelativeQuantityAnalysisDataCreateEvent>().Unsubscribe(m_relativeQuantityAnalysisDataCreateToken);
        m_relativeQuantityAnalysisDataCreateToken = null;
      }

      if (m_synchronizeEfficienciesToken != null)
      {
        m_eventAggregator.GetEvent<SynchronizeEfficienciesEvent>().Unsubscribe(m_synchronizeEfficienciesToken);
        m_synchronizeEfficienciesToken = null;
      }

      if (m_synchronizeEfficienciesEnabledToken != null)
      {
        m_eventAggregator.GetEvent<SynchronizeEfficienciesEnabledEvent>().Unsubscribe(m_synchronizeEfficienciesEnabledToken);
        m_synchronizeEfficienciesEnabledToken = null;
      }

      if (m_updateConvertedExperiment != null)
      {
        m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperiment);
        m_updateConvertedExperiment = null;
      }

      if (m_toggleSelectedExperimentModeEventToken != null)
      {
        m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
        m_toggleSelectedExperimentModeEventToken = null;
      }

      if (m_unsubscribeEventHandlersEventToken != null)
      {
        m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersEventToken);
        m_unsubscribeEventHandlersEventToken = null;
      }

      if (m_importInstrumentDataCompletedEventToken != null)
      {
        m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Unsubscribe(m_importInstrumentDataCompletedEventToken);
        m_importInstrumentDataCompletedEventToken = null;
      }

      if (m_activePlotsChangedToken != null)
      {
        m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
        m_activePlotsChangedToken = null;
      }
    }

    /// <summary>
    /// After view model's destruction we should unsubscribe to events if we've subscribed to the multi-model/analysis model.
    /// </summary>
    protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
    {
      base.PreUpdateForNewMultiPlateRunScreenSetModel();

      UnsubscribeEvents();
    }

    /// <summary>
    /// Set it up when the plate run screen set model object is set up
    /// (triggered from the base class to maintain multi/single seperation)
    /// </summary>
    protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
    {
      // Only RQ protocol runs that have plate analysis are set up. Otherwise no handlers are
      // attached and RelativeQuantitySettingData stays as it was.
      if (PlateRunScreenSetModel == null ||
          PlateRunScreenSetModel.CurrentProtocolType != ProtocolType.ComparativeQuantitation ||
          MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null)
        return;

      // The multi-experiment options appear only when more than one plate is loaded.
      ShowMEAOptions = IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1;

      if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 0)
      {
        // Backwards through the multi VM in order to remove active plates or replace 
        // the last plate loaded.
        for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
        {
          if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
          {
            PlateIndex = i;

            break;
          }
        }
      }
      else
      {
        PlateIndex = 0;
      }
      if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
      {
        MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult].AnalysisResultChanged += RelativeQuantity_AnalysisResultChanged;
      }

      if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
      {
        var thresholdResult = (ThresholdAnalysisResult)MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
        thresholdResult.DyeEfficienciesChanged += ThresholdAnalysisResult_DyeEfficienciesChanged;
      }

      // Everything set during this setup reflects stored state rather than user actions, so audit
      // recording is off until the end of the method.
      m_ignoreAuditTrail = true;
      MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged += new EventHandler<PlateAnalysisEventArgs>(PlateAnalysis_AnalysisResultChanged);
      MultiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocol_PropertyChanged;
      UpdateApplyStdCurveEfficienciesToCQResultEnabledState(true);
      // The field is assigned directly so that the setter does not audit, write to every plate or
      // broadcast while the view is loading.
      m_isApplyStdCurveEfficienciesToCQResult = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult;

      // A new settings object is created here. Publishing it below lets the other panels that
      // share this Key bind to the same instance through RelativeQuantityAnalysisDataCreateEvent.
      RelativeQuantitySettingData = new RelativeQuantityAnalysisSettingData(m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings);

      InitializeFluorescenceTerm();

      if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
      {
        MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged += TermSettings_PropertyChanged;
      }

      m_dyeEfficiencies = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies;
      // Restoring the stored mode must not ask the user to confirm ΔΔCt.
      m_suppressMessageBox = true;
      // m_dyeEfficiencies is assigned just before this line, because the mode setter reads it
      // through IsAllEfficiencies100Percent.
      RQAnalysisMode = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.RQAnalysisMode;
      m_suppressMessageBox = false;

      // The list is rebuilt after the mode is set. With true, the ΔΔCt 1.0 override is not applied
      // here.
      UpdateAmplificationEfficiencies(true);

      m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += AnalysisCriteria_ReplicateUsageChanged;

      if (EventAggregator != null)
      {
        EventAggregator.GetEvent<RelativeQuantityAnalysisDataCreateEvent>().Publish(new KeyValuePair<string, RelativeQuantityAnalysisSettingData>(Key, RelativeQuantitySettingData));
      }

      // This is read after the settings object has been published, so the restored state is the
      // one that any subscriber may have set.
      IsMoreSetting = RelativeQuantitySettingData.IsMoreSetting;
      m_ignoreAuditTrail = false;
    }

    protected override void RefreshAfterConvertExperiment()
    {
      PostUpdateForNewMultiPlateRunScreenSetModel();
    }

    private bool IsNormalizerDyeAssigned()
    {
      foreach (SinglePlateRunScreenSetModel singleModel in MultiPlateRunScreenSetModel)
      {
        IntegerVector selectedWells = singleModel.PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

        foreach (int index in selectedWells)
        {
          // Only the selected wells count; a normalizer in wells that are not selected is ignored.
          if (singleModel.PlateSetupScreenModel.PlateProtocol[index].HasNormalizingProbe == true)
          {
            return true;
          }
        }
      }

      return false;
    }

    #endregion

    #region Analysis Term Data

    /// <summary>
    /// Initializes terms list onscreen based on the protocol type.
    /// </summary>
    private void InitializeFluorescenceTerm()
    {
      if (ThresholdTermDataCollection != null)
        ThresholdTermDataCollection.Clear();

      ThresholdTermDataCollection = new ObservableCollection<AnalysisTermData>();
      foreach (Model.Analysis.AnalysisTerm item in Model.Analysis.AnalysisTermSettings.ThresholdTermsCollection)
      {
        AnalysisTermData analysisTermData = new AnalysisTermData();
        analysisTermData.AnalysisTerm = item;
        analysisTermData.Description = Model.Analysis.AnalysisTermSettings.TermsDescription[item];
        analysisTermData.IsChecked = item == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
        if (analysisTermData.IsChecked)
        {
          m_selectedFluorescenceTerm = item;
        }
        analysisTermData.PropertyChanged += AnalysisTermData_PropertyChanged;
        m_thresholdTermDataCollection.Add(analysisTermData);
      }

      // This is important to get the IsMouseOver Trigger to work correctly
      RaisePropertyChanged(() => ThresholdTermDataCollection);
    }

    #endregion

    #region Data Model Updaters

    /// <summary>
    /// Updates analysis settings data UI.
    /// </summary>
    /// <param name="data">AnalysisSettingsData instance</param>
    private void UpdateAnalysisSettingsData(RelativeQuantityAnalysisSettingData data)
    {
      // Copying values from the shared settings object is not a user change, so no audit entries
      // are made.
      m_ignoreAuditTrail = true;
      RelativeQuantitySettingData = data;
      RelativeQuantitySettingData.PropertyChanged += RelativeQuantityAnalysisSettingData_PropertyChanged;
      IsFoldChange = RelativeQuantitySettingData.IsApplyFoldChange;
      ApplyFoldChangeOff = !IsFoldChange;
      IsApplyErrorBar = RelativeQuantitySettingData.IsApplyErrorBar;
      ApplyErrorBarOff = !IsApplyErrorBar;
      m_ignoreAuditTrail = false;
    }

    #endregion

    #region ApplyErrorBar

    /// <summary>
    /// Show Error Bar
    /// </summary>
    private void ShowErrorBar()
    {
      if (!(PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates))
      {
        m_ignoreAuditTrail = true;
        ApplyErrorBarOff = true;
        // ApplyErrorBarOff is set first, and IsApplyErrorBar is derived from it, which gives
        // false. Turning error bars off never triggers the replicate warning.
        IsApplyErrorBar = !ApplyErrorBarOff;
        m_ignoreAuditTrail = false;
        if (ShowMessageBoxAction != null)
        {
          ShowMessageBoxAction(LocalizationManager.GetLocalizedString("ErrorBarUsageMessage"), LocalizationManager.ErrorBar, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
        }
      }
    }

    #endregion

    /// <summary>
    /// Get StandardCurveAnalysisData
    /// </summary>
    private void AssignStandardCurveAnalysisDataToEfficiencies()
    {
      if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
      {
        if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult) == true)
        {
          var standardCurveAnalysisResult = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;
          if (standardCurveAnalysisResult != null)
          {
            for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; ++i)
            {
              if (m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult)
              {
                var dyeEfficiencies = m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies;
                var dyes = dyeEfficiencies.Keys.ToArray();

                for (int j = 0; j < dyes.Length; ++j)
                {
                  // A result is matched by plate, dye and the selected threshold term. Only the
                  // first match is used.
                  IEnumerable<StandardCurveResults> results = standardCurveAnalysisResult.StandardCurveResults[AnalysisMode.SingleStandardRelativeQuantitation].Where(p => p.PlateIndex == i && p.AssignedDyeName == dyes[j] && p.ThresholdType == m_selectedFluorescenceTerm);
                  if (results.Count() > 0)
                  {
                    double efficiency = results.First().ResultData.Efficiency;
                    // NaN efficiencies are skipped, and identical values are not written, so an
                    // unchanged curve causes no recompute.
                    if (double.IsNaN(efficiency) == false && m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies[dyes[j]].Efficiency != efficiency)
                    {
                      m_recomputeRelativeQuantityResult = true;
                      m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies[dyes[j]].Efficiency = efficiency;
                    }
                  }
                }
              }
            }
          }

          // The recompute is done once after all plates are updated, not once per dye.
          if (m_recomputeRelativeQuantityResult)
          {
            m_recomputeRelativeQuantityResult = false;
            RecomputeRelativeQuantityAnalysisResult();
          }
        }
      }
    }

    /// <summary>
    /// Get StandardCurveAnalysisData
    /// </summary>
    private bool GetStandardCurveAnalysisData()
    {
      if (IsMultipleExperimentsType)
      {
        AssignStandardCurveAnalysisDataToEfficiencies();
      }

      // If no plate has been bound, the option is reported as unavailable.
      if (m_dyeEfficiencies == null)
      {
        return false;
      }

      bool result = false;

      var dyes = m_dyeEfficiencies.Keys.ToArray();

      if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
      {
        if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult) == true)
        {
          var standardCurveAnalysisResult = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;
          if (standardCurveAnalysisResult != null)
          {
            for (int i = 0; i < dyes.Length; ++i)
            {
              IEnumerable<StandardCurveResults> results = standardCurveAnalysisResult.StandardCurveResults[AnalysisMode.SingleStandardRelativeQuantitation].Where(p => p.PlateIndex == PlateIndex && p.AssignedDyeName == dyes[i] && p.ThresholdType == m_selectedFluorescenceTerm);
              if (results.Count() > 0)
              {
                double efficiency = results.First().ResultData.Efficiency;
                // The function returns true when at least one dye on the current plate has a
                // non-NaN standard-curve efficiency, even if synchronization is off. This result
                // decides whether the option is enabled.
                if (double.IsNaN(efficiency) == false)
                {
                  // Efficiencies are only overwritten when the current plate has synchronization
                  // switched on.
                  if (m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult)
                  {
                    m_dyeEfficiencies[dyes[i]].Efficiency = efficiency;
                  }
                  result = true;
                }
              }
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Update ApplyStdCurveEfficienciesToCQResultEnabled.
    /// </summary>
    /// <param name="byPassSynchronizationEvent">Set true to bypass the IsApplyStdCurveEfficienciesToCQResultEnabled synchronization event.</param>
    private void UpdateApplyStdCurveEfficienciesToCQResultEnabledState(bool byPassSynchronizationEvent)
    {
      if (!MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
      {
        IsApplyStdCurveEfficienciesToCQResultEnabled = false;

        return;
      }

      IAnalysisResult analysisResult = MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult];

      // A standard-curve result that has no data cannot supply efficiencies, so the option is
      // disabled. Disabling it also unchecks it.
      if (!analysisResult.HasData)
      {
        IsApplyStdCurveEfficienciesToCQResultEnabled = false;

        return;
      }

      // The option is enabled only when the standard curve yields at least one usable efficiency
      // for the current plate.
      IsApplyStdCurveEfficienciesToCQResultEnabled = GetStandardCurveAnalysisData();
      if (!byPassSynchronizationEvent && m_eventAggregator != null)
      {
        // Synchronize IsApplyStdCurveEfficienciesToCQResultEnabled to Standard analysis tab.
        // Do not synchronize IsApplyStdCurveEfficienciesToCQResult because it could bring low frequent issue we don't know the reason up to now.
        m_eventAggregator.GetEvent<SynchronizeEfficienciesEnabledEvent>().Publish(Tuple.Create(Key, EfficienciesSettingsArea.RelativeQuantity, true));
      }
    }

    private bool IsAllEfficiencies100Percent()
    {
      foreach (var dyeEfficiency in m_dyeEfficiencies)
      {
        // The check is exact equality with 1.0; a value such as 0.9999 counts as not 100 %. If
        // m_dyeEfficiencies is empty, the result is true.
        if (dyeEfficiency.Value.Efficiency != 1f)
          return false;
      }

      return true;
    }

    /// <summary>
    /// update Amplification efficiencies
    /// </summary>
    /// <param name="refreshList">Flag for refreshing</param>
    private void UpdateAmplificationEfficiencies(bool refreshList)
    {
      if (m_analysisMode == AnalysisMode.Experiment)
      {
        if (refreshList)
        {
          for (int i = 0; i < AmplificationEfficiencies.Count; ++i)
          {
            AmplificationEfficiencies[i].PropertyChanged -= AmplificationDyeEfficiencies_PropertyChanged;
          }

          AmplificationEfficiencies.Clear();
          foreach (var item in m_dyeEfficiencies.Values)
          {
            AmplificationEfficiencies.Add(item);
          }

          for (int i = 0; i < AmplificationEfficiencies.Count; ++i)
          {
            AmplificationEfficiencies[i].PropertyChanged += AmplificationDyeEfficiencies_PropertyChanged;
          }

          RaisePropertyChanged(() => AmplificationEfficiencies); 
        }
        else if (RQAnalysisMode == RQAnalysisMode.Livak)
        {
          // ΔΔCt assumes 100 % efficiency, so each dye's value is saved by DyeName and then set to
          // 1.0. For example, FAM 0.95 is saved and shown as 1.0; a later switch to Livak or
          // Pfaffl restores 0.95. Dictionary.Add throws on a duplicate DyeName, so dye names in
          // the list must be unique.
          m_previousAmplificationValue.Clear();

          for (int i = 0; i < AmplificationEfficiencies.Count; ++i)
          {
            m_previousAmplificationValue.Add(AmplificationEfficiencies[i].DyeName, AmplificationEfficiencies[i].Efficiency);

            // Setting Efficiency raises PropertyChanged, so each assignment triggers a recompute
            // of the relative quantity result through
            // AmplificationDyeEfficiencies_PropertyChanged.
            AmplificationEfficiencies[i].Efficiency = 1.0;
          }
        }
        else
        {
          // In the other modes each efficiency is restored by dye name. Dyes with no saved entry
          // keep their current value.
          for (int i = 0; i < AmplificationEfficiencies.Count; ++i)
          {
            foreach (var pair in m_previousAmplificationValue)
            {
              if (pair.Key == AmplificationEfficiencies[i].DyeName)
              {
                AmplificationEfficiencies[i].Efficiency = pair.Value;
              }
            }
          }
        }

        // Outside ΔΔCt the "enabled" state is re-read after every list change; the checked state
        // always is. In Livak or Pfaffl they can depend on standard-curve efficiencies that have
        // just been applied. In ΔΔCt the option stays disabled.
        if (RQAnalysisMode != RQAnalysisMode.Livak)
          UpdateApplyStdCurveEfficienciesToCQResultEnabledState(true);
        // The backing field is set from the plate criteria rather than through the setter. This
        // avoids an audit entry, a write to every plate and a SynchronizeEfficienciesEvent
        // broadcast; only PropertyChanged is raised below.
        m_isApplyStdCurveEfficienciesToCQResult = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult;

        RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResult);

        if (m_isApplyStdCurveEfficienciesToCQResult)
        {
          IsEfficienciesEditable = false;
        }
        else if (!IsDeltaDeltaCtSelected)
        {
          IsEfficienciesEditable = true;
        }
      }
      else
      {
        for (int i = 0; i < AmplificationEfficiencies.Count; ++i)
        {
          AmplificationEfficiencies[i].PropertyChanged -= AmplificationDyeEfficiencies_PropertyChanged;
        }

        // Outside RQ mode the list is emptied. In ΔΔCt the real values are first put back into the
        // shared efficiency objects so that they do not keep 1.0 after the list is cleared.
        if (RQAnalysisMode == RQAnalysisMode.Livak)
        {
          for (int i = 0; i < AmplificationEfficiencies.Count; ++i)
          {
            foreach (var pair in m_previousAmplificationValue)
            {
              if (pair.Key == AmplificationEfficiencies[i].DyeName)
              {
                AmplificationEfficiencies[i].Efficiency = pair.Value;
              }
            }
          }
        }

        AmplificationEfficiencies.Clear();
        m_previousAmplificationValue.Clear();
        // The fields are written directly so that the setters' cascades (forcing the checkbox off,
        // audit, plate writes, event) do not run. The UI is told through the two notifications
        // that follow.
        m_isApplyStdCurveEfficienciesToCQResultEnabled = false;
        m_isApplyStdCurveEfficienciesToCQResult = false;
        RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResultEnabled);
        RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResult);
      }
    }

    public void UnsubscribeEvents()
    {
      if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null)
      {
        AnalysisScreenModel analysisModel = MultiPlateRunScreenSetModel.AnalysisModel;

        if (analysisModel != null && analysisModel.PlateAnalysis != null && analysisModel.PlateAnalysis.AnalysisResults != null)
        {
          if (analysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
          {
            analysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult].AnalysisResultChanged -= RelativeQuantity_AnalysisResultChanged;
          }

          analysisModel.PlateAnalysis.AnalysisResultChanged -= PlateAnalysis_AnalysisResultChanged;

          if (analysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
          {
            var thresholdResult = analysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult] as ThresholdAnalysisResult;
            if (thresholdResult != null)
              thresholdResult.DyeEfficienciesChanged -= ThresholdAnalysisResult_DyeEfficienciesChanged;
          }
        }

        foreach (SinglePlateRunScreenSetModel singleModel in MultiPlateRunScreenSetModel)
        {
          if (singleModel != null && singleModel.PlateSetupScreenModel != null && singleModel.PlateSetupScreenModel.PlateProtocol != null)
            singleModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocol_PropertyChanged;
        }

        if (analysisModel != null && analysisModel.TermSettings != null)
        {
          analysisModel.TermSettings.PropertyChanged -= TermSettings_PropertyChanged;
        }
      }

      if (AmplificationEfficiencies != null)
      {
        for (int i = 0; i < AmplificationEfficiencies.Count; i++)
        {
          AmplificationEfficiencies[i].PropertyChanged -= AmplificationDyeEfficiencies_PropertyChanged;
        }
        AmplificationEfficiencies.Clear();
      }

      if (m_previousAmplificationValue != null)
      {
        m_previousAmplificationValue.Clear();
      }

      if (PlateRunScreenSetModel != null && PlateRunScreenSetModel.AnalysisScreenModel != null && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
      {
        PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= AnalysisCriteria_ReplicateUsageChanged;
      }

      if (m_thresholdTermDataCollection != null && m_thresholdTermDataCollection.Count > 0)
      {
        for (int i = 0; i < m_thresholdTermDataCollection.Count; i++)
        {
          // remove listener
          m_thresholdTermDataCollection[i].PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(AnalysisTermData_PropertyChanged);
        }
      }

      if (RelativeQuantitySettingData != null)
      {
        RelativeQuantitySettingData.PropertyChanged -= RelativeQuantityAnalysisSettingData_PropertyChanged;
      }
    }

    /// <summary>
    /// AnalysisCriteria_ReplicateUsageChanged
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">EventArgs</param>
    private void AnalysisCriteria_ReplicateUsageChanged(object sender, EventArgs e)
    {
      m_ignoreAuditTrail = true;
      if (!PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates)
      {
        // This only ever turns error bars off when replicates are disabled. Turning replicates
        // back on does not re-enable them.
        IsApplyErrorBar = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates;
      }
      m_ignoreAuditTrail = false;
    }

    /// <summary>
    /// Initiator of the recompute results process, based on the change of a single efficiency value
    /// </summary>
    /// <param name="sender">efficiency value</param>
    /// <param name="e">args</param>
    private void AmplificationDyeEfficiencies_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Efficiency")
      {
        // This clears any pending flag, because the recompute below already covers it.
        m_recomputeRelativeQuantityResult = false;
        RecomputeRelativeQuantityAnalysisResult();
      }
    }

    /// <summary>
    /// Recompute RelativeQuantityAnalysisResults.
    /// </summary>
    private void RecomputeRelativeQuantityAnalysisResult()
    {
      if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
      {
        if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
        {
          var relativeQuantityAnalysisResult = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
          if (relativeQuantityAnalysisResult != null)
          {
            // recompute amplification efficiency and copy number.
            relativeQuantityAnalysisResult.ComputeAnalysisResult();
          }
        }
      }
    }

    /// <summary>
    /// Threshold Term Data Event.
    /// Whenever a threshold term changes then it is also changed in the plate run screenset 
    /// model. The model values are then used elsewhere in the program. This method
    /// runs off an event coming from the ViewModel.  The ViewModel has a collection
    /// of THREE threshold terms wrapping THE ONE single term. This can happen when either 
    /// the ViewModel or the Model is ready...it's a constant deadlock.
    /// 
    /// Now we have to ignore a bunch of updates when we're just SETTING the model from the view model.  Fun
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">PropertyChangedEventArgs</param>
    private void AnalysisTermData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "IsChecked")
      {
        IEnumerable<AnalysisTermData> analysisTermDatums = m_thresholdTermDataCollection.Where(d => d.AnalysisTerm == (sender as AnalysisTermData).AnalysisTerm);
        if (analysisTermDatums.Count() > 0)
        {
          AnalysisTermData analysisTermData = analysisTermDatums.ElementAt(0);
          if (analysisTermData.IsChecked == true)
          {
            // Re-checking the current term, or the echo from TermSettings_PropertyChanged, returns
            // here. This stops the model and view model from updating each other in a loop.
            if (analysisTermData.AnalysisTerm == m_selectedFluorescenceTerm)
            {
              return;
            }

            if (CheckForAlleleManualGenotypeCall(analysisTermData) == false)
            {
              return;
            }

            //Audit Trail Additions
            if (Agilent.AriaMx.Infrastructure.ApplicationConfigurations.InComplianceMode && AuditTrailService != null)
            {
              string oldTerm = m_selectedFluorescenceTerm.ToString();
              string newTerm = analysisTermData.AnalysisTerm.ToString();
              
              // An audit entry is only made when both term names are also AuditProperty members.
              // Other terms change without an entry.
              if (Enum.IsDefined(typeof(AuditProperty), oldTerm) && Enum.IsDefined(typeof(AuditProperty), newTerm))
              {
                AuditProperty oldProperty = (AuditProperty)Enum.Parse(typeof(AuditProperty), oldTerm, true);
                AuditProperty newProperty = (AuditProperty)Enum.Parse(typeof(AuditProperty), newTerm, true);
                AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.SettingsModel, AuditPropertyType.FluorescenceTerm, oldProperty, newProperty));
              }
            }
            m_selectedFluorescenceTerm = analysisTermData.AnalysisTerm;

            // Set the model value not the ViewModel value, so that it's shared across the program.

            MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm = analysisTermData.AnalysisTerm;
            // Standard-curve results are filtered by threshold term, so the efficiencies are
            // re-read for the new term.
            AssignStandardCurveAnalysisDataToEfficiencies();
            if (IsMultipleExperimentsType)
            {
              UpdateAmplificationEfficiencies(true);
            }
          }
        }
      }
    }

    /// <summary>
    /// Greys out analysis term radio button based on data type (by property).
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">PropertyChangedEventArgs</param>
    private void TermSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // EndsWith also matches any property whose name ends in "ThresholdTerm".
      if (e.PropertyName.EndsWith("ThresholdTerm"))
      {
        // If the view model already shows the model's term, the change came from here and nothing
        // more is needed.
        if (m_selectedFluorescenceTerm == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm)
        {
          return;
        }

        IEnumerable<AnalysisTermData> analysisTermDatums = m_thresholdTermDataCollection.Where(d => d.AnalysisTerm == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm);
        if (analysisTermDatums.Count() > 0)
        {
          AnalysisTermData analysisTermData = analysisTermDatums.ElementAt(0);
          analysisTermData.IsChecked = true;
          foreach (AnalysisTermData item in ThresholdTermDataCollection)
          {
            if (item != analysisTermData)
            {
              item.IsChecked = false;
            }
          }
        }
      }
    }

    /// <summary>
    /// Synchronized apply fold change and error bar settings between screen settings and plot settings panel.
    /// When settings change from plot setting panel then synchronize to screen.
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">PropertyChangedEventArgs</param>
    private void RelativeQuantityAnalysisSettingData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      m_ignoreAuditTrail = true;
      if (e.PropertyName == "IsApplyFoldChange")
      {
        if (IsFoldChange != RelativeQuantitySettingData.IsApplyFoldChange)
        {
          IsFoldChange = RelativeQuantitySettingData.IsApplyFoldChange;
        }
      }
      else if (e.PropertyName == "IsApplyErrorBar")
      {
        if (IsApplyErrorBar != RelativeQuantitySettingData.IsApplyErrorBar)
        {
          IsApplyErrorBar = RelativeQuantitySettingData.IsApplyErrorBar;
        }
      }

      m_ignoreAuditTrail = false;
    }

    /// <summary>
    /// Handle the threshold analysis result's DyeEfficienciesChanged event.
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">Event arguments</param>
    private void ThresholdAnalysisResult_DyeEfficienciesChanged(object sender, EventArgs e)
    {
      UpdateAmplificationEfficiencies(true);
    }

    /// <summary>
    /// Whenever the analysis results change (rq, quant, etc) for multi-plates this will update certain
    /// coordinating settings. Also updates the Fold change and Error Bar settings for multi-plates
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">AnalysisResultEventArgs</param>
    private void RelativeQuantity_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
    {
      // Nothing runs until a plate's efficiencies have been bound in
      // PostUpdateForNewMultiPlateRunScreenSetModel or in a plate switch.
      if (m_dyeEfficiencies == null)
      {
        return;
      }

      // Mode changes made here follow from the data rather than from the user, so no audit entries
      // are recorded for them.
      m_ignoreAuditTrail = true;

      IsNormalizerDyesExist = IsNormalizerDyeAssigned();
      if (m_isNormalizerDyesExist == true)
      {
        if (RQAnalysisMode == RQAnalysisMode.Pfaffl)
        {
          m_suppressMessageBox = true;
          // With a normalizer present, Pfaffl is replaced: it becomes ΔΔCt when every efficiency
          // is exactly 1.0, and Livak otherwise. m_suppressMessageBox stops the ΔΔCt confirmation
          // for this automatic switch.
          RQAnalysisMode = IsAllEfficiencies100Percent() ? RQAnalysisMode.Livak : RQAnalysisMode.Livak;
          m_suppressMessageBox = false;
        }
      }
      else
      {
        // Without a normalizer only Pfaffl is kept. This assignment does not suppress the message
        // box, but the prompt only appears for ΔΔCt.
        RQAnalysisMode = RQAnalysisMode.Pfaffl;
      }

      if (IsMultipleExperimentsType && AnalysisMode != AnalysisMode.Experiment)
      {
        UpdateAmplificationEfficiencies(true);
      }

      m_ignoreAuditTrail = false;
    }

    /// <summary>
    /// Handle the plate analysis result changed event.
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">Event arguments</param>
    private void PlateAnalysis_AnalysisResultChanged(object sender, PlateAnalysisEventArgs e)
    {
      if (!IsApplyStdCurveEfficienciesToCQResult)
      {
        return;
      }

      m_ignoreAuditTrail = true;
      UpdateApplyStdCurveEfficienciesToCQResultEnabledState(false);
      m_ignoreAuditTrail = false;
    }

    /// <summary>
    /// Event handler for recalculating the fluorescence table when PlateProtocol changes
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">PropertyChangedEventArgs</param>
    private void PlateProtocol_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null && MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null && MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null)
      {
        if (MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
        {
          var thresholdResult = (ThresholdAnalysisResult)MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
          // Dye efficiencies depend on the protocol; recomputing them raises
          // DyeEfficienciesChanged, which rebuilds the list.
          thresholdResult.ComputeDyeEfficiency();
        }
      }
    }

    /// <summary>
    /// Handles the change of the active plot and its analysis mode.
    /// </summary>
    /// <param name="activePlot">Key, plate index, plot and analysis mode</param>
    private void ActivePlotsChanged(KeyValuePair<string, Tuple<int, Plots, AnalysisMode>> activePlot)
    {
      // Notifications for a plate index beyond the loaded plates are ignored.
      if (m_multiPlateRunScreenSetModel.PlateCount > activePlot.Value.Item1)
      {
        AnalysisMode modeChanged = activePlot.Value.Item3;
        // The field is written directly, so the base AnalysisModeChanged logic does not run; the
        // UI is notified at the end.
        m_analysisMode = modeChanged;
        if (m_analysisMode == AnalysisMode.Experiment)
        {
          UpdateNewPlateRunScreenSetModelSettings(activePlot.Value.Item1);
        }
        else
        {
          UpdateAmplificationEfficiencies(true);
        }

        // ΔΔCt keeps the standard-curve option disabled after a plate switch. Only the field is
        // changed, so the checkbox value is left alone.
        if(RQAnalysisMode == RQAnalysisMode.Livak)
        {
          m_isApplyStdCurveEfficienciesToCQResultEnabled = false;
          RaisePropertyChanged(() => IsApplyStdCurveEfficienciesToCQResultEnabled);
        }
        RaisePropertyChanged(() => AnalysisMode);
      }
    }
    #endregion
  }
}
