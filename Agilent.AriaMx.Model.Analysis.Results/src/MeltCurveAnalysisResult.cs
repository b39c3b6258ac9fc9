/*
 * Computes melt-curve results for every plate in a multi-plate model that is not filtered out. For
 * each well and optical path it reads temperature and fluorescence points from one segment element
 * and builds R. It derives Rn from R and the reference dye's R series. It then builds R' and Rn'
 * either as negative finite differences or as copies that the Savitzky-Golay smoother turns into
 * derivatives. Crosstalk correction, the HRM fluorescence offset, replicate averaging and endpoint
 * or min/max normalization are applied in an order set by the smoothing and normalization state.
 * Model events start recomputes on BackgroundWorkers, and a request queue folds repeated triggers
 * into one run; Tm product lists are rebuilt from R' and Rn' after each compute, and again in the
 * background when a peak threshold changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.HRMOffest;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Math.Math;
using Agilent.AriaMx.Math.Qpcr;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.PeakInterpolation;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis.Results
{
	/// <summary>
	/// The result of analysis that contains the R, Rn, R' and Rn' values.
	/// </summary>
	public class MeltCurveAnalysisResult : IAnalysisResult, IDisposable, IAnalysisErrorHandler
	{
		/// <summary>
		/// These four values are only used as switch labels in ComputeResult, where each one picks
		/// the order in which smoothing, normalization and differentiation run.
		/// </summary>
		private const int SMOOTHING_OFF_NORMALIZATION_OFF = 1;
		private const int SMOOTHING_ON_NORMALIZATION_OFF = 2;
		private const int SMOOTHING_OFF_NORMALIZATION_ON = 3;
		private const int SMOOTHING_ON_NORMALIZATION_ON = 4;

		/// <summary>
		/// Instrument data events are enqueued here on the event thread under a lock on the queue
		/// and dequeued by m_computeResultWorker, so that bursts of live updates are handled in
		/// order on one background thread.
		/// </summary>
		private Queue<InstrumentDataEventArgs> m_instrumentDataEventQueue = new Queue<InstrumentDataEventArgs>();
		/// <summary>
		/// Holds the latest event that arrived while m_computeResultWorker was busy; the worker
		/// itself reads its events from the queue above.
		/// </summary>
		private InstrumentDataEventArgs m_lastInstrumentDataEvent = null;
		private BackgroundWorker m_computeResultWorker = null;

		/// <summary>
		/// Index of the plate being computed. It is the plate key for every Get and Set on the four
		/// result collections, and it stays -1 until ComputeResult first runs.
		/// </summary>
		private int m_currentPlateIndex = -1;

		/// <summary>
		/// These four fields are reassigned for each unfiltered plate at the start of
		/// ComputeResult's loop. The compute helpers read them directly, so those helpers are only
		/// valid while that loop has them set.
		/// </summary>
		private IPlateRunInstrumentData m_plateRunInstrumentData;
		private AnalysisSettings m_plateAnalysisSettings;
		private SinglePlateRunScreenSetModel m_singlePlateRun;
		private IAnalysisCriteria m_analysisCriteria;
		/// <summary>
		/// Minimum peak height passed to R' Tm product detection; m_tmProductThresholdMinusRN plays
		/// the same role for Rn'. Both are 0 unless a setter or LoadScreenSettings assigns them.
		/// </summary>
		private double m_tmProductThreshold;
		private double m_tmProductThresholdMinusRN;
		/// <summary>
		/// A single mutable well/path error parameter. SetParams updates it before each well/path
		/// is processed, so an error reported through ErrorManager carries the plate, well and path
		/// being worked on at that moment.
		/// </summary>
		private WellPathErrorParam m_wellPathErrorParam;
		/// <summary>
		/// Set for each plate to true only when smoothing is on and a normalization other than None
		/// is chosen.
		/// </summary>
		private bool m_applySmoothingAndNormalization;
		private BackgroundWorker m_computeTmProductsBackgroundWorker;
		/// <summary>
		/// Copy of the R' threshold taken when the Tm worker starts its work, compared with the
		/// current threshold to decide whether a busy worker must be cancelled and rerun.
		/// </summary>
		private double m_runningTmProductThreshold;

		/// <summary>
		/// The R values.
		/// </summary>
		public MeltCurveAnalysisResultDataCollection RValues;

		/// <summary>
		/// The Rn values.
		/// </summary>
		public MeltCurveAnalysisResultDataCollection RNValues;

		/// <summary>
		/// The R' values.
		/// </summary>
		public MeltCurveAnalysisResultDataCollection RDash;

		/// <summary>
		/// The Rn' values.
		/// </summary>
		public MeltCurveAnalysisResultDataCollection RNDash;

		/// <summary>
		/// Occurs when the analysis result data changes.
		/// </summary>
		public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

		/// <summary>
		/// Gets or sets the MeltingProductTemperatureThreshold threshold for Tm product calculations for R'.
		/// </summary>
		public double MeltingProductTemperatureThreshold
		{
			get { return m_tmProductThreshold; }
			set
			{
				// An unchanged value returns early, so assigning the same threshold again does not
				// start a background Tm recompute.
				if (m_tmProductThreshold == value)
				{
					return;
				}

				m_tmProductThreshold = value;
				// Any real change starts the Tm worker, including a change made from
				// LoadScreenSettings during construction.
				ComputeNewMeltingTemperaturesInBackground();
			}
		}

		/// <summary>
		/// Gets or sets the MeltingProductTemperatureThreshold for Tm product calculations for R' -Rn (or Rn')..
		/// </summary>
		public double MeltingProductTemperatureThresholdMinusRN
		{
			get { return m_tmProductThresholdMinusRN; }
			set
			{
				if (m_tmProductThresholdMinusRN == value)
				{
					return;
				}

				m_tmProductThresholdMinusRN = value;
				// Uses the same worker as the R' threshold. A busy worker is restarted only after
				// comparing the R' threshold, see ComputeNewMeltingTemperaturesInBackground.
				ComputeNewMeltingTemperaturesInBackground();
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of Tm products. The default value is 4.
		/// </summary>
		public int NumberOfTMProducts
		{
			get { return m_numberOfTMProducts; }
			set
			{
				if (m_numberOfTMProducts != value)
				{
					m_numberOfTMProducts = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the normalization algorithms to be applied on the resulting R values.
		/// </summary>
		public NormalizationAlgorithms Normalization { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the plate has data or not.
		/// </summary>
		public bool HasData { get; private set; }

		/// <summary>
		/// Gets the result type.
		/// </summary>
		public AnalysisResultType AnalysisType { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether the data is from ramp or plateau.
		/// </summary>
		public bool IsRamp { get; set; }

		/// <summary>
		/// Gets or sets the segment ID associated with this result.
		/// </summary>
		public int SegmentID { get; set; }

		/// <summary>
		/// Gets or sets the ramp plateau ID associated with this result.
		/// </summary>
		public int RampPlateauID { get; set; }

		/// <summary>
		/// Gets or sets the faux plate run screen set data.
		/// </summary>
		public MultiPlateRunScreenSetModel MultiplePlateRunScreenSetModel { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether savitsky golay smoothing to be applied or not.
		/// </summary>
		public bool ApplySmoothing { get; set; }

		/// <summary>
		/// The filter enum is exposed as its integer value. A value set here is cast without a
		/// range check, and that integer is also the minimum series length
		/// ApplySmoothingOnAnalysisValues requires before it smooths.
		/// </summary>
		public int SGFilterPoints { get { return (int)m_SGFilter; } set { m_SGFilter = (Agilent.AriaMx.Math.Math.SavitskyGolayFilter)value; } }

		/// <summary>
		/// Five points is only the initial value; the constructor picks five or nine from plate 0's
		/// protocol type, and a stored screen setting can replace it.
		/// </summary>
		private Agilent.AriaMx.Math.Math.SavitskyGolayFilter m_SGFilter = Agilent.AriaMx.Math.Math.SavitskyGolayFilter.FivePoints;

		/// <summary>
		/// Temperature window bounds. They pass to the normalization lookups and to Tm product
		/// computation, and they default to 0.0 until assigned.
		/// </summary>
		public double MinTemperatureRange { get; set; }
		public double MaxTemperatureRange { get; set; }

		/// <summary>
		/// Highest ramp step index for which a live MeltCollectionUpdate has already requested a
		/// compute. The value -1 makes the next update with step 0 or higher trigger one.
		/// </summary>
		private int m_oldStepIndex = -1;

		private int m_numberOfTMProducts = 4;

		/// <summary>
		/// Read only when m_autoLinearizeTemperature is false; it then decides directly whether
		/// temperatures are linearized against step number in ComputeR.
		/// </summary>
		private bool m_linearizeTemperature = true;

		/// <summary>
		/// When true, ComputeR linearizes temperatures only if their spacing is uneven, and ignores
		/// m_linearizeTemperature.
		/// </summary>
		private bool m_autoLinearizeTemperature = true;

		/// <summary>
		/// Initializes a new instance of the MeltCurveAnalysisResult class.
		/// </summary>
		/// <param name="model">the plate run screen set.</param>
		public MeltCurveAnalysisResult(MultiPlateRunScreenSetModel model)
		{
			// A missing setting falls back to "True". A value that does not parse makes
			// bool.TryParse write false into the field, so for example "yes" turns linearization
			// off.
			bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("LinearizeTemperature") ?? "True", out m_linearizeTemperature);
			bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("AutoLinearizeMeltTemperature") ?? "True", out m_autoLinearizeTemperature);


			// Ramp data is read by default; the plateau path in ComputeR is used only after a
			// caller sets IsRamp to false.
			IsRamp = true;
			try
			{
				MultiplePlateRunScreenSetModel = model;
				// With a null model no events are attached. The later indexing of plate 0 then
				// throws and the catch below logs it, so the four collections exist but the
				// protocol-based filter choice, the calibration flag and the stored settings are
				// not applied.
				if (MultiplePlateRunScreenSetModel != null)
				{
					m_wellPathErrorParam = new WellPathErrorParam(-1, -1, -1);
					AnalysisType = AnalysisResultType.MeltCurveAnalysisResult;
					MultiplePlateRunScreenSetModel.PlateAdded += new EventHandler(MultiPlateRunScreenSetModel_PlateAdded);
					MultiplePlateRunScreenSetModel.PlateRemoved += new EventHandler(MultiPlateRunScreenSetModel_PlateRemoved);

					// This set of subscriptions is repeated in
					// MultiPlateRunScreenSetModel_PlateAdded and removed in
					// MultiPlateRunScreenSetModel_PlateRemoved and Dispose. A handler added here
					// has to be added to all three places to keep them in step.
					for (int i = 0; i < model.PlateCount; i++)
					{
						SinglePlateRunScreenSetModel plateRunScreenSetModel = MultiplePlateRunScreenSetModel[i];

						var analysisScreenModel = plateRunScreenSetModel.AnalysisScreenModel;
						var instrumentData = plateRunScreenSetModel.PlateRunInstrumentData;
						instrumentData.InstrumentDataChanged += PlateRunInstrumentData_InstrumentDataChanged;
						instrumentData.InstrumentDataClearNotification += PlateRunInstrumentData_InstrumentDataClearNotification;
						instrumentData.InstrumentDataStructureChanged += PlateRunInstrumentData_InstrumentDataStructureChanged;
						analysisScreenModel.AnalysisCriteria.MeltSegmentChanged += AnalysisCriteria_SegmentChanged;
						analysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += ReplicateUsageChanged;
						plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += ShallowPlateSelection_SelectionChanged;
						plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocol_PropertyChanged;
						plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
					}
				}

				// Each collection is tagged with its AnalysisTerm; ComputeResult clears and
				// refills them but never replaces them, so references held by callers stay valid
				// across recomputes.
				RValues = new MeltCurveAnalysisResultDataCollection();
				RValues.AnalysisTerm = AnalysisTerm.R;
				RDash = new MeltCurveAnalysisResultDataCollection();
				RDash.AnalysisTerm = AnalysisTerm.MinusR;
				RNValues = new MeltCurveAnalysisResultDataCollection();
				RNValues.AnalysisTerm = AnalysisTerm.Rn;
				RNDash = new MeltCurveAnalysisResultDataCollection();
				RNDash.AnalysisTerm = AnalysisTerm.MinusRn;

				// No normalization and smoothing on are defaults that LoadScreenSettings may
				// override a few steps later.
				Normalization = NormalizationAlgorithms.None;

				ApplySmoothing = true;

				// HRM protocols use the 5-point Savitzky-Golay window, and all others 9 points. A
				// stored screen setting loaded below overrides this.
				m_SGFilter = MultiplePlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.GenericHRMProtocol ||
							MultiplePlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.HRMProtocol ||
							MultiplePlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.GenericHRM384Protocol
								? Agilent.AriaMx.Math.Math.SavitskyGolayFilter.FivePoints
								: Agilent.AriaMx.Math.Math.SavitskyGolayFilter.NinePoints;

				// Calibration is applied only when plate 0 has calibration data whose experiment
				// name is non-empty; ApplyHRMCalibrationData can change this flag later.
				m_isApplyHRMCalibrationData = MultiplePlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData == null ||
					string.IsNullOrEmpty(MultiplePlateRunScreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.ExperimentName) ? false : true;

				// Loaded last so that stored screen settings take precedence over the defaults
				// above. A stored peak-height threshold goes through the property setter and
				// therefore starts the Tm worker.
				LoadScreenSettings();
			}
			catch (Exception ex)
			{
				// Any failure during setup is logged and the object is still constructed, possibly
				// with only part of its state initialized.
				Logger.Log(ex);
			}
		}

		/// <summary>
		/// Builds replicate groups of four consecutive well indexes, numbered 1 to 20, skipping
		/// well indexes 40 to 47. Tracing it: wells 0-3 form replicate 1 and wells 36-39 form
		/// replicate 10; the groups 40-43 and 44-47 are dropped; wells 48-51 form replicate 11 and
		/// wells 84-87 form replicate 20, which ends the loop before 88 is reached.
		/// </summary>
		private ReplicateInfo AssignDummyReplicates()
		{
			ReplicateInfo newReplicateInfo = new ReplicateInfo();
			int replicateIndex = 1;
			int wellIndex = 0;
			bool IsUndefined = false;

			while (replicateIndex <= 20)
			{
				IntegerVector wellVector = new IntegerVector();

				for (int i = 0; i <= 3; i++)
				{ 
					// Wells in these two index ranges are stepped over without being added, so
					// their group ends up empty.
					if ((wellIndex > 39 && wellIndex < 48) || (wellIndex > 87 && wellIndex < 96))
					{
						wellIndex++;
						IsUndefined = true;
					}
					else
					{
						IsUndefined = false;
						wellVector.Add(wellIndex++);//index
					}

				}//for well i
				// Only the last well's state decides whether a group is kept. Because groups start
				// at multiples of four and the skipped ranges start and end on multiples of four,
				// a group is either fully kept or fully skipped.
				if(!IsUndefined)
					newReplicateInfo.Add(replicateIndex++, wellVector);
			}

			return newReplicateInfo;
		}

		/// <summary>
		/// Loads fluorescence points from a CSV file in the application startup folder into segment
		/// 2, element 0 of plate 0, after reshaping existing data with ResetInstrumentData. Each
		/// row gives a one-based well number (column 3), a dye name (column 4), a fluorescence
		/// value parsed as ushort (column 6) and a temperature (column 7). All rows go into step
		/// key 0 as successive replicate numbers per well.
		/// </summary>
		private void FillInstrumentData()
		{
			ResetInstrumentData();

			System.IO.FileStream fs = null;
			System.IO.StreamReader br = null;

			string instrumentFile = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "HRM_101508_jdoe_InstrumentData.csv");
			fs = new System.IO.FileStream(instrumentFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			br = new System.IO.StreamReader(fs);

			SinglePlateRunScreenSetModel plateRunScreenSet = MultiplePlateRunScreenSetModel[0];

			// Without any segment data, or without segment 2 element 0, nothing is loaded.
			if (plateRunScreenSet.PlateRunInstrumentData.SegmentDataList == null ||
				plateRunScreenSet.PlateRunInstrumentData.SegmentDataList.Count <= 0)
				return;

			Agilent.AriaMx.Model.PlateRunData.SegmentElementData segmentelementdata = null;

			if (plateRunScreenSet.PlateRunInstrumentData.SegmentDataList.ContainsKey(2) &&
				plateRunScreenSet.PlateRunInstrumentData.SegmentDataList[2].SegmentElementData.ContainsKey(0))
				segmentelementdata = plateRunScreenSet.PlateRunInstrumentData.SegmentDataList[2].SegmentElementData[0];

			if (segmentelementdata == null)
				return;

			// The replicate counter restarts at 0 whenever the well changes. For example, rows for
			// wells 1, 1, 2 become well index 0 replicates 0 and 1, then well index 1 replicate 0.
			// Rows of one well must be contiguous for this numbering to hold.
			int replicateIndex = 0;
			int prevWell = 0;
			while (!br.EndOfStream)
			{
				var line = br.ReadLine();
				string[] words = line.Split(new char[] { ',' });

				// The CSV well number is one-based and converted to the zero-based WellData key.
				int well = System.Convert.ToInt32(words[3]) - 1;
				if (well != prevWell)
				{
					prevWell = well;
					replicateIndex = 0;
				}

				// Dye names not known to GetPathNumberForDye give -1 here.
				int pathIndex = GetPathNumberForDye(words[4]);
				int replicateNumber = replicateIndex++;
				int cycleNumber = 0;
				ushort FLValue = System.Convert.ToUInt16(words[6]);
				double temperature = System.Convert.ToDouble(words[7]);
				Agilent.AriaMx.Model.PlateRunData.OpticPathData opticpathData = segmentelementdata.WellData[well].PathData[pathIndex];

				Agilent.AriaMx.Model.PlateRunData.StepData steData = null;
				if (!opticpathData.RampMeltStepData.ContainsKey(cycleNumber))
				{
					steData = new StepData();
					opticpathData.RampMeltStepData.Add(cycleNumber, steData);
				}
				else
				{
					steData = opticpathData.RampMeltStepData[cycleNumber];
				}

				Agilent.AriaMx.Model.PlateRunData.FluorescentData reps = null;
				if (!steData.FluorescentStepData.ContainsKey(replicateNumber))
				{
					reps = new FluorescentData();
					reps.FluorescentValue = FLValue;
					reps.Temperature = temperature;
					steData.FluorescentStepData.Add(replicateNumber, reps);
				}
				else
				{
					reps = steData.FluorescentStepData[replicateNumber];
					reps.FluorescentValue = FLValue;
					reps.Temperature = temperature;
				}
			}

		}

		/// <summary>
		/// Maps a dye name, compared in upper case, to an optical path index: CY5 and TET share
		/// path 0, ROX is 1, HEX is 2 and SYBR is 3. Any other name returns -1.
		/// </summary>
		private static int GetPathNumberForDye(string dyeName)
		{
			int index = -1;

			switch (dyeName.ToUpper())
			{
				case "CY5":
				case "TET":
					index = 0;
					break;
				case "ROX":
					index = 1;
					break;
				case "HEX":
					index = 2;
					break;
				case "SYBR":
					index = 3;
					break;
			}

			return index;
		}

		/// <summary>
		/// For segment 2, element 2 of plate 0, reshapes each path's first ramp step so that each
		/// replicate becomes a step of its own. For example, step 0 holding replicates {0:a, 1:b,
		/// 2:c} becomes steps {0:{0:a}, 1:{0:b}, 2:{0:c}}. That is the shape GetRampCycleValues
		/// reads as one point per step.
		/// </summary>
		private void ResetInstrumentData()
		{
			SinglePlateRunScreenSetModel plateRunScreenSet = MultiplePlateRunScreenSetModel[0];

			IPlateRunInstrumentData plateRunInstrumentData = plateRunScreenSet.PlateRunInstrumentData;

			foreach (var segmentPair in plateRunInstrumentData.SegmentDataList)
			{
				int segmentID = segmentPair.Key;

				// Every segment other than 2 is left as it is.
				if (!segmentID.Equals(2))
					continue;

				SegmentData segmentData = segmentPair.Value;

				foreach (var segmentElementPair in segmentData.SegmentElementData)
				{
					int segmentElementID = segmentElementPair.Key;
					// Within segment 2 only the element keyed 2 is reshaped.
					if (segmentElementID != 2)
						continue;

					SegmentElementData rampElementData = segmentElementPair.Value;

					foreach (var wellDataPair in rampElementData.WellData)
					{
						WellData wellData = wellDataPair.Value;

						foreach (var pathDataPair in wellData.PathData)
						{
							OpticPathData pathData = pathDataPair.Value;

							foreach (var stepDataPair in pathData.RampMeltStepData)
							{
								StepData stepData = stepDataPair.Value;

								// Each new step holds a single point keyed by the original step
								// key.
								Dictionary<int, StepData> tempData = new Dictionary<int, StepData>();

								foreach (var fluorescentDataPair in stepData.FluorescentStepData)
								{
									Dictionary<int, FluorescentData> newFluorescentData = new Dictionary<int, FluorescentData>() { { stepDataPair.Key, fluorescentDataPair.Value } };

									StepData fluorescentStepData = new StepData();
									foreach (var newData in newFluorescentData)
									{
										fluorescentStepData.FluorescentStepData.Add(newData.Key, newData.Value);
									}

									tempData.Add(fluorescentDataPair.Key, fluorescentStepData);
								}

								// The dictionary is cleared while it is being enumerated. This
								// works only because the break right after ends the loop before
								// the enumerator advances, and it also means steps other than the
								// first are dropped.
								pathData.RampMeltStepData.Clear();
								foreach (var data in tempData)
								{
									pathData.RampMeltStepData.Add(data.Key, data.Value);
								}
								//need to reset only once.
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns the last plateau step into cycle points keyed by replicate index, each carrying
		/// that replicate's fluorescence and temperature. It overwrites entries already present in
		/// analysisValues.
		/// </summary>
		private void GetPlateauCycleValues(IOpticPathData opticalPathData, Dictionary<int, CycleDataPoint> analysisValues)
		{
			int lastIndex = 0;

			if (opticalPathData.PlateauStepData != null)
			{
				if (opticalPathData.PlateauStepData.Count > 0)
				{
					lastIndex = opticalPathData.PlateauStepData.Count - 1;
				}
			}

			// lastIndex is Count - 1 when the list has entries and 0 otherwise.
			IStepData plateauStepData = opticalPathData.PlateauStepData[lastIndex];
			if (plateauStepData != null)
			{
				for (int replicateIndex = 0; replicateIndex < plateauStepData.FluorescentStepData.Count; replicateIndex++)
				{
					if (!analysisValues.ContainsKey(replicateIndex))
					{
						analysisValues.Add(replicateIndex, new CycleDataPoint
						{
							Fluorescence = plateauStepData.FluorescentStepData[replicateIndex].FluorescentValue,
							Temperature = plateauStepData.FluorescentStepData[replicateIndex].Temperature
						});
					}
					else
					{
						analysisValues[replicateIndex] = new CycleDataPoint
						{
							Fluorescence = plateauStepData.FluorescentStepData[replicateIndex].FluorescentValue,
							Temperature = plateauStepData.FluorescentStepData[replicateIndex].Temperature
						};
					}
				}
			}
		}

		private int GetMaximumFluorescenceForCycle(IStepData stepData)
		{
			int maximumValue = 0;
			maximumValue = (int)stepData.FluorescentStepData.Max(p => p.Value.Temperature);

			return maximumValue;
		}

		private int GetMinimumFluorescenceForCycle(IStepData stepData)
		{
			int minValue = int.MaxValue;

			minValue = stepData.FluorescentStepData.Min(p => p.Value.FluorescentValue);

			return minValue;
		}

		/// <summary>
		/// Sums the replicates' fluorescence with integer arithmetic and divides by the count, so
		/// the result is truncated; for example 10 and 11 give 10. An empty step throws
		/// divide-by-zero, which is caught and logged, and 0 is returned.
		/// </summary>
		private int GetAverageFluorescenceForCycle(IStepData stepData)
		{
			try
			{
				int totalValue = 0;
				for (int i = 0; i < stepData.FluorescentStepData.Count; i++)
				{
					IFluorescentData stepReplicateData = stepData.FluorescentStepData[i];
					totalValue += stepReplicateData.FluorescentValue;
				}
				// The loop reads replicates by keys 0..Count-1, so the keys are expected to be
				// contiguous from 0.
				return totalValue / stepData.FluorescentStepData.Count;
			}
			catch (Exception ex)
			{
				Logger.Log(ex);
				return 0;
			}
		}

		/// <summary>
		/// Builds one cycle point per ramp step from the last replicate of that step. Keys are
		/// probed from 0 to Count-1, so a step keyed at or above Count is not read. With no ramp
		/// steps the dictionary is left untouched.
		/// </summary>
		private void GetRampCycleValues(IOpticPathData opticalPathData, Dictionary<int, CycleDataPoint> analysisValues)
		{
			if (opticalPathData.RampMeltStepData.Count <= 0)
				return;

			for (int cycle = 0; cycle < opticalPathData.RampMeltStepData.Count; cycle++)
			{
				if (opticalPathData.RampMeltStepData.ContainsKey(cycle))
				{
					IStepData stepData = opticalPathData.RampMeltStepData[cycle];

					// The highest replicate index is taken as the step's reading.
					int replicateIndex = stepData.FluorescentStepData.Count - 1;

					CycleDataPoint data = new CycleDataPoint();
					data.Fluorescence = stepData.FluorescentStepData[replicateIndex].FluorescentValue;
					data.Temperature = stepData.FluorescentStepData[replicateIndex].Temperature;

					if (!analysisValues.ContainsKey(cycle))
					{
						analysisValues.Add(cycle, data);
					}
					else
					{
						analysisValues[cycle] = data;
					}
				}
			}
		}

		/// <summary>
		/// Writes values into the points by position 0..Length-1 and creates a point, with
		/// temperature 0, for any missing index. Points beyond the vector's length keep their old
		/// fluorescence, so a shorter vector only replaces the front of the series.
		/// </summary>
		private static void SetFluorescenceValues(Dictionary<int, CycleDataPoint> cycleData, Agilent.AriaMx.Math.IDoubleVector flValues)
		{
			for (int index = 0; index < flValues.Length; index++)
			{
				if (cycleData.ContainsKey(index))
				{
					cycleData[index].Fluorescence = flValues[index];
				}
				else
				{
					cycleData.Add(index, new CycleDataPoint { Fluorescence = flValues[index] });
				}
			}
		}

		private static void SetTemperatureValues(Dictionary<int, CycleDataPoint> cycleData, IDoubleVector tempValues)
		{
			for (int index = 0; index < tempValues.Length; index++)
			{
				if (cycleData.ContainsKey(index))
				{
					cycleData[index].Temperature = tempValues[index];
				}
				else
				{
					cycleData.Add(index, new CycleDataPoint { Temperature = tempValues[index] });
				}
			}
		}

		/// <summary>
		/// Copies values into new or existing points rather than sharing CycleDataPoint objects, so
		/// later edits to Rn, R' or Rn' leave R unchanged. Source keys are read as 0..Count-1 and
		/// must be contiguous.
		/// </summary>
		private void DeepCopyCycleData(Dictionary<int, CycleDataPoint> sourceData, Dictionary<int, CycleDataPoint> targetData)
		{
			for (int index = 0; index < sourceData.Count; index++)
			{
				if (targetData.ContainsKey(index))
				{
					targetData[index].Fluorescence = sourceData[index].Fluorescence;
					targetData[index].Temperature = sourceData[index].Temperature;
				}
				else
				{
					targetData.Add(index, new CycleDataPoint { Fluorescence = sourceData[index].Fluorescence, Temperature = sourceData[index].Temperature });
				}
			}
		}

		/// <summary>
		/// Averages R fluorescence across one replicate group for one dye on the current plate and
		/// writes the average back into each member's series. Because Rn and both derivatives are
		/// built from R afterwards, they all see the averaged values.
		/// </summary>
		private void ComputeReplicateAverageValue(IntegerVector wellIndexVector, string dyeName)
		{
			IDataDoubleVector[] replicatesDyeInfo = new IDataDoubleVector[wellIndexVector.Length];

			var singleplaterundata = RValues.Get(dyeName);
			if (singleplaterundata == null)
				return;
			// The vector length is the longest point count among all R series for this dye on any
			// plate.
			int numberOfCycles = singleplaterundata.Max(p => p.CycleData.Keys.Count);
			int wellIndexCounter = 0;

			foreach (int wellIndex in wellIndexVector)
			{
				var resultDataIndividual = from p in singleplaterundata
										   where p.WellIndex == wellIndex && p.PlateIndex == m_currentPlateIndex
										   select p;

				foreach (var data in resultDataIndividual)
				{
					// Slots are limited to the number of wells in the group; extra series beyond
					// that count are not gathered.
					if (replicatesDyeInfo.Length > wellIndexCounter)
					{
						replicatesDyeInfo[wellIndexCounter] = new DataDoubleVector(numberOfCycles);
						((IDoubleVector)replicatesDyeInfo[wellIndexCounter]).Data.AddRange(data.CycleData.Select(p => p.Value.Fluorescence));
						wellIndexCounter++;
					}
				}
			}

			// CalculateAverage fills this vector from the gathered replicate series.
			IDoubleVector averageData = new DataDoubleVector(numberOfCycles);

			IDoubleVectorOps.CalculateAverage(replicatesDyeInfo, averageData);

			// Each member receives the average point by point, up to the shorter of its own length
			// and the average's length, so all replicates in the group end up with the same curve.
			foreach (int wellIndex in wellIndexVector)
			{
				var resultDataIndividual = from p in singleplaterundata
										   where p.WellIndex == wellIndex && p.PlateIndex == m_currentPlateIndex
										   select p;

				foreach (var data in resultDataIndividual)
				{
					for (int i = 0; i < averageData.Length; i++)
					{
						if (data.CycleData.Count > i)
							data.CycleData[i].Fluorescence = averageData[i];
					}
				}
			}

		}

		/// <summary>
		/// HCP is applied only when all of the following hold: the selected segment is an HRM melt
		/// segment, calibration is enabled on this object, the plate has calibration data that is
		/// enabled and not empty, and the plate's original protocol is HRM or HRM384. The generic
		/// HRM protocol types do not qualify here, even though they do pick the 5-point filter in
		/// the constructor.
		/// </summary>
		private bool IsApplyHCP()
		{
			bool isApplyHCP = false;

			// SegmentID serves as an index into the protocol elements, and this bound check keeps
			// it in range.
			if (m_singlePlateRun.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount > SegmentID)
			{
				isApplyHCP = m_singlePlateRun.ThermalProfileSetupScreenModel.ThermalProfileProtocol[SegmentID].IsHRMMeltSegment;
			}

			return isApplyHCP && m_isApplyHRMCalibrationData &&
				m_singlePlateRun.AnalysisScreenModel.HRMCalibrationData != null &&
				m_singlePlateRun.AnalysisScreenModel.HRMCalibrationData.EnableHRMFeature &&
				!m_singlePlateRun.AnalysisScreenModel.HRMCalibrationData.IsEmptyHRMCalibrationData() &&
				(m_singlePlateRun.OriginalProtocolType == ProtocolType.HRMProtocol || m_singlePlateRun.OriginalProtocolType == ProtocolType.HRM384Protocol);
		}

		/// <summary>
		/// Rebuilds all four collections from scratch for every unfiltered plate. For each plate it
		/// selects the segment element, computes R and then Rn, and runs one of four orderings of
		/// derivative, smoothing and normalization. Tm products are recomputed once at the end. It
		/// runs on the compute worker or synchronously, and m_isComputeResultInProgress is cleared
		/// in the finally block on every exit.
		/// </summary>
		private void ComputeResult()
		{
			try
			{
				ErrorManager.StartLogging(this);
				// HasData stays false on every early return below, because the success path at the
				// end is the only place that sets it to true.
				HasData = false;

				RValues.Clear();
				RDash.Clear();
				RNValues.Clear();
				RNDash.Clear();
				// Peak interpolation is turned on only by ComputeR after a successful HCP offset.
				// It is not reset between plates, so its value after the loop comes from the last
				// plate that attempted HCP.
				m_applyPeakInterpolation = false;

				if (MultiplePlateRunScreenSetModel == null || MultiplePlateRunScreenSetModel.PlateCount <= 0)
				{
					return;
				}

				for (int i = 0; i < MultiplePlateRunScreenSetModel.PlateCount; i++)
				{
					if (!MultiplePlateRunScreenSetModel.IsPlateFiltered(i))
					{
						// The plate-scoped fields are set here, and every helper called in this
						// iteration reads them.
						m_currentPlateIndex = i;
						m_singlePlateRun = MultiplePlateRunScreenSetModel[m_currentPlateIndex];
						m_analysisCriteria = m_singlePlateRun.AnalysisScreenModel.AnalysisCriteria;
						m_plateRunInstrumentData = m_singlePlateRun.PlateRunInstrumentData;
						m_plateAnalysisSettings = m_singlePlateRun.AnalysisScreenModel;

						SegmentID = m_analysisCriteria.MeltSegmentNumber;
						RampPlateauID = m_analysisCriteria.MeltSegmentElementNumber;

						// If any plate ignores melt analysis, the whole compute stops with HasData
						// false, but results already built for earlier plates stay in the
						// collections.
						if (m_analysisCriteria.IsIgnoreMeltAnalysis)
						{
							HasData = false;
							return;
						}

						// A value of -1 means nothing was selected, and segment 2, element 0 is
						// tried first.
						if (SegmentID == -1 || RampPlateauID == -1)
						{
							SegmentID = 2;
							RampPlateauID = 0;
						}

						// If the chosen pair is missing from the instrument data, the protocol's
						// default melt segment element is used instead, which may still be -1.
						if (!m_plateRunInstrumentData.SegmentDataList.Keys.Contains(SegmentID) ||
							!m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData.Keys.Contains(RampPlateauID))
						{
							//we need to get default meltsegmentnumber, it may not work if user selected ramp in the middle
							//there may no relable work around other than given the first one.
							//so if UI selection is not valid, we will search for available one automatically
							//and we assume that we may have summary, ramp in the chart, not gradient
							//additionally, sometimes the segment change too fast and element not ready yet.
							int segmentIndex;
							int rampIndex;
							m_singlePlateRun.ThermalProfileSetupScreenModel.ThermalProfileProtocol.GetDefaultMeltSegmentElement(out segmentIndex, out rampIndex);

							SegmentID = segmentIndex;
							RampPlateauID = rampIndex;
						}

						//if still we don;t get valid segment and element id, there is no point continue
						if (SegmentID == -1 || RampPlateauID == -1)
						{
							HasData = false;
							return;
						}

						// For example, smoothing on with Min/Max normalization gives true, while
						// smoothing on with None gives false.
						m_applySmoothingAndNormalization = ApplySmoothing && !(Normalization == NormalizationAlgorithms.None);
						// Each phase sets its ErrorType before running, so an error reported
						// during that phase is filed under it in OnErrorOccured.
						ErrorManager.SetErrorParameters(ErrorType.CompuationOfRFailed, m_wellPathErrorParam);

						ComputeR();
						// Rn and both derivatives are only computed when R produced data for this
						// plate.
						if (RValues != null && RValues.HasData)
						{
							ErrorManager.SetErrorParameters(ErrorType.CompuationOfRnFailed, m_wellPathErrorParam);
							ComputeRn();

							// The four branches cover every combination of ApplySmoothing and
							// Normalization, so state always ends up between 1 and 4.
							int state = 0;

							if (ApplySmoothing == false && Normalization == NormalizationAlgorithms.None)
							{
								state = SMOOTHING_OFF_NORMALIZATION_OFF;
							}
							else if (ApplySmoothing == true && Normalization == NormalizationAlgorithms.None)
							{
								state = SMOOTHING_ON_NORMALIZATION_OFF;
							}
							else if (ApplySmoothing == false && Normalization != NormalizationAlgorithms.None)
							{
								state = SMOOTHING_OFF_NORMALIZATION_ON;
							}
							else if (ApplySmoothing == true && Normalization != NormalizationAlgorithms.None)
							{
								state = SMOOTHING_ON_NORMALIZATION_ON;
							}

							switch (state)
							{
								// With smoothing off, ComputeRDash and ComputeRnDash take the
								// finite-difference path of CalculateDerivative on the raw series.
								case SMOOTHING_OFF_NORMALIZATION_OFF:
									{
										ErrorManager.SetErrorParameters(ErrorType.CompuationOfRdashFailed, m_wellPathErrorParam);
										ComputeRDash();

										ErrorManager.SetErrorParameters(ErrorType.CompuationOfRnDashFailed, m_wellPathErrorParam);
										ComputeRnDash();

										break;
									}
								// With smoothing on, the derivative collections start as copies of
								// R and Rn taken before R and Rn are smoothed. The copies are then
								// smoothed with SecondDerivative, while R and Rn themselves are
								// smoothed with Derivative.
								case SMOOTHING_ON_NORMALIZATION_OFF:
									{
										ErrorManager.SetErrorParameters(ErrorType.CompuationOfRdashFailed, m_wellPathErrorParam);
										ComputeRDash();

										ErrorManager.SetErrorParameters(ErrorType.CompuationOfRnDashFailed, m_wellPathErrorParam);
										ComputeRnDash();

										//Smooth the Data then
										if (RValues.HasData)
										{
											// Smoothing overwrites the stored R points in place.
											ApplySmoothingOnAnalysisValues(RValues, SmoothingDataType.Derivative);
										}

										if (RDash.HasData)
										{
											ApplySmoothingOnAnalysisValues(RDash, SmoothingDataType.SecondDerivative);
										}

										if (RNValues.HasData)
										{
											ApplySmoothingOnAnalysisValues(RNValues, SmoothingDataType.Derivative);
										}

										if (RNDash.HasData)
										{
											ApplySmoothingOnAnalysisValues(RNDash, SmoothingDataType.SecondDerivative);
										}

										break;
									}
								// R and Rn are normalized in place first, so the finite-difference
								// derivatives are taken from the normalized values.
								case SMOOTHING_OFF_NORMALIZATION_ON:
									{
										if (RValues.HasData)
										{
											ApplySecondaryNormalization(RValues);
										}

										if (RNValues.HasData)
										{
											ApplySecondaryNormalization(RNValues);
										}

										ErrorManager.SetErrorParameters(ErrorType.CompuationOfRdashFailed, m_wellPathErrorParam);
										ComputeRDash();

										ErrorManager.SetErrorParameters(ErrorType.CompuationOfRnDashFailed, m_wellPathErrorParam);
										ComputeRnDash();

										break;
									}
								// Unlike state 2, smoothing and normalization of R and Rn come
								// before the copies, so R' and Rn' start from smoothed, normalized
								// data and are then smoothed again with SecondDerivative.
								case SMOOTHING_ON_NORMALIZATION_ON:
									{
										//Smooth the Data then
										if (RValues.HasData)
										{
											ApplySmoothingOnAnalysisValues(RValues, SmoothingDataType.Derivative);
										}

										if (RNValues.HasData)
										{
											ApplySmoothingOnAnalysisValues(RNValues, SmoothingDataType.Derivative);
										}

										if (RValues.HasData)
										{
											ApplySecondaryNormalization(RValues);
										}

										if (RNValues.HasData)
										{
											ApplySecondaryNormalization(RNValues);
										}

										ErrorManager.SetErrorParameters(ErrorType.CompuationOfRdashFailed, m_wellPathErrorParam);
										ComputeRDash();

										ErrorManager.SetErrorParameters(ErrorType.CompuationOfRnDashFailed, m_wellPathErrorParam);
										ComputeRnDash();

										if (RDash.HasData)
										{
											ApplySmoothingOnAnalysisValues(RDash, SmoothingDataType.SecondDerivative);
										}

										if (RNDash.HasData)
										{
											ApplySmoothingOnAnalysisValues(RNDash, SmoothingDataType.SecondDerivative);
										}

										break;
									}
							}
						}
					}
				}

				// HasData becomes true when any of the four collections holds data from any plate.
				if (RValues.HasData || RNValues.HasData || RDash.HasData || RNDash.HasData)
				{
					HasData = true;
					// The flag must be cleared before this call, because
					// CalculateMeltingTemperatureArray returns at once while it is set.
					m_isComputeResultInProgress = false;
					CalculateMeltingTemperatureArray();
				}
				else
				{
					HasData = false;
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex);
			}
			finally
			{
				// StopLogging pairs with the StartLogging at the top, so the error scope closes on
				// every exit, including the early returns.
				m_isComputeResultInProgress = false;
				ErrorManager.StopLogging(this);
			}
		}

		/// <summary>
		/// Function to reset analysis result data
		/// </summary>
		public void ResetAnalysisResultData()
		{
			// After this reset, the next live MeltCollectionUpdate with any step index of 0 or
			// higher requests a recompute.
			m_oldStepIndex = -1;
		}

		/// <summary>
		/// Set just before the compute worker starts and cleared when ComputeResult ends. While it
		/// is true, ComputeAnalysisResult ignores new requests and both Tm paths return without
		/// computing.
		/// </summary>
		private bool m_isComputeResultInProgress = false;

		/// <summary>
		/// Gets a value indicating whether the compute operation is in progress or not.
		/// </summary>
		public bool IsComputeResultInProgress { get { return m_isComputeResultInProgress; } }

		private BackgroundWorker m_computeAnalysisResultWorker;

		/// <summary>
		/// Computes the analysis data in background.
		/// </summary>
		public void ComputeAnalysisResult()
		{
			// Defaults to the background path, which is the only path that raises
			// AnalysisResultChanged when it finishes.
			ComputeAnalysisResult(true);
		}

		/// <summary>
		/// Each pending request adds one entry; only the count matters, not the values. DoWork
		/// clears the queue before computing, so several requests fold into one compute, and
		/// notifications are held back while any request is still pending.
		/// </summary>
		Queue<int> m_computeResultQueue = new Queue<int>();
		/// <summary>
		/// Computes the analysis data in background.
		/// </summary>
		/// <param name="background">A value indicating whether to compute in background or not.</param>
		public void ComputeAnalysisResult(bool background)
		{
			// A request made while a compute is in progress is dropped rather than queued.
			if (!m_isComputeResultInProgress)
			{
				if (background)
				{
					if (m_computeAnalysisResultWorker == null)
					{
						m_computeAnalysisResultWorker = new BackgroundWorker();
						m_computeAnalysisResultWorker.WorkerSupportsCancellation = true;
						m_computeAnalysisResultWorker.DoWork += new DoWorkEventHandler(ComputeAnalysisResultWorker_DoWork);
						m_computeAnalysisResultWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ComputeAnalysisResultWorker_RunWorkerCompleted);
					}

					// The request is enqueued even when the worker is busy. This happens when
					// ComputeResult has cleared its flag but the worker has not yet completed, and
					// the completion handler then sees the entry and starts another run.
					m_computeResultQueue.Enqueue(m_computeResultQueue.Count + 1);
					if (!m_computeAnalysisResultWorker.IsBusy)
					{
						// The flag is set before the worker starts, so callers that arrive during
						// start-up skip their request.
						m_isComputeResultInProgress = true;
						m_computeAnalysisResultWorker.RunWorkerAsync();
					}
				}
				else
				{
					// The synchronous path computes on the caller's thread and raises no
					// AnalysisResultChanged event.
					ComputeResult();
				}
			}
		}

		/// <summary>
		/// Passed to ComputeMeltingTemperatures for both derivatives; it is true only after a
		/// successful HCP offset.
		/// </summary>
		private bool m_applyPeakInterpolation = false;

		/// <summary>
		/// Method to compute R
		/// </summary>
		private void ComputeR()
		{
			// Keyed by well, then by path, with one (temperature, fluorescence, 0) tuple per
			// point. HRMApplyFluorescenceOffset receives it by ref, and the third item of each
			// tuple then replaces the matching R fluorescence.
			Dictionary<int, Dictionary<int, List<Tuple<double, double, double>>>> hcpGraphData = new Dictionary<int, Dictionary<int, List<Tuple<double, double, double>>>>();

			// With no data for the selected segment element the method returns before replicate
			// averaging, leaving R empty for this plate.
			if (!m_plateRunInstrumentData.SegmentDataList.Keys.Contains(SegmentID) ||
				!m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData.Keys.Contains(RampPlateauID))
			{
				return;
			}

			//Get required segment element data
			{
				// Decided once per plate, before any well is read.
				bool applyHCP = IsApplyHCP();

				ISegmentElementData segmentElement = m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData[RampPlateauID];

				if (segmentElement != null)
				{
					SavitskyGolaySmoothing sgSmoothing = null;
					foreach (int wellIndex in segmentElement.WellData.Keys)
					{
						IWellData wellData = segmentElement.WellData[wellIndex];
						if (wellData == null)
						{
							continue;
						}

						foreach (int pathIndex in wellData.PathData.Keys)
						{
							if (!wellData.PathData.ContainsKey(pathIndex))
							{
								continue;
							}

							m_wellPathErrorParam.SetParams(m_currentPlateIndex, wellIndex, pathIndex);

							IOpticPathData opticalPathData = wellData.PathData[pathIndex];
							if (opticalPathData == null)
							{
								continue;
							}

							Dictionary<int, CycleDataPoint> analysisValues = new Dictionary<int, CycleDataPoint>();
							// Plateau mode skips the empty-ramp check and reads the last plateau
							// step instead.
							if (IsRamp)
							{
								if (opticalPathData.RampMeltStepData.Count == 0)
									continue;
								GetRampCycleValues(opticalPathData, analysisValues);
							}
							else
							{
								GetPlateauCycleValues(opticalPathData, analysisValues);
							}

							// One smoother instance is created lazily and reused for every path of
							// the plate.
							if (sgSmoothing == null)
							{
								sgSmoothing = new SavitskyGolaySmoothing();
							}

							// Series are built in the dictionary's enumeration order. That matches
							// key order here because the helpers insert keys in ascending order
							// into a new dictionary.
							DoubleVector fluorescenceValues = new DoubleVector();
							fluorescenceValues.Initialize(analysisValues.Select(p => p.Value.Fluorescence).ToList());

							//calculate step number starting with index 1 instead of index 0.
							DoubleVector stepNumberValues = new DoubleVector();
							// For example, keys 0, 1, 2 become step numbers 1.0, 2.0, 3.0, which
							// act as the x values for temperature linearization.
							stepNumberValues.Initialize(analysisValues.Select(p => Convert.ToDouble(p.Key) + 1.0).ToList());

							List<double> temperatureValues = analysisValues.Select(p => p.Value.Temperature).ToList();

							var linearizeTemperatures = true;

							// In auto mode, linearization happens only when temperature steps
							// differ after rounding to 6 decimal places. For example, 60.0, 60.5,
							// 61.0, 61.6 give steps 0.5, 0.5 and 0.6, so temperatures are
							// linearized; three or fewer points, or a NaN first step, leave them
							// as read.
							if (m_autoLinearizeTemperature)
							{
								linearizeTemperatures = false;

								if (temperatureValues.Count > 2)
								{
									var delta = System.Math.Round(temperatureValues[1] - temperatureValues[0], 6);
									if (!Double.IsNaN(delta))
									{
										for (int index = 2; index < temperatureValues.Count; index++)
										{
											if (System.Math.Round(temperatureValues[index] - temperatureValues[index - 1], 6) != delta)
											{
												linearizeTemperatures = true;
												break;
											}
										}
									}
								}
							}
							else
							{
								linearizeTemperatures = m_linearizeTemperature;
							}

							DoubleVector temperatureValuesVector = new DoubleVector();
							temperatureValuesVector.Initialize(temperatureValues);

							if (linearizeTemperatures)
							{
								// The fitted temperatures replace the read temperatures by
								// position, while fluorescence is left untouched.
								IDoubleVector linearizedTemperatureValues = sgSmoothing.GetLinearizedData(stepNumberValues, temperatureValuesVector);
								SetTemperatureValues(analysisValues, linearizedTemperatureValues);
							}

							//Get the dye name for the well-path
							string dyeName = m_singlePlateRun.PlateSetupScreenModel.PlateProtocol[wellIndex][pathIndex].AssignedDyeName;

							// Paths without an assigned dye are left out of R, but with HCP on
							// they still enter hcpGraphData.
							if (dyeName != null)
							{
								// The CycleData dictionary is stored by reference, so crosstalk
								// correction, the HCP offset, replicate averaging, smoothing and
								// normalization all change the stored R in place.
								RValues.Set(new DissociationPlotsAnalysisData()
											{
												AssignedDyeName = dyeName,
												CycleData = analysisValues,
												PlateIndex = m_currentPlateIndex,
												WellIndex = wellIndex,
												PathIndex = pathIndex
											});
							}

							// The points are captured here, before crosstalk correction changes R.
							if (applyHCP)
							{
								var wellPathTupleList = new List<Tuple<double, double, double>>();

								foreach (var index in analysisValues.Keys)
								{
									//Y axis value is not need in this 1st step, the 2nd step will repair them.
									wellPathTupleList.Add(new Tuple<double, double, double>(analysisValues[index].Temperature, analysisValues[index].Fluorescence, 0));
								}

								if (hcpGraphData.ContainsKey(wellIndex))
								{
									if (hcpGraphData[wellIndex].ContainsKey(pathIndex))
									{
										hcpGraphData[wellIndex][pathIndex] = wellPathTupleList;
									}
									else
									{
										hcpGraphData[wellIndex].Add(pathIndex, wellPathTupleList);
									}
								}
								else
								{
									var dict = new Dictionary<int, List<Tuple<double, double, double>>>();
									dict.Add(pathIndex, wellPathTupleList);
									hcpGraphData.Add(wellIndex, dict);
								}
							}
						}
					}
					// Crosstalk runs only after every path of the plate is in R, since each path
					// subtracts a share of other paths in the same well.
					ApplyCrosstalkCorrection(segmentElement, m_singlePlateRun.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList);
					if (applyHCP)
					{
						// Set before the offset call and switched back off if the call fails.
						m_applyPeakInterpolation = true;
						HRMOffset hRMOffest = new HRMOffset();
						List<double> temperatureList = m_singlePlateRun.AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList;

						// Both arguments are passed by ref, so the library can replace the
						// temperature list or the graph data as well as fill in the third tuple
						// item.
						var errorCode = hRMOffest.HRMApplyFluorescenceOffset(ref temperatureList, ref hcpGraphData);

						// An error code of 0 with non-null graph data counts as success, and every
						// other result takes the failure branch.
						if (errorCode == 0 && hcpGraphData != null)
						{
							foreach (var wellIndex in hcpGraphData.Keys)
							{
								foreach (var pathIndex in hcpGraphData[wellIndex].Keys)
								{
									var dissociationPlotsAnalysisData = RValues.Get(m_currentPlateIndex, wellIndex, pathIndex);
									if (dissociationPlotsAnalysisData != null && dissociationPlotsAnalysisData.CycleData.Count > 0)
									{
										// Each offset point replaces the fluorescence of the first
										// R point whose temperature and fluorescence are exactly
										// equal to the captured values. R points with no exact
										// match keep their value.
										for (int index = 0; index < hcpGraphData[wellIndex][pathIndex].Count; index++)
										{
											//move cycle's data point as hcp data.
											foreach (var point in dissociationPlotsAnalysisData.CycleData.Keys)
											{
												if (dissociationPlotsAnalysisData.CycleData[point].Temperature == hcpGraphData[wellIndex][pathIndex][index].Item1
													&& dissociationPlotsAnalysisData.CycleData[point].Fluorescence == hcpGraphData[wellIndex][pathIndex][index].Item2)
												{
													dissociationPlotsAnalysisData.CycleData[point].Fluorescence = hcpGraphData[wellIndex][pathIndex][index].Item3;
													break;
												}
											}
										}
									}
								}
							}
						}
						else
						{
							// On failure the offset is not applied and peak interpolation is
							// disabled for this plate's Tm calculation.
							m_applyPeakInterpolation = false;
							Logger.Log(string.Format("Error applying HRM fluroescence offset, error code : {0}",
													 errorCode));
						}
					}
				}
			}

			// Averaging runs after crosstalk and the HCP offset, so it works on corrected R
			// values.
			if (m_plateAnalysisSettings.AnalysisCriteria.UseReplicates)
			{
				//Average replicate numbers
				ReplicateInfo replicateInfo = m_plateAnalysisSettings.PlateSetupScreenModel.PlateProtocol.GetReplicateInfo();

				var assignedDyeNames
					= m_plateAnalysisSettings.PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames().ToArray();
				foreach (string dyeName in assignedDyeNames)
				{
					foreach (int replicateIndex in replicateInfo.ReplicateIndexes)
					{
						// Entries with replicate index -1 are not averaged.
						if (replicateIndex != -1)
						{
							IntegerVector wellIndexVector = replicateInfo[replicateIndex];

							// Each dye is averaged separately within a group, because
							// ComputeReplicateAverageValue filters R by dye name.
							ComputeReplicateAverageValue(wellIndexVector, dyeName);
						}
					}
				}
			}
		}

		/// <summary>
		/// Method to compute the Fc values of the crosstalk dyes, removing the crosstalk from the dye data.
		/// </summary>
		/// <param name="meltCurveSegmentData">Instance of the ISegmentElementData.</param>
		/// <param name="defaultOpticalPath">The default optical path list.</param>
		private void ApplyCrosstalkCorrection(ISegmentElementData meltCurveSegmentData, IList<DyeInfo> defaultOpticalPath)
		{
			// Maps each path to the percentages of other paths that bleed into it. For example,
			// path 1 reading 1000 with 2 percent from path 0 reading 500 becomes 1000 - 500 * 2 /
			// 100 = 990.
			var crosstalkData = m_singlePlateRun.AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData
				.GetCrosstalkDataByIndex(defaultOpticalPath);

			// With no crosstalk table configured, R is left unchanged.
			if (crosstalkData.Count == 0)
			{
				return;
			}

			foreach (int wellIndex in meltCurveSegmentData.WellData.Keys)
			{
				var wellData = meltCurveSegmentData.WellData[wellIndex];
				if (wellData == null)
				{
					continue;
				}

				foreach (var pathIndex in wellData.PathData.Keys)
				{
					if (crosstalkData.ContainsKey(pathIndex))
					{
						var plateRunDyeData = RValues.Get(m_currentPlateIndex, wellIndex, pathIndex);

						if (plateRunDyeData == null || plateRunDyeData.CycleData.Count == 0)
							continue;

						// Corrections happen in place in path order. When a path is corrected
						// before another path subtracts a share of it, the other path uses the
						// already corrected values.
						foreach (var percentageData in crosstalkData[pathIndex])
						{
							// A zero percentage would subtract nothing, so the lookup of the other
							// path is skipped.
							if (percentageData.Value == 0.0)
							{
								continue;
							}

							var otherDyePlateRunData = RValues.Get(m_currentPlateIndex, wellIndex, percentageData.Key);

							if (otherDyePlateRunData == null || otherDyePlateRunData.CycleData.Count == 0)
								continue;

							// The other path must hold every point key this path has, since it is
							// indexed with the same keys.
							foreach (var index in plateRunDyeData.CycleData.Keys)
							{
								plateRunDyeData.CycleData[index].Fluorescence -= otherDyePlateRunData.CycleData[index].Fluorescence * percentageData.Value / 100.0;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Method to Apply smoothing on analysis values.
		/// </summary>
		/// <param name="analysisFluorescenceResult">Instance of the MeltCurveAnalysisResultDataCollection.</param>
		/// <param name="smoothingType">The smoothing type:Derivative or SecondDerivative.</param>
		private void ApplySmoothingOnAnalysisValues(MeltCurveAnalysisResultDataCollection analysisFluorescenceResult
			, SmoothingDataType smoothingType)
		{
			// Smooths every series of the collection for the current plate and sets it back. The
			// segment element is indexed directly, so this relies on ComputeResult having
			// confirmed that the selected segment element exists.
			SavitskyGolaySmoothing sgSmoothing = null;
			// A single temperature step is taken from the first series with at least two points,
			// as the temperature difference between its points 0 and 1. It is then used for every
			// series, which assumes uniform spacing across paths.
			double stepValue = double.NaN;

			ISegmentElementData segmentElement = m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData[RampPlateauID];

			if (segmentElement != null)
			{
				// The collection's min and max fluorescence are cleared before the series are set
				// again.
				analysisFluorescenceResult.ResetMinMaxFluorescence();

				foreach (int wellIndex in segmentElement.WellData.Keys)
				{
					IWellData wellData = segmentElement.WellData[wellIndex];
					if (wellData == null)
					{
						continue;
					}

					foreach (var pathIndex in wellData.PathData.Keys)
					{
						if (!wellData.PathData.ContainsKey(pathIndex))
						{
							continue;
						}

						var plateRunDyeData = analysisFluorescenceResult.Get(m_currentPlateIndex, wellIndex, pathIndex);
						if (plateRunDyeData == null || plateRunDyeData.CycleData.Count <= 0)
							continue;

						if (sgSmoothing == null)
						{
							sgSmoothing = new SavitskyGolaySmoothing();
						}

						var analysisValues = new DoubleVector();
						analysisValues.Initialize(plateRunDyeData.CycleData.Select(p => p.Value.Fluorescence).ToList());

						// For example, temperatures 60.0 and 60.2 give a step of 0.2 that is
						// passed to the smoother.
						if (double.IsNaN(stepValue) && plateRunDyeData.CycleData.Count >= 2)
						{
							stepValue = plateRunDyeData.CycleData[1].Temperature - plateRunDyeData.CycleData[0].Temperature;
						}

						if (analysisValues.Length > 0)
						{
							// Series shorter than the filter length are not smoothed, but they are
							// still set back below.
							if (analysisValues.Length >= (int)m_SGFilter)
							{
								IDoubleVector analysisSmoothValues
									= sgSmoothing.Smooth(analysisValues, smoothingType, m_SGFilter, -1, stepValue);

								if (analysisSmoothValues != null && analysisSmoothValues.Length > 0)
								{
									SetFluorescenceValues(plateRunDyeData.CycleData, analysisSmoothValues);
								}
							}

							// The series is set again even when it was not smoothed, so the
							// collection registers every path after its min and max were reset.
							string dyeName = m_singlePlateRun.PlateSetupScreenModel.PlateProtocol[wellIndex][pathIndex].AssignedDyeName;

							analysisFluorescenceResult.Set(new DissociationPlotsAnalysisData
															{
																AssignedDyeName = dyeName,
																CycleData = plateRunDyeData.CycleData,
																PlateIndex = m_currentPlateIndex,
																WellIndex = wellIndex,
																PathIndex = pathIndex
															});
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds Rn for each well and path of the current plate by passing each R series, together
		/// with the R series of the path carrying the plate's reference dye, to
		/// FluorescenceCalculator.ComputeRn. Wells with no reference path or empty reference data
		/// get no Rn.
		/// </summary>
		private void ComputeRn()
		{
			int fluorescencePathIndex = -1;

			//Get required segment element data
			ISegmentElementData segmentElement = m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData[RampPlateauID];
			if (segmentElement != null)
			{
				foreach (int wellIndex in segmentElement.WellData.Keys)
				{
					IWellData wellData = segmentElement.WellData[wellIndex];
					if (wellData == null)
					{
						// A null well entry stops the Rn computation for the whole plate, so wells
						// after it get no Rn.
						return;
					}

					//Get reference dye index from well
					var referenceDye = MultiplePlateRunScreenSetModel[m_currentPlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye;

					// With no reference dye set, RNValues stays empty, and so does RNDash.
					if (!string.IsNullOrEmpty(referenceDye))
					{
						fluorescencePathIndex = -1;

						// Paths are probed by keys 0..Count-1. If several paths carry the
						// reference dye, the last one found is used.
						for (int pathIndex = 0; pathIndex < wellData.PathData.Count; pathIndex++)
						{
							if (referenceDye == MultiplePlateRunScreenSetModel[m_currentPlateIndex].PlateSetupScreenModel.PlateProtocol[wellIndex][pathIndex].AssignedDyeName)
							{
								fluorescencePathIndex = pathIndex;
							}
						}

						// When the reference dye is not found on this well, the well gets no Rn.
						if (fluorescencePathIndex >= 0)
						{
							//Get the baseline/fluorescence values of the reference dye from R values
							DissociationPlotsAnalysisData fluorescenceData
								= RValues.Get(m_currentPlateIndex, wellIndex, fluorescencePathIndex);

							var flVals = new DoubleVector();
							if (fluorescenceData != null)
								flVals.Initialize((from fl in fluorescenceData.CycleData select fl.Value.Fluorescence).ToList());

							if (flVals.Length > 0)
							{
								foreach (int pathIndex in wellData.PathData.Keys)
								{
									m_wellPathErrorParam.SetParams(m_currentPlateIndex, wellIndex, pathIndex);

									//Get R Value
									DissociationPlotsAnalysisData rValues
										= RValues.Get(m_currentPlateIndex, wellIndex, pathIndex);

									if (rValues != null)
									{
										var rValueVector = new DoubleVector();
										rValueVector.Initialize((from r in rValues.CycleData select r.Value.Fluorescence).ToList());

										if (rValueVector.Length > 0)
										{
											var rnValueVector = new DoubleVector(rValueVector.Length);

											// The Rn points are new objects that keep R's
											// temperatures; their fluorescence is then replaced by
											// position with the computed Rn values.
											var rnCycleData = new Dictionary<int, CycleDataPoint>(rValues.CycleData.Count);
											DeepCopyCycleData(rValues.CycleData, rnCycleData);
											// The output vector is pre-sized to the R length, and
											// the result is written into it.
											FluorescenceCalculator.ComputeRn(rValueVector, flVals, rnValueVector);

											SetFluorescenceValues(rnCycleData, rnValueVector);

											string dyeName = m_singlePlateRun.PlateSetupScreenModel.PlateProtocol[wellIndex][pathIndex].AssignedDyeName;

											RNValues.Set(new DissociationPlotsAnalysisData
											{
												AssignedDyeName = dyeName,
												CycleData = rnCycleData,
												PlateIndex = m_currentPlateIndex,
												WellIndex = wellIndex,
												PathIndex = pathIndex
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

		/// <summary>
		/// Normalizes each series of the collection in place for the current plate. Endpoint gives
		/// (x - end) / (start - end); for example, start 1000, end 200 and x 600 give 0.5. Min/Max
		/// gives (x - min) / (max - min); for example, min 200, max 1200 and x 700 give 0.5.
		/// </summary>
		private void ApplySecondaryNormalization(MeltCurveAnalysisResultDataCollection meltData)
		{
			if (!m_plateRunInstrumentData.SegmentDataList.ContainsKey(SegmentID) ||
				!m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData.ContainsKey(RampPlateauID))
				return;

			// Cleared after the segment check, so a missing segment element leaves the
			// collection's min and max as they were.
			meltData.ResetMinMaxFluorescence();
			ISegmentElementData segmentElement = m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData[RampPlateauID];

			if (segmentElement != null)
			{
				foreach (int wellIndex in segmentElement.WellData.Keys)
				{
					var wellData = segmentElement.WellData[wellIndex];

					if (wellData == null)
						continue;

					foreach (int pathIndex in wellData.PathData.Keys)
					{
						if (!wellData.PathData.ContainsKey(pathIndex))
							continue;

						m_wellPathErrorParam.SetParams(m_currentPlateIndex, wellIndex, pathIndex);

						var dyeName = m_singlePlateRun.PlateSetupScreenModel.PlateProtocol[wellIndex][pathIndex].AssignedDyeName;

						DoubleVector sourceValues = new DoubleVector();
						var analysisDataCollection = meltData.Get(m_currentPlateIndex, wellIndex, pathIndex);
						if (analysisDataCollection == null)
							continue;

						// Series that are absent or empty are skipped.
						sourceValues.Initialize(analysisDataCollection.CycleData.Select(p => p.Value.Fluorescence).ToList());

						if (sourceValues.Length > 0)
						{
							//Fluorescence values are taken to another data array by creating new data vector.
							DoubleVector normalizedFluorescence = new DoubleVector(sourceValues.Length);

							// With Normalization None neither case matches, the output stays
							// empty, and the series is left untouched.
							switch (Normalization)
							{
								// The collection looks up the fluorescence at the window's minimum
								// and maximum temperatures as the start and end values.
								case NormalizationAlgorithms.EndpointNormalization:
									{
										double startPointFluorescence;
										double endPointFluorescence;
										meltData.GetFluorescenceAtMinMaxTemperatures(m_currentPlateIndex, wellIndex, pathIndex, MinTemperatureRange, MaxTemperatureRange
											, out startPointFluorescence, out endPointFluorescence);
										ComputeEndPointNormalization(startPointFluorescence, endPointFluorescence, sourceValues, normalizedFluorescence);
										break;
									}
								// The collection looks up the lowest and highest fluorescence
								// within the window.
								case NormalizationAlgorithms.MinMaxNormalization:
									{
										double startPointFluorescence;
										double endPointFluorescence;
										meltData.GetMinMaxFluorescence(m_currentPlateIndex, wellIndex, pathIndex, MinTemperatureRange, MaxTemperatureRange
											, out startPointFluorescence, out endPointFluorescence);
										ComputeMinMaxNormalization(startPointFluorescence, endPointFluorescence, sourceValues, normalizedFluorescence);
										break;
									}
							}
							// The normalized values replace the series by position.
							if (normalizedFluorescence.Data.Count > 0)
							{
								SetFluorescenceValues(analysisDataCollection.CycleData, normalizedFluorescence);

								meltData.Set(new DissociationPlotsAnalysisData { AssignedDyeName = dyeName, CycleData = analysisDataCollection.CycleData, PlateIndex = m_currentPlateIndex, WellIndex = wellIndex, PathIndex = pathIndex });
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds R' for each path of the current plate. With smoothing on it starts as a copy of
		/// R, which the caller smooths later; with smoothing off it is the finite difference from
		/// CalculateDerivative.
		/// </summary>
		private void ComputeRDash()
		{
			ISegmentElementData segmentElement = m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData[RampPlateauID];

			if (segmentElement != null)
			{
				foreach (int wellIndex in segmentElement.WellData.Keys)
				{
					IWellData wellData = segmentElement.WellData[wellIndex];
					if (wellData == null)
					{
						continue;
					}

					foreach (int pathCount in wellData.PathData.Keys)
					{
						m_wellPathErrorParam.SetParams(m_currentPlateIndex, wellIndex, pathCount);

						if (!wellData.PathData.ContainsKey(pathCount))
							continue;

						var flValues = this.RValues.Get(m_currentPlateIndex, wellIndex, pathCount);

						if (flValues == null)
							continue;

						Dictionary<int, CycleDataPoint> flDerivativeValues = new Dictionary<int, CycleDataPoint>();

						// This reads ApplySmoothing, so in state 3 (smoothing off, normalization
						// on) the derivative is computed from the normalized R.
						if (ApplySmoothing)
						{
							DeepCopyCycleData(flValues.CycleData, flDerivativeValues);
						}
						else
						{
							GetRDerivativeDataFromR(flValues.CycleData, flDerivativeValues);
						}

						var dyeName= m_singlePlateRun.PlateSetupScreenModel.PlateProtocol[wellIndex][pathCount].AssignedDyeName;

						RDash.Set(new DissociationPlotsAnalysisData { AssignedDyeName = dyeName, CycleData = flDerivativeValues, PlateIndex = m_currentPlateIndex, WellIndex = wellIndex, PathIndex = pathCount });
					}
				}
			}
		}

		/// <summary>
		/// Builds Rn' from RNValues in the same way as ComputeRDash builds R' from R.
		/// </summary>
		private void ComputeRnDash()
		{
			ISegmentElementData segmentElement = m_plateRunInstrumentData.SegmentDataList[SegmentID].SegmentElementData[RampPlateauID];

			if (segmentElement == null)
				return;

			foreach (int wellIndex in segmentElement.WellData.Keys)
			{
				IWellData wellData = segmentElement.WellData[wellIndex];
				if (wellData == null)
				{
					continue;
				}

				foreach (int pathCount in wellData.PathData.Keys)
				{
					m_wellPathErrorParam.SetParams(m_currentPlateIndex, wellIndex, pathCount);

					// Each path is wrapped on its own, so one failing path is reported and the
					// rest are still processed.
					try
					{
						if (!wellData.PathData.ContainsKey(pathCount))
							continue;

						var flValues = RNValues.Get(m_currentPlateIndex, wellIndex, pathCount);

						if (flValues == null)
							continue;

						Dictionary<int, CycleDataPoint> flDerivativeValues = new Dictionary<int, CycleDataPoint>();

						if (ApplySmoothing)
						{
							DeepCopyCycleData(flValues.CycleData, flDerivativeValues);
						}
						else
						{
							GetRnDerivativeDataFromRn(flValues.CycleData, flDerivativeValues);
						}

						string dyeName = m_singlePlateRun.PlateSetupScreenModel.PlateProtocol[wellIndex][pathCount].AssignedDyeName;

						RNDash.Set(new DissociationPlotsAnalysisData { AssignedDyeName = dyeName, CycleData = flDerivativeValues, PlateIndex = m_currentPlateIndex, WellIndex = wellIndex, PathIndex = pathCount });
					}
					catch (Exception ex)
					{
						// The error is reported through ErrorManager under the Rn' ErrorType set
						// before this call.
						ErrorManager.ReportError(new ExceptionError(ex));
					}
				}
			}
		}

		/// <summary>
		/// Method to compute the d(fl)/d(temp) values.
		/// </summary>
		/// <param name="sourceValues">The source values.</param>
		/// <param name="targetValues">The target values.</param>
		private void GetRnDerivativeDataFromRn(Dictionary<int, CycleDataPoint> sourceValues, Dictionary<int, CycleDataPoint> targetValues)
		{
			CalculateDerivative(sourceValues, targetValues);
		}

		/// <summary>
		/// Method to compute the d(fl)/d(temp) values.
		/// </summary>
		/// <param name="sourceValues">The source values.</param>
		/// <param name="targetValues">The target values.</param>
		private void GetRDerivativeDataFromR(Dictionary<int, CycleDataPoint> sourceValues, Dictionary<int, CycleDataPoint> targetValues)
		{
			CalculateDerivative(sourceValues, targetValues);
		}

		/// <summary>
		/// Function to Calculate Melting Temperature Array for all Dyes
		/// </summary>
		public void CalculateMeltingTemperatureArray()
		{
			// ComputeResult calls this itself once it has cleared the flag, so skipping while the
			// flag is set loses no update.
			if (m_isComputeResultInProgress)
			{
				//We return if we are in the middle of any compute operation.
				//The compute operation will trigger this later.
				return;
			}

			// Tm products are computed on the derivative and copied to the matching raw
			// collection, so R and R' share one product list, and Rn and Rn' share another.
			if (RDash.HasData)
			{
				RDash.ComputeMeltingTemperatures(m_tmProductThreshold, MinTemperatureRange, MaxTemperatureRange, m_applyPeakInterpolation);
				RValues.SetTMProductList(RDash.GetTMProductList());
			}
			if (RNDash.HasData)
			{
				RNDash.ComputeMeltingTemperatures(m_tmProductThresholdMinusRN, MinTemperatureRange, MaxTemperatureRange, m_applyPeakInterpolation);
				RNValues.SetTMProductList(RNDash.GetTMProductList());
			}
		}

		/// <summary>
		/// Calculates the derivative.
		/// </summary>
		/// <param name="sourceValues">The source values.</param>
		/// <param name="flDerivativeValues">The target values.</param>
		private void CalculateDerivative(Dictionary<int, CycleDataPoint> sourceValues, Dictionary<int, CycleDataPoint> flDerivativeValues)
		{
			// Computes the negative forward difference -(F[i+1] - F[i]) / (T[i+1] - T[i]) and
			// places it at T[i+1] under key i. For example, temperatures 60 and 61 with
			// fluorescence 1000 and 900 give 100 at 61. Fewer than two points give an empty
			// result.
			if (sourceValues == null || sourceValues.Count < 2)
			{
				return;
			}

			// The last index has no following point and yields no entry. Pairs with equal
			// temperatures are skipped, which leaves a gap in the keys.
			for (int replicateIndex = 0; replicateIndex < sourceValues.Count; replicateIndex++)
			{
				if (sourceValues.Count > (replicateIndex + 1) && sourceValues[replicateIndex].Temperature != sourceValues[replicateIndex + 1].Temperature)
				{
					CycleDataPoint flNewValue = new CycleDataPoint();
					// Add throws on a duplicate key, so the target must start empty; both callers
					// pass a new dictionary.
					flNewValue.Fluorescence = -1 * (sourceValues[replicateIndex + 1].Fluorescence - sourceValues[replicateIndex].Fluorescence) /
						(sourceValues[replicateIndex + 1].Temperature - sourceValues[replicateIndex].Temperature);
					flNewValue.Temperature = sourceValues[replicateIndex + 1].Temperature;
					flDerivativeValues.Add(replicateIndex, flNewValue);
				}
			}
		}

		/// <summary>
		/// Calculates the derivative.
		/// </summary>
		/// <param name="bFlipYAxisValues">true if the y axis values need to have a negative sign</param>
		/// <param name="bEnhanced">true to have data as enhanced</param>
		/// <param name="dFactor">the multiplying factor to use</param>
		/// <param name="sourceValues">The source values.</param>
		/// <param name="flDerivativeValues">The target values.</param>
		private void CalculateDerivativeAsPerMxPro(bool bFlipYAxisValues, bool bEnhanced, double dFactor
												   , Dictionary<int, CycleDataPoint> sourceValues
												   , Dictionary<int, CycleDataPoint> flDerivativeValues)
		{
			// in MxP the -Derivitative algorithm looks at the data starting at the last point and going
			// backwards.  So the temperature has to be checked to see if it is decreasing 
			// we could sort but if they time stamp is scewed it could not reflect the ordering
			// starting with the first point
			bool bGetRangeFromBeginningPt = true;
			// Takes plain differences of neighbouring points without dividing by the temperature
			// step, then multiplies by dFactor and negates when bFlipYAxisValues is set. In
			// enhanced mode each point moves to the temperature midpoint and the point with no
			// neighbour is removed; otherwise that point stays with 0.
			int nCount = sourceValues.Count;

			// Only enhanced mode checks the direction, by comparing the first and last
			// temperatures.
			if (bEnhanced && nCount > 1)
			{
				double firstTemp = sourceValues[0].Temperature;
				double lastTemp = sourceValues[nCount - 1].Temperature;
				if (firstTemp > lastTemp)
				{
					bGetRangeFromBeginningPt = false;
				}
			}

			// For example, forward mode with fluorescence 100 and 80 at 60 and 61, dFactor 1, flip
			// on and enhanced on gives 20 at 60.5 for key 0, and key 1 is removed.
			if (bGetRangeFromBeginningPt)//temp count up
			{
				for (int i = 0; i < nCount; i++)
				{
					CycleDataPoint newdata = new CycleDataPoint();
					newdata.Fluorescence = sourceValues[i].Fluorescence;
					newdata.Temperature = sourceValues[i].Temperature;

					// check that there is another index past this one
					// if there is compute the difference			
					if (i + 1 < nCount)
					{
						CycleDataPoint pt_end = sourceValues[i + 1];
						double dval = (pt_end.Fluorescence - newdata.Fluorescence);
						newdata.Fluorescence = dval;
						if (bFlipYAxisValues) newdata.Fluorescence *= dFactor * -1.0;
						else newdata.Fluorescence *= dFactor;
						if (bEnhanced)
						{
							newdata.Temperature = newdata.Temperature + (pt_end.Temperature - newdata.Temperature) / 2;
						}
					}
					else
					{
						newdata.Fluorescence = 0;
					}
					if (flDerivativeValues.ContainsKey(i))
						flDerivativeValues[i] = newdata;
					else
						flDerivativeValues.Add(i, newdata);
				}
				// remove the last data point if we are enhancing
				// for HMM/eqpcr no last point is not valid since it starts at zero
				if (bEnhanced && nCount > 0)
				{
					// In forward mode the last key has no next point and is dropped.
					flDerivativeValues.Remove(nCount - 1);
				}
			}
			else
			{
				// When temperatures descend, each point is differenced against the previous index,
				// and key 0 is the point without a neighbour.
				for (int i = nCount - 1; i >= 0; i--)
				{
					CycleDataPoint newdata = new CycleDataPoint();
					newdata.Fluorescence = sourceValues[i].Fluorescence; ;
					newdata.Temperature = sourceValues[i].Temperature;

					if (i > 0)
					{
						CycleDataPoint pt_end = sourceValues[i - 1];
						double dval = (pt_end.Fluorescence - newdata.Fluorescence);
						newdata.Fluorescence = dval;
						if (bFlipYAxisValues) newdata.Fluorescence *= dFactor * -1.0;
						else newdata.Fluorescence *= dFactor;
						if (bEnhanced)
						{
							newdata.Temperature = newdata.Temperature + (pt_end.Temperature - newdata.Temperature) / 2;
						}
					}
					else
					{
						newdata.Fluorescence = 0;
					}
					if (flDerivativeValues.ContainsKey(i))
						flDerivativeValues[i] = newdata;
					else
						flDerivativeValues.Add(i, newdata);
				}

				if (bEnhanced && nCount > 0)
				{
					flDerivativeValues.Remove(0);
				}
			}
		}

		/// <summary>
		/// Computes the end point normalization.
		/// </summary>
		/// <param name="starPointFluorescence">The start point fluorescence</param>
		/// <param name="endPointFluorescence">The end point fluorescence</param>
		/// <param name="sourceValues">The source values</param>
		/// <param name="rnValues">The rn values</param>
		private void ComputeEndPointNormalization(double starPointFluorescence, double endPointFluorescence
			, IDoubleVector sourceValues
			, IDoubleVector rnValues)
		{
			// Shared by both normalizations: a quotient that is infinite, from a zero denominator
			// with a non-zero numerator, is not added. 0/0 gives NaN, which is kept. A dropped
			// value makes the output shorter than the input.
			if (sourceValues != null && sourceValues.Length > 0)
			{
				for (int index = 0; index < sourceValues.Length; index++)
				{
					double flValue = sourceValues[index];
					flValue = (flValue - endPointFluorescence) / (starPointFluorescence - endPointFluorescence);
					if (!double.IsInfinity(flValue))
					{
						rnValues.Add(flValue);
					}
				}
			}
		}

		/// <summary>
		/// Computes the min max normalization.
		/// </summary>
		/// <param name="minFluorescence">The minimum fluorescence</param>
		/// <param name="maxFluorescence">The maximum fluorescence</param>
		/// <param name="sourceValues">The source values</param>
		/// <param name="rnValues">The rn values</param>
		private void ComputeMinMaxNormalization(double minFluorescence, double maxFluorescence
			, IDoubleVector sourceValues
			, IDoubleVector rnValues)
		{
			// Same handling of zero denominators as the endpoint version, here when the min and
			// max fluorescence are equal.
			if (sourceValues != null && sourceValues.Length > 0)
			{
				for (int index = 0; index < sourceValues.Length; index++)
				{
					double flValue = sourceValues[index];
					flValue = (flValue - minFluorescence) / (maxFluorescence - minFluorescence);
					if (!double.IsInfinity(flValue))
					{
						rnValues.Add(flValue);
					}
				}
			}
		}


		/// <summary>
		/// Applies the HRM calibration data
		/// </summary>
		public void ApplyHRMCalibrationData(bool isApplyHRMCalibration)
		{
			// The flag is stored even when the recompute request is dropped because a compute is
			// already running; it then takes effect on the next compute.
			m_isApplyHRMCalibrationData = isApplyHRMCalibration;

			ComputeAnalysisResult();
		}

		/// <summary>
		/// Read by IsApplyHCP; the constructor sets it from plate 0's calibration data.
		/// </summary>
		private bool m_isApplyHRMCalibrationData = false;

		/// <summary>
		/// Raises analysis result changed event.
		/// </summary>
		/// <param name="e">AnalysisResultEventArgs containing details of data changed.</param>
		protected virtual void OnAnalysisResultChanged(AnalysisResultEventArgs e)
		{
			// Listeners are not told while another compute request is pending, so they only see
			// results from the last queued run.
			if (AnalysisResultChanged != null && m_computeResultQueue.Count == 0)
			{
				AnalysisResultChanged(this, e);
			}
		}

		#region IDisposable
		/// <summary>
		/// Disposes the resources.
		/// </summary>
		public void Dispose()
		{
			// There is no finalizer in this class, so SuppressFinalize only matters for derived
			// types that add one.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the resources.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Detaches the same handlers the constructor and PlateAdded attach, disposes the four
			// collections and stops the workers. CancelAsync only asks a worker to stop, and of
			// the three DoWork handlers only the Tm one checks CancellationPending, so a running
			// compute finishes its pass.
			if (disposing)
			{
				if (RValues != null)
				{
					RValues.Dispose();
				}
				if (RDash != null)
				{
					RDash.Dispose();
				}
				if (RNValues != null)
				{
					RNValues.Dispose();
				}
				if (RNDash != null)
				{
					RNDash.Dispose();
				}

				if (MultiplePlateRunScreenSetModel != null)
				{
					for (int i = 0; i < MultiplePlateRunScreenSetModel.PlateCount; i++)
					{
						SinglePlateRunScreenSetModel plateRunScreenSetModel = MultiplePlateRunScreenSetModel[i];

						if (plateRunScreenSetModel != null)
						{
							plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged -= PlateRunInstrumentData_InstrumentDataChanged;
							plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification -= PlateRunInstrumentData_InstrumentDataClearNotification;
							plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged -= PlateRunInstrumentData_InstrumentDataStructureChanged;

							// Removing a newly created delegate works because delegates compare
							// equal when they have the same target and method.
							plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged -= new EventHandler(AnalysisCriteria_SegmentChanged);
							plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= new EventHandler(ReplicateUsageChanged);
							plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;
							plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocol_PropertyChanged;
							plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
						}
					}

					MultiplePlateRunScreenSetModel.PlateAdded -= MultiPlateRunScreenSetModel_PlateAdded;
					MultiplePlateRunScreenSetModel.PlateRemoved -= new EventHandler(MultiPlateRunScreenSetModel_PlateRemoved);
				}

				MultiplePlateRunScreenSetModel = null;
				AnalysisResultChanged = null;
				m_singlePlateRun = null;
				m_analysisCriteria = null;
				m_plateRunInstrumentData = null;
				m_plateAnalysisSettings = null;

				if (m_computeResultWorker != null)
				{
					if (m_computeResultWorker.IsBusy)
					{
						// The worker is cancelled and its handlers detached, but a pass already
						// running is not awaited.
						m_computeResultWorker.CancelAsync();
					}
					m_computeResultWorker.DoWork -= ComputeResultWorker_DoWork;
					m_computeResultWorker.RunWorkerCompleted -= ComputeResultWorker_RunWorkerCompleted;
					m_computeResultWorker = null;
				}

				if (m_computeAnalysisResultWorker != null)
				{
					if (m_computeAnalysisResultWorker.IsBusy)
					{
						m_computeAnalysisResultWorker.CancelAsync();
					}
					m_computeAnalysisResultWorker.DoWork -= ComputeAnalysisResultWorker_DoWork;
					m_computeAnalysisResultWorker.RunWorkerCompleted -= ComputeAnalysisResultWorker_RunWorkerCompleted;
					m_computeAnalysisResultWorker = null;
				}
				if (m_computeTmProductsBackgroundWorker != null)
				{
					if (m_computeTmProductsBackgroundWorker.IsBusy)
					{
						m_computeTmProductsBackgroundWorker.CancelAsync();
					}
					m_computeTmProductsBackgroundWorker.DoWork -= ComputeTmProductsBackgroundWorker_DoWork;
					m_computeTmProductsBackgroundWorker.RunWorkerCompleted -= ComputeTmProductsBackgroundWorker_RunWorkerCompleted;
					m_computeTmProductsBackgroundWorker = null;
				}
			}
		}
		#endregion IDisposable

		#region IAnalysisErrorHandler methods
		/// <summary>
		/// Files compute errors into the plate analysis error dictionary, creating a
		/// WellPathErrorList for an ErrorType the first time it occurs. Error types other than
		/// these five are ignored here.
		/// </summary>
		public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
		{
			if (e.ErrorType == ErrorType.CompuationOfRFailed ||
				e.ErrorType == ErrorType.CompuationOfRdashFailed ||
				e.ErrorType == ErrorType.CompuationOfRnFailed ||
				e.ErrorType == ErrorType.CompuationOfRnDashFailed ||
				e.ErrorType == ErrorType.CompuationOfRampFailed)
			{
				Dictionary<ErrorType, IErrorList> analysisErrors
					= this.MultiplePlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisErrors;

				// Errors accumulate across computes in the shared dictionary on the analysis
				// model.
				if (!analysisErrors.ContainsKey(e.ErrorType))
				{
					analysisErrors.Add(e.ErrorType, new WellPathErrorList());
				}
				IErrorList errorList = analysisErrors[e.ErrorType];
				errorList.Add(e.Parameters, e.Error);
			}
		}
		#endregion

		#region Event handling
		public void SetNormalization(string normalization)
		{
			this.Normalization = GetNormalization(normalization);
		}

		/// <summary>
		/// Matches the stored strings exactly and case-sensitively; any other string, including a
		/// different casing, gives None. Setting Normalization does not start a recompute.
		/// </summary>
		private NormalizationAlgorithms GetNormalization(string norm)
		{
			NormalizationAlgorithms result = NormalizationAlgorithms.None;

			switch (norm)
			{
				case "None":
					break;
				case "Endpoint":
					result = NormalizationAlgorithms.EndpointNormalization;
					break;
				case "Min/Max":
					result = NormalizationAlgorithms.MinMaxNormalization;
					break;
			}

			return result;
		}

		private void LoadScreenSettings()
		{
			#region Load settings for Analyze panel
			// Every setting lives in the "Raw/Derivative Curves" section, and each one is applied
			// only when it is present.
			if (MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.HasSetting("Raw/Derivative Curves",
				  "ApplySavitzkyGolaySmoothing"))
			{
				ApplySmoothing = MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.LoadSetting<bool>("Raw/Derivative Curves",
					  "ApplySavitzkyGolaySmoothing");
			}
			if (MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.HasSetting("Raw/Derivative Curves",
				  "SavitzkyGolayFilterPoints"))
			{
				// The stored integer goes through SGFilterPoints and is cast to the filter enum
				// without validation.
				SGFilterPoints = MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.LoadSetting<int>("Raw/Derivative Curves",
					  "SavitzkyGolayFilterPoints");
			}

			if (MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.HasSetting("Raw/Derivative Curves",
				  "Normalization"))
			{
				string normalization = MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.LoadSetting<string>("Raw/Derivative Curves",
					  "Normalization");
				this.SetNormalization(normalization);
			}

			if (MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.HasSetting("Raw/Derivative Curves",
				  "MaxNumberOfTmProducts"))
			{
				NumberOfTMProducts = MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.LoadSetting<int>("Raw/Derivative Curves",
					  "MaxNumberOfTmProducts");
			}
			#endregion Load settings for Analyze panel

			#region Load settings for Melt Curve Analysis panel
			// The peak-height thresholds are loaded only when this flag is stored as true;
			// otherwise both thresholds stay at their current values.
			bool isMinPeakHeightEnabled = false;
			if (MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.HasSetting("Raw/Derivative Curves",
				 "IsMinPeakHeightEnabled"))
			{
				isMinPeakHeightEnabled = MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.LoadSetting<bool>("Raw/Derivative Curves",
					   "IsMinPeakHeightEnabled");
			}
			if (isMinPeakHeightEnabled)
			{
				if (MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.HasSetting("Raw/Derivative Curves",
					   "MinPeakHeight"))
				{
					MeltingProductTemperatureThreshold = MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.LoadSetting<double>("Raw/Derivative Curves",
						   "MinPeakHeight");
				}
				if (MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.HasSetting("Raw/Derivative Curves",
					   "MinPeakHeightMinusRn"))
				{
					MeltingProductTemperatureThresholdMinusRN = MultiplePlateRunScreenSetModel.AnalysisModel.ScreenSettings.LoadSetting<double>("Raw/Derivative Curves",
						   "MinPeakHeightMinusRn");
				}
			}
			#endregion Load settings for Melt Curve Analysis panel
		}
		#endregion

		#region Events
		/// <summary>
		/// Starts the Tm worker, creating it on first use. If it is already busy, it is cancelled
		/// and flagged to rerun, unless its snapshot already matches the current R' threshold.
		/// </summary>
		private void ComputeNewMeltingTemperaturesInBackground()
		{
			if (m_computeTmProductsBackgroundWorker == null)
			{
				m_computeTmProductsBackgroundWorker = new BackgroundWorker();
				m_computeTmProductsBackgroundWorker.WorkerSupportsCancellation = true;
				m_computeTmProductsBackgroundWorker.DoWork += new DoWorkEventHandler(ComputeTmProductsBackgroundWorker_DoWork);
				m_computeTmProductsBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ComputeTmProductsBackgroundWorker_RunWorkerCompleted);
			}
			if (m_computeTmProductsBackgroundWorker.IsBusy)
			{
				// Only the R' threshold is compared with the snapshot taken when the worker
				// started its work.
				if (m_runningTmProductThreshold == m_tmProductThreshold)
				{
					return;
				}
				// The completion handler sees m_recalculateTmProduct and starts the worker again
				// after this cancellation.
				m_computeTmProductsBackgroundWorker.CancelAsync();
				m_recalculateTmProduct = true;
			}
			else
			{
				// RunWorkerAsync is only called when the worker is not busy, since calling it on a
				// busy BackgroundWorker throws.
				m_computeTmProductsBackgroundWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// A change of melt segment triggers a background recompute.
		/// </summary>
		private void AnalysisCriteria_SegmentChanged(object sender, EventArgs e)
		{
			if (MultiplePlateRunScreenSetModel != null && MultiplePlateRunScreenSetModel.PlateCount >= 0)
			{
				ComputeAnalysisResult();
			}
		}

		private void ReplicateUsageChanged(object sender, EventArgs e)
		{
			if (MultiplePlateRunScreenSetModel != null && MultiplePlateRunScreenSetModel.PlateCount >= 0)
			{
				ComputeAnalysisResult();
			}
		}

		private void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
		{
			ComputeAnalysisResult();
		}

		/// <summary>
		/// Recomputes only when a well changes because of an optical-path dye-name change, or
		/// because of a replicate index, well type or well name change. Other well or element
		/// changes are ignored.
		/// </summary>
		private void PlateProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
		{
			if (e is ItemChangedEventArgs<IPlateProtocolWell>)
			{
				ItemChangedEventArgs<IPlateProtocolWell> itemEventArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;
				if (itemEventArgs != null)
				{
					// Compares the exact runtime type, so a subclass of the optical-path args
					// would not match this branch.
					if (itemEventArgs.CauseEventArgs.GetType().Equals(typeof(ItemChangedEventArgs<IPlateProtocolOpticalPath>)))
					{
						// Unwraps two levels: the well's cause is an optical-path change, and that
						// change's cause must be a dye-name change.
						var args = (((ItemChangedEventArgs<IPlateProtocolWell>)e).CauseEventArgs as ItemChangedEventArgs<IPlateProtocolOpticalPath>).CauseEventArgs as AssignedDyeNameChangedEventArgs;
						if (args != null)
						{
							ComputeAnalysisResult();
							return;
						}
					}
					else if (itemEventArgs.CauseEventArgs is ReplicateIndexChangedEventArgs || itemEventArgs.CauseEventArgs is WellTypeChangedEventArgs || itemEventArgs.CauseEventArgs is WellNameChangedEventArgs) //added if NameChanged so that user defined dye combination can be regenerated are reloaded
					{
						ComputeAnalysisResult();
					}
				}
			}
		}

		private void PlateProtocol_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e != null)
				{
					// Only the reference dye matters here, because Rn is computed from the
					// reference dye's R series.
					if (e.PropertyName == "ReferenceDye")
					{
						ComputeAnalysisResult();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex);
			}

		}
		/// <summary>
		/// Detaches the same per-plate handlers the constructor attaches. The sender must be the
		/// removed plate's model.
		/// </summary>
		private void MultiPlateRunScreenSetModel_PlateRemoved(object sender, EventArgs e)
		{
			SinglePlateRunScreenSetModel plateRunScreenSetModel = sender as SinglePlateRunScreenSetModel;

			if (sender != null)
			{
				plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged -= PlateRunInstrumentData_InstrumentDataChanged;
				plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification -= PlateRunInstrumentData_InstrumentDataClearNotification;
				plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged -= PlateRunInstrumentData_InstrumentDataStructureChanged;

				plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged -= new EventHandler(AnalysisCriteria_SegmentChanged);
				plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged -= new EventHandler(ReplicateUsageChanged);
				plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;
				plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocol_PropertyChanged;

				plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
			}
		}

		/// <summary>
		/// Attaches the per-plate handlers to the new plate's model, then recomputes so the new
		/// plate is included.
		/// </summary>
		private void MultiPlateRunScreenSetModel_PlateAdded(object sender, EventArgs e)
		{
			SinglePlateRunScreenSetModel plateRunScreenSetModel = sender as SinglePlateRunScreenSetModel;

			if (sender != null)
			{

				plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataChanged += PlateRunInstrumentData_InstrumentDataChanged;
				plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataClearNotification += PlateRunInstrumentData_InstrumentDataClearNotification;
				plateRunScreenSetModel.PlateRunInstrumentData.InstrumentDataStructureChanged += PlateRunInstrumentData_InstrumentDataStructureChanged;

				plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.MeltSegmentChanged += new EventHandler(AnalysisCriteria_SegmentChanged);
				plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.ReplicateUsageChanged += new EventHandler(ReplicateUsageChanged);
				plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectionChanged += ShallowPlateSelection_SelectionChanged;
				plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocol_PropertyChanged;

				plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
			}

			// The recompute is requested even when sender is null.
			ComputeAnalysisResult();
		}

		/// <summary>
		/// A structure change or clear resets the live step tracking, so later updates compute
		/// again from the start.
		/// </summary>
		private void PlateRunInstrumentData_InstrumentDataStructureChanged(object sender, InstrumentDataStructureChangedEventArgs e)
		{
			m_oldStepIndex = -1;
			ComputeAnalysisResult();
		}

		private void PlateRunInstrumentData_InstrumentDataClearNotification(object sender, InstrumentDataClearNotification e)
		{
			m_oldStepIndex = -1;
			ComputeAnalysisResult();
		}

		/// <summary>
		/// Live instrument events are queued under the lock and drained by one worker. A new event
		/// arriving while that worker is busy stays in the queue, and the completion handler
		/// restarts the worker if the queue is not empty.
		/// </summary>
		private void PlateRunInstrumentData_InstrumentDataChanged(object sender, InstrumentDataEventArgs e)
		{
			if (m_computeResultWorker == null)
			{
				m_computeResultWorker = new BackgroundWorker();
				m_computeResultWorker.WorkerSupportsCancellation = true;
				m_computeResultWorker.DoWork += ComputeResultWorker_DoWork;
				m_computeResultWorker.RunWorkerCompleted += ComputeResultWorker_RunWorkerCompleted;
			}

			// The lock guards against the worker dequeuing while this thread enqueues.
			lock (m_instrumentDataEventQueue)
			{
				m_instrumentDataEventQueue.Enqueue(e);
			}
			// The event argument passed here is not read by DoWork, which always takes its work
			// from the queue.
			if (m_computeResultWorker.IsBusy == false)
			{
				m_computeResultWorker.RunWorkerAsync(e);
			}
			else
			{
				m_lastInstrumentDataEvent = e;
			}
		}

		/// <summary>
		/// Restarts the drain when events arrived after the DoWork loop finished.
		/// </summary>
		private void ComputeResultWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (m_instrumentDataEventQueue.Count > 0)
			{
				m_computeResultWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Turns queued ramp events into compute requests. The requests go through the background
		/// ComputeAnalysisResult, so this worker only schedules work on the compute worker and
		/// never computes itself.
		/// </summary>
		private void ComputeResultWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			while (m_instrumentDataEventQueue.Count > 0)
			{
				InstrumentDataEventArgs args;
				lock (m_instrumentDataEventQueue)
				{
					args = m_instrumentDataEventQueue.Dequeue();
				}
				// Plateau and other element types are dequeued and ignored.
				if (args.SegmentElementType == SegmentElement.Ramp)
				{
					switch (args.DataCollectionIndicator)
					{
						case InstrumentDataCollectionProgress.MeltCollectionComplete:
							{
								ComputeAnalysisResult();
								break;
							}
						// Repeated updates for the same step are folded together. For example,
						// with m_oldStepIndex at -1, updates for steps 0, 0, 1 request computes at
						// steps 0 and 1 only.
						case InstrumentDataCollectionProgress.MeltCollectionUpdate:
							{
								// The step index advances even when the request was dropped
								// because a compute was already running.
								if (args.RampStepIndex > m_oldStepIndex)
								{
									ComputeAnalysisResult();
									m_oldStepIndex = args.RampStepIndex;
								}
								break;
							}
						default:
							{
								break;
							}
					}
				}
			}
		}

		/// <summary>
		/// Clearing the queue before computing folds every pending request into this one run, while
		/// requests arriving during the compute add new entries.
		/// </summary>
		private void ComputeAnalysisResultWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (m_computeResultQueue.Count > 0)
			{
				// Requests are cleared only when at least one is pending, so a start with an empty
				// queue does nothing.
				m_computeResultQueue.Clear();
				ComputeResult();
			}
		}

		/// <summary>
		/// Runs when the compute worker finishes. It either restarts for requests that arrived
		/// meanwhile or notifies listeners, so listeners only hear about the final run.
		/// </summary>
		private void ComputeAnalysisResultWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (m_computeResultQueue.Count > 0)
			{
				m_computeAnalysisResultWorker.RunWorkerAsync();
				return;
			}

			// No event is raised when the model has no plates or has been disposed.
			if (MultiplePlateRunScreenSetModel != null && MultiplePlateRunScreenSetModel.PlateCount > 0)
			{
				OnAnalysisResultChanged(new AnalysisResultEventArgs(AnalysisResultType.MeltCurveAnalysisResult));
			}
		}

		/// <summary>
		/// Set when a busy Tm worker is cancelled for a new threshold; the completion handler
		/// clears it and starts the worker again.
		/// </summary>
		private bool m_recalculateTmProduct = false;

		/// <summary>
		/// Notifies with TmProductResultEventArgs only after a run that was neither cancelled nor
		/// faulted, and then restarts the worker if a newer threshold is waiting.
		/// </summary>
		private void ComputeTmProductsBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// A run that returned early because a compute was in progress is not marked cancelled,
			// so it still raises the event.
			if (!e.Cancelled && e.Error == null)
			{
				OnAnalysisResultChanged(new TmProductResultEventArgs(AnalysisResultType.MeltCurveAnalysisResult));
			}
			if (m_recalculateTmProduct)
			{
				m_recalculateTmProduct = false;
				m_computeTmProductsBackgroundWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Recomputes Tm products for R' and then for Rn' with the current thresholds, checking for
		/// cancellation before each one.
		/// </summary>
		private void ComputeTmProductsBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// The snapshot is taken before any early return, so a busy worker is compared against
			// the threshold it was started with.
			m_runningTmProductThreshold = m_tmProductThreshold;//for comparison
			// ComputeResult recomputes Tm products itself when it finishes, so skipping here loses
			// nothing.
			if (m_isComputeResultInProgress)
			{
				//We return if we are in the middle of any compute operation.
				//These compute operation will compute this later
				return;
			}

			//calls later if need
			if (m_computeTmProductsBackgroundWorker.CancellationPending)
			{
				e.Cancel = true;
				return;
			}

			// The R' products are copied to R, so both collections report the same list.
			if (RDash.HasData)
			{
				RDash.ComputeMeltingTemperatures(m_tmProductThreshold, MinTemperatureRange, MaxTemperatureRange, m_applyPeakInterpolation);
				RValues.SetTMProductList(RDash.GetTMProductList());
			}

			//calls later if need
			if (m_computeTmProductsBackgroundWorker.CancellationPending)
			{
				e.Cancel = true;
				return;
			}

			// The Rn' threshold is read here rather than snapshotted at start, so a change made
			// during the R' step is used for Rn'.
			if (RNDash.HasData)
			{
				RNDash.ComputeMeltingTemperatures(m_tmProductThresholdMinusRN, MinTemperatureRange, MaxTemperatureRange, m_applyPeakInterpolation);
				RNValues.SetTMProductList(RNDash.GetTMProductList());
			}
		}

		#endregion Events
	}
}
