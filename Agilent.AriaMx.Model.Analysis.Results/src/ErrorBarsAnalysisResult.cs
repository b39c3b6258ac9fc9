/*
 * Turns replicate Ct statistics from a RelativeQuantityAnalysisResult into geometric-mean relative
 * quantities with separate upper and lower bounds, stored per plate, analysis term, dye and
 * replicate. The public ComputeAnalysisResult clears both result tables, registers this object
 * with ErrorManager for the run, and fills the by-sample table and then the by-target table
 * through the private per-mode overload. For each plate, that overload first derives per-well Ct
 * deviations, then builds calibrator log-scale numerators per term and dye, and finally divides
 * each non-normalizer replicate's exponentiated numerator by its dye's calibrator value. Errors
 * raised during the run reach OnErrorOccured, which files them in the plate analysis error lists.
 * A change event from the relative-quantity result triggers a full recompute, and the event is
 * then re-raised to this object's own listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ExceptionHandling;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    using Math = System.Math;

    public class ErrorBarsAnalysisResult : IAnalysisResult, IDisposable, IAnalysisErrorHandler
    {
        /// <summary>
        /// By-sample results keyed by plate index. Each value maps term, then dye, then replicate
        /// index to an ErrorBarInfo holding the geometric mean and the upper and lower bounds.
        /// ErrorBarResult returns this same dictionary, so holders of it see it cleared and
        /// refilled on each recompute.
        /// </summary>
        private readonly Dictionary<int, TermDyeReplicateDataSet<ErrorBarInfo>> r_errorBarResult;
        /// <summary>
        /// Same layout as r_errorBarResult, filled only by the BY_TARGET pass.
        /// </summary>
        private readonly Dictionary<int, TermDyeReplicateDataSet<ErrorBarInfo>> r_errorBarResultByTarget;
        /// <summary>
        /// Source of Ct averages, mean plus and minus sigma Ct values, efficiencies and normalizer
        /// wells; its change event drives recomputation.
        /// </summary>
        private readonly RelativeQuantityAnalysisResult r_relativeQuantityAnalysisResult;
        /// <summary>
        /// Supplies the plate count, plate filtering, protocols and analysis criteria, and the
        /// error dictionary that OnErrorOccured writes to.
        /// </summary>
        private readonly MultiPlateRunScreenSetModel r_multiplateModel;

        public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

        /// <summary>
        /// The subscription made here keeps this object attached to the relative-quantity result
        /// until Dispose removes the handler.
        /// </summary>
        public ErrorBarsAnalysisResult(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, RelativeQuantityAnalysisResult relativeQuantityAnalysisResult)
        {
            r_relativeQuantityAnalysisResult = relativeQuantityAnalysisResult;
            r_multiplateModel = multiPlateRunScreenSetModel;
            r_errorBarResult = new Dictionary<int, TermDyeReplicateDataSet<ErrorBarInfo>>();
            r_errorBarResultByTarget = new Dictionary<int, TermDyeReplicateDataSet<ErrorBarInfo>>();
            AnalysisType = AnalysisResultType.ErrorBarsAnalysisResult;

            //subscribe to events
            r_relativeQuantityAnalysisResult.AnalysisResultChanged += new EventHandler<AnalysisResultEventArgs>(RelativeQuantityAnalysisResult_AnalysisResultChanged);
        }

        public Dictionary<int, TermDyeReplicateDataSet<ErrorBarInfo>> ErrorBarResult
        {
            get { return r_errorBarResult; }
        }

        public Dictionary<int, TermDyeReplicateDataSet<ErrorBarInfo>> ErrorBarResultByTarget
        {
            get { return r_errorBarResultByTarget; }
        }

        public bool HasData { get; private set; }

        /// <summary>
        /// Fixed at construction to ErrorBarsAnalysisResult.
        /// </summary>
        public AnalysisResultType AnalysisType { get; private set; }

        public void ResetAnalysisResultData()
        {
        }

        /// <summary>
        /// Both passes run inside one logging session. The finally block detaches from ErrorManager
        /// even when a pass throws, which can leave the tables partly filled.
        /// </summary>
        public void ComputeAnalysisResult()
        {
            try
            {
                // Clearing first means a plate that is filtered, or fails the replicate and dye
                // check, ends up with no entry rather than a stale one.
                r_errorBarResult.Clear();
                r_errorBarResultByTarget.Clear();

                //subscribe to error events
                ErrorManager.StartLogging(this);

                ComputeAnalysisResult(AnalysisMode.BY_SAMPLE);

                ComputeAnalysisResult(AnalysisMode.BY_TARGET);
            }
            finally
            {
                //unsubscribe error events
                ErrorManager.StopLogging(this);
            }
        }

        /// <summary>
        /// Runs the per-plate computation for one mode. The mode only changes which efficiencies
        /// and normalizers the relative-quantity result returns and which table receives the
        /// output.
        /// </summary>
        private void ComputeAnalysisResult(AnalysisMode analysisMode)
        {
            for (int plateIndex = 0; plateIndex < r_multiplateModel.PlateCount; plateIndex++)
            {
                if (r_multiplateModel.IsPlateFiltered(plateIndex)) continue;

                // Sets the context for errors of type ALL to this plate. Step 2 later adds finer
                // replicate-level context for ErrorBarsComputationError.
                ErrorManager.SetErrorParameters(ErrorType.ALL, new ComputationErrorParam(plateIndex, ErrorType.ErrorBarsComputationError));

                IPlateProtocolModel plateProtocol = r_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
                // Maps each replicate index to the well indices it contains. Below, the first well
                // is used as the replicate's representative for protocol lookups.
                ReplicateInfo replicateInfo = plateProtocol.GetReplicateInfo();
                //1. Calculate the Upper Sigma and Lower Sigma for every cycle.
                //This is done only if replicates exist.
                //For each dye with non-zero Ct Mean, do the following:

                if ((r_multiplateModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates) &&
                    (plateProtocol.GetUniqueAssignedDyeNames().Count >= 2))
                {
                    // Reached only when replicates are enabled and the plate has at least two
                    // distinct assigned dyes. These working tables, keyed by term, are local to
                    // this plate.
                    Dictionary<AnalysisTerm, PlateDataSet<double>> upperSigmaCtDifference = new Dictionary<AnalysisTerm, PlateDataSet<double>>();
                    Dictionary<AnalysisTerm, PlateDataSet<double>> lowerSigmaCtDifference = new Dictionary<AnalysisTerm, PlateDataSet<double>>();

                    // Per term and dye, exp of the calibrator numerator. In step 2 it becomes the
                    // denominator of the geometric mean.
                    Dictionary<AnalysisTerm, PlateDyeDataSet<double>> allRedNumerator = new Dictionary<AnalysisTerm, PlateDyeDataSet<double>>();
                    Dictionary<AnalysisTerm, PlateDyeDataSet<double>> errorBarNumerator = new Dictionary<AnalysisTerm, PlateDyeDataSet<double>>();
                    // The calibrator numerator shifted down (upper sigma) and up (lower sigma) by
                    // the combined normalizer and calibrator deviations.
                    Dictionary<AnalysisTerm, PlateDyeDataSet<double>> upperSigmaErrorBarNumerator = new Dictionary<AnalysisTerm, PlateDyeDataSet<double>>();
                    Dictionary<AnalysisTerm, PlateDyeDataSet<double>> lowerSigmaErrorBarNumerator = new Dictionary<AnalysisTerm, PlateDyeDataSet<double>>();

                    // Step 1 and the calibrator numerators run only when mean plus sigma values
                    // exist for this plate. Step 2 reads the tables they fill.
                    if (r_relativeQuantityAnalysisResult.MeanPlusSigmaCtValues.ContainsKey(plateIndex))
                    {

                        foreach (AnalysisTerm term in r_relativeQuantityAnalysisResult.MeanPlusSigmaCtValues[plateIndex].Keys)
                        {
                            // CtAverageValues is held per term across all plates and is indexed as
                            // plate, well, path.
                            PlateDataSet<double> ctAverageValues = r_relativeQuantityAnalysisResult.CtAverageValues[term];

                            DyeReplicateDataSet<double> meanPlusSigmaCtValues = r_relativeQuantityAnalysisResult.MeanPlusSigmaCtValues[plateIndex][term];
                            foreach (string assignedDye in meanPlusSigmaCtValues.Keys)
                            {
                                int pathIndex = plateProtocol.GetPathForAssignedDye(assignedDye);
                                // Dyes with no optical path on this plate (-1) are skipped.
                                if (pathIndex == -1) continue;

                                foreach (int replicateIndex in meanPlusSigmaCtValues[assignedDye].Keys)
                                {
                                    // Replicates not present in the protocol's replicate info are
                                    // skipped.
                                    if (!replicateInfo.ContainsKey(replicateIndex)) continue;

                                    if (!upperSigmaCtDifference.ContainsKey(term))
                                    {
                                        upperSigmaCtDifference.Add(term, new PlateDataSet<double>());
                                        lowerSigmaCtDifference.Add(term, new PlateDataSet<double>());
                                    }

                                    // Every well of the replicate gets the same replicate-level
                                    // deviations, because normalizers later look them up by their
                                    // own well index.
                                    for (int i = 0; i < replicateInfo[replicateIndex].Length; i++)
                                    {
                                        int index = replicateInfo[replicateIndex][i];
                                        // Upper deviation is (mean − sigma) − (Ct average + 1);
                                        // the +1 offset appears on every Ct used below. Example:
                                        // Ct average 20 and mean − sigma 19.5 give 19.5 − 21 =
                                        // −1.5. MeanMinusSigmaCtValues is read with the keys found
                                        // in MeanPlusSigmaCtValues, so both must hold the same
                                        // plate, term, dye and replicate entries.
                                        upperSigmaCtDifference[term][plateIndex, index, pathIndex] =
                                            r_relativeQuantityAnalysisResult.MeanMinusSigmaCtValues[plateIndex][term][assignedDye][replicateIndex] -
                                            (ctAverageValues[plateIndex, index, pathIndex] + 1);

                                        // Lower deviation is (Ct average + 1) − (mean + sigma).
                                        // With Ct average 20 and mean + sigma 20.5 it is 21 − 20.5
                                        // = 0.5.
                                        lowerSigmaCtDifference[term][plateIndex, index, pathIndex] =
                                            ctAverageValues[plateIndex, index, pathIndex] + 1 -
                                            r_relativeQuantityAnalysisResult.MeanPlusSigmaCtValues[plateIndex][term][assignedDye][replicateIndex];
                                    }
                                }
                            }

                        }

                        //calculate numerator of the error-bars
                        foreach (AnalysisTerm term in r_relativeQuantityAnalysisResult.MeanPlusSigmaCtValues[plateIndex].Keys)
                        {
                            // Sets are created for every term, even when no calibrator replicate
                            // fills them.
                            allRedNumerator.Add(term, new PlateDyeDataSet<double>());
                            errorBarNumerator.Add(term, new PlateDyeDataSet<double>());
                            upperSigmaErrorBarNumerator.Add(term, new PlateDyeDataSet<double>());
                            lowerSigmaErrorBarNumerator.Add(term, new PlateDyeDataSet<double>());

                            PlateDataSet<double> ctAverageValues = r_relativeQuantityAnalysisResult.CtAverageValues[term];

                            DyeReplicateDataSet<double> meanPlusSigmaCtValues = r_relativeQuantityAnalysisResult.MeanPlusSigmaCtValues[plateIndex][term];
                            foreach (string assignedDye in meanPlusSigmaCtValues.Keys)
                            {
                                int pathIndex = plateProtocol.GetPathForAssignedDye(assignedDye);
                                if (pathIndex == -1) continue;
                                foreach (int replicateIndex in meanPlusSigmaCtValues[assignedDye].Keys)
                                {
                                    if (!replicateInfo.ContainsKey(replicateIndex)) continue;
                                    // The first well of the replicate decides its well type and
                                    // normalizer status.
                                    int index = replicateInfo[replicateIndex][0];

                                    // Only calibrator replicates on non-normalizing paths build
                                    // numerators here. The entries are keyed by plate and dye
                                    // only, so a later calibrator replicate of the same dye
                                    // replaces an earlier one's values.
                                    if (plateProtocol[index].IsNormalizingProbe(pathIndex) ||
                                        (!plateProtocol[index].WellType.Equals(QpcrWellType.CALIBRATOR))) continue;

                                    //numerator = sigma(unknown E * unknown Ct) - sigma(calibrator E * calibrator Ct)

                                    double efficiency = r_relativeQuantityAnalysisResult.GetEfficiency(plateIndex, assignedDye, analysisMode, term);
                                    // Normalizer wells for the calibrator are requested with the
                                    // final flag set to true; step 2 passes false.
                                    List<NormalizerInfo> normalizers = r_relativeQuantityAnalysisResult.GetNormalizerCtValue(plateIndex, index, term, analysisMode, true);
                                    
                                    double normalizerCtAverage = 0;
                                    double normalizerUpperSigmaCt = 0;
                                    double normalizerLowerSigmaCt = 0;

                                    // Default efficiency 1 makes ln(1 + E) equal to ln 2, which is
                                    // the doubling-per-cycle case.
                                    double normalizerEfficiency = 1;

                                    // With no normalizers, the else branch sets the normalizer
                                    // term to ln 2 (Ct 0 plus the offset of 1, at efficiency 1),
                                    // and both normalizer spreads stay 0.
                                    if ((normalizers != null) && (normalizers.Count > 0))
                                    {
                                        normalizerEfficiency = 1;
                                        for (int normalizerIndex = 0; normalizerIndex < normalizers.Count; normalizerIndex++)
                                        {
                                            // A normalizer with no dye name reuses the efficiency
                                            // of the previous normalizer, or 1 if it is the first.
                                            if (!string.IsNullOrEmpty(normalizers[normalizerIndex].DyeName))
                                            {
                                                normalizerEfficiency = r_relativeQuantityAnalysisResult.GetEfficiency(plateIndex,
                                                    normalizers[normalizerIndex].DyeName, analysisMode, term);
                                            }

                                            // Each normalizer contributes (Ct + 1)·ln(1 + E), and
                                            // the sum is averaged below. Example: Ct 18 at E 1
                                            // gives 19 × 0.693 ≈ 13.17.
                                            normalizerCtAverage += (ctAverageValues[normalizers[normalizerIndex].PlateIndex, normalizers[normalizerIndex].WellIndex, normalizers[normalizerIndex].PathIndex] + 1) * Math.Log(1 + normalizerEfficiency);

                                            // The normalizer upper spread accumulates squared
                                            // lower-deviation terms, and the lower spread
                                            // accumulates squared upper-deviation terms. Both
                                            // become root mean squares after the loop.
                                            normalizerUpperSigmaCt += Math.Pow(lowerSigmaCtDifference[term][normalizers[normalizerIndex].PlateIndex, normalizers[normalizerIndex].WellIndex, normalizers[normalizerIndex].PathIndex] * Math.Log(1 + normalizerEfficiency), 2);
                                            normalizerLowerSigmaCt += Math.Pow(upperSigmaCtDifference[term][normalizers[normalizerIndex].PlateIndex, normalizers[normalizerIndex].WellIndex, normalizers[normalizerIndex].PathIndex] * Math.Log(1 + normalizerEfficiency), 2);
                                        }
                                        // Averaging in log space amounts to taking the geometric
                                        // mean of the normalizers' amplification factors.
                                        normalizerCtAverage = normalizerCtAverage / normalizers.Count;
                                        normalizerUpperSigmaCt = Math.Sqrt(normalizerUpperSigmaCt / normalizers.Count);
                                        normalizerLowerSigmaCt = Math.Sqrt(normalizerLowerSigmaCt / normalizers.Count);
                                    }
                                    else
                                    {
                                        //Normalizer Ct is zero. Hence efficiency = 1
                                        normalizerCtAverage = (1 * Math.Log(1 + normalizerEfficiency));
                                    }

                                    //Calculate ln(2*Efficiency) - ln(2*Efficiency))*Ctaverage
                                    errorBarNumerator[term][plateIndex, assignedDye] = normalizerCtAverage - (ctAverageValues[plateIndex, index, pathIndex] + 1) * Math.Log(1 + efficiency);
                                    
                                    //Calculate term upper and lower errorbars
                                    upperSigmaErrorBarNumerator[term][plateIndex, assignedDye] = errorBarNumerator[term][plateIndex, assignedDye] - (Math.Sqrt(Math.Pow(normalizerUpperSigmaCt, 2) + Math.Pow(upperSigmaCtDifference[term][plateIndex, index, pathIndex] * Math.Log(1 + efficiency), 2)));
                                    // The lower-sigma numerator adds a quadrature sum built from
                                    // the normalizer lower spread and the calibrator's lower
                                    // deviation. The upper-sigma numerator above subtracts the
                                    // matching upper sum.
                                    lowerSigmaErrorBarNumerator[term][plateIndex, assignedDye] = errorBarNumerator[term][plateIndex, assignedDye] + (Math.Sqrt(Math.Pow(normalizerLowerSigmaCt, 2) + Math.Pow(lowerSigmaCtDifference[term][plateIndex, index, pathIndex] * Math.Log(1 + efficiency), 2)));
                                    
                                    // Example: normalizer term 13.17 and calibrator Ct 20 at E 1
                                    // give 13.17 − 21 × 0.693 ≈ −1.39, and exp(−1.39) ≈ 0.25,
                                    // which equals 2^(19 − 21).
                                    allRedNumerator[term][plateIndex, assignedDye] = Math.Pow(Math.E, errorBarNumerator[term][plateIndex, assignedDye]);
                                }
                            }
                        }
                    }

                    //2. Calculate Geometric Mean
                    if (r_relativeQuantityAnalysisResult.MeanMinusSigmaCtValues.ContainsKey(plateIndex))
                    {
                        // Step 2 visits every term, dye and replicate in the mean − sigma table,
                        // calibrators included. It indexes the calibrator tables with the same
                        // term and dye.
                        foreach (AnalysisTerm term in r_relativeQuantityAnalysisResult.MeanMinusSigmaCtValues[plateIndex].Keys)
                        {
                            PlateDataSet<double> ctAverageValues = r_relativeQuantityAnalysisResult.CtAverageValues[term];

                            DyeReplicateDataSet<double> meanMinusSigmaCtValues = r_relativeQuantityAnalysisResult.MeanMinusSigmaCtValues[plateIndex][term];
                            foreach (string assignedDye in meanMinusSigmaCtValues.Keys)
                            {
                                int pathIndex = plateProtocol.GetPathForAssignedDye(assignedDye);
                                if (pathIndex == -1) continue;
                                foreach (int replicateIndex in meanMinusSigmaCtValues[assignedDye].Keys)
                                {
                                    if (!replicateInfo.ContainsKey(replicateIndex)) continue;
                                    // From here on, errors of type ErrorBarsComputationError are
                                    // filed against this term, dye and replicate.
                                    ErrorManager.SetErrorParameters(ErrorType.ErrorBarsComputationError, new ErrorBarErrorParam(plateIndex, term, assignedDye, replicateIndex));

                                    int index = replicateInfo[replicateIndex][0];

                                    // Only normalizing-probe replicates are skipped. A calibrator
                                    // replicate is processed too; when its numerator equals the
                                    // stored calibrator value, its geometric mean is 1.
                                    if (plateProtocol[index].IsNormalizingProbe(pathIndex)) continue;

                                    double efficiency = r_relativeQuantityAnalysisResult.GetEfficiency(plateIndex, assignedDye, analysisMode, term);
                                    // Normalizers are requested with the flag false and averaged
                                    // the same way as in the calibrator pass.
                                    List<NormalizerInfo> normalizers = r_relativeQuantityAnalysisResult.GetNormalizerCtValue(plateIndex, index, term, analysisMode, false);
                                    double normalizerCtAverage = 0;
                                    double normalizerUpperSigmaCt = 0;
                                    double normalizerLowerSigmaCt = 0;

                                    double normalizerEfficiency = 1;

                                    if ((normalizers != null) && (normalizers.Count > 0))
                                    {
                                        normalizerEfficiency = 1;
                                        for (int normalizerIndex = 0; normalizerIndex < normalizers.Count; normalizerIndex++)
                                        {
                                            // Unlike the calibrator pass, a normalizer must also
                                            // have a path other than -1 to change the efficiency.
                                            // Otherwise the previous value, starting at 1, is
                                            // kept.
                                            if (!string.IsNullOrEmpty(normalizers[normalizerIndex].DyeName) && (normalizers[normalizerIndex].PathIndex != -1))
                                            {
                                                normalizerEfficiency = r_relativeQuantityAnalysisResult.GetEfficiency(plateIndex, normalizers[normalizerIndex].DyeName, analysisMode, term);
                                            }

                                            normalizerCtAverage += (ctAverageValues[normalizers[normalizerIndex].PlateIndex, normalizers[normalizerIndex].WellIndex, normalizers[normalizerIndex].PathIndex] + 1) * Math.Log(1 + normalizerEfficiency);

                                            normalizerUpperSigmaCt += Math.Pow(lowerSigmaCtDifference[term][normalizers[normalizerIndex].PlateIndex, normalizers[normalizerIndex].WellIndex, normalizers[normalizerIndex].PathIndex] * Math.Log(1 + normalizerEfficiency), 2);
                                            normalizerLowerSigmaCt += Math.Pow(upperSigmaCtDifference[term][normalizers[normalizerIndex].PlateIndex, normalizers[normalizerIndex].WellIndex, normalizers[normalizerIndex].PathIndex] * Math.Log(1 + normalizerEfficiency), 2);
                                        }
                                        normalizerCtAverage = normalizerCtAverage / normalizers.Count;
                                        normalizerUpperSigmaCt = Math.Sqrt(normalizerUpperSigmaCt / normalizers.Count);
                                        normalizerLowerSigmaCt = Math.Sqrt(normalizerLowerSigmaCt / normalizers.Count);
                                    }
                                    else
                                    {
                                        normalizerCtAverage = (1 * Math.Log(1 + normalizerEfficiency));
                                    }

                                    // The target numerator is built exactly like the calibrator's:
                                    // the normalizer log term minus (Ct average + 1)·ln(1 + E).
                                    double errorBarTargetNumerator = normalizerCtAverage - (ctAverageValues[plateIndex, index, pathIndex] + 1) * Math.Log(1 + efficiency);
                                    double upperSigmaErrorBarTargetNumerator = errorBarTargetNumerator - (Math.Sqrt(Math.Pow(normalizerUpperSigmaCt, 2) + Math.Pow(upperSigmaCtDifference[term][plateIndex, index, pathIndex] * Math.Log(1 + efficiency), 2)));
                                    double lowerSigmaErrorBarTargetNumerator = errorBarTargetNumerator + (Math.Sqrt(Math.Pow(normalizerLowerSigmaCt, 2) + Math.Pow(lowerSigmaCtDifference[term][plateIndex, index, pathIndex] * Math.Log(1 + efficiency), 2)));

                                    // Example: a target numerator of −1.39 gives 0.25, and with a
                                    // calibrator value of 1 the geometric mean is 0.25. A
                                    // calibrator value of 0 makes the geometric mean 0 instead of
                                    // dividing.
                                    double allRedTargetNumerator = Math.Pow(Math.E, errorBarTargetNumerator);

                                    //geometricMean = exp(errorBarTargetNumerator) / exp(errorBarNumerator)
                                    double geometricMean = allRedNumerator[term][plateIndex, assignedDye] == 0 ? 
                                        0 : allRedTargetNumerator / allRedNumerator[term][plateIndex, assignedDye];

                                    // The upper bound multiplies the geometric mean by exp of the
                                    // target's lower-sigma shift and the calibrator's upper-sigma
                                    // shift, added in quadrature. Example: geometric mean 0.25
                                    // with a combined shift of 0.2 gives 0.25 × e^0.2 ≈ 0.305.
                                    double upperSigmaSem = geometricMean * Math.Pow(Math.E, Math.Sqrt(Math.Pow(lowerSigmaErrorBarTargetNumerator - errorBarTargetNumerator, 2) +
                                        Math.Pow(upperSigmaErrorBarNumerator[term][plateIndex, assignedDye] - errorBarNumerator[term][plateIndex, assignedDye], 2)));

                                    // The lower bound divides by exp of the other pair of shifts.
                                    // With the same 0.2 shift it is 0.25 / 1.221 ≈ 0.205, so in
                                    // linear scale the bounds lie unevenly around the mean.
                                    double lowerSigmaSem = geometricMean / Math.Pow(Math.E, Math.Sqrt(Math.Pow(upperSigmaErrorBarTargetNumerator - errorBarTargetNumerator, 2) +
                                        Math.Pow(lowerSigmaErrorBarNumerator[term][plateIndex, assignedDye] - errorBarNumerator[term][plateIndex, assignedDye], 2)));

                                    // The mode only picks the destination table; the two branches
                                    // are otherwise the same.
                                    if (analysisMode == AnalysisMode.BY_SAMPLE)
                                    {
                                        // For an existing plate, a new ErrorBarInfo is added only
                                        // when the replicate is missing, so a repeated visit
                                        // overwrites the fields of the same object.
                                        if (r_errorBarResult.ContainsKey(plateIndex))
                                        {
                                            if (!r_errorBarResult[plateIndex][term][assignedDye].ContainsKey(replicateIndex))
                                            {
                                                r_errorBarResult[plateIndex][term][assignedDye].Add(replicateIndex, new ErrorBarInfo());
                                            }
                                        }
                                        else
                                        {
                                            // The new set is indexed by term and dye straight
                                            // away, so its indexers must supply the nested sets on
                                            // first access.
                                            TermDyeReplicateDataSet<ErrorBarInfo> termErrorBarInfoDataset = new TermDyeReplicateDataSet<ErrorBarInfo>();
                                            r_errorBarResult.Add(plateIndex, termErrorBarInfoDataset);
                                            r_errorBarResult[plateIndex][term][assignedDye].Add(replicateIndex, new ErrorBarInfo());
                                        }
                                        r_errorBarResult[plateIndex][term][assignedDye][replicateIndex].GeometricMean = geometricMean;
                                        r_errorBarResult[plateIndex][term][assignedDye][replicateIndex].UpperSem = upperSigmaSem;
                                        r_errorBarResult[plateIndex][term][assignedDye][replicateIndex].LowerSem = lowerSigmaSem;
                                    }
                                    else
                                    {
                                        // The by-target table is filled with the same rules as the
                                        // by-sample branch above.
                                        if (r_errorBarResultByTarget.ContainsKey(plateIndex))
                                        {
                                            if (!r_errorBarResultByTarget[plateIndex][term][assignedDye].ContainsKey(replicateIndex))
                                            {
                                                r_errorBarResultByTarget[plateIndex][term][assignedDye].Add(replicateIndex, new ErrorBarInfo());
                                            }
                                        }
                                        else
                                        {
                                            TermDyeReplicateDataSet<ErrorBarInfo> termErrorBarInfoDataset = new TermDyeReplicateDataSet<ErrorBarInfo>();
                                            r_errorBarResultByTarget.Add(plateIndex, termErrorBarInfoDataset);
                                            r_errorBarResultByTarget[plateIndex][term][assignedDye].Add(replicateIndex, new ErrorBarInfo());
                                        }
                                        r_errorBarResultByTarget[plateIndex][term][assignedDye][replicateIndex].GeometricMean = geometricMean;
                                        r_errorBarResultByTarget[plateIndex][term][assignedDye][replicateIndex].UpperSem = upperSigmaSem;
                                        r_errorBarResultByTarget[plateIndex][term][assignedDye][replicateIndex].LowerSem = lowerSigmaSem;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnAnalysisResultChanged(AnalysisResultEventArgs e)
        {
            // The event is raised only when it has subscribers.
            if (AnalysisResultChanged != null)
            {
                AnalysisResultChanged(this, e);
            }
        }

        #region IDispose methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (r_relativeQuantityAnalysisResult != null)
                {
                    // A new delegate for the same instance method compares equal to the one added
                    // in the constructor, so this removes that subscription.
                    r_relativeQuantityAnalysisResult.AnalysisResultChanged -= new EventHandler<AnalysisResultEventArgs>(RelativeQuantityAnalysisResult_AnalysisResultChanged);
                }
                // Drops this object's own subscribers so they stop receiving change notifications.
                AnalysisResultChanged = null;
            }
        }
        #endregion

        #region IAnalysisErrorHandler Members

        /// <summary>
        /// Called by ErrorManager while logging is active. The first error of each supported kind
        /// creates the matching list type in the plate analysis error dictionary.
        /// </summary>
        public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
        {
            Dictionary<ErrorType, IErrorList> analysisErrorData = r_multiplateModel.AnalysisModel.PlateAnalysis.AnalysisErrors;

            if (e.ErrorType == ErrorType.ErrorBarsComputationError)
            {
                if (!analysisErrorData.ContainsKey(ErrorType.ErrorBarsComputationError))
                {
                    analysisErrorData.Add(e.ErrorType, new ErrorBarErrorList());
                }
            }
            else if (e.ErrorType == ErrorType.ALL)
            {
                if (!analysisErrorData.ContainsKey(e.ErrorType))
                {
                    analysisErrorData.Add(e.ErrorType, new ComputationErrorList());
                }
            }
            else
            {
                // Other error types are ignored and not recorded.
                return;//unsupported now
            }
            
            IErrorList errorData = analysisErrorData[e.ErrorType];

            // Records the context parameters carried by the event together with the error.
            errorData.Add(e.Parameters, e.Error);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Recomputes both tables whenever the relative-quantity result changes, then forwards the
        /// same event args, so listeners are notified only after the new values are in place.
        /// </summary>
        private void RelativeQuantityAnalysisResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            ComputeAnalysisResult();
            OnAnalysisResultChanged(e);
        }

        #endregion
    }
}
