using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    using Math = System.Math;

    /// <summary>
    /// The standard curve analysis result data.
    /// </summary>
    public class StandardCurveAnalysisResult : IAnalysisResult, IDisposable, IAnalysisErrorHandler
    {
        #region Constants

        // --- Dye name used for the population distribution quantities
        private const string SYBR_DYENAME = "SYBR";

        #endregion Constants

        #region Private Members

        // --- Evaluator
        private ThresholdAnalysisResult m_thresholdResult;

        // --- Plate run data used in computation
        private MultiPlateRunScreenSetModel m_multiPlateModel;

        // --- Computed standard curve data
        private IList<StandardCurveData> m_plotData;

        // --- Mean for the first half results
        private double m_firstHalfMean;

        // --- Sigma for the first half results
        private double m_firstHalfSigma;

        // --- Mean for the second half results
        private double m_secondHalfMean;

        // --- Sigma for the second half results
        private double m_secondHalfSigma;

        // --- Unculled Data Quantities Collection
        private List<PopulationDistributionData> m_unculledDataList = new List<PopulationDistributionData>();

        // --- Culled Data Quantities Collection
        private List<PopulationDistributionData> m_culledDataList = new List<PopulationDistributionData>();

        // --- Population distribution quantities for the first half of the QPCR plate
        private List<PopulationDistributionData> m_firstHalfDataPoint = new List<PopulationDistributionData>();

        // --- Population distribution quantities for the second half of the QPCR plate
        private List<PopulationDistributionData> m_secondHalfDataPoint = new List<PopulationDistributionData>();

        // --- Population distribution distinct percentage
        private double m_distinctPercentage;

        // --- StandardDeviation calculator
        private StandardDeviation m_standardDeviation = new StandardDeviation();

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Standard curve analysis result intialization
        /// </summary>
        /// <param name="plateRun">The plate run. Must not be null.</param>
        /// <param name="thresholdResult">The evaluator required for standard curve computation. Must not be null.</param>
        public StandardCurveAnalysisResult(MultiPlateRunScreenSetModel plateRun, ThresholdAnalysisResult thresholdResult)
        {
            m_multiPlateModel = plateRun;
            m_thresholdResult = thresholdResult;
            AnalysisType = AnalysisResultType.StandardCurveAnalysisResult;
            // The subscription is released in Dispose. Without that, the threshold result would
            // keep this object alive and keep recomputing it.
            thresholdResult.AnalysisResultChanged += ThresholdResult_AnalysisResultChanged;

            // Results exist as soon as construction finishes, and the change event fires here
            // before any outside subscriber can be attached.
            ComputeAndStoreResults();
        }

        public StandardCurveAnalysisResult(MultiPlateRunScreenSetModel plateRun)
            : this(plateRun, (ThresholdAnalysisResult)plateRun.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult])
        {
        }

        /// <summary>
        /// Standard curve data for each plate, threshold type or analysis mode
        /// </summary>
        public IDictionary<AnalysisMode, IList<StandardCurveResults>> StandardCurveResults { get; private set; }

        /// <summary>
        /// Standard curve data for each plate, threshold type or analysis mode
        /// </summary>
        public IDictionary<AnalysisMode, IList<StandardCurveConfidenceLevelResults>> ConfidenceLevelResults { get; private set; }
        /// <summary>
        /// All the computed plot data for standard curve
        /// </summary>
        public IEnumerable<StandardCurveData> PlotData
        {
            get
            {
                // Throws if the model was null at construction or after Dispose, because the data
                // is never created in those cases.
                return m_plotData.AsEnumerable();
            }
        }

        /// <summary>
        /// The standard data points
        /// </summary>
        public IEnumerable<StandardCurveData> StandardPlotData
        {
            get
            {
                // Filtered lazily, so every enumeration reflects the current plot data.
                return m_plotData.Where(p => p.WellType == QpcrWellType.STANDARD);
            }
        }

        /// <summary>
        /// The non-standard data points
        /// </summary>
        public IEnumerable<StandardCurveData> NonStandardPlotData
        {
            get
            {
                return m_plotData.Where(p => p.WellType != QpcrWellType.STANDARD);
            }
        }
        #endregion Constructors

        #region IAnalysisResult Members

        /// <summary>
        /// Notifies the status of the analysis result.
        /// </summary>
        public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

        /// <summary>
        /// Determines if the standard curve data is valid
        /// </summary>
        public bool HasData { get; private set; }

        /// <summary>
        /// Gets the analysis result type
        /// </summary>
        public AnalysisResultType AnalysisType { get; private set; }

        #endregion IAnalysisResult Members

        /// <summary>
        /// Unculled Quantity Values
        /// </summary>
        public List<PopulationDistributionData> UnculledDataPointList
        {
            get { return m_unculledDataList; }
        }

        /// <summary>
        /// Culled Quantity Values
        /// </summary>
        public List<PopulationDistributionData> CulledDataPointList
        {
            get { return m_culledDataList; }
        }

        #region Internal Methods

        /// <summary>
        /// Computes the theoretical quantity of a non-standard well from the standard curve data.
        /// </summary>
        /// <param name="analysisMode">Analysis mode result to use for computation</param>
        /// <param name="wellType">The target type of the corresponding well being requested.</param>
        /// <param name="thresholdType">The threshold type of the corresponding well. Should be <see cref="AnalysisTerm.dR"/> or <see cref="AnalysisTerm.dRn"/>.</param>
        /// <param name="plateIndex">The plate number of the corresponding well.</param>
        /// <param name="wellIndex">The well number of the corresponding well</param>
        /// <param name="targetName">The target to search in the well.</param>
        /// <returns>The computed quantity or NaN</returns>
        public double GetQuantity(AnalysisMode analysisMode, IWellType wellType, AnalysisTerm thresholdType, int plateIndex, int wellIndex, string targetName)
        {
            // NaN is returned when the well has no threshold value or when no standard curve
            // matches.
            double retVal = double.NaN;

            if (NonStandardPlotData != null)
            {
                var selectedData = NonStandardPlotData.Where(p => p.ThresholdType == thresholdType && p.WellType.Equals(wellType) && p.PlateIndex == plateIndex && p.WellIndex == wellIndex && p.AssignedDyeName == targetName);
                // Only the first matching point is used, so duplicate plot entries for the same
                // well, dye and threshold type do not change the result.
                if (selectedData.Count() > 0)
                {
                    StandardCurveResults result = GetResult(analysisMode, thresholdType, plateIndex, targetName);
                    // If no fit exists for this dye, threshold type and plate, the result stays
                    // NaN.
                    if (result != null)
                    {
                        // Inverts the fitted line Cq = Slope * log10(quantity) + Intercept.
                        // Example: Slope -3.32, Intercept 35 and a cycle of 25 give 10^((25 - 35)
                        // / -3.32), about 1030.
                        retVal = Math.Pow(10, ((selectedData.First()).Value.Y - result.ResultData.Intercept) / result.ResultData.Slope);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Retrives the standard curve result data for the specified analysis condition and target.
        /// </summary>
        /// <param name="analysisMode">The selected analysis mode to use</param>
        /// <param name="thresholdType">The threshold type of the standard curve result. Should be <see cref="AnalysisTerm.dR"/> or <see cref="AnalysisTerm.dRn"/>.</param>
        /// <param name="plateIndex">The plate number of the standard curve result</param>
        /// <param name="targetName">The target name</param>
        /// <returns>The standard curve result or null</returns>
        public StandardCurveResults GetResult(AnalysisMode analysisMode, AnalysisTerm thresholdType, int plateIndex,  string targetName)
        {
            //Analysis Mode other than Standard Relative Quant is not supported
            if (analysisMode == AnalysisMode.Experiment)
            {
                // The per-run mode of the table and the plots reads each plate's own fit, as
                // their rows do.
                analysisMode = AnalysisMode.SingleStandardRelativeQuantitation;
            }
            else if (analysisMode != AnalysisMode.SingleStandardRelativeQuantitation)
            {
                // Absolute quantitation and every other mode read the combined cross-plate fit.
                analysisMode = AnalysisMode.StandardCurveRelativeQuantitation ;
            }
            if (analysisMode == AnalysisMode.StandardCurveRelativeQuantitation)
            {
                // Combined fits are always stored under plate 0, so the caller's plate index is
                // ignored for this mode.
                plateIndex = 0;
            }
            var selectedResult = StandardCurveResults[analysisMode].Where(p => p.ThresholdType == thresholdType && p.PlateIndex == plateIndex && p.AssignedDyeName == targetName);
            if (selectedResult.Count() > 0)
            {
                return selectedResult.First();
            }
           
            return null;
        }

        /// <summary>
        /// Gets the list of target dye names specific to a threshold type
        /// </summary>
        /// <param name="thresholdType">The target Type</param>
        /// <returns>Collection of strings</returns>
        public IEnumerable<string> GetVisibleDyes(AnalysisTerm thresholdType, int plateIndex)
        {
            
            // Includes null or empty dye names, unlike the overload without a plate index.
            return m_plotData.Where(data => data.ThresholdType == thresholdType &&  data.PlateIndex == plateIndex).Select(data => data.AssignedDyeName).Distinct();
        }

        /// <summary>
        /// Gets the list of target dye names specific to a threshold type
        /// </summary>
        /// <param name="thresholdType">The target Type</param>
        /// <returns>Collection of strings</returns>
        public IEnumerable<string> GetVisibleDyes(AnalysisTerm thresholdType)
        {
            // Dyes from all plates are merged, and empty names are dropped.
            return m_plotData.Where(data => data.ThresholdType == thresholdType && !string.IsNullOrEmpty(data.AssignedDyeName)).Select(data => data.AssignedDyeName).Distinct();
        }

        #endregion Internal Methods

        #region Helpers

        /// <summary>
        /// Computes and stores the plot data
        /// </summary>
        private void ComputeAndStoreResults()
        {
            // Without a model, the previous results and HasData are left unchanged and no change
            // event is raised.
            if (m_multiPlateModel == null)
            {
                return;
            }

            try
            {
                // Errors raised between StartLogging and StopLogging are routed to OnErrorOccured.
                // The finally block guarantees that StopLogging runs even if a computation throws.
                ErrorManager.StartLogging(this);

                // All collections are rebuilt from scratch on every run, so the results never mix
                // data from an earlier threshold evaluation.
                m_plotData = new List<StandardCurveData>();
                HasData = false;

                StandardCurveResults = new Dictionary<AnalysisMode, IList<StandardCurveResults>>();
                // Both mode keys are created up front so that GetResult can index them even when
                // no fit succeeds.
                StandardCurveResults.Add(AnalysisMode.SingleStandardRelativeQuantitation, new List<StandardCurveResults>());
                StandardCurveResults.Add(AnalysisMode.StandardCurveRelativeQuantitation, new List<StandardCurveResults>());

                ConfidenceLevelResults = new Dictionary<AnalysisMode, IList<StandardCurveConfidenceLevelResults>>();
                ConfidenceLevelResults.Add(AnalysisMode.SingleStandardRelativeQuantitation, new List<StandardCurveConfidenceLevelResults>());
                ConfidenceLevelResults.Add(AnalysisMode.StandardCurveRelativeQuantitation, new List<StandardCurveConfidenceLevelResults>());

                for (int plateIndex = 0; plateIndex < m_multiPlateModel.PlateCount; ++plateIndex)
                {
                    //Standard curve data is computed as follows, for each plate:
                    //  For each well type of a plate, each well in that type will be analyzed, get the standard curve data,
                    //  then do the regression for each target and every analysis mode
                    if (!m_multiPlateModel.IsPlateFiltered(plateIndex))
                    {
                        // Tags any computation error raised while processing this plate with the
                        // plate index.
                        ErrorManager.SetErrorParameters(ErrorType.AnalysisComputationErrorType, new ComputationErrorParam(plateIndex, ErrorType.StandardCurveComputationErrorType));
                        // Calculate Plot Data
                        for (int wellIndex = 0; wellIndex < m_multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol.WellCount; wellIndex++)
                        {
                            // Calc standard curve for each target
                            IPlateProtocolWell currentWell = m_multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol[wellIndex];
                            // Wells without a well type are skipped entirely.
                            if (currentWell != null && currentWell.WellType != null)
                            {
                                for (int detectorIndex = 0; detectorIndex < currentWell.ElementCount; ++detectorIndex)
                                {
                                    // Skip the reference dye, not involved in standard curve computation
                                    if (m_multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex != detectorIndex && 
                                        IsWellDyeSelected(plateIndex, wellIndex, currentWell[detectorIndex].AssignedDyeName))
                                    {
                                        double quantity = currentWell[detectorIndex].InitialQuantity;
                                        var replicate = currentWell.ReplicateIndex;
                                        // Get the standard curve data if well type is Unknown (for checking of the value)
                                        // and if well type is Stadard and with quantity
                                        if (!double.IsNaN(quantity) || currentWell.WellType != QpcrWellType.STANDARD)
                                        {
                                            // Memorize the Cq and Ct
                                            double cyclecount;
                                            foreach (AnalysisTerm thresholdType in AnalysisTermSettings.ThresholdTermsCollection)
                                            {
                                                // Skip computing for the reference dye
                                                if(thresholdType != AnalysisTerm.dRn || m_multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol.HaveReferenceDye )
                                                {
                                                    cyclecount = double.NaN;

                                                    // Only cycles that the threshold evaluator actually
                                                    // produced become points. The X value is the known
                                                    // quantity and the Y value is the cycle count.
                                                    if (m_thresholdResult.ThresholdCycleResults[thresholdType].HasValue(plateIndex, wellIndex, detectorIndex))
                                                    {
                                                        cyclecount = m_thresholdResult.ThresholdCycleResults[thresholdType][plateIndex, wellIndex, detectorIndex];
                                                        m_plotData.Add(new StandardCurveData()
                                                        {
                                                            PlateIndex = plateIndex,
                                                            WellIndex = wellIndex,
                                                            WellType = currentWell.WellType,
                                                            PathIndex = detectorIndex,
                                                            AssignedDyeName = currentWell[detectorIndex].AssignedDyeName,
                                                            Value = new System.Windows.Point(quantity, cyclecount),
                                                            ThresholdType = thresholdType,
                                                            Replicate = replicate,
                                                        });
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Calculate results
                if (m_plotData != null)
                {
                    bool computeConfidenceLevel;
                    double confidenceLevel;
                    List<PointF> lowerConfidenceLevelPoints = null;
                    List<PointF> upperConfidenceLevelPoints = null;
                    // Store the standard curve computations for each:
                    //  --> plate and threshold type
                    //  --> plate and threshold type and target
                    IEnumerable<int> plateIndexes = m_plotData.Select(p => p.PlateIndex).Distinct();
                    List<StandardCurveData> curve;
                    StandardCurveResultData resultData;
                    foreach (int plateIndex in plateIndexes)
                    {
                       var dyeList = m_plotData.Where(data => data.PlateIndex == plateIndex).Select(data => data.AssignedDyeName).Distinct();

                       // Each plate uses its own confidence settings for its per-plate fits.
                       computeConfidenceLevel = m_multiPlateModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled;
                       confidenceLevel = m_multiPlateModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.StandardCurveConfidenceLevel;

                        foreach (string dye in dyeList)
                        {
                            // --- Size of mode collection remains constant
                            foreach (AnalysisTerm thresholdType in AnalysisTermSettings.ThresholdTermsCollection)
                            {
                                // Skip computing for the reference dye
                                if (thresholdType != AnalysisTerm.dRn || m_multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol.HaveReferenceDye)
                                {
                                    ErrorManager.SetErrorParameters(ErrorType.ThresholdFluorescenceErrorType, new ThersholdFluroscenceErrorParam(plateIndex, thresholdType, dye));
                                    curve = m_plotData
                                        .Where(data => data.WellType == QpcrWellType.STANDARD && data.ThresholdType == thresholdType && data.PlateIndex == plateIndex && data.AssignedDyeName == dye)
                                        .ToList();

                                    //Do the regression if you have atleast 2 distinct values of quantity
                                    if (curve.Select(p => p.Value.X).Distinct().Count() >= 2) 
                                    {
                                        if(computeConfidenceLevel) 
                                        {
                                            lowerConfidenceLevelPoints = new List<PointF>();
                                            upperConfidenceLevelPoints = new List<PointF>();
                                        }

                                        resultData = ComputeDyeResult(curve, computeConfidenceLevel, confidenceLevel, out lowerConfidenceLevelPoints, out upperConfidenceLevelPoints);
                                        // Per-plate fits are stored under
                                        // SingleStandardRelativeQuantitation, keyed by threshold
                                        // type, plate and dye.
                                        StandardCurveResults[AnalysisMode.SingleStandardRelativeQuantitation].Add(new StandardCurveResults(thresholdType, plateIndex, dye, resultData));
                                    
                                        if(computeConfidenceLevel)
                                        {
                                            ConfidenceLevelResults[AnalysisMode.SingleStandardRelativeQuantitation].Add(new StandardCurveConfidenceLevelResults(thresholdType, plateIndex, dye, lowerConfidenceLevelPoints, upperConfidenceLevelPoints));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // --- Combined computation does not extend yet to multiple plate per run so use index = 0
                    // --- Do the Computation for standard curve relative quantitation, combine the curve of
                    //     all plate for the same target
                    computeConfidenceLevel = m_multiPlateModel[0].AnalysisScreenModel.AnalysisCriteria.IsStandardCurveConfidenceLevelEnabled;
                    confidenceLevel = m_multiPlateModel[0].AnalysisScreenModel.AnalysisCriteria.StandardCurveConfidenceLevel;

                    var dyes = m_plotData.Select(p => p.AssignedDyeName).Distinct();
                    foreach (string dye in dyes)
                    {
                        // --- Size of mode collection remains constant
                        foreach (AnalysisTerm thresholdType in AnalysisTermSettings.ThresholdTermsCollection)
                        {
                            // The combined fit has no distinct-quantity check, so a failure for
                            // one dye and threshold type is reported and the loop moves on to the
                            // rest.
                            try
                            {
                                // A plate index of -1 marks errors from the combined, cross-plate
                                // fit.
                                ErrorManager.SetErrorParameters(ErrorType.ThresholdFluorescenceErrorType, new ThersholdFluroscenceErrorParam(-1, thresholdType, dye));
                                var combinedCurve = m_plotData
                                    .Where(p => p.WellType.Equals(QpcrWellType.STANDARD) && p.ThresholdType == thresholdType && p.AssignedDyeName == dye &&
                                                (p.ThresholdType.Equals(AnalysisTerm.dR) || (p.ThresholdType.Equals(AnalysisTerm.dRn) && m_multiPlateModel[p.PlateIndex].PlateSetupScreenModel.PlateProtocol.HaveReferenceDye)));

                                if (computeConfidenceLevel)
                                {
                                    lowerConfidenceLevelPoints = new List<PointF>();
                                    upperConfidenceLevelPoints = new List<PointF>();
                                }

                                resultData = ComputeDyeResult(combinedCurve, computeConfidenceLevel, confidenceLevel, out lowerConfidenceLevelPoints, out upperConfidenceLevelPoints);
                                // Combined fits are stored under plate index 0, which matches the
                                // remapping in GetResult.
                                StandardCurveResults[AnalysisMode.StandardCurveRelativeQuantitation].Add(new StandardCurveResults(thresholdType, 0, dye, resultData));

                                if (computeConfidenceLevel)
                                {
                                    ConfidenceLevelResults[AnalysisMode.StandardCurveRelativeQuantitation].Add(new StandardCurveConfidenceLevelResults(thresholdType, 0, dye, lowerConfidenceLevelPoints, upperConfidenceLevelPoints));
                                }
                            }
                            catch (Exception e)
                            {
                                ErrorManager.ReportError(new ExceptionError(e));
                            }
                        }
                    }

                    // Do not allow to show standard curve if only 1 distinct quantity exists within the standard well
                    // Should be at least 2 distinct values
                    if (m_plotData != null)
                    {
                        // HasData counts distinct standard quantities across all plates and dyes
                        // together. It can therefore be true even when no individual per-plate fit
                        // was made.
                        if (m_plotData.Where(p => p.WellType == QpcrWellType.STANDARD).Select(p => p.Value.X).Distinct().Count() < 2)
                        {
                            HasData = false;
                        }
                        else
                        {
                            HasData = true;
                        }
                    }

                    // Raised only after all results are stored, so listeners read a complete
                    // result set.
                    OnAnalysisResultChanged(new AnalysisResultEventArgs(AnalysisResultType.StandardCurveAnalysisResult));
                }
            }
            finally
            {
                ErrorManager.StopLogging(this);
            }
        }

        /// <summary>
        /// Perform the computation of standard curve result data
        /// </summary>
        /// <param name="inputData">The standard well data</param>
        /// <param name="computeConfidenceLevel">The flag indicating that confidence level of quantity will be computed</param>
        /// <param name="confidenceLevel">The confidence level requested</param>
        /// <param name="lowerConfidence">The lower confidence related to confidence level</param>
        /// <param name="upperConfidence">The upper confidence related to confidence level</param>
        private StandardCurveResultData ComputeDyeResult(
            IEnumerable<StandardCurveData> inputData, bool computeConfidenceLevel, double confidenceLevel,
            out List<PointF> lowerConfidence, out List<PointF> upperConfidence)
        {

            DoubleVector yValues = new DoubleVector();
            DoubleVector xValues = new DoubleVector();
            DataDoubleVector expectedXValues = new DataDoubleVector();

            // X and Y are filled from the same sequence in the same order, which keeps each
            // quantity paired with its cycle.
            xValues.Data.AddRange(inputData.Select(p => p.Value.X));
            yValues.Data.AddRange(inputData.Select(p => p.Value.Y));
            LinearRegression reg = new LinearRegression(xValues, yValues);

            // The bands stay null unless they are requested.
            lowerConfidence = null;
            upperConfidence = null;
            if (computeConfidenceLevel)
            {
                reg.ComputeConfidenceIntervalPlotValues(confidenceLevel, ref lowerConfidence, ref upperConfidence);
            }

            StandardCurveResultData data = new StandardCurveResultData()
            {
                Efficiency = reg.Statistics.Efficiency,
                Intercept = reg.Statistics.Intercept,
                Rsq = reg.Statistics.Rsq,
                Slope = reg.Statistics.Slope,
            };

            return data;
        }

        /// <summary>
        /// Determine if well is well type and dye is selected to show the curve.
        /// </summary>
        /// <returns>True if well is well type and dye is selected</returns>
        private bool IsWellDyeSelected(int plateIndex, int wellIndex, string dyeName)
        {
            // skip if well is unknown
            if (m_multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol[wellIndex].WellType == null ||
                !m_multiPlateModel[plateIndex].PlateSetupScreenModel.ShallowPlateSelection[wellIndex])
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retrieves a list of standard curve data specific to a well type, independent of the target data
        /// </summary>
        /// <param name="thresholdType">The specific threshold type, either Cq or Ct</param>
        /// <param name="wellType">The specific well type, either Standard or Unknown</param>
        /// <returns>A list of standard curve data</returns>
        private IList<StandardCurveData> GetCurveData(AnalysisTerm thresholdType, IWellType wellType)
        {
            return m_plotData.Where(p => p.WellType.Equals(wellType) && p.ThresholdType == thresholdType).ToList();
        }

        /// <summary>
        /// Calculates the slope using efficiency
        /// </summary>
        /// <param name="efficiency">The efficiency in percentage form</param>
        /// <returns>The slope</returns>
        public static double GetSlope(double efficiency)
        {
            // Inverse of the efficiency formula, with efficiency given in percent. Example: 100
            // gives 1 / log10(0.5), a slope of about -3.32.
            return 1 / Math.Log10(1.0 / ((efficiency / 100) + 1));
        }

        /// <summary>
        /// Calculates the efficiency using the slope
        /// </summary>
        /// <param name="slope">The slope</param>
        /// <returns>The efficiency in percentage</returns>
        public static double GetEfficiency(double slope)
        {
            // Returns the efficiency as a fraction rather than a percent. Example: a slope of
            // -3.32 gives 10^0.301 - 1, about 1.0.
            return (Math.Pow(10.0, (-1 / slope)) - 1);
        }

        #endregion Helpers

        #region Events

        /// <summary>
        /// Raises the AnalysisResultChanged event.
        /// </summary>
        /// <param name="e">The arguments for the event.</param>
        protected virtual void OnAnalysisResultChanged(AnalysisResultEventArgs e)
        {
            if (AnalysisResultChanged != null)
            {
                // Raised on the calling thread, synchronously.
                AnalysisResultChanged(this, e);
            }
        }

        /// <summary>
        /// Manually perform computation of the result.
        /// </summary>
        public void ComputeAnalysisResult()
        {
            // Evaluator result was changed, re-run the curve
            ComputeAndStoreResults();
        }

        public void ResetAnalysisResultData()
        {
            
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_thresholdResult != null)
                {
                    // Unsubscribing removes the threshold result's reference to this object and
                    // stops recomputation after disposal.
                    m_thresholdResult.AnalysisResultChanged -= ThresholdResult_AnalysisResultChanged;
                }

                if (m_plotData != null)
                {
                    m_plotData.Clear();
                }

                if (StandardCurveResults != null)
                {
                    foreach (var item in StandardCurveResults.Values)
                    {
                        item.Clear();
                    }

                    StandardCurveResults.Clear();
                }

                m_plotData = null;
                StandardCurveResults = null;
                m_multiPlateModel = null;
                m_thresholdResult = null;
                // Clearing the event drops all subscribers so that they are not kept alive by this
                // object.
                AnalysisResultChanged = null;
            }
        }

        #endregion Events


        /// <summary>
        /// Errors reported by the model analysis.
        /// </summary>
        /// <param name="sender">
        /// Object which originated the handler invocation
        /// </param>
        /// <param name="e">
        /// Event parameters for the handler.
        /// </param>
        public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
        {
            // --- Retrieve errors so far for that analysis error type
            Dictionary<ErrorType, IErrorList> analysisErrors = m_multiPlateModel.AnalysisModel.PlateAnalysis.AnalysisErrors;
            // Only computation and threshold-fluorescence errors are recorded. Each list is
            // created on the first error of its type.
            if (e.ErrorType == ErrorType.AnalysisComputationErrorType)
            {
                if (!analysisErrors.ContainsKey(e.ErrorType))
                {
                    analysisErrors.Add(e.ErrorType, new ComputationErrorList());
                }
            }
            else if (e.ErrorType == ErrorType.ThresholdFluorescenceErrorType)
            {
                if (!analysisErrors.ContainsKey(e.ErrorType))
                {
                    analysisErrors.Add(e.ErrorType, new ThresholdFluroscenceErrorList());
                }
            }
            else
            {
                return;
            }
            IErrorList errorList = analysisErrors[e.ErrorType];
            errorList.Add(e.Parameters, e.Error);
        }

        public double GetDistinctPercentage(int plateIndex, bool recalculate = true)
        {
            if (m_multiPlateModel == null)
            {
                return double.NaN;
            }

            // With recalculate set to false, the last computed percentage is returned unchanged,
            // including any edits made by the culled-point methods.
            if (recalculate)
            {
                // Both halves append to these lists, so they are cleared once here and not inside
                // each half.
                if (m_culledDataList != null)
                {
                    m_culledDataList.Clear();
                }

                if (m_unculledDataList != null)
                {
                    m_unculledDataList.Clear();
                }

                // The two halves must be computed before the percentage, because it reads their
                // final means and sigmas.
                CalculateFirstHalfResult(plateIndex);
                CalculateSecondHalfResult(plateIndex);
                CalculateDistinctPercentage();
            }

            return m_distinctPercentage;
        }

        private void CalculateDistinctPercentage()
        {
            EqualProbability eqProb = new EqualProbability();

            // --- Solve for intersection of 2 bell curves
            double[] intersectionPointX = NormalDistribution.IntersectionPointX(
                m_firstHalfMean, m_secondHalfMean, m_firstHalfSigma, m_secondHalfSigma);

            // --- Solve for the point where the 2 normally distributed curves equal
            double errFuncWellABC = eqProb.ErrorFunctionABC(intersectionPointX[0], m_firstHalfMean, m_firstHalfSigma);
            double errFuncWellFGH = eqProb.ErrorFunctionFGH(intersectionPointX[0], m_secondHalfMean, m_secondHalfSigma);

            // --- Calculate distinct percentage
            m_distinctPercentage = eqProb.PercentDistinct(errFuncWellABC, errFuncWellFGH);
        }

        #region First Half Calculation

        /// <summary>
        /// Calculate first half of the QPCR plate quantities
        /// </summary>
        private void CalculateFirstHalfResult(int plateIndex)
        {
            double upperLimit, lowerLimit;
            // Wells 0 to 35 make up the first half, which is rows 0 to 2 of 12 columns.
            double[] quantities = new double[36];
            for (int i = 0, j = 0; i < 36; i++, j++)
            {
                quantities[j] = GetPopulationDistributionQuantity(plateIndex, i, SYBR_DYENAME);
            }

            // The first pass over all 36 wells sets the 3-sigma cull limits. The mean and sigma
            // are then recomputed from the kept wells only.
            m_firstHalfMean = m_standardDeviation.Average(quantities);
            m_firstHalfSigma = m_standardDeviation.Sigma(quantities);

            // The limits are rounded to whole quantities. Example: a mean of 100 and a sigma of 4
            // give limits of 88 and 112.
            upperLimit = (Math.Round((m_firstHalfMean + (3 * m_firstHalfSigma)), 0));
            lowerLimit = (Math.Round((m_firstHalfMean - (3 * m_firstHalfSigma)), 0));

            // Clearing here keeps points from an earlier call from accumulating.
            if (m_firstHalfDataPoint.Count > 0)
            {
                m_firstHalfDataPoint.Clear();
            }

            for (int i = 0; i < quantities.Length; i++)
            {
                // --- Add data points
                PopulationDistributionData data = new PopulationDistributionData()
                {
                    Row = i / 12,
                    Column = (i % 12) + 1,
                    Quantity = quantities[i],
                };

                // --- Collect unculled/culled quantities
                if (quantities[i] <= upperLimit &&
                    quantities[i] >= lowerLimit)
                {
                    m_unculledDataList.Add(data);
                    m_firstHalfDataPoint.Add(data);
                }
                else
                {
                    m_culledDataList.Add(data);
                }
            }

            // --- Get the mean and sigma for the scattered points
            double[] dvArray = new double[m_firstHalfDataPoint.Count];

            for (int i = 0; i < m_firstHalfDataPoint.Count; i++)
            {
                dvArray[i] = m_firstHalfDataPoint[i].Quantity;
            }

            m_firstHalfMean = m_standardDeviation.Average(dvArray);
            m_firstHalfSigma = m_standardDeviation.Sigma(dvArray);
        }

        #endregion First Half Calculation

        #region Second Half Calculation

        /// <summary>
        /// Calculate second half of the QPCR plate quantities
        /// </summary>
        private void CalculateSecondHalfResult(int plateIndex)
        {
            double upperLimit, lowerLimit;
            double[] quantities = new double[36];
            int index = 0;
            // Wells 60 to 95 make up the second half, which is rows 5 to 7.
            for (int i = 60; i < 96; i++)
            {
                quantities[index] = GetPopulationDistributionQuantity(plateIndex, i, SYBR_DYENAME);
                index++;
            }

            // The limits come from all 36 wells. The stored mean and sigma come from the kept
            // wells only.
            m_secondHalfMean = m_standardDeviation.Average(quantities);
            m_secondHalfSigma = m_standardDeviation.Sigma(quantities);

            upperLimit = (Math.Round((m_secondHalfMean + (3 * m_secondHalfSigma)), 0));
            lowerLimit = (Math.Round((m_secondHalfMean - (3 * m_secondHalfSigma)), 0));

            if (m_secondHalfDataPoint.Count > 0)
            {
                m_secondHalfDataPoint.Clear();
            }

            for (int i = 0; i < quantities.Length; i++)
            {
                // --- Add data points
                PopulationDistributionData data = new PopulationDistributionData()
                {
                    Row = i / 12 + 5,
                    Column = (i % 12) + 1,
                    Quantity = quantities[i],
                };

                // --- Collect unculled/culled quantities
                if (quantities[i] <= upperLimit &&
                    quantities[i] >= lowerLimit)
                {
                    m_unculledDataList.Add(data);
                    m_secondHalfDataPoint.Add(data);
                }
                else
                {
                    m_culledDataList.Add(data);
                }
            }

            // --- Get the mean and sigma for all the scattered points
            double[] dvArray = new double[m_secondHalfDataPoint.Count]; ;

            for (int i = 0; i < m_secondHalfDataPoint.Count; i++)
            {
                dvArray[i] = m_secondHalfDataPoint[i].Quantity;
            }

            m_secondHalfMean = m_standardDeviation.Average(dvArray);
            m_secondHalfSigma = m_standardDeviation.Sigma(dvArray);
        }

        public double GetPopulationDistributionQuantity(int plateIndex, int wellIndex, string targetName = SYBR_DYENAME)
        {
            // The population quantity is read from the combined-mode Cr curve for unknown wells.
            double quantity = GetQuantity(AnalysisMode.StandardCurveRelativeQuantitation, QpcrWellType.UNKNOWN, AnalysisTerm.dRn, plateIndex, wellIndex, targetName);
            // A selected well without a quantity counts as 0. An unselected well stays NaN and is
            // therefore culled.
            if (double.IsNaN(quantity) && m_multiPlateModel[plateIndex].PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex))
            {
                quantity = 0.0;
            }
            return quantity;
        }

        #endregion Second Half Calculation

        #region Big Red Button Data

        public double AddCulledDataPoint(int row, int column, double quantity)
        {
            // Removes the point at this row and column from whichever half still holds it, then
            // refits that half. The quantity argument is not used, and the culled and unculled
            // lists are not updated.
            if (m_firstHalfDataPoint.Any(d => d.Row == row && d.Column == column))
            {
                m_firstHalfDataPoint.RemoveAll(d => d.Row == row && d.Column == column);
                int index = 0;
                double[] dvArray = new double[m_firstHalfDataPoint.Count];

                foreach (var item in m_firstHalfDataPoint)
                {
                    dvArray[index] = item.Quantity;
                    index++;
                }

                m_firstHalfMean = m_standardDeviation.Average(dvArray);
                m_firstHalfSigma = m_standardDeviation.Sigma(dvArray);
            }
            else if (m_secondHalfDataPoint.Any(d => d.Row == row && d.Column == column))
            {
                m_secondHalfDataPoint.RemoveAll(d => d.Row == row && d.Column == column);
                int index = 0;
                double[] dvArray = new double[m_secondHalfDataPoint.Count];

                foreach (var item in m_secondHalfDataPoint)
                {
                    dvArray[index] = item.Quantity;
                    index++;
                }

                m_secondHalfMean = m_standardDeviation.Average(dvArray);
                m_secondHalfSigma = m_standardDeviation.Sigma(dvArray);
            }

            // If the point is in neither half, only the percentage is recomputed.
            CalculateDistinctPercentage();
            return m_distinctPercentage;
        }

        public double RemoveCulledDataPoint(int row, int column, double quantity)
        {
            int index = 0;

            PopulationDistributionData p = new PopulationDistributionData()
            {
                Row = row,
                Column = column,
                Quantity = quantity,
            };

            // Rows 0 to 2 belong to the first half and rows 5 to 7 to the second. A point in any
            // other row is not added, but the percentage is still recomputed.
            if (row > -1 && row < 3)
            {
                // Nothing here checks for duplicates, so adding an existing point again weights it
                // twice in the mean and sigma.
                m_firstHalfDataPoint.Add(p);
                double[] dvArray = new double[m_firstHalfDataPoint.Count];

                foreach (var item in m_firstHalfDataPoint)
                {
                    dvArray[index] = item.Quantity;
                    index++;
                }

                m_firstHalfMean = m_standardDeviation.Average(dvArray);
                m_firstHalfSigma = m_standardDeviation.Sigma(dvArray);
            }
            else if (row > 4 && row < 8)
            {
                m_secondHalfDataPoint.Add(p);
                double[] dvArray = new double[m_secondHalfDataPoint.Count];

                foreach (var item in m_secondHalfDataPoint)
                {
                    dvArray[index] = item.Quantity;
                    index++;
                }

                m_secondHalfMean = m_standardDeviation.Average(dvArray);
                m_secondHalfSigma = m_standardDeviation.Sigma(dvArray);
            }

            CalculateDistinctPercentage();
            return m_distinctPercentage;
        }


        #endregion Big Red Button Data

        /// <summary>
        /// Evaluator result changed, recompute the results
        /// </summary>
        /// <param name="sender">Object which originated the handler invocation</param>
        /// <param name="e">Event parameters for the handler.</param>
        private void ThresholdResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            // Any change in threshold cycles invalidates every fit, so the whole result is
            // recomputed.
            ComputeAndStoreResults();
        }
    }
}
