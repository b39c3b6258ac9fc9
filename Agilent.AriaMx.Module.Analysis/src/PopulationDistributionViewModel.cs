/*
 * Builds a population distribution chart for one plate from a standard curve analysis result. It
 * plots the starting quantities of six plate rows against columns 1 to 12 and tracks which data
 * points are culled or unculled. Initialize takes the standard curve result from the current
 * analysis model, hooks its change event and calls PopulateGraph, which rebuilds the series, the
 * point lists, the legend and the chart message. Uninitialize runs before every re-initialization
 * so the change handler is attached only once. Event aggregator subscriptions, filtered by the
 * experiment Key, keep lock state, image requests, graph resets and plot window locations in step.
 * The distinct percentage is republished as a Pass or Check result whenever it is recalculated or
 * a point is culled or restored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Marked non-shared so each import from the composition container gets its own instance, since
    /// each instance holds per-plate chart state and its own event subscriptions.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class PopulationDistributionViewModel : PlotsControlViewModelBase, ICleanable
    {

        #region private field
        /// <summary>
        /// True when no plotted series holds any non-NaN value; PopulateGraph sets it at the end
        /// and ShowChartMessage reads it to show the no-data message.
        /// </summary>
        private bool m_allNaN;
        private string m_chartMessage;
        private ChartSetting m_vmCurrentChartSetting;
        private string m_XAxisTitle;
        private string m_YAxisTitle;
        /// <summary>
        /// Opaque red ARGB color given to points in CulledDataPoint; the next field gives opaque
        /// black to points in UnculledDataPoint.
        /// </summary>
        private string m_culledDataPointColor = "#FFFF0000";
        private string m_unculledDataPointColor = "#FF000000";
        /// <summary>
        /// Distinct fraction last returned by the analysis; UpdateDistinctPercentage multiplies it
        /// by 100 for display and reports Pass at 0.985 or above.
        /// </summary>
        private double m_distinctResult;
        /// <summary>
        /// Tokens returned by the subscriptions in InitializeAggregateEvents;
        /// UnsubscribeEventAggregatorEvents uses them and then nulls them, so a second unsubscribe
        /// does nothing.
        /// </summary>
        private SubscriptionToken m_updateAnalysisSettingStatusToken;
        private SubscriptionToken m_generateImageEventToken;
        private SubscriptionToken m_resetGraphEventToken;
        private SubscriptionToken m_plotLocationInfoEventToken;

        /// <summary>
        /// The chart-bound collections start empty rather than null, so PopulateGraph and the cull
        /// methods can clear them and add to them without null checks.
        /// </summary>
        private ObservableCollection<DataSeriesInfo> m_dataSeriesList = new ObservableCollection<DataSeriesInfo>();
        private ObservableCollection<DataSeriesInfo> m_unculledDataPoint = new ObservableCollection<DataSeriesInfo>();
        private ObservableCollection<DataSeriesInfo> m_culledDataPoint = new ObservableCollection<DataSeriesInfo>();
        private ObservableCollection<LegendListInfo> m_legendList = new ObservableCollection<LegendListInfo>();
        #endregion


        #region constructor
        [ImportingConstructor]
        public PopulationDistributionViewModel(IEventAggregator eventAggregator
            , IExperimentService service
            ,IExperimentsContainer container
            ,IPowerPoint powerPoint
            )
            : base(eventAggregator, service, container)
        {
            // Hands the base class its export callback, so plot export requests return this
            // chart's data as built by CreateExportData.
            GetPlotsExportData = CreateExportData;
        }	
        #endregion

        #region public properties

        /// <summary>
        /// Per-chart settings holding the legend entries, axis settings and plot location; several
        /// methods return early or fall back to defaults while it is null, but CreateExportData and
        /// UpdateLegendList read it directly.
        /// </summary>
        public ChartSetting VMCurrentChartSetting
        {
            get { return m_vmCurrentChartSetting; }
            set
            {
                // Only a different reference raises PropertyChanged; the collection properties
                // below use the same guard, so filling an existing collection relies on that
                // collection's own change notifications.
                if (m_vmCurrentChartSetting == value)
                {
                    return;
                }

                m_vmCurrentChartSetting = value;
                RaisePropertyChanged(() => VMCurrentChartSetting);
            }
        }

        public ObservableCollection<DataSeriesInfo> DataSeriesList
        {
            get { return m_dataSeriesList; }
            set
            {
                if (m_dataSeriesList == value) return;

                m_dataSeriesList = value;
                RaisePropertyChanged(() => DataSeriesList);
            }
        }

        public bool IsResetZoom { get; set; }
        public AnalysisMode AnalysisMode { get; set; }
        public bool IsEditLocationData { get; set; }
        /// <summary>
        /// Points the analysis has not culled, drawn in black; AddCulledPoint and RemoveCulledPoint
        /// move the same DataSeriesInfo objects between this list and CulledDataPoint.
        /// </summary>
        public ObservableCollection<DataSeriesInfo> UnculledDataPoint
        {
            get { return m_unculledDataPoint; }
            set
            {
                if (m_unculledDataPoint == value) return;

                m_unculledDataPoint = value;
                RaisePropertyChanged(() => UnculledDataPoint);
            }
        }

        public ObservableCollection<DataSeriesInfo> CulledDataPoint
        {
            get { return m_culledDataPoint; }
            set
            {
                if (m_culledDataPoint == value) return;

                m_culledDataPoint = value;
                RaisePropertyChanged(() => CulledDataPoint);
            }
        }

        /// <summary>
        /// Legend entries currently shown: the subset of VMCurrentChartSetting.LegendList whose
        /// IsSelected is true, rebuilt by UpdateLegendList.
        /// </summary>
        public ObservableCollection<LegendListInfo> LegendList
        {
            get { return m_legendList; }
            set
            {
                if (m_legendList == value) return;

                m_legendList = value;
                RaisePropertyChanged(() => LegendList);
            }
        }

        public string ChartMessage
        {
            get { return m_chartMessage; }
            set
            {
                // A changed message updates the binding and is also published as plot error data
                // for this plate, mode and target; setting the same text twice publishes it only
                // once.
                if (m_chartMessage == value) return;
                m_chartMessage = value;
                RaisePropertyChanged(() => ChartMessage);

                // HasError is true exactly when the message is non-empty; ShowChartMessage resets
                // the message to empty first, which publishes a cleared error when a message was
                // shown before.
                PlotsErrorMessageData info = new PlotsErrorMessageData()
                {
                    PlateIndex = PlateIndex,
                    AnalysisMode = this.AnalysisMode,
                    TargetName = TargetName,

                    HasError = !(ChartMessage.Length == 0),
                    ErrorMessage = ChartMessage,
                    PlotType = Plots.PopulationDistribution
                };

                if (EventAggregator != null)
                    EventAggregator.GetEvent<PlotErrorMessageDataChangedEvent>().Publish(new KeyValuePair<string, PlotsErrorMessageData>(Key, info));
            }
        }

        public bool IsLocked { get; set; }

        public StandardCurveAnalysisResult StandardCurveAnalysis { get; set; }

        public Action<bool> SendImage { get; set; }
        public bool IsDefaultSetting { get; set; }

        public string XAxisTitle
        {
            get { return m_XAxisTitle; }
            set
            {
                if (m_XAxisTitle == value) return;

                m_XAxisTitle = value;
                RaisePropertyChanged(() => XAxisTitle);
            }
        }

        public string YAxisTitle
        {
            get { return m_YAxisTitle; }
            set
            {
                if (m_YAxisTitle == value) return;

                m_YAxisTitle = value;
                RaisePropertyChanged(() => YAxisTitle);
            }
        }
        #endregion

        #region override protected methods
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            IsResetZoom = false;

            // The handler is detached from the current analysis before the graph reset, then
            // attached again to the new model's analysis.
            Uninitialize();
            // ResetGraph acts only when the experiment is connected to the instrument; for other
            // experiments only the handler swap around it takes effect.
            ResetGraph();
            Initialize();
        }

        protected override void RefreshAfterConvertExperiment()
        {
            // Detaching before attaching keeps the result-changed handler from being registered
            // twice on the same analysis result; Refresh uses the same pairing.
            Uninitialize();
            Initialize();
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            if (m_eventAggregator == null) return;

            // Each subscription runs on the UI thread and passes true to keep a strong reference
            // to its handler, so the handler stays alive until UnsubscribeEventAggregatorEvents
            // removes it by its stored token; the filter limits delivery to this experiment's Key.
            m_updateAnalysisSettingStatusToken =
              m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Subscribe((n) =>
                  {
                      IsLocked = n.Value;
                  },
                  ThreadOption.UIThread,
                  true,
                  (n) => n.Key == Key);

            m_generateImageEventToken =
              m_eventAggregator.GetEvent<GenerateImageEvent>().Subscribe((n) =>
              {
                  // Image requests for other plot types or for another ResultDataKey are ignored;
                  // SendImage is a public hook and may be unset.
                  if (n.PlotType == Plots.PopulationDistribution)
                  {
                      if (SendImage != null) SendImage(true);
                  }
              },
              ThreadOption.UIThread,
              true,
              (n) => n.Key == Key && n.PlotKey == ResultDataKey);

            m_resetGraphEventToken = m_eventAggregator.GetEvent<ResetGraphEvent>().Subscribe((n) =>
            {
                ResetGraph();
            },
              ThreadOption.UIThread,
              true,
              (n) => n.Key == Key);

            // This subscription has no filter, so the key check happens inside the handler:
            // multi-experiment views match on the plate index as text, single views match on the
            // experiment Key.
            m_plotLocationInfoEventToken = m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().Subscribe((n) =>
            {

                if (IsMultipleExperimentsType)
                {
                    if (n.Key != PlateIndex.ToString()) return;
                }

                if (!IsMultipleExperimentsType)
                {
                    if (n.Key != Key) return;
                }


                // The location is stored in the chart setting, so nothing is recorded until a
                // setting has been assigned.
                if (VMCurrentChartSetting == null) return;

                PlotLocationInfo info;
                PlotWindowLocationData window = n.Value;
                // Only a window of this plot type replaces the whole location. For other plots the
                // existing PlotLocationSetting keeps its position and size and takes only the new
                // arrange mode, which requires PlotLocationSetting to be non-null.
                if (window.child.PlotType == Plots.PopulationDistribution)
                {
                    info = new PlotLocationInfo()
                    {
                        Tag = n.Value.child.PlotType,
                        ArrangeMode = n.Value.ArrangeMode,
                        IsChanged = n.Value.child.IsChanged,
                        IsVisible = n.Value.child.IsVisible,
                        IsMaximized = n.Value.child.IsMaximized,
                        IsSelected = n.Value.child.IsSelected,
                        Height = n.Value.child.Height,
                        Width = n.Value.child.Width,
                        Top = n.Value.child.Top,
                        Left = n.Value.child.Left,
                        HasData = true,
                    };

                    // IsEditLocationData is raised only for the duration of the write and lowered
                    // right after it, so it reads true only while this handler changes the
                    // location setting.
                    IsEditLocationData = true;
                    VMCurrentChartSetting.PlotLocationSetting = info;
                    IsEditLocationData = false;
                }
                else
                {
                    //Keep original location for this plot and only changed ArrangeMode
                    IsEditLocationData = true;
                    VMCurrentChartSetting.PlotLocationSetting.ArrangeMode = n.Value.ArrangeMode;
                    IsEditLocationData = false;
                }
            },
              ThreadOption.UIThread,
              true);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator == null) return;

            // Each token is removed from its own event type and then nulled; a token that was
            // never set, as when the aggregator was null at subscribe time, is skipped.
            if (m_updateAnalysisSettingStatusToken != null)
            {
                m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Unsubscribe(m_updateAnalysisSettingStatusToken);
                m_updateAnalysisSettingStatusToken = null;
            }

            if (m_generateImageEventToken != null)
            {
                m_eventAggregator.GetEvent<GenerateImageEvent>().Unsubscribe(m_generateImageEventToken);
                m_generateImageEventToken = null;
            }

            if (m_resetGraphEventToken != null)
            {
                m_eventAggregator.GetEvent<ResetGraphEvent>().Unsubscribe(m_resetGraphEventToken);
                m_resetGraphEventToken = null;
            }

            if (m_plotLocationInfoEventToken != null)
            {
                m_eventAggregator.GetEvent<PlotLocationDataChangedEvent>().Unsubscribe(m_plotLocationInfoEventToken);
                m_plotLocationInfoEventToken = null;
            }
        }

        private void Initialize()
        {
            // Without analysis results there is nothing to plot, so the titles stay unset and no
            // handler is attached.
            if (m_multiPlateRunScreenSetModel.AnalysisModel == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults == null)
                return;

            XAxisTitle = LocalizationManager.Column;
            YAxisTitle = LocalizationManager.StartingCopies;

            var results = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
            if (results != null)
            {
                // The graph exists only for standard curve results; without one,
                // StandardCurveAnalysis keeps its previous value and PopulateGraph is not called.
                if (results.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                {
                    // Outside internal mode, every well in the plate setup selection is selected
                    // before the graph is built.
                    if (!ApplicationConfigurations.IsInternalMode)
                        PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectAll(true);

                    StandardCurveAnalysis = (StandardCurveAnalysisResult)results[AnalysisResultType.StandardCurveAnalysisResult];
                    // Attaching here and detaching in Uninitialize keeps one handler per result;
                    // any later change to the result reruns PopulateGraph.
                    StandardCurveAnalysis.AnalysisResultChanged += StandardCurveAnalysis_AnalysisResultChanged;
                    PopulateGraph();
                }
            }
        }

        private void Uninitialize()
        {
            if (m_multiPlateRunScreenSetModel.AnalysisModel == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults == null)
                return;

            // Detaches from the result captured by the last Initialize; StandardCurveAnalysis
            // itself is not cleared, so a later PopulateGraph still sees it.
            if (StandardCurveAnalysis != null)
            {
                StandardCurveAnalysis.AnalysisResultChanged -= StandardCurveAnalysis_AnalysisResultChanged;
            }
        }


        /// <summary>
        /// Rebuilds everything the chart shows from StandardCurveAnalysis: six row series of 12
        /// quantities, the unculled and culled point lists, the distinct percentage, the legend and
        /// the chart message. The new series are collected in a local collection and assigned to
        /// DataSeriesList in one step, so bindings see a single replacement.
        /// </summary>
        public void PopulateGraph()
        {
            if (m_multiPlateRunScreenSetModel.AnalysisModel == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null
                || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults == null
                || StandardCurveAnalysis == null)
                return;

            ObservableCollection<DataSeriesInfo> newDataSeries = new ObservableCollection<DataSeriesInfo>();

            // Refreshes the stored plate index from where this view's plate sits in the
            // multi-plate model; GetPopulationDistributionQuantity and GetDistinctPercentage below
            // are called with this m_plateIndex.
            m_plateIndex = m_multiPlateRunScreenSetModel.IndexOf(PlateRunScreenSetModel as ModelNew.PlateRun.SinglePlateRunScreenSetModel);

            int counter = 0;
            // This query is lazy, so each Count() call below enumerates it again. Series are built
            // only when at least one dR-threshold SYBR point on this plate has numeric X and Y
            // values.
            IEnumerable<StandardCurveData> calculatedQuantityList = StandardCurveAnalysis.StandardPlotData
                .Where(p => p.ThresholdType == AnalysisTerm.dR
                    && p.PlateIndex == PlateIndex
                    && p.AssignedDyeName == "SYBR"
                    && !Double.IsNaN(p.Value.X)
                    && !Double.IsNaN(p.Value.Y));

            if (calculatedQuantityList.Count() != 0)
            {
                // Each block of 12 well indices becomes one series of 12 quantities rounded to 2
                // decimals, so 3.14159 becomes 3.14. The blocks start at 0, 12, 24, 60, 72 and 84,
                // which divided by 12 give row positions 0, 1, 2, 5, 6 and 7; indices 36 to 59 are
                // not plotted.
                double[] quantity = new double[12];
                for (int well = 0; well < 12; well++)
                {
                    quantity[well] = System.Math.Round(StandardCurveAnalysis.GetPopulationDistributionQuantity(m_plateIndex, well, "SYBR"), 2);
                }
                // CreateNewDataSeries labels and colors each series from how many series are
                // already in the list, so the call order here fixes the labels A, B, C, F, G, H.
                CreateNewDataSeries(quantity, ref newDataSeries);

                double[] quantity2 = new double[12];
                counter = 0;
                for (int well = 12; well < 24; well++)
                {
                    quantity2[counter] = System.Math.Round(StandardCurveAnalysis.GetPopulationDistributionQuantity(m_plateIndex, well, "SYBR"), 2);
                    counter += 1;
                }
                CreateNewDataSeries(quantity2, ref newDataSeries);

                double[] quantity3 = new double[12];
                counter = 0;
                for (int well = 24; well < 36; well++)
                {
                    quantity3[counter] = System.Math.Round(StandardCurveAnalysis.GetPopulationDistributionQuantity(m_plateIndex, well, "SYBR"), 2);
                    counter += 1;
                }
                CreateNewDataSeries(quantity3, ref newDataSeries);

                double[] quantity5 = new double[12];
                counter = 0;
                for (int well = 60; well < 72; well++)
                {
                    quantity5[counter] = System.Math.Round(StandardCurveAnalysis.GetPopulationDistributionQuantity(m_plateIndex, well, "SYBR"), 2);
                    counter += 1;
                }
                CreateNewDataSeries(quantity5, ref newDataSeries);

                double[] quantity6 = new double[12];
                counter = 0;
                for (int well = 72; well < 84; well++)
                {
                    quantity6[counter] = System.Math.Round(StandardCurveAnalysis.GetPopulationDistributionQuantity(m_plateIndex, well, "SYBR"), 2);
                    counter += 1;
                }
                CreateNewDataSeries(quantity6, ref newDataSeries);

                double[] quantity7 = new double[12];
                counter = 0;
                for (int well = 84; well < 96; well++)
                {
                    quantity7[counter] = System.Math.Round(StandardCurveAnalysis.GetPopulationDistributionQuantity(m_plateIndex, well, "SYBR"), 2);
                    counter += 1;
                }
                CreateNewDataSeries(quantity7, ref newDataSeries);
            }

            // The old point lists are emptied before the distinct percentage is recalculated; they
            // are refilled only when quantity data exists, and otherwise stay empty.
            if (CulledDataPoint.Count > 0)
            {
                CulledDataPoint.Clear();
            }

            if (UnculledDataPoint.Count > 0)
            {
                UnculledDataPoint.Clear();
            }

            // The distinct result is published even when no series were built.
            CalculateDistinctPercentage();

            if (calculatedQuantityList.Count() > 0)
            {
                CreateUnculledDataPoint();
                CreateCulledDataPoint();
            }

            // Assigned before UpdateLegend, which reads DataSeriesList to match or create legend
            // entries.
            DataSeriesList = newDataSeries;
            UpdateLegend();

            // m_allNaN ends true when every value is NaN or there are no series, and the first
            // non-NaN value clears it. The break leaves only the inner loop, which does not change
            // the result.
            m_allNaN = true;
            for (int i = 0; i < DataSeriesList.Count(); i++)
            {
                for (int j = 0; j < DataSeriesList[i].Values.Count(); j++)
                {
                    if (!Double.IsNaN(DataSeriesList[i].Values[j]))
                    {
                        m_allNaN = false;
                        break;
                    }
                }
            }
            // ShowChartMessage runs last because it reads DataSeriesList and m_allNaN.
            ShowChartMessage();
        }

        /// <summary>
        /// Builds one single-point series for each unculled point from the analysis: Y is the
        /// quantity and X the column. SeriesInfo keeps the row as WellIndex and the column as
        /// Replicate, which AddCulledPoint later passes back to the analysis.
        /// </summary>
        private void CreateUnculledDataPoint()
        {
            if (StandardCurveAnalysis == null) return;

            if (UnculledDataPoint != null) { UnculledDataPoint.Clear(); }

            foreach (PopulationDistributionData point in StandardCurveAnalysis.UnculledDataPointList)
            {
                DataSeriesInfo info = new DataSeriesInfo();
                info.Values.Add(point.Quantity);
                info.XValues.Add(point.Column);

                int index = point.Row;
                info.Details = index.ToString();

                // Rows 0 to 4 map through GetWellName directly, and higher rows are shifted down
                // by two first. So row 7 becomes index 5 and label H, row 5 becomes index 3 and
                // label F, and rows above 7 get an empty letter.
                if (index < 5)
                    info.Label = String.Format("{0} {1}", LocalizationManager.GetLocalizedString("Row"), GetWellName(index));
                else
                    info.Label = String.Format("{0} {1}", LocalizationManager.GetLocalizedString("Row"), GetWellName(index - 2));

                info.SeriesInfo = new SeriesInfo()
                {
                    WellIndex = index,
                    Replicate = point.Column,
                    Well = "-",
                    Target = "-",
                };

                info.DataSeriesColor = m_unculledDataPointColor;
                UnculledDataPoint.Add(info);
            }
        }

        private void CreateCulledDataPoint()
        {
            if (StandardCurveAnalysis == null) return;

            if (CulledDataPoint != null) { CulledDataPoint.Clear(); }

            foreach (PopulationDistributionData point in StandardCurveAnalysis.CulledDataPointList)
            {
                DataSeriesInfo info = new DataSeriesInfo();
                info.Values.Add(point.Quantity);
                info.XValues.Add(point.Column);

                int index = point.Row;
                info.Details = index.ToString();

                if (index < 5)
                    info.Label = String.Format("{0} {1}", LocalizationManager.GetLocalizedString("Row"), GetWellName(index));
                else
                    info.Label = String.Format("{0} {1}", LocalizationManager.GetLocalizedString("Row"), GetWellName(index - 2));

                info.SeriesInfo = new SeriesInfo()
                {
                    WellIndex = index,
                    Replicate = point.Column,
                    Well = "-",
                    Target = "-",
                };

                // The build is the same as CreateUnculledDataPoint but over the analysis's culled
                // list; only the red color and the target collection differ.
                info.DataSeriesColor = m_culledDataPointColor;
                CulledDataPoint.Add(info);
            }
        }

        private void CalculateDistinctPercentage()
        {
            if (StandardCurveAnalysis == null) return;

            // Asks the analysis for the distinct fraction of the current plate, passing true as
            // the second argument, then republishes the result.
            m_distinctResult = StandardCurveAnalysis.GetDistinctPercentage(m_plateIndex, true);
            UpdateDistinctPercentage();
        }

        private void UpdateDistinctPercentage()
        {
            // The result is Pass when the fraction is at least 0.985 and Check otherwise; the
            // percentage is the fraction times 100 to 2 decimals. For example, 0.98512 gives 98.51
            // and Pass, and 0.98 gives 98 and Check.
            PopulationDistributionResultData data = new PopulationDistributionResultData()
            {
                Result = m_distinctResult >= 0.985 ? LocalizationManager.GetLocalizedString("Pass") : LocalizationManager.GetLocalizedString("Check"),
                DistinctPercentage = System.Math.Round(m_distinctResult * 100, 2),
            };

            if (m_eventAggregator != null)
                m_eventAggregator.GetEvent<UpdatePopulationDistributionResultEvent>().Publish(new KeyValuePair<string, PopulationDistributionResultData>(Key, data));
        }

        /// <summary>
        /// Groups series by position: positions 0 to 2 (rows A to C) get target First, positions 3
        /// to 5 (rows F to H) get Second, and any other position gets an empty target. Replicate is
        /// -1 for row series, unlike point series, which carry a column.
        /// </summary>
        private SeriesInfo CreateSeriesInfo(int counter)
        {
            string target = string.Empty;

            if (counter > -1 && counter < 3)
                target = "First";
            else if (counter > 2 && counter < 6)
                target = "Second";

            return new SeriesInfo()
            {
                Target = target,
                Well = "-",
                WellIndex = counter,
                Replicate = -1,
            };
        }

        /// <summary>
        /// Appends one series to the list; its label, SeriesInfo and color all use the list count
        /// before the add. The fourth call, for example, sees count 3 and yields Row F, target
        /// Second and color slot 3. X values are the column numbers 1 to 12, matching the 12
        /// entries expected in quatityList, and the fluorescence term description comes from
        /// indexing TermsDescription with the model's current term.
        /// </summary>
        private void CreateNewDataSeries(double[] quatityList, ref ObservableCollection<DataSeriesInfo> newDataSeriesList)
        {
            List<double> wells = new List<double>(12);
            for (int i = 0; i < 12; i++)
            {
                wells.Add(i + 1);
            }

            newDataSeriesList.Add(new DataSeriesInfo()
            {
                FluorescenceTerm = AnalysisTermSettings.TermsDescription[MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm],
                Label = string.Format("{0} {1}", LocalizationManager.GetLocalizedString("Row"), GetWellName(newDataSeriesList.Count)),
                Values = quatityList.ToList(),
                XValues = wells,
                SeriesInfo = CreateSeriesInfo(newDataSeriesList.Count),
                DataSeriesColor = GetDataSeriesColor(newDataSeriesList.Count),
            });
        }

        /// <summary>
        /// Maps a series position to a row letter, skipping D and E, so positions 0 to 5 give A, B,
        /// C, F, G, H and any other position gives an empty string.
        /// </summary>
        private string GetWellName(int counter)
        {
            string result = string.Empty;
            switch (counter)
            {
                case 0:
                    result = "A";
                    break;
                case 1:
                    result = "B";
                    break;
                case 2:
                    result = "C";
                    break;
                case 3:
                    result = "F";
                    break;
                case 4:
                    result = "G";
                    break;
                case 5:
                    result = "H";
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Once the chart setting has legend entries, the color stored at the same position is
        /// reused, so stored colors survive a rebuild. With no setting or an empty legend, it falls
        /// back to the shared default brush for that position.
        /// </summary>
        private string GetDataSeriesColor(int counter)
        {
            if (VMCurrentChartSetting != null
                && VMCurrentChartSetting.LegendList != null
                && VMCurrentChartSetting.LegendList.Count != 0)
            {
                return VMCurrentChartSetting.LegendList[counter].DataSeriesColor;
            }
            else
            {
                return ShareResources.GetDefaultDataSeriesBrush(counter);
            }
        }

        /// <summary>
        /// Public entry point that re-hooks the current analysis result and rebuilds the graph,
        /// detaching before attaching just as RefreshAfterConvertExperiment does.
        /// </summary>
        public void Refresh()
        {
            Uninitialize();
            Initialize();
        }

        /// <summary>
        /// Reconciles the stored legend with the new series: every existing entry is deselected,
        /// then each series selects its matching entry by SeriesInfo equality or appends a new one.
        /// Entries with no matching series stay in the setting but are hidden.
        /// </summary>
        private void UpdateLegend()
        {
            if (DataSeriesList == null
                || DataSeriesList.Count == 0)
                return;

            if (VMCurrentChartSetting == null || VMCurrentChartSetting.LegendList == null)
                return;

            if (VMCurrentChartSetting.LegendList.Count > 0)
            {
                foreach (LegendListInfo info in VMCurrentChartSetting.LegendList)
                {
                    info.IsSelected = false;
                }
            }
            else if (VMCurrentChartSetting.LegendList.Count == 0)
            {
                // An empty stored legend marks the chart as using default settings and turns
                // UseReplicates off in the analysis criteria.
                IsDefaultSetting = true;
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates = false;
            }

            for (int i = 0; i < DataSeriesList.Count; i++)
            {
                if (VMCurrentChartSetting.LegendList.Any(d => d.SeriesInfo.Equals(DataSeriesList[i].SeriesInfo)))
                {
                    // Single requires exactly one entry with an equal SeriesInfo; the Any check
                    // above guarantees there is at least one.
                    LegendListInfo info = VMCurrentChartSetting.LegendList.Single(d => d.SeriesInfo.Equals(DataSeriesList[i].SeriesInfo));
                    info.IsSelected = true;
                }
                else
                {
                    // new info needs to be created and added to the list
                    var newInfo = new LegendListInfo()
                    {
                        Label = DataSeriesList[i].Label,
                        DefaultDataSeriesColor = DataSeriesList[i].DataSeriesColor,
                        DefaultLabel_NotUseReplicate = DataSeriesList[i].Label,
                        DefaultLabel_UseReplicate = DataSeriesList[i].Label,
                        DataSeriesColor = DataSeriesList[i].DataSeriesColor,
                        IsSelected = true,
                        Label_NotUseReplicate = DataSeriesList[i].Label,
                        Label_UseReplicate = DataSeriesList[i].Label,
                        SeriesInfo = DataSeriesList[i].SeriesInfo,
                        SeriesIndex = VMCurrentChartSetting.LegendList.Count,
                        OriginalDataSeriesColor = DataSeriesList[i].DataSeriesColor,
                    };
                    // SeriesIndex is the list count before the add, so appended entries are
                    // numbered consecutively after the existing ones.
                    VMCurrentChartSetting.LegendList.Add(newInfo);
                }
            }
            UpdateLegendList();
        }

        /// <summary>
        /// Rebuilds LegendList in place from the selected entries of
        /// VMCurrentChartSetting.LegendList, keeping their order; the chart setting must not be
        /// null here.
        /// </summary>
        public void UpdateLegendList()
        {
            if (LegendList.Count > 0)
            {
                LegendList.Clear();
            }
            foreach (LegendListInfo info in VMCurrentChartSetting.LegendList)
            {
                if (info.IsSelected)
                {
                    LegendList.Add(info);
                }
            }
        }

        /// <summary>
        /// Moves a point from the unculled to the culled list in the view, then passes its row,
        /// column and quantity to the analysis. The analysis returns the new distinct fraction,
        /// which is republished; without an analysis only the view lists change.
        /// </summary>
        public void AddCulledPoint(DataSeriesInfo dataSeries)
        {
            if (dataSeries == null) return;

            UnculledDataPoint.Remove(dataSeries);
            CulledDataPoint.Add(dataSeries);

            if (StandardCurveAnalysis != null)
            {
                m_distinctResult = StandardCurveAnalysis.AddCulledDataPoint(
                    dataSeries.SeriesInfo.WellIndex, dataSeries.SeriesInfo.Replicate, dataSeries.Values[0]);
                UpdateDistinctPercentage();
            }
        }
        
        /// <summary>
        /// Reverses AddCulledPoint: the point goes back to the unculled list, and the analysis
        /// returns the recalculated distinct fraction for republishing.
        /// </summary>
        public void RemoveCulledPoint(DataSeriesInfo dataSeries)
        {
            if (dataSeries == null) return;

            CulledDataPoint.Remove(dataSeries);
            UnculledDataPoint.Add(dataSeries);

            if (StandardCurveAnalysis != null)
            {
                m_distinctResult = StandardCurveAnalysis.RemoveCulledDataPoint(
                    dataSeries.SeriesInfo.WellIndex, dataSeries.SeriesInfo.Replicate, dataSeries.Values[0]);
                UpdateDistinctPercentage();
            }
        }

        /// <summary>
        /// The result handler and all event subscriptions are removed before DisposeAction runs, if
        /// one is set.
        /// </summary>
        public void CleanUp()
        {
            Uninitialize();

            UnsubscribeEventAggregatorEvents();

            if (DisposeAction != null) { DisposeAction(); }
        }

        /// <summary>
        /// Acts only for an experiment that the service lists as connected to the instrument under
        /// this Key; ContainsKey is checked before the lookup, so an unknown Key returns instead of
        /// being looked up.
        /// </summary>
        private void ResetGraph()
        {
            if (MultiPlateRunScreenSetModel == null
                || PlateRunScreenSetModel == null
                || !m_experimentService.IsExperimentConnectedToInstument.ContainsKey(Key)
                || !m_experimentService.IsExperimentConnectedToInstument[Key]) return;

            // Turns UseReplicates off and marks the chart as default, the same state UpdateLegend
            // sets for an empty legend.
            PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates = false;
            IsDefaultSetting = true;
        }

        /// <summary>
        /// Checks in order and stops at the first hit: no selected wells on the plate, then no
        /// series, then series holding only NaN values. If none of these holds, the message stays
        /// empty.
        /// </summary>
        private void ShowChartMessage()
        {
            ChartMessage = string.Empty;
            if (m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells().Length == 0)
            {
                ChartMessage = LocalizationManager.GetLocalizedString("NoWellSelected");
                return;
            }

            if (StandardCurveAnalysis != null && DataSeriesList != null
                && DataSeriesList.Count == 0)
            {
                ChartMessage = LocalizationManager.NoPopulationDistributionDataAvailable;
                return;
            }

            if (StandardCurveAnalysis != null && DataSeriesList != null
                && DataSeriesList.Count != 0
                && m_allNaN)
            {
                ChartMessage = LocalizationManager.NoPopulationDistributionDataAvailable;
                return;
            }
        }

        #endregion

        #region ExportData
        /// <summary>
        /// Builds the export payload: the plotted series copied by GetFinalDataSeries, the axis
        /// titles with null turned into empty strings, the Y log flag and a title chosen by
        /// AnalysisMode.
        /// </summary>
        public ExportData CreateExportData(PageType pageType)
        {
            ExportData data = new ExportData();
            data.ExportPlotData = new ExportPlotData();

            data.ExportPlotData.DataSeriesInfo = GetFinalDataSeries(DataSeriesList);
            data.ExportPlotData.XLabel = XAxisTitle ?? string.Empty;
            data.ExportPlotData.YLabel = YAxisTitle ?? string.Empty;

            data.PageType = pageType;
            // The Y log flag comes from the second axis setting, so VMCurrentChartSetting must be
            // set and hold at least two axis settings here.
            data.ExportPlotData.IsYLogarithmic = VMCurrentChartSetting.AxisSettings[1].IsLogarithmic;
            data.ResultDataKey = ResultDataKey;

            // Consolidated prefixes the localized page name, Experiment prefixes the plate name
            // when the plate count check passes, and Target uses the target name; any other mode
            // leaves Title unset.
            switch(AnalysisMode)
            {
                case AnalysisMode.Consolidated:
                    data.Title = string.Format("{0} {1}", LocalizationManager.Consolidated, LocalizationManager.GetLocalizedString(data.PageType.ToString()));
                    break;
                case AnalysisMode.Experiment:
                    if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount >= PlateIndex)
                    {
                        data.Title = string.Format("{0} - {1}", m_multiPlateRunScreenSetModel[PlateIndex].Name, LocalizationManager.GetLocalizedString(data.PageType.ToString()));
                    }
                    else
                    {
                        data.Title = LocalizationManager.GetLocalizedString(data.PageType.ToString());
                    }
                    break;
                case AnalysisMode.Target:
                    data.Title = TargetName;
                    break;
            }
          
            return data;
        }

        /// <summary>
        /// Copies each series into a PlotDataSeries with plate index, plate name, label, target and
        /// its X and Y values in new DoubleCollections; a null input gives an empty collection.
        /// </summary>
        private ObservableCollection<PlotDataSeries> GetFinalDataSeries(IList<DataSeriesInfo> originalDataSeries)
        {
            ObservableCollection<PlotDataSeries> dataSeries = new ObservableCollection<PlotDataSeries>();

            if ( originalDataSeries == null) return dataSeries;

            foreach (DataSeriesInfo origin in originalDataSeries)
            {
                PlotDataSeries final = new PlotDataSeries();
                final.PlateIndex = PlateIndex;
                // Each series is named after the shown plate, so PlateIndex must be a valid
                // plate index.
                final.PlateName = m_multiPlateRunScreenSetModel[PlateIndex].Name;

                final.Label = origin.Label;
                final.Target = origin.SeriesInfo.Target;
				
                final.XValues = new DoubleCollection();
                final.Values = new DoubleCollection();

                foreach (double xV in origin.XValues)
                {
                    final.XValues.Add(xV);
                }

                foreach (double V in origin.Values)
                {
                    final.Values.Add(V);
                }

                dataSeries.Add(final);
            }

            return dataSeries;
        }
        #endregion

        #region event handler
        /// <summary>
        /// Any change to the hooked standard curve result rebuilds the whole graph.
        /// </summary>
        void StandardCurveAnalysis_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            PopulateGraph();
        }
        #endregion
    }
}
