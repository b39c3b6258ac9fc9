/*
 * Drives the row of plot-type buttons on an analysis screen. For each plot type it keeps four
 * things: an availability flag (IsXxxVisible, whether the button can be used), a show flag
 * (IsShowXxx, whether the plot is selected), and a warning icon with its tooltip. Availability
 * comes from the protocol type in InitializePlotAvailability, combined with which analysis results
 * exist, and RefreshPlotsVisibility revisits it when results change. Show changes go out as
 * PlotsSelectionChangedEvent keyed by this.Key, and the plot area answers through aggregator
 * events filtered by the same key. PostUpdateForNewMultiPlateRunScreenSetModel is the rebuild
 * path: it unhooks model events, clears state, rehooks, recomputes availability and refreshes.
 * Flags such as m_isPostUpdate, m_isInitiliazing and m_isChangedFromPlotsAreaVM hold back
 * republishing while the code itself is changing state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.Analysis.Events;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// MEF exports this view model with a NonShared creation policy, so each import gets its own
    /// instance, and that instance filters every aggregator event by its own Key.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PlotsViewModel : QPCRViewModelBase, IMultipleExperiments
    {
        #region fields

        /// <summary>
        /// Last instrument-data state announced through UpdateHasInstrumentDataEvent.
        /// RefreshPlotsVisibility publishes only when the plate's HaveData differs from this value.
        /// PostUpdate resets it to false, so after a rebuild a plate with data is announced again.
        /// </summary>
        bool m_hasData;
        /// <summary>
        /// True only while the TotalPlotVisibilityChangeEvent handler assigns ArrangeMode. It stops
        /// the ArrangeMode setter from publishing PlotArrangeModeChangeEvent back to the plot area
        /// that reported the change.
        /// </summary>
        bool m_changedFromPlotAreaView;

        /// <summary>
        /// Protocol-level availability per plot type, computed by InitializePlotAvailability. A
        /// button is made available only when its flag here is true and the matching analysis
        /// result exists.
        /// </summary>
        bool m_isEnableAmpPlots;
        bool m_isEnableStandardCurve;
        bool m_isEnableRawDerivativeCurve;
        bool m_isEnableDifferentPlot;
        bool m_isEnableRelativeQuantityPlot;
        bool m_isEnableAlleleDeterminationPlot;
        bool m_isEnablePopulationDistribution;

        /// <summary>
        /// Backing fields for the show flags. UpdatePlotStates writes them directly and raises
        /// PropertyChanged itself, bypassing the setters so that no selection event is published
        /// from there.
        /// </summary>
        bool m_isShowAmpPlots;
        bool m_isShowRawDerivativeCurve;
        bool m_isShowDifferencePlots;
        bool m_isShowStandardCurve;
        bool m_isShowRelativeQuantityPlot;
        bool m_isShowAlleleDeterminationPlot;
        bool m_isShowPopulationDistribution;

        /// <summary>
        /// Backing fields for button availability. Setting one to false through its setter also
        /// clears the matching show flag.
        /// </summary>
        bool m_isAmpPlotsVisible;
        bool m_isRawDerivativeCurveVisible;
        bool m_isDifferencePlotsVisible;
        bool m_isStandardCurveVisible;
        bool m_isRelativeQuantityPlotsVisible;
        bool m_isAlleleDeterminationPlotsVisible;
        bool m_isPopulationDistributionVisible;

        /// <summary>
        /// Warning icon flags and tooltip texts. They are filled from
        /// PlotErrorMessageDataChangedEvent through SetWarningIconAndTooltip.
        /// </summary>
        bool m_isShowWarningAmpPlots;
        bool m_isShowWarningRawDerivativeCurve;
        bool m_isShowWarningDifferencePlots;
        bool m_isShowWarningStandardCurve;
        bool m_isShowWarningRelativeQuantityPlot;
        bool m_isShowWarningAlleleDeterminationPlot;
        bool m_isShowWarningPopulationDistribution;

        string m_warningMessageAmpPlots;
        string m_warningMessageRawDerivativeCurve;
        string m_warningMessageDifferencePlots;
        string m_warningMessageStandardCurve;
        string m_warningMessageRelativeQuantityPlot;
        string m_warningMessageAlleleDeterminationPlot;
        string m_warningMessagePopulationDistribution;

        PlotArrangementMode m_arrangeMode;
        /// <summary>
        /// Plot last reported active through PlotActiveChanged. SetActivePlots compares against it
        /// to ignore a repeated activation of the same plot.
        /// </summary>
        Plots m_activePlots = Plots.None;
        /// <summary>
        /// While true, RaisePlotsSelectionChangedEvent still updates the per-plot state dictionary
        /// but publishes nothing. ResetPlotsData and the multiple-experiment branch of
        /// RefreshPlotsVisibility set it around their bulk changes.
        /// </summary>
        bool m_isInitiliazing;
        /// <summary>
        /// Set inside the multiple-experiment block of RefreshPlotsVisibility when the reselection
        /// was not caused by a newly appearing standard curve. Together with m_isInitiliazing it
        /// gates the per-plot disabled notices in that method.
        /// </summary>
        bool m_raisePlotChange;
        /// <summary>
        /// True for the duration of PostUpdate. It makes RefreshPlotsVisibility skip its
        /// reselection block, so a rebuild only recomputes availability and instrument-data state.
        /// </summary>
        bool m_isRefreshPlots;
        /// <summary>
        /// True for the duration of PostUpdate. It blocks both RaisePlotsSelectionChangedEvent and
        /// the ArrangeMode publish, so the many resets during a rebuild produce no events.
        /// </summary>
        bool m_isPostUpdate;
        /// <summary>
        /// True while SetButtonStatusToTrueFalse applies a state that came from the plot area. The
        /// show setters then neither rewrite the dictionary nor publish the change back.
        /// </summary>
        bool m_isChangedFromPlotsAreaVM;

        /// <summary>
        /// Number of plot slots the plot area holds. In single-experiment mode it is the count of
        /// available plots; in multiple-experiment mode it is the number of unfiltered plates, and
        /// the plot area can also report it.
        /// </summary>
        int m_noOfPlotExist;

        /// <summary>
        /// Available plot types collected by CountTotalNumberOfVisiblePlot. The list is published
        /// as is with TotalNumberOfPlot, so the same instance is cleared and refilled on each
        /// count.
        /// </summary>
        List<Plots> m_visiblePlotList = new List<Plots>();

        /// <summary>
        /// Remembered show state per plot type, used when ShowSelectedExperimentDataOnly is off.
        /// ResetPlotsData fills it with six entries, all false, only for multiple-experiment types.
        /// It has no PopulationDistribution entry unless RaisePlotsSelectionChangedEvent adds one.
        /// Turning one entry on turns all the others off.
        /// </summary>
        Dictionary<Plots, bool> m_plotsVisibileStates = new Dictionary<Plots, bool>();

        // Event subscription tokens
        SubscriptionToken m_experimentRunStopToken;
        /// <summary>
        /// Each subscription token in this group is unsubscribed and set to null in
        /// UnsubscribeEventAggregatorEvents, so that method can safely run more than once.
        /// </summary>
        SubscriptionToken m_unsubscribeEventHandlersToken;
        SubscriptionToken m_normalizerDyeChangedToken;
        SubscriptionToken m_totalPlotVisibilityChangeEventToken;
        SubscriptionToken m_updatePlotButtonStatusChangedToken;
        SubscriptionToken m_setActivePlotVisibilityEventToken;
        SubscriptionToken m_plotsErrorMessageDataChangedToken;
        SubscriptionToken m_modeChangeToFloatingModeEventChangedToken;
        SubscriptionToken m_selectedWellTypeChangedToken;
        SubscriptionToken m_updateConvertedExperiment;
        SubscriptionToken m_toggleSelectedExperimentModeEventToken;
        SubscriptionToken m_getNoOfPlotExistEventChangedToken;
        SubscriptionToken m_getPlotsViewMaxWidthChangeEventToken;
        SubscriptionToken m_getPlotsVisibilityEventToken;
        SubscriptionToken m_experimentReadOnlyStateChangedToken;
        SubscriptionToken m_updateImportedPlateSetupToken;

        AnalysisMode m_analysisMode;

        bool m_showMEAOptions;
        bool m_showSelectedExperimentDataOnly;
        bool m_isMultipleExperimentMode;
        bool m_changeSelectedExperimentModeEnabled;

        /// <summary>
        /// Created on first use by DoUpdateExperimentType. It runs UpdateExperimentType off the
        /// calling thread and reruns it while requests are still pending.
        /// </summary>
        BackgroundWorker m_updateExperimentTypeWorker;
        /// <summary>
        /// Pending update requests. DoUpdateExperimentType adds one per trigger, DoWork removes one
        /// at the start of each run, and the completion handler starts another run while the count
        /// is above zero.
        /// </summary>
        int m_wellTypeChangeEventCount;

        /// <summary>
        /// Layout widths reported by the view. ColumnMinWidth and ColumnMaxWidth are derived from
        /// them.
        /// </summary>
        double m_optionStackPanelActualWidth;
        double m_plotViewActualWidth;
        double m_columnMaxWidth;
        double m_columnMinWidth;

        bool m_isExperimentReadonly;

        #endregion fields

        #region constructor
        /// <summary>
        /// MEF supplies the aggregator, the experiment service and the experiments container. All
        /// state set-up happens later, in InitializeAggregateEvents and
        /// PostUpdateForNewMultiPlateRunScreenSetModel.
        /// </summary>
        [ImportingConstructor]
        public PlotsViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        #endregion constructor

        #region properties
        /// <summary>
        /// Set in PostUpdate from IsMultipleExperimentsType, so the MEA options are shown only for
        /// multiple-experiment types.
        /// </summary>
        public bool ShowMEAOptions
        {
            get
            {
                return m_showMEAOptions;
            }
            set
            {
                if (m_showMEAOptions == value)
                {
                    return;
                }
                m_showMEAOptions = value;
                RaisePropertyChanged(() => ShowMEAOptions);
            }
        }

        /// <summary>
        /// True only when the MEA options are shown and the model holds more than one plate. It
        /// decides whether NoOfPlotExist follows the plate count and whether RefreshPlotsVisibility
        /// reselects a plot.
        /// </summary>
        public bool IsMultipleExperimentMode
        {
            get
            {
                return m_isMultipleExperimentMode;
            }
            set
            {
                if (m_isMultipleExperimentMode == value)
                {
                    return;
                }
                m_isMultipleExperimentMode = value;
                RaisePropertyChanged(() => IsMultipleExperimentMode);
            }
        }

        public AnalysisMode AnalysisMode
        {
            get
            {
                return m_analysisMode;
            }
            set
            {
                if (m_analysisMode == value)
                {
                    return;
                }
                m_analysisMode = value;
                RaisePropertyChanged(() => AnalysisMode);
            }
        }

        /// <summary>
        /// When on, every plot type with an entry in the state dictionary is shown. When off, the
        /// dictionary's remembered single selection is restored.
        /// </summary>
        public bool ShowSelectedExperimentDataOnly
        {
            get
            {
                return m_showSelectedExperimentDataOnly;
            }
            set
            {
                if (m_showSelectedExperimentDataOnly == value)
                {
                    return;
                }
                m_showSelectedExperimentDataOnly = value;
                RaisePropertyChanged(() => ShowSelectedExperimentDataOnly);
                // UpdatePlotStates runs before the event is published, so the button states
                // already match when listeners react.
                UpdatePlotStates();

                // This instance also subscribes to ToggleSelectedExperimentModeEvent for its own
                // Key. That echo sets the property to the value it already holds, so the equality
                // check returns early and the loop stops.
                if (m_eventAggregator != null)
                {
                    // Raise Selected Experiment visibility change event
                    m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Publish(new KeyValuePair<string, bool>(this.Key, value));
                }
            }
        }

        /// <summary>
        /// Enabled when the MEA options are shown and more than one plate exists; PostUpdate also
        /// uses it as the initial value of IsMultipleExperimentMode.
        /// </summary>
        public bool ChangeSelectedExperimentModeEnabled
        {
            get
            {
                return m_changeSelectedExperimentModeEnabled;
            }
            set
            {
                if (m_changeSelectedExperimentModeEnabled == value)
                {
                    return;
                }
                m_changeSelectedExperimentModeEnabled = value;
                RaisePropertyChanged(() => ChangeSelectedExperimentModeEnabled);
            }
        }

        /// <summary>
        /// Used to enable/disable AmpPlotsButton
        /// </summary>
        public bool IsAmpPlotsVisible
        {
            get
            {
                return m_isAmpPlotsVisible;
            }
            // Private setter: availability changes only through InitializePlotAvailability,
            // RefreshPlotsVisibility, ResetPlotsData and CleanUp.
            private set
            {
                if (m_isAmpPlotsVisible == value)
                {
                    return;
                }
                this.m_isAmpPlotsVisible = value;
                RaisePropertyChanged(() => IsAmpPlotsVisible);
                // A plot cannot stay selected once its button is disabled. Clearing the show flag
                // goes through its setter, so a deselection event is raised unless a guard flag
                // holds it back. The six other availability setters below follow the same rule.
                if (!m_isAmpPlotsVisible && IsShowAmpPlots)
                {
                    IsShowAmpPlots = false;
                }
            }
        }

        /// <summary>
        /// Used to enable/disable RawDerivativeCurveButton
        /// </summary>
        public bool IsRawDerivativeCurveVisible
        {
            get
            {
                return m_isRawDerivativeCurveVisible;
            }
            private set
            {
                if (m_isRawDerivativeCurveVisible == value)
                {
                    return;
                }
                this.m_isRawDerivativeCurveVisible = value;
                RaisePropertyChanged(() => IsRawDerivativeCurveVisible);
                if (!m_isRawDerivativeCurveVisible && IsShowRawDerivativeCurve)
                {
                    IsShowRawDerivativeCurve = false;
                }
            }
        }

        /// <summary>
        /// Used to enable/disable DifferenceStandardCurveButton
        /// </summary>
        public bool IsDifferencePlotVisible
        {
            get
            {
                return m_isDifferencePlotsVisible;
            }
            private set
            {
                if (m_isDifferencePlotsVisible == value)
                {
                    return;
                }
                this.m_isDifferencePlotsVisible = value;
                RaisePropertyChanged(() => IsDifferencePlotVisible);
                if (!m_isDifferencePlotsVisible && IsShowDifferencePlots)
                {
                    IsShowDifferencePlots = false;
                }
            }
        }

        /// <summary>
        /// Used to enable/disable the system-generated standard curve button
        /// </summary>
        public bool IsStandardCurveVisible
        {
            get
            {
                return m_isStandardCurveVisible;
            }
            private set
            {
                if (m_isStandardCurveVisible == value)
                {
                    return;
                }
                this.m_isStandardCurveVisible = value;
                RaisePropertyChanged(() => IsStandardCurveVisible);
                if (!m_isStandardCurveVisible && IsShowStandardCurve)
                {
                    IsShowStandardCurve = false;
                }
            }
        }

        /// <summary>
        /// Used to enable/disable RelativeQuantityPlotButton
        /// </summary>
        public bool IsRelativeQuantityPlotVisible
        {
            get
            {
                return m_isRelativeQuantityPlotsVisible;
            }
            private set
            {
                if (m_isRelativeQuantityPlotsVisible == value)
                {
                    return;
                }
                this.m_isRelativeQuantityPlotsVisible = value;
                RaisePropertyChanged(() => IsRelativeQuantityPlotVisible);
                if (!m_isRelativeQuantityPlotsVisible && IsShowRelativeQuantityPlot)
                {
                    IsShowRelativeQuantityPlot = false;
                }
            }
        }

        /// <summary>
        /// Used to enable/disable AlleleDetectionPlotButton
        /// </summary>
        public bool IsAlleleDeterminationPlotVisible
        {
            get
            {
                return m_isAlleleDeterminationPlotsVisible;
            }
            private set
            {
                if (m_isAlleleDeterminationPlotsVisible == value)
                {
                    return;
                }
                this.m_isAlleleDeterminationPlotsVisible = value;
                RaisePropertyChanged(() => IsAlleleDeterminationPlotVisible);
                if (!m_isAlleleDeterminationPlotsVisible && IsShowAlleleDeterminationPlot)
                {
                    IsShowAlleleDeterminationPlot = false;
                }
            }
        }

        /// <summary>
        /// Used to enable/disable PopulationDistributionButton
        /// </summary>
        public bool IsPopulationDistributionVisible
        {
            get
            {
                return m_isPopulationDistributionVisible;
            }
            private set
            {
                if (m_isPopulationDistributionVisible == value)
                {
                    return;
                }
                this.m_isPopulationDistributionVisible = value;
                RaisePropertyChanged(() => IsPopulationDistributionVisible);
                // Checks the backing field rather than the property; the two always hold the same
                // value, so this behaves like the other availability setters.
                if (!m_isPopulationDistributionVisible && m_isShowPopulationDistribution)
                {
                    IsShowPopulationDistribution = false;
                }
            }
        }

        /// <summary>
        /// Used to view amplification plots
        /// </summary>
        public bool IsShowAmpPlots
        {
            get
            {
                return m_isShowAmpPlots;
            }
            set
            {
                if (m_isShowAmpPlots == value)
                {
                    return;
                }
                // Every show setter routes through RaisePlotsSelectionChangedEvent, which may turn
                // other plots off in the state dictionary and then publish the selection to the
                // plot area.
                m_isShowAmpPlots = value;
                RaisePropertyChanged(() => IsShowAmpPlots);
                RaisePlotsSelectionChangedEvent(Plots.AmpPlots, IsShowAmpPlots);
            }
        }

        /// <summary>
        /// Used to view raw derivative curve plots
        /// </summary>
        public bool IsShowRawDerivativeCurve
        {
            get
            {
                return m_isShowRawDerivativeCurve;
            }
            set
            {
                if (m_isShowRawDerivativeCurve == value)
                {
                    return;
                }
                this.m_isShowRawDerivativeCurve = value;
                RaisePropertyChanged(() => IsShowRawDerivativeCurve);
                RaisePlotsSelectionChangedEvent(Plots.Melt_DerivativeCurve, IsShowRawDerivativeCurve);
            }
        }

        /// <summary>
        /// Used to view different plots
        /// </summary>
        public bool IsShowDifferencePlots
        {
            get
            {
                return m_isShowDifferencePlots;
            }
            set
            {
                if (m_isShowDifferencePlots == value)
                {
                    return;
                }
                this.m_isShowDifferencePlots = value;
                RaisePropertyChanged(() => IsShowDifferencePlots);
                RaisePlotsSelectionChangedEvent(Plots.Melt_DifferencePlots, IsShowDifferencePlots);
            }
        }

        /// <summary>
        /// Used to view standard generated curves
        /// </summary>
        public bool IsShowStandardCurve
        {
            get
            {
                return m_isShowStandardCurve;
            }
            set
            {
                if (m_isShowStandardCurve == value)
                {
                    return;
                }
                this.m_isShowStandardCurve = value;
                RaisePropertyChanged(() => IsShowStandardCurve);
                RaisePlotsSelectionChangedEvent(Plots.StandardCurve, IsShowStandardCurve);
            }
        }

        /// <summary>
        /// Used to view relative quantity plots
        /// </summary>
        public bool IsShowRelativeQuantityPlot
        {
            get
            {
                return m_isShowRelativeQuantityPlot;
            }
            set
            {
                if (m_isShowRelativeQuantityPlot == value)
                {
                    return;
                }
                this.m_isShowRelativeQuantityPlot = value;
                RaisePropertyChanged(() => IsShowRelativeQuantityPlot);
                RaisePlotsSelectionChangedEvent(Plots.RelativeQuantity, IsShowRelativeQuantityPlot);
            }
        }

        /// <summary>
        /// Used to view allele detection plots
        /// </summary>
        public bool IsShowAlleleDeterminationPlot
        {
            get
            {
                return m_isShowAlleleDeterminationPlot;
            }
            set
            {
                if (m_isShowAlleleDeterminationPlot == value)
                {
                    return;
                }
                this.m_isShowAlleleDeterminationPlot = value;
                RaisePropertyChanged(() => IsShowAlleleDeterminationPlot);
                RaisePlotsSelectionChangedEvent(Plots.AlleleDetermination, IsShowAlleleDeterminationPlot);
            }
        }

        /// <summary>
        /// Used to view population distribution plots
        /// </summary>
        public bool IsShowPopulationDistribution
        {
            get
            {
                return m_isShowPopulationDistribution;
            }
            set
            {
                if (m_isShowPopulationDistribution == value)
                {
                    return;
                }
                this.m_isShowPopulationDistribution = value;
                RaisePropertyChanged(() => IsShowPopulationDistribution);
                RaisePlotsSelectionChangedEvent(Plots.PopulationDistribution, IsShowPopulationDistribution);
            }
        }

        /// <summary>
        /// Used to show/hide the warning icon of Amp plot button
        /// </summary>
        public bool IsShowWarningAmpPlots
        {
            get
            {
                return m_isShowWarningAmpPlots;
            }
            set
            {
                if (m_isShowWarningAmpPlots == value)
                {
                    return;
                }
                // The warning flags and messages only notify the view; nothing else in this class
                // reads them.
                m_isShowWarningAmpPlots = value;
                RaisePropertyChanged(() => IsShowWarningAmpPlots);
            }
        }

        /// <summary>
        /// Used to show amp plot warning message tooltip, if the warning icon is show
        /// </summary>
        public string WarningMessageAmpPlots
        {
            get
            {
                return m_warningMessageAmpPlots;
            }
            set
            {
                if (m_warningMessageAmpPlots == value)
                {
                    return;
                }
                m_warningMessageAmpPlots = value;
                RaisePropertyChanged(() => WarningMessageAmpPlots);
            }
        }

        /// <summary>
        /// Used to show/hide the warning icon of Raw Derivative Curve plot button
        /// </summary>
        public bool IsShowWarningRawDerivativeCurve
        {
            get
            {
                return m_isShowWarningRawDerivativeCurve;
            }
            set
            {
                if (m_isShowWarningRawDerivativeCurve == value)
                {
                    return;
                }
                m_isShowWarningRawDerivativeCurve = value;
                RaisePropertyChanged(() => IsShowWarningRawDerivativeCurve);
            }
        }

        /// <summary>
        /// Used to show Raw Derivative Curve warning message tooltip, if the warning icon is show
        /// </summary>
        public string WarningMessageRawDerivativeCurve
        {
            get
            {
                return m_warningMessageRawDerivativeCurve;
            }
            set
            {
                if (m_warningMessageRawDerivativeCurve == value)
                {
                    return;
                }
                m_warningMessageRawDerivativeCurve = value;
                RaisePropertyChanged(() => WarningMessageRawDerivativeCurve);
            }
        }

        /// <summary>
        /// Used to show/hide the warning icon of Different plot button
        /// </summary>
        public bool IsShowWarningDifferencePlots
        {
            get
            {
                return m_isShowWarningDifferencePlots;
            }
            set
            {
                if (m_isShowWarningDifferencePlots == value)
                {
                    return;
                }
                m_isShowWarningDifferencePlots = value;
                RaisePropertyChanged(() => IsShowWarningDifferencePlots);
            }
        }

        /// <summary>
        /// Used to show Different plot warning message tooltip, if the warning icon is show
        /// </summary>
        public string WarningMessageDifferencePlots
        {
            get
            {
                return m_warningMessageDifferencePlots;
            }
            set
            {
                if (m_warningMessageDifferencePlots == value)
                {
                    return;
                }
                m_warningMessageDifferencePlots = value;
                RaisePropertyChanged(() => WarningMessageDifferencePlots);
            }
        }

        /// <summary>
        /// Used to show/hide the warning icon of Standard curve plot button
        /// </summary>
        public bool IsShowWarningStandardCurve
        {
            get
            {
                return m_isShowWarningStandardCurve;
            }
            set
            {
                if (m_isShowWarningStandardCurve == value)
                {
                    return;
                }
                m_isShowWarningStandardCurve = value;
                RaisePropertyChanged(() => IsShowWarningStandardCurve);
            }
        }

        /// <summary>
        /// Used to show Standard curve plot warning message tooltip, if the warning icon is show
        /// </summary>
        public string WarningMessageStandardCurve
        {
            get
            {
                return m_warningMessageStandardCurve;
            }
            set
            {
                if (m_warningMessageStandardCurve == value)
                {
                    return;
                }
                m_warningMessageStandardCurve = value;
                RaisePropertyChanged(() => WarningMessageStandardCurve);
            }
        }

        /// <summary>
        /// Used to show/hide the warning icon of RQ plot button
        /// </summary>
        public bool IsShowWarningRelativeQuantityPlot
        {
            get
            {
                return m_isShowWarningRelativeQuantityPlot;
            }
            set
            {
                if (m_isShowWarningRelativeQuantityPlot == value)
                {
                    return;
                }
                m_isShowWarningRelativeQuantityPlot = value;
                RaisePropertyChanged(() => IsShowWarningRelativeQuantityPlot);
            }
        }

        /// <summary>
        /// Used to show RQ plot warning message tooltip, if the warning icon is show
        /// </summary>
        public string WarningMessageRelativeQuantityPlot
        {
            get
            {
                return m_warningMessageRelativeQuantityPlot;
            }
            set
            {
                if (m_warningMessageRelativeQuantityPlot == value)
                {
                    return;
                }
                m_warningMessageRelativeQuantityPlot = value;
                RaisePropertyChanged(() => WarningMessageRelativeQuantityPlot);
            }
        }

        /// <summary>
        /// Used to show/hide the warning icon of Allele Determination plot button
        /// </summary>
        public bool IsShowWarningAlleleDeterminationPlot
        {
            get
            {
                return m_isShowWarningAlleleDeterminationPlot;
            }
            set
            {
                if (m_isShowWarningAlleleDeterminationPlot == value)
                {
                    return;
                }
                m_isShowWarningAlleleDeterminationPlot = value;
                RaisePropertyChanged(() => IsShowWarningAlleleDeterminationPlot);
            }
        }

        /// <summary>
        /// Used to show allele determination plot warning message tooltip, if the warning icon is show
        /// </summary>
        public string WarningMessageAlleleDeterminationPlot
        {
            get
            {
                return m_warningMessageAlleleDeterminationPlot;
            }
            set
            {
                if (m_warningMessageAlleleDeterminationPlot == value)
                {
                    return;
                }
                m_warningMessageAlleleDeterminationPlot = value;
                RaisePropertyChanged(() => WarningMessageAlleleDeterminationPlot);
            }
        }

        /// <summary>
        /// Used to show/hide the warning icon of Population Distribution plot button
        /// </summary>
        public bool IsShowWarningPopulationDistribution
        {
            get
            {
                return m_isShowWarningPopulationDistribution;
            }
            set
            {
                if (m_isShowWarningPopulationDistribution == value)
                {
                    return;
                }
                m_isShowWarningPopulationDistribution = value;
                RaisePropertyChanged(() => IsShowWarningPopulationDistribution);
            }
        }

        /// <summary>
        /// Used to show population distribution plot warning message tooltip, if the warning icon is show
        /// </summary>
        public string WarningMessagePopulationDistribution
        {
            get
            {
                return m_warningMessagePopulationDistribution;
            }
            set
            {
                if (m_warningMessagePopulationDistribution == value)
                {
                    return;
                }
                m_warningMessagePopulationDistribution = value;
                RaisePropertyChanged(() => WarningMessagePopulationDistribution);
            }
        }

        /// <summary>
        /// Used to specify the arrangement of the plots
        /// </summary>
        public PlotArrangementMode ArrangeMode
        {
            get
            {
                return m_arrangeMode;
            }
            set
            {
                if (m_arrangeMode == value)
                {
                    return;
                }
                m_arrangeMode = value;
                RaisePropertyChanged(() => ArrangeMode);
                // No publish when the mode came from the plot area itself
                // (m_changedFromPlotAreaView) or during a rebuild (m_isPostUpdate). Otherwise the
                // new mode would be sent back to where it came from, or resets would flood the
                // plot area.
                if (m_eventAggregator != null && !m_changedFromPlotAreaView && !m_isPostUpdate)
                {
                    // This is because, the no of plot exist is less then the number of selected plots (for example it may be 1 plot per tile, but has 3 plot visible)
                    // This state only occur when you select MEA options, and raising this event is to adjust that the grid has enough room for the extra visible plots
                    m_eventAggregator.GetEvent<PlotArrangeModeChangeEvent>().Publish(new KeyValuePair<string, PlotArrangementMode>(this.Key, ArrangeMode));
                }
            }
        }

        public int NoOfPlotExist
        {
            get
            {
                return m_noOfPlotExist;
            }
            // A plain notifying setter. CleanUp writes the backing field directly, so that reset
            // sends no PropertyChanged.
            set
            {
                if (m_noOfPlotExist == value)
                {
                    return;
                }
                m_noOfPlotExist = value;
                RaisePropertyChanged(() => NoOfPlotExist);
            }
        }

        public double PlotViewActualWidth
        {
            get
            {
                return m_plotViewActualWidth;
            }
            // The maximum column width is recomputed only when the plot view is wider than the
            // option panel. For example, a width of 1000 with an option panel of 250 gives
            // ColumnMaxWidth 750. A plot view of 200 with a panel of 250 leaves the old maximum in
            // place.
            set
            {
                if (m_plotViewActualWidth == value)
                {
                    return;
                }
                m_plotViewActualWidth = value;
                if (PlotViewActualWidth > OptionStackPanelActualWidth)
                {
                    ColumnMaxWidth = PlotViewActualWidth - OptionStackPanelActualWidth;
                }
            }
        }

        public double OptionStackPanelActualWidth
        {
            get
            {
                return m_optionStackPanelActualWidth;
            }
            // The minimum column width is the option panel width plus a fixed 75. For example, a
            // panel of 250 gives ColumnMinWidth 325. ColumnMaxWidth is not recomputed here, only
            // when PlotViewActualWidth changes.
            set
            {
                if (m_optionStackPanelActualWidth == value)
                {
                    return;
                }
                m_optionStackPanelActualWidth = value;
                ColumnMinWidth = OptionStackPanelActualWidth + 75;
            }
        }

        public double ColumnMaxWidth
        {
            get
            {
                return m_columnMaxWidth;
            }
            set
            {
                if (m_columnMaxWidth == value)
                {
                    return;
                }
                // The new maximum is published with this view model's Key before PropertyChanged
                // is raised. The same value is published again whenever
                // GetPlotsViewMaxWidthChangeEvent asks for it.
                m_columnMaxWidth = value;
                this.m_eventAggregator.GetEvent<PlotsViewMaxWidthChangedEvent>().Publish(new KeyValuePair<string, double>(this.Key, m_columnMaxWidth));
                RaisePropertyChanged(() => ColumnMaxWidth);
            }
        }

        public double ColumnMinWidth
        {
            get
            {
                return m_columnMinWidth;
            }
            set
            {
                if (m_columnMinWidth == value)
                {
                    return;
                }
                m_columnMinWidth = value;
                RaisePropertyChanged(() => ColumnMinWidth);
            }
        }

        /// <summary>
        /// Used to determine whether this experiment is Readonly state.
        /// </summary>
        public bool IsExperimentReadonly
        {
            get
            {
                return m_isExperimentReadonly;
            }
            // Refreshed from the compliance container by UpdateExperimentReadonlyState, and reset
            // to false by CleanUp.
            set
            {
                if (m_isExperimentReadonly != value)
                {
                    m_isExperimentReadonly = value;
                    RaisePropertyChanged(() => IsExperimentReadonly);
                }
            }
        }

        #endregion properties

        #region methods
        /// <summary>
        /// Every subscription passes true for keepSubscriberReferenceAlive, so the aggregator holds
        /// strong references. Each token must therefore be released in
        /// UnsubscribeEventAggregatorEvents. The filter lambdas make sure only events carrying this
        /// instance's Key reach the handlers; some payloads are pairs (n.Key) and some are the bare
        /// key string (n).
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // ExperimentRunStopEvent
            m_experimentRunStopToken = m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Subscribe((n) =>
            {
                // Only an aborted or failed run clears the analysis results. A normal stop leaves
                // them as they are.
                if (n.Value == PlateRunState.Aborted || n.Value == PlateRunState.Failure)
                {
                    ResetAnalysisData();
                    // Update all the plots (Except MEA Summary Plots)
                    m_eventAggregator.GetEvent<ResetGraphEvent>().Publish(new KeyValuePair<string, bool>(this.Key, true));
                }
            }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            // 
            // NormalizerDyeChangedEvent for EndpointAnalysis.
            //
            m_normalizerDyeChangedToken = m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Subscribe((n) =>
            {
                // A changed normalizer dye only affects the scatter-plot result, so only that
                // result is recomputed, and only when it exists.
                if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ScatterPlotAnalysisResult))
                    {
                        m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ScatterPlotAnalysisResult].ComputeAnalysisResult();
                    }
                }
            }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            // Detaches only the plain .NET model event handlers. The aggregator tokens stay
            // subscribed until UnsubscribeEventAggregatorEvents runs. The handler runs on the
            // publisher thread, so the handlers are detached before Publish returns.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe((n) =>
            {
                UnsubscribeEvents();
            }, ThreadOption.PublisherThread, true, (n) => { return (n == this.Key); });

            // PlotActiveChanged
            m_setActivePlotVisibilityEventToken = m_eventAggregator.GetEvent<PlotActiveChanged>().Subscribe((n) =>
                {
                    // Activation from the plot area always arrives as active; SetActivePlots
                    // ignores a repeat of the current plot.
                    SetActivePlots(n.Value, true);
                }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            // TotalPlotVisibilityChangeEvent
            m_totalPlotVisibilityChangeEventToken = m_eventAggregator.GetEvent<TotalPlotVisibilityChangeEvent>().Subscribe((n) =>
            {
                // This checking is to just make sure we are not stuck in the loop when we changed the arrangement mode programmatically
                if (this.ArrangeMode != n.Value)
                {
                    // The flag is raised around the assignment so the ArrangeMode setter does not
                    // publish PlotArrangeModeChangeEvent back. It is lowered right after, so later
                    // changes made by the user are published again.
                    m_changedFromPlotAreaView = true;
                    ArrangeMode = n.Value;
                    m_changedFromPlotAreaView = false;
                }
            }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            // UpdatePlotButtonStatusChanged
            m_updatePlotButtonStatusChangedToken = m_eventAggregator.GetEvent<UpdatePlotButtonStatusChanged>().Subscribe((n) =>
            {
                // We only update the state of the plots if show selected mode is ON
                if (ShowSelectedExperimentDataOnly)
                {
                    // The flag stops the show setters from writing the state dictionary or
                    // republishing what the plot area just reported. It is cleared after the call,
                    // so later user clicks are published normally.
                    m_isChangedFromPlotsAreaVM = true;
                    SetButtonStatusToTrueFalse(n.Value);
                    m_isChangedFromPlotsAreaVM = false;
                }
            }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            m_plotsErrorMessageDataChangedToken = m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Subscribe((n) =>
            {
                // Each message refers to one plot type; the payload's flag and text replace that
                // button's current icon state and tooltip.
                SetWarningIconAndTooltip(n.Value);
            }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            m_modeChangeToFloatingModeEventChangedToken = m_eventAggregator.GetEvent<ModeChangeToFloatingModeEventChanged>().Subscribe((n) =>
            {
                // Switching to floating mode forces the manual default arrangement. Unless a
                // rebuild is running, this new mode is published back through
                // PlotArrangeModeChangeEvent.
                ArrangeMode = PlotArrangementMode.Mode_Manual_Default;
            }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            // 
            // SelectedWellTypeChangedEvent
            //
            m_selectedWellTypeChangedToken =
                m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Subscribe(
                    (n) =>
                    {
                        // A well-type change can add or remove analysis results, so availability
                        // is re-evaluated through RefreshPlotsVisibility.
                        UpdatePlots();
                    },
                    ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            m_getPlotsVisibilityEventToken = m_eventAggregator.GetEvent<GetPlotsVisibilityEvent>().Subscribe((n) =>
                {
                    if (n.Value != null)
                    {
                        // The handler fills the Visibility of each entry in the supplied list in
                        // place. Running it on the publisher thread means the caller finds the
                        // list filled as soon as Publish returns. A null list is ignored.
                        SetPlotsVisibility(n.Value);
                    }
                }, ThreadOption.PublisherThread, true, (n) => { return (n.Key == this.Key); });

            m_updateConvertedExperiment = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe((n) =>
            {
                // A converted experiment gets the same full rebuild as a newly assigned model.
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            m_toggleSelectedExperimentModeEventToken =
                m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Subscribe(
                (n) =>
                {
                    // Publishes from other sources with this Key drive the mode. An echo of this
                    // instance's own publish carries the current value and changes nothing.
                    ShowSelectedExperimentDataOnly = n.Value;
                },
                ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            //
            // Getting the number of plot exist from the plot area view
            //
            m_getNoOfPlotExistEventChangedToken = m_eventAggregator.GetEvent<GetNoOfPlotExistEvent>().Subscribe((n) =>
            {
                // In multiple-experiment mode PostUpdate sets the count from CalculatePlateCount;
                // this handler lets the plot area overwrite it afterwards.
                if (NoOfPlotExist != n.Value)
                {
                    NoOfPlotExist = n.Value;
                }
            }, ThreadOption.UIThread, true, (n) => { return (n.Key == this.Key); });

            //
            // Getting the Plot View MaxWidth from the PlotView
            //
            m_getPlotsViewMaxWidthChangeEventToken = m_eventAggregator.GetEvent<GetPlotsViewMaxWidthChangeEvent>().Subscribe((value) =>
            {
                // Answers a request by republishing the current maximum width unchanged, so a plot
                // view created later can learn the value.
                m_eventAggregator.GetEvent<PlotsViewMaxWidthChangedEvent>().Publish(new KeyValuePair<string, double>(this.Key, m_columnMaxWidth));
            }, ThreadOption.UIThread, true, (n) => { return (n == this.Key); });

            // Change of experiment's Readonly state.
            if (ApplicationConfigurations.InComplianceMode)
            {
                // Subscribed only in compliance mode. Otherwise the token stays null, and the
                // unsubscribe step skips it.
                m_experimentReadOnlyStateChangedToken = m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().
                                                            Subscribe(n=>{ UpdateExperimentReadonlyState(); }, 
                                                                      ThreadOption.UIThread,
                                                                      true, 
                                                                      n => { return (n.Key == this.Key); });
            }

            // The payload is the key string itself, so the filter compares n directly. An imported
            // plate setup triggers the full rebuild.
            m_updateImportedPlateSetupToken = m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Subscribe((n) =>
            {
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, (n) => { return (n == this.Key); });
        }

        private void UpdateExperimentReadonlyState()
        {
            // The container must implement IExtendedExperimentContainer, because the direct cast
            // throws otherwise. If the lookup does not yield a ComplianceExperimentInfo, the
            // read-only flag keeps its current value.
            ComplianceExperimentInfo complianceExperime = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(this.Key) as ComplianceExperimentInfo; 
            if (complianceExperime != null)
            {
                this.IsExperimentReadonly = complianceExperime.IsExperimentReadonly;
            }
        }

        /// <summary>
        /// Pushes the state dictionary into the show flags by writing the backing fields and
        /// raising PropertyChanged. This bypasses the setters, so it cannot re-enter
        /// RaisePlotsSelectionChangedEvent, which itself calls this method. Only keys present in
        /// the dictionary are touched, and PopulationDistribution has no case. An empty dictionary
        /// changes nothing. For example, with entries {AmpPlots: true, StandardCurve: false},
        /// selected-only mode shows both plots; otherwise only AmpPlots is shown.
        /// </summary>
        private void UpdatePlotStates()
        {
            if (ShowSelectedExperimentDataOnly)
            {
                // Selected-only mode shows every plot type in the dictionary but leaves the stored
                // values alone, so the single selection can be restored when the mode is turned
                // off.
                foreach (var item in m_plotsVisibileStates)
                {
                    switch (item.Key)
                    {
                        case Plots.AmpPlots:
                            m_isShowAmpPlots = true;
                            RaisePropertyChanged(() => IsShowAmpPlots);
                            break;
                        case Plots.AlleleDetermination:
                            m_isShowAlleleDeterminationPlot = true;
                            RaisePropertyChanged(() => IsShowAlleleDeterminationPlot);
                            break;
                        case Plots.Melt_DerivativeCurve:
                            m_isShowRawDerivativeCurve = true;
                            RaisePropertyChanged(() => IsShowRawDerivativeCurve);
                            break;
                        case Plots.Melt_DifferencePlots:
                            m_isShowDifferencePlots = true;
                            RaisePropertyChanged(() => IsShowDifferencePlots);
                            break;
                        case Plots.RelativeQuantity:
                            m_isShowRelativeQuantityPlot = true;
                            RaisePropertyChanged(() => IsShowRelativeQuantityPlot);
                            break;
                        case Plots.StandardCurve:
                            m_isShowStandardCurve = true;
                            RaisePropertyChanged(() => IsShowStandardCurve);
                            break;
                    }
                }
            }
            else
            {
                // Otherwise each show flag takes the value the dictionary remembers for its plot
                // type.
                foreach (var item in m_plotsVisibileStates)
                {
                    switch (item.Key)
                    {
                        case Plots.AmpPlots:
                            m_isShowAmpPlots = m_plotsVisibileStates[item.Key];
                            RaisePropertyChanged(() => IsShowAmpPlots);
                            break;
                        case Plots.AlleleDetermination:
                            m_isShowAlleleDeterminationPlot = m_plotsVisibileStates[item.Key];
                            RaisePropertyChanged(() => IsShowAlleleDeterminationPlot);
                            break;
                        case Plots.Melt_DerivativeCurve:
                            m_isShowRawDerivativeCurve = m_plotsVisibileStates[item.Key];
                            RaisePropertyChanged(() => IsShowRawDerivativeCurve);
                            break;
                        case Plots.Melt_DifferencePlots:
                            m_isShowDifferencePlots = m_plotsVisibileStates[item.Key];
                            RaisePropertyChanged(() => IsShowDifferencePlots);
                            break;
                        case Plots.RelativeQuantity:
                            m_isShowRelativeQuantityPlot = m_plotsVisibileStates[item.Key];
                            RaisePropertyChanged(() => IsShowRelativeQuantityPlot);
                            break;
                        case Plots.StandardCurve:
                            m_isShowStandardCurve = m_plotsVisibileStates[item.Key];
                            RaisePropertyChanged(() => IsShowStandardCurve);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The base tokens are released first, then each token here is unsubscribed and nulled.
        /// Null tokens, such as the read-only token outside compliance mode, are skipped.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator != null)
            {
                if (m_experimentReadOnlyStateChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Unsubscribe(m_experimentReadOnlyStateChangedToken);
                    m_experimentReadOnlyStateChangedToken = null;
                }

                if (m_selectedWellTypeChangedToken != null)
                {
                    m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Unsubscribe(m_selectedWellTypeChangedToken);
                    m_selectedWellTypeChangedToken = null;
                }

                if (m_experimentRunStopToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Unsubscribe(m_experimentRunStopToken);
                    m_experimentRunStopToken = null;
                }

                if (m_normalizerDyeChangedToken != null)
                {
                    m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Unsubscribe(m_normalizerDyeChangedToken);
                    m_normalizerDyeChangedToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_totalPlotVisibilityChangeEventToken != null)
                {
                    m_eventAggregator.GetEvent<TotalPlotVisibilityChangeEvent>().Unsubscribe(m_totalPlotVisibilityChangeEventToken);
                    m_totalPlotVisibilityChangeEventToken = null;
                }

                if (m_plotsErrorMessageDataChangedToken != null)
                {
                    m_eventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Unsubscribe(m_plotsErrorMessageDataChangedToken);
                    m_plotsErrorMessageDataChangedToken = null;
                }

                if (m_updatePlotButtonStatusChangedToken != null)
                {
                    m_eventAggregator.GetEvent<UpdatePlotButtonStatusChanged>().Unsubscribe(m_updatePlotButtonStatusChangedToken);
                    m_updatePlotButtonStatusChangedToken = null;
                }

                if (m_modeChangeToFloatingModeEventChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ModeChangeToFloatingModeEventChanged>().Unsubscribe(m_modeChangeToFloatingModeEventChangedToken);
                    m_modeChangeToFloatingModeEventChangedToken = null;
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

                if (m_getNoOfPlotExistEventChangedToken != null)
                {
                    m_eventAggregator.GetEvent<GetNoOfPlotExistEvent>().Unsubscribe(m_getNoOfPlotExistEventChangedToken);
                    m_getNoOfPlotExistEventChangedToken = null;
                }

                if (m_getPlotsVisibilityEventToken != null)
                {
                    m_eventAggregator.GetEvent<GetPlotsVisibilityEvent>().Unsubscribe(m_getPlotsVisibilityEventToken);
                    m_getPlotsVisibilityEventToken = null;
                }

                if (m_getPlotsViewMaxWidthChangeEventToken != null)
                {
                    m_eventAggregator.GetEvent<GetPlotsViewMaxWidthChangeEvent>().Unsubscribe(m_getPlotsViewMaxWidthChangeEventToken);
                    m_getPlotsViewMaxWidthChangeEventToken = null;
                }

                if (m_setActivePlotVisibilityEventToken != null)
                {
                    m_eventAggregator.GetEvent<PlotActiveChanged>().Unsubscribe(m_setActivePlotVisibilityEventToken);
                    m_setActivePlotVisibilityEventToken = null;
                }

                if (m_updateImportedPlateSetupToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Unsubscribe(m_updateImportedPlateSetupToken);
                    m_updateImportedPlateSetupToken = null;
                }
            }
        }

        /// <summary>
        /// Full rebuild for a new or changed model. The steps run in this order: detach old
        /// handlers, clear state, derive the MEA flags, reset plot data, reattach handlers, compute
        /// availability, set the plot count and arrangement, then refresh. The two flags set first
        /// keep all of this from publishing selection or arrangement events, and make
        /// RefreshPlotsVisibility skip its reselection.
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            m_isRefreshPlots = true;
            m_isPostUpdate = true;
            // Detaching first means that when the model is unchanged, the += below does not attach
            // the same handlers a second time.
            UnsubscribeEvents();
            CleanUp();
            ShowMEAOptions = IsMultipleExperimentsType;
            // For example, an MEA model with 3 plates enables the mode, turns on
            // IsMultipleExperimentMode and turns off ShowSelectedExperimentDataOnly. A single
            // plate, or a non-MEA type, leaves selected-only mode on.
            ChangeSelectedExperimentModeEnabled = (m_multiPlateRunScreenSetModel != null && ShowMEAOptions && m_multiPlateRunScreenSetModel.PlateCount > 1);

            IsMultipleExperimentMode = ChangeSelectedExperimentModeEnabled;
            // The setter still publishes ToggleSelectedExperimentModeEvent, because that path has
            // no post-update guard. UpdatePlotStates finds the dictionary already emptied by
            // CleanUp and does nothing.
            ShowSelectedExperimentDataOnly = !ChangeSelectedExperimentModeEnabled; //Default must be false when it's mulitplate

            m_hasData = false;

            // Resets availability and warnings, and for multiple-experiment types refills the
            // state dictionary with every entry false.
            ResetPlotsData();

            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null
                    && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged += PlateAnalysis_AnalysisResultChanged;
                }

                if (m_plateRunScreenSetModel != null)
                {
                    if (m_plateRunScreenSetModel.PlateSetupScreenModel != null)
                    {
                        if (m_plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                        {
                            m_plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += ShallowPlateSelection_SelectionChanged;
                        }

                        if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol != null)
                        {
                            m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged += PlateProtocol_ElementCollectionChanged;
                        }
                    }

                    // Publishes UpdatePlateAnalysisResultEvent only for genotyping experiments,
                    // and does so before availability is computed from the current results.
                    UpdateExperimentType();
                    InitializePlotAvailability(m_plateRunScreenSetModel.CurrentProtocolType, m_plateRunScreenSetModel.OriginalProtocolType);
                    if (IsMultipleExperimentMode)
                    {
                        // In multiple-experiment mode there is one plot slot per unfiltered plate.
                        // For example, 3 unfiltered plates give NoOfPlotExist 3 and arrangement
                        // Mode3_1.
                        NoOfPlotExist = CalculatePlateCount();
                        SetDefaultArrangeMode(NoOfPlotExist);
                    }
                }

                // Runs with m_isRefreshPlots still true, so only availability changes and
                // instrument-data state are handled. The flags are cleared afterwards.
                UpdatePlots();
                m_isRefreshPlots = false;
                m_isPostUpdate = false;

                if (ApplicationConfigurations.InComplianceMode)
                {
                    // In compliance mode the read-only flag is refreshed right away, instead of
                    // waiting for the next ExperimentReadOnlyStateChangedEvent.
                    UpdateExperimentReadonlyState();
                }
            }
        }

        /// <summary>
        /// Returns every flag, list and message to its empty state. The setters used here raise
        /// PropertyChanged, but while m_isPostUpdate is true they publish no aggregator events. The
        /// m_isEnable flags and most warning texts are written as fields, so the view gets no
        /// notification for them. Warning icon flags are reset separately in ResetPlotsData.
        /// </summary>
        void CleanUp()
        {
            // Zero is the default value of PlotArrangementMode, whichever member that is.
            ArrangeMode = 0;
            m_noOfPlotExist = 0;
            m_visiblePlotList.Clear();
            m_plotsVisibileStates.Clear();
            m_activePlots = Plots.None;

            // Clearing availability first also clears the matching show flags through the
            // availability setters; the show setters below then find most values already false.
            IsAlleleDeterminationPlotVisible = false;
            IsAmpPlotsVisible = false;
            IsDifferencePlotVisible = false;
            IsExperimentReadonly = false;
            IsMultipleExperimentMode = false;
            IsPopulationDistributionVisible = false;
            IsRawDerivativeCurveVisible = false;
            IsRelativeQuantityPlotVisible = false;
            IsShowAlleleDeterminationPlot = false;
            IsShowAmpPlots = false;
            IsShowDifferencePlots = false;
            IsShowPopulationDistribution = false;
            IsShowRawDerivativeCurve = false;
            IsShowRelativeQuantityPlot = false;
            IsShowStandardCurve = false;

            m_isEnableAlleleDeterminationPlot = false;
            m_isEnableAmpPlots = false;
            m_isEnableDifferentPlot = false;
            m_isEnablePopulationDistribution = false;
            m_isEnableRawDerivativeCurve = false;
            m_isEnableRelativeQuantityPlot = false;
            m_isEnableStandardCurve = false;

            m_warningMessageAlleleDeterminationPlot = string.Empty;
            m_warningMessageAmpPlots = string.Empty;
            m_warningMessageDifferencePlots = string.Empty;
            m_warningMessagePopulationDistribution = string.Empty;
            m_warningMessageRawDerivativeCurve = string.Empty;
            m_warningMessageRelativeQuantityPlot = string.Empty;
        }

        /// <summary>
        /// Detaches the handlers that PostUpdate attached, checking each object in the chain for
        /// null. The -= is harmless when a handler was never attached.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (m_multiPlateRunScreenSetModel != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel != null
                    && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResultChanged -= PlateAnalysis_AnalysisResultChanged;
                }

                if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateSetupScreenModel != null)
                {
                    if (m_plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
                    {
                        m_plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;
                    }

                    if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol != null)
                    {
                        m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged -= PlateProtocol_ElementCollectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Makes sure the analysis criteria point at a valid amplification plateau and melt ramp in
        /// the thermal profile. If the amplification marker is unset (-1, -1) or does not match a
        /// plateau, the first data-collecting plateau of the first amplification segment is chosen.
        /// That path returns at once, so the melt marker is not checked in the same call. If no
        /// collecting plateau is found, the melt check still runs.
        /// </summary>
        private void InitializeAnalysisCriteriaDataMarker()
        {
            int segNo = 0;
            int intervalNo = 0;
            IAnalysisCriteria analysisCriteria = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;
            IThermalProfileProtocolModel thermalProfileProtocolModel = PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol;
            if ((analysisCriteria.AmpSegmentNumber == -1
                && analysisCriteria.AmpSegmentElementNumber == -1)
                || !thermalProfileProtocolModel.HasDataMarker(analysisCriteria.AmpSegmentNumber, analysisCriteria.AmpSegmentElementNumber, SegmentElement.Plateau))
            {
                // Either DS is uninitialized or the persisted marker does not match any record in the thermal profile.
                if (thermalProfileProtocolModel != null)
                {
                    for (int i = 0; i < thermalProfileProtocolModel.SegmentCount; i++)
                    {
                        IThermalProfileProtocolSegment tpSegment = thermalProfileProtocolModel.GetSegment(i);
                        // Get the first Plateau as the amp data marker.
                        if (tpSegment.SegmentType == SegmentType.Amplification)
                        {
                            for (int j = 0; j < tpSegment.IntervalCount; j++)
                            {// Because PreMelt Plateau is separated into 2 records(highend and lowend), so the index should be "j/2"
                                IThermalProfileProtocolPlateau tpPlateau = tpSegment[j] as IThermalProfileProtocolPlateau;
                                if (tpPlateau != null && (tpPlateau.CollectionType != CollectionType.None))
                                {
                                    // For example, a collecting plateau found at interval j = 3 of
                                    // segment 2 is stored as element 3 / 2 = 1 of segment 2, since
                                    // integer division folds the record pairs.
                                    analysisCriteria.SetSegmentData(i, j / 2, SegmentElement.Plateau);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // The melt marker is filled only when both parts are unset; the profile supplies a
            // default segment and interval, stored as a ramp element.
            if (analysisCriteria.MeltSegmentNumber == -1
                && analysisCriteria.MeltSegmentElementNumber == -1)
            {
                // Either DS is uninitialized or the persisted marker does not match any record in the thermal profile.
                PlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.GetDefaultMeltSegmentElement(out segNo, out intervalNo);
                analysisCriteria.SetMeltSegmentData(segNo, intervalNo, SegmentElement.Ramp);
            }
        }

        /// <summary>
        /// Availability starts as amplification, raw derivative and standard curve enabled, with
        /// everything else disabled. The protocol switch then adjusts it, and protocol types not
        /// listed keep these defaults. A button becomes available only if its plot is enabled and
        /// its result exists. Amplification, relative quantity, allele and population distribution
        /// use WellAnalysisResult; standard curve uses StandardCurveAnalysisResult; raw derivative
        /// and difference use MeltCurveAnalysisResult. For example, ComparativeQuantitation with
        /// well and standard-curve results but no melt result enables amplification, standard curve
        /// and relative quantity.
        /// </summary>
        private void InitializePlotAvailability(ProtocolType protocolType, ProtocolType originalProtocolType)
        {
            // Initially enable/disable all the plot types
            m_isEnableAmpPlots = true;
            m_isEnablePopulationDistribution = false;
            m_isEnableRawDerivativeCurve = true;
            m_isEnableDifferentPlot = false;
            m_isEnableRelativeQuantityPlot = false;
            m_isEnableAlleleDeterminationPlot = false;
            m_isEnableStandardCurve = true;

            // Disable/Enable PlotVisibility depending on each experiment type
            switch (protocolType)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                case ProtocolType.QPCRFluorescentProbe:
                    //default
                    m_isEnableStandardCurve = true;
                    break;
                case ProtocolType.ComparativeQuantitation:
                    m_isEnableStandardCurve = true;
                    m_isEnableRelativeQuantityPlot = true;
                    break;
                case ProtocolType.HRM:
                    if (m_multiPlateRunScreenSetModel != null && !IsMultipleExperimentsType)
                    {
                        // The difference plot needs an HRM segment in the first plate's thermal
                        // profile, and is never enabled for multiple-experiment types.
                        m_isEnableDifferentPlot = m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile() ? true : false;
                    }
                    else
                    {
                        m_isEnableDifferentPlot = false;
                    }
                    break;
                case ProtocolType.AlleleDiscrimination:
                case ProtocolType.AlleleDiscriminationRealTime:
                case ProtocolType.AlleleDiscriminationPlateRead:
                case ProtocolType.AlleleDiscriminationAndQuantitation:
                case ProtocolType.AlleleDiscriminationAndQuantitationFAM:
                    m_isEnableStandardCurve = false;
                    m_isEnableAlleleDeterminationPlot = true;
                    break;
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                case ProtocolType.Allele_Fluorescent_Probe:
                    m_isEnableStandardCurve = false;
                    m_isEnableRawDerivativeCurve = false;
                    m_isEnableAlleleDeterminationPlot = true;
                    break;
                case ProtocolType.QuantitativePCR_Quick:
                    m_isEnableStandardCurve = true;
                    m_isEnableRawDerivativeCurve = false;
                    m_isEnablePopulationDistribution = true;
                    break;
                case ProtocolType.HRMCalibrationPlate:
                    // The calibration plate hides amplification and standard curve and offers only
                    // the difference and raw derivative plots.
                    m_isEnableAmpPlots = false;
                    m_isEnableStandardCurve = false;
                    m_isEnableDifferentPlot = true;
                    break;
            }

            // The original protocol type can add the difference plot for genotyping experiments
            // that contain an HRM segment. This reads plate 0 directly, so it relies on a model
            // holding at least one plate; PostUpdate calls it only inside its model null check.
            if(originalProtocolType == ProtocolType.AlleleDiscriminationGenotyping)
            {
                if (m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                {
                    m_isEnableDifferentPlot = true;
                }
            }

            bool hasAMPData = false;
            bool hasRawDerData = false;
            bool hasSCData = false;
            bool hasAnalysisResult = m_multiPlateRunScreenSetModel != null &&
                                    m_multiPlateRunScreenSetModel.AnalysisModel != null &&
                                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null;

            IDictionary<AnalysisResultType, IAnalysisResult> analysisResults = null;
            if (hasAnalysisResult)
            {
                analysisResults = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
                hasAMPData = analysisResults.ContainsKey(AnalysisResultType.WellAnalysisResult);
                hasSCData = analysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult);
                hasRawDerData = analysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult);
                analysisResults.ContainsKey(AnalysisResultType.DifferencePlotsResult);
            }
            
            // Now initially set the Visibility depending on both experiment type, and data state
            this.IsAmpPlotsVisible = !m_isEnableAmpPlots ? false : hasAMPData;
            this.IsStandardCurveVisible = !m_isEnableStandardCurve ? false : hasSCData;
            this.IsRawDerivativeCurveVisible = !m_isEnableRawDerivativeCurve ? false : hasRawDerData;
            this.IsDifferencePlotVisible = !m_isEnableDifferentPlot ? false : hasRawDerData;
            this.IsRelativeQuantityPlotVisible = !m_isEnableRelativeQuantityPlot ? false : hasAMPData;
            this.IsAlleleDeterminationPlotVisible = !m_isEnableAlleleDeterminationPlot ? false : hasAMPData;
            this.IsPopulationDistributionVisible = !m_isEnablePopulationDistribution ? false : hasAMPData;
        }

        /// <summary>
        /// Tracks the plot the plot area reports as active. In multiple-experiment mode a new
        /// active plot is re-raised as selected, which, outside selected-only mode, makes it the
        /// only shown plot in the dictionary. Passing false clears the active plot whichever plot
        /// is named.
        /// </summary>
        public void SetActivePlots(Plots plot, bool isActive)
        {
            if (isActive)
            {
                // No change, just return
                if (m_activePlots == plot)
                {
                    return;
                }

                m_activePlots = plot;
                if (IsMultipleExperimentMode)
                {
                    // We need to raise the change event to update the sub component
                    RaisePlotsSelectionChangedEvent(plot, true);
                }
            }
            else
            {
                // Probably check if plot has changed first, because it may be inactive from another source
                m_activePlots = Plots.None;
            }
        }

        /// <summary>
        /// Used after an aborted or failed run. Each existing result is recomputed and then has its
        /// data reset. The difference-plot result is only reset, without recomputing, when the
        /// first plate has no HRM calibration data or that data is empty.
        /// </summary>
        private void ResetAnalysisData()
        {

            if (this.MultiPlateRunScreenSetModel != null
                && this.MultiPlateRunScreenSetModel.AnalysisModel != null
                && this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
            {
                if (this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.WellAnalysisResult))
                {
                    this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult].ComputeAnalysisResult();
                    this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult].ResetAnalysisResultData();
                }

                if (this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
                {
                    this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult].ComputeAnalysisResult();
                    this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult].ResetAnalysisResultData();
                }

                if (this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.DifferencePlotsResult))
                {
                    if(this.MultiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData == null ||
                        this.MultiPlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.IsEmptyHRMCalibrationData())
                        this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.DifferencePlotsResult].ResetAnalysisResultData();
                    else
                    {
                        this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.DifferencePlotsResult].ComputeAnalysisResult();
                        this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.DifferencePlotsResult].ResetAnalysisResultData();
                    }
                }
            }
        }

        /// <summary>
        /// Central path for a show change. It returns at once during a rebuild or while applying a
        /// plot-area state. Outside selected-only mode the change is recorded in the dictionary,
        /// adding the key if missing, and a plot turned on turns every other entry off.
        /// UpdatePlotStates then pushes the result to the buttons. For example, with AmpPlots on,
        /// showing StandardCurve leaves only StandardCurve true. The change is published unless
        /// m_isInitiliazing is set.
        /// </summary>
        private void RaisePlotsSelectionChangedEvent(Plots plot, bool status)
        {
            if (m_isPostUpdate || m_isChangedFromPlotsAreaVM)
            {
                return;
            }

            // We always update the dictionary
            if (!ShowSelectedExperimentDataOnly)
            {
                if (!m_plotsVisibileStates.ContainsKey(plot))
                {
                    m_plotsVisibileStates.Add(plot, status);
                }
                else
                {
                    m_plotsVisibileStates[plot] = status;
                }


                if (status)
                {
                    // Walking by position with ElementAt, rather than a foreach over the
                    // dictionary, avoids enumerating the dictionary while its values are being
                    // assigned.
                    for (int i = 0; i < m_plotsVisibileStates.Count; i++)
                    {
                        Plots key = m_plotsVisibileStates.ElementAt(i).Key;
                        if (key != plot)
                        {
                            m_plotsVisibileStates[key] = false;
                        }
                    }
                }
                UpdatePlotStates();
            }

            if (!m_isInitiliazing && m_eventAggregator != null)
            {
                m_eventAggregator.GetEvent<PlotsSelectionChangedEvent>().Publish(new KeyValuePair<string, PlotsSelectionData>(this.Key, new PlotsSelectionData() { SelectedPlots = plot, IsEnabled = status }));
            }
        }

        /// <summary>
        /// Recomputes the difference-plot flag from the HRM segment check alone, like the HRM
        /// protocol case, so it can overwrite a value the protocol switch set. It returns true only
        /// when the flag is set and a difference-plot result exists.
        /// </summary>
        private bool CheckDifferencePlotAvailability()
        {
            if (m_multiPlateRunScreenSetModel != null && !IsMultipleExperimentsType)
            {
                m_isEnableDifferentPlot = m_multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile() ? true : false;
            }
            else
            {
                m_isEnableDifferentPlot = false;
            }
            return m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.DifferencePlotsResult) && m_isEnableDifferentPlot;
        }

        /// <summary>
        /// Brings button availability in line with the current analysis results. Only the
        /// standard-curve and melt availabilities are compared against result presence here; a
        /// change marks the refresh and records which plot to select. Outside a rebuild, such a
        /// change recounts the available plots and, in multiple-experiment mode, reselects one
        /// plot. The instrument-data state is checked on every call that gets past the null guard.
        /// </summary>
        public void RefreshPlotsVisibility(ProtocolType type)
        {
            // if PlateRunScreenSetModel is null, don't do anything
            if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.AnalysisModel == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null)
            {
                return;
            }

            bool hasData = false;
            bool isRefresh = false;
            bool isRawStandardCurveType = false;
            m_raisePlotChange = false;
            Plots selectedPlots = Plots.AmpPlots;

            IDictionary<AnalysisResultType, IAnalysisResult> analysisResult = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
            // When the standard curve appears, it becomes available and shown, and is the plot to
            // select; when it disappears, it is hidden and deselected.
            if (this.IsStandardCurveVisible != analysisResult.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
            {
                this.IsStandardCurveVisible = analysisResult.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult);
                this.IsShowStandardCurve = this.IsStandardCurveVisible;
                isRefresh = true;
                selectedPlots = Plots.StandardCurve;
                isRawStandardCurveType = this.IsStandardCurveVisible;
            }

            // A melt result change toggles the raw derivative plot and re-derives the difference
            // plot from its own availability check. The selection target becomes the derivative
            // plot, overriding the standard-curve choice when both change in one call.
            if (this.IsRawDerivativeCurveVisible != analysisResult.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
            {
                this.IsRawDerivativeCurveVisible = analysisResult.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult);
                this.IsDifferencePlotVisible = CheckDifferencePlotAvailability();
                isRefresh = true;
                selectedPlots = Plots.Melt_DerivativeCurve;
                isRawStandardCurveType = this.IsStandardCurveVisible;
            }

            foreach (IAnalysisResult value in analysisResult.Values)
            {
                if (value.AnalysisType == AnalysisResultType.StandardCurveAnalysisResult ||
                    value.AnalysisType == AnalysisResultType.MeltCurveAnalysisResult
                    || value.AnalysisType == AnalysisResultType.DifferencePlotsResult ||
                    value.AnalysisType == AnalysisResultType.WellAnalysisResult
                    )
                {
                    hasData = value.HasData;
                    if (hasData)
                    {
                        break;
                    }
                }
            }


            if (!m_isRefreshPlots && isRefresh)
            {//here is only happen when a data retrival or when standard Curve Type has changed
                // In multiple-experiment mode the flag stays set through the counting and
                // reselection below, so the show setters used there record state without
                // publishing.
                m_isInitiliazing = IsMultipleExperimentMode;
                // Marks every available plot as shown. Outside multiple-experiment mode it also
                // updates the plot count and the default arrangement.
                CountTotalNumberOfVisiblePlot();

                if (IsMultipleExperimentMode)
                {
                    // Init our dictionary to contains the plot types except the population distribution
                    if (m_isInitiliazing)
                    {
                        for (int i = 0; i < m_plotsVisibileStates.Count; i++)
                        {
                            var items = m_plotsVisibileStates.ElementAt(i);
                            var item = items.Key;
                            if (isRefresh && !isRawStandardCurveType)
                            {
                                m_raisePlotChange = true;
                            }

                            // A newly available standard curve, or a melt change with the standard
                            // curve available, selects the recorded plot. Otherwise the allele
                            // plot is selected for allele-discrimination protocols, and
                            // amplification for any other protocol. For example, a melt result
                            // arriving while the standard curve stays hidden selects AmpPlots.
                            if (isRawStandardCurveType)
                            {
                                if (item != selectedPlots)
                                {
                                    continue;
                                }

                                RaisePlotsSelectionChangedEvent(item, true);
                                break;
                            }
                            else
                            {
                                if ((m_plateRunScreenSetModel != null) && AlleleDeterminationPlotViewModel.IsAlleleDiscrimination(m_plateRunScreenSetModel.CurrentProtocolType))
                                {
                                    if (item != Plots.AlleleDetermination)
                                    {
                                        continue;
                                    }

                                    RaisePlotsSelectionChangedEvent(item, true);
                                    break;
                                }

                                if (item == Plots.AmpPlots)
                                {
                                    RaisePlotsSelectionChangedEvent(item, true);
                                    break;
                                }
                            }
                        }
                    }

                    // Copies the dictionary, now holding a single selection, back into the show
                    // flags through the setters.
                    for (int i = 0; i < m_plotsVisibileStates.Count; i++)
                    {
                        Plots key = m_plotsVisibileStates.ElementAt(i).Key;
                        var value = m_plotsVisibileStates.ElementAt(i).Value;
                        switch (key)
                        {
                            case Plots.AmpPlots:
                                this.IsShowAmpPlots = value;
                                break;
                            case Plots.AlleleDetermination:
                                this.IsShowAlleleDeterminationPlot = value;
                                break;
                            case Plots.Melt_DerivativeCurve:
                                this.IsShowRawDerivativeCurve = value;
                                break;
                            case Plots.Melt_DifferencePlots:
                                this.IsShowDifferencePlots = value;
                                break;
                            case Plots.RelativeQuantity:
                                this.IsShowRelativeQuantityPlot = value;
                                break;
                            case Plots.StandardCurve:
                                this.IsShowStandardCurve = value;
                                break;
                        }

                        if (m_eventAggregator != null && !m_isInitiliazing && !m_raisePlotChange)
                        {
                            if (!value)
                            {
                                // We only update the plots area with new state
                                m_eventAggregator.GetEvent<PlotsSelectionChangedEvent>().Publish(new KeyValuePair<string, PlotsSelectionData>(this.Key, new PlotsSelectionData() { SelectedPlots = key, IsEnabled = false }));
                            }
                        }
                    }
                }
                m_isInitiliazing = false;
            }

            // Instrument-data presence is read from the first plate, and
            // UpdateHasInstrumentDataEvent is published only when that presence changes.
            bool hasInstrumentData = m_multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData;
            if (m_hasData != hasInstrumentData && m_eventAggregator != null)
            {
                m_hasData = hasInstrumentData;
                m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Publish(new KeyValuePair<string, bool>(this.Key, m_hasData));
            }
        }

        /// <summary>
        /// Applies a plot-area selection to the matching show flag. The caller sets
        /// m_isChangedFromPlotsAreaVM first, so the setter neither touches the dictionary nor
        /// republishes.
        /// </summary>
        private void SetButtonStatusToTrueFalse(PlotsSelectionData data)
        {
            switch (data.SelectedPlots)
            {
                case Plots.AmpPlots:
                    IsShowAmpPlots = data.IsEnabled;
                    break;
                case Plots.Melt_DerivativeCurve:
                    IsShowRawDerivativeCurve = data.IsEnabled;
                    break;
                case Plots.Melt_DifferencePlots:
                    IsShowDifferencePlots = data.IsEnabled;
                    break;
                case Plots.RelativeQuantity:
                    IsShowRelativeQuantityPlot = data.IsEnabled;
                    break;
                case Plots.StandardCurve:
                    IsShowStandardCurve = data.IsEnabled;
                    break;
                case Plots.AlleleDetermination:
                    IsShowAlleleDeterminationPlot = data.IsEnabled;
                    break;
                case Plots.PopulationDistribution:
                    IsShowPopulationDistribution = data.IsEnabled;
                    break;
            }
        }

        /// <summary>
        /// Scans each plate's unique well types and compares them by name with the standard well
        /// type. It stops at the first match and returns false when there are no plates or no
        /// standard wells.
        /// </summary>
        private bool IsStandardWellTypeExists()
        {
            bool isStandardWell = false;

            for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
            {
                SinglePlateRunScreenSetModel model = m_multiPlateRunScreenSetModel[i];
                HashSet<IWellType> uniqueWellTypes = model.PlateSetupScreenModel.PlateProtocol.GetUniqueWellTypes();
                IWellType[] arrWellType = uniqueWellTypes.ToArray();

                for (int j = 0; j < arrWellType.Count(); j++)
                {
                    if (arrWellType[j].Name == QpcrWellType.STANDARD.Name)
                    {
                        isStandardWell = true;
                        break;
                    }
                }
                if (isStandardWell)
                {
                    break;
                }
            }
            return isStandardWell;
        }

        /// <summary>
        /// Without a current plate run model there is nothing to compare against, so the refresh is
        /// skipped.
        /// </summary>
        private void UpdatePlots()
        {
            if (PlateRunScreenSetModel != null)
            {
                RefreshPlotsVisibility(PlateRunScreenSetModel.CurrentProtocolType);
            }
        }

        /// <summary>
        /// Availability and warning icons are cleared with m_isInitiliazing set, so show flags
        /// turned off through the availability setters do not publish deselections. For
        /// multiple-experiment types the dictionary is rebuilt with six entries, all false; for
        /// other types it is left as it is.
        /// </summary>
        private void ResetPlotsData()
        {
            // Don't update the plots when we initially reset the id
            m_isInitiliazing = true;
            IsAmpPlotsVisible = false;
            IsRawDerivativeCurveVisible = false;
            IsDifferencePlotVisible = false;
            IsStandardCurveVisible = false;
            IsRelativeQuantityPlotVisible = false;
            IsAlleleDeterminationPlotVisible = false;
            IsPopulationDistributionVisible = false;

            IsShowWarningAmpPlots = false;
            IsShowWarningStandardCurve = false;
            IsShowWarningRawDerivativeCurve = false;
            IsShowWarningDifferencePlots = false;
            IsShowWarningRelativeQuantityPlot = false;
            IsShowWarningAlleleDeterminationPlot = false;
            IsShowWarningPopulationDistribution = false;

            m_isInitiliazing = false;
            if (IsMultipleExperimentsType)
            {
                m_plotsVisibileStates.Clear();
                m_plotsVisibileStates.Add(Plots.AmpPlots, false);
                m_plotsVisibileStates.Add(Plots.StandardCurve, false);
                m_plotsVisibileStates.Add(Plots.Melt_DerivativeCurve, false);
                m_plotsVisibileStates.Add(Plots.Melt_DifferencePlots, false);
                m_plotsVisibileStates.Add(Plots.RelativeQuantity, false);
                m_plotsVisibileStates.Add(Plots.AlleleDetermination, false);
            }
        }

        /// <summary>
        /// Rebuilds the list of available plots and marks each of them shown. Only outside
        /// multiple-experiment mode, and only when the count changed, does it update NoOfPlotExist,
        /// publish the list and pick an arrangement. For example, amplification, standard curve and
        /// raw derivative available gives a count of 3 and Mode3_1.
        /// </summary>
        private void CountTotalNumberOfVisiblePlot()
        {
            m_visiblePlotList.Clear();
            if (IsAmpPlotsVisible)
            {
                IsShowAmpPlots = true;
                m_visiblePlotList.Add(Plots.AmpPlots);
            }

            if (IsAlleleDeterminationPlotVisible)
            {
                IsShowAlleleDeterminationPlot = true;
                m_visiblePlotList.Add(Plots.AlleleDetermination);
            }

            if (IsRelativeQuantityPlotVisible)
            {
                IsShowRelativeQuantityPlot = true;
                m_visiblePlotList.Add(Plots.RelativeQuantity);
            }

            if (IsStandardCurveVisible)
            {
                IsShowStandardCurve = true;
                m_visiblePlotList.Add(Plots.StandardCurve);
            }

            if (IsRawDerivativeCurveVisible)
            {
                IsShowRawDerivativeCurve = true;
                m_visiblePlotList.Add(Plots.Melt_DerivativeCurve);
            }

            if (IsDifferencePlotVisible)
            {
                IsShowDifferencePlots = true;
                m_visiblePlotList.Add(Plots.Melt_DifferencePlots);
            }

            if (IsPopulationDistributionVisible)
            {
                IsShowPopulationDistribution = true;
                m_visiblePlotList.Add(Plots.PopulationDistribution);
            }

            if (!IsMultipleExperimentMode && NoOfPlotExist != m_visiblePlotList.Count)
            {
                NoOfPlotExist = m_visiblePlotList.Count;
                if (m_eventAggregator != null)
                {
                    // Now calculate the number of visible plots and raise an event
                    m_eventAggregator.GetEvent<TotalNumberOfPlot>().Publish(new KeyValuePair<string, List<Plots>>(this.Key, m_visiblePlotList));
                }

                SetDefaultArrangeMode(m_visiblePlotList.Count);
            }
        }

        /// <summary>
        /// Maps a plot count to a default layout: 0 gives Mode0, 1 gives Mode1, 2 gives Mode2_2, 3
        /// gives Mode3_1 and 4 gives Mode4_1. Five gives Mode5_1 only in single-experiment mode,
        /// and any larger count falls back to Mode4_1. The ArrangeMode setter publishes the change
        /// unless a rebuild is running.
        /// </summary>
        private void SetDefaultArrangeMode(int count)
        {
            switch (count)
            {
                case 0:
                    ArrangeMode = PlotArrangementMode.Mode0;
                    break;
                case 1:
                    ArrangeMode = PlotArrangementMode.Mode1;
                    break;
                case 2:
                    ArrangeMode = PlotArrangementMode.Mode2_2;
                    break;
                case 3:
                    ArrangeMode = PlotArrangementMode.Mode3_1;
                    break;
                case 4:
                    ArrangeMode = PlotArrangementMode.Mode4_1;
                    break;
                case 5:
                    ArrangeMode = IsMultipleExperimentMode ? PlotArrangementMode.Mode4_1 : PlotArrangementMode.Mode5_1;
                    break;
                default:
                    ArrangeMode = PlotArrangementMode.Mode4_1;
                    break;
            }
        }

        /// <summary>
        /// Routes a message to the warning icon and tooltip of its plot type. Plot types without a
        /// case are ignored.
        /// </summary>
        private void SetWarningIconAndTooltip(PlotsErrorMessageData messageData)
        {
            switch (messageData.PlotType)
            {
                case Plots.AmpPlots:
                    IsShowWarningAmpPlots = messageData.HasError;
                    WarningMessageAmpPlots = messageData.ErrorMessage;
                    break;
                case Plots.Melt_DerivativeCurve:
                    IsShowWarningRawDerivativeCurve = messageData.HasError;
                    WarningMessageRawDerivativeCurve = messageData.ErrorMessage;
                    break;
                case Plots.Melt_DifferencePlots:
                    IsShowWarningDifferencePlots = messageData.HasError;
                    WarningMessageDifferencePlots = messageData.ErrorMessage;
                    break;
                case Plots.RelativeQuantity:
                    IsShowWarningRelativeQuantityPlot = messageData.HasError;
                    WarningMessageRelativeQuantityPlot = messageData.ErrorMessage;
                    break;
                case Plots.StandardCurve:
                    IsShowWarningStandardCurve = messageData.HasError;
                    WarningMessageStandardCurve = messageData.ErrorMessage;
                    break;
                case Plots.AlleleDetermination:
                    IsShowWarningAlleleDeterminationPlot = messageData.HasError;
                    WarningMessageAlleleDeterminationPlot = messageData.ErrorMessage;
                    break;
                case Plots.PopulationDistribution:
                    IsShowWarningPopulationDistribution = messageData.HasError;
                    WarningMessagePopulationDistribution = messageData.ErrorMessage;
                    break;
            }
        }


        /// <summary>
        /// Only experiments whose original protocol is genotyping ask for their plate analysis
        /// result to be updated; all others return at once. This method is called both from
        /// PostUpdate and from the background worker's DoWork.
        /// </summary>
        private void UpdateExperimentType()
        {
            if (PlateRunScreenSetModel.OriginalProtocolType != ProtocolType.AlleleDiscriminationGenotyping)
            {
                return;
            }

            if (m_eventAggregator != null)
            {
                m_eventAggregator.GetEvent<UpdatePlateAnalysisResultEvent>().Publish(this.Key);
            }
        }

        /// <summary>
        /// Folds bursts of selection or well-type changes into repeated worker runs. Each trigger
        /// adds to the pending count, but a new run starts only when the worker is idle; otherwise
        /// the completion handler picks up the remaining requests.
        /// </summary>
        private void DoUpdateExperimentType()
        {
            if (m_updateExperimentTypeWorker == null)
            {
                m_updateExperimentTypeWorker = new BackgroundWorker();
                m_updateExperimentTypeWorker.DoWork +=
                                new DoWorkEventHandler(m_updateExperimentTypeWorker_DoWork);
                m_updateExperimentTypeWorker.RunWorkerCompleted +=
                            new RunWorkerCompletedEventHandler(m_updateExperimentTypeWorker_RunWorkerCompleted);

            }
            m_wellTypeChangeEventCount++;
            if (!m_updateExperimentTypeWorker.IsBusy)
            {
                m_updateExperimentTypeWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Answers a visibility query by writing each page's Visibility from the current button
        /// availability. The endpoint page follows the standard-curve availability. Page types
        /// without a case keep their existing value.
        /// </summary>
        private void SetPlotsVisibility(List<PlotVisibilityState> Pages)
        {
            foreach (PlotVisibilityState page in Pages)
            {
                switch (page.PageType)
                {
                    case PageType.AmplificationPlots:
                        page.Visibility = this.IsAmpPlotsVisible;
                        break;
                    case PageType.MeltDifferentialPlots:
                        page.Visibility = this.IsDifferencePlotVisible;
                        break;
                    case PageType.MeltRawDerivativePlots:
                        page.Visibility = this.IsRawDerivativeCurveVisible;
                        break;
                    case PageType.EndpointPlots:
                        page.Visibility = this.IsStandardCurveVisible;
                        break;
                    case PageType.RelativeQuantityPlots:
                        page.Visibility = this.IsRelativeQuantityPlotVisible;
                        break;
                    case PageType.AllelePlots:
                        page.Visibility = this.IsAlleleDeterminationPlotVisible;
                        break;
                    case PageType.PopulationDistribution:
                        page.Visibility = this.m_isPopulationDistributionVisible;
                        break;
                }
            }
        }

        /// <summary>
        /// Counts the plates that are not filtered out. For example, 4 plates with one filtered
        /// gives 3.
        /// </summary>
        private int CalculatePlateCount()
        {
            //calculate how many plots to show for MEA report
            int plateCount = 0;
            for (int nPlate = 0; nPlate < m_multiPlateRunScreenSetModel.PlateCount; nPlate++)
            {
                if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(nPlate))
                    plateCount++;
            }
            return plateCount;
        }

        #endregion methods

        #region Event Handling
        /// <summary>
        /// Any change in analysis results re-evaluates availability through RefreshPlotsVisibility.
        /// </summary>
        void PlateAnalysis_AnalysisResultChanged(object sender, PlateAnalysisEventArgs e)
        {
            UpdatePlots();
        }

        void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
        {
            DoUpdateExperimentType();
        }

        void PlateProtocol_ElementCollectionChanged(object sender, ItemEventArgs<IPlateProtocolWell> e)
        {
            // Only changes whose cause is a well-type change trigger an update; other collection
            // changes are ignored.
            ItemChangedEventArgs<IPlateProtocolWell> pcArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;

            if (pcArgs != null && pcArgs.CauseEventArgs is WellTypeChangedEventArgs)
            {
                DoUpdateExperimentType();
            }
        }

        void m_updateExperimentTypeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Requests that arrived during the finished run leave the count above zero, so one
            // more run is started.
            if (m_wellTypeChangeEventCount > 0)
            {
                m_updateExperimentTypeWorker.RunWorkerAsync();
            }
        }

        void m_updateExperimentTypeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The count is decremented before the work runs, so a trigger arriving during the run
            // leaves it positive and causes a follow-up run.
            m_wellTypeChangeEventCount--;
            UpdateExperimentType();
        }
        #endregion

    }
}
