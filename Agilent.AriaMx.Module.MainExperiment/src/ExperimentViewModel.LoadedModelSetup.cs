/*
 * Loads an experiment file into this view model and prepares its analysis state. LoadExperiment
 * checks that the file exists and loads it through StorageManager. In compliance mode it can stop
 * before anything changes; otherwise it releases the previous model, builds dye brushes on the UI
 * thread, and calls UpdateMultiPlateScreenSetupModel. That method clears the stored segment
 * selections, rebuilds them from the thermal profile's data-collecting intervals, fills melt
 * defaults, creates the plate analysis, clamps background cycles and computes results. It also
 * sets m_displayNoMeltAnalysisMessage, which LoadExperiment reads to show a message.
 * CheckExperimentSizeFromDatabase measures a database experiment by saving it to a temp file;
 * ResetTempExperimentMultiplate releases that temporary model.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Infrastructure;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Agilent.AriaMx.Model.Analysis.Results.Model;
using Agilent.AriaMx.Model;
using Agilent.AriaMx.Model.Analysis.Results;
using ApplicationConfigurations = Agilent.AriaMx.Infrastructure.ApplicationConfigurations;
using Agilent.AriaMx.Model.PlateRunData;

namespace Agilent.AriaMx.Module.MainExperiment
{

    /// <summary>
    /// Class representing a view model to view a experiment.
    /// </summary>
    public partial class ExperimentViewModel : NotificationObject
    {
        #region Methods
        /// <summary>
        /// Update the Single Plate Screen Set Model critera with ComputeThreshold in
        /// the experiment setup.
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">Multi Plate Run Screen model.</param>
        private void UpdateMultiPlateScreenSetupModel(ref MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, bool isLoadingMonitorRunFile, string instrumentDataFilename, ProtocolType type, bool isImportingInBackground = false)
        {
            try
            {
                // Cleared on every call so a message from an earlier load does not carry over;
                // LoadExperiment reads this flag after the method returns, and it is set again
                // only in the HRM-segment branch below.
                m_displayNoMeltAnalysisMessage = false;

                // The first plate's instrument data is replaced only when a monitor run file is
                // loaded with an instrument data file name and the load returns an object.
                if (isLoadingMonitorRunFile && !string.IsNullOrEmpty(instrumentDataFilename))
                {
                    object instrumentData = StorageManager.LoadInstrumentData(instrumentDataFilename);
                    if (instrumentData != null)
                    {
                        // The old instrument data is disposed before the reference is dropped, so
                        // its resources are released rather than left to the collector.
                        multiPlateRunScreenSetModel[0].PlateRunInstrumentData.Dispose();
                        multiPlateRunScreenSetModel[0].PlateRunInstrumentData = null;
                        multiPlateRunScreenSetModel[0].PlateRunInstrumentData = instrumentData as IPlateRunInstrumentData;
                    }
                }
                // This view model's Key is stamped on the set model and, unless the import runs in
                // the background, also on the first plate's instrument data.
                multiPlateRunScreenSetModel.ExperimentKey = Key;
                if (!isImportingInBackground)
                {
                    multiPlateRunScreenSetModel[0].PlateRunInstrumentData.ExperimentKey = Key;
                }

                // Delete any previously stored segment selected for analysis
                // Light Selection will remains the same. Use case for Multiple loads.
                multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, SegmentElement.PlateauOnly);
                // Each of the three element variants is reset with segment and element -1, so no
                // melt selection from the stored file survives; -1 is the same "unset" value that
                // UpdateAnalysisCriteriaSegment tests for.
                multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, SegmentElement.RampOnly);
                multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, SegmentElement.Both);

                // The amplification selection is cleared the same way, for all three element
                // variants, so the loop below starts from nothing.
                multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SetSegmentData(-1, -1, SegmentElement.RampOnly);
                multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SetSegmentData(-1, -1, SegmentElement.PlateauOnly);
                multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SetSegmentData(-1, -1, SegmentElement.Both);
                // if experiment type is HRM, determine if Post-Read HRM Setup was set, if so set it to previous value
                if (multiPlateRunScreenSetModel[0].OriginalProtocolType == ProtocolType.PostReadHighResolutionMelt)
                {
                    // SetExperimentType recomputes CurrentProtocolType. While that is still
                    // Post-Read HRM, calibrator wells are deselected and the type is evaluated
                    // again. The loop ends only once CurrentProtocolType is something other than
                    // PostReadHighResolutionMelt.
                    do
                    {
                        SetExperimentType(multiPlateRunScreenSetModel);

                        // if we are Post-Read HRM, we will force uncheck Calibrator wells.
                        if (multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.PostReadHighResolutionMelt)
                        {
                            // Calibrator wells are deselected first, then the type is recomputed
                            // so the loop condition sees the state after deselection.
                            DeselectSpecificWellTypes(multiPlateRunScreenSetModel[0], QpcrWellType.CALIBRATOR);
                            SetExperimentType(multiPlateRunScreenSetModel);
                        }
                    }
                    while (multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.PostReadHighResolutionMelt);
                }
                // The incoming value of type is replaced here; the current protocol type after the
                // HRM check is what selects the plate analysis further down.
                type = multiPlateRunScreenSetModel[0].CurrentProtocolType;

                if (multiPlateRunScreenSetModel != null && multiPlateRunScreenSetModel.AnalysisModel != null 
                    && multiPlateRunScreenSetModel.PlateCount > 0)
                {
                    // Note: When opening an experiment, the GUI will auto-check 
                    //       the First Segment and its first temperature segment 
                    //       data. This is just an initial default scenario.
                    for (int i = 0; i < multiPlateRunScreenSetModel.PlateCount; i++)
                    {
                        // Every plate's thermal profile is walked segment by segment; each
                        // data-collecting interval becomes a selected segment in that plate's
                        // analysis criteria.
                        int segmentCount = multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount;
                        for (int j = 0; j < segmentCount; j++)
                        {
                            var thermalProtocolSegment = multiPlateRunScreenSetModel[i].ThermalProfileSetupScreenModel.ThermalProfileProtocol[j];
                            // A melt (IntermittentRamp) segment stored with Resolution 0 gets a
                            // default: the HRM resolution when the plate's original protocol is
                            // HRM, otherwise the standard melt resolution.
                            if (thermalProtocolSegment.SegmentType == SegmentType.IntermittentRamp)
                            {
                                if (thermalProtocolSegment.Resolution == 0)
                                {
                                    thermalProtocolSegment.Resolution = multiPlateRunScreenSetModel[i].OriginalProtocolType ==
                                                                        ProtocolType.HRM
                                        ? ThermalProfileSetupScreenModel.DefaultHRMResolution
                                        : ThermalProfileSetupScreenModel.DefaultStandardMeltResolution;
                                }
                            }

                            if (thermalProtocolSegment.SegmentType == SegmentType.IntermittentRamp)
                            {
                                // A melt segment with SoakTime 0 gets the default melt soak time;
                                // non-zero values from the file are kept.
                                if (thermalProtocolSegment.SoakTime == 0)
                                {                                    
                                    thermalProtocolSegment.SoakTime = ThermalProfileSetupScreenModel.DefaultMeltSegmentSoakTime;
                                }
                            }

                            for (int intervalIndex = 0, intervalSize = thermalProtocolSegment.IntervalCount; 
                                intervalIndex < intervalSize; 
                                intervalIndex++)
                            {
                                IThermalProfileProtocolInterval interval = thermalProtocolSegment[intervalIndex];
                                // The comparison is on the exact runtime type, so only
                                // ThermalProfileProtocolRamp maps to RampOnly and only
                                // ThermalProfileProtocolPlateau to PlateauOnly; any other interval
                                // type stays Both.
                                SegmentElement segmentElement = SegmentElement.Both;
                                if (interval.GetType() == typeof(ThermalProfileProtocolRamp))
                                    segmentElement = SegmentElement.RampOnly;
                                if (interval.GetType() == typeof(ThermalProfileProtocolPlateau))
                                    segmentElement = SegmentElement.PlateauOnly;

                                // Only intervals with data collection enabled are turned into
                                // selections; others are skipped.
                                if(interval.IsCollectDataEnabled)
                                {
                                    if (thermalProtocolSegment.SegmentType == SegmentType.IntermittentRamp)
                                    {
                                        // For melt segments the element index is (intervalIndex +
                                        // 1) / 2 in integer division: intervals 0, 1, 2, 3 give 0,
                                        // 1, 1, 2.
                                        multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(j, ((intervalIndex + 1) / 2), segmentElement);
                                    }
                                    else if (thermalProtocolSegment.SegmentType == SegmentType.Normal)
                                    {
                                        // For normal segments the index is one lower: intervals 0,
                                        // 1, 2, 3 give -1, 0, 0, 1, so a data-collecting first
                                        // interval is passed as element -1.
                                        multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.SetSegmentData(j, ((intervalIndex + 1) /2 ) -1, segmentElement);
                                    }
                                }
                            }
                        }
                    }

                    // A conventional experiment with HRM segment should not do Melt analysis.
                    if (multiPlateRunScreenSetModel[0].OriginalProtocolType != ProtocolType.HRM 
                        && multiPlateRunScreenSetModel[0].OriginalProtocolType != ProtocolType.PostReadHighResolutionMelt
                        && multiPlateRunScreenSetModel[0].OriginalProtocolType != ProtocolType.NetworkTestRun
                        && multiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                    {
                        // A non-HRM, non-Post-Read-HRM, non-network-test experiment whose profile
                        // contains an HRM segment gets its HRM data markers unchecked, and the
                        // flag makes LoadExperiment tell the user that melt analysis is not done
                        // on those segments.
                        UncheckHRMDataMarker(multiPlateRunScreenSetModel[0]);
                        m_displayNoMeltAnalysisMessage = true;
                    }
                    else
                    {
                        // Otherwise melt analysis is explicitly enabled, overriding any ignore
                        // flag carried in the loaded criteria.
                        multiPlateRunScreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.IsIgnoreMeltAnalysis = false;
                    }
                    if (!multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData &&
                        multiPlateRunScreenSetModel.AnalysisModel.ChartSettings != null)
                    {
                        // Without instrument data there is nothing to chart, so existing chart
                        // settings are cleaned up when present.
                        multiPlateRunScreenSetModel.AnalysisModel.ChartSettings.CleanUpChartSettings();
                    }

                    // The replicate validation result is kept because it later turns off the
                    // end-point computation for the well results.
                    bool AutoSelectFAM = ValidateReplicatesSetting(multiPlateRunScreenSetModel);
                    // The plate analysis is chosen by the protocol type taken from the first plate
                    // above, and is built for the whole multi-plate model.
                    multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis =
                        PlateAnalysisGenerator.GetPlateAnalysis(type, multiPlateRunScreenSetModel);

                    // Results are computed only when an analysis exists, the first plate has data
                    // and the load is not a background import.
                    if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null 
                        && multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData 
                        && !isImportingInBackground)
                    {
                        //Check the both plate runs amplification cycle in list for 1st time
                        bool isAmplificationCycleChanged = false;
                        SinglePlateRunScreenSetModel firstPlateSetupScreenModel = multiPlateRunScreenSetModel[0];
                        IAnalysisCriteria firstPlateAnalysisCriteria = firstPlateSetupScreenModel.AnalysisScreenModel.AnalysisCriteria;
                        // Clamping runs only when the first plate has an amplification segment
                        // selected (number 0 or more).
                        if (firstPlateAnalysisCriteria.AmpSegmentNumber >= 0)
                        {
                            int plateCount = multiPlateRunScreenSetModel.PlateCount;
                            
                            // Int32.MaxValue marks that no usable cycle count has been found yet.
                            int amplificationCycles = Int32.MaxValue;
                            SinglePlateRunScreenSetModel targetModel;
                            IAnalysisCriteria targetAnalysisCriteria = null;
                            
                            // Finds the smallest requested cycle count of the selected
                            // amplification segment across all plates. Counts of 0 or less, or
                            // above MAX_AMPLIFICATION_CYCLE, are ignored; plates with 40 and 45
                            // cycles give 40.
                            for (var indexCount = 0; indexCount < plateCount; indexCount++)
                            {
                                targetModel = multiPlateRunScreenSetModel[indexCount];
                                targetAnalysisCriteria = targetModel.AnalysisScreenModel.AnalysisCriteria;
                                int segLoadFile = targetAnalysisCriteria.AmpSegmentNumber;
                                if (segLoadFile >= 0)
                                {
                                    // Check the amplification cycle value
                                    int cycles =
                                        targetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[segLoadFile].NumberOfCyclesRequested;

                                    if (cycles > 0 && cycles <= MAX_AMPLIFICATION_CYCLE && amplificationCycles > cycles)
                                    {
                                        amplificationCycles = cycles;
                                    }
                                    
                                }

                            }
                            
                            //Sync BackgroundThresholdStartCycle and BackgroundThresholdEndCycle with Start and End Amplification cycle
                            if (amplificationCycles != Int32.MaxValue)
                            {
                                // The first plate's background start and end cycles are lowered to
                                // that minimum when larger; with minimum 40, an end cycle of 45
                                // becomes 40 and a start of 3 stays 3. IsThresholdUpdatedOnLoad
                                // records that a change was made.
                                if (firstPlateAnalysisCriteria.BackgroundThresholdStartCycle > amplificationCycles)
                                {
                                    isAmplificationCycleChanged = true;
                                    firstPlateAnalysisCriteria.BackgroundThresholdStartCycle = amplificationCycles;
                                    firstPlateSetupScreenModel.IsThresholdUpdatedOnLoad = true;
                                }

                                if (firstPlateAnalysisCriteria.BackgroundThresholdEndCycle > amplificationCycles)
                                {
                                    isAmplificationCycleChanged = true;
                                    firstPlateAnalysisCriteria.BackgroundThresholdEndCycle = amplificationCycles;
                                    firstPlateSetupScreenModel.IsThresholdUpdatedOnLoad = true;
                                }

                                // Only after a change, and only with more than one plate, are the
                                // first plate's start and end cycles copied to each other plate
                                // that has an amplification segment, keeping all plates on the
                                // same window.
                                if (isAmplificationCycleChanged && plateCount > 1)
                                {
                                    for (var indexCount = 1; indexCount < plateCount; indexCount++)
                                    {
                                        targetModel = multiPlateRunScreenSetModel[indexCount];
                                        if (targetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber >= 0)
                                        {
                                            targetModel.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle =
                                                firstPlateAnalysisCriteria.BackgroundThresholdStartCycle;
                                            targetModel.AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle =
                                                firstPlateAnalysisCriteria.BackgroundThresholdEndCycle;
                                            targetModel.IsThresholdUpdatedOnLoad = true;
                                        }
                                    }
                                }
                            }

                        }

                        // The end-point result is computed only when no analysis term setting is
                        // applied, no cycle was clamped and replicate validation did not
                        // auto-select FAM; the well result is always recomputed with true as its
                        // first argument.
                        if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.WellAnalysisResult))
                        {
                            bool computeEndPointResult = !IsAnalysisTermSettingApplied && !isAmplificationCycleChanged && !AutoSelectFAM;
                            var res = multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult] as WellAnalysisResult;
                            res.ComputeAnalysisResult(true, computeEndPointResult);
                        }
                        // The melt curve result, when the analysis has one, is computed with its
                        // default arguments after the well result.
                        if (multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
                        {
                            multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult].ComputeAnalysisResult();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Both models' ScreenSettings are read through MeltCurveAnalysisSettingData wrappers. With
        /// copyWihtoutChecking set, the listed smoothing, normalization, peak and temperature range
        /// values go from source to target. Otherwise the charts are switched to auto limits if the
        /// caller's flag is already set or either temperature bound differs.
        /// </summary>
        private void UpdateMeltCurveSetting(MultiPlateRunScreenSetModel sourceModel, MultiPlateRunScreenSetModel targetModel, bool copyWihtoutChecking, ref bool autoScaleTemperatureRange)
        {
            var sourceMeltSetting = new MeltCurveAnalysisSettingData(sourceModel.AnalysisModel.ScreenSettings);
            var targetMeltSetting = new MeltCurveAnalysisSettingData(targetModel.AnalysisModel.ScreenSettings);
            if (copyWihtoutChecking)
            {
                targetMeltSetting.IsApplySmoothing = sourceMeltSetting.IsApplySmoothing;
                targetMeltSetting.SmoothingPoints = sourceMeltSetting.SmoothingPoints;
                targetMeltSetting.Normalization = sourceMeltSetting.Normalization;
                targetMeltSetting.IsMinPeakHeightEnabled = sourceMeltSetting.IsMinPeakHeightEnabled;
                targetMeltSetting.MaxNumberOfTmProducts = sourceMeltSetting.MaxNumberOfTmProducts;
                targetMeltSetting.MinPeakHeight = sourceMeltSetting.MinPeakHeight;
                targetMeltSetting.MinPeakHeightMinusRn = sourceMeltSetting.MinPeakHeightMinusRn;
                targetMeltSetting.MinTempRangeValue = sourceMeltSetting.MinTempRangeValue;
                targetMeltSetting.MaxTempRangeValue = sourceMeltSetting.MaxTempRangeValue;
            }
            else if (autoScaleTemperatureRange || 
                     targetMeltSetting.MinTempRangeValue != sourceMeltSetting.MinTempRangeValue ||
                     targetMeltSetting.MaxTempRangeValue != sourceMeltSetting.MaxTempRangeValue)
            {
                for (int i = 0; i < targetModel.PlateCount; i++)
                {
                    // Each plate's melt curve chart in well data mode is keyed by its index as a
                    // string ("0", "1", ...); its first axis is set to automatic limits.
                    targetModel.AnalysisModel.ChartSettings.GetChartSetting(AnalysisMode.WellData, i.ToString(),
                                                                            ChartSettingKey.MeltCurve).AxisSettings[0
                        ].IsAutoLimit = true;
                }
                // The flag is passed by reference and only ever set to true here, so once one call
                // sets it, later calls sharing the same variable also set auto limits.
                autoScaleTemperatureRange = true;
            }
        }

        /// <summary>
        /// Update the Selected Melt Segment by User in the Novel Loading
        /// </summary>
        /// <param name="singlePlateRunScreenSetModel">Single Plate Run Screen model.</param>
        private void UpdateAnalysisCriteriaSegment(SinglePlateRunScreenSetModel singlePlateRunScreenSetModel)
        {
            // The amplification and melt segment numbers and element numbers are captured as read
            // from the file before any defaults change the profile.
            int ampSegCavalueFromLoadFile = singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber;
            int meltSegCavalueFromLoadFile = singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentNumber;
            int ampSegElementNumberFromLoadFile = singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentElementNumber;
            int meltSegElementNumberFromLoadFile = singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentElementNumber;

            int segmentCount = singlePlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount;
            for (int i = 0; i < segmentCount; i++)
            {
                var thermalProtocolSegment = singlePlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[i];
                // The same resolution and soak time defaults as in
                // UpdateMultiPlateScreenSetupModel are applied to every melt segment.
                if (thermalProtocolSegment.SegmentType == SegmentType.IntermittentRamp)
                {
                    if (thermalProtocolSegment.Resolution == 0)
                    {
                        thermalProtocolSegment.Resolution = singlePlateRunScreenSetModel.OriginalProtocolType ==
                                                            ProtocolType.HRM
                            ? ThermalProfileSetupScreenModel.DefaultHRMResolution
                            : ThermalProfileSetupScreenModel.DefaultStandardMeltResolution;
                    }
                }

                if (thermalProtocolSegment.SegmentType == SegmentType.IntermittentRamp)
                {
                    if (thermalProtocolSegment.SoakTime == 0)
                    {
                        thermalProtocolSegment.SoakTime = ThermalProfileSetupScreenModel.DefaultMeltSegmentSoakTime;
                    }
                }
            }

            // Selections are re-derived when either stored segment number is -1 (unset) or points
            // past the last segment; with 3 segments a stored melt segment of 3 is out of range
            // and triggers the loop.
            if (ampSegCavalueFromLoadFile == -1 || meltSegCavalueFromLoadFile == -1 ||
                (ampSegCavalueFromLoadFile >= 0 && ampSegCavalueFromLoadFile >= segmentCount) ||
                (meltSegCavalueFromLoadFile >= 0 && meltSegCavalueFromLoadFile >= segmentCount))
            {
                for (int i = 0; i < segmentCount; i++)
                {
                    var thermalProtocolSegment = singlePlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[i];

                    for (int intervalIndex = 0, intervalSize = thermalProtocolSegment.IntervalCount;
                        intervalIndex < intervalSize;
                        intervalIndex++)
                    {
                        IThermalProfileProtocolInterval interval = thermalProtocolSegment[intervalIndex];
                        SegmentElement segmentElement = SegmentElement.Both;
                        if (interval.GetType() == typeof(ThermalProfileProtocolRamp))
                            segmentElement = SegmentElement.RampOnly;
                        if (interval.GetType() == typeof(ThermalProfileProtocolPlateau))
                            segmentElement = SegmentElement.PlateauOnly;

                        // Unlike UpdateMultiPlateScreenSetupModel, intervals are not filtered by
                        // IsCollectDataEnabled here, and the melt element index is intervalIndex
                        // itself. A melt selection is written when none was stored, or when the
                        // stored segment and element carry no RampOnly data marker.
                        if (thermalProtocolSegment.SegmentType == SegmentType.IntermittentRamp)
                        {
                            if (meltSegCavalueFromLoadFile == -1)
                                singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(i, intervalIndex, segmentElement);
                            else if (meltSegCavalueFromLoadFile >= 0 &&
                                     !singlePlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.HasDataMarker(meltSegCavalueFromLoadFile, meltSegElementNumberFromLoadFile, SegmentElement.RampOnly))
                                singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(i, intervalIndex, segmentElement);
                        }
                        else if (thermalProtocolSegment.SegmentType == SegmentType.Normal)
                        {
                            // Amplification selections use ((intervalIndex + 1) / 2) - 1, as in
                            // UpdateMultiPlateScreenSetupModel, and are written when none was
                            // stored or when the stored segment and element have no PlateauOnly
                            // data marker.
                            if (ampSegCavalueFromLoadFile == -1)
                                singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(i, ((intervalIndex + 1) / 2) - 1, segmentElement);
                            else if (ampSegCavalueFromLoadFile >= 0 &&
                                     !singlePlateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.HasDataMarker(ampSegCavalueFromLoadFile, ampSegElementNumberFromLoadFile, SegmentElement.PlateauOnly))
                                singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.SetSegmentData(i, ((intervalIndex + 1) / 2) - 1, segmentElement);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns false when the file is missing, when the compliance check refuses the load, or
        /// when the loaded object is not a MultiPlateRunScreenSetModel. It returns true once the
        /// new model is prepared, registered under Key and audited.
        /// </summary>
        public bool LoadExperiment(string fileName, bool isTemplate, bool isLoadingMonitorRunFile, string instrumentDataFilename, bool stopPostRunexperimentLoading)
        {
            StorageOption storageOption = StorageOption.Experiment;
            // Placeholder only; UpdateMultiPlateScreenSetupModel replaces it with the first
            // plate's current protocol type.
            ProtocolType type = ProtocolType.Unknown;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                // Dispatcher.Invoke is synchronous, so the error box is shown on the UI thread
                // before false is returned.
                Application.Current.Dispatcher.Invoke(
                    new System.Action(
                        () => ShowMessageBoxFunc(LocalizationManager.FileCannotBeFound, LocalizationManager.OpenExperiment, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error)),
                    DispatcherPriority.Normal, null);

                return false;
            }

            var fileInfo = new FileInfo(fileName);
            // Recorded for this load; CheckExperimentSizeFromDatabase sets the same field for
            // database experiments and ResetTempExperimentMultiplate sets it back to 0.
            m_experimentFileSize = fileInfo.Length;

            if (isTemplate)
            {
                storageOption = StorageOption.Template;
            }
            var experiment = StorageManager.Load(fileName, storageOption, !isLoadingMonitorRunFile, true);

            #region FOR CHECKSUM VALIDATION
            // Checked before the current model is touched, so a refused load in compliance mode
            // leaves the open experiment as it was; templates skip this check.
            if (storageOption == StorageOption.Experiment && ApplicationConfigurations.InComplianceMode &&
                ShouldPostRunExperimentLoaded(experiment as MultiPlateRunScreenSetModel, stopPostRunexperimentLoading))
            {
                return false;
            }
            #endregion

            // Before the old model is replaced, the closing key is set and the unsubscribe event
            // is published synchronously on the UI thread with this Key, so handlers detach before
            // disposal.
            if (m_multiPlateRunSreenSetModel != null)
            {
                ExperimentService.ClosingExperimentKey = Key;

                Application.Current.Dispatcher.Invoke(new System.Action(() => m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Publish(Key)));

                // file conversion fix: dispose object AFTER changing the experiment key!
                m_multiPlateRunSreenSetModel.Dispose();

                // The changes of the old model go with it: the loaded file starts unchanged.
                ClearUndoRedoManagers();
            }
            
            // The as cast yields null when the stored object has another type; that case ends the
            // load with false below.
            m_multiPlateRunSreenSetModel = experiment as MultiPlateRunScreenSetModel;
            CheckAndInstanceIAnalysis(m_multiPlateRunSreenSetModel);

			//default imported experiment don't have it yet.
			if (m_multiPlateRunSreenSetModel == null)
            {
                return false;
            }

            // The brushes are created on the dispatcher thread, because WPF brushes belong to the
            // thread that creates them. Each dye's colour string, where it has one, has to be parseable
            // by ColorConverter.
            Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    int count = m_multiPlateRunSreenSetModel.PlateCount;
                    for (int i = 0; i < count; i++)
                    {
                        int dyeCount = m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Count;
                        for (int oPathIndex = 0; oPathIndex < dyeCount; oPathIndex++)
                        {
                            // Entries that are null or have no colour string keep whatever brush
                            // they already have.
                            if (m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[oPathIndex] == null || string.IsNullOrEmpty(m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[oPathIndex].DyeBrushString)) continue;
                            string dyeBrushString = m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[oPathIndex].DyeBrushString;
                            m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[oPathIndex].DyeBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(dyeBrushString));
                        }
                    }
                }));

            // Runs with isImportingInBackground false, so the instrument data gets this Key and
            // results are computed when data is present.
            UpdateMultiPlateScreenSetupModel(ref m_multiPlateRunSreenSetModel, isLoadingMonitorRunFile, instrumentDataFilename, type);

            // Any model already registered under this Key is removed first, so the container holds
            // the new model rather than the one just disposed.
            if (ExperimentsContainers.GetExperiment(Key) != null)
            {
                ExperimentsContainers.RemoveExperiment(Key);
            }
            ExperimentsContainers.AddNewExperiment(Key, m_multiPlateRunSreenSetModel);
            // The auditor is created only after the new model is registered under Key.
            CreateExperimentAuditor();

            // The message is only for experiments, not templates, and depends on the flag set
            // during UpdateMultiPlateScreenSetupModel.
            if(!isTemplate&&m_displayNoMeltAnalysisMessage==true)
            {
                Application.Current.Dispatcher.Invoke(new Action(
                                                                 () =>
                                                                 {
                                                                     var message = new StringBuilder();
                                                                     // The localized text gets the original experiment
                                                                     // type's display name, then a blank line and the
                                                                     // hint on converting the experiment for HRM
                                                                     // analysis.
                                                                     message.AppendFormat(
                                                                         LocalizationManager.NoMeltAnalysisOnHRMSegmentsInNoneHRMExperimentType,
                                                                         CurrentExperimentType(
                                                                             m_multiPlateRunSreenSetModel[0].
                                                                                         OriginalProtocolType, true));
                                                                     message.AppendLine();
                                                                     message.AppendLine();
                                                                     message.Append(LocalizationManager.ConvertExperimentForHRMAnalysis);
                                                                     ShowMessageBoxFunc(
                                                                         message.ToString(),
                                                                         LocalizationManager.Title, 
                                                                         MessageBoxCustomButton.OK, 
                                                                         MessageBoxCustomIcon.Information);
                                                                 }),
                                                      DispatcherPriority.Normal, null);
            }
            
            return true;
        }
        #endregion

        /// <summary>
        /// Reports through ExperimentError, reset to None first, and m_experimentFileSize. The
        /// loaded model stays in m_tempLoadedMultiPlateModel, with m_isExperimentLoaded, until
        /// ResetTempExperimentMultiplate releases it.
        /// </summary>
        public void CheckExperimentSizeFromDatabase(ComplianceExperimentInfo experimentDetails)
        {
            ExperimentError = ExperimentError.None;

            if (experimentDetails == null)
            {
                LogErrorMessage("experimentDetails cannot be null", CHECK_EXPERIMENT_SIZE_FROM_DATABASE);
                ExperimentError = ExperimentError.NullObject;
                return;
            }

            // Template loads return here with ExperimentError None and the size unchanged.
            if (!string.IsNullOrEmpty(TemplateId))
            {
                return;
            }

            object dbExperimentDetails = experimentDetails;
	        // The details object is passed by reference as object, and the loaded model is written
	        // into the temporary field, not the view model's main model.
	        m_isExperimentLoaded = StorageManager.Load(experimentDetails.ExperimentId, 
				ref dbExperimentDetails,
 				ref m_tempLoadedMultiPlateModel, 
				ExperimentService.CurrentUserDetails, 
				true, 
				true);

            if(!m_isExperimentLoaded)
            {
                LogErrorMessage("m_isExperimentLoaded returned false", CHECK_EXPERIMENT_SIZE_FROM_DATABASE);
                ExperimentError = ExperimentError.ReturnFalseFlag;
                return;
            }

            if(m_tempLoadedMultiPlateModel == null)
            {
                LogErrorMessage("m_tempLoadedMultiPlateModel cannot be null", CHECK_EXPERIMENT_SIZE_FROM_DATABASE);
                ExperimentError = ExperimentError.NullObject;
                return;
            }

            // The temp file path is <temp folder>/<Title>/<process id>/<first plate
            // name><experiment extension>; the process id keeps concurrently running instances
            // apart.
            string processId = Process.GetCurrentProcess().Id.ToString();
            string tempDatabaseExpFolderPath = Path.Combine(Path.GetTempPath(), LocalizationManager.Title, processId,
                                                     String.Concat((m_tempLoadedMultiPlateModel as MultiPlateRunScreenSetModel)[0].Name,
                                                                   StorageData.EXPERIMENT_EXT));


            if (!string.IsNullOrEmpty(tempDatabaseExpFolderPath))
            {
                try
                {
                    // A failed save is logged and rethrown, leaving ExperimentError at None.
                    StorageManager.Save(m_tempLoadedMultiPlateModel, tempDatabaseExpFolderPath, StorageOption.Experiment, -1, false);
                }
                catch(Exception exc)
                {
                    LogErrorMessage(exc.ToString(), CHECK_EXPERIMENT_SIZE_FROM_DATABASE);
                    throw;
                }

                if (File.Exists(tempDatabaseExpFolderPath))
                {
                    FileInfo fileInfo = new FileInfo(tempDatabaseExpFolderPath);
                    // The size of the freshly saved file stands in for the experiment's file size.
                    m_experimentFileSize = fileInfo.Length;
                }
                else
                {
                    LogErrorMessage(string.Format("{0} does not exist", tempDatabaseExpFolderPath), CHECK_EXPERIMENT_SIZE_FROM_DATABASE);
                    ExperimentError = ExperimentError.FileDoesNotExist;
                    return;
                }

                // Reached only after a successful save and size read; the missing-file branch
                // returns before this call.
                StorageManager.CleanUp();
            }
            else
            {
                LogErrorMessage("tempDatabaseExpFolderPath cannot be null", CHECK_EXPERIMENT_SIZE_FROM_DATABASE);
                ExperimentError = ExperimentError.NullObject;
            }
        }

        private void LogErrorMessage(string errorLogMessage, string errorMethodName)
        {
            Logger.LogToTemp(string.Format("{0} - {1}: {2}", EXPERIMENT_VIEW_MODEL_CS, errorMethodName, errorLogMessage));
        }

        public void ResetTempExperimentMultiplate()
        {
            // Same order as in LoadExperiment: the closing key is set before the temporary model
            // is disposed. Call this after CheckExperimentSizeFromDatabase has loaded a
            // MultiPlateRunScreenSetModel into m_tempLoadedMultiPlateModel.
            ExperimentService.ClosingExperimentKey = Key;
            (m_tempLoadedMultiPlateModel as MultiPlateRunScreenSetModel).Dispose();
            // The fields are cleared so the next size check starts with no model, size 0 and the
            // loaded flag off.
            m_tempLoadedMultiPlateModel = null;
            m_experimentFileSize = 0;
            m_isExperimentLoaded = false;
        }
    }
}
