/*
 * Holds the state of an area of plot windows: a list of child plot view models, how they are
 * arranged, which plot types are shown, and which child is selected. Setting CurrentArrangeMode,
 * Height or Width lays the children out again through SetChildPosition. A change of arrangement
 * mode first clears maximized and changed flags on the children, then recomputes positions.
 * Selecting a child publishes ActivePlotsChangedEvent through the event aggregator, keyed by the
 * area's Key, and for amplification and standard curve plots also publishes threshold and Y axis
 * scale events. ResetThreshold resets threshold settings on amplification plot children and
 * returns the titles of plots whose reset failed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Module.Analysis.Services;
using Agilent.AriaMx.Math;
using System.Collections.Concurrent;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    ///  PlotsAreaViewModel class file
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PlotsAreaViewModel : PlotsControlViewModelBase , IAddPowerPointSlide
    {
        #region Members
        private const double WIDTH = 800;
        private const double HEIGHT = 500;
        private bool m_isMultipleExperimentMode = false;
        private PlotArrangementMode m_currentArrangeMode;
        private PlotArrangementMode m_previousArrangeMode;

        private Plots m_previousSelectedChildPlotsType;
        List<Plots> m_previousVisibleChild = new List<Plots>();
        PlotLocationInfo m_plotWindowLocation;      
        bool m_isSetFromPlotVM = false;
        /// <summary>
        /// Backing fields for the IsShow properties further down; each starts false.
        /// </summary>
        bool m_isShowAmpPlots = false;
        bool m_isShowMeltDerivativeCurve = false;
        bool m_isShowMeltDifferentPlots = false;
        bool m_isShowStandardCurve = false;
       bool  m_isShowRelativeQuantityPlots = false;
        bool m_isShowAlleleDeterminationPlots = false;


        /// <summary>
        /// Used as the file-name prefix of the log message written by ResetThreshold when it
        /// catches an exception.
        /// </summary>
        private const string PLOTS_AREA_VIEW_MODEL_CS = "PlotsAreaViewModel.cs";
        bool m_isInitializePlot = false;
        bool m_isPostUpdating;
        bool m_isRetrivingPlotLocationData;
        /// <summary>
        /// Read by the SelectedChild setter: while this is true, clearing the selection publishes
        /// no event.
        /// </summary>
        bool m_isDispose;
        bool m_isPlotSelectionChanged;
        IPowerPoint m_powerPoint;

        private PlotsChildControlViewModel m_lastSelectedChild;
        private PlotsChildControlViewModel m_lastMEASelectedChild;
        private int m_totalCount;
        private bool m_isGenerated;
        private Plots m_selectedPlots = Plots.None;

        /// <summary>
        /// Prism returns a SubscriptionToken from each Subscribe call, and Unsubscribe takes that
        /// token, so each subscribed event has its own field here.
        /// </summary>
        private SubscriptionToken m_resetGraphToken;
        private SubscriptionToken m_plotsSelectionChangedToken;
        private SubscriptionToken m_reportImageAmountToken;
        private SubscriptionToken m_returnPlotImageToken;
        private SubscriptionToken m_updateProgressBarToken;
        private SubscriptionToken m_modifyGraphTitleToken;
        private SubscriptionToken m_plotArrangeModeToken;
        private SubscriptionToken m_totalNumberOfPlotToken;
        private SubscriptionToken m_plotsErrorMessageDataChangedToken;
        private SubscriptionToken m_plotWindowLocationDataChangedToken;
        private SubscriptionToken m_updateConvertedExperimentToken;
        private SubscriptionToken m_analysisModeChangedEventToken;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken;
        private SubscriptionToken m_plateIndexChangedEventToken;
        private SubscriptionToken m_resetZoomToken;
        private SubscriptionToken m_getActivePlotEventToken;
        private SubscriptionToken m_resetThresholdControlSettingsEventToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_getPlotImageEventToken;
        private SubscriptionToken m_exportDataEventToken;


        #endregion

        #region "Event"

        public event EventHandler<EventArgs<bool>> ResetGraphNotification;
        #endregion

        #region Constructors

        /// <summary>
        /// MEF builds the model through this constructor. With the NonShared creation policy, each
        /// import gets its own instance, so each plots area has its own children and state. The
        /// powerPoint argument is stored in m_powerPoint, which is separate from PowerPointService;
        /// MEF fills that property by property import after construction.
        /// </summary>
        [ImportingConstructor]
        public PlotsAreaViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IPowerPoint powerPoint)
            : base(eventAggregator, service, container)
        {
            m_powerPoint = powerPoint;
        }
        #endregion
        #region IAddPowerPointSlide Members

        public Func<String, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }
        
        [Import]
        public IPowerPoint PowerPointService { get; set; }

        public AnalysisMode AnalysisMode { get; set; }
        /// <summary>
        /// Starts at -1 until a caller sets it. Unlike most properties here, the setter raises no
        /// change notification, so bindings do not see updates.
        /// </summary>
        private Int32 m_selectedPlateIndex = -1;
        public Int32 SelectedPlateIndex 
        {
            get { return m_selectedPlateIndex; }
            set { m_selectedPlateIndex = value; }
        }

        public bool ShowSelectedExperimentDataOnly { get; set; }

        #endregion

        #region Properties


        public PlotArrangementMode CurrentArrangeMode
        {
            get { return m_currentArrangeMode;
            }
            set
            {
                if (m_currentArrangeMode == value)
                    return;
                m_currentArrangeMode = value;
                // Maximized children are restored before anything is repositioned, so
                // SetChildPosition lays out every child in its normal state.
                if (PlotCtrlList.Any(p => p.IsMaximized))
                {
                    foreach (PlotsChildControlViewModel child in PlotCtrlList)
                    {
                        if (child.IsMaximized)
                            child.IsMaximized = false;
                    }
                }
                // Switching to any mode other than Mode_Manual_Default clears each child's
                // IsChanged flag; in Mode_Manual_Default the flags are kept.
                if (m_currentArrangeMode != PlotArrangementMode.Mode_Manual_Default)
                    PlotCtrlList.Where(p => p.IsChanged).ToList().ForEach(c => { c.IsChanged = false; });
                // Every mode except the two manual ones counts as automatic, and for those
                // NoOfPlotPerPage is recomputed by GetTotalVisiblePlot for the new mode. For
                // example, switching from Mode_Manual_Cascade to an automatic mode sets
                // IsAutoArrangementMode to true and updates the page size. Switching back to
                // cascade sets it to false and leaves NoOfPlotPerPage as it was.
                if (m_currentArrangeMode != PlotArrangementMode.Mode_Manual_Cascade && m_currentArrangeMode != PlotArrangementMode.Mode_Manual_Default)
                {
                    NoOfPlotPerPage = GetTotalVisiblePlot(CurrentArrangeMode);
                    IsAutoArrangementMode = true;
                }
                else
                    IsAutoArrangementMode = false;
                // Runs after the flags and the page size are updated, so the layout uses the new
                // mode and the new plots-per-page value.
                SetChildPosition(CurrentArrangeMode);

                // In the manual default mode, the positions just computed are saved for each child
                // through SavePlotWindowLocationData.
                if (CurrentArrangeMode == PlotArrangementMode.Mode_Manual_Default)
                {
                    foreach (PlotsChildControlViewModel plotCtrl in PlotCtrlList)
                    {
                        SavePlotWindowLocationData(plotCtrl);
                    }
                }
                // Notification comes last, so listeners see the children already repositioned and,
                // in manual default mode, their locations saved.
                RaisePropertyChanged(() => CurrentArrangeMode);
            }
        }
        /// <summary>
        /// Stores the value only; no PropertyChanged is raised, so a binding does not update when
        /// it changes.
        /// </summary>
        public PlotArrangementMode PreviousArrangeMode
        {
            get
            {
                return m_previousArrangeMode;
            }
            set
            {
                if (m_previousArrangeMode == value)
                    return;
                m_previousArrangeMode = value;
            }
        }

        public Plots PreviousSelectedChildPlotsType
        {
            get { return m_previousSelectedChildPlotsType; }
            set
            {
                if (m_previousSelectedChildPlotsType == value)
                    return;
                m_previousSelectedChildPlotsType = value;
            }
        }
        
        /// <summary>
        /// Reads and writes the same field as PreviousSelectedChildPlotsType, so a value set
        /// through either property is returned by both.
        /// </summary>
        public Plots PreviousMEASelectedChildPlotsType
        {
            get { return m_previousSelectedChildPlotsType; }
            set
            {
                if (m_previousSelectedChildPlotsType == value)
                    return;
                m_previousSelectedChildPlotsType = value;
            }
        }

        
        public PlotLocationInfo PlotWindowLocation
        {
            get { return m_plotWindowLocation; }
            set
            {
                if (m_plotWindowLocation == value)
                    return;
                m_plotWindowLocation = value;
                RaisePropertyChanged(() => PlotWindowLocation);
            }
        }

        

        private bool m_isAutoArrangementMode;

        public bool IsAutoArrangementMode
        {
            get { return m_isAutoArrangementMode; }
            set
            {
                if (m_isAutoArrangementMode == value)
                    return;
                m_isAutoArrangementMode = value;
                RaisePropertyChanged(() => IsAutoArrangementMode);

            }
        }

        
        /// <summary>
        /// Four geometry values, each exposed through a notifying property below. The setters
        /// compare doubles exactly, so only a different value raises PropertyChanged.
        /// </summary>
        double m_plotTopValueBeforeSwap;
        double m_plotLeftValueBeforeSwap;
        double m_plotWidthValueBeforeSwap;
        double m_plotHeightValueBeforeSwap;

        public double PlotTopValueBeforeSwap
        {
            get { return m_plotTopValueBeforeSwap; }
            set
            {
                if (m_plotTopValueBeforeSwap == value)
                    return;
                m_plotTopValueBeforeSwap = value;
                RaisePropertyChanged(() => PlotTopValueBeforeSwap);
            }
        }

        public double PlotLeftValueBeforeSwap
        {
            get { return m_plotLeftValueBeforeSwap; }
            set
            {
                if (m_plotLeftValueBeforeSwap == value)
                    return;
                m_plotLeftValueBeforeSwap = value;
                RaisePropertyChanged(() => PlotLeftValueBeforeSwap);
            }
        }

        public double PlotHeightValueBeforeSwap
        {
            get { return m_plotHeightValueBeforeSwap; }
            set
            {
                if (m_plotHeightValueBeforeSwap == value)
                    return;
                m_plotHeightValueBeforeSwap = value;
                RaisePropertyChanged(() => PlotHeightValueBeforeSwap);
            }
        }

        public double PlotWidthValueBeforeSwap
        {
            get { return m_plotWidthValueBeforeSwap; }
            set
            {
                if (m_plotWidthValueBeforeSwap == value)
                    return;
                m_plotWidthValueBeforeSwap = value;
                RaisePropertyChanged(() => PlotWidthValueBeforeSwap);
            }
        }

        /// <summary>
        /// Each IsShow property follows the same pattern: an equal value returns early, otherwise
        /// the field is set and PropertyChanged is raised.
        /// </summary>
        public bool IsShowAmpPlots
        {
            get { return m_isShowAmpPlots; }
            set
            {
                if (m_isShowAmpPlots == value)
                    return;
                m_isShowAmpPlots = value;
                RaisePropertyChanged(() => IsShowAmpPlots);
            }
        }

        public bool IsShowMeltDerivativeCurve
        {
            get { return m_isShowMeltDerivativeCurve; }
            set
            {
                if (m_isShowMeltDerivativeCurve == value)
                    return;
                m_isShowMeltDerivativeCurve = value;
                RaisePropertyChanged(() => IsShowMeltDerivativeCurve);
            }
        }

        public bool IsShowMeltDifferentPlots
        {
            get { return m_isShowMeltDifferentPlots; }
            set
            {
                if (m_isShowMeltDifferentPlots == value)
                    return;
                m_isShowMeltDifferentPlots = value;
                RaisePropertyChanged(() => IsShowMeltDifferentPlots);
            }
        }

        public bool IsShowStandardCurve
        {
            get { return m_isShowStandardCurve; }
            set
            {
                if (m_isShowStandardCurve == value)
                    return;
                m_isShowStandardCurve = value;
                RaisePropertyChanged(() => IsShowStandardCurve);
            }
        }

        public bool IsShowRelativeQuantityPlots
        {
            get { return m_isShowRelativeQuantityPlots; }
            set
            {
                if (m_isShowRelativeQuantityPlots == value)
                    return;
                m_isShowRelativeQuantityPlots = value;
                RaisePropertyChanged(() => IsShowRelativeQuantityPlots);
            }
        }

        
        public bool IsShowAlleleDeterminationPlot
        {
            get { return m_isShowAlleleDeterminationPlots; }
            set
            {
                if (m_isShowAlleleDeterminationPlots == value)
                    return;
                m_isShowAlleleDeterminationPlots = value;
                RaisePropertyChanged(() => IsShowAlleleDeterminationPlot);
            }
        }


        public bool IsMultipleExperimentMode
        {
            get { return m_isMultipleExperimentMode; }
            set
            {
                if (m_isMultipleExperimentMode == value)
                    return;

                m_isMultipleExperimentMode = value;
                RaisePropertyChanged(() => IsMultipleExperimentMode);
            }
        }
        private Int32 m_plotCount = 1;
        private List<string> m_imageList = new List<string>();
     private List<Plots> m_visiblePlotList = new List<Plots>();

        Dictionary<Plots, bool> m_plotsVisibileStates = new Dictionary<Plots, Boolean>();

     private ObservableCollection<PlotsChildControlViewModel> m_plotsList = new ObservableCollection<PlotsChildControlViewModel>();


     /// <summary>
     /// Assigning a new collection raises PropertyChanged for PlotCtrlList. Adding or removing
     /// items is reported by the ObservableCollection's own CollectionChanged event instead.
     /// CurrentArrangeMode, Height and Width iterate whatever collection is current.
     /// </summary>
     public ObservableCollection<PlotsChildControlViewModel> PlotCtrlList
        {
            get { return m_plotsList; }
            set
            {
                if (m_plotsList == value)
                    return;
                m_plotsList = value;
                RaisePropertyChanged(() => PlotCtrlList);
            }
        }
        /// <summary>
        /// A new height goes through CheckChildHeight first, then SetChildPosition with the current
        /// arrangement mode, and PropertyChanged is raised after both.
        /// </summary>
        public double Height 
        {
            get { return m_height; }
            set
            {
                if (m_height == value)
                    return;
                m_height = value;
                CheckChildHeight();
                SetChildPosition(CurrentArrangeMode);
                RaisePropertyChanged(() => Height);
            }
        }
        private Double m_height;


        /// <summary>
        /// Mirrors Height: CheckChildWidth runs before the children are repositioned, and
        /// PropertyChanged is raised last.
        /// </summary>
        public double Width 
        {
            get { return m_width; }
            set
            {
                if (m_width == value)
                    return;
                m_width = value;
                CheckChildWidth();
                SetChildPosition(CurrentArrangeMode);
                RaisePropertyChanged(() => Width);
            }
        }

        private List<Color> m_defaultExperimentsColors = new List<Color>()
        {
            Colors.Orange ,
            Colors.Navy ,
            Colors.Aquamarine ,
            Colors.HotPink ,
            Colors.DarkViolet  ,
            Colors.LightSlateGray ,
            Colors.DarkGoldenrod ,
            Colors.PaleGreen ,
            Colors.AliceBlue ,
            Colors.Pink ,
            Colors.Salmon ,
            Colors.Fuchsia 
        };
        
        private Double m_width;

        /// <summary>
        /// Negative widths are stored as 0. For example, with the current value at 0, setting -15
        /// passes the equality check (0 is not -15), stores 0 and raises PropertyChanged again.
        /// </summary>
        public double WidthOfDockPanel
        {
            get { return m_widthOfDockPanel; }
            set
            {
                if (m_widthOfDockPanel == value)
                    return;
                if (value < 0)
                    m_widthOfDockPanel = 0;
                else
                    m_widthOfDockPanel = value;
                RaisePropertyChanged(() => WidthOfDockPanel);
            }
        }
        private Double m_widthOfDockPanel;

        private PlotsChildControlViewModel m_selectedChild;
        /// <summary>
        /// PropertyChanged is raised before any event is published, so bindings update even when no
        /// aggregator is present.
        /// </summary>
        public PlotsChildControlViewModel SelectedChild
        {
            get { return m_selectedChild; }
            set
            {
                if (m_selectedChild == value)
                    return;
                m_selectedChild = value;
                RaisePropertyChanged(() => SelectedChild);
                if (m_eventAggregator != null)
                {
                    // Clearing the selection during disposal publishes nothing. Clearing it
                    // otherwise publishes ActivePlotsChangedEvent with plate 0, Plots.None and
                    // AnalysisMode.Experiment as an empty selection.
                    if (SelectedChild == null && m_isDispose)
                        return;

                    else if (SelectedChild == null && !m_isDispose)
                    {
                        m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Publish(new KeyValuePair<string, Tuple<Int32, Plots, AnalysisMode>>(base.Key, Tuple.Create(0, Plots.None, AnalysisMode.Experiment)));
                    }

                    else
                    {
                        // Content is cast with as. A child whose content is not a
                        // PlotsControlViewModelBase skips the plate, mode and target updates and
                        // the ActivePlotsChangedEvent.
                        PlotsControlViewModelBase plotCtrl = SelectedChild.Content as PlotsControlViewModelBase;

                        if (plotCtrl != null)
                        {
                            // The area takes the plot's plate without the PlateIndex setter's
                            // rebuild, which is for a new model: it would make and select new
                            // children, each selection setting the index again, without end.
                            if (PlateIndex != plotCtrl.PlateIndex)
                            {
                                SetSinglePlateRunScreenSetModel(plotCtrl.PlateIndex);
                                m_plateIndex = plotCtrl.PlateIndex;
                            }
                            // AnalysisMode and TargetName are taken from the selected child and
                            // its content. The event then carries the plot's plate index, plot
                            // type and analysis mode under the area's Key.
                            AnalysisMode = SelectedChild.AnalysisMode;
                            TargetName = plotCtrl.TargetName;
                            m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Publish(new KeyValuePair<string, Tuple<Int32, Plots, AnalysisMode>>(base.Key, Tuple.Create(plotCtrl.PlateIndex, SelectedChild.PlotType, SelectedChild.AnalysisMode)));
                        }
                        // For amplification plots the content is cast directly, so it must be an
                        // AmpPlotViewModel or InvalidCastException is thrown. If plotCtrl is null,
                        // the cast yields null and reading PlateIndex throws
                        // NullReferenceException.
                        if (SelectedChild.PlotType == Plots.AmpPlots)
                        {
                            AmpPlotViewModel ampPlot = (AmpPlotViewModel)plotCtrl;
                            m_eventAggregator.GetEvent<UpdateThresholdControlSettingsEvent>().Publish(new KeyValuePair<string, Tuple<Int32, ThresholdControlSettings>>(base.Key, Tuple.Create(ampPlot.PlateIndex, ampPlot.ThresholdSettings)));
                            if (ampPlot.VMCurrentChartSetting != null)
                            {
                                // The scale is taken from AxisSettings[1], which must exist:
                                // IsLogarithmic true publishes Log, while false or null publishes
                                // Linear.
                                m_eventAggregator.GetEvent<UpdateAmpPlotsSettingYAxisScaleEvent>().Publish(new KeyValuePair<string, YAxisScaleType>(base.Key, ampPlot.VMCurrentChartSetting.AxisSettings[1].IsLogarithmic == true ? YAxisScaleType.Log : YAxisScaleType.Linear));
                            }
                        }
                        else if (SelectedChild.PlotType == Plots.StandardCurve)
                        {
                            // Standard curve plots publish only their threshold settings; no axis
                            // scale event is sent for them.
                            StandardCurveViewModel stdCrv = (StandardCurveViewModel)plotCtrl;
                            m_eventAggregator.GetEvent<UpdateThresholdControlSettingsEvent>().Publish(new KeyValuePair<string, Tuple<Int32, ThresholdControlSettings>>(base.Key, Tuple.Create(stdCrv.PlateIndex, stdCrv.ThresholdSettings)));
                        }
                    }
                }
            }
        }

        private Int32 m_noOfPlotPerPage;
        /// <summary>
        /// CurrentArrangeMode writes this for automatic arrangement modes, using
        /// GetTotalVisiblePlot.
        /// </summary>
        public Int32 NoOfPlotPerPage
        {
            get { return m_noOfPlotPerPage; }
            set
            {
                if (m_noOfPlotPerPage == value)
                    return;
                m_noOfPlotPerPage = value;
                RaisePropertyChanged(() => NoOfPlotPerPage);
            }
        }

        private Int32 m_noOfPage;
        public Int32 NoOfPage
        {
            get { return m_noOfPage; }
            set
            {
                if (m_noOfPage == value)
                    return;
                m_noOfPage = value;
                RaisePropertyChanged(() => NoOfPage);
            }
        }

        

    

        private AnalysisMode m_mode;
        Dictionary<Plots, AnalysisMode> m_analysisModeList = new Dictionary<Plots, AnalysisMode>();

        public List<Plots> VisiblePlotList
        {
            get { return m_visiblePlotList; }
            set
            {
                if (m_visiblePlotList == value)
                    return;
                m_visiblePlotList = value;
                RaisePropertyChanged(() => VisiblePlotList);
            }
        }

        private int m_plateCount;
        /// <summary>
        /// PlateCount and PlotTypeCount store without notification; PlotTypeCount is backed by
        /// m_plateTypeCount.
        /// </summary>
        public Int32 PlateCount
        {
            get { return m_plateCount; }
            set
            {
                if (m_plateCount == value)
                    return;
                m_plateCount = value;
            }
        }

        private int m_plateTypeCount;
        public Int32 PlotTypeCount
        {
            get { return m_plateTypeCount; }
            set
            {
                if (m_plateTypeCount == value)
                    return;
                m_plateTypeCount = value;
            }
        }
        private int m_noOfPlotExist = 0;
        /// <summary>
        /// A changed count is published through GetNoOfPlotExistEvent under the area's Key before
        /// PropertyChanged is raised. If the aggregator is null, only the notification is raised.
        /// Setting the same count again does neither.
        /// </summary>
        public Int32 NoOfPlotExist
        {
            get { return m_noOfPlotExist; }
            set
            {
                if (m_noOfPlotExist == value)
                    return;

                m_noOfPlotExist = value;
                if (m_eventAggregator != null)
                {
                    m_eventAggregator.GetEvent<GetNoOfPlotExistEvent>().Publish(new KeyValuePair<string, int>(base.Key, m_noOfPlotExist));
                }
                RaisePropertyChanged(() => NoOfPlotExist);
            }
        }

        /// <summary>
        /// Reads the traces setting for plotType from the chart settings of
        /// m_multiPlateRunScreenSetModel. That model, its AnalysisModel and its ChartSettings must
        /// all be set, or the chained access throws NullReferenceException.
        /// </summary>
        internal MultiExperimentsTracesSetting GetMultiExperiementsTracesData(Plots plotType)
        {
            return m_multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.GetMultiExperimentsTracesSetting(plotType);
        }
     #endregion
        #region Reset

        /// <summary>
        /// Returns error strings, and an empty list means the reset succeeded. ResetMode.All resets
        /// every entry of ampPlotList; ResetMode.Selected resets only selectedAmpPlot. For example,
        /// under All with three plots where the second, titled A, fails, the result is A followed
        /// by the general failure message.
        /// </summary>
        private List<string> ResetThreshold(ResetMode resetMode, List<PlotsChildControlViewModel> ampPlotList, PlotsChildControlViewModel selectedAmpPlot)
        {
            List<string> errorList = new List<string>();
            PlotsControlViewModelBase plotCtrl = null;
            AmpPlotViewModel ampPlotCtrl = null;
            bool isResetThresholdSetting = false;
            try
            {
                switch (resetMode)
                {

                    case ResetMode.All:
                        // Starts true so that an empty ampPlotList counts as success. One failure
                        // turns it false, but the loop still resets the remaining plots.
                        isResetThresholdSetting = true;
                        foreach (PlotsChildControlViewModel plot in ampPlotList)
                        {
                            plotCtrl = plot.Content as PlotsControlViewModelBase;
                            // A direct cast: each item's Content must be an AmpPlotViewModel, or
                            // InvalidCastException is caught below.
                            ampPlotCtrl = (AmpPlotViewModel)plotCtrl;
                            if (!ampPlotCtrl.ResetThresholdSetting())
                            {
                                isResetThresholdSetting = false;
                                // A failing plot with a null or empty title adds no entry of its
                                // own; the general message added after the switch still records
                                // the failure.
                                if (!string.IsNullOrEmpty(ampPlotCtrl.Title))
                                    errorList.Add(ampPlotCtrl.Title);
                            }
                        }
                        break;

                    case ResetMode.Selected:
                       
                        plotCtrl = selectedAmpPlot.Content as PlotsControlViewModelBase;
                        ampPlotCtrl = (AmpPlotViewModel)plotCtrl;
                        isResetThresholdSetting = ampPlotCtrl.ResetThresholdSetting();                        
                        if (!isResetThresholdSetting && !string.IsNullOrEmpty(ampPlotCtrl.Title))
                            errorList.Add(ampPlotCtrl.Title);
                        break;

                }

                // Added once after the switch whenever the flag is false. That includes any mode
                // the switch does not handle, which leaves this message as the only entry.
                if (!isResetThresholdSetting)
                {
                    errorList.Add("isResetThresholdSetting returned false");
                }
            }
            catch (Exception ex)
            {
                // On any exception, the partial list is discarded after the exception text is
                // logged with the file and method name. The single localized reset error message
                // replaces it.
                if (errorList != null)
                    errorList.Clear();
                Logger.LogToTemp(string.Format("{0} - {1}: {2}{3}", new object[] { PLOTS_AREA_VIEW_MODEL_CS, "ResetThreshold", Environment.NewLine, ex.ToString() }));
                errorList.Add(LocalizationManager.ResetThresholdFluorescenceErrorMessage);
            }
            return errorList;

        }

        #endregion
}
}
