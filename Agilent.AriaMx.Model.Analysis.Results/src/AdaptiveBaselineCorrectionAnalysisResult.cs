using System;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Math.Qpcr;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using System.Collections.Generic;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public partial class AdaptiveBaselineCorrectionAnalysisResult : IAnalysisErrorHandler
    {
        /// <summary>
        /// Set per plate in ComputeAnalysisResult, so a single instance analyses one plate at a
        /// time.
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        /// <summary>
        /// Holds the derivative helpers built while finding end cycles. ValidateEndCycles reads
        /// them back for the same plate, well and path.
        /// </summary>
        private readonly PlateDataSet<DerivativeHelper> r_derivatives;
        private IPlateRunScreenSetModel m_singlePlateRunScreenSetModel;
        private IPlateProtocolModel m_plateProtocolModel; 
        private IAnalysisCriteria m_analysisCriteria;
        private Plate<OpticalPathList<IAnalysisCriteriaBaselineCorrectionData>> m_baselineCorrectionData;
        private WellAnalysisResultDataCollection m_wellAnalysisResultDataCollection;
        private string[] m_displayTargets;
        private int m_plateIndex;
        /// <summary>
        /// Wells and paths of the current plate that have result data. It is rebuilt at the start
        /// of each analysis, and every later step iterates only this list.
        /// </summary>
        private List<WellAnalysisResultData> m_validWellAnaysisResultData;
        /// <summary>
        /// These three defaults apply only when the setting is absent. The constructor overwrites
        /// them from configuration, and a value that does not parse leaves 0, because int.TryParse
        /// sets its out argument to 0 on failure.
        /// </summary>
        private readonly int r_minStartEndCycleDistance = 3;
        private readonly int r_sigmaThreshold = 3;
        private readonly int r_localThresholdConstant = 20;

        /// <summary>
        /// Reads the three baseline tuning settings once. Later changes to the configuration are
        /// not seen by an existing instance.
        /// </summary>
        public AdaptiveBaselineCorrectionAnalysisResult(MultiPlateRunScreenSetModel multiPlateRunScreenModel)
        {
            //Assume that the MinStartEndCycleDistance setting in the app.config will be 3 if it is not specified.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MinStartEndCycleDistance") ?? "3",
                         out r_minStartEndCycleDistance);


            //Assume that the BaselineSigmaThreshold setting in the app.config will be 3 if it is not specified.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("BaselineSigmaThreshold") ?? "3",
                         out r_sigmaThreshold);

            //Assume that the BaselineLocalThresholdConstant setting in the app.config will be 20 if it is not specified.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("BaselineLocalThresholdConstant") ?? "20",
                         out r_localThresholdConstant);

            m_validWellAnaysisResultData = new List<WellAnalysisResultData>();
            r_derivatives = new PlateDataSet<DerivativeHelper>();
            m_multiPlateRunScreenSetModel = multiPlateRunScreenModel;
        }


        /// <summary>
        /// Computes the Adaptive End Cycle of the Baseline for each well path based on signal derivatives
        /// </summary>
        public void ComputeAnalysisResult(int plateIndex, WellAnalysisResultDataCollection wellAnalysisResultDataCollection)
        {
            // The finally block stops error logging even when a step throws or the method returns
            // early.
            try
            {
                // Errors raised while logging is active go to OnErrorOccured on this instance.
                ErrorManager.StartLogging(this);
                m_plateIndex = plateIndex;
                m_singlePlateRunScreenSetModel = m_multiPlateRunScreenSetModel[plateIndex];
                m_plateProtocolModel = m_singlePlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                m_displayTargets = m_singlePlateRunScreenSetModel.PlateSetupScreenModel.GetDisplayTargets();
                m_analysisCriteria = m_singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;
                var ampSegmentNumber = m_analysisCriteria.AmpSegmentNumber;
                var ampSegmentElementNumber = m_analysisCriteria.AmpSegmentElementNumber;

                var segmentList = m_singlePlateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList;

                // Without data for the amplification segment and element there is nothing to
                // analyse. The method returns before any baseline data is touched.
                if (!(segmentList.ContainsKey(ampSegmentNumber)) ||
                    (!(segmentList[ampSegmentNumber].SegmentElementData.ContainsKey(ampSegmentElementNumber))))
                    return;

                m_wellAnalysisResultDataCollection = wellAnalysisResultDataCollection;
                m_baselineCorrectionData = m_analysisCriteria.BaselineCorrectionData;

                // The order of these steps matters. End cycles must exist before the noise
                // estimate, which fits up to each end cycle. Validation needs that estimate and
                // the derivative helpers stored while computing end cycles. The replicate and
                // distance adjustments run last so they act on the final end cycles.
                ExtractValidWellAnalysisResultData();
                ComputeAdaptiveEndCycle();
                var meanStandardDeviations = GetMeanStandardDeviationByTargets();
                ValidateEndCycles(meanStandardDeviations);
                ComputeAdaptiveStartCycle(meanStandardDeviations);

                AdjustBaselineEndingCycleByReplicate();
                // This runs after the replicate adjustment, so any end cycle replaced there still
                // keeps the minimum distance from the start cycle.
                AdjustAdaptiveBaselineStartCycleToEndCycle();
            }
            finally
            {
                ErrorManager.StopLogging(this);
            }
        }

        /// <summary>
        /// Returns a dictionary with key as dye name and value as the mean of the sample standard deviation
        /// </summary>
        private Dictionary<string, double> GetMeanStandardDeviationByTargets()
        {
            IDoubleVector fluorescenceValues;
            var testTargetData = new Dictionary<string, DoubleVector>();
            var meanstandardDeviationByTargets = new Dictionary<string, double>();

            // Every display target gets an entry, so dyes with no wells still get a mean, taken
            // over an empty vector.
            foreach (var dyeName in m_displayTargets)
            {
                testTargetData.Add(dyeName, new DoubleVector());
            }

            foreach (var resultData in m_validWellAnaysisResultData)
            {
                int wellIndex = resultData.WellIndex;
                int pathIndex = resultData.PathIndex;

                fluorescenceValues = resultData.Data;

                // Paths with no baseline data or no assigned dye add nothing to the noise
                // estimate.
                if (m_baselineCorrectionData[wellIndex][pathIndex] == null ||
                    m_plateProtocolModel[wellIndex][pathIndex].AssignedDyeName == null)
                    continue;

                var dyeName = m_plateProtocolModel[wellIndex][pathIndex].AssignedDyeName;

                // This is a straight-line fit over at most the 8 cycles before the end cycle. The
                // +1 makes the end cycle itself part of the fit window. For example, with an end
                // cycle of 14, cycles 7 to 14 are fitted.
                var standardDeviationError = CalculateAverageStandardDeviationErrorAroundPredictedCurve(fluorescenceValues, 1, 8, m_baselineCorrectionData[wellIndex][pathIndex].AdaptiveEndCycle + 1);

                // This assumes every assigned dye is also a display target; any other dye would be
                // missing from the dictionary.
                testTargetData[dyeName].Add(standardDeviationError);
            }

            foreach (var dye in testTargetData.Keys)
            {
                meanstandardDeviationByTargets.Add(dye, testTargetData[dye].GetMean());
            }

            return meanstandardDeviationByTargets;
        }

        private void ExtractValidWellAnalysisResultData()
        {
            m_validWellAnaysisResultData.Clear();
            WellAnalysisResultData wellAnalysisResultData;
            for (int wellIndex = 0; wellIndex < m_baselineCorrectionData.ElementCount; wellIndex++)
            {
                for (int pathIndex = 0; pathIndex < m_baselineCorrectionData[wellIndex].OpticalPathCount; pathIndex++)
                {
                    // A null entry means this well and path have no results, so it is left out of
                    // every later step.
                    wellAnalysisResultData = m_wellAnalysisResultDataCollection[m_plateIndex, wellIndex, pathIndex];
                    if (wellAnalysisResultData != null)
                    {
                        m_validWellAnaysisResultData.Add(wellAnalysisResultData);
                    }
                }
            }
        }

        /// <summary>
        /// Calculate the Adaptive End Cycle for all the valid wells if there exist one
        /// </summary>
        private void ComputeAdaptiveEndCycle()
        {
            for (int wellIndexCounter = 0; wellIndexCounter < m_validWellAnaysisResultData.Count;
                 wellIndexCounter++)
            {
                int wellIndex = m_validWellAnaysisResultData[wellIndexCounter].WellIndex;
                int pathIndex = m_validWellAnaysisResultData[wellIndexCounter].PathIndex;

                var fluorescenceValues = m_validWellAnaysisResultData[wellIndexCounter].Data;

                // Only paths with data get a derivative helper. ValidateEndCycles reads the helper
                // back for each listed path that has data.
                if (m_baselineCorrectionData[wellIndex][pathIndex] != null && fluorescenceValues != null && fluorescenceValues.Length > 0)
                {
                    DerivativeHelper helper = FluorescenceCalculator.GetDerivativeHelper(fluorescenceValues);
                    r_derivatives[m_plateIndex, wellIndex, pathIndex] = helper;

                    //Set the error paramater that will be used when logging error messages
                    ErrorManager.SetErrorParameters(ErrorType.AdaptiveEndCycleFound,
                                                    new WellPathErrorParam(m_plateIndex, wellIndex, pathIndex));

                    m_baselineCorrectionData[wellIndex][pathIndex].AdaptiveEndCycle =
                        FluorescenceCalculator.ComputeAdaptiveEndCycle(fluorescenceValues, helper);
                }
            }
        }

        private void ValidateEndCycles(Dictionary<string, double> meanStandardDeviationByTargets)
        {
            IDoubleVector fluorescenceValues;

            foreach (var resultData in m_validWellAnaysisResultData)
            {
                int wellIndex = resultData.WellIndex;
                int pathIndex = resultData.PathIndex;
                fluorescenceValues = resultData.Data;

                // Empty traces have no end cycle to validate.
                if (fluorescenceValues.Length == 0)
                    continue;

                var dyeName = m_plateProtocolModel[wellIndex][pathIndex].AssignedDyeName;

                if (dyeName == null)
                    continue;

                var lastCycle = fluorescenceValues.Length - 1;

                // An end cycle already at the last cycle cannot be pushed further, so there is
                // nothing to check.
                if (m_baselineCorrectionData[wellIndex][pathIndex].AdaptiveEndCycle == lastCycle)
                    continue;

                //the end cycle search doesn't have enough information to correctly identify an end cycle
                if (fluorescenceValues.Length < FluorescenceCalculator.MINIMUM_FLUORESCENCE_POINTS)
                    break;

                DerivativeHelper helper = r_derivatives[m_plateIndex, wellIndex, pathIndex];
                helper.CalculateMaxMinDerivatives();
                // The rise from the steepest curvature to the steepest slope is the size of the
                // amplification signal.
                var cycleAmplitude = fluorescenceValues[helper.MaxFirstDerivativeCycle] - fluorescenceValues[helper.MinSecondDerivativeCycle];
                var meanSigmaEndCycleCalc = meanStandardDeviationByTargets[dyeName] * r_localThresholdConstant;

                // The end cycle is kept when the signal rises clearly above the dye's noise. For
                // example, with a mean noise of 0.5 and a constant of 20, an amplitude of 10 or
                // more keeps it. Anything smaller is treated as no amplification, and the baseline
                // runs to the last cycle.
                if (!(meanSigmaEndCycleCalc > cycleAmplitude))
                    continue;

                //Update the end cycle as well when it matches the adaptive end cycle
                //and does not come from an analysis template.
                bool updateTemplate = m_baselineCorrectionData[wellIndex][pathIndex].AdaptiveEndCycle == m_baselineCorrectionData[wellIndex][pathIndex].EndCycle &&
                                        !m_baselineCorrectionData[wellIndex][pathIndex].IsFromAnalysisTemplate;

                m_baselineCorrectionData[wellIndex][pathIndex].AdaptiveEndCycle = lastCycle;

                if (updateTemplate)
                {
                    m_baselineCorrectionData[wellIndex][pathIndex].EndCycle = lastCycle;
                }
            }
        }

        /// <summary>
        /// Calculate the Adaptive Start Cycle of every valid well path from its adaptive end cycle
        /// and the mean noise of its dye.
        /// </summary>
        /// <param name="meanStandardDeviationByTargets">The mean standard deviation by dye name</param>
        private void ComputeAdaptiveStartCycle(Dictionary<string, double> meanStandardDeviationByTargets)
        {
            foreach (var resultData in m_validWellAnaysisResultData)
            {
                int wellIndex = resultData.WellIndex;
                int pathIndex = resultData.PathIndex;
                var fluorescenceValues = resultData.Data;
                var dyeName = m_plateProtocolModel[wellIndex][pathIndex].AssignedDyeName;

                if (m_baselineCorrectionData[wellIndex][pathIndex] == null || fluorescenceValues == null ||
                    fluorescenceValues.Length == 0 || dyeName == null)
                    continue;

                ErrorManager.SetErrorParameters(ErrorType.AnalysisInvalid,
                                                new WellPathErrorParam(m_plateIndex, wellIndex, pathIndex));
                m_baselineCorrectionData[wellIndex][pathIndex].AdaptiveStartCycle =
                    FluorescenceCalculator.ComputeAdaptiveStartCycle(fluorescenceValues,
                        m_baselineCorrectionData[wellIndex][pathIndex].AdaptiveEndCycle,
                        meanStandardDeviationByTargets[dyeName]);
            }
        }

        private void AdjustAdaptiveBaselineStartCycleToEndCycle()
        {
            IAnalysisCriteriaBaselineCorrectionData analysisCriteria;
            int fluorescenceLength, distance, wellIndex, pathIndex;

            foreach (var resultData in m_validWellAnaysisResultData)
            {
                wellIndex = resultData.WellIndex;
                pathIndex = resultData.PathIndex;
                fluorescenceLength = resultData.Data.Length;
                analysisCriteria = m_baselineCorrectionData[wellIndex][pathIndex];
                // Both distance rules keep the start cycle strictly before the end cycle.
                distance = analysisCriteria.AdaptiveEndCycle - analysisCriteria.AdaptiveStartCycle;

                //when the distance between the start and end cycle is 0
                if (distance == 0)
                {
                    //if the end cycle is before the last cycle
                    if (analysisCriteria.AdaptiveEndCycle < fluorescenceLength - 1)
                    {
                        //move the end cycle to the last cycle
                        analysisCriteria.AdaptiveEndCycle = fluorescenceLength - 1;
                    }
                    //if the end cycle is the last cycle
                    else
                    {
                        //use the first cycle as the start cycle
                        analysisCriteria.AdaptiveStartCycle = 0;
                    }
                }
                //when the distance is less than the minimum distance
                else if (distance < r_minStartEndCycleDistance)
                {
                    //if the end cycle is high enough
                    if (analysisCriteria.AdaptiveEndCycle >= r_minStartEndCycleDistance)
                    {
                        //set the start cycle the minimum distance before the end cycle
                        analysisCriteria.AdaptiveStartCycle = analysisCriteria.AdaptiveEndCycle - r_minStartEndCycleDistance;
                    }
                    //if the end cycle is less than the distance
                    else
                    {
                        //use all the cycles from 0 to the end cycle
                        analysisCriteria.AdaptiveStartCycle = 0;

                        //if the count is at least the distance then use the minimum distance
                        //for the end cycle
                        if (fluorescenceLength >= r_minStartEndCycleDistance)
                        {
                            // This sets an absolute cycle index of the minimum distance, not an
                            // offset from the start.
                            analysisCriteria.AdaptiveEndCycle = r_minStartEndCycleDistance;
                        }
                    }
                }
            }
        }

        private void AdjustBaselineEndingCycleByReplicate()
        {
            ReplicateInfo info = m_plateProtocolModel.GetReplicateInfo();

            foreach (int index in info.ReplicateIndexes)
            {
                // -1 marks wells that belong to no replicate group.
                if (index == -1)
                {
                    continue;
                }

                int wellsInReplicateCount = info[index].Length;

                // A single well has no replicates to compare against.
                if (wellsInReplicateCount == 1) //this well is not replicate
                {
                    //nothing to be done in this case.
                    continue;
                }

                //collecting equipvalent targets from same well replicates
                //initialize the dictionary to contain all the targets encountered in this plate
                var testTargetData = new Dictionary<string, DoubleVector>();
                // Each replicate group starts with an empty vector per display target, so values
                // never mix between groups.
                foreach (var dyeName in m_displayTargets)
                {
                    testTargetData.Add(dyeName, new DoubleVector());
                }

                for (int i = 0; i < wellsInReplicateCount; i++)
                {
                    var wellIndex = info[index][i];
                    // This assumes every path of a replicate well has baseline data; a null entry
                    // would throw here.
                    for (int path = 0; path < m_baselineCorrectionData[wellIndex].OpticalPathCount; path++)
                    {
                        int endCycle = m_baselineCorrectionData[wellIndex][path].AdaptiveEndCycle;
                        var dyeName = m_plateProtocolModel[wellIndex][path].AssignedDyeName;
                        if (!String.IsNullOrEmpty(dyeName))
                        {
                            testTargetData[dyeName].Add(endCycle);
                        }
                    }
                }

                //copy the data because removed the outliers will effect the calculation for mean and standard deviation
                var copyTestTargetData = new Dictionary<string, DoubleVector>();
                // The statistics below come from this untouched copy. The trimmed set is used only
                // to pick the replacement value.
                foreach (var dyeName in testTargetData.Keys)
                {
                    var ds = new DoubleVector();
                    ds.Data.AddRange(testTargetData[dyeName].Data);
                    copyTestTargetData.Add(dyeName, ds);
                }

                //removing the outliers
                RemoveOutliers(testTargetData);

                //adjusting the adaptive end cycle values to the ones inside r_sigmaThreshold
                for (int i = 0; i < wellsInReplicateCount; i++)
                {
                    var wellIndex = info[index][i];
                    for (int path = 0; path < m_baselineCorrectionData[wellIndex].OpticalPathCount; path++)
                    {
                        var dyeName = m_plateProtocolModel[wellIndex][path].AssignedDyeName;

                        if (String.IsNullOrEmpty(dyeName)) continue;

                        // The replacement is the smallest end cycle that survived outlier removal.
                        var adaptiveEndCycle = (int) testTargetData[dyeName].GetMin();
                        var currentEndCycle = m_baselineCorrectionData[wellIndex][path].AdaptiveEndCycle;
                        var mean = copyTestTargetData[dyeName].GetMean();
                        var diffence = System.Math.Abs((currentEndCycle) - mean);
                        var stddev = copyTestTargetData[dyeName].GetSampleStandardDeviation();

                        //if the mean and the sample standard deviation are not zero
                        //and it is r_sigmaThreshold stdev away from mean then replace the adaptivecycle
                        var seedFromTemplateIsOutlier = copyTestTargetData[dyeName].GetMean() != 0 &&
                                                   !(copyTestTargetData[dyeName].GetSampleStandardDeviation() <= 0) &&
                                                   (diffence > (r_sigmaThreshold) * copyTestTargetData[dyeName].GetSampleStandardDeviation());

                        if (seedFromTemplateIsOutlier)
                        {
                            m_baselineCorrectionData[wellIndex][path].AdaptiveEndCycle = adaptiveEndCycle;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This removes, in place, the values beyond the sigma threshold from each dye's mean. It
        /// iterates backwards so removals do not shift indexes that are still to be visited.
        /// </summary>
        private void RemoveOutliers(Dictionary<string, DoubleVector> dyeData)
        {
            foreach (var dyeName in dyeData.Keys)
            {
                var data = dyeData[dyeName];
                var mean = data.GetMean();
                var sdev = data.GetSampleStandardDeviation();
                // The loop stops above index 0, so the first value of each dye is always kept.
                for (int index = data.Length - 1; index > 0; index--)
                {
                    var diffence = System.Math.Abs(data[index] - mean);
                    if (diffence > (sdev * r_sigmaThreshold))
                    {
                        data.Data.RemoveAt(index);
                    }
                }
            }
        }


        /// <summary>
        /// Returns the sample standard deviation of the residuals of a polynomial fit over the
        /// fitPoints cycles before endCycle. Short traces return 0, which lowers the dye mean.
        /// </summary>
        private double CalculateAverageStandardDeviationErrorAroundPredictedCurve(IDoubleVector fluorescenceValues, int degree, int fitPoints, int endCycle)
        {
            if (fluorescenceValues.Length <= FluorescenceCalculator.MINIMUM_FLUORESCENCE_POINTS)
            {
                return 0;
            }

            // This clamps the end cycle to 0, giving an empty fit window rather than a negative
            // start.
            endCycle = System.Math.Max(0, endCycle);

            //Only go back into the data as far as our fit requires as long as that is less than our end cycle
            fitPoints = System.Math.Min(endCycle, fitPoints);

            //Primitive representation of endCycle by fitPoints of double floating representation of relative fluorescence
            double[] relativeFluorescenceData = new double[fitPoints];

            //Where the fitting starts
            int startPoint = endCycle - fitPoints;

            //The fitting begins at this fluorescence value
            double startingFluorescence = fluorescenceValues[startPoint];

            //Calculate the relative fluorescence from the fitting start point
            for (int i = startPoint; i < endCycle; i++)
            {
                relativeFluorescenceData[i - startPoint] = fluorescenceValues[i] - startingFluorescence;
            }

            //The fit data is in the form of array of coefficients for the polynomial given the degree
            double[] fittedCurve = Utility.CalculateFittedPolynomial(relativeFluorescenceData, degree);

            IDoubleVector predictedStandardError = new DoubleVector(fitPoints);
            for (int cycle = 0; cycle < fitPoints; cycle++)
            {
                //cycle is zero based so it is in our starting terms

                //What the sample fluorescence is at this cycle
                double relativeFluorescenceSample = relativeFluorescenceData[cycle];

                //What the predicted fluorescence is at this cycle
                double relativeFluorescencePredicted = Utility.CalculatePolynomialValue(fittedCurve, cycle, degree);

                // Residuals are kept signed; only their spread is used.
                double absoluteError = relativeFluorescenceSample - relativeFluorescencePredicted;

                predictedStandardError.SetDataAt(cycle, absoluteError);
            }

            return predictedStandardError.GetSampleStandardDeviation();
        }

        //IAnalysisErrorHandler members
        public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
        {
            ErrorType errorType = e.ErrorType;

            // Only these two error types are recorded; all others are ignored here.
            if (errorType == ErrorType.AnalysisInvalid ||
                errorType == ErrorType.AdaptiveEndCycleFound)
            {
                if(m_multiPlateRunScreenSetModel == null)
                {
                    return;
                }

                // Error lists are created on first use and shared by the whole multi-plate model,
                // so they collect entries across calls.
                Dictionary<ErrorType, IErrorList> analysisErrors = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisErrors;

                if (!analysisErrors.ContainsKey(errorType))
                    analysisErrors.Add(errorType, new WellPathErrorList());

                analysisErrors[errorType].Add(e.Parameters, e.Error);
            }
        }
    }
}
