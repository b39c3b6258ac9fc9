/*
 * Computes qPCR relative quantities for the selected wells of every unfiltered plate in a
 * multi-plate run, for each threshold term, both per well position and grouped by dye name.
 * ComputeAnalysisResult drives everything. It first checks that calibrator gene paths use a single
 * replicate index and that no optical path carries two target dyes. It then averages calibrator
 * Cts from averaged fluorescence curves and runs ComputeRelativeQuantity four times: on raw Cts,
 * on Ct averages, and on Ct averages shifted down and up by a spread. Finally it derives standard
 * deviations and CVs from the last three of those results. The passes share Ct stores held in
 * fields, so their order matters. Before each pass an error type and a shared parameter object are
 * registered with ErrorManager. A change event from the threshold result triggers a full
 * recomputation, and every run ends by raising AnalysisResultChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Math.Qpcr;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Model.Analysis.Results
	{
	/// <summary>
	/// Passes itself to ErrorManager.StartLogging as the IAnalysisErrorHandler; its OnErrorOccured
	/// files each reported error by its ErrorType, and Dispose detaches it from the threshold
	/// result it listens to.
	/// </summary>
	public class RelativeQuantityAnalysisResult:IAnalysisResult, IDisposable, IAnalysisErrorHandler
		{
		
		#region Private Members
		/// <summary>
		/// Source of the plate count, filter state, plate setup and selection, analysis criteria
		/// and the error collections that OnErrorOccured fills; every plate loop indexes it by
		/// plate index.
		/// </summary>
		private MultiPlateRunScreenSetModel m_multiplateModel;
		/// <summary>
		/// Supplies the Ct per term, plate, well and path (ThresholdCycleResults) and the threshold
		/// per term, plate and dye (ThresholdFluorescenceResults); its AnalysisResultChanged event
		/// re-runs ComputeAnalysisResult.
		/// </summary>
		private ThresholdAnalysisResult m_thresholdResult;
		/// <summary>
		/// Supplies fluorescence curves: DRValues and DRnValues for averaging calibrator groups,
		/// and DRIndividualValues and DRnIndividualValues for the per-replicate spread.
		/// </summary>
		private WellAnalysisResult m_wellResult ;

		/// <summary>
		/// Per term, the Ct used as calibrator Ct. ComputeAverageCt seeds it with the raw Ct of
		/// every position of unfiltered plates and then overwrites calibrator groups with the Ct of
		/// their averaged curve, so non-calibrator cells keep their raw Ct.
		/// </summary>
		private Dictionary<AnalysisTerm, PlateDataSet<double>> m_averageCalibratorCtValues;
		/// <summary>
		/// Per term, the Ct that GetNormalizerCtValue reads for normalizer paths in non-calibrator
		/// lookups. It is filled with raw Cts before the RQC pass and then pointed at
		/// CtAverageValues itself, so from then on a write through either name lands in the same
		/// dictionary.
		/// </summary>
		private Dictionary<AnalysisTerm, PlateDataSet<double>> m_normalizerCtValues;
		/// <summary>
		/// Per plate, term, dye and replicate, the Ct computed from the replicate's mean
		/// fluorescence; written by ComputeMPlusAndMMinusSigmaForAllReplicates.
		/// </summary>
		private Dictionary<Int32, TermDyeReplicateDataSet<double>> m_meanCtValues;
		/// <summary>
		/// Per term, the Ct average plus its spread, read by GetCtValue for
		/// RQCAvgPlusStandardDeviation and rebuilt in each run.
		/// </summary>
		private Dictionary<AnalysisTerm, PlateDataSet<double>> m_ctAveragePlusSigmaValues;
		/// <summary>
		/// Per term, the Ct average minus its spread, read by GetCtValue for
		/// RQCAvgMinusStandardDeviation and rebuilt in each run.
		/// </summary>
		private Dictionary<AnalysisTerm, PlateDataSet<double>> m_ctAverageMinusSigmaValues;

		/// <summary>
		/// Error parameters shared with ErrorManager. One instance is registered before each
		/// well-basis pass, and SetParams rewrites it in place at each position, so it always holds
		/// the plate, well and path being processed. The -1 values mean no position has been
		/// visited yet.
		/// </summary>
		private WellPathErrorParam m_wellPathParam;
		/// <summary>
		/// Dye-basis counterpart of m_wellPathParam, holding the dye name in place of the plate
		/// index; it stays at an empty name and -1 until the first position is set.
		/// </summary>
		private DyeWellPathErrorParam m_dyeWellPathParam;
		/// <summary>
		/// Set by ValidateAnalysisSetup, and also by IsMultipleTargets when a plate lacks a setup,
		/// a protocol or a selection; when true, the run only resets results.
		/// </summary>
		private bool m_hasErrors;
		/// <summary>
		/// Results of the last validation, exposed through IsMultipleCalibrator and
		/// IsMultipleTarget.
		/// </summary>
		private bool m_isMultipleCalibrator;
		private bool m_isMultipleTarget;
		
		#endregion

		#region Events

		/// <summary>
		/// Raised once at the end of each ComputeAnalysisResult run, whether results were computed
		/// or were reset because validation failed.
		/// </summary>
		public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;

		#endregion
		
		#region Constructors

		/// <summary>
		/// Creates every result container and pre-adds the dR and dRn keys, because the compute
		/// methods index these dictionaries by term without checking for the key first. It also
		/// subscribes to the threshold result, so the object reacts to threshold changes from
		/// construction until Dispose.
		/// </summary>
		public RelativeQuantityAnalysisResult(MultiPlateRunScreenSetModel plateRunSetModel,
		                                      ThresholdAnalysisResult thresholdResult,
		                                      WellAnalysisResult wellResult)
			{
			RelativeQuantityResults = new Dictionary<AnalysisTerm, Dictionary<ResultType, PlateDataSet<RQData>>>();
			RelativeQuantityResultsForDye = new Dictionary<AnalysisTerm, Dictionary<ResultType, Dictionary<string, PlateDataSet<RQData>>>>();
			CtAverageValues = new Dictionary<AnalysisTerm, PlateDataSet<double>>();
			MeanPlusSigmaCtValues = new Dictionary<int, TermDyeReplicateDataSet<double>>();
			MeanMinusSigmaCtValues = new Dictionary<int, TermDyeReplicateDataSet<double>>();
			NormalizerStandardDeviationValues = new Dictionary<AnalysisTerm, Dictionary<AnalysisMode, PlateDataSet<double>>>();
			CalibratorStandardDeviationValues = new Dictionary<AnalysisTerm, Dictionary<AnalysisMode, PlateDataSet<double>>>();
			NormalizerCVValues = new Dictionary<AnalysisTerm, Dictionary<AnalysisMode, PlateDataSet<double>>>();
			CalibratorCVValues = new Dictionary<AnalysisTerm, Dictionary<AnalysisMode, PlateDataSet<double>>>() ;
			m_ctAverageMinusSigmaValues=new Dictionary<AnalysisTerm, PlateDataSet<double>>();
			m_averageCalibratorCtValues = new Dictionary<AnalysisTerm, PlateDataSet<double>>() ;
			m_normalizerCtValues = new Dictionary<AnalysisTerm, PlateDataSet<double>>();
			m_meanCtValues = new Dictionary<int, TermDyeReplicateDataSet<double>>();
			m_ctAveragePlusSigmaValues = new Dictionary<AnalysisTerm, PlateDataSet<double>>();
			m_thresholdResult = thresholdResult;
			m_wellResult = wellResult;
			m_multiplateModel = plateRunSetModel;

			// From here on, any threshold change recomputes everything synchronously inside the
			// raiser's event call; Dispose removes this handler.
			m_thresholdResult.AnalysisResultChanged += ThresholdResult_AnalysisResultChanged;

			m_wellPathParam = new WellPathErrorParam(-1, -1, -1);
			m_dyeWellPathParam = new DyeWellPathErrorParam(string.Empty, -1, -1);

			AnalysisType = AnalysisResultType.RelativeQuantityAnalysisResult;
			RelativeQuantityResults.Add(AnalysisTerm.dR, new Dictionary<ResultType, PlateDataSet<RQData>>());
			RelativeQuantityResults.Add(AnalysisTerm.dRn, new Dictionary<ResultType, PlateDataSet<RQData>>());
			RelativeQuantityResultsForDye.Add(AnalysisTerm.dR, new Dictionary<ResultType, Dictionary<string, PlateDataSet<RQData>>>());
			RelativeQuantityResultsForDye.Add(AnalysisTerm.dRn,
			                                  new Dictionary<ResultType, Dictionary<string, PlateDataSet<RQData>>>());

			m_averageCalibratorCtValues.Add(AnalysisTerm.dR, new PlateDataSet<double>());
			m_averageCalibratorCtValues.Add(AnalysisTerm.dRn, new PlateDataSet<double>());
			m_normalizerCtValues.Add(AnalysisTerm.dR, new PlateDataSet<double>());
			m_normalizerCtValues.Add(AnalysisTerm.dRn,new PlateDataSet<double>());
			NormalizerStandardDeviationValues.Add(AnalysisTerm.dR, new Dictionary<AnalysisMode, PlateDataSet<double>>());
			NormalizerStandardDeviationValues.Add(AnalysisTerm.dRn, new Dictionary<AnalysisMode, PlateDataSet<double>>());
			CalibratorStandardDeviationValues.Add(AnalysisTerm.dR, new Dictionary<AnalysisMode, PlateDataSet<double>>());
			CalibratorStandardDeviationValues.Add(AnalysisTerm.dRn, new Dictionary<AnalysisMode, PlateDataSet<double>>());
			NormalizerCVValues.Add(AnalysisTerm.dR, new Dictionary<AnalysisMode, PlateDataSet<double>>());
			NormalizerCVValues.Add(AnalysisTerm.dRn, new Dictionary<AnalysisMode, PlateDataSet<double>>());
			CalibratorCVValues.Add(AnalysisTerm.dR, new Dictionary<AnalysisMode, PlateDataSet<double>>());
			CalibratorCVValues.Add(AnalysisTerm.dRn, new Dictionary<AnalysisMode, PlateDataSet<double>>());
			// ResetResults replaces this dictionary rather than clearing it;
			// GetCalibratorNormalizersState clears it and refills it per plate.
			IsCalibratorNormalizersExist = new Dictionary<int, bool>();
			}

		#endregion
		
		
		#region Public Properties
		
		/// <summary>
		/// Well-basis results: per term and result type, one RQData per plate, well and path. Each
		/// ComputeRelativeQuantity call replaces the whole set for its result type.
		/// </summary>
		public Dictionary<AnalysisTerm, Dictionary<ResultType, PlateDataSet<RQData>>> RelativeQuantityResults { get; private set; }

		/// <summary>
		/// Dye-basis results: per term and result type, one plate set per assigned dye name,
		/// holding the same kind of RQData as the well basis.
		/// </summary>
		public Dictionary<AnalysisTerm, Dictionary<ResultType, Dictionary<string, PlateDataSet<RQData>>>> RelativeQuantityResultsForDye { get; private set; }

		/// <summary>
		/// Per term, the Ct used for the RQCCtAverage pass: the replicate group's mean Ct when
		/// replicates are not used, otherwise the well's own Ct. It is rebuilt in each run and then
		/// shared with m_normalizerCtValues.
		/// </summary>
		public Dictionary<AnalysisTerm, PlateDataSet<double>> CtAverageValues { get; private set; }
		
		/// <summary>
		/// Keyed by plate index; only plates whose analysis criteria use replicates get an entry.
		/// Holds the Ct computed from the replicate's mean fluorescence raised by sigma/sqrt(n).
		/// </summary>
		public Dictionary<int, TermDyeReplicateDataSet<double>> MeanPlusSigmaCtValues { get; private set; }

		/// <summary>
		/// Same keys as MeanPlusSigmaCtValues, holding the Ct computed from the replicate's mean
		/// fluorescence lowered by sigma/sqrt(n).
		/// </summary>
		public Dictionary<int, TermDyeReplicateDataSet<double>> MeanMinusSigmaCtValues { get; private set; }

		/// <summary>
		/// Per term and basis, the spread of RQN derived from the average, plus and minus results;
		/// see ComputeRelativeQuantityStandardDeviationValues.
		/// </summary>
		public Dictionary<AnalysisTerm, Dictionary<AnalysisMode, PlateDataSet<double>>> NormalizerStandardDeviationValues { get; private set; }

		/// <summary>
		/// Same as NormalizerStandardDeviationValues, but for RQC.
		/// </summary>
		public Dictionary<AnalysisTerm, Dictionary<AnalysisMode, PlateDataSet<double>>> CalibratorStandardDeviationValues { get; private set; }

		/// <summary>
		/// Per term and basis, the normalizer standard deviation as a percentage of RQN.
		/// </summary>
		public Dictionary<AnalysisTerm, Dictionary<AnalysisMode, PlateDataSet<double>>> NormalizerCVValues { get; private set; }

		/// <summary>
		/// Per term and basis, the calibrator standard deviation as a percentage of RQC.
		/// </summary>
		public Dictionary<AnalysisTerm, Dictionary<AnalysisMode, PlateDataSet<double>>> CalibratorCVValues { get; private set; }

		/// <summary>
		/// Indicates if there is any data present.
		/// </summary>
		public bool HasData { get; private set; }

		/// <summary>
		/// Indicates per plate whether a selected calibrator well carries a normalizer.
		/// </summary>
		public Dictionary<int, bool> IsCalibratorNormalizersExist { get; private set; }

		/// <summary>
		/// The type of this analysis result.
		/// </summary>
		public AnalysisResultType AnalysisType { get; private set; }

		#endregion

		/// <summary>
		/// Has no body; ResetResults is the method that actually replaces the result containers.
		/// </summary>
		public void ResetAnalysisResultData()
			{
			}

		#region Public Methods

		//This function computes normalized quantities as well as relative quantities
		public void ComputeAnalysisResult()
			{
			// The finally block stops logging on both the error path and the success path,
			// including when a pass throws.
			try
				{
				// Sets m_hasErrors and the multiple-calibrator and multiple-target flags before
				// anything is computed.
				ValidateAnalysisSetup();
				if(m_hasErrors)
					{
					// An invalid setup leaves empty result containers; the change event below is
					// still raised, so listeners see the cleared state.
					ResetResults();
					}
				else
					{
					// Refreshes IsCalibratorNormalizersExist for every plate, filtered ones
					// included.
					GetCalibratorNormalizersState();
                    // Logging starts only on the valid path; this object is handed over as the
                    // handler for errors reported during the passes.
                    ErrorManager.StartLogging(this);
					// Must precede every ComputeRelativeQuantity call, because
					// ComputeRQNForCalibrator and GetNormalizerCalibratorAvgCtValue read the
					// calibrator Cts it writes.
					ComputeAverageCt();


					// The RQC pass works on raw Cts, so every position of every unfiltered plate,
					// selected or not, has its raw Ct copied into the normalizer store. From the
					// second run on, this store is the dictionary shared with CtAverageValues,
					// whose sets are rebuilt further down.
					foreach (AnalysisTerm fluoroType in AnalysisTermSettings.ThresholdTermsCollection)
						{
						// get normalizer ct and compute normalized data
						var normalizerCtValues = m_normalizerCtValues[fluoroType];

						// Filtered plates are skipped, so their cells in the store keep whatever
						// they held before.
						for (int plateIndex = 0; plateIndex < m_multiplateModel.PlateCount; plateIndex++)
							{
							if (!m_multiplateModel.IsPlateFiltered(plateIndex))
								{
								Agilent.AriaMx.ModelNew.PlateSetup.IPlateProtocolModel plateProtocol =
									m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
								for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
									{
									for (int dyeIndex = 0; dyeIndex < plateProtocol.OpticalPathCount; dyeIndex++)
										{
										normalizerCtValues[plateIndex, wellIndex, dyeIndex] =
											m_thresholdResult.ThresholdCycleResults[fluoroType][plateIndex, wellIndex, dyeIndex];
										}
									}
								}
							}
						}


					// Before each pass, the error type and the parameter object that label errors
					// from that pass are registered; the object's contents are then updated per
					// position inside the pass.
					ErrorManager.SetErrorParameters(ErrorType.RQCommonError, m_wellPathParam);
					// First pass: raw Cts for both the gene and the normalizer, stored under
					// ResultType.RQC.
					ComputeRelativeQuantity(ResultType.RQC, AnalysisMode.Well);
					ErrorManager.SetErrorParameters(ErrorType.RQCErrorForDye, m_dyeWellPathParam);
					ComputeRelativeQuantity(ResultType.RQC, AnalysisMode.Dye);
					// Must run before the loop below, which reads MeanPlusSigmaCtValues and
					// MeanMinusSigmaCtValues for plates that use replicates.
					ComputeMPlusAndMMinusSigmaForAllReplicates();
					// Clearing drops every term; each term is re-added with an empty set in the
					// loop, so positions that fail the checks below get no value.
					CtAverageValues.Clear();
					m_ctAveragePlusSigmaValues.Clear();
					m_ctAverageMinusSigmaValues.Clear();
					foreach (AnalysisTerm fluoroType in AnalysisTermSettings.ThresholdTermsCollection)
						{
						CtAverageValues.Add(fluoroType, new PlateDataSet<double>());
						m_ctAveragePlusSigmaValues.Add(fluoroType, new PlateDataSet<double>());
						m_ctAverageMinusSigmaValues.Add(fluoroType, new PlateDataSet<double>());
						for (int plateIndex = 0; plateIndex < m_multiplateModel.PlateCount; plateIndex++)
							{
							if (!m_multiplateModel.IsPlateFiltered(plateIndex))
								{
								// Mean and sample standard deviation of each replicate group's Ct,
								// keyed "replicate:path".
								Dictionary<string, StandardDeviationCtAverageInfo> wellReplicateAndAssociatedCTAverageAndError =
									ComputeCtAverageAndStdDeviation(fluoroType, plateIndex);
								var plateProtocol = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
								var analysisScreenModel = m_multiplateModel[plateIndex].AnalysisScreenModel;
								for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
									{
									for (int pathIndex = 0; pathIndex < plateProtocol.OpticalPathCount; pathIndex++)
										{
										// Only selected wells whose path carries a non-reference
										// dye get values.
										if (m_multiplateModel[plateIndex].PlateSetupScreenModel.ShallowPlateSelection[wellIndex] &&
										    plateProtocol[wellIndex][pathIndex].AssignedDyeName != null
										    && plateProtocol[wellIndex][pathIndex].AssignedDyeName != plateProtocol.ReferenceDye)
											{
											double ctAverageValue = 0.0;
											double wellReplicateStdDev = 0.0;
											double replicateMeanPlusSigma = 0;
											double replicateMeanMinusSigma = 0;
											int replicateIndex = plateProtocol[wellIndex].ReplicateIndex;
											// Without replicate mode, a replicated well takes its
											// group's mean Ct and spread. For example, replicate 2
											// on path 1 reads key "2:1"; Cts 20.0, 20.4 and 20.8
											// give an average of 20.4 and a sample deviation of
											// 0.4, so the plus and minus Cts become 20.8 and 20.0.
											if (!analysisScreenModel.AnalysisCriteria.UseReplicates && replicateIndex != -1)
												{
												string key = replicateIndex + ":" + pathIndex;
												ctAverageValue = wellReplicateAndAssociatedCTAverageAndError[key].CtAverage;
												wellReplicateStdDev = wellReplicateAndAssociatedCTAverageAndError[key].StdDeviation;
												}
											else if (replicateIndex != -1)
												{
												ctAverageValue =
													m_thresholdResult.ThresholdCycleResults[fluoroType][plateIndex, wellIndex, pathIndex];
												wellReplicateStdDev = 0;
												string assignedDyeName = plateProtocol[wellIndex][pathIndex].AssignedDyeName;
												replicateMeanPlusSigma =
													MeanPlusSigmaCtValues[plateIndex][fluoroType][assignedDyeName][replicateIndex];
												replicateMeanMinusSigma =
													MeanMinusSigmaCtValues[plateIndex][fluoroType][assignedDyeName][replicateIndex];
												}

											// Unreplicated wells use their raw Ct. In replicate
											// mode their plus and minus Cts stay 0; otherwise both
											// equal the Ct, because the spread is 0.
											if (replicateIndex == -1)
												{
												ctAverageValue = m_thresholdResult.ThresholdCycleResults[fluoroType][plateIndex, wellIndex, pathIndex];
												}

											CtAverageValues[fluoroType][plateIndex, wellIndex, pathIndex] = ctAverageValue;
											if (analysisScreenModel.AnalysisCriteria.UseReplicates)
												{
												m_ctAveragePlusSigmaValues[fluoroType][plateIndex, wellIndex, pathIndex] =
													replicateMeanPlusSigma;
												m_ctAverageMinusSigmaValues[fluoroType][plateIndex, wellIndex, pathIndex] =
													replicateMeanMinusSigma;
												}
											else
												{
												m_ctAveragePlusSigmaValues[fluoroType][plateIndex, wellIndex, pathIndex] = ctAverageValue +
												                                                                           wellReplicateStdDev;
												m_ctAverageMinusSigmaValues[fluoroType][plateIndex, wellIndex, pathIndex] = ctAverageValue -
												                                                                            wellReplicateStdDev;
												}
											}
										}
									}
								}
							}
						}
					// From here on, the normalizer Ct store is the same dictionary object as
					// CtAverageValues, so the following passes also use averaged normalizer Cts.
					m_normalizerCtValues = CtAverageValues;
					ErrorManager.SetErrorParameters(ErrorType.RQCAvgCommonError, m_wellPathParam);
					// The next three result types feed
					// ComputeRelativeQuantityStandardDeviationValues, so all three must be
					// computed before it runs.
					ComputeRelativeQuantity(ResultType.RQCCtAverage, AnalysisMode.Well);
					ErrorManager.SetErrorParameters(ErrorType.RQCAvgErrorForDye, m_dyeWellPathParam);
					ComputeRelativeQuantity(ResultType.RQCCtAverage, AnalysisMode.Dye);

					ErrorManager.SetErrorParameters(ErrorType.RQCAvgMinusStdError, m_wellPathParam);
					ComputeRelativeQuantity(ResultType.RQCAvgMinusStandardDeviation, AnalysisMode.Well);
					ErrorManager.SetErrorParameters(ErrorType.RQCAvgMinusStdErrorForDye, m_dyeWellPathParam);
					ComputeRelativeQuantity(ResultType.RQCAvgMinusStandardDeviation, AnalysisMode.Dye);

					ErrorManager.SetErrorParameters(ErrorType.RQCAvgPlusStdError, m_wellPathParam);
					ComputeRelativeQuantity(ResultType.RQCAvgPlusStandardDeviation, AnalysisMode.Well);
					ErrorManager.SetErrorParameters(ErrorType.RQCAvgPlusStdErrorForDye, m_dyeWellPathParam);
					ComputeRelativeQuantity(ResultType.RQCAvgPlusStandardDeviation, AnalysisMode.Dye);

					// Standard deviations must exist before the CVs, which divide them by the
					// RQCCtAverage values.
					ErrorManager.SetErrorParameters(ErrorType.NormStDevError, m_wellPathParam);
					ComputeRelativeQuantityStandardDeviationValues(AnalysisMode.Well);
					ErrorManager.SetErrorParameters(ErrorType.NormStDevErrorForDye, m_dyeWellPathParam);
					ComputeRelativeQuantityStandardDeviationValues(AnalysisMode.Dye);

					ErrorManager.SetErrorParameters(ErrorType.NormCVError, m_wellPathParam);
					ComputeRelativeQuantityCvValues(AnalysisMode.Well);
					ErrorManager.SetErrorParameters(ErrorType.NormCVErrorForDye, m_dyeWellPathParam);
					ComputeRelativeQuantityCvValues(AnalysisMode.Dye);
					}
				AnalysisResultEventArgs args = new AnalysisResultEventArgs(AnalysisResultType.RelativeQuantityAnalysisResult);
				OnAnalysisResultChanged(args);
				}
			finally
				{
				ErrorManager.StopLogging(this);
				}
			}
		
		#endregion

		#region Private Methods and Events

		/// <summary>
		/// This function is an event handler for event raised when threshold results are changed
		/// </summary>
		void ThresholdResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
		{
			// Recomputes everything synchronously on every threshold change, which includes
			// raising this object's own change event at the end.
			ComputeAnalysisResult();
		}
		
		/// <summary>
		/// Raises the AnalysisResultChanged event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAnalysisResultChanged(AnalysisResultEventArgs e)
		{
			if (AnalysisResultChanged != null)
				AnalysisResultChanged(this, e);
		}

	
		/// <summary>
		/// Computes the normalized quantity and the relative quantity against the calibrator
		/// for every selected non-normalizer dye of every unknown and calibrator well.
		/// </summary>
		private void ComputeRelativeQuantity(ResultType resultType, AnalysisMode resultBasis)
			{
			// Each term gets fresh result sets that replace any set stored earlier for this result
			// type, so stale positions from a previous run do not survive.
			foreach (var fluoroTerm in AnalysisTermSettings.ThresholdTermsCollection)
				{
				PlateDataSet<RQData> wellResultValue = new PlateDataSet<RQData>();
				Dictionary<string, PlateDataSet<RQData>> dyeResultValue = new Dictionary<string, PlateDataSet<RQData>>();
				for (int plateIndex = 0; plateIndex < m_multiplateModel.PlateCount; plateIndex++)
					{
					if (!m_multiplateModel.IsPlateFiltered(plateIndex))
						{
						Agilent.AriaMx.ModelNew.PlateSetup.IPlateProtocolModel plateProtocol =
							m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
						Agilent.AriaMx.ModelNew.PlateSetup.IPlateSetupScreenModel plateSetupScreenModel =
							m_multiplateModel[plateIndex].PlateSetupScreenModel;
						for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
							{
							for (int pathIndex = 0; pathIndex < plateProtocol.OpticalPathCount; pathIndex++)
								{
								// Null when no dye is assigned. Such positions are still visited,
								// and the error parameters are updated before any check so that
								// errors name this position.
								string dyeName = GetDyeName(plateIndex, wellIndex, pathIndex);
								m_wellPathParam.SetParams(plateIndex, wellIndex, pathIndex);
								m_dyeWellPathParam.SetParams(dyeName, wellIndex, pathIndex);
								// Reference-dye paths and normalizer paths never receive an RQ
								// entry of their own; they only serve as normalizers.
								if (plateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex) &&
									pathIndex != plateProtocol.ReferenceDyeIndex && !plateProtocol[wellIndex].IsNormalizingProbe(pathIndex))
									{

									RQData wellResult = null;
									// Unknown wells get RQN from the gene Ct against the
									// normalizers and RQNC against the calibrator; paths with no
									// dye produce no entry.
									if (plateProtocol[wellIndex].WellType != null &&
									    plateProtocol[wellIndex].WellType.Equals(QpcrWellType.UNKNOWN))
										{
										if (plateProtocol[wellIndex][pathIndex].AssignedDyeName != null)
											{
											wellResult = new RQData();
											// The Ct source follows resultType: raw, averaged, or
											// averaged plus or minus the spread; see GetCtValue.
											double GOICTValue = GetCtValue(plateIndex, wellIndex, pathIndex, fluoroTerm, resultType);
											double GOIEfficiency = GetEfficiency(plateIndex,
																				 plateProtocol[wellIndex][pathIndex].AssignedDyeName,
																				 resultBasis, fluoroTerm);
											// A NaN Ct sets both RQN and RQNC to NaN without any
											// normalizer search.
											if (!double.IsNaN(GOICTValue))
												{
												// Normalizers for this well, read from the Ct store
												// of the current pass with isCalibrator false and
												// capped at five entries.
												List<NormalizerInfo> normalizerCtValue = GetNormalizerCtValue(plateIndex, wellIndex,
												                                                              fluoroTerm,
												                                                              resultBasis, false);

												List<double> normalizerDyeRQValues = new List<double>();
												double relativeQuantityUsingCalibrator;

												// The same +1 is added to every Ct handed to
												// RelativeQuantityCalculator here: gene, normalizer
												// and calibrator. The only exception is the
												// normalizer Ct of 0 passed when there is no
												// normalizer.
												GOICTValue = GOICTValue + 1;
												// No normalizer: the gene is computed against
												// normalizer Ct 0 with efficiency 1, and the
												// calibrator side is computed without looking for
												// calibrator normalizers.
												if (normalizerCtValue == null || normalizerCtValue.Count == 0)
													{
													normalizerDyeRQValues.Add(RelativeQuantityCalculator
													                          .ComputeRelativeQuantity(GOICTValue, GOIEfficiency, 0, 1));
													relativeQuantityUsingCalibrator = ComputeRQNForCalibrator(
													                                                          fluoroTerm,
													                                                          plateIndex,
													                                                          wellIndex,
													                                                          pathIndex,
													                                                          resultBasis, false);
													}
												else
													{
													// One RQ per normalizer, combined below by
													// GeometricMeanForAllNormalizers; the calibrator
													// side then looks up calibrator normalizers.
													for (int ctIndex = 0; ctIndex < normalizerCtValue.Count; ctIndex++)
														{
														normalizerDyeRQValues.Add(RelativeQuantityCalculator
														                          .ComputeRelativeQuantity(GOICTValue,
														                                                   GOIEfficiency,
														                                                   normalizerCtValue[ctIndex].CtValue + 1,
														                                                   normalizerCtValue[ctIndex].Efficiency));
														}
													relativeQuantityUsingCalibrator = ComputeRQNForCalibrator(
													                                                          fluoroTerm,
													                                                          plateIndex,
													                                                          wellIndex,
													                                                          pathIndex,
													                                                          resultBasis, true);
													}
												// Example: RQs of 2 and 8 from two normalizers give
												// an RQN of 4.
												wellResult.RQN = GeometricMeanForAllNormalizers(normalizerDyeRQValues);
												wellResult.RQNC = relativeQuantityUsingCalibrator;
												}
											else
												{
												wellResult.RQN = wellResult.RQNC = double.NaN;
												}
											}
										}
									else if (plateProtocol[wellIndex].WellType != null &&
									         plateProtocol[wellIndex].WellType.Abbreviation ==
									         QpcrWellType.CALIBRATOR.Abbreviation
									         && plateProtocol[wellIndex][pathIndex].AssignedDyeName !=null
									         && plateProtocol[wellIndex][pathIndex].AssignedDyeName !=
									         plateProtocol.ReferenceDye && !plateProtocol[wellIndex].IsNormalizingProbe(pathIndex))
										{
										wellResult = new RQData();
										wellResult.RQN=wellResult.RQNC = 1;
										}
									// Positions where no RQData was created, such as other well
									// types or a missing dye, leave no cell in the result.
									if (wellResult != null)
										{
										if (resultBasis == AnalysisMode.Well)
											{
											wellResultValue[plateIndex, wellIndex, pathIndex] = wellResult;
											}
										else if (resultBasis == AnalysisMode.Dye && dyeName != null)
											{
											// Dye basis: one plate set per dye name, created at
											// the first position carrying that dye; null dye names
											// are skipped.
											if (dyeResultValue.ContainsKey(dyeName))
												{
												dyeResultValue[dyeName][plateIndex, wellIndex, pathIndex] = wellResult;
												}
											else
												{
												PlateDataSet<RQData> plateDataSet = new PlateDataSet<RQData>();
												plateDataSet[plateIndex, wellIndex, pathIndex] = wellResult;
												dyeResultValue.Add(dyeName, plateDataSet);
												}
											}
										}
									}
								}
							}
						}
					}
				// Stored per term after all plates are done, replacing the previous set for this
				// result type.
				if (resultBasis == AnalysisMode.Well)
					{
					if (RelativeQuantityResults[fluoroTerm].ContainsKey(resultType))
						{
						RelativeQuantityResults[fluoroTerm][resultType] = wellResultValue;
						}
					else
						{
						RelativeQuantityResults[fluoroTerm].Add(resultType, wellResultValue);
						}
					}
				else if (resultBasis == AnalysisMode.Dye)
					{
					if (RelativeQuantityResultsForDye[fluoroTerm].ContainsKey(resultType))
						{
						RelativeQuantityResultsForDye[fluoroTerm][resultType] = dyeResultValue;
						}
					else
						{
						RelativeQuantityResultsForDye[fluoroTerm].Add(resultType, dyeResultValue);
						}
					}
				}
			}

		/// <summary>
		/// Computes the RQ spread per position from the average, plus and minus passes. The SD is
		/// the geometric mean of the distances from the average RQ to the plus RQ and to the minus
		/// RQ. Example: RQN 2.0, plus 1.6 and minus 2.5 give distances 0.4 and 0.5, so SD =
		/// sqrt(0.2), about 0.447. RQC is handled the same way.
		/// </summary>
		private void ComputeRelativeQuantityStandardDeviationValues(AnalysisMode resultBasis)
			{
			foreach (AnalysisTerm fluoroTerm in AnalysisTermSettings.ThresholdTermsCollection)
				{
				var currentResults = RelativeQuantityResults[fluoroTerm];
				if (currentResults == null)
					{
					continue;
					}
				for (int plateIndex = 0; plateIndex < m_multiplateModel.PlateCount; plateIndex++)
					{
					if (!m_multiplateModel.IsPlateFiltered(plateIndex))
						{
						IPlateProtocolModel plateProtocolModel =
							m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
						for (int wellIndex = 0; wellIndex < plateProtocolModel.WellCount; wellIndex++)
							{
							for (int pathIndex = 0; pathIndex < plateProtocolModel.OpticalPathCount; pathIndex++)
								{
								// Positions are limited to those holding a well-basis RQC result,
								// even when the dye basis is being computed.
								if (!currentResults.ContainsKey(ResultType.RQC))
									{
									continue;
									}

								if (!currentResults[ResultType.RQC].HasValue(plateIndex, wellIndex, pathIndex))
									{
									continue;
									}

								// The error parameters are updated before the lookups, so errors
								// raised while reading results name this position.
								string dyeName = GetDyeName(plateIndex, wellIndex, pathIndex);
								m_wellPathParam.SetParams(plateIndex, wellIndex, pathIndex);
								m_dyeWellPathParam.SetParams(dyeName, wellIndex, pathIndex);

								double rqn =
									GetResultValue(fluoroTerm, ResultType.RQCCtAverage, resultBasis, plateIndex, wellIndex, pathIndex).RQN;
								double rqc =
									GetResultValue(fluoroTerm, ResultType.RQCCtAverage, resultBasis, plateIndex, wellIndex, pathIndex).RQC;
								double rqnValPlusSigma =
									GetResultValue(fluoroTerm, ResultType.RQCAvgPlusStandardDeviation, resultBasis, plateIndex, wellIndex,
									               pathIndex).RQN;
								double rqcValPlusSigma = GetResultValue(fluoroTerm, ResultType.RQCAvgPlusStandardDeviation, resultBasis,
								                                        plateIndex, wellIndex, pathIndex).RQC;
								double rqnValMinusSigma =
									GetResultValue(fluoroTerm, ResultType.RQCAvgMinusStandardDeviation, resultBasis, plateIndex, wellIndex,
									               pathIndex).RQN;
								double rqcValMinusSigma = GetResultValue(fluoroTerm, ResultType.RQCAvgMinusStandardDeviation, resultBasis,
								                                         plateIndex, wellIndex, pathIndex).RQC;
								double diffNPlus = System.Math.Abs(rqn - rqnValPlusSigma);
								double diffCPlus = System.Math.Abs(rqc - rqcValPlusSigma);

								double diffNMinus = System.Math.Abs(rqn - rqnValMinusSigma);
								double diffCMinus = System.Math.Abs(rqc - rqcValMinusSigma);

								double standardDeviationRQN = System.Math.Pow(diffNPlus * diffNMinus, 0.5);
								double standardDeviationRQC = System.Math.Pow(diffCPlus * diffCMinus, 0.5);

								// The set for this basis is created on the first write and reused
								// afterwards.
								if (NormalizerStandardDeviationValues[fluoroTerm] != null)
									{
									if (NormalizerStandardDeviationValues[fluoroTerm].ContainsKey(resultBasis))
										{
										NormalizerStandardDeviationValues[fluoroTerm][resultBasis][plateIndex, wellIndex, pathIndex] =
											standardDeviationRQN;
										}
									else
										{
										PlateDataSet<double> plateDataSet = new PlateDataSet<double>();
										plateDataSet[plateIndex, wellIndex, pathIndex] = standardDeviationRQN;
										NormalizerStandardDeviationValues[fluoroTerm].Add(resultBasis, plateDataSet);
										}
									}
								if (CalibratorStandardDeviationValues[fluoroTerm] != null)
									{
									if (CalibratorStandardDeviationValues[fluoroTerm].ContainsKey(resultBasis))
										{
										CalibratorStandardDeviationValues[fluoroTerm][resultBasis][plateIndex, wellIndex, pathIndex] =
											standardDeviationRQC;
										}
									else
										{
										PlateDataSet<double> plateDataSet = new PlateDataSet<double>();
										plateDataSet[plateIndex, wellIndex, pathIndex] = standardDeviationRQC;
										CalibratorStandardDeviationValues[fluoroTerm].Add(resultBasis, plateDataSet);
										}
									}
								}
							}
						}
					}
				}
			}

		/// <summary>
		/// Computes the CV in percent for the paths of each selected well: the SD divided by the
		/// RQCCtAverage value, times 100. Example: SD 0.447 and RQN 2.0 give 22.35. A null result,
		/// a zero value or a missing SD set for the basis gives 0.
		/// </summary>
		private void ComputeRelativeQuantityCvValues(AnalysisMode resultBasis)
			{
			foreach (AnalysisTerm fluoroTerm in AnalysisTermSettings.ThresholdTermsCollection)
				{
				for (int plateIndex = 0; plateIndex < m_multiplateModel.PlateCount; plateIndex++)
					{
					if (!m_multiplateModel.IsPlateFiltered(plateIndex))
						{
						Agilent.AriaMx.ModelNew.PlateSetup.IPlateSetupScreenModel plateSetupScreenModel =
							m_multiplateModel[plateIndex].PlateSetupScreenModel;
						Agilent.AriaMx.ModelNew.PlateSetup.IPlateProtocolModel plateProtocol = plateSetupScreenModel.PlateProtocol;

						for (int wellIndex = 0; wellIndex < plateProtocol.WellCount; wellIndex++)
							{
							if (plateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex))
								{
								for (int pathIndex = 0; pathIndex < plateProtocol.OpticalPathCount; pathIndex++)
									{
									string dyeName = GetDyeName(plateIndex, wellIndex, pathIndex);
									m_wellPathParam.SetParams(plateIndex, wellIndex, pathIndex);
									m_dyeWellPathParam.SetParams(dyeName, wellIndex, pathIndex);
									var res = GetResultValue(fluoroTerm, ResultType.RQCCtAverage, resultBasis, plateIndex, wellIndex, pathIndex);
									double rqn = res == null ? 0 : res.RQN;
									double rqc = res == null ? 0 : res.RQC;
									double normalizerStanDev = NormalizerStandardDeviationValues[fluoroTerm].ContainsKey(resultBasis)
																   ? NormalizerStandardDeviationValues[fluoroTerm][resultBasis][plateIndex, wellIndex, pathIndex]
																   : 0;
									double calibratorStandDev = CalibratorStandardDeviationValues[fluoroTerm].ContainsKey(resultBasis)
																   ? CalibratorStandardDeviationValues[fluoroTerm][resultBasis][plateIndex, wellIndex, pathIndex]
																   : 0;
									double normalizerCV = (rqn != 0) ? (normalizerStanDev / rqn) * 100.0 : 0;
									double calibratorCV = (rqc != 0) ? (calibratorStandDev / rqc) * 100.0 : 0;
									if (NormalizerCVValues[fluoroTerm].ContainsKey(resultBasis))
										{
										NormalizerCVValues[fluoroTerm][resultBasis][plateIndex, wellIndex, pathIndex] = normalizerCV;
										}
									else
										{
										PlateDataSet<double> plateDataSet = new PlateDataSet<double>();
										plateDataSet[plateIndex, wellIndex, pathIndex] = normalizerCV;
										NormalizerCVValues[fluoroTerm].Add(resultBasis, plateDataSet);
										}
									if (CalibratorCVValues[fluoroTerm].ContainsKey(resultBasis))
										{
										CalibratorCVValues[fluoroTerm][resultBasis][plateIndex, wellIndex, pathIndex] = calibratorCV;
										}
									else
										{
										PlateDataSet<double> plateDataSet = new PlateDataSet<double>();
										plateDataSet[plateIndex, wellIndex, pathIndex] = calibratorCV;
										CalibratorCVValues[fluoroTerm].Add(resultBasis, plateDataSet);
										}
									}
								}
							}
						}
					}
				}
			} 

		/// <summary>
		/// The well basis reads the position directly. The dye basis goes through the position's
		/// dye name and returns null when the dye, the result type or the dye's set is missing.
		/// </summary>
		private RQData GetResultValue(AnalysisTerm fluoroType, ResultType resultType, AnalysisMode resultBasis, int plateIndex, int wellIndex, int pathIndex)
			{
			RQData resultValue=null;
			if (resultBasis == AnalysisMode.Well)
				{
				resultValue = RelativeQuantityResults[fluoroType][resultType][plateIndex, wellIndex, pathIndex];
				}
			else
				{
				string dyeName = GetDyeName(plateIndex, wellIndex, pathIndex);
				if (dyeName != null &&
				    RelativeQuantityResultsForDye[fluoroType].ContainsKey(resultType) &&
				    RelativeQuantityResultsForDye[fluoroType][resultType].ContainsKey(dyeName))
					{
					resultValue = RelativeQuantityResultsForDye[fluoroType][resultType][dyeName][plateIndex, wellIndex, pathIndex];
					}
				}
			return resultValue;
			}

	
		/// <summary>
		/// Geometric mean of the positive values only; zeros, negatives and NaN are skipped.
		/// Example: [2, 0, 8] multiplies 2 and 8 to 16 and takes the square root, giving 4. With no
		/// positive value, the count stays 0 and the exponent becomes 1.0/0.
		/// </summary>
		public double GeometricMeanForAllNormalizers(List<double> allNormalizerValues)
			{
			double geometricMean = 1;
			int numNormalizersCounted = 0;
			for (int index = 0; index < allNormalizerValues.Count; index++)
				{
				if (allNormalizerValues[index] > 0.0)
					{
					geometricMean = geometricMean * allNormalizerValues[index];
					numNormalizersCounted++;
					}
				}
			return System.Math.Pow(geometricMean, (1.0/numNormalizersCounted));
			}
		  
		/// <summary>
		/// Collects the normalizers for the well: first those in the same well, then those in wells
		/// with the same name (or calibrator wells), and in dye mode those on the other plates.
		/// </summary>
		/// <param name="plateIndex"></param>
		/// <param name="wellIndex"></param>
		/// <param name="fluoroType"></param>
		/// <param name="resultBasis"></param>
		/// <param name="isCalibrator"></param>
		/// <returns></returns>
		public List<NormalizerInfo> GetNormalizerCtValue(int plateIndex, int wellIndex, AnalysisTerm fluoroType, AnalysisMode resultBasis, bool isCalibrator)
		{
			// Collection stops as soon as five entries exist; the entries gathered so far are
			// averaged and returned.
			int numDyesToBeAveraged = 5;
			// Per dye name, how many Cts were folded into that dye's entries;
			// GetAveragedNormalizersValue divides by it.
			Dictionary<string, int> normalizerDyesCount = new Dictionary<string, int>();
			// Per dye name, the stage where the dye was first found: SAMEWELL, ASSOCIATIONGROUP or
			// WELLNAMEGROUP. A later stage folds more Cts only into a dye first found in that same
			// stage, so a dye already taken from the well itself is not mixed with other wells.
			Dictionary<string, string> normalizerGroupingBasis = new Dictionary<string, string>();

			List<NormalizerInfo> normalizerDyeInfoList = new List<NormalizerInfo>();
			var plateProtocolModel = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			var plateSetupModel = m_multiplateModel[plateIndex].PlateSetupScreenModel;

			// Stage one: the normalizer paths of the well itself, each becoming its own entry.
			if (plateProtocolModel[wellIndex].HasNormalizingProbe && plateSetupModel.ShallowPlateSelection.IsSelected(wellIndex))
				{
				for (int dyeIndex = 0; dyeIndex < plateProtocolModel.OpticalPathCount; dyeIndex++)
					{
					if (plateProtocolModel[wellIndex].IsNormalizingProbe(dyeIndex))
						{
						NormalizerInfo normalizerInfo = new NormalizerInfo();
						
						normalizerInfo.PlateIndex = plateIndex;
						normalizerInfo.PathIndex = dyeIndex;
						normalizerInfo.WellIndex = wellIndex;
					
						normalizerInfo.DyeName = plateProtocolModel[wellIndex].NormalizerDyes[dyeIndex];
						normalizerInfo.Efficiency = GetEfficiency(plateIndex, plateProtocolModel[wellIndex].NormalizerDyes[dyeIndex], resultBasis, fluoroType);
						// For calibrator lookups, the Ct is the averaged calibrator Ct found for
						// this normalizer dye; a NaN skips the path.
						if (isCalibrator)
							{
							double CalibratorCt = GetNormalizerCalibratorAvgCtValue(fluoroType, normalizerInfo);
							if (double.IsNaN(CalibratorCt))
								continue;
							normalizerInfo.CtValue += CalibratorCt;
							}
						else
							{
							// Otherwise the Ct comes from the current pass's normalizer store; NaN
							// positions are skipped and are not counted.
							if (double.IsNaN(m_normalizerCtValues[fluoroType][plateIndex, wellIndex, dyeIndex]))
								{
								continue;
								}
							normalizerInfo.CtValue += m_normalizerCtValues[fluoroType][plateIndex, wellIndex, dyeIndex];
							}
						normalizerDyeInfoList.Add(normalizerInfo);
						if (!normalizerDyesCount.ContainsKey(normalizerInfo.DyeName))
							{
							normalizerDyesCount.Add(normalizerInfo.DyeName, 1);
							}
						else
							{
							normalizerDyesCount[normalizerInfo.DyeName] = normalizerDyesCount[normalizerInfo.DyeName] + 1;
							}
						if (!normalizerGroupingBasis.ContainsKey(normalizerInfo.DyeName))
							{
							normalizerGroupingBasis.Add(normalizerInfo.DyeName, "SAMEWELL");
							}

						if (normalizerDyeInfoList.Count >= numDyesToBeAveraged)
							{
							return GetAveragedNormalizersValue(normalizerDyeInfoList, normalizerDyesCount, isCalibrator);
							}
						}
					}
				}
			// Stage two needs a well name; without one, only the well's own normalizers are used.
			string wellName = plateProtocolModel[wellIndex].WellName;
			
			if (!string.IsNullOrEmpty(wellName))
				{
				// Scans the selected wells with normalizers on the same plate. Gene lookups take
				// those sharing the well name, including the well itself, whose dyes were already
				// taken in stage one; calibrator lookups take every calibrator well.
				for (int wellIdx = 0; wellIdx < plateProtocolModel.WellCount; wellIdx++)
					{
					if (plateProtocolModel[wellIdx].WellType != null &&
					    plateSetupModel.ShallowPlateSelection.IsSelected(wellIdx) &&
					    plateProtocolModel[wellIdx].HasNormalizingProbe)
						{
						if ((!isCalibrator && plateProtocolModel[wellIdx].WellName == wellName) ||
						    (isCalibrator && plateProtocolModel[wellIdx].WellType.Equals(QpcrWellType.CALIBRATOR)))
							{
							for (int pathIndex = 0; pathIndex < plateProtocolModel.OpticalPathCount; pathIndex++)
								{
								if (plateProtocolModel[wellIdx].IsNormalizingProbe(pathIndex))
									{
									NormalizerInfo normalizerInfo=null;
									string normalizerDye = plateProtocolModel[wellIdx].NormalizerDyes[pathIndex];
									if (normalizerDyesCount.ContainsKey(normalizerDye))
										{
										// A dye first found in stage two keeps a single entry.
										// Each further well overwrites the entry's position, adds
										// its Ct and raises the count, so the averaging step
										// yields the mean. Example: wells 5 and 9 share the name
										// and carry dye X with Cts 18 and 20. Assuming a new entry
										// starts at Ct 0, the entry ends at well 9 with Ct 38 and
										// count 2, giving 19.
										if (normalizerGroupingBasis[normalizerDye] == "ASSOCIATIONGROUP")
											{
											normalizerInfo = normalizerDyeInfoList.First(normalizerDyeInfo => normalizerDyeInfo.DyeName == normalizerDye);
											normalizerInfo.PlateIndex = plateIndex;
											normalizerInfo.PathIndex = pathIndex;
											normalizerInfo.WellIndex = wellIdx;
											normalizerInfo.DyeName = normalizerDye;
											normalizerInfo.Efficiency = GetEfficiency(plateIndex, normalizerDye, resultBasis,fluoroType);

											if (isCalibrator)
												{
												double CalibratorCt = GetNormalizerCalibratorAvgCtValue(fluoroType, normalizerInfo);
												if (double.IsNaN(CalibratorCt))
													continue;
												// For calibrator lookups the Ct is replaced rather
												// than summed, and GetAveragedNormalizersValue
												// leaves calibrator entries undivided.
												normalizerInfo.CtValue = CalibratorCt;
												}
											else
												{
												if (double.IsNaN(m_normalizerCtValues[fluoroType][plateIndex, wellIdx, pathIndex]))
													{
													continue;
													}
												normalizerInfo.CtValue += m_normalizerCtValues[fluoroType][plateIndex, wellIdx, pathIndex];
												}
											normalizerDyesCount[normalizerDye] = normalizerDyesCount[normalizerDye] + 1;
											}
										}
									else
										{
										// First sighting of this dye: a new entry tagged
										// ASSOCIATIONGROUP.
										normalizerInfo = new NormalizerInfo();
										normalizerInfo.PlateIndex = plateIndex;
										normalizerInfo.PathIndex = pathIndex;
										normalizerInfo.WellIndex = wellIdx;
										normalizerInfo.DyeName = normalizerDye;
										normalizerInfo.Efficiency = GetEfficiency(plateIndex, normalizerDye, resultBasis,fluoroType);

										if (isCalibrator)
											{
											double CalibratorCt = GetNormalizerCalibratorAvgCtValue(fluoroType, normalizerInfo);
											if (double.IsNaN(CalibratorCt))
												continue;
											normalizerInfo.CtValue = CalibratorCt;
											}
										else
											{
											if (double.IsNaN(m_normalizerCtValues[fluoroType][plateIndex, wellIdx, pathIndex]))
												{
												continue;
												}
											normalizerInfo.CtValue += m_normalizerCtValues[fluoroType][plateIndex, wellIdx, pathIndex];
											}
										if (!normalizerDyesCount.ContainsKey(normalizerDye))
											{
											normalizerDyesCount.Add(normalizerDye, 1);
											}
										else
											{
											normalizerDyesCount[normalizerDye] = normalizerDyesCount[normalizerDye] + 1;
											}
										if(!normalizerGroupingBasis.ContainsKey(normalizerInfo.DyeName))
											{
											normalizerGroupingBasis.Add(normalizerInfo.DyeName, "ASSOCIATIONGROUP");
											}
										normalizerDyeInfoList.Add(normalizerInfo);
										if (normalizerDyeInfoList.Count >= numDyesToBeAveraged)
											{
											return GetAveragedNormalizersValue(normalizerDyeInfoList, normalizerDyesCount, isCalibrator);
											}
										}
									}
								}
							}
						}
					}
				//if any of  the normalizer is from another plate
				if (resultBasis == AnalysisMode.Dye)
					{
					// Stage three, dye basis only and still inside the well-name check: the same
					// search over the other unfiltered plates, tagging new dyes WELLNAMEGROUP. A
					// dye found in an earlier stage is not extended here.
					for (int platesIndx = 0; platesIndx < m_multiplateModel.PlateCount; platesIndx++)
						{
						if (m_multiplateModel.IsPlateFiltered(platesIndx) || platesIndx == plateIndex)
							{

							continue;
							}
						// The plate variables now point at the other plate; they are not used for
						// the original plate after this.
						plateProtocolModel = m_multiplateModel[platesIndx].PlateSetupScreenModel.PlateProtocol;
						plateSetupModel = m_multiplateModel[platesIndx].PlateSetupScreenModel;
						for (int wellIdx = 0; wellIdx < plateProtocolModel.WellCount; wellIdx++)
							{
							if (plateProtocolModel[wellIdx].WellType != null &&
								plateSetupModel.ShallowPlateSelection.IsSelected(wellIdx) &&
								plateProtocolModel[wellIdx].HasNormalizingProbe)
								{
								if ((!isCalibrator && plateProtocolModel[wellIdx].WellName == wellName) ||
									(isCalibrator && plateProtocolModel[wellIdx].WellType.Equals(QpcrWellType.CALIBRATOR)))
									{
									for (int pathIndex = 0; pathIndex < plateProtocolModel.OpticalPathCount; pathIndex++)
										{
										if (plateProtocolModel[wellIdx].IsNormalizingProbe(pathIndex))
											{
											NormalizerInfo normalizerInfo = null;
											string normalizerDye = plateProtocolModel[wellIdx].NormalizerDyes[pathIndex];
											if (normalizerDyesCount.ContainsKey(normalizerDye))
												{
													if (normalizerGroupingBasis[normalizerDye] == "WELLNAMEGROUP")
														{
														normalizerInfo = normalizerDyeInfoList.First(normalizerDyeInfo => normalizerDyeInfo.DyeName == normalizerDye);
														normalizerInfo.PlateIndex = platesIndx;
														normalizerInfo.PathIndex = pathIndex;
														normalizerInfo.WellIndex = wellIdx;
														normalizerInfo.DyeName = normalizerDye;
														normalizerInfo.Efficiency = GetEfficiency(platesIndx, normalizerDye, resultBasis, fluoroType);

														if (isCalibrator)
															{
															double CalibratorCt = GetNormalizerCalibratorAvgCtValue(fluoroType, normalizerInfo);
															if (double.IsNaN(CalibratorCt))
																continue;
															normalizerInfo.CtValue = CalibratorCt;
															}
														else
															{
															if (double.IsNaN(m_normalizerCtValues[fluoroType][platesIndx, wellIdx, pathIndex]))
																{
																continue;
																}
															normalizerInfo.CtValue += m_normalizerCtValues[fluoroType][platesIndx, wellIdx, pathIndex];
															}
														normalizerDyesCount[normalizerDye] = normalizerDyesCount[normalizerDye] + 1;
														}

												}
											else
												{
												normalizerInfo = new NormalizerInfo();
												normalizerInfo.PlateIndex = platesIndx;
												normalizerInfo.PathIndex = pathIndex;
												normalizerInfo.WellIndex = wellIdx;
												normalizerInfo.DyeName = normalizerDye;
												normalizerInfo.Efficiency = GetEfficiency(platesIndx, normalizerDye, resultBasis,fluoroType);
												if (isCalibrator)
													{
													double CalibratorCt = GetNormalizerCalibratorAvgCtValue(fluoroType, normalizerInfo);
													if (double.IsNaN(CalibratorCt))
														continue;
													normalizerInfo.CtValue = CalibratorCt;
													}
												else
													{
													if (double.IsNaN(m_normalizerCtValues[fluoroType][platesIndx, wellIdx, pathIndex]))
														{
														continue;
														}
													normalizerInfo.CtValue += m_normalizerCtValues[fluoroType][platesIndx, wellIdx, pathIndex];
													}
												if (!normalizerDyesCount.ContainsKey(normalizerDye))
													{
													normalizerDyesCount.Add(normalizerDye, 1);
													}
												else
													{
													normalizerDyesCount[normalizerDye] = normalizerDyesCount[normalizerDye] + 1;
													}
													if (!normalizerGroupingBasis.ContainsKey(normalizerInfo.DyeName))
													{
													normalizerGroupingBasis.Add(normalizerInfo.DyeName, "WELLNAMEGROUP");
													}
												normalizerDyeInfoList.Add(normalizerInfo);
												if (normalizerDyeInfoList.Count >= numDyesToBeAveraged)
													{
													return GetAveragedNormalizersValue(normalizerDyeInfoList, normalizerDyesCount, isCalibrator);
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

			// Reached when fewer than five entries were found; when no normalizer qualifies, an
			// empty list is returned.
			return GetAveragedNormalizersValue(normalizerDyeInfoList, normalizerDyesCount, isCalibrator);
			}

		/// <summary>
		/// For gene lookups, turns summed Cts into means by dividing each entry in place by its
		/// dye's count; for calibrator lookups, the list is returned unchanged.
		/// </summary>
		private List<NormalizerInfo> GetAveragedNormalizersValue(List<NormalizerInfo> normalizerDyeInfoList, Dictionary<string, int> normalizersWithSameDyeCount, bool isCalibrator)
		{
			if (!isCalibrator)
			{
				for (int idx = 0; idx < normalizerDyeInfoList.Count; idx++)
				{
					int totalNormalizers = normalizersWithSameDyeCount[normalizerDyeInfoList[idx].DyeName];
					normalizerDyeInfoList[idx].CtValue = normalizerDyeInfoList[idx].CtValue / totalNormalizers;
				}
			}
			return normalizerDyeInfoList;
		}


		/// <summary>
	  /// Gets the ct value of the requested result type.
	  /// </summary>
	  /// <param name="plateIndex">Index of the plate.</param>
	  /// <param name="wellIndex">Index of the well.</param>
	  /// <param name="dyeIndex">Index of the dye.</param>
	  /// <param name="fluoroType"></param>
	  /// <param name="resultType">Type of the result.</param>
	  /// <returns></returns>
	  private double GetCtValue(int plateIndex, int wellIndex, int dyeIndex, AnalysisTerm fluoroType, ResultType resultType)
			{
			try
				{
			double result = 0;
			// Maps each pass's result type to its Ct store; a result type not listed here yields a
			// Ct of 0.
			switch (resultType)
				{
				case ResultType.RQC:
					result = m_thresholdResult.ThresholdCycleResults[fluoroType][plateIndex, wellIndex, dyeIndex];
						break;
				case ResultType.RQCCtAverage:
						result = CtAverageValues[fluoroType][plateIndex, wellIndex, dyeIndex];
						break;
				case ResultType.RQCAvgPlusStandardDeviation:
						result = m_ctAveragePlusSigmaValues[fluoroType][plateIndex, wellIndex, dyeIndex];
						break;
				case ResultType.RQCAvgMinusStandardDeviation:
						result = m_ctAverageMinusSigmaValues[fluoroType][plateIndex, wellIndex, dyeIndex];
						break;
				}
		return result;
		}
			catch
				{
				throw;
				}
			}
		

		/// <summary>
		/// Calibrator side of RQNC for a gene position. Each selected calibrator well on the gene's
		/// plate that carries the gene's dye on the same path gives one RQ, and the smallest is
		/// returned. Example: two such wells giving 0.8 and 1.2 return 0.8. With no matching well,
		/// the result is NaN.
		/// </summary>
		internal double ComputeRQNForCalibrator(AnalysisTerm fluoroTerm, int GOIPlateIndex, int GOIWellIndex, int GOIPathIndex, AnalysisMode resultBasis, bool searchNormalizer)
			{
			double minRQ = double.MaxValue;
			double RQ = 0;
			bool normalizerIsThere = true;
			
			double normalizerCt = 0;
			double normalizerEfficiency = 1;
			List<NormalizerInfo> normalizerCtValue = null;
			// When searching, normalizers are looked up with isCalibrator true, which means
			// calibrator wells and averaged calibrator Cts.
			if(searchNormalizer)
				{
				normalizerCtValue = GetNormalizerCtValue(GOIPlateIndex, GOIWellIndex, fluoroTerm,resultBasis, true);
				}
			if (normalizerCtValue == null || normalizerCtValue.Count == 0)
				{
				normalizerIsThere = false;
				// Searched but none found gives a normalizer Ct of NaN; not searched gives 0,
				// matching the gene side's no-normalizer case.
				if (searchNormalizer)
					{
					normalizerCt = double.NaN;
					}
				else
					{
					normalizerCt = 0;
					}
				}
			var plateProtocolModel =m_multiplateModel[GOIPlateIndex].PlateSetupScreenModel.PlateProtocol;
			var plateSetupModel = m_multiplateModel[GOIPlateIndex].PlateSetupScreenModel;
			string GOIDyeName = plateProtocolModel[GOIWellIndex][GOIPathIndex].AssignedDyeName;
			for (int wellIndex = 0; wellIndex < plateProtocolModel.ElementCount; wellIndex++)
				{
				// Calibrator wells are matched by type abbreviation and must carry the gene's dye
				// on the gene's own path.
				if (plateProtocolModel[wellIndex].WellType != null &&
					plateProtocolModel[wellIndex].WellType.Abbreviation ==
					QpcrWellType.CALIBRATOR.Abbreviation
					&& plateSetupModel.ShallowPlateSelection[wellIndex] &&
					plateProtocolModel[wellIndex][GOIPathIndex].AssignedDyeName == GOIDyeName)
					{
					// The calibrator Ct is the averaged calibrator Ct at this calibrator well and
					// the gene's path, paired with the efficiency of the gene's dye.
					double calibratorCt = m_averageCalibratorCtValues[fluoroTerm][GOIPlateIndex, wellIndex, GOIPathIndex];
					double calibratorEfficiency = GetEfficiency(GOIPlateIndex, GOIDyeName, resultBasis,fluoroTerm);

					calibratorCt = calibratorCt + 1;
					if (normalizerIsThere)
						{
						List<double> normalizerDyeRQValues = new List<double>();
						for (int ctIndex = 0; ctIndex < normalizerCtValue.Count; ctIndex++)
							{
							normalizerDyeRQValues.Add(RelativeQuantityCalculator
							                          .ComputeRelativeQuantity(calibratorCt, calibratorEfficiency,
							                                                   normalizerCtValue[ctIndex].CtValue + 1,
							                                                   normalizerCtValue[ctIndex].Efficiency));
							}
						RQ = GeometricMeanForAllNormalizers(normalizerDyeRQValues);
						}
					else
						{
						//if normalizer is not present value assuming this is 0
						normalizerCt = normalizerIsThere ? normalizerCt + 1 : normalizerCt;
						// Here normalizerCt is 0 or NaN, as set above, and the efficiency is 1.
						RQ = RelativeQuantityCalculator.ComputeRelativeQuantity(calibratorCt, calibratorEfficiency,
							normalizerCt,
						                                                        normalizerEfficiency);
						}
					minRQ = System.Math.Min(minRQ,RQ);
					}
				}
			// MaxValue survives only when no calibrator well matched.
			if (minRQ == double.MaxValue)
				{
				return double.NaN;
				}
			return minRQ;
			}

		/// <summary>
		/// This function simply returns the calibrator average Ct value.
		/// If average calibrator value is not computed returns double.NAN
		/// </summary>
		/// <returns></returns>
		private double GetNormalizerCalibratorAvgCtValue(AnalysisTerm fluoroTerm, NormalizerInfo normalizerInfo)
		{
			// NaN tells callers to skip this normalizer.
			double calibratorAverageCtValue = double.NaN;
			var plateProtocolModel = m_multiplateModel[normalizerInfo.PlateIndex].PlateSetupScreenModel.PlateProtocol;
			var plateSetupModel = m_multiplateModel[normalizerInfo.PlateIndex].PlateSetupScreenModel;
			// The loop count comes from the normalizer dye indexes of the entry's own well. Each
			// count position is compared against NormalizerDyes of every selected calibrator well
			// on the entry's plate.
			int[] normalizerDyesIndexes = plateProtocolModel[normalizerInfo.WellIndex].NormalizerDyesIndexes.ToArray();

			for (int idx = 0; idx < normalizerDyesIndexes.Length; idx++)
				{
				for (int idx1 = 0; idx1 < plateProtocolModel.ElementCount; idx1++)
					{
					if (plateProtocolModel[idx1].WellType != null &&
					    plateProtocolModel[idx1].WellType.Abbreviation ==
					    QpcrWellType.CALIBRATOR.Abbreviation
					    && plateSetupModel.ShallowPlateSelection[idx1] &&
					    plateProtocolModel[idx1].NormalizerDyes[idx] == normalizerInfo.DyeName)
						{
						// The first matching calibrator well wins; its averaged Ct is read at the
						// entry's path index.
						return m_averageCalibratorCtValues[fluoroTerm][normalizerInfo.PlateIndex, idx1, normalizerInfo.PathIndex];
						}
					}
				}
			return calibratorAverageCtValue;
			}
		/// <summary>
		/// Gets the efficiency of the GOI or normalizer dye for the plate:
		/// 1 when the analysis criteria use actual concentrations, otherwise the
		/// dye's amplification efficiency from the analysis criteria.
		/// Returns 0 when no efficiency is defined for the dye.
		/// </summary>
		/// <param name="dyeName">Name of the dye.</param>
		/// <returns>Efficiency</returns>
		internal double GetEfficiency(int plateIndex, string dyeName, AnalysisMode analysisMode, AnalysisTerm analysisTerm)
			{
			double efficiency = 0;
			if (dyeName != null)
				{
				Dictionary<string, DyeAmplificationEfficiency> dyeAmplificationEfficiency = 
					m_multiplateModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.DyeEfficiencies;
					

				if (dyeAmplificationEfficiency != null && dyeName != null && dyeAmplificationEfficiency.ContainsKey(dyeName))
					{
						// The concentration mode is checked only for dyes that have an entry, so a
						// dye missing from DyeEfficiencies gets 0 even in ActualConcentration
						// mode.
						efficiency = m_multiplateModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.RQAnalysisMode ==
							RQAnalysisMode.ActualConcentration
										 ? 1
										 : dyeAmplificationEfficiency[dyeName].Efficiency;
					
					}
				}
			return efficiency;
			}



		/// <summary>
		/// Computes the average calibrator Ct for each plateIndex/well/target combination
		/// </summary>
		private void ComputeAverageCt()
		{
			// Per term, averaged calibrator Cts are built in four overlapping groupings, with
			// later ones overwriting earlier cells. The groupings are: named unreplicated
			// calibrator wells together (gene and normalizer paths); unnamed replicate groups
			// (both); replicate groups including named wells (gene paths only); and name groups
			// (normalizer paths only). So a named replicate well ends with its replicate's gene Ct
			// and its name group's normalizer Ct.
			foreach (AnalysisTerm ftype in AnalysisTermSettings.ThresholdTermsCollection)
			{
				// One set per term, seeded with raw Cts so that every non-calibrator position, and
				// each unnamed unreplicated calibrator, still has a value to read.
				var ct = new PlateDataSet<double>();
				for (int plateIndex = 0; plateIndex < m_multiplateModel.PlateCount; plateIndex++)
				{
					if (!m_multiplateModel.IsPlateFiltered(plateIndex))
					{
						var plateProtocolModel = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
						for (int wellIndex = 0; wellIndex < plateProtocolModel.WellCount; wellIndex++)
						{
							for (int pathIndex = 0; pathIndex < plateProtocolModel.OpticalPathCount; pathIndex++)
							{
								ct[plateIndex, wellIndex, pathIndex] = m_thresholdResult.ThresholdCycleResults[ftype][plateIndex, wellIndex,
																												  pathIndex];
							}
						}
					}
				}
				// Second loop: each grouping helper picks only selected calibrator wells of this
				// plate.
				for (int plateIndex = 0; plateIndex < m_multiplateModel.PlateCount; plateIndex++)
				{
					if (!m_multiplateModel.IsPlateFiltered(plateIndex))
					{
						List<int> caliWellList = GetCalibratorWellsWithoutReplicatesAndWellNames(plateIndex);

						ComputeAverageCtForWells(ftype, plateIndex, caliWellList, ct, true, true);
						Dictionary<int, List<int>> replicateWellslist = GetCalibratorReplicateWells(plateIndex, false);
						foreach (int replicateIndex in replicateWellslist.Keys)
						{
							ComputeAverageCtForWells(ftype, plateIndex, replicateWellslist[replicateIndex], ct, true, true);
						}

						Dictionary<int, List<int>> replicateWellslist2 = GetCalibratorReplicateWells(plateIndex, true);
						foreach (int replicateIndex in replicateWellslist2.Keys)
						{
							ComputeAverageCtForWells(ftype, plateIndex, replicateWellslist2[replicateIndex], ct, true, false);
						}

						Dictionary<string, List<int>> wellListGroupedByName = GetNamedCalibratorWells(plateIndex);
						foreach (string wellName in wellListGroupedByName.Keys)
						{
							ComputeAverageCtForWells(ftype, plateIndex, wellListGroupedByName[wellName], ct, false, true);
						}
						// Assigned once per plate, but always the same set, so every plate ends up
						// in it.
						m_averageCalibratorCtValues[ftype] = ct;
					}
				}

			}
		}
		
		/// <summary>
		/// Groups the wells' paths by dye, averages each group's curves into one Ct and writes that
		/// Ct to every well of the group. Gene paths are grouped by path index; normalizer paths by
		/// path index and dye name. Example: calibrator wells 3 and 7 with a gene dye on path 1
		/// both receive the Ct of their averaged path-1 curves.
		/// </summary>
		private void ComputeAverageCtForWells(AnalysisTerm fluoroType, int plateIndex, List<int> wells, PlateDataSet<double> outputAvgValues, bool avgGOI, bool avgNorm)
		{
			PlateDataSet<double> ic = m_thresholdResult.ThresholdCycleResults[fluoroType];

			Agilent.AriaMx.ModelNew.PlateSetup.IPlateProtocolModel plate =
				m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;

			Dictionary<int, List<int>> avgGOIWellsCollection = null;
			Dictionary<int, Dictionary<string, List<int>>> avgNormWellsCollection = null;

			var assignedDyeNames = plate.GetUniqueAssignedDyeNames();
			foreach (var dyeName in assignedDyeNames)
			{
				foreach (var well in wells)
				{
					// GetDyeIndex returns the path carrying this dye in the well, or -1 when the
					// well lacks the dye.
					var dyeIndex = GetDyeIndex(plateIndex, well, dyeName);
					if (dyeIndex != -1)
					{
						if (avgGOI && IsGOIDye(plateIndex, well, dyeIndex))
						{
							if (avgGOIWellsCollection == null)
							{
								avgGOIWellsCollection = new Dictionary<int, List<int>>();
							}

							List<int> wellsUnderAveraging = null;
							if (avgGOIWellsCollection.ContainsKey(dyeIndex))
							{
								wellsUnderAveraging = avgGOIWellsCollection[dyeIndex];
							}
							else
							{
								wellsUnderAveraging = new List<int>();
								avgGOIWellsCollection.Add(dyeIndex, wellsUnderAveraging);
							}
							wellsUnderAveraging.Add(well);
						}
					}
					if (dyeIndex != -1)
					{
						if (avgNorm && IsNormalizerDye(plateIndex, well, dyeIndex))
						{
							if (avgNormWellsCollection == null)
							{
								avgNormWellsCollection = new Dictionary<int, Dictionary<string, List<int>>>();
							}

							List<int> wellsUnderAveraging = null;
							if (avgNormWellsCollection.ContainsKey(dyeIndex))
							{
								if (avgNormWellsCollection[dyeIndex].ContainsKey(dyeName))
								{
									wellsUnderAveraging = avgNormWellsCollection[dyeIndex][dyeName];
								}
								else
								{
									wellsUnderAveraging = new List<int>();
									avgNormWellsCollection[dyeIndex].Add(dyeName, wellsUnderAveraging);
								}
							}
							else
							{
								wellsUnderAveraging = new List<int>();
								avgNormWellsCollection.Add(dyeIndex, new Dictionary<string, List<int>>());
								avgNormWellsCollection[dyeIndex].Add(dyeName, wellsUnderAveraging);
							}
							wellsUnderAveraging.Add(well);
						}
					}
				}
			}
			double avgCtValue = 0;

			if (avgGOIWellsCollection != null)
			{
				foreach (var dyeIndex in avgGOIWellsCollection.Keys)
				{
					avgCtValue = ComputeCtAverageFromFlouroscenceValues(fluoroType, plateIndex, avgGOIWellsCollection[dyeIndex], dyeIndex);
					foreach (var well in avgGOIWellsCollection[dyeIndex])
					{
						outputAvgValues[plateIndex, well, dyeIndex] = avgCtValue;
					}
				}
			}

			if (avgNormWellsCollection != null)
			{

				// Indexed walk over the dictionary; both ElementAt calls use the same position,
				// and Dictionary keeps Keys and Values in matching order, so each key stays paired
				// with its inner dictionary.
				for (int dyeIndexCounter = 0; dyeIndexCounter < avgNormWellsCollection.Keys.Count; dyeIndexCounter++)
				{
					int dyeIndex = avgNormWellsCollection.Keys.ElementAt(dyeIndexCounter);
					var dses = avgNormWellsCollection.Values.ElementAt(dyeIndexCounter);
					{
						for (int dyeNameCounter = 0; dyeNameCounter < dses.Count; dyeNameCounter++)
							{
							var dyeName = dses.ElementAt(dyeNameCounter).Key;
							var wellIndexes = dses.ElementAt(dyeNameCounter).Value;

							avgCtValue = ComputeCtAverageFromFlouroscenceValues(fluoroType, plateIndex, wellIndexes, dyeIndex);
							foreach (var well in wellIndexes)
							{
								outputAvgValues[plateIndex, well, dyeIndex] = avgCtValue;
							}
						}
					}
				}
			
			}
		}

		/// <summary>
		/// Averages the given wells' curves on one path and computes a single Ct from the average.
		/// It uses the threshold of the first well's dye and the earliest baseline end cycle among
		/// the wells; for example, end cycles 3, 5 and 4 give 3. When the term has no threshold, or
		/// the threshold is NaN, the result is 0, not NaN.
		/// </summary>
		private double ComputeCtAverageFromFlouroscenceValues(AnalysisTerm fluoroType, int plateIndex, List<int> wells, int pathIndex)
		{
			int minUpToCycle = Int32.MaxValue;
			int UpToCycle = 0;
			WellAnalysisResultDataCollection FLrawAnalysisResult = null;
			// dR and dRn map to their curve collections; any other term leaves the collection
			// null.
			switch (fluoroType)
				{
				case AnalysisTerm.dR:
					FLrawAnalysisResult = m_wellResult.DRValues;
					break;
				case AnalysisTerm.dRn:
					FLrawAnalysisResult = m_wellResult.DRnValues;
					break;
				}

			IDoubleVector[] avgWellsFluorescenceValues = new DoubleVector[wells.Count];
			IDoubleVector average = new DoubleVector();
			for (int idx = 0; idx < avgWellsFluorescenceValues.Length; idx++)
				{
				avgWellsFluorescenceValues[idx] = new DoubleVector();
				}

			int currIdx = 0;
			foreach (int well in wells)
				{
					WellAnalysisResultData result = FLrawAnalysisResult[plateIndex, well, pathIndex];
					IDataDoubleVector wellData = result != null ? result.Data : null;
					// Wells without data leave their slot empty; the filled slots are packed from
					// the front because currIdx advances only when data is present.
					if(wellData!= null)
					{
					((DoubleVector)avgWellsFluorescenceValues[currIdx]).Data.AddRange(((IDoubleVector)wellData).Data);
					currIdx = currIdx + 1;
				}
				// The baseline end cycle is read for every well, whether or not it has data.
				UpToCycle = 
					m_multiplateModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData[well][pathIndex].
						EndCycle;
				minUpToCycle = System.Math.Min(minUpToCycle, UpToCycle);
				}
			// The group's curves are averaged into one vector before the Ct is computed from it.
			IDoubleVectorOps.CalculateAverage(avgWellsFluorescenceValues, average);
			var plateProtocolModel = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			// wells is never empty here, because ComputeAverageCtForWells creates a list only when it
			// adds a well to it.
			string dyeName = plateProtocolModel[wells[0]][pathIndex].AssignedDyeName;
			double threshold = double.NaN;
			if (m_thresholdResult.ThresholdFluorescenceResults.ContainsKey(fluoroType))
			{
				threshold = m_thresholdResult.ThresholdFluorescenceResults[fluoroType][plateIndex, dyeName];
			}

			double avgCtValue = 0;
			if (!double.IsNaN(threshold))
				{
				avgCtValue = Agilent.AriaMx.Math.Qpcr.ThresholdCycleCalculator.ComputeCt(threshold,
				                                                                         average,
				                                                                         minUpToCycle);
				}
			return avgCtValue;
			}

		/// <summary>
		/// True when the path is marked as a normalizing probe in that well.
		/// </summary>
		private bool IsNormalizerDye(int plateIndex, int wellIndex, int pathIndex)
			{
			var plateProtocol = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			return plateProtocol[wellIndex].IsNormalizingProbe(pathIndex);
			}

		/// <summary>
		/// A gene path is any path that is neither the reference dye nor a normalizer.
		/// </summary>
		private bool IsGOIDye(int plateIndex, int wellIndex, int pathIndex)
			{
			var plateProtocol = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			return plateProtocol[wellIndex][pathIndex].AssignedDyeName != plateProtocol.ReferenceDye &&
			       !plateProtocol[wellIndex].IsNormalizingProbe(pathIndex);
			}

		/// <summary>
		/// Scans all paths without stopping, so when a dye sits on two paths, the later path is
		/// returned.
		/// </summary>
		private int GetDyeIndex(int plateIndex, int wellIndex, string dyeName)
			{
			int dyeIndex = -1;
			var plateProtocol = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			for (int pathIndex = 0; pathIndex < plateProtocol[wellIndex].ElementCount; pathIndex++)
				{
				if (plateProtocol[wellIndex][pathIndex].AssignedDyeName == dyeName)
					{
					dyeIndex = pathIndex;
					}
				}
			return dyeIndex;
			}

		/// <summary>
		/// May return null for a path with no assigned dye.
		/// </summary>
		private string GetDyeName(int plateIndex, int wellIndex, int dyeIndex)
			{
			var plateProtocol = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			return plateProtocol[wellIndex][dyeIndex].AssignedDyeName;
			}

		/// <summary>
		/// Per plate, filtered ones included: true as soon as any selected calibrator well has a
		/// normalizing path; both loops stop at the first hit.
		/// </summary>
		private void GetCalibratorNormalizersState()
		{
			IsCalibratorNormalizersExist.Clear();
			for (int platesIndx = 0; platesIndx < m_multiplateModel.PlateCount; platesIndx++)
			{
				IsCalibratorNormalizersExist.Add(platesIndx, false);
				var plateProtocolModel = m_multiplateModel[platesIndx].PlateSetupScreenModel.PlateProtocol;
				var plateSetupModel = m_multiplateModel[platesIndx].PlateSetupScreenModel;
				for (int wellIdx = 0; wellIdx < plateProtocolModel.WellCount; wellIdx++)
				{
					if (plateProtocolModel[wellIdx].WellType != null &&
						plateSetupModel.ShallowPlateSelection.IsSelected(wellIdx) &&
						plateProtocolModel[wellIdx].WellType.Abbreviation ==
						QpcrWellType.CALIBRATOR.Abbreviation)
					{
						for (int pathIndex = 0; pathIndex < plateProtocolModel.OpticalPathCount; pathIndex++)
						{
							if (plateProtocolModel[wellIdx].IsNormalizingProbe(pathIndex))
							{
								IsCalibratorNormalizersExist[platesIndx] = true;
								break;
							}
						}
						if (IsCalibratorNormalizersExist[platesIndx])
						{
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Selected calibrator wells that have a well name and no replicate (replicate index -1).
		/// </summary>
		private List<int> GetCalibratorWellsWithoutReplicatesAndWellNames(int plateIndex)
			{
			List<int> caliWellList = new List<int>();
			var plateProtocolModel = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			var plateSetupModel = m_multiplateModel[plateIndex].PlateSetupScreenModel;
			for (int wellIndex = 0; wellIndex < plateProtocolModel.WellCount; wellIndex++)
				{
				if (plateProtocolModel[wellIndex].WellType != null &&
				    plateSetupModel.ShallowPlateSelection.IsSelected(wellIndex) &&
				    plateProtocolModel[wellIndex].WellType.Abbreviation ==
				    QpcrWellType.CALIBRATOR.Abbreviation
				    && !string.IsNullOrEmpty(plateProtocolModel[wellIndex].WellName) &&
				    plateProtocolModel[wellIndex].ReplicateIndex == -1)
					{
					caliWellList.Add(wellIndex);
					}
				}
			return caliWellList;
			}

		/// <summary>
		/// Selected calibrator wells in a replicate (index other than -1), grouped by replicate
		/// index; when includeWellsWithNames is false, only unnamed wells are taken.
		/// </summary>
		private Dictionary<int, List<int>> GetCalibratorReplicateWells(int plateIndex, bool includeWellsWithNames)
			{
			Dictionary<int, List<int>> replicateWellListCollection = new Dictionary<int, List<int>>();
			var plateProtocolModel = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			for (int wellIndex = 0; wellIndex < plateProtocolModel.WellCount; wellIndex++)
				{
				if (plateProtocolModel[wellIndex].WellType != null &&
				    m_multiplateModel[plateIndex].PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex) &&
				    plateProtocolModel[wellIndex].WellType.Abbreviation ==
				    QpcrWellType.CALIBRATOR.Abbreviation)
					{
					int replicateIndex = plateProtocolModel[wellIndex].ReplicateIndex;
					if (replicateIndex != -1)
						{
						if (includeWellsWithNames || string.IsNullOrEmpty(plateProtocolModel[wellIndex].WellName))
							{
							List<int> wellListInReplicate = null;
							if (replicateWellListCollection.ContainsKey(replicateIndex))
								{
								wellListInReplicate = replicateWellListCollection[replicateIndex];
								}
							else
								{
								wellListInReplicate = new List<int>();
								replicateWellListCollection.Add(replicateIndex, wellListInReplicate);
								}
							wellListInReplicate.Add(wellIndex);
							}
						}
					}
				}
			return replicateWellListCollection;
			}

		/// <summary>
		/// Selected calibrator wells with a non-empty name, grouped by name.
		/// </summary>
		private Dictionary<string, List<int>> GetNamedCalibratorWells(int plateIndex)
			{
			Dictionary<string, List<int>> nameWellListCollection = new Dictionary<string, List<int>>();
			var plateProtocolModel = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			for (int wellIndex = 0; wellIndex < plateProtocolModel.WellCount; wellIndex++)
				{
				if (plateProtocolModel[wellIndex].WellType != null &&
				    m_multiplateModel[plateIndex].PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex) &&
				    plateProtocolModel[wellIndex].WellType.Abbreviation ==
				    QpcrWellType.CALIBRATOR.Abbreviation)
					{
					string wellName = plateProtocolModel[wellIndex].WellName;
					if (!string.IsNullOrEmpty(wellName))
						{
						List<int> wellList = null;
						if (nameWellListCollection.ContainsKey(wellName))
							{
							wellList = nameWellListCollection[wellName];
							}
						else
							{
							wellList = new List<int>();
							nameWellListCollection.Add(wellName, wellList);
							}
						wellList.Add(wellIndex);
						}
					}
				}
			return nameWellListCollection;
			}

		/// <summary>
		/// Like GetNamedCalibratorWells, but for selected wells of any type.
		/// </summary>
		private Dictionary<string, List<int>> GroupNamedWells(int plateIndex)
		{
			Dictionary<string, List<int>> nameWellListCollection = new Dictionary<string, List<int>>();
			var plateProtocolModel = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			for (int wellIndex = 0; wellIndex < plateProtocolModel.WellCount; wellIndex++)
			{
				if (plateProtocolModel[wellIndex].WellType != null &&
					m_multiplateModel[plateIndex].PlateSetupScreenModel.ShallowPlateSelection.IsSelected(wellIndex)
					)
				{
					string wellName = plateProtocolModel[wellIndex].WellName;
					if (!string.IsNullOrEmpty(wellName))
					{
						List<int> wellList = null;
						if (nameWellListCollection.ContainsKey(wellName))
						{
							wellList = nameWellListCollection[wellName];
						}
						else
						{
							wellList = new List<int>();
							nameWellListCollection.Add(wellName, wellList);
						}
						wellList.Add(wellIndex);
					}
				}
			}
			return nameWellListCollection;
		}

		/// <summary>
		/// Per replicate (excluding -1) and path: the mean and sample standard deviation of the Cts
		/// of selected wells on that path that have a non-reference dye and a non-NaN Ct. Keys take
		/// the form "replicate:path", such as "3:0", which the lookup in ComputeAnalysisResult
		/// rebuilds the same way.
		/// </summary>
		private Dictionary<string, StandardDeviationCtAverageInfo> ComputeCtAverageAndStdDeviation(AnalysisTerm fluoroType, int plateIndex)
		{
			Dictionary<string, StandardDeviationCtAverageInfo> wellReplicateAndAssociatedSigmaAndCTAverage = new Dictionary<string, StandardDeviationCtAverageInfo>();
			var plateProtocolModel = m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
			var plateSetupModel = m_multiplateModel[plateIndex].PlateSetupScreenModel;
			ReplicateInfo replicateNumberToWells = plateProtocolModel.GetReplicateInfo();

			foreach (int replicateIndex in replicateNumberToWells.ReplicateIndexes)
				{
					if (replicateIndex != -1)
				{
					for (int pathIndex = 0; pathIndex < plateProtocolModel.OpticalPathCount; pathIndex++)
						{
						StandardDeviationCtAverageInfo info = new StandardDeviationCtAverageInfo();
						IntegerVector wellsInReplicate = replicateNumberToWells[replicateIndex];
						IDoubleVector ctValues = new DoubleVector();
						foreach (int well in wellsInReplicate)
							{
							if (plateSetupModel.ShallowPlateSelection.IsSelected(well) &&
							    plateProtocolModel[well][pathIndex].AssignedDyeName != null
							    && plateProtocolModel[well][pathIndex].AssignedDyeName !=
							    plateProtocolModel.ReferenceDye &&
							    !double.IsNaN(m_thresholdResult.ThresholdCycleResults[fluoroType][plateIndex, well, pathIndex]))
								{
								ctValues.Add(m_thresholdResult.ThresholdCycleResults[fluoroType][plateIndex, well, pathIndex]);
								}
							}
						info.PlateIndex = plateIndex;
						info.DyeIndex = pathIndex;
						info.StdDeviation = IReadableDoubleVectorOps.GetSampleStandardDeviation(ctValues);
						info.CtAverage = IReadableDoubleVectorOps.GetMean(ctValues);
						// An entry is added for every path, even one where no Ct qualified.
						string key = replicateIndex + ":" + pathIndex;
						wellReplicateAndAssociatedSigmaAndCTAverage.Add(key, info);
						}
					}
				}
			return wellReplicateAndAssociatedSigmaAndCTAverage;
			}

		/// <summary>
		/// This fills per-replicate Ct values derived from fluorescence at the cycles around Ct.
		/// Only plates with UseReplicates and terms that have a threshold are covered. The dye is
		/// taken from the first selected well of each replicate.
		/// </summary>
		private void ComputeMPlusAndMMinusSigmaForAllReplicates()
			{
			// All three stores are cleared, so plates that no longer use replicates lose their
			// entries.
			m_meanCtValues.Clear();
			MeanMinusSigmaCtValues.Clear();
			MeanPlusSigmaCtValues.Clear();
			for (int plateIndex = 0; plateIndex < m_multiplateModel.PlateCount; plateIndex++)
				{
				if (!m_multiplateModel.IsPlateFiltered(plateIndex))
					{
					Agilent.AriaMx.ModelNew.PlateSetup.IPlateProtocolModel plateProtocolModel =
						m_multiplateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
					Agilent.AriaMx.ModelNew.PlateSetup.IPlateSetupScreenModel plateSetupModel =
						m_multiplateModel[plateIndex].PlateSetupScreenModel;
					AnalysisSettings analysisSettingsModel =
						m_multiplateModel[plateIndex].AnalysisScreenModel;
					// Plates without replicate mode get no entry; the Ct-average loop reads these
					// stores only in replicate mode.
					if (analysisSettingsModel.AnalysisCriteria.UseReplicates)
						{
						ReplicateInfo replicateNumberToWells = plateProtocolModel.GetReplicateInfo();
						m_meanCtValues.Add(plateIndex, new TermDyeReplicateDataSet<double>());
						MeanMinusSigmaCtValues.Add(plateIndex, new TermDyeReplicateDataSet<double>());
						MeanPlusSigmaCtValues.Add(plateIndex, new TermDyeReplicateDataSet<double>());
						foreach (AnalysisTerm fluoroType in AnalysisTermSettings.ThresholdTermsCollection)
							{
							if (m_thresholdResult.ThresholdFluorescenceResults.ContainsKey(fluoroType))
								{
								foreach (int replicateIndex in replicateNumberToWells.ReplicateIndexes)
									{
									if (replicateIndex != -1)
										{
										IntegerVector wellOfReplicate = replicateNumberToWells[replicateIndex];
										if (wellOfReplicate.Length > 0)
											{
											// Falls back to the first well when none is selected;
											// the selection check below then skips every path, so
											// nothing is written for that replicate.
											int wellIndex = wellOfReplicate[0];
											foreach (int replicateWell in wellOfReplicate.Data)
												{
												// The first selected well of the replicate decides
												// which dye each path carries.
												if (plateSetupModel.ShallowPlateSelection[replicateWell])
													{
													wellIndex = replicateWell;
													break;
													}
												}
											for (int pathIndex = 0; pathIndex < plateProtocolModel.OpticalPathCount; pathIndex++)
												{
												string dyeName =
													plateProtocolModel[wellIndex][pathIndex].AssignedDyeName;
												if (dyeName != null &&
												    plateSetupModel.ShallowPlateSelection[wellIndex] &&
												    dyeName != plateProtocolModel.ReferenceDye)
													{
													double threshold = m_thresholdResult.ThresholdFluorescenceResults[fluoroType][
														plateIndex, dyeName];
													double cycleBeforeCt;
													double meanofCycleBeforeCt = 0;
													double sigmaofCycleBeforeCt = 0;
													double cycleAfterCt;
													double meanofCycleAfterCt = 0;
													double sigmaofCycleAfterCt = 0;
													double mean;

													// Mean and sample deviation of the replicate wells'
													// individual curves at the floor and ceiling of
													// their Cts; for Cts 20.3 and 20.6, that is cycles
													// 20 and 21.
													GetReplicateMeanAndSigmaForDye(fluoroType, plateIndex, pathIndex,
													                               wellOfReplicate.Data,
													                               CtCyclePosition.CycleBeforeCt, out cycleBeforeCt,
													                               out sigmaofCycleBeforeCt, out meanofCycleBeforeCt);

													GetReplicateMeanAndSigmaForDye(fluoroType, plateIndex, pathIndex,
													                               wellOfReplicate.Data,
													                               CtCyclePosition.CycleAfterCt, out cycleAfterCt,
													                               out sigmaofCycleAfterCt, out meanofCycleAfterCt);

													mean = double.NaN;
													// Equal before and after means leave the Ct at NaN
													// instead of calling ComputeCt.
													if (meanofCycleAfterCt - meanofCycleBeforeCt != 0)
														{
														mean = ThresholdCycleCalculator.ComputeCt(threshold, (int) cycleBeforeCt + 1,
														                                          meanofCycleBeforeCt, meanofCycleAfterCt);
														}
													m_meanCtValues[plateIndex][fluoroType][dyeName][replicateIndex] = mean;

													// Lower band: if the fluorescence minus sigma no
													// longer brackets the threshold between the two
													// cycles, both cycles move one cycle later and are
													// read again.
													if (!((meanofCycleBeforeCt - sigmaofCycleBeforeCt <= threshold) &&
													      (meanofCycleAfterCt - sigmaofCycleAfterCt >= threshold)))
														{
														cycleBeforeCt += 1;
														cycleAfterCt += 1;
														GetReplicateMeanAndSigmaForDye(fluoroType, plateIndex, pathIndex,
														                               wellOfReplicate.Data,
														                               cycleBeforeCt, out sigmaofCycleBeforeCt,
														                               out meanofCycleBeforeCt);
														GetReplicateMeanAndSigmaForDye(fluoroType, plateIndex, pathIndex,
														                               wellOfReplicate.Data,
														                               cycleAfterCt, out sigmaofCycleAfterCt,
														                               out meanofCycleAfterCt);
														}

													// Sigma is divided by sqrt(n), where n counts every
													// well of the replicate, selected or not; sigma 0.3
													// with 4 wells lowers each mean by 0.15. Despite its
													// name, meanPlusSigmaCT holds the lowered
													// after-cycle value here.
													double meanMinusSigmaCT = meanofCycleBeforeCt -
													                          (sigmaofCycleBeforeCt/
													                           System.Math.Sqrt(wellOfReplicate.Length));
													double meanPlusSigmaCT = meanofCycleAfterCt -
													                         (sigmaofCycleAfterCt/
													                          System.Math.Sqrt(wellOfReplicate.Length));

													double meanMinus = double.NaN;
													if (meanPlusSigmaCT - meanMinusSigmaCT != 0)
														{
														meanMinus = ThresholdCycleCalculator.ComputeCt(threshold, (int) cycleBeforeCt + 1,
														                                               meanMinusSigmaCT, meanPlusSigmaCT);
														}

													MeanMinusSigmaCtValues[plateIndex][fluoroType][dyeName][replicateIndex] = meanMinus;
													// The original floor and ceiling cycles are read
													// again, undoing the shift above, before the upper
													// band is computed.
													GetReplicateMeanAndSigmaForDye(fluoroType, plateIndex, pathIndex,
													                               wellOfReplicate.Data,
													                               CtCyclePosition.CycleBeforeCt, out cycleBeforeCt,
													                               out sigmaofCycleBeforeCt, out meanofCycleBeforeCt);

													GetReplicateMeanAndSigmaForDye(fluoroType, plateIndex, pathIndex,
													                               wellOfReplicate.Data,
													                               CtCyclePosition.CycleAfterCt, out cycleAfterCt,
													                               out sigmaofCycleAfterCt, out meanofCycleAfterCt);

													// Upper band: if the fluorescence plus sigma no
													// longer brackets the threshold, both cycles move
													// one cycle earlier.
													if (!((meanofCycleBeforeCt + sigmaofCycleBeforeCt <= threshold) &&
													      (meanofCycleAfterCt + sigmaofCycleAfterCt >= threshold)))
														{
														cycleBeforeCt -= 1;
														cycleAfterCt -= 1;
														GetReplicateMeanAndSigmaForDye(fluoroType, plateIndex, pathIndex,
														                               wellOfReplicate.Data,
														                               cycleBeforeCt, out sigmaofCycleBeforeCt,
														                               out meanofCycleBeforeCt);
														GetReplicateMeanAndSigmaForDye(fluoroType, plateIndex, pathIndex,
														                               wellOfReplicate.Data,
														                               cycleAfterCt, out sigmaofCycleAfterCt,
														                               out meanofCycleAfterCt);
														}

													// Both values are now raised by sigma/sqrt(n);
													// meanMinusSigmaCT holds the raised before-cycle
													// value.
													meanMinusSigmaCT = meanofCycleBeforeCt +
													                   (sigmaofCycleBeforeCt/System.Math.Sqrt(wellOfReplicate.Length));
													meanPlusSigmaCT = meanofCycleAfterCt +
													                  (sigmaofCycleAfterCt/System.Math.Sqrt(wellOfReplicate.Length));

													double meanPlus = double.NaN;
													if (meanPlusSigmaCT - meanMinusSigmaCT != 0)
														{
														meanPlus = ThresholdCycleCalculator.ComputeCt(threshold, (int) cycleBeforeCt + 1,
														                                              meanMinusSigmaCT, meanPlusSigmaCT);
														}

													MeanPlusSigmaCtValues[plateIndex][fluoroType][dyeName][replicateIndex] = meanPlus;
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
			}

		/// <summary>
		/// For each replicate well, takes the well's Ct on the path, picks the cycle at, below or
		/// above it, and reads the individual curve there when data exists. Returns the mean and
		/// sample deviation of the values read, both 0 when none were read. cycleNumber is the
		/// cycle of the last well read, so wells with different floors report only one of them.
		/// </summary>
		private void GetReplicateMeanAndSigmaForDye(AnalysisTerm fluoroType, int plateIndex, int pathIndex,
		                                              List<int> replicateWells,
		                                              CtCyclePosition cyclePosition, out double cycleNumber, out double sigmaValue,
		                                              out double meanValue)
			{
			cycleNumber = 0;
			sigmaValue = 0;
			meanValue = 0;
			IDoubleVector outputVector = new DoubleVector();

			foreach (int wellIndex in replicateWells)
				{
				double specificCycle=0;
				double ctValue = 0;
				if (pathIndex != -1)
					{
					ctValue = m_thresholdResult.ThresholdCycleResults[fluoroType][plateIndex, wellIndex, pathIndex];
					}
				switch (cyclePosition)
					{
					case CtCyclePosition.CycleOnCt:
						specificCycle = ctValue;
						break;
					case CtCyclePosition.CycleBeforeCt:
						specificCycle = System.Math.Floor(ctValue);
						break;
					case CtCyclePosition.CycleAfterCt:
						specificCycle = System.Math.Ceiling(ctValue);
						break;
					}
				WellAnalysisResultDataCollection FLrawAnalysisResult = null;
				switch (fluoroType)
					{
					case AnalysisTerm.dR:
						FLrawAnalysisResult = m_wellResult.DRIndividualValues;
						break;
					case AnalysisTerm.dRn:
						FLrawAnalysisResult = m_wellResult.DRnIndividualValues;
						break;
					}
				IDataDoubleVector wellData = null;
				if (FLrawAnalysisResult[plateIndex, wellIndex, pathIndex] != null)
					{
					wellData = FLrawAnalysisResult[plateIndex, wellIndex, pathIndex].Data;
					}

				// NaN or -1 cycles, and cycles outside the curve's data, are skipped and do not
				// count.
				if (wellData != null && !double.IsNaN(specificCycle) && specificCycle != -1 && wellData.HaveDataAt((int) specificCycle))
					{
						cycleNumber = specificCycle;
						outputVector.Add(wellData[((int) specificCycle)]);
					}
				}
			if (outputVector.Length > 0)
				{
				meanValue = IReadableDoubleVectorOps.GetMean(outputVector);
				sigmaValue = IReadableDoubleVectorOps.GetSampleStandardDeviation(outputVector);
				}
			}

		/// <summary>
		/// Same as the overload above, but reads every well at one fixed cycle, as used after the
		/// band is shifted by one cycle.
		/// </summary>
		private void GetReplicateMeanAndSigmaForDye(AnalysisTerm fluoroType, int plateIndex, int pathIndex,
		                                              List<int> replicateWells,
		                                              double cycleNumber, out double sigmaValue, out double meanValue)
			{
			sigmaValue = 0;
			meanValue = 0;
			IDoubleVector outputVector = new DoubleVector();

			foreach (int wellIndex in replicateWells)
				{
				WellAnalysisResultDataCollection FLrawAnalysisResult = null;
				switch (fluoroType)
					{
					case AnalysisTerm.dR:
						FLrawAnalysisResult = m_wellResult.DRIndividualValues;
						break;
					case AnalysisTerm.dRn:
						FLrawAnalysisResult = m_wellResult.DRnIndividualValues;
						break;
					}
				IDataDoubleVector wellData = null;
				if (FLrawAnalysisResult[plateIndex, wellIndex, pathIndex] != null)
					{
					wellData = FLrawAnalysisResult[plateIndex, wellIndex, pathIndex].Data;
					}

				if (wellData != null && !double.IsNaN(cycleNumber) && cycleNumber != -1 && wellData.HaveDataAt(((int) cycleNumber)))
					{
					outputVector.Add(wellData[((int) cycleNumber)]);
					}
				}
			if (outputVector.Length > 0)
				{
				meanValue = IReadableDoubleVectorOps.GetMean(outputVector);
				sigmaValue = IReadableDoubleVectorOps.GetSampleStandardDeviation(outputVector);
				}
			}

		/// <summary>
		/// Clears m_hasErrors first, so a setup that was invalid before is checked again from
		/// scratch.
		/// </summary>
		private void ValidateAnalysisSetup()
			{
			m_hasErrors = false;
			// The || short-circuits: when multiple calibrators are found, IsMultipleTargets does
			// not run and m_isMultipleTarget keeps its last value.
			if (IsMultipleCalibrators() || IsMultipleTargets())
				{
				m_hasErrors = true;
				}
			}

	
		/// <summary>
		/// True when the gene paths of selected calibrator wells span more than one replicate index
		/// across all unfiltered plates together, since the list is not reset per plate; -1 counts
		/// as one value. Example: two unreplicated calibrators give [-1], which is false;
		/// calibrators in replicates 1 and 3 give [1, 3], which is true. The normalizer-path list
		/// is filled but does not affect the result.
		/// </summary>
		private bool IsMultipleCalibrators()
			{
				bool result = false;
				List<int> calibratorCommonReplicatesInAllPlates = new List<int>();
				List<int> calibratorReplicatesInEachPlate = new List<int>();
				for (int plateIdx = 0; plateIdx < m_multiplateModel.PlateCount; plateIdx++)
				{
					if (!m_multiplateModel.IsPlateFiltered(plateIdx))
						{
						var plateSetupModel = m_multiplateModel[plateIdx].PlateSetupScreenModel;
						IPlateProtocolModel plateProtocol = m_multiplateModel[plateIdx].PlateSetupScreenModel.PlateProtocol;
						IntegerVector selectedWells = plateSetupModel.ShallowPlateSelection.GetSelectedWells();
						foreach (int wellIndex in selectedWells)
							{
							if (plateProtocol[wellIndex].WellType == QpcrWellType.CALIBRATOR)
								{
								for (int pathIndex = 0; pathIndex < plateProtocol.OpticalPathCount; pathIndex++)
									{
									if (plateSetupModel.ShallowPlateSelection.IsSelected(wellIndex) &&
									    pathIndex != plateProtocol.ReferenceDyeIndex &&
									    plateProtocol[wellIndex][pathIndex].AssignedDyeName != null &&
									    !plateProtocol[wellIndex].IsNormalizingProbe(pathIndex) &&
									    !calibratorReplicatesInEachPlate.Contains(plateProtocol[wellIndex].ReplicateIndex))
										{
										calibratorReplicatesInEachPlate.Add(plateProtocol[wellIndex].ReplicateIndex);
										if (calibratorReplicatesInEachPlate.Count > 1)
											{
											// Stops only the path loop for this well; the well and
											// plate loops continue.
											break;
											}
										}
									if (plateSetupModel.ShallowPlateSelection.IsSelected(wellIndex) &&
									    pathIndex != plateProtocol.ReferenceDyeIndex &&
									    plateProtocol[wellIndex][pathIndex].AssignedDyeName != null &&
									    plateProtocol[wellIndex].IsNormalizingProbe(pathIndex) &&
									    !calibratorCommonReplicatesInAllPlates.Contains(plateProtocol[wellIndex].ReplicateIndex))
										{
										calibratorCommonReplicatesInAllPlates.Add(plateProtocol[wellIndex].ReplicateIndex);
										if (calibratorCommonReplicatesInAllPlates.Count > 1)
											{
											break;
											}
										}
									}
							
							}
						}
					if (calibratorReplicatesInEachPlate.Count > 1)
						{
							result = true;
						}
					}
				}
				
				m_isMultipleCalibrator = result;
				return result;
			}

		/// <summary>
		/// Per plate and per path, collects the distinct gene dye names (ordinal comparison) of
		/// selected calibrator and unknown wells; a second name on the same path returns true at
		/// once. Example: A and B both on path 0 gives true; A on path 0 and B on path 1 gives
		/// false, because the list is cleared after each path.
		/// </summary>
		private bool IsMultipleTargets()
			{
				m_isMultipleTarget = false;
				List<string> targetNames = new List<string>();
				IPlateSetupScreenModel plateSetupScreen = null;
				IPlateProtocolModel plateProtocol = null;
				IntegerVector selectedWells = null;
				for (int plateIdx = 0; plateIdx < m_multiplateModel.PlateCount; plateIdx++)
				{
				if (!m_multiplateModel.IsPlateFiltered(plateIdx))
					{
						if (m_multiplateModel[plateIdx] != null && m_multiplateModel[plateIdx].PlateSetupScreenModel != null
						    && m_multiplateModel[plateIdx].PlateSetupScreenModel.PlateProtocol != null)
							{
								plateSetupScreen = m_multiplateModel[plateIdx].PlateSetupScreenModel;
								plateProtocol = m_multiplateModel[plateIdx].PlateSetupScreenModel.PlateProtocol;
								if (plateSetupScreen != null && plateSetupScreen.ShallowPlateSelection != null)
									{
										selectedWells = plateSetupScreen.ShallowPlateSelection.GetSelectedWells();
										for (int dyeIndex = 0; dyeIndex < plateProtocol.OpticalPathCount; dyeIndex++)
											{
											foreach (int wellIndex in selectedWells)
												{
												if (plateProtocol[wellIndex].WellType == QpcrWellType.CALIBRATOR ||
												    plateProtocol[wellIndex].WellType == QpcrWellType.UNKNOWN)
													{
													if (dyeIndex != plateProtocol.ReferenceDyeIndex &&
													    plateProtocol[wellIndex][dyeIndex].AssignedDyeName != null &&
													    !plateProtocol[wellIndex].IsNormalizingProbe(dyeIndex) &&
													    !targetNames.Contains(plateProtocol[wellIndex][dyeIndex].AssignedDyeName, StringComparer.Ordinal))
														{
														targetNames.Add(plateProtocol[wellIndex][dyeIndex].AssignedDyeName);
														if (targetNames.Count > 1)
															{
															m_isMultipleTarget = true;
															return m_isMultipleTarget; 
															}
														}
													}
												}
											targetNames.Clear();
											}
									}
								else
									{
									// A plate without a selection marks the setup invalid without
									// returning true.
									m_hasErrors = true;
									}
								}
							else
								{
									// A missing plate, setup screen or protocol also marks the
									// setup invalid.
									m_hasErrors = true;
								}
						}
					}
				return m_isMultipleTarget;
			}
		
		/// <summary>
		/// These three accessors report the outcome of the last ValidateAnalysisSetup run.
		/// </summary>
		public bool HasErrors()
			{
				return m_hasErrors;
			}

		
		public bool IsMultipleCalibrator()
			{
			return m_isMultipleCalibrator;
			}

		public bool IsMultipleTarget()
			{
			return m_isMultipleTarget;
			}
		
		/// <summary>
		/// Replaces the dR and dRn containers with empty ones and leaves CtAverageValues and the
		/// replicate mean-plus and mean-minus sigma sets as they are. When m_normalizerCtValues
		/// shares its dictionary with CtAverageValues, its new empty sets replace those in
		/// CtAverageValues too. IsCalibratorNormalizersExist becomes a new dictionary, so
		/// references taken earlier keep the old data.
		/// </summary>
		public void ResetResults()
			{
			RelativeQuantityResults[AnalysisTerm.dR] = new Dictionary<ResultType, PlateDataSet<RQData>>();
			RelativeQuantityResults[AnalysisTerm.dRn] = new Dictionary<ResultType, PlateDataSet<RQData>>();
			RelativeQuantityResultsForDye[AnalysisTerm.dR] =
				new Dictionary<ResultType, Dictionary<string, PlateDataSet<RQData>>>();
			RelativeQuantityResultsForDye[AnalysisTerm.dRn] =
				new Dictionary<ResultType, Dictionary<string, PlateDataSet<RQData>>>();
			m_averageCalibratorCtValues[AnalysisTerm.dR] = new PlateDataSet<double>();
			m_averageCalibratorCtValues[AnalysisTerm.dRn] = new PlateDataSet<double>();
			m_normalizerCtValues[AnalysisTerm.dR] = new PlateDataSet<double>();
			m_normalizerCtValues[AnalysisTerm.dRn] = new PlateDataSet<double>();
			NormalizerStandardDeviationValues[AnalysisTerm.dR] = new Dictionary<AnalysisMode, PlateDataSet<double>>();
			NormalizerStandardDeviationValues[AnalysisTerm.dRn] = new Dictionary<AnalysisMode, PlateDataSet<double>>();
			CalibratorStandardDeviationValues[AnalysisTerm.dR] = new Dictionary<AnalysisMode, PlateDataSet<double>>();
			CalibratorStandardDeviationValues[AnalysisTerm.dRn] = new Dictionary<AnalysisMode, PlateDataSet<double>>();
			NormalizerCVValues[AnalysisTerm.dR] = new Dictionary<AnalysisMode, PlateDataSet<double>>();
			NormalizerCVValues[AnalysisTerm.dRn] = new Dictionary<AnalysisMode, PlateDataSet<double>>();
			CalibratorCVValues[AnalysisTerm.dR] = new Dictionary<AnalysisMode, PlateDataSet<double>>();
			CalibratorCVValues[AnalysisTerm.dRn] = new Dictionary<AnalysisMode, PlateDataSet<double>>();
			IsCalibratorNormalizersExist = new Dictionary<int, bool>();
			}

		#endregion
		#region IDisposable implementation

		public void Dispose()
			{
			Dispose(true);
			GC.SuppressFinalize(this);
			}

		/// <summary>
		/// Managed cleanup only: detaches from the threshold result so it no longer drives
		/// recomputation, and drops every subscriber of AnalysisResultChanged.
		/// </summary>
		protected virtual void Dispose(bool disposing)
			{
			if (disposing)
				{
				if (m_thresholdResult != null)
					{
					m_thresholdResult.AnalysisResultChanged -= ThresholdResult_AnalysisResultChanged;
					}
						
				AnalysisResultChanged = null;
				}
			}

		#endregion

		/// <summary>
		/// Files an error under its type in the plate analysis errors. On first use it creates a
		/// well-path list for well-basis types or a dye-well-path list for dye-basis types; any
		/// other error type is ignored.
		/// </summary>
		public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
{
	var errors = m_multiplateModel.AnalysisModel.PlateAnalysis.AnalysisErrors;

	switch (e.ErrorType)
	{
				case ErrorType.RQCommonError:
				case ErrorType.RQCAvgCommonError:
		case ErrorType.RQCAvgMinusStdError:
		case ErrorType.RQCAvgPlusStdError:
		case ErrorType.NormStDevError:
		case ErrorType.NormCVError:
			if (!errors.ContainsKey(e.ErrorType))
				{
				errors.Add(e.ErrorType, new WellPathErrorList());
				}
			break;
		case ErrorType.RQCErrorForDye:
		case ErrorType.RQCAvgErrorForDye:
		case ErrorType.RQCAvgMinusStdErrorForDye:
		case ErrorType.RQCAvgPlusStdErrorForDye:
		case ErrorType.NormStDevErrorForDye:
		case ErrorType.NormCVErrorForDye:
			if (!errors.ContainsKey(e.ErrorType))
				{
				errors.Add(e.ErrorType, new DyeWellPathErrorList());
				}
			break;
		default:
			return;
	}
	
	var errorList = errors[e.ErrorType];
	errorList.Add(e.Parameters, e.Error);
}
	}
	}
