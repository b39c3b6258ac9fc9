/*
 * Runs an algorithm verification test. It asks the host for a packaged master file, unpacks it
 * into a temporary folder, and for each experiment file loads the experiment and recomputes its
 * analysis. It then compares the resulting table cell by cell against the CSV file with the same
 * base name. Per-assay verdicts and mismatch lines accumulate in a shared StringBuilder, while a
 * running percentage is pushed through TestProgressUpdated. Each return path of RunTest ends in
 * OnTestExecutionCompleted, which builds the report from that text and then calls DisposeModel to
 * delete the temporary folder and dispose any loaded model. Abort only raises a flag that the loop
 * polls between steps.
 */
namespace Agilent.AriaMx.Module.Qualification
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.IO;
    using Infrastructure;
    using Infrastructure.Interface;
    using Telerik.Reporting;
    using Util;
    using Storage;
    using System.Text;
    using Microsoft.Practices.ServiceLocation;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using ModelNew.PlateRun;
    using Localization;
    using Analysis;
    using Analysis.Models;
    using UndoRedo;

    public class SoftwareAlgorithmTest : ITest, ICleanable, IFilename
    {
        #region Fields

        /// <summary>
        /// Holds the report body: one passed or failed line per assay, optional description and
        /// mismatch lines, or a single error line on an early exit. RunTest empties it at the start
        /// of each run, and GenerateTestReports copies it into ResultsContent. CleanUp sets it to
        /// null and RunTest uses it without a check, so CleanUp belongs after the last run.
        /// </summary>
        private StringBuilder m_resultsStringBuilder = new StringBuilder();

        /// <summary>
        /// Set by Abort and polled between the steps of each assay. An abort therefore takes effect
        /// only at the next check, so a load or comparison already under way runs to completion
        /// first.
        /// </summary>
        private bool m_abort = false;

        /// <summary>
        /// Overall verdict for the run. It starts true in RunTest and is cleared by every failure
        /// path, including inside CompareAnalysisResults. GenerateTestReports and
        /// OnTestExecutionCompleted read it.
        /// </summary>
        private bool m_passed = true;

        /// <summary>
        /// Localized once, when the instance is created, and reused as the prefix of every error
        /// line.
        /// </summary>
        private string m_error = LocalizationManager.GetLocalizedString("Error");

        /// <summary>
        /// Set only after a file has been chosen. GenerateTestReports subtracts it from the current
        /// time, so the two earlier exits report an elapsed time based on whatever value the field
        /// already held.
        /// </summary>
        private DateTime m_startTime;

        /// <summary>
        /// Per-process temporary folder that receives the unpacked master file. It stays null until
        /// a file is chosen, and DisposeModel deletes it recursively when it is set.
        /// </summary>
        private string m_unpackFolder = null;

        /// <summary>
        /// Resolved from the service locator on first use in LoadExperiment and kept for later
        /// assays and runs.
        /// </summary>
        private IStorage m_storageManager = null;

        /// <summary>
        /// Running progress total, 0 to 100: 10 for unpacking, then 90 spread evenly over the
        /// assays (see the per-assay share in RunTest).
        /// </summary>
        private double m_progress = 0.0;

        /// <summary>
        /// Resolved on first use in GetActualAnalysisResults.
        /// </summary>
        private IAnalysisResults m_analysisResults;

        /// <summary>
        /// The experiment currently being checked. The loop disposes it at the end of each assay;
        /// if the loop leaves early, DisposeModel disposes whatever is still held here.
        /// </summary>
        private MultiPlateRunScreenSetModel m_model;

        /// <summary>
        /// Resolved on first use, either in the loop or in DisposeModel.
        /// </summary>
        private IExperimentService m_experimentService = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the Test file name.
        /// </summary>
        public string Filename { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Execute Software Algorithm Verification Test.
        /// </summary>
        public void Execute()
        {
            // Runs the whole test synchronously on the caller's thread. The verdict arrives
            // through TestExecutionCompleted rather than as a return value.
            this.RunTest();
        }

        /// <summary>
        /// This method is called when running test aborting is requested(by clicking STOP button).
        /// </summary>
        public void Abort()
        {
            // Only sets the flag; RunTest decides where to stop, and the run then reports through
            // TestExecutionCompleted with a null verdict.
            m_abort = true;
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// Software Algorithm Verification Test.
        /// </summary>
        private void RunTest()
        {
            // Resets per-run state so the same instance can run again. Progress and start time are
            // reset further down, once a file has been chosen.
            m_abort = false;
            m_passed = true;
            m_resultsStringBuilder.Length = 0;
            m_unpackFolder = null;

            // With no subscriber, no file can ever be supplied, so the run fails at once with a
            // single error line.
            if (TestInputRequired == null)
            {
                m_passed = false;

                string resultsHeader = string.Format("{0}: {1}", m_error, LocalizationManager.GetLocalizedString("TestInputIsRequired"));
                m_resultsStringBuilder.Append(resultsHeader);

                this.OnTestExecutionCompleted(m_resultsStringBuilder.ToString(), true);

                return;
            }

            // The handler receives this instance in TestInstance and must set Filename before
            // returning, because the value is read right after the call.
            TestInputRequired(this, new FileDialogEventArgs { TestInstance = this });

            // An empty or null name is treated as no file selected and ends the run as failed.
            if (string.IsNullOrEmpty(this.Filename))
            {
                m_passed = false;

                string resultsHeader = string.Format("{0}: {1}", m_error, LocalizationManager.GetLocalizedString("MasterFileIsNotSelected"));
                m_resultsStringBuilder.Append(resultsHeader);

                this.OnTestExecutionCompleted(m_resultsStringBuilder.ToString(), true);

                return;
            }

            // The start time is taken here, so the reported time covers unpacking, loading and
            // comparison only.
            m_startTime = DateTime.Now;
            m_progress = 0;
            ReportProgress(m_progress, LocalizationManager.GetLocalizedString("StartTest"));

            // Resolved anew on every run, unlike the services that are cached in fields.
            var packageStorageManager = ServiceLocator.Current.GetInstance<IPackage>();

            //Unpack zip file.
            m_unpackFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), LocalizationManager.Title, "SoftwareAlgorithmOQ", Process.GetCurrentProcess().Id.ToString());
            // The path includes the current process id, so two running instances of the
            // application unpack into different folders.
            if (!Directory.Exists(m_unpackFolder))
            {
                Directory.CreateDirectory(m_unpackFolder);
            }

            try
            {
                // Any unpack failure ends the run. The report gets a localized error line, while
                // the exception message goes only to the progress channel.
                packageStorageManager.Unpack(this.Filename, m_unpackFolder);
            }
            catch (Exception exc)
            {
                m_passed = false;
                string resultsHeader = string.Format("{0}: {1}", m_error, LocalizationManager.GetLocalizedString("UnableUnpackMasterFile"));
                m_resultsStringBuilder.Append(resultsHeader);

                ReportProgress(m_progress, exc.Message);

                this.OnTestExecutionCompleted(m_resultsStringBuilder.ToString(), true);

                return;
            }

            // Unpacking accounts for the first 10 percent.
            ReportProgress(m_progress += 10, string.Format(LocalizationManager.GetLocalizedString("UnpackMasterFile"), this.Filename));

            // Lists only the top level of the folder, not subfolders, and returns full paths.
            string[] strExperimentFiles = Directory.GetFiles(m_unpackFolder);

            //Get all experiment files from master file folder
            var assayResultFileList = strExperimentFiles.Where(n => Path.GetExtension(n) == StorageData.EXPERIMENT_EXT).ToList();
            // The extension filter above uses string ==, so it is case-sensitive and exact.
            int total = assayResultFileList.Count();

            // A package with no experiment files fails the run rather than passing vacuously.
            if (total == 0)
            {
                m_passed = false;

                string resultsHeader = string.Format("{0}: {1}", m_error, LocalizationManager.GetLocalizedString("NoAssayIsFound"));
                m_resultsStringBuilder.Append(resultsHeader);

                this.OnTestExecutionCompleted(m_resultsStringBuilder.ToString(), true);

                return;
            }

            // Each assay advances progress by three times this share, whether its CSV exists or
            // not, so the run ends at 10 + 90 = 100. For example, 4 assays give 7.5 per step and
            // 22.5 per assay.
            double percent = 30d / total;             

            // Any exception thrown while loading, analysing or comparing stops the whole run, and
            // the remaining assays are skipped.
            try
            {
            foreach (var expectedResultsFile in assayResultFileList)
            {
                if (m_abort)
                {
                    break;
                }

                // The experiment file's base name pairs it with its CSV and labels its lines in
                // the report.
                string assayName = Path.GetFileNameWithoutExtension(expectedResultsFile);

                // The CSV with the same base name in the same folder holds the expected values for
                // this experiment.
                string actualResultsFile = Path.Combine(m_unpackFolder, assayName + ".csv");
                
                string[] expectedResults;

                // Both the experiment file and its CSV must be present for the assay to be
                // compared.
                if (File.Exists(actualResultsFile))
                {
                    if (m_abort)
                    {
                        break;
                    }

                    // Open the results files to get the expected results.
                    expectedResults = File.ReadAllLines(actualResultsFile);

                    ReportProgress(m_progress += percent, string.Format(LocalizationManager.GetLocalizedString("ReadAssayResults"), assayName));
                }
                else
                {
                    // A missing CSV fails the assay and the run but does not stop the loop. The
                    // next line adds all three step shares at once to keep the progress total
                    // right.
                    m_resultsStringBuilder.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("QualificationUIResultFailed"), assayName));
                    m_resultsStringBuilder.AppendLine(string.Format("   {0}: {1}", m_error, LocalizationManager.GetLocalizedString("ResultsFileMissing")));
                    m_resultsStringBuilder.AppendLine();

                    ReportProgress(m_progress += percent * 3, string.Format("{0}: {1}", m_error, LocalizationManager.GetLocalizedString("ResultsFileMissing")));
                    m_passed = false;

                    continue;
                }

                if (m_abort)
                {
                    break;
                }

                // Create an experiment from the assay file, and with that get the actual analysis results to compare.
                ReportProgress(m_progress += percent, string.Format(LocalizationManager.GetLocalizedString("LoadExperimentFile"), assayName));

                if (m_abort)
                {
                    break;
                }

                // Directory.GetFiles already returned full paths, and Path.Combine returns a
                // rooted second argument unchanged, so this passes the experiment file's own path.
                m_model = LoadExperiment(Path.Combine(m_unpackFolder, expectedResultsFile));

                if (m_abort)
                {
                    break;
                }

                // Row i and column j of this table are compared with line i and field j of the
                // CSV.
                object[,] actualResults = GetActualAnalysisResults(m_model);

                if (m_abort)
                {
                    break;
                }

                ReportProgress(m_progress += percent, string.Format(LocalizationManager.GetLocalizedString("CompareAssayResults"), assayName));

                // Do comparison of values and log any mismatches.
                Tuple<bool, string> result = CompareAnalysisResults(actualResults, expectedResults);

                // An abort here skips the verdict line, so this assay does not appear in the
                // report.
                if (m_abort)
                {
                    break;
                }
                // The text after the first line of the first plate run's Note becomes the
                // description. For example, a Note of "Title\r\nLine A\r\nLine B" splits into
                // "Title", "\nLine A" and "\nLine B", giving "Line ALine B". A one-line Note
                // leaves it null, and a null Note makes Regex.Split throw, which the catch below
                // records as an error.
                string exDescription = null;
                string[] exDescriptionLines = Regex.Split(m_model[0].Note, "\r");
                if (exDescriptionLines.Length > 1)
                {
                    for (int i = 1; i < exDescriptionLines.Length; i++)
                    {
                        exDescription +=  exDescriptionLines[i].Replace("\n", string.Empty);
                    }
                }

                // If everything passed, then set the comparison status.
                if (result.Item1)
                {
                    // A pass line plus an optional description; no mismatch text is added.
                    m_resultsStringBuilder.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("QualificationUIResultPassed"), assayName));
                    if (exDescription != null)
                    {
                        m_resultsStringBuilder.AppendLine(string.Format("{0}: {1}", LocalizationManager.Description, exDescription));
                        m_resultsStringBuilder.AppendLine();
                    }
                }
                else
                {
                    // A fail line, an optional description, then every mismatch line collected by
                    // CompareAnalysisResults.
                    m_resultsStringBuilder.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("QualificationUIResultFailed"), assayName));
                    if (exDescription != null)
                    {
                        m_resultsStringBuilder.AppendLine(string.Format("{0}: {1}", LocalizationManager.Description, exDescription));
                        m_resultsStringBuilder.AppendLine();
                    }
                    m_resultsStringBuilder.AppendLine(result.Item2);
                }

                // Lazily resolved here so that each assay's model can be closed before the next is
                // loaded.
                if (m_experimentService == null)
                {
                    m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                }

                // The selected experiment is marked as closing before the model is disposed, the
                // same order DisposeModel uses.
                if (m_experimentService != null)
                {

                    // Dispose model
                    m_experimentService.ClosingExperimentKey = m_experimentService.SelectedExperimentKey;
                    m_model.Dispose();
                    m_model = null;      
                }
            }
            }
            catch (Exception exc)
            {
                // The exception message goes both into the report and to the progress channel, and
                // the run ends with a null verdict.
                m_passed = false;
                m_resultsStringBuilder.AppendLine(string.Format("{0}: {1}", m_error, exc.Message));

                ReportProgress(m_progress, exc.Message);

                this.OnTestExecutionCompleted(m_resultsStringBuilder.ToString(), true);

                return;
            }

            // Only a loop that ran to completion reports the m_passed verdict; an abort reports a
            // null verdict, as cancelled.
            if (!m_abort)
            {
                this.OnTestExecutionCompleted(LocalizationManager.GetLocalizedString("TestCompleted"), false);
            }
            else
            {
                this.OnTestExecutionCompleted(LocalizationManager.GetLocalizedString("TestIsCancelled"), true);
            }
        }

        /// <summary>
        /// Loads the experiment from the file and returns the screen set
        /// </summary>
        /// <param name="filename">The name of the experiment file.</param>
        /// <returns></returns>
        private MultiPlateRunScreenSetModel LoadExperiment(string filename)
        {
            // Loads the experiment as a screen set and builds its plate analysis for the first
            // plate run's protocol type. Only when that run has instrument data does it recompute
            // the well, scatter-plot and melt-curve results, using the settings stored in the
            // screen set. A file that does not load as a MultiPlateRunScreenSetModel yields null
            // from the "as" cast, so the next statement throws and RunTest's catch records the
            // error.
            if (m_storageManager == null)
            {
                m_storageManager = ServiceLocator.Current.GetInstance<IStorage>();
            }

            // load the model 
            var screenSetModel = m_storageManager.Load(filename, StorageOption.Experiment, false, false) as MultiPlateRunScreenSetModel;

            // create the analysis model
            screenSetModel.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(screenSetModel[0].CurrentProtocolType, screenSetModel);

            // if we have plate run data, then we need to compute the analysis result
            if (screenSetModel[0].PlateRunInstrumentData.HaveData)
            {
                // For HRM runs when the application configuration disables HRM, the feature is
                // switched on in the calibration data for the recomputation. At the end of the
                // method it is set back to the configuration value.
                var isHRMEnabledInFeature = ApplicationConfigurations.EnableHRMFeature;
                if (screenSetModel[0].CurrentProtocolType == Configuration.ProtocolType.HRM && !isHRMEnabledInFeature)
                {
                    screenSetModel[0].AnalysisScreenModel.HRMCalibrationData.EnableHRMFeature = true;
                }

                // The run state is set before any of the results below are computed.
                screenSetModel[0].CurrentPlateRunState = PlateRunState.NewAnalyzed;

                var analysisResults = screenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
                // Each result type is recomputed only if the plate analysis produced it.
                if (analysisResults.ContainsKey(Model.Analysis.AnalysisResultType.WellAnalysisResult))
                {
                    var wellAnalysisResult = analysisResults[Model.Analysis.AnalysisResultType.WellAnalysisResult] as Model.Analysis.Results.WellAnalysisResult;
                    if (wellAnalysisResult != null) wellAnalysisResult.ComputeAnalysisResult(false, true);
                }

                if (analysisResults.ContainsKey(Model.Analysis.AnalysisResultType.ScatterPlotAnalysisResult))
                {
                    var alleleDiscriminationAnalysisResult = analysisResults[Model.Analysis.AnalysisResultType.ScatterPlotAnalysisResult] as Model.Analysis.Results.ScatterPlotAnalysisResult;

                    var isAlleleDiscriminationFluorescenceProbe = screenSetModel[0].CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe;

                    var alleleDiscriminationAnalysisSettings = new AlleleDiscriminationAnalysisSettingData(
                        screenSetModel.AnalysisModel.ScreenSettings,
                        isAlleleDiscriminationFluorescenceProbe);

                    // The first argument is 0, and the second is the stored LastCycle minus one;
                    // for example, 40 becomes 39.
                    alleleDiscriminationAnalysisResult.SetAnalysisLastCycleNumber(
                        0,
                        screenSetModel[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.LastCycle - 1);

                    // The scatter points use the threshold term when UseCt is set, and the allele
                    // real-time term otherwise.
                    if (alleleDiscriminationAnalysisSettings.UseCt)
                    {
                        alleleDiscriminationAnalysisResult.ScatterPointType = screenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                    }
                    else
                    {
                        alleleDiscriminationAnalysisResult.ScatterPointType = screenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm;
                    }

                    var dict = alleleDiscriminationAnalysisResult.ScatterPlotResults;
                    // Only the entry at key 0 is re-evaluated.
                    if (dict.Count > 0)
                    {
                        var alleleDiscriminationAnalysis = screenSetModel[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings;

                        // This re-computes whether the points are in the allele zone or not
                        // This isn't done in the caching process
                        foreach (var point in dict[0])
                        {
                            // Only the first zone whose AlleleGroup matches is used. A point with
                            // no matching zone keeps its existing IsIncluded value.
                            var result = alleleDiscriminationAnalysis.RectangleZoneDataList.Where(n => n.AlleleGroup == point.AlleleGroup);

                            if (result.Count() > 0)
                            {
                                var rectangleDataItem = result.First();

                                // All four bounds are inclusive. For example, with X from 0.5 to 2
                                // and Y from 0 to 1, a point at (2, 0.3) is included.
                                point.IsIncluded = point.XValue >= rectangleDataItem.MinX &&
                                                   point.XValue <= rectangleDataItem.MaxX &&
                                                   point.YValue >= rectangleDataItem.MinY &&
                                                   point.YValue <= rectangleDataItem.MaxY;
                            }
                        }
                    }
                }

                if (analysisResults.ContainsKey(Model.Analysis.AnalysisResultType.MeltCurveAnalysisResult))
                {
                    // Every melt-curve parameter is copied from the stored screen settings before
                    // computation.
                    var meltCurveAnalysisSettings = new Model.Analysis.Results.Model.MeltCurveAnalysisSettingData(screenSetModel.AnalysisModel.ScreenSettings);
                    var meltCurveResult = (Model.Analysis.Results.MeltCurveAnalysisResult)analysisResults[Model.Analysis.AnalysisResultType.MeltCurveAnalysisResult];

                    meltCurveResult.MinTemperatureRange = meltCurveAnalysisSettings.MinTempRangeValue;
                    meltCurveResult.MaxTemperatureRange = meltCurveAnalysisSettings.MaxTempRangeValue;
                    meltCurveResult.ApplySmoothing = meltCurveAnalysisSettings.IsApplySmoothing;
                    meltCurveResult.NumberOfTMProducts = meltCurveAnalysisSettings.MaxNumberOfTmProducts;
                    meltCurveResult.SGFilterPoints = (int)meltCurveAnalysisSettings.SmoothingPoints;
                    meltCurveResult.SetNormalization(meltCurveAnalysisSettings.Normalization);
                    // When the minimum peak-height option is off, both thresholds are zeroed
                    // rather than left at earlier values.
                    if (meltCurveAnalysisSettings.IsMinPeakHeightEnabled)
                    {
                        meltCurveResult.MeltingProductTemperatureThresholdMinusRN = meltCurveAnalysisSettings.MinPeakHeightMinusRn;
                        meltCurveResult.MeltingProductTemperatureThreshold = meltCurveAnalysisSettings.MinPeakHeight;
                    }
                    else
                    {
                        meltCurveResult.MeltingProductTemperatureThreshold = 0.0;
                        meltCurveResult.MeltingProductTemperatureThresholdMinusRN = 0.0;
                    }

                    if (meltCurveResult != null)
                    {
                        meltCurveResult.ComputeAnalysisResult(false);
                    }
                }

                // This restores the configuration value, not the value the calibration data held
                // before the change above.
                if (screenSetModel[0].CurrentProtocolType == Configuration.ProtocolType.HRM)
                {
                    screenSetModel[0].AnalysisScreenModel.HRMCalibrationData.EnableHRMFeature = isHRMEnabledInFeature;
                }
            }

            // Without instrument data the model is returned with its analysis built but not
            // recomputed, and its result table is compared as is.
            return screenSetModel;
        }

        /// <summary>
        /// Return a multi-dimensional array of values passed to the function
        /// </summary>
        /// <param name="model">The screen set model.</param>
        /// <returns>The multi-dimensional array</returns>
        private object[,] GetActualAnalysisResults(MultiPlateRunScreenSetModel model)
        {
            // Cached after the first lookup and reused for every assay.
            if (m_analysisResults == null)
            {
                m_analysisResults = ServiceLocator.Current.GetInstance<IAnalysisResults>();
            }

            // Row 0 of the returned table supplies the column headers used in mismatch messages.
            return m_analysisResults.GetResultTableData(model, 0, true);
        }

        /// <summary>
        /// Return a tuple with the first item being a boolean indicating whether all values matched in 
        /// the comparison, and the second item is a description of the mismatches
        /// </summary>
        /// <param name="actualResults">A multi-dimensional array of actual results</param>
        /// <param name="expectedResults">An array of the expected results from the assay results file "expectedResultsFile"</param>
        /// <returns></returns>
        private Tuple<bool, string> CompareAnalysisResults(object[,] actualResults, string[] expectedResults)
        {
            // Becomes false on the first numeric mismatch, but the scan continues so every
            // mismatch is listed.
            bool result = true;
            StringBuilder filedMismatches = new StringBuilder();
            string[] targetStrings;

            // Target column used on well lines when the "Replicate/Well" or "Well" header line has
            // no "Target" field.
            int targetIndexInRepWell = 3;

            // the index of Replicate/Well line
            int indexOfRepWellLine = -1;
            bool isTargetDataLine = false;
            bool isRepWellDataLine = false;

            // Lines are matched by position, so the actual table needs at least as many rows and
            // columns as the CSV. Otherwise indexing throws, and RunTest's catch records the
            // error.
            for (int i = 0; i < expectedResults.Length; i++)
            {
                // Header detection runs only until the well header line is found; after it, every
                // line is compared as data.
                if (!isRepWellDataLine)
                {
                    targetStrings = expectedResults[i].Split(',');
                    string targetString = targetStrings[0].Trim();
                    // A "Target" line starts the per-target section and is compared like a data
                    // line, because there is no continue here.
                    if (targetString == "Target")
                    {
                        isTargetDataLine = true;
                    }
                    else if (targetString == "Replicate/Well" || targetString == "Well")
                    {
                        // The well header line itself is not compared. It only records its row
                        // index and where the Target column is.
                        isRepWellDataLine = true;
                        isTargetDataLine = false;

                        indexOfRepWellLine = i;
                        for (int k = 0; k < targetStrings.Length; k++)
                        {
                            if (targetStrings[k].Trim() == "Target")
                            {
                                targetIndexInRepWell = k;
                                break;
                            }
                        }

                        continue;
                    }
                }

                // A plain comma split with no quote handling, so a quoted value containing a comma
                // shifts the later fields.
                string[] fieldData = expectedResults[i].Split(',');

                for (int j = 0; j < fieldData.Length; j++)
                {
                    // A null cell is written back into the table as an empty string, so an empty
                    // CSV field matches it.
                    if (actualResults[i, j] == null)
                    {
                        actualResults[i, j] = string.Empty;
                    }

                    // Compare field data.
                    if ((fieldData[j].ToLower() != actualResults[i, j].ToString().ToLower()))
                    {
                        // They aren't string equivalents so attempt do compare actual values that aren't string equivalent
                        double expectedDouble = double.NaN;
                        // Expected values are parsed with the invariant culture and any number
                        // style, while actual values are parsed with the current culture and
                        // default style.
                        bool expectedIsDouble = Double.TryParse(fieldData[j], NumberStyles.Any, CultureInfo.InvariantCulture, out expectedDouble);
                        double actualDouble = double.NaN;
                        bool actualIsDouble = double.TryParse(actualResults[i, j].ToString(), out actualDouble);

                        // A pair counts as a mismatch only when both sides parse as numbers. Text
                        // differences and text against number are ignored.
                        if (expectedIsDouble)
                        {
                            // if it's not a double, then we don't want to compare it
                            // flagging it as a mismatch would be too difficult to associate with TFS tests, because there are expected
                            // mismatches
                            if (actualIsDouble)
                            {
                                // We're only comparing to 10 decimal digits since close but not exactly the same matches are still fine at that level
                                // Any closer will only cause mismatches due to floating point errors
                                if (Math.Round(expectedDouble, 10) != Math.Round(actualDouble, 10))
                                {
                                    // Rounding to 10 decimal places means 2.50000000001 and
                                    // 2.50000000003 match, while 2.5000000001 and 2.5000000003 do
                                    // not. Values on either side of a rounding step can also
                                    // differ: 0.00000000004 rounds to 0 but 0.00000000006 rounds
                                    // to 0.0000000001.
                                    result = false;
                                    string dataMismatchString = string.Empty;

                                    string actual = null;
                                    if (actualIsDouble)
                                    {
                                        // The actual value is formatted with the invariant
                                        // culture, so the message shows it in the same form as the
                                        // CSV.
                                        actual = actualDouble.ToString(CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        actual = actualResults[i, j].ToString();
                                    }

                                    if (isTargetDataLine)
                                    {
                                        // A target line's message uses the line's first field as
                                        // the target name and the table's row-0 header for column
                                        // j.
                                        dataMismatchString = GenerateTargetDataMismatchString(fieldData[0], actualResults[0, j].ToString(), fieldData[j], actual);
                                    }
                                    else if (isRepWellDataLine)
                                    {
                                        // A well line's message uses the headers from the well
                                        // header row plus this line's well and target fields.
                                        dataMismatchString = GenerateDataMismatchString(actualResults[indexOfRepWellLine, 0].ToString(), fieldData[0], fieldData[targetIndexInRepWell], actualResults[indexOfRepWellLine, j].ToString(), fieldData[j], actual);
                                    }
                                    

                                    // On lines before any header, neither branch runs, so the
                                    // assay fails but an empty line is added.
                                    filedMismatches.AppendLine(dataMismatchString);
                                    // Each mismatch is also sent as a progress message at the
                                    // unchanged percentage, followed by a 10 ms sleep per
                                    // mismatch.
                                    this.ReportProgress(m_progress, dataMismatchString);
                                    System.Threading.Thread.Sleep(10);
                                }
                            }
                        }
                    }
                }
            }

            if (!result)
            {
                // Clears the run verdict here as well, independent of how the caller handles the
                // tuple.
                m_passed = false;
            }

            // The tuple holds the verdict and the newline-separated mismatch lines, which are
            // empty when everything matched.
            return Tuple.Create(result, filedMismatches.ToString());
        }

        /// <summary>
        /// Generate normal data mismatch string
        /// </summary>
        /// <param name="wellField">Well column header</param>
        /// <param name="well">Well</param>
        /// <param name="target">Target</param>
        /// <param name="field">Field</param>
        /// <param name="expected">Expected result</param>
        /// <param name="actual">Actual result</param>
        /// <returns>Formatted mismatch string</returns>
        private string GenerateDataMismatchString(string wellField, string well, string target, string field, string expected, string actual)
        {
            // The localized template receives, in order, the well header, well, target, column
            // header, expected value and actual value as placeholders {0} to {5}.
            return string.Format(LocalizationManager.GetLocalizedString("DataMismatch"), wellField, well, target, field, expected, actual);
        }

        /// <summary>
        /// Generate target data mismatch string
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="field">Field</param>
        /// <param name="expected">Expected result</param>
        /// <param name="actual">Actual result</param>
        /// <returns>Formatted mismatch string</returns>
        private string GenerateTargetDataMismatchString(string target, string field, string expected, string actual)
        {
            // Placeholders {0} to {3} are the target, column header, expected value and actual
            // value.
            return string.Format(LocalizationManager.GetLocalizedString("TargetDataMismatch"), target, field, expected, actual);
        }

        /// <summary>
        /// Create Reports
        /// </summary>
        /// <returns></returns>
        private List<Report> GenerateTestReports()
        {
            // Builds a single report with a specification block (name, description, status,
            // elapsed time) and a results block taken from the accumulated text.
            string reportTitle = LocalizationManager.GetLocalizedString("SoftwareAlgorithmVerificationTest");

            string header = String.Format("{0} - {1}", LocalizationManager.GetLocalizedString("TestSpecifications"), reportTitle);

            StringBuilder sbDescriptionContent = new StringBuilder();
            sbDescriptionContent.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("Name"), reportTitle));
            sbDescriptionContent.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("Description"), LocalizationManager.GetLocalizedString("SoftwareAlgorithmVerificationTestDescription")));
            // Status comes from m_passed alone, so a cancelled run that had no failures shows as
            // passed here.
            if (m_passed)
            {
                sbDescriptionContent.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("TestStatus"), LocalizationManager.GetLocalizedString("ExecutedPassed")));
            }
            else
            {
                sbDescriptionContent.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("TestStatus"), LocalizationManager.GetLocalizedString("ExecutedFailed")));
            }

            // Elapsed seconds are truncated, not rounded; for example, 125.9 seconds is passed to
            // TimeParser.Parse as 125.
            sbDescriptionContent.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("ApproximateTime"), TimeParser.Parse((int)(DateTime.Now - m_startTime).TotalSeconds)));

            var descriptionContent = sbDescriptionContent.ToString();

            string resultHeader = String.Format("{0} - {1}", LocalizationManager.GetLocalizedString("TestRunResults"), reportTitle);

            string resultContent = m_resultsStringBuilder.ToString();

            SoftwareAlgorithmTestReport testReport = new SoftwareAlgorithmTestReport();
            testReport.Header = header;
            testReport.Description = descriptionContent;
            testReport.ResultsHeader = resultHeader;
            testReport.ResultsContent = resultContent;

            // Always a one-element list.
            return new List<Report> { testReport };
        }

        /// <summary>
        /// TestExecutionCompleted event handler
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isAborted"></param>
        private void OnTestExecutionCompleted(string message, bool isAborted)
        {
            // A true isAborted sends a null verdict. Every early exit in RunTest passes true, so
            // errors report a null verdict just as a cancellation does.
            if (this.TestExecutionCompleted != null)
            {
                if (isAborted)
                {
                    // The report is built before DisposeModel runs, while the results text and
                    // start time are still set.
                    this.TestExecutionCompleted(this, new ExecutionCompletedEventArgs(null, message, GenerateTestReports()));
                }
                else
                {
                    this.TestExecutionCompleted(this, new ExecutionCompletedEventArgs(m_passed, message, GenerateTestReports()));
                }
            }

            // Cleanup runs whether or not anyone subscribed to the event.
            DisposeModel();
        }

        /// <summary>
        /// ProgressUpdated event handler
        /// </summary>
        /// <param name="progressPercentage"></param>
        /// <param name="message"></param>
        private void ReportProgress(double progressPercentage, string message)
        {
            // Does nothing when no one subscribes, so progress calls never fail for lack of a
            // listener.
            if (this.TestProgressUpdated != null)
            {
                this.TestProgressUpdated(this, new ProgressUpdatedEventArgs(progressPercentage, message));
            }
        }

        /// <summary>
        /// Dispose model
        /// </summary>
        private void DisposeModel()
        {
            // Deletes the whole unpacked package, including the experiment and CSV files.
            if (m_unpackFolder != null && System.IO.Directory.Exists(m_unpackFolder))
            {
                System.IO.Directory.Delete(m_unpackFolder, true);
            }

            if (m_experimentService == null)
            {
                m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            }

            if (m_experimentService != null)
            {
                // Clears the changed flag on every undo/redo manager of the selected experiment
                // before marking it as closing.
                var undoRedoManagers = m_experimentService.GetUndoRedoManagers(m_experimentService.SelectedExperimentKey);
                foreach (var undoRedoManager in undoRedoManagers)
                {
                    undoRedoManager.Value.IsChanged = false;
                }
                m_experimentService.ClosingExperimentKey = m_experimentService.SelectedExperimentKey;
            }

            // Dispose model
            if (this.m_model != null)
            {
                // Reached when the loop left early, by abort or exception, while a model was still
                // held.
                this.m_model.Dispose();
                this.m_model = null;
            }
        }

        /// <summary>
        /// Pause run software algorithm verification test
        /// </summary>
        private void Pause()
        {
            // Unlike ReportProgress, this raises the event without a null check, so a subscriber
            // must be attached before it is called.
            this.TestExecutionPaused(this, new ProgressPausedEventArgs(null, true));
        }

        #endregion

        #region Events

        /// <summary>
        /// Indicates that test is Completed event
        /// </summary>
        public event EventHandler<ExecutionCompletedEventArgs> TestExecutionCompleted;

        /// <summary>
        /// Indicates that test changed Completed status event
        /// </summary>
        public event EventHandler<ProgressUpdatedEventArgs> TestProgressUpdated;

        /// <summary>
        /// Indicates that test requires user interaction event
        /// </summary>
        public event EventHandler<InputRequiredEventArgs> TestInputRequired;

        /// <summary>
        /// Indicates that test execution is paused event
        /// </summary>
        public event EventHandler<ProgressPausedEventArgs> TestExecutionPaused;

        #endregion

        #region ICleanable Members

        /// <summary>
        /// Only releases the results text; the temporary folder and model are handled by
        /// DisposeModel at the end of each run.
        /// </summary>
        public void CleanUp()
        {
            if (this.m_resultsStringBuilder != null)
            {
                this.m_resultsStringBuilder.Clear();
                this.m_resultsStringBuilder = null;
            }
        }

        #endregion
    }
}
