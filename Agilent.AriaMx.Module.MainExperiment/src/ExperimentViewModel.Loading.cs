/*
 * Combines experiment files into one multi-plate model for this view model, and moves experiments
 * between the database and the file system. LoadExperiments runs as a background worker's DoWork
 * body: it reports progress through m_loadMultipleExperimentsWorker and hands failures back
 * through DoWorkEventArgs.Result. For each file it takes the last plate of the loaded model and
 * either builds the combined model from it or appends it. CopyDyeAndWellFilters and
 * ConfigureAddedModel then run on the plate just added, and the finished model is registered under
 * Key in ExperimentsContainers. The database and import paths load a model, rebuild its dye
 * brushes on the UI dispatcher, run UpdateMultiPlateScreenSetupModel, save and dispose it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Model.Analysis.Results.Model;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public partial class ExperimentViewModel : NotificationObject
    {
        /// <summary>
        /// With addNewExperiment the files are appended to the selected experiment's model;
        /// otherwise a new combined model replaces this view model's current one. Files that fail
        /// are gathered into one message in e.Result, and e.Result is left untouched when none
        /// fail.
        /// </summary>
        public void LoadExperiments(List<ProjectItemData> filenames, bool addNewExperiment, DoWorkEventArgs e)
        {
            // This case is when user tries to add experiments
            if (filenames == null || filenames.Count <= 0)
            {
                // The early return also skips the registration block at the end, so the current
                // model and ExperimentsContainers stay as they were.
                m_loadMultipleExperimentsWorker.ReportProgress(80);
                return;
            }

            MultiPlateRunScreenSetModel multiPlateRunScreenSetModel = null;
            // If the selected experiment is not a MultiPlateRunScreenSetModel, the cast yields
            // null and the first file that loads starts a new combined model, as in the replace
            // case.
            if (addNewExperiment)
                multiPlateRunScreenSetModel = ExperimentsContainers.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
            
            int listItemCount = filenames.Count;
            // Integer division; the count is at least 1 here, so it cannot divide by zero. With 3
            // files the step is 33 and the reports are 33, 66 and 99. With more than 99 files the
            // step is 0, so the bar stays at 0 until the final 99.
            int progressPart = 99 / listItemCount;
            int experimentCount = 1;
            int progressVal = progressPart;
            bool hasTmPlot = false;
            // Reset on each call; it is set when any added plate has an HRM segment and its HRM
            // data marker gets unchecked.
            m_displayNoMeltAnalysisMessage = false;

            List<string> incompleteExperiments = new List<string>();


            foreach (ProjectItemData pid in filenames)
            {
                // Progress is reported before the validity check, so skipped files still advance
                // the bar.
                m_loadMultipleExperimentsWorker.ReportProgress(progressVal);
                progressVal += progressPart;
                if (!pid.IsValid)
                {
                    continue;
                }
                // The number counts valid files only, and it is taken before loading. A file that
                // then fails to load still uses up its number, e.g. "1. a", "2. b" and then "3. c"
                // even if b failed.
                pid.ExperimentDisplayName = string.Format("{0}. {1}", experimentCount, pid.ExperimentFilename);
                experimentCount++;
                MultiPlateRunScreenSetModel plateDataModel = null;
                try
                {
                    // Any exception is turned into a failure entry for this file, so one bad file
                    // does not stop the rest of the batch.
                    plateDataModel = StorageManager.Load(pid.FullPath, StorageOption.Experiment, false, true) as MultiPlateRunScreenSetModel; 
                }
                catch (Exception ex)
                {
                    pid.IsValid = false;
                    pid.Comment = ex.Message;

                    // Each entry is the file name, a newline, the localized failure reason filled
                    // with the exception message, and a trailing newline.
                    incompleteExperiments.Add(string.Format("{0}{1}{2}{1}", pid.ExperimentFilename, Environment.NewLine, string.Format(Agilent.AriaMx.Localization.LocalizationManager.FailedReason, ex.Message)));
                    continue;
                }

                // A load that returns no multi-plate model is reported as a failed file and
                // skipped.
                if (plateDataModel == null)
                {
                    pid.IsValid = false;
                    incompleteExperiments.Add(string.Format("{0}{1}{2}{1}", pid.ExperimentFilename, Environment.NewLine, string.Format(Agilent.AriaMx.Localization.LocalizationManager.FailedReason, Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("FailedToLoadFile"))));
                    continue;
                }

                // to instantiat iAnalysis for 1.5.625 file for multiplate
                CheckAndInstanceIAnalysis(plateDataModel);

                // Only the last plate of the loaded file is taken; any earlier plates in that file
                // are discarded along with its container. The path and size flag are stamped onto
                // that plate from the list item.
                SinglePlateRunScreenSetModel singlePlateRunScreenSetModel = plateDataModel[plateDataModel.PlateCount - 1];
                plateDataModel[plateDataModel.PlateCount - 1].FullPath = pid.FullPath;
                plateDataModel[plateDataModel.PlateCount - 1].IsLargeFileSize = pid.IsLargeFileSize;
                // True only for the first file that loads when there was no model to append to.
                // Later files take the append branch because the variable is then non-null.
                if (multiPlateRunScreenSetModel == null)
                {
                    multiPlateRunScreenSetModel = new MultiPlateRunScreenSetModel(singlePlateRunScreenSetModel);
                    CopyDyeAndWellFilters(plateDataModel, multiPlateRunScreenSetModel);
                    //clone chart view setttingss
                    plateDataModel.AnalysisModel.ChartSettings.CopyChartSettings(multiPlateRunScreenSetModel.AnalysisModel.ChartSettings);
                    // The second copy passes plate index 0, in the same way the append branch
                    // passes the new plate's index.
                    plateDataModel.AnalysisModel.ChartSettings.CopyChartSettings(multiPlateRunScreenSetModel.AnalysisModel.ChartSettings, 0);

                    UpdateAnalysisCriteriaSegment(singlePlateRunScreenSetModel);
                    // true marks the first plate (the append branch passes false); hasTmPlot is
                    // passed by reference and carries its value from one file to the next.
                    UpdateMeltCurveSetting(plateDataModel, multiPlateRunScreenSetModel, true, ref hasTmPlot);

                    // Apart from the three excluded protocol types, a thermal profile with an HRM
                    // segment has its HRM data marker unchecked, and the no-melt-analysis message
                    // is flagged for display.
                    if (multiPlateRunScreenSetModel[0].OriginalProtocolType != ProtocolType.NoAmplificationData &&
                        multiPlateRunScreenSetModel[0].OriginalProtocolType != ProtocolType.NoAmplifNoMeltHighResMeltProtocol &&
                        multiPlateRunScreenSetModel[0].OriginalProtocolType != ProtocolType.HCPProtocol &&
                        multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                    {
                        UncheckHRMDataMarker(multiPlateRunScreenSetModel[0]);
                        m_displayNoMeltAnalysisMessage = true;
                    }

                    if (multiPlateRunScreenSetModel != null && multiPlateRunScreenSetModel.AnalysisModel != null)
                    {
                        // The plate analysis is rebuilt from plate 0's current protocol type. CtD
                        // and melt results are computed only when plate 0 has instrument data, and
                        // only for the result types the generated analysis contains.
                        multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(multiPlateRunScreenSetModel[0].CurrentProtocolType, multiPlateRunScreenSetModel);
                        if (multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData)
                        {
                            if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.CtD))
                            {
                                multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.CtD].ComputeAnalysisResult();
                            }

                            if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.TmProductPlot))
                            {
                                // Melt settings are read from the screen settings and pushed into
                                // the result before it computes. With the minimum peak height
                                // disabled, both thresholds are set to 0.
                                MeltCurveAnalysisSettingData meltCurveAnalysisSettingData = new MeltCurveAnalysisSettingData(multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings);
                                var meltCurveAnalysis = (MeltCurveAnalysisResult)multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.TmProductPlot];

                                meltCurveAnalysis.MinTemperatureRange = meltCurveAnalysisSettingData.MinTempRangeValue;
                                meltCurveAnalysis.MaxTemperatureRange = meltCurveAnalysisSettingData.MaxTempRangeValue;
                                meltCurveAnalysis.ApplySmoothing = meltCurveAnalysisSettingData.IsApplySmoothing;
                                meltCurveAnalysis.NumberOfTMProducts = meltCurveAnalysisSettingData.MaxNumberOfTmProducts;
                                meltCurveAnalysis.SGFilterPoints = (int)meltCurveAnalysisSettingData.SmoothingPoints;
                                meltCurveAnalysis.SetNormalization(meltCurveAnalysisSettingData.Normalization);

                                if (meltCurveAnalysisSettingData.IsMinPeakHeightEnabled)
                                {
                                    meltCurveAnalysis.MeltingProductTemperatureThresholdMinusRN = meltCurveAnalysisSettingData.MinPeakHeightMinusRn;
                                    meltCurveAnalysis.MeltingProductTemperatureThreshold = meltCurveAnalysisSettingData.MinPeakHeight;
                                }
                                else
                                {
                                    meltCurveAnalysis.MeltingProductTemperatureThreshold = 0;
                                    meltCurveAnalysis.MeltingProductTemperatureThresholdMinusRN = 0;
                                }
                                multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.TmProductPlot].ComputeAnalysisResult();
                            }
                        }

                    }

                    // Finishes the combined model's only plate: thresholds, screen mode, analysis
                    // criteria and name.
                    ConfigureAddedModel(multiPlateRunScreenSetModel, pid.ExperimentFilename);
                }
                else
                {
                    //Add new plate model
                    if (multiPlateRunScreenSetModel.Add(singlePlateRunScreenSetModel))
                    {

                        // Index of the plate just appended; the filter and chart copies and the
                        // HRM check target this plate.
                        int plateIndex = multiPlateRunScreenSetModel.PlateCount - 1;

                        CopyDyeAndWellFilters(plateDataModel, multiPlateRunScreenSetModel);

                        //clone chart view settingss
                        plateDataModel.AnalysisModel.ChartSettings.CopyChartSettings(multiPlateRunScreenSetModel.AnalysisModel.ChartSettings, plateIndex);

                        UpdateAnalysisCriteriaSegment(singlePlateRunScreenSetModel);
                        UpdateMeltCurveSetting(plateDataModel, multiPlateRunScreenSetModel, false, ref hasTmPlot);

                        if (multiPlateRunScreenSetModel[plateIndex].OriginalProtocolType != ProtocolType.NoAmplificationData &&
                            multiPlateRunScreenSetModel[plateIndex].OriginalProtocolType != ProtocolType.NoAmplifNoMeltHighResMeltProtocol &&
                            multiPlateRunScreenSetModel[plateIndex].OriginalProtocolType != ProtocolType.HCPProtocol &&
                            multiPlateRunScreenSetModel[plateIndex].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                        {
                            UncheckHRMDataMarker(multiPlateRunScreenSetModel[plateIndex]);
                            m_displayNoMeltAnalysisMessage = true;
                        }

                        // The count is 1 after Add only if the model being appended to had no
                        // plates. In that case the plate analysis is generated exactly as in the
                        // new-model branch.
                        if (multiPlateRunScreenSetModel.PlateCount == 1)
                        {
                            if (multiPlateRunScreenSetModel.AnalysisModel != null)
                            {
                                multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(multiPlateRunScreenSetModel[0].CurrentProtocolType, multiPlateRunScreenSetModel);
                                if (multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData)
                                {
                                    if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.CtD))
                                    {
                                        multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.CtD].ComputeAnalysisResult();
                                    }

                                    if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.TmProductPlot))
                                    {
                                        MeltCurveAnalysisSettingData meltCurveAnalysisSettingData = new MeltCurveAnalysisSettingData(multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings);
                                        var meltCurveAnalysis = (MeltCurveAnalysisResult)multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.TmProductPlot];

                                        meltCurveAnalysis.MinTemperatureRange = meltCurveAnalysisSettingData.MinTempRangeValue;
                                        meltCurveAnalysis.MaxTemperatureRange = meltCurveAnalysisSettingData.MaxTempRangeValue;
                                        meltCurveAnalysis.ApplySmoothing = meltCurveAnalysisSettingData.IsApplySmoothing;
                                        meltCurveAnalysis.NumberOfTMProducts = meltCurveAnalysisSettingData.MaxNumberOfTmProducts;
                                        meltCurveAnalysis.SGFilterPoints = (int)meltCurveAnalysisSettingData.SmoothingPoints;
                                        meltCurveAnalysis.SetNormalization(meltCurveAnalysisSettingData.Normalization);

                                        if (meltCurveAnalysisSettingData.IsMinPeakHeightEnabled)
                                        {
                                            meltCurveAnalysis.MeltingProductTemperatureThresholdMinusRN = meltCurveAnalysisSettingData.MinPeakHeightMinusRn;
                                            meltCurveAnalysis.MeltingProductTemperatureThreshold = meltCurveAnalysisSettingData.MinPeakHeight;
                                        }
                                        else
                                        {
                                            meltCurveAnalysis.MeltingProductTemperatureThreshold = 0;
                                            meltCurveAnalysis.MeltingProductTemperatureThresholdMinusRN = 0;
                                        }
                                        multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.TmProductPlot].ComputeAnalysisResult();
                                    }
                                }
                            }
                        }

                        // Only in the append branch: a standard well type with no Std result yet
                        // adds the Global result group, so the new plate's standards get a Std
                        // result.
                        bool isStandardWellTypeExists = PlateAnalysisGenerator.IsStandardWellTypeExists(multiPlateRunScreenSetModel);
                        if (isStandardWellTypeExists && !multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.Std))
                        {
                            multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AddAnalysisResults(AnalysisResultsGroup.Global);
                        }

                        ConfigureAddedModel(multiPlateRunScreenSetModel, pid.ExperimentFilename);
                    }
                }

               // The plate now held by the combined model is removed from the loaded container
               // first, so it is no longer part of the container being disposed.
               plateDataModel.RemoveAt(plateDataModel.PlateCount - 1);
                plateDataModel.Dispose();
            }

            if (incompleteExperiments.Count > 0)
            {
                // The message is the localized header and a newline, then one entry per failure,
                // each starting with a newline and its 1-based number, e.g. "1. " followed by the
                // file name and reason.
                var sb = new System.Text.StringBuilder(String.Format("{0}{1}", Agilent.AriaMx.Localization.LocalizationManager.FailedToLoadTheFollowingExperiments, Environment.NewLine));
                for (int i = 0; i < incompleteExperiments.Count; ++i)
                {
                    sb.AppendFormat("{0}{1}. {2}", Environment.NewLine, i + 1, incompleteExperiments[i]);
                }

                e.Result = sb.ToString();
                incompleteExperiments.Clear();
                incompleteExperiments = null;
            }

            {
                // This block runs whether or not any file failed.
                m_loadMultipleExperimentsWorker.ReportProgress(99);
                // When replacing, the previous model is marked as closing under this Key and
                // disposed before the new one takes its place.
                if (!addNewExperiment && m_multiPlateRunSreenSetModel != null)
                {
                    ExperimentService.ClosingExperimentKey = Key;
                    //Dispose the old empty experiment
                    m_multiPlateRunSreenSetModel.Dispose();
                }

                // Reached when no file yielded a model and there was none to append to, so the
                // view model still ends up with an experiment.
                if (multiPlateRunScreenSetModel == null)
                    multiPlateRunScreenSetModel = AddEmptyExperiment(); // newly added                

                m_multiPlateRunSreenSetModel = multiPlateRunScreenSetModel;
                m_multiPlateRunSreenSetModel.ExperimentKey = Key;

                // Any model already stored under Key is removed first, so the container holds only
                // the new one.
                if (ExperimentsContainers.GetExperiment(Key) != null)
                {
                    ExperimentsContainers.RemoveExperiment(Key);
                }
                ExperimentsContainers.AddNewExperiment(Key, m_multiPlateRunSreenSetModel);
                // The argument is true when the experiment was replaced and false when plates were
                // appended.
                CreateExperimentAuditor(!addNewExperiment);
            }
        }

        /// <summary>
        /// Merges the filters of the source's last plate into the target's last plate. Dye and
        /// well-type entries are appended in source order and skipped if already present: source
        /// dyes [A, B] and target [A] give target [A, B]. Both models need at least one plate.
        /// Every manually filtered reference dye of the source goes to
        /// AddManuallyFilteredRefDyesList, which decides how repeats are handled.
        /// </summary>
        private void CopyDyeAndWellFilters(MultiPlateRunScreenSetModel sourceModel, MultiPlateRunScreenSetModel targetModel)
        {
            List<string> sourceDyeFilter = sourceModel.AnalysisModel.FilterModel.DyeFilter[sourceModel.PlateCount - 1];
            List<string> sourceWellFilter = sourceModel.AnalysisModel.FilterModel.WellTypeFilter[sourceModel.PlateCount - 1];
            List<string> targetDyeFilter = targetModel.AnalysisModel.FilterModel.DyeFilter[targetModel.PlateCount - 1];
            List<string> targetWellFilter = targetModel.AnalysisModel.FilterModel.WellTypeFilter[targetModel.PlateCount - 1];
            for (int i = 0; i < sourceDyeFilter.Count; i++)
            {
                if (!targetDyeFilter.Contains(sourceDyeFilter[i]))
                {
                    targetDyeFilter.Add(sourceDyeFilter[i]);
                }
            }
            for (int i = 0; i < sourceWellFilter.Count; i++)
            {
                if (!targetWellFilter.Contains(sourceWellFilter[i]))
                {
                    targetWellFilter.Add(sourceWellFilter[i]);
                }
            }
            var sourceManualRefDyes = sourceModel.AnalysisModel.FilterModel.GetManuallyFilteredRefDyesList();
            for (int i = 0; i < sourceManualRefDyes.Count; i++)
            {
                targetModel.AnalysisModel.FilterModel.AddManuallyFilteredRefDyesList(sourceManualRefDyes[i]);
            }
        }

        private void ConfigureAddedModel(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, string experimentName)
        {
            // Lock states are reapplied for every plate of the model, not just the new one, using
            // each plate's stored threshold entries.
            if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.CQ))
            {
                var thresholdAnalysisResult = (ThresholdAnalysisResult)multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.CQ];
                foreach (SinglePlateRunScreenSetModel plateModel in multiPlateRunScreenSetModel)
                {
                    foreach (ThresholdFluorescenceControlData thresholdFluorescenceControlData in plateModel.AnalysisScreenModel.ThresholdFluorescenceDataCollection)
                        thresholdAnalysisResult.LockThresholdFluorescenceValue(plateModel, thresholdFluorescenceControlData.RType, thresholdFluorescenceControlData.Target, thresholdFluorescenceControlData.IsLocked);
                }
            }

            // The remaining settings apply to the newest plate only; ConfigureAddedModel is called
            // right after that plate is created or appended.
            int newPlateIndex = multiPlateRunScreenSetModel.PlateCount - 1;
            // synchronizedwithopticset is needed to be set to false as it is true when setupscreenmodelkineticprotocol is initialized
            // and it is false for all the saved xmls
            multiPlateRunScreenSetModel[newPlateIndex].PlateSetupScreenModel.PlateProtocol.IsSynchronousWithOpticSet = false;
            // Each added plate is opened in Design mode.
            multiPlateRunScreenSetModel[newPlateIndex].PlateSetupScreenModel.CurrentScreenMode = Agilent.AriaMx.ModelNew.PlateSetup.ScreenMode.Design;
            if (multiPlateRunScreenSetModel.PlateCount == 1)
            {
                // For a single plate, smoothing is changed only if the analysis term settings have
                // not been applied; it is turned on for every protocol except
                // MultiMeltRunProtocol.
                if (!IsAnalysisTermSettingApplied)
                {                    
                    multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.UseSmoothing = multiPlateRunScreenSetModel[newPlateIndex].CurrentProtocolType != ProtocolType.MultiMeltRunProtocol;
                }
            }
            else
            {
                // Later plates copy nine analysis criteria from plate 0, so all plates share
                // replicate, smoothing, background-cycle and confidence settings.
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.UseSmoothing = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.UseSmoothing;
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveSynchronizeToCQResult;
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.RQAnalysisMode = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.RQAnalysisMode;
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.SigmaMultiplier = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SigmaMultiplier;
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle;
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle;
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled;
                multiPlateRunScreenSetModel[newPlateIndex].AnalysisScreenModel.AnalysisCriteria.ConfidenceLevel = multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.ConfidenceLevel;
            }

            multiPlateRunScreenSetModel[newPlateIndex].Name = experimentName;

            if (multiPlateRunScreenSetModel.PlateCount == 1)
            {
                // With a single plate the fluorescence term is reset to R; appending plates leaves
                // the term as it is.
                multiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm = AnalysisTerm.R;
            }
        }

        public bool LoadExperiment(string filename, bool isLoadingMonitorRunFile, string instrumentDataFilename, bool stopPostRunexperimentLoading)
        {
            // Both extension checks ignore case. A project extension marks the view model as a
            // multiple-experiments type.
            IsMultipleExperimentsType = string.Compare(System.IO.Path.GetExtension(filename), StorageData.PROJECT_EXT, true) == 0;

            // Only the template extension sets the template flag in the overload; every other
            // extension loads as a regular experiment.
            if (string.Compare(System.IO.Path.GetExtension(filename), StorageData.TEMPLATE_EXT, true) == 0)
                return LoadExperiment(filename, true, isLoadingMonitorRunFile, instrumentDataFilename, stopPostRunexperimentLoading);
            else
                return LoadExperiment(filename, false, isLoadingMonitorRunFile, instrumentDataFilename, stopPostRunexperimentLoading);
        }

        /// <summary>
        /// To pause the export of the experiment if the stepexportoption is turned on 
        /// ignore the export of the post run experiments.
        /// </summary>
        /// <param name="plateDataModel"></param>
        /// <returns></returns>
        public bool ShouldPostRunExperimentLoaded(MultiPlateRunScreenSetModel plateDataModel, bool stopPostRunexperimentLoading)
        {
            // The result is true only when the stop flag is set, the model is non-null and
            // CheckIfPostRunExperiment accepts it; anything else gives false.
            if (stopPostRunexperimentLoading && plateDataModel != null)
            {
                MultiPlateRunScreenSetModel multiPlateScreenSetupModel = plateDataModel;
                if (CheckIfPostRunExperiment(multiPlateScreenSetupModel))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads an experiment on file system from database. Once an experiment is loaded from database, 
        /// it is associated with a filename (which is combined with experiment id) and saved to filesystem.
        /// This is done because Open method works only on file system and prevent modifications to the file on filesystem
        /// </summary>
        /// <param name="experimentInfo">ComplianceExperimentInfo</param>
        /// <returns></returns>
        public KeyValuePair<bool, string> LoadDatabaseExperimentSaveToFileSystem(ComplianceExperimentInfo experimentInfo)
        {
            // The result starts as success and is changed only when the save inside the dispatcher
            // call fails.
            KeyValuePair<bool, string> result = new KeyValuePair<bool, string>(true, "");
            var user = ExperimentService.CurrentUserDetails;
            try
            {
                MultiPlateRunScreenSetModel multiPlateScreenSetupModel = null;
                // model starts as null and is passed by reference, so the database load can fill
                // it in.
                object model = multiPlateScreenSetupModel;

                // An experiment missing from the database returns ExperimentNotFound before
                // anything is loaded.
                if (!StorageManager.IsExperimentPresent(experimentInfo.ExperimentId, true))
                    return new KeyValuePair<bool, string>(false, Agilent.AriaMx.Localization.LocalizationManager.ExperimentNotFound);

                object info = experimentInfo;
                bool loadParametersStatus = StorageManager.Load(experimentInfo.ExperimentId, ref info, ref model, user, true, true);

                multiPlateScreenSetupModel = model as MultiPlateRunScreenSetModel;
                if (loadParametersStatus && multiPlateScreenSetupModel != null)
                {
                    // Brushes are rebuilt from their stored color strings on the UI dispatcher, so
                    // WPF owns them on the UI thread. Null entries and empty strings are skipped.
                    // A string ColorConverter cannot parse throws, and the outer catch turns that
                    // into a failure result.
                    Application.Current.Dispatcher.Invoke(delegate ()
                    {
                        for (int index = 0; index < multiPlateScreenSetupModel.PlateCount; ++index)
                        {
                            var count = multiPlateScreenSetupModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (multiPlateScreenSetupModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i] == null || string.IsNullOrEmpty(multiPlateScreenSetupModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeBrushString)) continue;
                                var dyeBrushString = multiPlateScreenSetupModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeBrushString;
                                multiPlateScreenSetupModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeBrush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(dyeBrushString)));
                            }
                        }
                        return;
                    });
                    // Runs after the brushes exist; the model is passed by reference.
                    UpdateMultiPlateScreenSetupModel(ref multiPlateScreenSetupModel, false, null, ProtocolType.AnyProtocolType, true);

                    Application.Current.Dispatcher.Invoke(delegate ()
                    {
                        try
                        {
                            // The save runs on the UI thread. Its exception is logged and written
                            // into result, which the synchronous Invoke makes visible to the
                            // return below.
                            StorageManager.Save(multiPlateScreenSetupModel, experimentInfo.FullPath, StorageOption.Experiment, 0, true);
                        }
                        catch (Exception e)
                        {
                            Util.Logger.Log(e);
                            result = new KeyValuePair<bool, string>(false, e.Message);
                        }
                        return;
                    });

                    // The selected experiment's key is marked as closing before the temporary
                    // model is disposed.
                    ExperimentService.ClosingExperimentKey = ExperimentService.SelectedExperimentKey;
                    multiPlateScreenSetupModel.Dispose();

                    multiPlateScreenSetupModel = null;

                    return result;
                }

                // Reached when the load reports failure or does not produce a multi-plate model.
                return new KeyValuePair<bool, string>(false, Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("FailedToLoadFile"));
            }
            catch (Exception e)
            {
                // Any exception from lookup, load, brush rebuild or model update ends as a false
                // result carrying the exception message.
                Util.Logger.Log(e);
                return new KeyValuePair<bool, string>(false, e.Message);
            }
        }

        /// <summary>
        /// Loads an experiment from file system for importing into database
        /// </summary>
        /// <param name="experimentInfo">ComplianceExperimentInfo</param>
        /// <param name="user">UserDetails</param>
        /// <returns></returns>
        public KeyValuePair<bool, string> LoadExperimentFromFileSystemForImporting(ComplianceExperimentInfo experimentInfo, UserDetails user, bool allowPreRunExperimentLoading, bool isLoadedInBackground, bool showProgressBar)
        {
            try
            {
                string filename = experimentInfo.FullPath;
                IsMultipleExperimentsType = string.Compare(System.IO.Path.GetExtension(experimentInfo.FullPath), StorageData.PROJECT_EXT, true) == 0;
                ValidateExperimentFile(filename);

                // Unlike the database path, exceptions here are not turned into a result; the
                // catch below rethrows them to the caller.
                var model = StorageManager.Load(experimentInfo.FullPath, StorageOption.Experiment, showProgressBar);

                
                // When pre-run experiments are not allowed, anything CheckIfPostRunExperiment
                // rejects returns PreRunNotAllowed before any conversion or save.
                if (!allowPreRunExperimentLoading)
                {
                    if (!CheckIfPostRunExperiment(model as MultiPlateRunScreenSetModel))
                    {
                        return new KeyValuePair<bool, string>(false, Agilent.AriaMx.Localization.LocalizationManager.PreRunNotAllowed);
                    }
                }

                MultiPlateRunScreenSetModel multiPlateRunSreenSetModel = model as MultiPlateRunScreenSetModel;
                // A load that yields no multi-plate model fails with an empty message.
                if (multiPlateRunSreenSetModel == null)
                    return new KeyValuePair<bool, string>(false, "");

                Application.Current.Dispatcher.Invoke(delegate ()
                {
                    for (int index = 0; index < multiPlateRunSreenSetModel.PlateCount; ++index)
                    {
                        var count = multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i] == null || string.IsNullOrEmpty(multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeBrushString)) continue;
                            var dyeBrushString = multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeBrushString;
                            multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeBrush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(dyeBrushString)));
                        }
                    }                    
                    return;
                });

                UpdateMultiPlateScreenSetupModel(ref multiPlateRunSreenSetModel, false, null, ProtocolType.AnyProtocolType, true);

                // The status becomes Loaded before saving and stays Loaded even if the save fails.
                experimentInfo.Status = ExperimentStatus.Loaded;

                // Audit entries are written only for foreground imports. A temporary auditor under
                // a fresh unique id writes one entry, composes it into experimentInfo and is
                // removed again.
                if (!isLoadedInBackground)
                {
                    string uniqueid = ApplicationConfigurations.GenerateNewUniqueId();
                    var auditor = AuditTrailService.CreateExperimentAuditor(uniqueid);
                    if (multiPlateRunSreenSetModel.PlateCount > 0 &&
                        multiPlateRunSreenSetModel[0].CurrentProtocolType == ProtocolType.HCPProtocol)
                    {
                        auditor.Write(Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("ImportHCPFromFileSystem"));
                    }
                    else
                    {
                        // The entry is the localized import text, a space, the current user's name
                        // and a period, followed by a space and the primed-by text when the first
                        // plate records who primed it.
                        System.Text.StringBuilder sb = new System.Text.StringBuilder(Agilent.AriaMx.Localization.LocalizationManager.ImportedExperimentInDatabase);
                        sb.AppendFormat(" {0}.", ExperimentService.CurrentUserDetails.UserName);
                        if (multiPlateRunSreenSetModel.PlateCount > 0 && !string.IsNullOrEmpty(multiPlateRunSreenSetModel[0].ExperimentInfo.Experiment.PrimedBy))
                        {
                            sb.AppendFormat(" ");
                            sb.AppendFormat("{0} {1}.", Agilent.AriaMx.Localization.LocalizationManager.PrimedByUser, multiPlateRunSreenSetModel[0].ExperimentInfo.Experiment.PrimedBy);
                        }
                        auditor.Write(sb.ToString());
                    }

                    auditor.ComposeExperimentAuditTrail(experimentInfo);
                    AuditTrailService.RemoveExperimentAuditor(uniqueid);

                }

                bool isSaved = false;
                KeyValuePair<bool, string> result = new KeyValuePair<bool, string>(false, "");
                // A background import saves on the calling thread with the extra flag set. A
                // failed save there returns false with an empty message, because result keeps its
                // default.
                if (isLoadedInBackground)
                {
                    isSaved = StorageManager.Save(multiPlateRunSreenSetModel, experimentInfo, user, true);
                }
                else
                {
                    // A foreground save runs on the UI dispatcher and fills in the
                    // UnableToSaveExperiment message when it fails.
                    Application.Current.Dispatcher.Invoke(delegate ()
                    {
                        isSaved = StorageManager.Save(multiPlateRunSreenSetModel, experimentInfo, user);
                        if (!isSaved)
                            result = new KeyValuePair<bool, string>(false, Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("UnableToSaveExperiment"));
                        return;
                    });
                }

                ExperimentService.ClosingExperimentKey = ExperimentService.SelectedExperimentKey;

                // The imported model is disposed whether or not the save succeeded.
                multiPlateRunSreenSetModel.Dispose();
                multiPlateRunSreenSetModel = null;

                if(isSaved)
                    return new KeyValuePair<bool, string>(true, "");
                else
                    return result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns true after clearing UseReplicates on every plate, but only when no plate's
        /// protocol has a replicate index and at least one plate has UseReplicates on. Example: two
        /// plates without replicate indexes where only plate 2 uses replicates: both are cleared
        /// and the result is true. No plates, or any plate with a replicate index, gives false with
        /// nothing changed.
        /// </summary>
        public bool ValidateReplicatesSetting(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            if (multiPlateRunScreenSetModel.PlateCount <= 0)
                return false;

            bool useReplicates = true, allPlateUseReplicates = true;
            for (int plateIndex = 0; plateIndex < multiPlateRunScreenSetModel.PlateCount; plateIndex++)
            {
                SinglePlateRunScreenSetModel singlePlateRunScreenSetModel = multiPlateRunScreenSetModel[plateIndex];
                // The flag stays true only while no plate has a replicate index.
                // allPlateUseReplicates stays true only while no plate has UseReplicates turned
                // on.
                useReplicates = useReplicates && !singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.HaveReplicateIndex;
                allPlateUseReplicates = allPlateUseReplicates && !singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            }

            // This reduces to: return false if some plate has a replicate index, or if no plate
            // uses replicates.
            if (!useReplicates || (useReplicates && allPlateUseReplicates == true))
            {
                return false;
            }
            
            // Fitting the loaded plates to their layout is no change of the user's: the experiment's
            // analysis settings keep the saved state they had.
            var analysisSettings = ExperimentService.GetUndoRedoManager(Key, AnalysisSettings.ANALYSIS_SETTINGS_KEY);
            // The flag is read before the loop and written back after it, so clearing replicates
            // below does not change the saved state.
            bool isChanged = analysisSettings.IsChanged;
            for (int plateIndex = 0; plateIndex < multiPlateRunScreenSetModel.PlateCount; plateIndex++)
            {
                SinglePlateRunScreenSetModel singlePlateRunScreenSetModel = multiPlateRunScreenSetModel[plateIndex];
                singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates = false;
                // Every plate is flagged, because the loop clears replicates on all plates rather
                // than only on those that had them on.
                singlePlateRunScreenSetModel.IsThresholdUpdatedOnLoad = true;
            }
            analysisSettings.IsChanged = isChanged;
            return true;
        }
    }
}
