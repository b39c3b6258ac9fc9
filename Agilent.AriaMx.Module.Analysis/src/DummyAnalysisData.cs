/*
 * Fills the first plate of a multi-plate run model with fluorescence readings and then asks that
 * plate's analysis object to compute its results. The readings come either from fixed CSV files
 * beside the executable or from an instrument export the caller names. The fixed-file loaders open
 * their file, call ResetInstrumentData, skip one header line, and store each row in nested
 * dictionaries keyed by segment, element, well, optical path, step and cycle. They then cast the
 * plate analysis to the class they expect and call ComputeAnalysisResult on the results that class
 * needs. GetPathNumberForDye turns each dye name into the optical path key. The import loader also
 * validates the header and dyes, may rebuild the default optical path list, and reports its
 * outcome through ImportInstrumentMsg and through events tagged with the key given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Test and import loader: fills the first plate of MultiPlateRunScreenSetModel with
    /// fluorescence readings and triggers analysis. MultiPlateRunScreenSetModel must be set before
    /// any loader or ResetInstrumentData is called; LoadImportInstrumentData sets it itself.
    /// </summary>
    public class DummyAnalysisData : IDisposable
    {
        /// <summary>
        /// Tag sent as the key of each event this class publishes: the dye-setting update, run stop
        /// and load completed. It is set once in the constructor and never changed, so one instance
        /// always reports under one key.
        /// </summary>
        private string m_key;
        /// <summary>
        /// Backing store for ImportInstrumentMsg. LoadImportInstrumentData writes this field
        /// directly rather than through the setter, so its messages skip the same-value check.
        /// </summary>
        private string m_importInstrumentMsg;
        /// <summary>
        /// Only LoadImportInstrumentData publishes through this aggregator. The fixed-file loaders
        /// and ResetInstrumentData publish nothing.
        /// </summary>
        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// Stores only the aggregator and the key. MultiPlateRunScreenSetModel stays null until it
        /// is assigned, so calling a fixed-file loader or ResetInstrumentData first throws
        /// NullReferenceException at the first plate lookup.
        /// </summary>
        public DummyAnalysisData(IEventAggregator eventAggregator, string key)
        {
            m_eventAggregator = eventAggregator;
            m_key = key;
        }

        public string InputFileName { get; set; }
        /// <summary>
        /// The run model every method works on. Of it, only the plate at index 0 and the model's
        /// AnalysisModel are read or written here.
        /// </summary>
        public MultiPlateRunScreenSetModel MultiPlateRunScreenSetModel { get; set; }

        /// <summary>
        /// Only stores the text; setting the same value again is a no-op.
        /// </summary>
        public string ImportInstrumentMsg
        {
            get
            {
                return m_importInstrumentMsg;
            }

            set
            {
                // String equality compares values, so a different string instance with the same
                // text also returns early, and setting null when the message is already null does
                // nothing.
                if (m_importInstrumentMsg == value)
                {
                    return;
                }

                m_importInstrumentMsg = value;
            }
        }

        /// <summary>
        /// Returns the optical path for a dye: the path the plate protocol assigns it if any,
        /// otherwise its default index. The result can still be -1, which callers must treat as no
        /// path.
        /// </summary>
        public int GetPathNumberForDye(string dyeName)
        {
            int opticNumber = -1;
            // Dye lookups always use the first plate's protocol, so the same dye name gives the
            // same path number for every row of a file.
            SinglePlateRunScreenSetModel plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
            // The assigned lookup runs first, so a dye that the plate setup has placed on a
            // specific path is stored under that path and not under its default position.
            opticNumber = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(dyeName);
            if (opticNumber != -1)
            {
                return opticNumber;
            }

            // Reached only when the assigned lookup gave -1. Whatever this fallback returns,
            // including -1, is passed back unchanged.
            opticNumber = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.GetDefaultDyeIndex(dyeName);

            return opticNumber;
        }

        /// <summary>
        /// Maps the well-type text to a QpcrWellType and is case-sensitive; any other text,
        /// including lowercase, gives null.
        /// </summary>
        public IWellType GetWellType(string wellType)
        {
            // The comparison is ordinal. A null argument matches no case and falls through to
            // default, so it also gives null.
            switch (wellType)
            { 
                case "CALIBRATOR":
                    return QpcrWellType.CALIBRATOR;
                case "UNKNOWN":
                    return QpcrWellType.UNKNOWN;
                case "NTC":
                    return QpcrWellType.NTC;
                case "NAC":
                    return QpcrWellType.NAC;
                case "STANDARD":
                    return QpcrWellType.STANDARD;
                default:
                    // Callers must check for null before using the result as a well type.
                    return null;
            }
        }

        /// <summary>
        /// Loads the bundled ScatterPlotRTData.csv as one cycle per well and dye, then runs CT and
        /// scatter-plot analysis. It needs the plate analysis to be an AlleleDiscriminationAnalysis
        /// and SegmentDataList[1].SegmentElementData[0] to already hold WellData and PathData for
        /// every well and path in the file, because nothing is created here.
        /// </summary>
        public void SetupScatterPlotDummyData_PlateRead()
        {
            // Declared outside the try so that the finally block can close whatever was opened,
            // even when opening, parsing or analysis throws.
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                // The multi-plate model is kept to reach AnalysisModel at the end, and
                // plateRunScreenSetModel is its first plate, which holds the protocol and the
                // readings.
                MultiPlateRunScreenSetModel plateRunScreenSetModel2 = this.MultiPlateRunScreenSetModel;
                SinglePlateRunScreenSetModel plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
                var protocol = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                var shallowPlateSelection = plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection;
                // Every well is first marked not in use; only the replicate indexes below are then
                // set.
                for (int i = 0; i < protocol.WellCount; i++)
                {
                    protocol[i].WellType = QpcrWellType.NOT_IN_USE;
                }

                // Replicate groups run down columns 12 wells apart. Example: wells 0, 12 and 24
                // form group 1, and 36, 48 and 60 form group 2.
                protocol[0].ReplicateIndex = 1;
                protocol[12].ReplicateIndex = 1;
                protocol[24].ReplicateIndex = 1;
                protocol[36].ReplicateIndex = 2;
                protocol[48].ReplicateIndex = 2;
                protocol[60].ReplicateIndex = 2;

                // Columns 1 to 3 of the first three rows, at wells 1–3, 13–15 and 25–27, form odd
                // groups 3, 5 and 7, one group per column. The next three rows, at wells 37–39,
                // 49–51 and 61–63, form the matching even groups 4, 6 and 8.
                protocol[1].ReplicateIndex = 3;
                protocol[2].ReplicateIndex = 5;
                protocol[3].ReplicateIndex = 7;
                protocol[13].ReplicateIndex = 3;
                protocol[14].ReplicateIndex = 5;
                protocol[15].ReplicateIndex = 7;
                protocol[25].ReplicateIndex = 3;
                protocol[26].ReplicateIndex = 5;
                protocol[27].ReplicateIndex = 7;

                protocol[37].ReplicateIndex = 4;
                protocol[38].ReplicateIndex = 6;
                protocol[39].ReplicateIndex = 8;
                protocol[49].ReplicateIndex = 4;
                protocol[50].ReplicateIndex = 6;
                protocol[51].ReplicateIndex = 8;
                protocol[61].ReplicateIndex = 4;
                protocol[62].ReplicateIndex = 6;
                protocol[63].ReplicateIndex = 8;

                // Column 4 follows the same pattern: wells 4, 16 and 28 form group 9, and wells
                // 40, 52 and 64 form group 10. Wells not listed keep whatever ReplicateIndex they
                // already had.
                protocol[4].ReplicateIndex = 9;
                protocol[16].ReplicateIndex = 9;
                protocol[28].ReplicateIndex = 9;
                protocol[40].ReplicateIndex = 10;
                protocol[52].ReplicateIndex = 10;
                protocol[64].ReplicateIndex = 10;

                // Application.StartupPath is the folder of the running executable, so the CSV must
                // sit beside it. If the file cannot be opened, the FileStream constructor throws
                // before ResetInstrumentData runs, and the old readings stay untouched.
                string filePath = Path.Combine(Application.StartupPath, "ScatterPlotRTData.csv");
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);

                ResetInstrumentData();

                // Must come after ResetInstrumentData, which keeps segment 1 element 0 and clears
                // its values.
                var segmentElementData = plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData[0];
                // Acts as a flag: it stays 0 until the first line has been read and discarded,
                // then becomes 1 for every later line.
                int first = 0;
                while (!sr.EndOfStream)
                {
                    if (first == 0)
                    {
                        first = 1;
                        // The header's content is not checked. Whatever the first line holds, it
                        // is skipped.
                        sr.ReadLine();
                    }
                    else 
                    {
                        string line = sr.ReadLine();
                        // A plain comma split with no quote handling. Field 3 is the well, field 4
                        // the dye and field 6 the fluorescence, and every other field is ignored
                        // by this loader.
                        string[] lineArray = line.Split(',');

                        // File well and cycle numbers are 1-based; subtracting 1 makes them
                        // 0-based keys.
                        int wellNumber = Convert.ToInt32(lineArray[3]) - 1;
                        int opticNumber = GetPathNumberForDye(lineArray[4]);
                        // Every reading is stored as cycle 1, step 0, so a later line for the same
                        // well and dye overwrites an earlier one.
                        int cycleNumber = 1;
                        int stepNumber = 0;

                        // Convert.ToUInt16 throws FormatException for text that is not a number
                        // and OverflowException for values outside 0 to 65535. Either one ends the
                        // load after ResetInstrumentData has already cleared the old readings.
                        ushort fluorescence = Convert.ToUInt16(lineArray[6]);
                        // Indexes existing dictionaries directly, so a well or path key that is
                        // absent throws KeyNotFoundException and stops the load partway.
                        var opticsPathData = segmentElementData.WellData[wellNumber].PathData[opticNumber];
                        StepData stepData = null;

                        // Step and cycle entries are created on demand here, even though well and
                        // path entries must already exist.
                        if (!opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                        {
                            stepData = new StepData();
                            opticsPathData.PlateauStepData.Add(stepNumber, stepData);
                        }
                        else
                        {
                            stepData = opticsPathData.PlateauStepData[stepNumber];
                        }

                        FluorescentData fluorescentData = null;

                        if (!stepData.FluorescentStepData.ContainsKey(cycleNumber))
                        {
                            fluorescentData = new FluorescentData();
                            fluorescentData.FluorescentValue = fluorescence;
                            stepData.FluorescentStepData.Add(cycleNumber, fluorescentData);
                        }
                        else
                        {
                            fluorescentData = stepData.FluorescentStepData[cycleNumber];

                            fluorescentData.FluorescentValue = fluorescence;
                        }
                    }
                }

                // The amplification segment is set to two requested cycles before the analysis
                // runs.
                plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AmpSegmentNumber].NumberOfCyclesRequested = 2;

                WellAnalysisResult wellResult;

                ScatterPlotAnalysisResult scatterPlotResult;

                // The hard cast throws InvalidCastException when the plate analysis is another
                // class. In that case the readings loaded above stay in place and no result is
                // computed.
                var analysis = (AlleleDiscriminationAnalysis)plateRunScreenSetModel2.AnalysisModel.PlateAnalysis;
                wellResult = (WellAnalysisResult)analysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                // The well result is computed first and the scatter-plot result second. The
                // threshold result is only fetched, with no compute call.
                wellResult.ComputeAnalysisResult();
                ThresholdAnalysisResult thresholdResult = (ThresholdAnalysisResult)analysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
                scatterPlotResult = (ScatterPlotAnalysisResult)analysis.AnalysisResults[AnalysisResultType.ScatterPlotAnalysisResult];
                scatterPlotResult.ComputeAnalysisResult();

            }
            finally
            {
                // Closing fs before sr does not fail: StreamReader.Close closes the same stream
                // again, and closing a FileStream twice does not throw.
                if (fs != null)
                {
                    fs.Close();
                }

                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Loads SYBRGreenData.csv into segment 1 element 1 as a MULTIPLEX run and runs CT
        /// analysis, which needs the plate analysis to be an InstrumentQualificationTestAnalysis.
        /// The reset keeps only element 0 of segment 1, so element 1 is always recreated here.
        /// </summary>
        public void LoadRQMultiplexData()
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                MultiPlateRunScreenSetModel plateRunScreenSetModel2 = this.MultiPlateRunScreenSetModel;
                SinglePlateRunScreenSetModel plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
                // The protocol type is changed on the plate before the file is opened, so it stays
                // changed even if the load fails later.
                plateRunScreenSetModel.CurrentProtocolType = ProtocolType.MultiplexQuantitation;
                var protocol = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                var shallowPlateSelection = plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection;

                string filePath = Path.Combine(Application.StartupPath, "SYBRGreenData.csv");
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);

                // Runs after the file opens, so a missing file leaves the earlier readings in
                // place.
                ResetInstrumentData();

                // Two cases lead to the same result. When segment 1 is absent it is created
                // together with element 1, and the next check then finds element 1. When segment 1
                // survived the reset, only element 1 is added.
                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(1))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.Add(1, new SegmentData());
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData.Add(1, new SegmentElementData());
                }

                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData.ContainsKey(1))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData.Add(1, new SegmentElementData());
                }

                // Every reading of this loader goes to element 1. Any surviving element 0 keeps
                // only its emptied plateau steps.
                var segmentElementData = plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData[1];
                int first = 0;
                // Starting both trackers at -1 gives the first data line step 0 whatever its cycle
                // is. A mismatch yields 0, and a file cycle of 0 becomes -1, matches, and yields
                // -1 + 1 = 0.
                int lastCycleNumber = -1;
                int lastStepNumber = -1;
                while (!sr.EndOfStream)
                {
                    if (first == 0)
                    {
                        first = 1;
                        sr.ReadLine();
                    }
                    else
                    {
                        string line = sr.ReadLine();
                        string[] lineArray = line.Split(',');

                        // Example: file well 13 and file cycle 40 become well key 12 and cycle key
                        // 39.
                        int wellNumber = Convert.ToInt32(lineArray[3]) - 1;
                        int opticNumber = GetPathNumberForDye(lineArray[4]);
                        int cycleNumber = Convert.ToInt32(lineArray[5]) - 1;
                        // Consecutive lines with the same cycle get increasing step numbers, and a
                        // new cycle restarts at 0, so the file must list all readings of one cycle
                        // together. Example: three lines for cycle 5 become steps 0, 1 and 2.
                        int stepNumber = (cycleNumber == lastCycleNumber) ? (lastStepNumber + 1) : 0;

                        ushort fluorescence = Convert.ToUInt16(lineArray[6]);
                        // Both trackers are updated after stepNumber is computed, so the next line
                        // is compared against this one.
                        lastCycleNumber = cycleNumber;
                        lastStepNumber = stepNumber;


                        // A new well is created together with its first path; the next check adds
                        // any later path for that well.
                        if (!segmentElementData.WellData.ContainsKey(wellNumber))
                        {
                            segmentElementData.WellData.Add(wellNumber, new WellData());
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }
                        if (!segmentElementData.WellData[wellNumber].PathData.ContainsKey(opticNumber))
                        {
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }

                        var opticsPathData = segmentElementData.WellData[wellNumber].PathData[opticNumber];
                        StepData stepData = null;

                        // Each optical path keeps its plateau steps by number, and each step keeps
                        // one map from cycle to reading.
                        if (!opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                        {
                            stepData = new StepData();
                            opticsPathData.PlateauStepData.Add(stepNumber, stepData);
                        }
                        else
                        {
                            stepData = opticsPathData.PlateauStepData[stepNumber];
                        }

                        FluorescentData fluorescentData = null;

                        // A repeated well, path, step and cycle overwrites the earlier
                        // fluorescence instead of adding a second entry.
                        if (!stepData.FluorescentStepData.ContainsKey(cycleNumber))
                        {
                            fluorescentData = new FluorescentData();
                            fluorescentData.FluorescentValue = fluorescence;
                            stepData.FluorescentStepData.Add(cycleNumber, fluorescentData);
                        }
                        else
                        {
                            fluorescentData = stepData.FluorescentStepData[cycleNumber];

                            fluorescentData.FluorescentValue = fluorescence;
                        }
                    }
                }
                WellAnalysisResult wellResult;
                // A plate analysis of any other class throws InvalidCastException here, after the
                // readings are already stored in element 1.
                var analysis = (InstrumentQualificationTestAnalysis)plateRunScreenSetModel2.AnalysisModel.PlateAnalysis;
                wellResult = (WellAnalysisResult)analysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                // Only the well result is computed. The threshold result is fetched without a
                // compute call, as in the other fixed-file loaders.
                wellResult.ComputeAnalysisResult();
                ThresholdAnalysisResult thresholdResult = (ThresholdAnalysisResult)analysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Loads SYBRGreenData1.csv into segment 0 element 1 as SELF_TEST and runs CT analysis,
        /// which needs a SelfTestAnalysis. Unlike the 1-based loaders, well and cycle numbers are
        /// used as written.
        /// </summary>
        public void LoadSelfTestData()
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                MultiPlateRunScreenSetModel plateRunScreenSetModel2 = this.MultiPlateRunScreenSetModel;
                SinglePlateRunScreenSetModel plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
                // Selects the self-test protocol type. LoadQPCRSelfTestData and
                // Load120CycleSelfTestData differ from this method only in the value set here.
                plateRunScreenSetModel.CurrentProtocolType = ProtocolType.SelfTest;
                var protocol = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                var shallowPlateSelection = plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection;

                // The same file that LoadQPCRSelfTestData and Load120CycleSelfTestData read.
                string filePath = Path.Combine(Application.StartupPath, "SYBRGreenData1.csv");
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);

                ResetInstrumentData();

                // ResetInstrumentData removes every segment except 1, so segment 0 is absent at
                // this point on each call. This branch therefore rebuilds segment 0 with a single,
                // empty element 1.
                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(0))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.Add(0, new SegmentData());
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
                }

                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.ContainsKey(1))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
                }

                // All of this loader's rows go to segment 0, element 1, while segment 1 keeps only
                // what the reset left.
                var segmentElementData = plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData[1];
                int first = 0;
                // Starting at 0 rather than -1 means that if the first data line is cycle 0, it
                // gets step 1 instead of 0.
                int lastCycleNumber = 0;
                int lastStepNumber = 0;
                while (!sr.EndOfStream)
                {
                    if (first == 0)
                    {
                        first = 1;
                        sr.ReadLine();
                    }
                    else
                    {
                        string line = sr.ReadLine();
                        string[] lineArray = line.Split(',');

                        int wellNumber = Convert.ToInt32(lineArray[3]);
                        int opticNumber = GetPathNumberForDye(lineArray[4]);
                        int cycleNumber = Convert.ToInt32(lineArray[5]);
                        // Example: lines for cycles 0, 0 and 1 get steps 1, 2 and 0, because the
                        // trackers start at 0 rather than -1.
                        int stepNumber = (cycleNumber == lastCycleNumber) ? (lastStepNumber + 1) : 0;

                        // Fluorescence must fit in 0 to 65535. Any other value throws and ends the
                        // load with segment 0 only partly filled.
                        ushort fluorescence = Convert.ToUInt16(lineArray[6]);
                        lastCycleNumber = cycleNumber;
                        lastStepNumber = stepNumber;


                        // Well keys are the file's numbers unchanged, so well 0 in the file
                        // becomes key 0 and well 96 becomes key 96.
                        if (!segmentElementData.WellData.ContainsKey(wellNumber))
                        {
                            segmentElementData.WellData.Add(wellNumber, new WellData());
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }
                        if (!segmentElementData.WellData[wellNumber].PathData.ContainsKey(opticNumber))
                        {
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }

                        var opticsPathData = segmentElementData.WellData[wellNumber].PathData[opticNumber];
                        StepData stepData = null;

                        if (!opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                        {
                            stepData = new StepData();
                            opticsPathData.PlateauStepData.Add(stepNumber, stepData);
                        }
                        else
                        {
                            stepData = opticsPathData.PlateauStepData[stepNumber];
                        }

                        FluorescentData fluorescentData = null;

                        // A repeated cycle at the same step overwrites the stored value, so the
                        // last such line in the file wins.
                        if (!stepData.FluorescentStepData.ContainsKey(cycleNumber))
                        {
                            fluorescentData = new FluorescentData();
                            fluorescentData.FluorescentValue = fluorescence;
                            stepData.FluorescentStepData.Add(cycleNumber, fluorescentData);
                        }
                        else
                        {
                            fluorescentData = stepData.FluorescentStepData[cycleNumber];

                            fluorescentData.FluorescentValue = fluorescence;
                        }
                    }
                }
                WellAnalysisResult wellResult;
                // Requires SelfTestAnalysis. Any other class throws after the readings are stored.
                var analysis = (SelfTestAnalysis)plateRunScreenSetModel2.AnalysisModel.PlateAnalysis;
                wellResult = (WellAnalysisResult)analysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                wellResult.ComputeAnalysisResult();
                ThresholdAnalysisResult thresholdResult = (ThresholdAnalysisResult)analysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Same file, segment layout and parsing as LoadSelfTestData; only the protocol type
        /// differs, and it still requires a SelfTestAnalysis.
        /// </summary>
        public void LoadQPCRSelfTestData()
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                MultiPlateRunScreenSetModel plateRunScreenSetModel2 = this.MultiPlateRunScreenSetModel;
                SinglePlateRunScreenSetModel plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
                // Only this protocol type distinguishes this method from LoadSelfTestData. The
                // file, segment keys and parsing are identical.
                plateRunScreenSetModel.CurrentProtocolType = ProtocolType.SelfTest3StepQPCRResults;
                var protocol = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                var shallowPlateSelection = plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection;

                string filePath = Path.Combine(Application.StartupPath, "SYBRGreenData1.csv");
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);

                ResetInstrumentData();

                // As in LoadSelfTestData, the reset has just removed segment 0, so segment 0 is
                // rebuilt here with an empty element 1 on every call.
                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(0))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.Add(0, new SegmentData());
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
                }

                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.ContainsKey(1))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
                }

                var segmentElementData = plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData[1];
                int first = 0;
                // Same 0 starting values as LoadSelfTestData, so a leading cycle 0 starts at step
                // 1, and each later cycle change restarts at step 0.
                int lastCycleNumber = 0;
                int lastStepNumber = 0;
                while (!sr.EndOfStream)
                {
                    if (first == 0)
                    {
                        first = 1;
                        sr.ReadLine();
                    }
                    else
                    {
                        string line = sr.ReadLine();
                        string[] lineArray = line.Split(',');

                        // Well and cycle are taken as written, with no 1-based conversion, unlike
                        // LoadRQMultiplexData and LoadSelfTestGradientData.
                        int wellNumber = Convert.ToInt32(lineArray[3]);
                        int opticNumber = GetPathNumberForDye(lineArray[4]);
                        int cycleNumber = Convert.ToInt32(lineArray[5]);
                        int stepNumber = (cycleNumber == lastCycleNumber) ? (lastStepNumber + 1) : 0;

                        ushort fluorescence = Convert.ToUInt16(lineArray[6]);
                        lastCycleNumber = cycleNumber;
                        lastStepNumber = stepNumber;


                        // Each well is created on first sight together with the path of its first
                        // dye. A later line with another dye adds that path through the next
                        // check.
                        if (!segmentElementData.WellData.ContainsKey(wellNumber))
                        {
                            segmentElementData.WellData.Add(wellNumber, new WellData());
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }
                        if (!segmentElementData.WellData[wellNumber].PathData.ContainsKey(opticNumber))
                        {
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }

                        var opticsPathData = segmentElementData.WellData[wellNumber].PathData[opticNumber];
                        StepData stepData = null;

                        if (!opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                        {
                            stepData = new StepData();
                            opticsPathData.PlateauStepData.Add(stepNumber, stepData);
                        }
                        else
                        {
                            stepData = opticsPathData.PlateauStepData[stepNumber];
                        }

                        FluorescentData fluorescentData = null;

                        if (!stepData.FluorescentStepData.ContainsKey(cycleNumber))
                        {
                            fluorescentData = new FluorescentData();
                            fluorescentData.FluorescentValue = fluorescence;
                            stepData.FluorescentStepData.Add(cycleNumber, fluorescentData);
                        }
                        else
                        {
                            fluorescentData = stepData.FluorescentStepData[cycleNumber];

                            fluorescentData.FluorescentValue = fluorescence;
                        }
                    }
                }
                WellAnalysisResult wellResult;
                // The analysis class is the same SelfTestAnalysis cast as in LoadSelfTestData.
                // Only the protocol type set above differs.
                var analysis = (SelfTestAnalysis)plateRunScreenSetModel2.AnalysisModel.PlateAnalysis;
                wellResult = (WellAnalysisResult)analysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                wellResult.ComputeAnalysisResult();
                ThresholdAnalysisResult thresholdResult = (ThresholdAnalysisResult)analysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Same as LoadSelfTestData but tagged STAT_120.
        /// </summary>
        public void Load120CycleSelfTestData()
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                MultiPlateRunScreenSetModel plateRunScreenSetModel2 = this.MultiPlateRunScreenSetModel;
                SinglePlateRunScreenSetModel plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
                // Apart from this protocol type, the method repeats LoadSelfTestData line for
                // line.
                plateRunScreenSetModel.CurrentProtocolType = ProtocolType.SelfTest120CycleResults;
                var protocol = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                var shallowPlateSelection = plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection;

                string filePath = Path.Combine(Application.StartupPath, "SYBRGreenData1.csv");
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);

                ResetInstrumentData();

                // Segment 0 never survives ResetInstrumentData, so it is recreated here with a
                // fresh element 1.
                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(0))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.Add(0, new SegmentData());
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
                }

                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.ContainsKey(1))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
                }

                var segmentElementData = plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData[1];
                int first = 0;
                // Starting at 0 means that a file whose first data line is cycle 0 numbers its
                // steps from 1.
                int lastCycleNumber = 0;
                int lastStepNumber = 0;
                while (!sr.EndOfStream)
                {
                    if (first == 0)
                    {
                        first = 1;
                        sr.ReadLine();
                    }
                    else
                    {
                        string line = sr.ReadLine();
                        string[] lineArray = line.Split(',');

                        // No -1 adjustment is made here, so the file must already use the 0-based
                        // well and cycle keys that the analysis reads.
                        int wellNumber = Convert.ToInt32(lineArray[3]);
                        int opticNumber = GetPathNumberForDye(lineArray[4]);
                        int cycleNumber = Convert.ToInt32(lineArray[5]);
                        int stepNumber = (cycleNumber == lastCycleNumber) ? (lastStepNumber + 1) : 0;

                        ushort fluorescence = Convert.ToUInt16(lineArray[6]);
                        lastCycleNumber = cycleNumber;
                        lastStepNumber = stepNumber;


                        if (!segmentElementData.WellData.ContainsKey(wellNumber))
                        {
                            segmentElementData.WellData.Add(wellNumber, new WellData());
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }
                        if (!segmentElementData.WellData[wellNumber].PathData.ContainsKey(opticNumber))
                        {
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }

                        var opticsPathData = segmentElementData.WellData[wellNumber].PathData[opticNumber];
                        StepData stepData = null;

                        if (!opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                        {
                            stepData = new StepData();
                            opticsPathData.PlateauStepData.Add(stepNumber, stepData);
                        }
                        else
                        {
                            stepData = opticsPathData.PlateauStepData[stepNumber];
                        }

                        FluorescentData fluorescentData = null;

                        if (!stepData.FluorescentStepData.ContainsKey(cycleNumber))
                        {
                            fluorescentData = new FluorescentData();
                            fluorescentData.FluorescentValue = fluorescence;
                            stepData.FluorescentStepData.Add(cycleNumber, fluorescentData);
                        }
                        else
                        {
                            fluorescentData = stepData.FluorescentStepData[cycleNumber];

                            fluorescentData.FluorescentValue = fluorescence;
                        }
                    }
                }
                WellAnalysisResult wellResult;
                // Throws InvalidCastException unless the plate analysis is a SelfTestAnalysis. The
                // readings loaded above stay stored either way.
                var analysis = (SelfTestAnalysis)plateRunScreenSetModel2.AnalysisModel.PlateAnalysis;
                wellResult = (WellAnalysisResult)analysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                wellResult.ComputeAnalysisResult();
                ThresholdAnalysisResult thresholdResult = (ThresholdAnalysisResult)analysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Loads SelfTestGradientData.csv as GRADIENT into segment 0 element 1, converting well and
        /// cycle numbers from 1-based, then runs CT analysis on a SelfTestAnalysis.
        /// </summary>
        public void LoadSelfTestGradientData()
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                MultiPlateRunScreenSetModel plateRunScreenSetModel2 = this.MultiPlateRunScreenSetModel;
                SinglePlateRunScreenSetModel plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
                // Selects the gradient self-test protocol. The segment layout matches the other
                // self-test loaders, but numbers are read as 1-based.
                plateRunScreenSetModel.CurrentProtocolType = ProtocolType.SelfTestGradientResults;
                var protocol = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                var shallowPlateSelection = plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection;

                // A separate gradient file, which must sit beside the executable like the other
                // fixed files.
                string filePath = Path.Combine(Application.StartupPath, "SelfTestGradientData.csv");
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);

                ResetInstrumentData();

                // Segment 0 is always absent after the reset, so this branch rebuilds it with
                // element 1 every time.
                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(0))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.Add(0, new SegmentData());
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
                }

                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.ContainsKey(1))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData.Add(1, new SegmentElementData());
                }

                var segmentElementData = plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[0].SegmentElementData[1];
                int first = 0;
                // With 1-based input and -1 starting values, the first line gets step 0 whatever
                // its cycle is. For example, file cycle 0 becomes -1, matches, and -1 + 1 gives 0.
                int lastCycleNumber = -1;
                int lastStepNumber = -1;
                while (!sr.EndOfStream)
                {
                    if (first == 0)
                    {
                        first = 1;
                        sr.ReadLine();
                    }
                    else
                    {
                        string line = sr.ReadLine();
                        string[] lineArray = line.Split(',');

                        // Example: file well 1 becomes key 0 and file cycle 1 becomes key 0,
                        // matching the keys that LoadSelfTestData reads unconverted.
                        int wellNumber = Convert.ToInt32(lineArray[3]) - 1;
                        int opticNumber = GetPathNumberForDye(lineArray[4]);
                        int cycleNumber = Convert.ToInt32(lineArray[5]) - 1;
                        int stepNumber = (cycleNumber == lastCycleNumber) ? (lastStepNumber + 1) : 0;

                        ushort fluorescence = Convert.ToUInt16(lineArray[6]);
                        lastCycleNumber = cycleNumber;
                        lastStepNumber = stepNumber;


                        // Wells and paths are created only for readings in the file, so a well
                        // without rows has no entry in element 1.
                        if (!segmentElementData.WellData.ContainsKey(wellNumber))
                        {
                            segmentElementData.WellData.Add(wellNumber, new WellData());
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }
                        if (!segmentElementData.WellData[wellNumber].PathData.ContainsKey(opticNumber))
                        {
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }

                        var opticsPathData = segmentElementData.WellData[wellNumber].PathData[opticNumber];
                        StepData stepData = null;

                        if (!opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                        {
                            stepData = new StepData();
                            opticsPathData.PlateauStepData.Add(stepNumber, stepData);
                        }
                        else
                        {
                            stepData = opticsPathData.PlateauStepData[stepNumber];
                        }

                        FluorescentData fluorescentData = null;

                        if (!stepData.FluorescentStepData.ContainsKey(cycleNumber))
                        {
                            fluorescentData = new FluorescentData();
                            fluorescentData.FluorescentValue = fluorescence;
                            stepData.FluorescentStepData.Add(cycleNumber, fluorescentData);
                        }
                        else
                        {
                            fluorescentData = stepData.FluorescentStepData[cycleNumber];

                            fluorescentData.FluorescentValue = fluorescence;
                        }
                    }
                }
                WellAnalysisResult wellResult;
                var analysis = (SelfTestAnalysis)plateRunScreenSetModel2.AnalysisModel.PlateAnalysis;
                // The well result is the only one computed. The threshold result is fetched but
                // not computed.
                wellResult = (WellAnalysisResult)analysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                wellResult.ComputeAnalysisResult();
                ThresholdAnalysisResult thresholdResult = (ThresholdAnalysisResult)analysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Sets fixed amplification efficiencies for four targets, groups rows of wells into
        /// replicates, loads RQSeperateWellData.csv into segment 1 element 0 with 1-based numbers
        /// converted, and runs CT and relative-quantity analysis, which needs a
        /// ComparativeQuantitationAnalysis.
        /// </summary>
        public void LoadRQSeperateWellData()
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                MultiPlateRunScreenSetModel plateRunScreenSetModel2 = this.MultiPlateRunScreenSetModel;
                SinglePlateRunScreenSetModel plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
                // Four fixed efficiencies, each stored under the same text that is passed to its
                // constructor.
                var dyeEfficiencyHex = new DyeAmplificationEfficiency("HEX");
                dyeEfficiencyHex.Efficiency = 0.935;
                var dyeEfficiencyFam = new DyeAmplificationEfficiency("FAM");
                dyeEfficiencyFam.Efficiency = 0.974;
                var dyeEfficiencyHex1 = new DyeAmplificationEfficiency("Taget2");
                dyeEfficiencyHex1.Efficiency = 0.941;
                var dyeEfficiencyFam1 = new DyeAmplificationEfficiency("Taget3");
                dyeEfficiencyFam1.Efficiency = 0.971;
                // A new DyeEfficiencies object replaces the one the analysis criteria held, so
                // earlier entries are not merged in.
                var dyeEfficiencies = new DyeEfficiencies();
                dyeEfficiencies.Add("HEX", dyeEfficiencyHex);
                dyeEfficiencies.Add("FAM", dyeEfficiencyFam);
                dyeEfficiencies.Add("Taget2", dyeEfficiencyHex1);
                dyeEfficiencies.Add("Taget3", dyeEfficiencyFam1);

                // Efficiencies are set before the data load, so the relative-quantity computation
                // at the end uses them.
                plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies = dyeEfficiencies;
                // Set before the replicate groups and the data load, and left changed even if the
                // load fails.
                plateRunScreenSetModel.CurrentProtocolType = ProtocolType.ComparativeQuantitation;
                var protocol = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
                var shallowPlateSelection = plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection;

                // Each row of wells 6 to 11 is split into two replicate groups of three. Example:
                // wells 6 to 8 form group 17 and 9 to 11 form group 23; every 12 wells later, both
                // indexes rise by 1.
                protocol[6].ReplicateIndex = 17;
                protocol[7].ReplicateIndex = 17;
                protocol[8].ReplicateIndex = 17;
                protocol[9].ReplicateIndex = 23;
                protocol[10].ReplicateIndex = 23;
                protocol[11].ReplicateIndex = 23;

                // Second row: wells 18 to 20 form group 18 and wells 21 to 23 form group 24. The
                // three rows after it follow the same rule. Other wells keep their current
                // ReplicateIndex.
                protocol[18].ReplicateIndex = 18;
                protocol[19].ReplicateIndex = 18;
                protocol[20].ReplicateIndex = 18;
                protocol[21].ReplicateIndex = 24;
                protocol[22].ReplicateIndex = 24;
                protocol[23].ReplicateIndex = 24;
                
                protocol[30].ReplicateIndex = 19;
                protocol[31].ReplicateIndex = 19;
                protocol[32].ReplicateIndex = 19;
                protocol[33].ReplicateIndex = 25;
                protocol[34].ReplicateIndex = 25;
                protocol[35].ReplicateIndex = 25;

                protocol[42].ReplicateIndex = 20;
                protocol[43].ReplicateIndex = 20;
                protocol[44].ReplicateIndex = 20;
                protocol[45].ReplicateIndex = 26;
                protocol[46].ReplicateIndex = 26;
                protocol[47].ReplicateIndex = 26;

                protocol[54].ReplicateIndex = 21;
                protocol[55].ReplicateIndex = 21;
                protocol[56].ReplicateIndex = 21;
                protocol[57].ReplicateIndex = 27;
                protocol[58].ReplicateIndex = 27;
                protocol[59].ReplicateIndex = 27;

                // The file must sit beside the executable. Opening it before the reset means a
                // missing file leaves the earlier readings unchanged.
                string filePath = Path.Combine(Application.StartupPath, "RQSeperateWellData.csv");
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);

                // Unlike the element-1 loaders, this one writes into element 0, which survives the
                // reset. Its existing wells and paths remain with emptied plateau steps, and new
                // rows add to them.
                ResetInstrumentData();

                // Segment 1 element 0 is what ResetInstrumentData keeps, so these create it only
                // when segment 1 was never present.
                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(1))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.Add(1, new SegmentData());
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData.Add(0, new SegmentElementData());
                }

                if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData.ContainsKey(0))
                {
                    plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData.Add(0, new SegmentElementData());
                }

                // Rows of this file fill segment 1, element 0, the element the scatter-plot loader
                // also reads.
                var segmentElementData = plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[1].SegmentElementData[0];
                int first = 0;
                // Both trackers start at -1, so the first line gets step 0 whether its converted
                // cycle is -1 or any other value.
                int lastCycleNumber = -1;
                int lastStepNumber = -1;
                while (!sr.EndOfStream)
                {
                    if (first == 0)
                    {
                        first = 1;
                        sr.ReadLine();
                    }
                    else
                    {
                        string line = sr.ReadLine();
                        string[] lineArray = line.Split(',');

                        // Example: file well 7 becomes key 6, which is the first well of replicate
                        // group 17 above.
                        int wellNumber = Convert.ToInt32(lineArray[3]) - 1;
                        int opticNumber = GetPathNumberForDye(lineArray[4]);
                        int cycleNumber = Convert.ToInt32(lineArray[5]) - 1;
                        int stepNumber = (cycleNumber == lastCycleNumber) ? (lastStepNumber + 1) : 0;

                        ushort fluorescence = Convert.ToUInt16(lineArray[6]);
                        lastCycleNumber = cycleNumber;
                        lastStepNumber = stepNumber;


                        // A well that survived the reset already exists, so only a missing path is
                        // added for it, through the second check.
                        if (!segmentElementData.WellData.ContainsKey(wellNumber))
                        {
                            segmentElementData.WellData.Add(wellNumber, new WellData());
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }
                        if (!segmentElementData.WellData[wellNumber].PathData.ContainsKey(opticNumber))
                        {
                            segmentElementData.WellData[wellNumber].PathData.Add(opticNumber, new OpticPathData());
                        }

                        var opticsPathData = segmentElementData.WellData[wellNumber].PathData[opticNumber];
                        StepData stepData = null;

                        if (!opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                        {
                            stepData = new StepData();
                            opticsPathData.PlateauStepData.Add(stepNumber, stepData);
                        }
                        else
                        {
                            stepData = opticsPathData.PlateauStepData[stepNumber];
                        }

                        FluorescentData fluorescentData = null;

                        if (!stepData.FluorescentStepData.ContainsKey(cycleNumber))
                        {
                            fluorescentData = new FluorescentData();
                            fluorescentData.FluorescentValue = fluorescence;
                            stepData.FluorescentStepData.Add(cycleNumber, fluorescentData);
                        }
                        else
                        {
                            fluorescentData = stepData.FluorescentStepData[cycleNumber];

                            fluorescentData.FluorescentValue = fluorescence;
                        }
                    }
                }
                WellAnalysisResult wellResult;
                // Requires ComparativeQuantitationAnalysis. Any other class throws after the
                // readings are loaded.
                var analysis = (ComparativeQuantitationAnalysis)plateRunScreenSetModel2.AnalysisModel.PlateAnalysis;
                wellResult = (WellAnalysisResult)analysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                wellResult.ComputeAnalysisResult();
                ThresholdAnalysisResult thresholdResult = (ThresholdAnalysisResult)analysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
                // The relative-quantity result is fetched and computed after the well result. The
                // efficiencies set at the top of the method are in the analysis criteria by then.
                RelativeQuantityAnalysisResult relQuantitResult = (RelativeQuantityAnalysisResult)analysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult];
                relQuantitResult.ComputeAnalysisResult();
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }

                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// Validates and loads an instrument CSV export into plateRun[0], runs the analysis that
        /// matches the plate's analysis type, and publishes run-stop and load-completed events.
        /// Returns true only when the analysis type is one of the handled ones; every failure path
        /// leaves its reason in ImportInstrumentMsg and returns false.
        /// </summary>
        public bool LoadImportInstrumentData(string fileName, String experimentName, MultiPlateRunScreenSetModel plateRun)
        {
            // Stays false on every early return and in the catch blocks. Only the branch for a
            // handled analysis type sets it to true.
            bool result = false;
            // The localized messages are read once up front. Each outcome copies the one that
            // applies into the message field.
            string noFileErrorMessage = LocalizationManager.NoFileErrorMessage;
            string unrecognizeErrorMessage = LocalizationManager.UnrecognizeErrorMessage;
            string successMagMessage = LocalizationManager.SuccessImportInformationMessage;
            string invalidDyeErrorMessage = LocalizationManager.InvalidDyeErrorMessage;

            // Assigned before any validation, so even a rejected file leaves this object pointing
            // at plateRun, and GetPathNumberForDye and ResetInstrumentData work on it.
            MultiPlateRunScreenSetModel = plateRun;
            SinglePlateRunScreenSetModel plateRunScreenSetModel = plateRun[0];
            var protocol = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol;
            var shallowPlateSelection = plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection;

            // A null or empty name returns false with the no-file message before the file system
            // is touched.
            if (string.IsNullOrEmpty(fileName))
            {
                m_importInstrumentMsg = noFileErrorMessage;
                return result;
            }

            // Both header spellings are accepted; the only difference is "Segment Number" versus
            // "Segment" in the first column. Any other first line, including an empty file, is
            // reported as unrecognized.
            string header = "Segment Number,Ramp/Plateau,Ramp/Plateau #,Well,Dye,Cycle #,Fluorescence,Temperature";
            string headerTrim = "Segment,Ramp/Plateau,Ramp/Plateau #,Well,Dye,Cycle #,Fluorescence,Temperature";
            try
            {
                // Reads the whole file into memory at once. A missing or locked file throws here,
                // and the outer catch reports the exception's own message.
                string[] allLines = File.ReadAllLines(fileName);
                // Count() guards the call to First(), so an empty file gives an empty first line
                // rather than an exception.
                string firstLine = allLines.Count() > 0 ? allLines.First().ToString() : string.Empty;
                // The comparison is exact and case-sensitive. Extra spaces, different letter case
                // or an added column all fail the check.
                if (string.IsNullOrEmpty(firstLine) || (firstLine != header && firstLine != headerTrim))
                {
                    m_importInstrumentMsg = unrecognizeErrorMessage;
                    return result;
                }

                try
                {
                    // The non-null entries of this list define the dyes that count as already
                    // configured for the plate.
                    IList<DyeInfo> defaultOpticalPathList = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;

                    // Rows whose 0-based segment number is this count or higher are dropped by the
                    // filter below. Example: with 3 segments, file segments 1 to 3 become keys 0
                    // to 2 and are kept, while file segment 4 (key 3) is dropped.
                    int totalSegments = plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount;

                    // Lazily evaluated: the parsing and Convert calls run each time the sequence
                    // is enumerated, so a bad number surfaces as a FormatException at the first
                    // enumeration below and is caught by the inner handler. With only a header
                    // line this is null, and dataList.Where then throws ArgumentNullException,
                    // which the inner catch turns into ex.Message.
                    IEnumerable<ImportInstrumentData> dataList =
                        allLines.Count() > 1 ? (from l in allLines.Skip(1)
                                                let c = new { x = l, xArray = l.Split(',') }
                                                select new ImportInstrumentData
                                                {
                                                    // Fields follow the header order. Convert.ToChar
                                                    // throws FormatException unless field 1 is exactly
                                                    // one character. A blank line, even the last one,
                                                    // fails the first Convert.ToInt32 with
                                                    // FormatException. A row with fewer than eight
                                                    // fields throws IndexOutOfRangeException instead,
                                                    // which is reported by its own message.
                                                    SegmentNumber = Convert.ToInt32(c.xArray[0]) - 1,    // Start at zero -> need to subtract one when reading from csv.
                                                    RampPlateau = Convert.ToChar(c.xArray[1]),
                                                    RampPlateauNumber = Convert.ToInt32(c.xArray[2]) - 1,   // Start at zero -> need to subtract one when reading from csv.
                                                    WellNumber = Convert.ToInt32(c.xArray[3]) - 1,    // Start at zero -> need to subtract one when reading from csv.
                                                    Dye = c.xArray[4],
                                                    CycleNumber = Convert.ToInt32(c.xArray[5]) - 1,      // Start at zero -> need to subtract one when reading from csv.
                                                    Fluorescence = Convert.ToUInt16(c.xArray[6]),
                                                    Temperature = Convert.ToDouble(c.xArray[7])
                                                }) : null;
                    // Filtering out ramps and melts which are greater than total segments.
                    IEnumerable<ImportInstrumentData> dataListFiltered = dataList.Where(x => x.SegmentNumber < totalSegments);

                    // Grab the unique dyes; empty slots (fewer than six optic modules) are skipped.
                    IEnumerable<string> defaultOpticalPathListDyes = defaultOpticalPathList.Where(x => x != null).Select(x => x.DyeName);
                    // uniqueDyes counts every dye in the file, uniqueDefaultListDyes only those also in the
                    // default optical path list; they are equal exactly when every file dye is
                    // already in that list.
                    IEnumerable<string> uniqueDyes = dataListFiltered.Select(x => x.Dye).Distinct();
                    // Filters on the full row list and then takes distinct names, so each
                    // configured dye in the file is counted once however many rows it has.
                    IEnumerable<string> uniqueDefaultListDyes = dataListFiltered.Where(x => defaultOpticalPathListDyes.Contains(x.Dye)).Select(x => x.Dye).Distinct();
                    // This Count() is the first enumeration, so any parse error in any data row is
                    // thrown here, before any data or dye list is changed.
                    int fileUniqueDyesCount = (uniqueDyes != null) ? uniqueDyes.Count() : 0;
                    int defaultOpticalPathListUniqueDyesCount = (uniqueDefaultListDyes != null) ? uniqueDefaultListDyes.Count() : 0;
                    // Example: file dyes FAM and ROX, with only FAM in the default list, give
                    // counts 2 and 1. equalState is then false and the list is rebuilt.
                    var equalState = (defaultOpticalPathListUniqueDyesCount == fileUniqueDyesCount);

                    DyeConfiguration eventDyes = plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration;
                    // Evaluated lazily, so each Contains call below walks the configuration's dyes
                    // again.
                    IEnumerable<string> filterSetsDyes = eventDyes.Dyes.Select(x => x.DyeName);
                    // Any dye the plate's dye configuration does not know rejects the whole file
                    // before any data is reset.
                    IEnumerable<string> loadDyes = dataListFiltered.Where(x => !filterSetsDyes.Contains(x.Dye)).Select(x => x.Dye).Distinct();
                    // The rejection happens before ResetInstrumentData and before the list
                    // rebuild, so a file with an unknown dye changes neither the readings nor the
                    // default optical path list.
                    if (loadDyes.Count() > 0)
                    {
                        m_importInstrumentMsg = invalidDyeErrorMessage;
                        return result;
                    }

                    // Rebuilds the default optical path list in place: first the file's dyes in
                    // the order they appear, then the remaining optics from the configuration
                    // until the list holds 6 entries. Example: a file with FAM and HEX gives those
                    // two followed by up to four other optics. Listeners are told through
                    // UpdateDyeSettingInfoEvent under this instance's key.
                    if (!equalState) // different default optical path list and ori file
                    {
                        defaultOpticalPathList.Clear();
                        foreach (string dyeName in uniqueDyes)
                        {
                            // Every name here passed the configuration check above, so each is one
                            // the dye configuration knows.
                            DyeInfo dyeInfo = eventDyes.GetDyeInfo(dyeName);
                            defaultOpticalPathList.Add(dyeInfo);
                        }

                        foreach (var optic in eventDyes.OpticSet)
                        {
                            // An optic the list already contains, such as one just added for a
                            // file dye, is skipped rather than added twice.
                            if (defaultOpticalPathList.Contains(optic))
                                continue;
                            else
                            {
                                // The cap of 6 applies only to padding; if the file itself has
                                // more than 6 dyes, all of them are kept.
                                if (6 > defaultOpticalPathList.Count)
                                    defaultOpticalPathList.Add(optic);
                            }
                            
                        }
                        // Fewer than six optic modules leave the last paths empty (null), as the plate keeps them.
                        while (6 > defaultOpticalPathList.Count)
                            defaultOpticalPathList.Add(null);
                        // fire data list refresh event
                        m_eventAggregator.GetEvent<UpdateDyeSettingInfoEvent>().Publish(new KeyValuePair<string, Tuple<IList<DyeInfo>, bool>>(this.m_key, Tuple.Create(defaultOpticalPathList, false)));
                    }

                    if (dataListFiltered != null)
                    {
                        // Determine with type of experiment this file came from.
                        bool hasRamp = false;
                        // The simple runtime class name of the plate analysis selects the analysis
                        // branch below, so only an exact name match is handled.
                        string analysisType = this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.GetType().Name;
                        // Distinct segment numbers, in first-appearance order, used to create
                        // missing segments before any row is stored.
                        IEnumerable<int> segmentList = dataListFiltered.Select(x => x.SegmentNumber).Distinct();
                        // Step numbers handed out in the current melt pass. The list is cleared
                        // when a pass reaches its last step.
                        List<int> stepPerMeltList = new List<int>();
                        List<Tuple<int, int>> segmentStepWellCountList = new List<Tuple<int, int>>();       // A list of Items corresponding to segment number and well count
                        // The number of ramp rows per well and dye in the current segment. It
                        // stays 0 until the first ramp row triggers a count.
                        int stepsPerMelt = 0;
                        IEnumerable<char> uniqueRampPlateau = dataListFiltered.Select(x => x.RampPlateau).Distinct();
                        // True when any filtered row is a ramp row. It gates the steps-per-melt
                        // count and is sent with the load-completed event.
                        bool isMeltSegment = uniqueRampPlateau.Contains('R');

                        // Reset happens only after header and dye checks pass, so a rejected file
                        // leaves earlier readings in place.
                        ResetInstrumentData();
                        // Replicates are used for every protocol type except MULTIPLEX.
                        if (plateRunScreenSetModel.CurrentProtocolType != ProtocolType.MultiplexQuantitation)
                        {
                            // Example: a ComparativeQuantitation run gets UseReplicates set to
                            // true. Either branch overwrites whatever the criteria held before the
                            // import.
                            plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates = true;
                        }
                        else
                        {
                            plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates = false;
                        }

                        // A new segment gets its first element under a key equal to the segment
                        // number, not 0; other elements are created on demand below by
                        // ramp/plateau number.
                        foreach (int segmentNumber in segmentList)
                        {
                            // Segment 1 survives the reset, so it is not recreated here and keeps
                            // its element 0. Example: file segments 1 and 3 become key 0, which is
                            // new and gets element 0, and key 2, which is new and gets element 2.
                            if (!plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(segmentNumber))
                            {
                                plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.Add(segmentNumber, new SegmentData());
                                plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[segmentNumber].SegmentElementData.Add(segmentNumber, new SegmentElementData());
                            }
                        }
                        int prevWellNumber = -1;
                        int prevPathNumber = -1;
                        // The only tracker not reset per row. The plateau branch assigns it before
                        // each use, so no value leaks between rows.
                        int stepNumber = 0;
                        int prevStepNumber = 0;

                        foreach (ImportInstrumentData data in dataListFiltered)
                        {
                            // These are reset for every row, so the ramp branch's "same well and
                            // path" test is always true and prevStepNumber is recomputed each row
                            // from stepPerMeltList.
                            prevWellNumber = -1;
                            prevPathNumber = -1;
                            int opticNumber = GetPathNumberForDye(data.Dye);//Path number
                            prevStepNumber = 0;

                            SegmentData segmentData = null;
                            SegmentElementData segmentElementData = null;

                            // Rows whose dye maps to no optical path (-1) are skipped silently.
                            if (opticNumber != -1)
                            {
                                if (plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList.ContainsKey(data.SegmentNumber))
                                {
                                    segmentData = plateRunScreenSetModel.PlateRunInstrumentData.SegmentDataList[data.SegmentNumber];
                                }

                                // segmentData comes only from segments created above; every
                                // filtered row's segment number is in segmentList, so the lookup
                                // always finds it.
                                if (segmentData.SegmentElementData.ContainsKey(data.RampPlateauNumber))
                                {
                                    // The ramp/plateau number selects the element. Example: a row
                                    // beginning "2,P,1" lands in segment key 1, element key 0.
                                    segmentElementData = segmentData.SegmentElementData[data.RampPlateauNumber];
                                }
                                else
                                {
                                    // Elements that do not exist yet are created here, such as
                                    // element 1 of segment 1 after the reset removed it.
                                    segmentElementData = new SegmentElementData();
                                    segmentData.SegmentElementData.Add(data.RampPlateauNumber, segmentElementData);
                                }

                                // A new well gets path entries 0 to Count-1 of the default optical
                                // path list, so a path index beyond that is added separately just
                                // below.
                                if (!segmentElementData.WellData.ContainsKey(data.WellNumber))
                                {
                                    segmentElementData.WellData.Add(data.WellNumber, new WellData());
                                    // Example: with six entries in the default list, a new well
                                    // gets paths 0 to 5 even if the file has readings for only one
                                    // of them.
                                    for (int optNum = 0; optNum < defaultOpticalPathList.Count; optNum++)
                                    {
                                        segmentElementData.WellData[data.WellNumber].PathData.Add(optNum, new OpticPathData());
                                    }
                                }
                               
                                if (!segmentElementData.WellData[data.WellNumber].PathData.ContainsKey(opticNumber))
                                {
                                    segmentElementData.WellData[data.WellNumber].PathData.Add(opticNumber, new OpticPathData());
                                }

                                OpticPathData opticsPathData = segmentElementData.WellData[data.WellNumber].PathData[opticNumber];

                                StepData stepData = null;

                                // Rows whose letter is neither P nor R fall to the default case.
                                // They store no reading, but their well and path entries have
                                // already been created above.
                                switch (data.RampPlateau)
                                {
                                    case 'P':
                                        // The plateau step is one past the highest step that
                                        // already holds this cycle, so repeated readings of the
                                        // same well, dye and cycle in one element fill steps 0, 1,
                                        // 2 and so on. Example: steps 0 and 1 already hold cycle
                                        // 4, so the next cycle-4 reading goes to step 2.
                                        if (opticsPathData.PlateauStepData.Count > 0)
                                        {
                                            // Each plateau row checks all existing steps of this
                                            // path for its cycle, so the work grows with the
                                            // number of steps.
                                            IEnumerable<int> stepNumbers = from i in opticsPathData.PlateauStepData
                                                                           where i.Value.FluorescentStepData.ContainsKey(data.CycleNumber) 
                                                                           select i.Key;
                                            if (stepNumbers.Count() > 0)
                                            {
                                                stepNumber = stepNumbers.Max() + 1;
                                            }
                                            else
                                            {
                                                // Steps exist, but none holds this cycle yet, so the
                                                // reading starts at step 0.
                                                stepNumber = 0;
                                            }
                                        }
                                        else
                                        {
                                            stepNumber = 0;
                                        }
                                        // A step number one past the highest one that holds this
                                        // cycle may not exist yet, so it is created on demand.
                                        if (!opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                                        {
                                            stepData = new StepData();
                                            opticsPathData.PlateauStepData.Add(stepNumber, stepData);
                                        }
                                        else
                                        {
                                            if (opticsPathData.PlateauStepData.ContainsKey(stepNumber))
                                                stepData = opticsPathData.PlateauStepData[stepNumber];
                                        }

                                        FluorescentData fluorescentData = null;

                                        // stepNumber is chosen so that the step never already
                                        // holds this cycle, so the update branch is reached only
                                        // if the step selection changes.
                                        if (!stepData.FluorescentStepData.ContainsKey(data.CycleNumber))
                                        {
                                            fluorescentData = new FluorescentData();
                                            // Plateau rows store the temperature as well as the
                                            // fluorescence, unlike the fixed-file loaders, which
                                            // set only the fluorescence.
                                            fluorescentData.FluorescentValue = data.Fluorescence;
                                            fluorescentData.Temperature = data.Temperature;
                                            stepData.FluorescentStepData.Add(data.CycleNumber, fluorescentData);
                                        }
                                        else
                                        {
                                            if (stepData.FluorescentStepData.ContainsKey(data.CycleNumber))
                                            {
                                                fluorescentData = stepData.FluorescentStepData[data.CycleNumber];
                                                fluorescentData.FluorescentValue = data.Fluorescence;
                                                fluorescentData.Temperature = data.Temperature;
                                            }
                                        }

                                        break;
                                    case 'R':
                                        // segmentStepWellCountList holds at most one entry, the
                                        // segment whose steps per melt were last measured; -1
                                        // means none yet.
                                        int stepPerMeltPrevSegmentNumber = (segmentStepWellCountList != null && segmentStepWellCountList.Count > 0) ? segmentStepWellCountList.Select(x => x.Item1).First() : -1;
                                        if (isMeltSegment)
                                        {
                                            // On the first ramp row of a new segment, steps per
                                            // melt is taken as the number of ramp rows for the
                                            // first dye group's first well in that segment.
                                            // Example: 60 ramp rows per well and dye gives
                                            // stepsPerMelt = 60.
                                            if (data.SegmentNumber != stepPerMeltPrevSegmentNumber)
                                            {
                                                // Clearing first keeps the list at a single entry,
                                                // the segment whose steps per melt were just
                                                // counted.
                                                segmentStepWellCountList.Clear();
                                                IEnumerable<ImportInstrumentData> rampData = dataListFiltered.Where(i => i.RampPlateau.Equals('R'));
                                                var groupedData = from i in rampData.Where(i => i.SegmentNumber.Equals(data.SegmentNumber))
                                                                  group i by i.Dye into g                   // Group by dyes.
                                                                  select new
                                                                  {
                                                                      ramp = from x in g                    // Group by wells.
                                                                             group x by x.WellNumber into g2
                                                                             select g2
                                                                  };

                                                // ElementAt(0) takes the first dye group in row
                                                // order, and First() takes that group's first well.
                                                // That well's row count becomes the steps per melt
                                                // for the whole segment, so every well and dye in it
                                                // must have the same number of ramp rows.
                                                IGrouping<int, ImportInstrumentData> firstWellGroup = groupedData.Select(x => x.ramp).ElementAt(0).First();
                                                // Records the segment, so that later ramp rows of
                                                // the same segment reuse the count instead of
                                                // recounting.
                                                segmentStepWellCountList.Add(new Tuple<int, int>(data.SegmentNumber, firstWellGroup.Count<ImportInstrumentData>()));

                                                stepsPerMelt = segmentStepWellCountList.Select(x => x.Item2).First();
                                            }
                                        }

                                        if (prevWellNumber != data.WellNumber || prevPathNumber != opticNumber)
                                        {
                                            // Each ramp row takes the step after the highest in
                                            // stepPerMeltList, or 0 when the list is empty. Once
                                            // that reaches stepsPerMelt - 1 the list is cleared,
                                            // so the next row starts over at step 0.
                                            prevStepNumber = (stepPerMeltList.Count > 0) ? stepPerMeltList.Max() + 1 : prevStepNumber;
                                            prevWellNumber = data.WellNumber;
                                            prevPathNumber = opticNumber;
                                            // Example: with stepsPerMelt = 3 and an empty list,
                                            // rows get step 0 (added), 1 (added) and 2 (2 >= 2, so
                                            // the list is cleared), and the fourth row starts
                                            // again at 0. With stepsPerMelt of 1 or less, every
                                            // ramp row goes to step 0.
                                            if (prevStepNumber >= (stepsPerMelt - 1))
                                            {
                                                //reset to new melt segment..
                                                stepPerMeltList.Clear();
                                            }
                                            else
                                            {
                                                stepPerMeltList.Add(prevStepNumber);
                                            }
                                        }
                                        else
                                        {
                                            prevStepNumber++;
                                        }

                                        // A new reading object is built for each ramp row, even
                                        // when the duplicate check below discards it.
                                        FluorescentData fluorescentData1 = new FluorescentData();
                                        fluorescentData1.Temperature = data.Temperature;
                                        fluorescentData1.FluorescentValue = data.Fluorescence;
                                        try
                                        {
                                            // Ramp steps are kept in RampMeltStepData, separate
                                            // from the plateau steps, so ramp and plateau rows of
                                            // one path never share a step.
                                            if (opticsPathData.RampMeltStepData.ContainsKey(prevStepNumber))
                                            {
                                                stepData = opticsPathData.RampMeltStepData[prevStepNumber];
                                            }
                                            else
                                            {
                                                stepData = new StepData();
                                                opticsPathData.RampMeltStepData.Add(prevStepNumber, stepData);
                                            }
                                        }
                                        catch (KeyNotFoundException)
                                        {
                                            stepData = new StepData();
                                            opticsPathData.RampMeltStepData.Add(prevStepNumber, stepData);
                                        }

                                        // In ramp/melt data the first reading for a step and cycle
                                        // wins; later duplicates are dropped, unlike plateau data,
                                        // where the value is overwritten.
                                        if (!stepData.FluorescentStepData.ContainsKey(data.CycleNumber))
                                        {
                                            stepData.FluorescentStepData.Add(data.CycleNumber, fluorescentData1);
                                        }

                                        break;

                                    default:
                                        break;// do nothing
                                }
                            }
                        }

                        //Invoke Analysistype specific Analysis before refreshing graphs.
                        switch (analysisType)
                        {
                            // Each case casts to the class whose name selected it. In every case
                            // the threshold result is fetched without a compute call.
                            case "FluorescentProbeAnalysis":
                                    FluorescentProbeAnalysis fpAnalysis = (FluorescentProbeAnalysis)this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis;
                                    WellAnalysisResult fpResult = (WellAnalysisResult)fpAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                                    fpResult.ComputeAnalysisResult();
                                    ThresholdAnalysisResult fpThresholdResult = (ThresholdAnalysisResult)fpAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
                                // hasRamp marks a handled analysis type, not the presence of ramp
                                // data. isMeltSegment is what carries that.
                                hasRamp = true;
                                break;
                            // The only case that computes the melt-curve result without first
                            // checking that it exists.
                            case "DsDnaBindingDyeAnalysis":
                                    DsDnaBindingDyeAnalysis dsDnaAnalysis = (DsDnaBindingDyeAnalysis)this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis;
                                    WellAnalysisResult dsDnaResult = (WellAnalysisResult)dsDnaAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                                    dsDnaResult.ComputeAnalysisResult();
                                    ThresholdAnalysisResult dsDnaThresholdResult = (ThresholdAnalysisResult)dsDnaAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
                                    MeltCurveAnalysisResult meltResult = (MeltCurveAnalysisResult)dsDnaAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult];
                                    meltResult.ComputeAnalysisResult();
                                hasRamp = true;
                                break;
                            case "ComparativeQuantitationAnalysis":
                                // As in LoadRQSeperateWellData, the relative-quantity result is
                                // computed after the well result.
                                ComparativeQuantitationAnalysis cqAnalysis = (ComparativeQuantitationAnalysis)this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis;
                                WellAnalysisResult cqResult = (WellAnalysisResult)cqAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                                cqResult.ComputeAnalysisResult();
                                ThresholdAnalysisResult cqThresholdResult = (ThresholdAnalysisResult)cqAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
                                RelativeQuantityAnalysisResult relQuantitResult = (RelativeQuantityAnalysisResult)cqAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult];
                                relQuantitResult.ComputeAnalysisResult();
                                hasRamp = true;
                            break;
                            case "AlleleDiscriminationAnalysis":
                                AlleleDiscriminationAnalysis adAnalysis = (AlleleDiscriminationAnalysis)this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis;
                                WellAnalysisResult adResult = (WellAnalysisResult)adAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                                adResult.ComputeAnalysisResult();
                                // Allele discrimination results may lack DYNAMIC_TN and MELT_CURVE
                                // entries, so both are checked before use; SCATTER_PLOT and CT are
                                // indexed directly.
                                if (adAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                                {
                                    ThresholdAnalysisResult adThresholdResult = (ThresholdAnalysisResult)adAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
                                }

                                // The scatter-plot result is computed right after the well result,
                                // in the same order as in SetupScatterPlotDummyData_PlateRead.
                                ScatterPlotAnalysisResult scatterPlotResult = (ScatterPlotAnalysisResult)adAnalysis.AnalysisResults[AnalysisResultType.ScatterPlotAnalysisResult];
                                scatterPlotResult.ComputeAnalysisResult();
                                if (adAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
                                {
                                    MeltCurveAnalysisResult adMeltResult = (MeltCurveAnalysisResult)adAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult];
                                    adMeltResult.ComputeAnalysisResult();
                                }
                                hasRamp = true;
                                break;
                            case "InstrumentQualificationTestAnalysis":
                                InstrumentQualificationTestAnalysis qualificationAnalysis = (InstrumentQualificationTestAnalysis)this.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis;
                                WellAnalysisResult qualificationResult = (WellAnalysisResult)qualificationAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult];
                                qualificationResult.ComputeAnalysisResult();
                                ThresholdAnalysisResult qualificationThresholdResult = (ThresholdAnalysisResult)qualificationAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];
                                hasRamp = true;
                                break;
                            // Any other exact class name leaves the readings loaded but computes
                            // nothing and reports the invalid-type message.
                            default:
                                hasRamp = false;
                                break;
                        }

                        // Events are published only for handled analysis types; isMeltSegment
                        // tells listeners whether any ramp ('R') rows were present.
                        if (hasRamp)
                        {
                            // The two events are published in this order: run stop with Completed
                            // first, then load completed with isMeltSegment.
                            m_eventAggregator.GetEvent<ExperimentRunStopEvent>().
                                Publish(new KeyValuePair<string, PlateRunState>(this.m_key, PlateRunState.Completed));
                            m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Publish(new KeyValuePair<string, bool>(this.m_key, isMeltSegment));
                            // Example: a localized success text S and experiment name Run1 give "S
                            // Run1." as the message.
                            m_importInstrumentMsg = String.Format("{0} {1}.", successMagMessage, experimentName);
                            result = true;
                        }
                        else
                        {
                            // For an unhandled type the readings stay loaded, but no event is
                            // published and the method returns false.
                            m_importInstrumentMsg = LocalizationManager.InvalidTypeErrorMessage;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is written to the console only. Nothing is rethrown, so
                    // callers see only the message and the false result.
                    Console.WriteLine(ex);
                    // A malformed number anywhere in the data maps to the same unrecognized-file
                    // message as a bad header; other errors show their own message.
                    if (ex is FormatException)
                    {
                        m_importInstrumentMsg = unrecognizeErrorMessage;
                    }
                    else
                    {
                        m_importInstrumentMsg = ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached by failures outside the inner try, such as File.ReadAllLines failing to
                // read the file.
                m_importInstrumentMsg = ex.Message;
            }

            return result;
        }


        /// <summary>
        /// Clears readings but keeps the shape: every segment except 1, and every element of
        /// segment 1 except 0, is removed, then each kept plateau step has its fluorescence values
        /// emptied. Plateau step and well entries stay, so later loaders find them by key;
        /// ramp/melt step data is not cleared here.
        /// </summary>
        public void ResetInstrumentData()
        {
            // Needs MultiPlateRunScreenSetModel to be set. Only the first plate's instrument data
            // is touched.
            var plateRunScreenSetModel = this.MultiPlateRunScreenSetModel[0];
            var instrumentData = plateRunScreenSetModel.PlateRunInstrumentData;

            // Keys are copied to a list first because removing from the dictionary while
            // enumerating it would throw.
            List<int> segKeyList = instrumentData.SegmentDataList.Keys.ToList();
            foreach (int segkey in segKeyList)
            {
                // Example: segment keys 0, 1 and 2 leave only segment 1. If segment 1 was absent,
                // the dictionary ends up empty.
                if (segkey != 1)
                {
                    instrumentData.SegmentDataList.Remove(segkey);
                }
            }

            // Segment 1 can be absent, for instance on a run that never had it. The element
            // pruning is then skipped.
            if (instrumentData.SegmentDataList.ContainsKey(1))
            {
                segKeyList = instrumentData.SegmentDataList[1].SegmentElementData.Keys.ToList();
                foreach(int segEleKey in segKeyList)
                {
                    // Element keys other than 0 are dropped, so element 1 as filled by
                    // LoadRQMultiplexData does not survive a reset.
                    if (segEleKey != 0)
                    {
                        instrumentData.SegmentDataList[1].SegmentElementData.Remove(segEleKey);
                    }
                }
            }
            // Only FluorescentStepData is cleared, so a well or path that gets no new reading
            // keeps empty steps rather than disappearing.
            foreach (var dataList in instrumentData.SegmentDataList)
            {
                // After the pruning above, this walk reaches at most segment 1, element 0.
                SegmentData segmentData = dataList.Value;

                foreach (var segementList in segmentData.SegmentElementData)
                {
                    SegmentElementData segementEleData = segementList.Value;

                    foreach (var wellData in segementEleData.WellData)
                    {
                        WellData wData = wellData.Value;

                        foreach (var pathData in wData.PathData)
                        {
                            OpticPathData opData = pathData.Value;

                            foreach (var stepList in opData.PlateauStepData)
                            {
                                StepData step = stepList.Value;
                                // Example: a path with plateau steps 0 and 1 keeps both step keys,
                                // each with no readings left.
                                step.FluorescentStepData.Clear();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Nothing is held between calls, so there is nothing to release; the file loaders close
        /// their own streams.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
