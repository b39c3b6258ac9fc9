/*
 * Keeps the legend entries of an amplification or melt chart setting in step with how the chart
 * colours its series: by dye, where legends are keyed by target, or per series ("All").
 * ApplyChartSettingPlotColorsBy switches the mode, then either fills the legends with plate dye
 * colours through SetLegendListInfoByDye and GetPlateDyeColor, or restores their defaults through
 * ResetToDefaultLegend. CreateNewLegend builds the legend for one data series and, through
 * AssignDataSeriesByReplicate and GetReplicateMasterDyeLegend, lets series of one replicate group
 * or one dye share a colour and label. PreUpdateLegendListItem copies one edited legend's colour
 * and label to every legend that CheckUpdateLegendListItem matches. The plate index and target
 * name given to the constructor are passed to the chart settings, and the plate index picks the
 * plate read in Experiment mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using System.Windows.Threading;
using PS = Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using System.Windows;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Analysis
{
    public class AmpPlotMeltCurveHelper
    {
        #region Members
        /// <summary>
        /// Method-name tags that LogErrorMessage puts in front of logged messages.
        /// </summary>
        private const string SET_LEGENDLISTINFO_BY_DYE = "SetLegendListInfoByDye()";
        private const string UPDATE_LEGEND_COLOR_FOR_ALL_DYE = "UpdateLegendColorForAllDye()";

        /// <summary>
        /// Index into the MultiPlateRunScreenSetModel of the plate this helper works for; in
        /// Experiment mode it is the only plate searched for dye colours.
        /// </summary>
        private int m_plateIndex;
        private string m_targetName;
        #endregion

        #region Properties
        public int PlateIndex
        {
            get { return m_plateIndex; }
            set { m_plateIndex = value; }
        }

        public string TargetName
        {
            get { return m_targetName; }
            set { m_targetName = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Stores the plate index and target name that later calls pass to
        /// SetAmpMeltCurvePlotColorsBy and use to pick a plate.
        /// </summary>
        public AmpPlotMeltCurveHelper(int PlateIndex, string TargetName)
        {
            this.PlateIndex = PlateIndex;
            this.TargetName = TargetName;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Switches the chart between dye and per-series colouring and rewrites the legends to
        /// match. Only PlotColorsBy.Dye selects dye mode; any other value is treated as All.
        /// </summary>
        public void ApplyChartSettingPlotColorsBy(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel,
            AnalysisMode analysisMode, ChartSetting currentChartSetting, bool applySameColorAcrossExperiment)
        {
            //wi8176
            bool orgIsValueAdjusted = currentChartSetting.IsValueAdjusted;
            // IsValueAdjusted is held true while the legends are rewritten and set back to the
            // value it had on entry at the end.
            currentChartSetting.IsValueAdjusted = true;

            //[1] Wells
            //[2] Targets
            if (currentChartSetting.PlotColorsBy == PlotColorsBy.Dye)
            {
                multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.SetAmpMeltCurvePlotColorsBy(PlotColorsBy.Dye, analysisMode, this.PlateIndex, this.TargetName);
                // Both colour and label are set, so every legend shows its target name and that
                // dye's colour.
                SetLegendListInfoByDye(multiPlateRunScreenSetModel, analysisMode, currentChartSetting, true, true, applySameColorAcrossExperiment);

            }
            else
            {
                multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.SetAmpMeltCurvePlotColorsBy(PlotColorsBy.All, analysisMode, this.PlateIndex, this.TargetName);
                // The plate's UseReplicates setting decides which default label, with or without
                // replicate, becomes the active one.
                ResetToDefaultLegend(currentChartSetting, multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates);
            }

            currentChartSetting.IsValueAdjusted = orgIsValueAdjusted;
        }

        /// <summary>
        /// Writes dye labels and/or dye colours into the legends of the chart setting. A null or
        /// empty dyeNameToSet updates every legend; otherwise only legends whose target equals it
        /// are touched.
        /// </summary>
        public void SetLegendListInfoByDye(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, AnalysisMode analysisMode, ChartSetting currentChartSetting, bool setColor, bool setLabel, bool applySameColorAcrossExperiment, string dyeNameToSet = null)
        {
            // With neither colour nor label asked for there is nothing to write.
            if (!setColor && !setLabel)
            {
                return;
            }

            string dyeName = string.Empty;
            string dyeColor = string.Empty;

            foreach (LegendListInfo legend in currentChartSetting.LegendList)
            {
                // In dye mode a legend is keyed by its series target, and that target is used as
                // the dye name for the lookup.
                dyeName = legend.SeriesInfo.Target;
                if (!string.IsNullOrEmpty(dyeNameToSet))
                {
                    if (dyeNameToSet != dyeName)
                    {
                        continue;
                    }
                }

                if (setLabel)
                {
                    // The dye name becomes the label for both replicate states, so switching
                    // replicate display leaves the label the same.
                    legend.Label = dyeName;
                    //wi8176
                    legend.Label_UseReplicate = legend.Label_NotUseReplicate = legend.Label;
                }
                // When only labels are asked for, the colour lookup below is skipped.
                if (!setColor)
                {
                    continue;
                }

                // Only a non-empty name is looked up. A legend whose dye is not assigned on any
                // searched plate is skipped and keeps its colours.
                if (string.IsNullOrEmpty(dyeName))
                {
                    LogErrorMessage("dyeName cannot be empty.", SET_LEGENDLISTINFO_BY_DYE);
                }
                else if (!GetPlateDyeColor(multiPlateRunScreenSetModel, analysisMode, dyeName, ref dyeColor))
                {
                    continue;
                }

                // If the lookup gave no colour, the legend falls back to its default series
                // colour.
                if (string.IsNullOrEmpty(dyeColor))
                {
                    LogErrorMessage("dyeColor cannot be empty. Used default color.", SET_LEGENDLISTINFO_BY_DYE);
                    dyeColor = legend.DefaultDataSeriesColor;
                }

                // The original colour is always updated. With applySameColorAcrossExperiment the
                // shown colour is left as it is, and only the original is recorded.
                legend.OriginalDataSeriesColor = dyeColor;
                if (!applySameColorAcrossExperiment)
                {
                    legend.DataSeriesColor = dyeColor;
                }
            }
        }

        /// <summary>
        /// Finds the brush colour, as a string, for a dye through the dye configuration of a plate
        /// whose protocol assigns that dye to a path. It returns false when no searched plate
        /// assigns it (GetPathForAssignedDye gives -1). For modes other than Experiment,
        /// Consolidated and Target it returns true and leaves dyeColor unchanged.
        /// </summary>
        public bool GetPlateDyeColor(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, AnalysisMode analysisMode, string dyeName, ref string dyeColor)
        {
            if (analysisMode == AnalysisMode.Experiment)
            {
                // Experiment mode looks only at the plate given to the constructor.
                int pathIndex = multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(dyeName);
                if (pathIndex != -1)
                {
                    dyeColor = DyeNameToForegroundConverter.ConvertToBrush(multiPlateRunScreenSetModel[this.PlateIndex].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration, dyeName, multiPlateRunScreenSetModel.GetDyeForTarget(dyeName)).ToString();
                }
                else
                {
                    return false;
                }
            }
            else if (analysisMode == AnalysisMode.Consolidated || analysisMode == AnalysisMode.Target)
            {
                bool dyeFound = false;
                // Plates are searched in index order and the first match wins. For example, if
                // plates 1 and 2 both assign the dye, plate 1's dye configuration gives the
                // colour.
                for (int j = 0; j < multiPlateRunScreenSetModel.PlateCount; ++j)
                {
                    int pathIndex = multiPlateRunScreenSetModel[j].PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(dyeName);
                    if (pathIndex != -1)
                    {
                        dyeColor = DyeNameToForegroundConverter.ConvertToBrush(multiPlateRunScreenSetModel[j].PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration
                            , dyeName, multiPlateRunScreenSetModel.GetDyeForTarget(dyeName)).ToString();
                        dyeFound = true;
                        break;
                    }
                }
                if (!dyeFound)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gives a data series the colour, and the legend item the label, of the legend it should
        /// share with. In All mode it stops early unless a legend list exists, replicates were
        /// switched from collective to individual display or the analysis result changed, and the
        /// series belongs to a replicate (Replicate is not -1). In Dye mode it always goes on.
        /// </summary>
        public void AssignDataSeriesByReplicate(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel,
                                                AnalysisMode analysisMode,
                                                bool useDispatcher,
                                                ChartSetting currentChartSetting,
                                                LegendListInfo legendListItem,
                                                DataSeriesInfo dataSeries,
                                                bool isReplicatesCollectivelyToIndividually,
                                                bool isAnalysisResultChanged,
                                                bool haveLegendList,
                                                bool useReplicate)
        {
            if (currentChartSetting.PlotColorsBy == PlotColorsBy.All)
            {
                if (!haveLegendList
                    || (!isReplicatesCollectivelyToIndividually && !isAnalysisResultChanged)
                    || dataSeries.SeriesInfo.Replicate == -1)
                {
                    return;
                }
            }

            LegendListInfo replicateMasterDyeLegend = GetReplicateMasterDyeLegend(dataSeries.SeriesInfo, currentChartSetting, multiPlateRunScreenSetModel, analysisMode, useDispatcher);
            if (replicateMasterDyeLegend != null)
            {
                // The master's original colour is used, not its shown colour, so the series
                // follows the dye or replicate colour.
                dataSeries.DataSeriesColor = replicateMasterDyeLegend.OriginalDataSeriesColor;
                // In All mode the label is shared only while replicates are shown; otherwise the
                // legend keeps its own label.
                if (currentChartSetting.PlotColorsBy == PlotColorsBy.Dye
                    || (currentChartSetting.PlotColorsBy == PlotColorsBy.All && useReplicate))
                {
                    legendListItem.Label = replicateMasterDyeLegend.Label;
                }                
            }
        }

        /// <summary>
        /// Finds the legend whose colour a series should share. In All mode this is the first
        /// legend with the same target, replicate and plate index. In Dye mode it is the first
        /// legend with the same target, and if none exists and a model is given, a new legend that
        /// is not added to the list is built from the plate dye colour. Any other mode gives null.
        /// </summary>
        public LegendListInfo GetReplicateMasterDyeLegend(SeriesInfo dataSeries,
                                                          ChartSetting currentChartSetting,
                                                          MultiPlateRunScreenSetModel multiPlateRunScreenSetModel = null,
                                                          AnalysisMode analysisMode = AnalysisMode.Experiment,
                                                          bool useDispatcher = false)
        {
            LegendListInfo legend = null;

            if (currentChartSetting.PlotColorsBy == PlotColorsBy.All)
            {
                legend = currentChartSetting.LegendList.Where(x => x.SeriesInfo.Target == dataSeries.Target
                                                                && x.SeriesInfo.Replicate == dataSeries.Replicate
                                                                && x.SeriesInfo.PlateIndex == dataSeries.PlateIndex)
                                                        .FirstOrDefault();
            }
            else if (currentChartSetting.PlotColorsBy == PlotColorsBy.Dye)
            {
                legend = currentChartSetting.LegendList.Where(x => x.SeriesInfo.Target == dataSeries.Target).FirstOrDefault();

                if (multiPlateRunScreenSetModel != null && legend == null)
                {
                    Action setColorAction = null;
                    string dyeColor = string.Empty;
                    // Dispatcher.Invoke runs the lookup on the application's UI thread and waits
                    // for it, so dyeColor, captured by the lambda, is filled in before it is
                    // checked below.
                    if (useDispatcher)
                    {
                        Application.Current.Dispatcher.Invoke(setColorAction = () => 
                        {
                            GetPlateDyeColor(multiPlateRunScreenSetModel, analysisMode, dataSeries.Target, ref dyeColor);
                        });
                    }
                    else
                    {
                        GetPlateDyeColor(multiPlateRunScreenSetModel, analysisMode, dataSeries.Target, ref dyeColor);
                    }

                    // An empty colour means the dye was not found, and null is returned.
                    if (!string.IsNullOrEmpty(dyeColor))
                    {
                        legend = new LegendListInfo
                        {
                            OriginalDataSeriesColor = dyeColor,
                            Label = dataSeries.Target
                        };
                    }
                }
            }
            return legend;
        }

        /// <summary>
        /// Builds the legend for one data series. Its default colour and both default labels are
        /// set first. AssignDataSeriesByReplicate may then give it a shared label and may recolour
        /// the series before the active label and colours are settled.
        /// </summary>
        public LegendListInfo CreateNewLegend(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel,
                                        AnalysisMode analysisMode,
                                        ChartSetting currentChartSetting,
                                        bool isReplicatesCollectivelyToIndividually,
                                        bool isAnalysisResultChanged,
                                        bool applySameColorAcrossExperiment,
                                        List<TracesData> multiExperimentsTracesData,
                                        bool useDispatcher,
                                        bool isMultipleExperimentsType,
                                        bool haveLegendList,
                                        DataSeriesInfo dataSeries,
                                        bool isReplicate)
        {
            LegendListInfo newLegend = new LegendListInfo();

            // A series with no colour string falls back to the text form of its brush.
            newLegend.DefaultDataSeriesColor = dataSeries.DataSeriesColor ?? dataSeries.DataSeriesBrush.ToString();
            newLegend.DefaultLabel_NotUseReplicate = GetDefaultLabel(dataSeries, false, isMultipleExperimentsType, analysisMode, multiPlateRunScreenSetModel);
            newLegend.DefaultLabel_UseReplicate = GetDefaultLabel(dataSeries, true, isMultipleExperimentsType, analysisMode, multiPlateRunScreenSetModel);
            AssignDataSeriesByReplicate(multiPlateRunScreenSetModel,
                                        analysisMode,
                                        useDispatcher,
                                        currentChartSetting,
                                        newLegend,
                                        dataSeries,
                                        isReplicatesCollectivelyToIndividually,
                                        isAnalysisResultChanged,
                                        haveLegendList,
                                        isReplicate);
            // The label is still null when AssignDataSeriesByReplicate did not share one. Dye mode
            // then uses the target and All mode uses the series' own label.
            if (newLegend.Label == null)
            {
                if (currentChartSetting.PlotColorsBy == PlotColorsBy.Dye)
                {
                    newLegend.Label = dataSeries.SeriesInfo.Target;
                }
                else
                {
                    newLegend.Label = dataSeries.Label;
                }
            }

            // In All mode the active label goes to the slot of the current replicate state, and
            // the other slot gets its default. In Dye mode both slots hold the same label.
            if (currentChartSetting.PlotColorsBy == PlotColorsBy.All)
            {//wi3159
                if (isReplicate)
                {
                    newLegend.Label_UseReplicate = newLegend.Label;
                    newLegend.Label_NotUseReplicate = newLegend.DefaultLabel_NotUseReplicate;
                }
                else
                {
                    newLegend.Label_NotUseReplicate = newLegend.Label;
                    newLegend.Label_UseReplicate = newLegend.DefaultLabel_UseReplicate;
                }
            }
            else
            {
                newLegend.Label_NotUseReplicate = newLegend.Label_UseReplicate = newLegend.Label;
            }
            // This is read after AssignDataSeriesByReplicate, so it may already be the master
            // legend's colour.
            newLegend.OriginalDataSeriesColor = dataSeries.DataSeriesColor;
            if (applySameColorAcrossExperiment)
            {
                // The series' own colour is replaced by the colour of its plate's entry, so
                // multiExperimentsTracesData needs an entry at every plate index in use.
                dataSeries.DataSeriesColor = multiExperimentsTracesData[dataSeries.PlateIndex].DataSeriesColor;
            }
            newLegend.DataSeriesColor = dataSeries.DataSeriesColor;
            newLegend.SeriesIndex = dataSeries.SeriesIndex;
            newLegend.SeriesInfo = dataSeries.SeriesInfo;
            newLegend.IsSelected = true;
            return newLegend;
        }

        /// <summary>
        /// Builds a default legend label. For example, with multiple experiments outside Experiment
        /// mode and PlateIndex 1, it starts with "2. " and the plate name, then a new line. Without
        /// the replicate flag, well A1 and replicate 3 give "A1, " followed by the localized word
        /// for "Replicate" and ", 3, ". Then the target and well type are added, comma separated.
        /// With the replicate flag the well is left out, and a replicate of -1 is never written.
        /// </summary>
        private string GetDefaultLabel(DataSeriesInfo dataSeries, bool isReplicate,
                                        bool isMultipleExperimentsType, AnalysisMode analysisMode, 
                                        MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            StringBuilder label = new StringBuilder();
            if (isMultipleExperimentsType && analysisMode != AnalysisMode.Experiment)
            {
                label.AppendFormat("{0}. {1}", dataSeries.PlateIndex + 1, multiPlateRunScreenSetModel[dataSeries.PlateIndex].Name);
                label.AppendLine();
            }

            if (isReplicate && dataSeries.SeriesInfo.Replicate != -1)
            {
                label.AppendFormat("{0} {1}, ", LocalizationManager.GetLocalizedString("Replicate"), dataSeries.SeriesInfo.Replicate);
            }
            else
            {
                string replicateText = dataSeries.SeriesInfo.Replicate != -1 ? string.Format("{0} {1}, ", LocalizationManager.GetLocalizedString("Replicate"), dataSeries.SeriesInfo.Replicate) : string.Empty;
                label.AppendFormat("{0}, {1}", dataSeries.SeriesInfo.Well, replicateText);
            }

            label.AppendFormat("{0}, {1}", dataSeries.SeriesInfo.Target, dataSeries.WellType);

            return label.ToString();
        }

        /// <summary>
        /// Copies an edited legend's colour and label to every legend in the list that should
        /// change with it, which can include the edited legend itself. IsValueAdjusted is held
        /// false during the loop and set back to its value on entry.
        /// </summary>
        public void PreUpdateLegendListItem(LegendListInfo legend, ChartSetting currentChartSetting, bool useReplicate, bool applySameColorAcrossExperiment)
        {
            bool orgIsValueAdjusted = currentChartSetting.IsValueAdjusted;
            currentChartSetting.IsValueAdjusted = false;
            for (int i = 0; i < currentChartSetting.LegendList.Count; i++)
            {
                LegendListInfo item = currentChartSetting.LegendList[i];
                bool isNeedUpdateWell = CheckUpdateLegendListItem(currentChartSetting.PlotColorsBy, item.SeriesInfo, legend.SeriesInfo, applySameColorAcrossExperiment, useReplicate);
                if (isNeedUpdateWell)
                {
                    // As in SetLegendListInfoByDye, the shown colour is left alone when the same
                    // colour is applied across the experiment.
                    item.OriginalDataSeriesColor = legend.DataSeriesColor;

                    if (!applySameColorAcrossExperiment)
                    {
                        item.DataSeriesColor = legend.DataSeriesColor;
                    }
                    SetLegendListItemLabel(legend.Label, item, currentChartSetting, useReplicate);
                }
            }

            currentChartSetting.IsValueAdjusted = orgIsValueAdjusted;
        }

        /// <summary>
        /// Recolours, without relabelling, the legends whose target equals dyeName, or every legend
        /// if dyeName is null or empty. A null or empty legend list is logged and nothing is
        /// changed.
        /// </summary>
        public void UpdateLegendColorForAllDye(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, AnalysisMode analysisMode,
                                               ChartSetting currentChartSetting, string dyeName, bool applySameColorAcrossExperiment)
        {
            if (currentChartSetting == null || currentChartSetting.LegendList == null)
            {
                LogErrorMessage("VMCurrentChartSetting.LegendList cannot be null", UPDATE_LEGEND_COLOR_FOR_ALL_DYE);
                return;
            }
            if (currentChartSetting.LegendList.Count == 0)
            {
                LogErrorMessage("VMCurrentChartSetting.LegendList cannot be empty", UPDATE_LEGEND_COLOR_FOR_ALL_DYE);
                return;
            }

            // IsValueAdjusted is set true around the update and then left false, not set back to
            // its value on entry.
            currentChartSetting.IsValueAdjusted = true;

            //[1] Update Legend - Update even when View AmpPlot tab is not selected (Wi4340)
            SetLegendListInfoByDye(multiPlateRunScreenSetModel, analysisMode, currentChartSetting, true, false, applySameColorAcrossExperiment, dyeName);
            currentChartSetting.IsValueAdjusted = false;

        }

        /// <summary>
        /// Sets the active label. In All mode only the slot for the current replicate state is
        /// written, so the other state's label is kept; other modes write both slots.
        /// </summary>
        public void SetLegendListItemLabel(string label, LegendListInfo legend, ChartSetting currentChartSetting, bool useReplicate)
        {
            legend.Label = label;//wi3351

            if (currentChartSetting.PlotColorsBy == PlotColorsBy.All)//wi3159
            {
                if (useReplicate)
                {
                    legend.Label_UseReplicate = legend.Label;                    
                }
                else
                {
                    legend.Label_NotUseReplicate = legend.Label; 
                }
            }
            else
            {
                legend.Label_NotUseReplicate = legend.Label_UseReplicate = legend.Label; 
            }
        }

        /// <summary>
        /// Puts every legend back to its default colour and default labels. The active label comes
        /// from the current replicate state's default, and the other slot is filled from its own
        /// default, so both slots end up holding defaults.
        /// </summary>
        public void ResetToDefaultLegend(ChartSetting currentChartSetting, bool useReplicate)
        {
            foreach (LegendListInfo legend in currentChartSetting.LegendList)
            {
                legend.DataSeriesColor = legend.DefaultDataSeriesColor;
                legend.OriginalDataSeriesColor = legend.DefaultDataSeriesColor;
                if (useReplicate)
                {
                    SetLegendListItemLabel(legend.DefaultLabel_UseReplicate, legend, currentChartSetting, useReplicate);//wi3351
                    legend.Label_NotUseReplicate = legend.DefaultLabel_NotUseReplicate;
                }
                else
                {
                    SetLegendListItemLabel(legend.DefaultLabel_NotUseReplicate, legend, currentChartSetting, useReplicate);//wi3351
                    legend.Label_UseReplicate = legend.DefaultLabel_UseReplicate;
                }
            }
        }

        /// <summary>
        /// Decides whether a legend follows an edit of another legend. Dye mode matches on target.
        /// In All mode, with replicates shown and the series in a replicate, a match on replicate,
        /// target and plate index is enough, so the whole group changes together. Otherwise it
        /// needs SeriesInfo.Equals. Any other mode gives false.
        /// </summary>
        public bool CheckUpdateLegendListItem(PlotColorsBy plotColorsBy, SeriesInfo seriesInfo, SeriesInfo legendSeriesInfo, bool applySameColorAcrossExperiment, bool useReplicate)
        {
            if (plotColorsBy == PlotColorsBy.Dye)
            {
                if (seriesInfo.Target == legendSeriesInfo.Target)
                {
                    return true;
                }
            }
            else if (plotColorsBy == PlotColorsBy.All)
            {
                //wi8176
                if (useReplicate && seriesInfo.Replicate != -1)
                {
                    if (seriesInfo.Replicate == legendSeriesInfo.Replicate
                      && seriesInfo.Target == legendSeriesInfo.Target
                      && seriesInfo.PlateIndex == legendSeriesInfo.PlateIndex)
                    {
                        return true;
                    }
                }
                if (seriesInfo.Equals(legendSeriesInfo))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Log
        /// <summary>
        /// Writes the message through Logger.LogToTemp, tagged with this file name and the given
        /// method tag.
        /// </summary>
        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            Logger.LogToTemp(string.Format("AmpPlotMeltCurveHelper.cs - {0}: {1}", errorMethodName, errorLogMessage));
        }
        #endregion
    }
}
