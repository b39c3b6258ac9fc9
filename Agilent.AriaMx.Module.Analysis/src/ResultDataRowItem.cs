/*
 * Presents one optical path of one well on one plate of a multi-plate run as a row of analysis
 * results, reading values from the shared run model each time a property is read. Almost every
 * getter follows the same route: the model's AnalysisModel, then PlateAnalysis, then the
 * AnalysisResults dictionary keyed by result type, then a term, mode, target or index lookup. A
 * missing step yields NaN, "N/A" or an empty string rather than an error. Text for display comes
 * from a presenter built around the row. The ID, IsHighlight, HRMManualCall and IsChecked setters
 * raise change notifications, and the two HRM setters also write into the plate protocol and flag
 * the selected experiment's analysis settings as changed. Rows compare and hash by their plate,
 * well and path indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Math;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Analysis
{
	/// <summary>
	/// Derives from the Prism NotificationObject so bound views can observe ID, IsHighlight,
	/// HRMManualCall and IsChecked. Nothing computed from analysis results is cached, so a row
	/// shows new analysis output as soon as the model's result dictionary changes, without being
	/// rebuilt.
	/// </summary>
	public abstract class ResultDataRowItem : NotificationObject, IResultDataRowItem, IEquatable<IResultDataRowItem>
	{
		#region Fields

		/// <summary>
		/// The -1 initial values of the three indexes never survive construction, because the
		/// constructor assigns all three from its checked arguments.
		/// </summary>
		private readonly int r_plateIndex = -1;
		private readonly int r_wellIndex = -1;
		private readonly int r_pathIndex = -1;
		/// <summary>
		/// Resolved once in the constructor. The HRMManualCall and IsChecked setters use it to mark
		/// the analysis settings as changed, and they skip that step when it is null.
		/// </summary>
		private IExperimentService m_experimentService;
		/// <summary>
		/// The shared run model. Every result read goes through its AnalysisModel, and every
		/// plate-level read indexes it by this row's plate index.
		/// </summary>
		private readonly MultiPlateRunScreenSetModel r_model;

		/// <summary>
		/// Chooses which branch many getters take: the Experiment branch, or the branch that reads
		/// results by target dye. Setting it does not raise a change notification, so bound columns
		/// that depend on it are not refreshed automatically.
		/// </summary>
		private AnalysisMode m_analysisMode;
		/// <summary>
		/// The MinusR default is always replaced in the constructor. This term is the key for
		/// threshold, final-call, quantity, relative-quantity and error-bar lookups.
		/// </summary>
		private readonly AnalysisTerm r_fluorescenceType = AnalysisTerm.MinusR;
		/// <summary>
		/// Built in the constructor with this row. It supplies every string returned by
		/// GetDisplayValue.
		/// </summary>
		private readonly ResultDataRowItemPresenter r_presenter;
		/// <summary>
		/// Cached from this row's plate when the row is built. Some getters use this cached
		/// reference, while others, such as Replicate and SampleName, reach the protocol again
		/// through r_model on every read.
		/// </summary>
		private readonly IPlateProtocolModel r_plateProtocol;
		private bool m_isHighlight;
		private int m_ID;
		#endregion

		#region Constructors

		/// <summary>
		/// Plate, well and path indexes are checked when the row is built; well and path upper
		/// bounds are not checked, so out-of-range values fail on first lookup.
		/// </summary>
		public ResultDataRowItem(MultiPlateRunScreenSetModel model, int plateIndex, int wellIndex, int pathIndex,
			AnalysisMode mode, AnalysisTerm fluorescenceType, bool isBaselineCorrectionError)
		{
			// All checks run before any field is assigned. The check that plateIndex is below
			// PlateCount is what makes the plate lookup a few lines below valid.
			AssertOps.AssertNotNull(model);
			AssertOps.IsTrue(plateIndex >= 0);
			AssertOps.IsTrue(plateIndex < model.PlateCount);
			AssertOps.IsTrue(wellIndex >= 0);
			AssertOps.IsTrue(pathIndex >= 0);

			r_model = model;
			r_plateIndex = plateIndex;
			r_wellIndex = wellIndex;
			r_pathIndex = pathIndex;
			m_analysisMode = mode;
			r_fluorescenceType = fluorescenceType;
			// Reads the protocol only after r_plateIndex is assigned, because the lookup is
			// indexed by that field.
			r_plateProtocol = r_model[r_plateIndex].PlateSetupScreenModel.PlateProtocol;

			// Created after the indexes, mode, term and protocol are set, so the presenter
			// receives a row whose identity is already complete.
			r_presenter = new ResultDataRowItemPresenter(this, isBaselineCorrectionError);
			// Uses the global service locator, which must be configured before any row is built.
			m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();

		}

		#endregion

		#region Properties

		/// <summary>
		/// A plain numeric identifier. Writing the same value again returns early and raises no
		/// notification.
		/// </summary>
		public int ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				// The equality guard prevents redundant PropertyChanged events when a caller
				// rewrites the current value.
				if (m_ID == value)
				{
					return;
				}
				m_ID = value;
				RaisePropertyChanged(() => ID);
			}
		}

		/// <summary>
		/// A highlight flag for the row's view. Like ID, it notifies only on a real change.
		/// </summary>
		public bool IsHighlight
		{
			get
			{
				return m_isHighlight;
			}
			set
			{
				if (m_isHighlight == value)
				{
					return;
				}
				m_isHighlight = value;
				RaisePropertyChanged(() => IsHighlight);
			}
		}

		/// <summary>
		/// Exposes the shared run model so other code can reach plate-level data through this row.
		/// </summary>
		public MultiPlateRunScreenSetModel Model
		{
			get { return r_model; }
		}

		public bool UseReplicate
		{
			// Always reads plate 0's criteria, while other members read this row's plate.
			get { return Model[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates; }
		}

		/// <summary>
		/// A plain get and set with no notification; see the field note on m_analysisMode.
		/// </summary>
		public AnalysisMode AnalysisMode
		{
			get { return m_analysisMode; }
			set { m_analysisMode = value; }
		}

		/// <summary>
		/// Returns the term passed to the constructor. CtAvg uses this property as its lookup key.
		/// </summary>
		public AnalysisTerm AnalysisTerm
		{
			get { return r_fluorescenceType; }
		}

		public int PlateIndex
		{
			get { return r_plateIndex; }
		}

		/// <summary>
		/// Read live from the model, so renaming the plate shows up on the next read.
		/// </summary>
		public string PlateName
		{
			get { return r_model[r_plateIndex].Name; }
		}

		public int WellIndex
		{
			get { return r_wellIndex; }
		}

		public int PathIndex
		{
			get { return r_pathIndex; }
		}

		/// <summary>
		/// Read live through r_model rather than the cached protocol. Getters below treat -1 as
		/// "not in any replicate group".
		/// </summary>
		public int Replicate
		{
			get
			{
				return r_model[r_plateIndex].PlateSetupScreenModel.PlateProtocol[r_wellIndex].ReplicateIndex;
			}
		}

		/// <summary>
		/// Builds the row-letter and column name on each read; see GetCurrentWellAbbreviatedName.
		/// </summary>
		public string Well
		{
			get { return GetCurrentWellAbbreviatedName(); }
		}

		public string WellType
		{
			get
			{
				// Fetches the well twice. A well with no type gives null here, and HRMManualCall
				// compares that null against the unknown-type abbreviation.
				return GetCurrentPlateProtocolWell().WellType == null ? null : GetCurrentPlateProtocolWell().WellType.Abbreviation;
			}
		}

		public String SampleName
		{
			// The custom name entered for this well in plate setup, read fresh on each access.
			get { return r_model[r_plateIndex].PlateSetupScreenModel.PlateProtocol[r_wellIndex].CustomWellName; }
		}

		/// <summary>
		///  The well name(s) to display in well editor and CalibratedData section of
		///  text report. 
		/// </summary>
		public string WellNamesToDisplay
		{
			get
			{
				// A null display name becomes an empty string, so the well editor and the text
				// report never receive null.
				return r_model[r_plateIndex].PlateSetupScreenModel.PlateProtocol[r_wellIndex].WellNamesToDisplay == null ? string.Empty : r_model[r_plateIndex].PlateSetupScreenModel.PlateProtocol[r_wellIndex].WellNamesToDisplay;
			}
		}

		public string Dye
		{
			// Taken from the protocol's default optical path list by path index, not from this
			// well's own path. PValues and Genotype compare this value with configured dye names.
			get { return r_plateProtocol.DefaultOpticalPathList[r_pathIndex].DyeName; }
		}

		public string Target
		{
			// The dye name assigned to this well's own path. It is the target key for
			// standard-curve, relative-quantity, error-bar and p-value lookups.
			get { return GetCurrentPlateProtocolPath().AssignedDyeName; }
		}

		/// <summary>
		/// The four "last" getters share one pattern: fetch the well analysis result, index its
		/// curve set by plate, well and path, and take the final element. A missing result or curve
		/// gives NaN.
		/// </summary>
		public double RLast
		{
			get
			{
				double result = double.NaN;
				var wellResult = GetCurrentWellAnalysisResult();
				// The null check on the indexed entry lets wells with no curve for this path fall
				// through to NaN instead of failing on .Data.
				if (wellResult != null && wellResult.RValues[r_plateIndex, r_wellIndex, r_pathIndex] != null)
				{
					IDataDoubleVector rlastValues = wellResult.RValues[r_plateIndex, r_wellIndex, r_pathIndex].Data;
					if (rlastValues.ElementCount > 0)
					{
						// The last element of the curve is the final-cycle reading; an empty curve
						// leaves NaN.
						result = rlastValues[rlastValues.ElementCount - 1];
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The same final-element read as RLast, taken from the DR curve set.
		/// </summary>
		public double dRLast
		{
			get
			{
				double result = double.NaN;
				var wellResult = GetCurrentWellAnalysisResult();
				if (wellResult != null && wellResult.DRValues[r_plateIndex, r_wellIndex, r_pathIndex] != null)
				{
					IDataDoubleVector drlast_values = wellResult.DRValues[r_plateIndex, r_wellIndex, r_pathIndex].Data;
					if (drlast_values.ElementCount > 0)
					{
						result = drlast_values[drlast_values.ElementCount - 1];
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The same final-element read, taken from the Rn curve set.
		/// </summary>
		public double RnLast
		{
			get
			{
				double result = double.NaN;
				var wellResult = GetCurrentWellAnalysisResult();
				if (wellResult != null && wellResult.RnValues[r_plateIndex, r_wellIndex, r_pathIndex] != null)
				{
					IDataDoubleVector rnlast_values = wellResult.RnValues[r_plateIndex, r_wellIndex, r_pathIndex].Data;
					if (rnlast_values.ElementCount > 0)
					{
						result = rnlast_values[rnlast_values.ElementCount - 1];
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The same final-element read, taken from the DRn curve set.
		/// </summary>
		public double dRnLast
		{
			get
			{
				double result = double.NaN;
				var wellResult = GetCurrentWellAnalysisResult();
				IDataDoubleVector drnlast_values = null;
				if (wellResult != null && wellResult.DRnValues[r_plateIndex, r_wellIndex, r_pathIndex] != null)
				{
					drnlast_values = wellResult.DRnValues[r_plateIndex, r_wellIndex, r_pathIndex].Data;
					if (drnlast_values.ElementCount > 0)
					{
						result = drnlast_values[drnlast_values.ElementCount - 1];
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The ratio of the last reading to the first. For example, a curve running from 10 to 40
		/// gives 4. No result, no curve or an empty curve gives NaN.
		/// </summary>
		public double RLastByRFirst
		{
			get
			{
				double result = double.NaN;
				var wellResult = GetCurrentWellAnalysisResult();
				if (wellResult != null && wellResult.RValues[r_plateIndex, r_wellIndex, r_pathIndex] != null)
				{
					IDataDoubleVector rlastValues = wellResult.RValues[r_plateIndex, r_wellIndex, r_pathIndex].Data;
					if (rlastValues.ElementCount > 0)
					{
						// A first reading of exactly zero makes the ratio infinite, so positive
						// infinity is returned directly instead of dividing.
						if (rlastValues[0] == 0)
						{
							result = double.PositiveInfinity;
						}
						else
						{
							// With replicates on, the ratio is averaged per replicate well: wells
							// reading 10->40 and 20->60 give ratios 4 and 3, mean 3.5. Wells
							// without individual data are left out of the mean.
							if (this.Model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
							{
								// Gets this well's replicate set from the cached protocol. Each
								// entry is a well index that is used below to read that member's
								// own curve.
								var replicates = r_plateProtocol.GetReplicateSetForAnalysis(r_wellIndex);
								var rlast_loc = new DoubleVector(replicates.Length);

								foreach (int r in replicates)
								{
									// Individual curves are indexed by the replicate member's well
									// index r rather than by this row's well, so each member
									// contributes its own ratio.
									var current_result = wellResult.RIndividualValues[r_plateIndex, r, r_pathIndex];
									if (current_result != null)
									{
										var data = current_result.Data;
										// Only the pooled vector's first value is checked for
										// zero; an individual replicate whose first reading is
										// zero divides by zero here.
										rlast_loc.Add(data[data.ElementCount - 1] / data[0]);
									}
								}

                                result = rlast_loc.GetMean();
							}
							else
							{
								// Without replicates, the ratio uses only this well's pooled
								// curve: 10 to 40 gives 40 / 10 = 4.
								result = rlastValues[rlastValues.ElementCount - 1] / rlastValues[0];
							}
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The four pre- and post-read getters look up the threshold fluorescence values under a
		/// fixed term key and check HasValue for this plate, well and path. Any missing step gives
		/// NaN.
		/// </summary>
		public double RPre
		{
			get
			{
				double result = double.NaN;
				var scatterPlotResult = GetCurrentScatterPlotAnalysisResult();
				if (scatterPlotResult != null
					&& scatterPlotResult.ThresholdFluoroscenceValues.ContainsKey(AnalysisTerm.RPre)
					&& scatterPlotResult.ThresholdFluoroscenceValues[AnalysisTerm.RPre].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
				{
					result = scatterPlotResult.ThresholdFluoroscenceValues[AnalysisTerm.RPre][r_plateIndex, r_wellIndex, r_pathIndex];
				}
				return result;
			}
		}

		/// <summary>
		/// The same lookup as RPre, under the RPost key.
		/// </summary>
		public double RPost
		{
			get
			{

				double result = double.NaN;
				var scatterPlotResult = GetCurrentScatterPlotAnalysisResult();
				if (scatterPlotResult != null
					&& scatterPlotResult.ThresholdFluoroscenceValues.ContainsKey(AnalysisTerm.RPost)
					&& scatterPlotResult.ThresholdFluoroscenceValues[AnalysisTerm.RPost].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
				{
					result = scatterPlotResult.ThresholdFluoroscenceValues[AnalysisTerm.RPost][r_plateIndex, r_wellIndex, r_pathIndex];
				}
				return result;
			}
		}

		/// <summary>
		/// The same lookup, under the RnPre key, for normalized readings.
		/// </summary>
		public double RnPre
		{
			get
			{
				double result = double.NaN;
				var scatterPlotResult = GetCurrentScatterPlotAnalysisResult();
				if (scatterPlotResult != null
					&& scatterPlotResult.ThresholdFluoroscenceValues.ContainsKey(AnalysisTerm.RnPre)
					&& scatterPlotResult.ThresholdFluoroscenceValues[AnalysisTerm.RnPre].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
				{
					result = scatterPlotResult.ThresholdFluoroscenceValues[AnalysisTerm.RnPre][r_plateIndex, r_wellIndex, r_pathIndex];
				}
				return result;
			}
		}

		/// <summary>
		/// The same lookup, under the RnPost key.
		/// </summary>
		public double RnPost
		{
			get
			{

				double result = double.NaN;
				var scatterPlotResult = GetCurrentScatterPlotAnalysisResult();
				if (scatterPlotResult != null
					&& scatterPlotResult.ThresholdFluoroscenceValues.ContainsKey(AnalysisTerm.RnPost)
					&& scatterPlotResult.ThresholdFluoroscenceValues[AnalysisTerm.RnPost].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
				{
					result = scatterPlotResult.ThresholdFluoroscenceValues[AnalysisTerm.RnPost][r_plateIndex, r_wellIndex, r_pathIndex];
				}
				return result;
			}
		}

		/// <summary>
		/// For example, a pre-read of 100 and a post-read of 350 give 250.
		/// </summary>
		public double RPostMinusRPre
		{
			get
			{
				var post = RPost;
				var pre = RPre;
				// Either side missing makes the difference NaN.
				if (!double.IsNaN(post) && !double.IsNaN(pre))
				{
					return post - pre;
				}
				return double.NaN;
			}
		}

		/// <summary>
		/// The same difference on normalized values: pre 1.2 and post 2.0 give 0.8.
		/// </summary>
		public double RnPostMinusRnPre
		{
			get
			{
				var post = RnPost;
				var pre = RnPre;
				if (!double.IsNaN(post) && !double.IsNaN(pre))
				{
					return post - pre;
				}
				return double.NaN;
			}
		}

		/// <summary>
		/// For example, a pre-read of 100 and a post-read of 350 give 3.5.
		/// </summary>
		public double RPostByRPre
		{
			get
			{
				var post = RPost;
				var pre = RPre;
				// A zero pre-read value gives NaN rather than infinity, unlike RLastByRFirst.
				if (!double.IsNaN(post) && !double.IsNaN(pre) && pre != 0)
				{
					return post / pre;
				}
				return double.NaN;
			}
		}

		/// <summary>
		/// Looks up the threshold under the row's own term, r_fluorescenceType. Ct, by contrast,
		/// reads under the model's configured threshold term.
		/// </summary>
		public double Threshold
		{
			get
			{
				double result = double.NaN;
				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
				{
					var ctResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult] as ThresholdAnalysisResult;

					if (ctResult.ThresholdFluorescenceResults.ContainsKey(r_fluorescenceType))
					{
						var analysisData = ctResult.ThresholdFluorescenceResults[r_fluorescenceType];

						if (analysisData != null)
						{
							// The threshold is looked up per plate and assigned dye, not per well,
							// so every well of one dye on a plate shows the same value.
							result = ctResult.ThresholdFluorescenceResults[r_fluorescenceType][r_plateIndex, GetCurrentPlateProtocolPath().AssignedDyeName];
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Reads baseline settings per well and path from this row's plate criteria.
		/// </summary>
		public int BaselineStartCycle
		{
			// Baseline cycles are stored zero-based and shown one-based, so a stored start of 2
			// displays as 3.
			get { return r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData[r_wellIndex][r_pathIndex].StartCycle + 1; }
		}

		/// <summary>
		/// Same one-based shift as the start cycle: a stored end of 14 shows as 15.
		/// </summary>
		public int BaselineEndCycle
		{
			get { return r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData[r_wellIndex][r_pathIndex].EndCycle + 1; }
		}

		/// <summary>
		/// For example, a stored 23.4 shows as 24.4. The value is read under
		/// TermSettings.ThresholdTerm, not under the row's own term.
		/// </summary>
		public double Ct
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
				{
					var ctResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult] as ThresholdAnalysisResult;

					// Cq is kept under the threshold term, whichever plot's term the row has.
					AnalysisTerm thresholdTerm = r_model.AnalysisModel.TermSettings.ThresholdTerm;
					if (ctResult != null && ctResult.ThresholdCycleResults.ContainsKey(thresholdTerm))
					{
						result = ctResult.ThresholdCycleResults[thresholdTerm][r_plateIndex, r_wellIndex, r_pathIndex];
						// Stored cycle indexes are zero-based; one is added for display. A stored
						// 0 is kept as 0 rather than shown as cycle 1, and NaN stays NaN.
						result = (result == 0) ? result : result + 1;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Recognises the reference dye by comparing dye names with the protocol's ReferenceDye.
		/// IsReferenceDye, by contrast, compares path indexes.
		/// </summary>
		public double PValues
		{
			get
			{
				double result = double.NaN;
				// The reference dye never gets a p-value; others are scaled from a fraction to
				// percent, 0.03 shows as 3.
				if (this.Dye != this.r_model[this.PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDye)
				{
					var scatterPlotResult = GetCurrentScatterPlotAnalysisResult();
					if (scatterPlotResult != null && scatterPlotResult.PValues != null)
					{
						result = scatterPlotResult.PValues[r_plateIndex, r_wellIndex, r_pathIndex] * 100;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Reads the increase flag for this well and path from the scatter-plot result.
		/// </summary>
		public bool IncreaseValue
		{
			get
			{
				var scatterPlotResult = GetCurrentScatterPlotAnalysisResult();
				// Unlike the other scatter-plot reads, this assumes the scatter-plot result exists
				// and is indexed by well and path only.
				return scatterPlotResult.Increase[r_wellIndex, r_pathIndex];
			}
		}

		/// <summary>
		/// Asks the scatter-plot result whether this plate and target have enough wells for a
		/// p-value to be computed.
		/// </summary>
		public bool IsPValueComputable
		{
			get
			{
				var scatterPlotResult = GetCurrentScatterPlotAnalysisResult();
				return scatterPlotResult.ValidateWellCountForPValues(r_plateIndex, this.Target);
			}
		}

		public string FinalCall
		{
			get
			{
				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.FinalCallAnalysisResult))
				{
					var finalCallResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.FinalCallAnalysisResult] as FinalCallAnalysisResult;
					if (finalCallResult != null)
					{
						// With no call stored for this well, the call counts as negative. The
						// reference-dye check comes after the lookup but wins over it, so the
						// reference path always shows "R" once a final-call result exists.
						FinalCallResult callState = FinalCallResult.NotCalled;
						// The call is looked up under the row's own term and guarded by HasValue,
						// so a term or well without a stored call keeps NotCalled.
						if (finalCallResult.FinalCallResults.ContainsKey(r_fluorescenceType)
							&& finalCallResult.FinalCallResults[r_fluorescenceType].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							callState = finalCallResult.FinalCallResults[r_fluorescenceType][r_plateIndex, r_wellIndex, r_pathIndex];
						}

						if (this.IsReferenceDye())
						{
							return "R";
						}
						if (callState == FinalCallResult.NotCalled)
						{
							return "-";
						}
						return "+";
					}
				}
				// "N/A" means no final-call analysis has been run, not a negative call.
				return "N/A";
			}
		}

		public string Genotype
		{
			get
			{
				// The reference path returns "R" before any result lookup, so it shows "R" even
				// when no scatter-plot result exists. FinalCall, by contrast, needs a final-call
				// result first.
				if (IsReferenceDye())
				{
					return "R";
				}

				// Stays "N/A" when the well has no type, no scatter result exists for this plate,
				// or no point matches.
				string s = "N/A";
				IPlateProtocolWell plateProtocolWell= GetCurrentPlateProtocolWell();
				var scatterPlotResult = GetCurrentScatterPlotAnalysisResult();
				string alleleA_dye_name = r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye;
				string alleleB_dye_name = r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye;

				// Requires both Count greater than the plate index and the plate key itself; the
				// key check is what protects the lookup.
				if (plateProtocolWell.WellType != null
					&& scatterPlotResult != null
					&& scatterPlotResult.ScatterPlotResults.Count > r_plateIndex
					&& scatterPlotResult.ScatterPlotResults.ContainsKey(r_plateIndex))
				{
					ScatterPoint analysisResult = null;

					// Gathers every scatter point on this plate whose well name equals this well's
					// name.
					var well = scatterPlotResult.ScatterPlotResults[r_plateIndex]
					.Select(p => p).Where(p => p.WellName == plateProtocolWell.WellName).ToList();

					if (well.Count > 0)
					{
						// One scatter point for the well name is used as is; several mean allele A
						// and B sit on different wells, so the point whose allele index for this
						// row's dye matches this well is picked.
						if (well.Count == 1)
						{
							analysisResult = well[0];
						}
						else
						{
							// When this row's dye is allele A's dye, only AlleleAWellIndex is
							// tested. The allele B test is reached only when the dye differs from
							// allele A's. A dye matching neither leaves no point and keeps "N/A".
							foreach (var item in well)
							{
								if (Dye == alleleA_dye_name)
								{
									if (item.AlleleAWellIndex != r_wellIndex) continue;
									analysisResult = item;
									break;
								}
								if (Dye == alleleB_dye_name)
									if (item.AlleleBWellIndex == r_wellIndex)
									{
										analysisResult = item;
										break;
									}
							}
						}
					}

					if (analysisResult != null)
					{
						// Each listed group maps to its configured group name, and AlleleNone maps
						// to a localized word. Any other value leaves "N/A".
						switch (analysisResult.AlleleGroup)
						{

							case AlleleGroup.AlleleA:
								s = r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleAGroupName;
								break;
							case AlleleGroup.AlleleB:
								s = r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBGroupName;
								break;
							case AlleleGroup.AlleleBoth:
								s = r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBothGroupName;
								break;
							case AlleleGroup.AlleleNone:
								s = LocalizationManager.GetLocalizedString("NoneWithoutBracket");
								break;
						}

						// An excluded point shows the excluded label whatever its allele group.
						if (!analysisResult.IsIncluded)
						{
							s = LocalizationManager.GetLocalizedString("AlleleExcluded");
						}
					}
				}

				return s;
			}
		}

		public double Quantity
		{
			get
			{
				double result = double.NaN;
				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
				{
					var quantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;

					if (quantityResult != null)
					{
						// No Ct means no quantity. Standards report the quantity entered in setup,
						// not a value read from the curve.
						if (Double.IsNaN(Ct))
						{
							result = double.NaN;
						}
						else
						{
							if (r_plateProtocol[r_wellIndex].WellType.Equals(QpcrWellType.STANDARD))
							{
								result = r_plateProtocol[r_wellIndex][r_pathIndex].InitialQuantity;
							}
							else
							{
								// Non-standard wells ask the standard-curve result for a quantity
								// by mode, well type, term, plate, well and target.
								result = quantityResult.GetQuantity(m_analysisMode, r_plateProtocol[r_wellIndex].WellType, r_fluorescenceType, r_plateIndex, r_wellIndex, this.Target);
							}
						}
					}
				}
				return result;
			}
		}

		public double QuantityAverage
		{
			get
			{
				// Standards and wells outside replicate groups show their own quantity as the
				// average.
				if (r_plateProtocol[r_wellIndex].WellType.Equals(QpcrWellType.STANDARD) || this.Replicate == -1)
					return this.Quantity;

				// The text report is recomputed before each average read, so reading this property
				// redoes that computation.
				this.GetCurrentTextReportAnalysisResults().ComputeAnalysisResult();
				// Both calls fetch the same result entry: the first recomputes it, and the second
				// reads the average for this plate, replicate group, path and term.
				return this.GetCurrentTextReportAnalysisResults().GetQuantityAverage(r_plateIndex, Replicate, r_pathIndex, r_fluorescenceType);
			}
		}

		/// <summary>
		/// Non-standard wells read the text report's standard deviation directly, without the
		/// ComputeAnalysisResult call that QuantityAverage makes first, so the value reflects the
		/// latest computation already done.
		/// </summary>
		public double QuantitySD
		{
			get
			{
				if (r_plateProtocol[r_wellIndex].WellType.Equals(QpcrWellType.STANDARD))
				{
					// A standard outside any replicate group with no Ct has undefined spread;
					// every other standard has a fixed SD of 0 because its quantity is entered,
					// not measured.
					if (Replicate == -1 && Double.IsNaN(Ct))
					{
						return double.NaN;
					}
					return 0;
				}
				return this.GetCurrentTextReportAnalysisResults().GetQuantityStandardDeviation(r_plateIndex, Replicate, r_pathIndex, r_fluorescenceType);
			}
		}

		public double RelQtyToStd
		{
			get
			{
				// no std support for relative quantity, return NaN
				return double.NaN;
			}
		}

		public double RelQtyToStdAvg
		{
			get
			{
				// no std support for relative quantity, return NaN
				return double.NaN;
			}
		}

		public double RelQtyToStdSD
		{
			get
			{
				// no std support for relative quantity, return NaN
				return double.NaN;
			}
		}

		/// <summary>
		/// Looks up the standard-curve fit for this row's target and term and returns its R-squared
		/// value, or NaN when nothing matches.
		/// </summary>
		public double RSq
		{
			get
			{
				double result = double.NaN;
				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
				{
					var quantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;

					if (quantityResult != null)
					{
						// Individual mode matches the standard curve for this plate; other modes
						// read the target-mode curve with no plate filter, so all plates share one
						// curve per dye and term.
						if (m_analysisMode == AnalysisMode.Experiment)
						{
							// Experiment mode reads the single-standard curve set filtered by
							// plate, target and term. When several entries match, only the first
							// is used.
							var wellResults = quantityResult.StandardCurveResults[AnalysisMode.SingleStandardRelativeQuantitation]
								.Select(p => p)
								.Where(p => p.PlateIndex == r_plateIndex && p.AssignedDyeName == Target && p.ThresholdType == r_fluorescenceType);

							// Count() and First() each enumerate the filtered query, so the filter
							// runs twice.
							if (wellResults.Count() > 0)
							{
								result = wellResults.First().ResultData.Rsq;
							}
						}
						else
						{
							// Target-mode reads ignore the plate index, so rows on different
							// plates with the same target and term get the same fit.
							var wellResults = quantityResult.StandardCurveResults[AnalysisMode.StandardCurveRelativeQuantitation]
								.Select(p => p)
								.Where(p => p.AssignedDyeName == Target && p.ThresholdType == r_fluorescenceType);

							if (wellResults.Count() > 0)
							{
								result = wellResults.First().ResultData.Rsq;
							}
						}

					}
				}
				return result;
			}
		}

		/// <summary>
		/// Uses the same curve selection as RSq and returns the fit's slope, or NaN when nothing
		/// matches.
		/// </summary>
		public double Slope
		{
			get
			{
				double result = double.NaN;
				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
				{
					var quantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;

					if (quantityResult != null)
					{
						if (m_analysisMode == AnalysisMode.Experiment)
						{
							var wellResults = quantityResult.StandardCurveResults[AnalysisMode.SingleStandardRelativeQuantitation]
								.Select(p => p)
								.Where(p => p.PlateIndex == r_plateIndex && p.AssignedDyeName == Target && p.ThresholdType == r_fluorescenceType);
							if (wellResults.Count() > 0)
							{
								result = wellResults.First().ResultData.Slope;
							}

						}
						else
						{
							var wellResults = quantityResult.StandardCurveResults[AnalysisMode.StandardCurveRelativeQuantitation]
								.Select(p => p)
								.Where(p => p.AssignedDyeName == Target && p.ThresholdType == r_fluorescenceType);
							if (wellResults.Count() > 0)
							{
								result = wellResults.First().ResultData.Slope;
							}
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Uses the same curve selection as RSq and returns the fit's intercept.
		/// </summary>
		public double Intercept
		{
			get
			{
				double result = double.NaN;
				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
				{
					var quantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;

					if (quantityResult != null)
					{
						if (m_analysisMode == AnalysisMode.Experiment)
						{
							var wellResults = quantityResult.StandardCurveResults[AnalysisMode.SingleStandardRelativeQuantitation]
								.Select(p => p)
								.Where(p => p.PlateIndex == r_plateIndex && p.AssignedDyeName == Target && p.ThresholdType == r_fluorescenceType);
							if (wellResults.Count() > 0)
							{
								result = wellResults.First().ResultData.Intercept;
							}

						}
						else
						{
							var wellResults = quantityResult.StandardCurveResults[AnalysisMode.StandardCurveRelativeQuantitation]
								.Select(p => p)
								.Where(p => p.AssignedDyeName == Target && p.ThresholdType == r_fluorescenceType);
							if (wellResults.Count() > 0)
							{
								result = wellResults.First().ResultData.Intercept;
							}
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Uses the same curve selection as RSq and returns the efficiency scaled to percent.
		/// </summary>
		public double Efficiency
		{
			get
			{
				double result = double.NaN;
				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
				{
					var quantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;

					if (quantityResult != null)
					{
						if (m_analysisMode == AnalysisMode.Experiment)
						{
							var wellResults = quantityResult.StandardCurveResults[AnalysisMode.SingleStandardRelativeQuantitation]
								.Select(p => p)
								.Where(p => p.PlateIndex == r_plateIndex && p.AssignedDyeName == Target && p.ThresholdType == r_fluorescenceType);
							if (wellResults.Count() > 0)
							{
								result = wellResults.First().ResultData.Efficiency;
							}

						}
						else
						{
							var wellResults = quantityResult.StandardCurveResults[AnalysisMode.StandardCurveRelativeQuantitation]
								.Select(p => p)
								.Where(p => p.AssignedDyeName == Target && p.ThresholdType == r_fluorescenceType);
							if (wellResults.Count() > 0)
							{
								result = wellResults.First().ResultData.Efficiency;
							}
						}
					}
				}
				// The fraction is turned into percent, so 0.95 shows as 95. NaN stays NaN.
				return result * 100;
			}
		}

		/// <summary>
		/// A well outside any replicate group shows its own Ct. Grouped wells read the text
		/// report's Ct average for the group, path and term, with no recomputation here.
		/// </summary>
		public double CtAvgTreatInd
		{
			get
			{
				if (Replicate == -1)
				{
					return Ct;
				}
				return this.GetCurrentTextReportAnalysisResults().GetCtAverage(r_plateIndex, Replicate, r_pathIndex, r_fluorescenceType);
			}
		}

		/// <summary>
		/// Computes the group average locally instead of asking the text report, as CtAvgTreatInd
		/// does.
		/// </summary>
		public double CtAvg
		{
			get
			{
				double result = double.NaN;
				// A well outside any replicate group shows its own Ct.
				if (Replicate == -1)
					return this.Ct;

				// The replicate info, indexed by group number, gives the well indexes of that
				// group's members.
				ReplicateInfo indexes = r_plateProtocol.GetReplicateInfo();
				IntegerVector rep_idxs = indexes[Replicate];
				if (r_model.AnalysisModel != null && r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
				{
					var ctResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult] as ThresholdAnalysisResult;

					// The stored cycle values are summed as they are, with no +1 added as Ct does.
					// For example, selected members storing 20.0 and 22.0, plus an unselected one,
					// average to 21.0.
					double result_sum = 0;
					int n = 0;
					foreach (int index in rep_idxs)
					{
						// Only the selected members of the replicate group are counted.
						if (r_model[r_plateIndex].PlateSetupScreenModel.ShallowPlateSelection.IsSelected(index))
						{
							// The key is the row's AnalysisTerm, and members whose stored Ct is
							// NaN are left out of both the sum and the count.
							if (ctResult.ThresholdCycleResults.ContainsKey(AnalysisTerm) && !double.IsNaN(ctResult.ThresholdCycleResults[AnalysisTerm][r_plateIndex, index, r_pathIndex]))
							{
								result_sum += ctResult.ThresholdCycleResults[AnalysisTerm][r_plateIndex, index, r_pathIndex];
								n += 1;
							}
						}
					}
					// When no member has a Ct, n is 0 and 0/0 gives NaN.
					result = result_sum / n;
				}
				return result;
			}
		}

		/// <summary>
		/// Grouped wells read the group's Ct standard deviation from the text report for this
		/// plate, path and term.
		/// </summary>
		public double CtSDTreatInd
		{
			get
			{
				// A single well has no spread, so SD is NaN outside replicate groups.
				if (Replicate == -1)
				{
					return double.NaN;
				}
				return this.GetCurrentTextReportAnalysisResults().GetCtStandardDeviation(r_plateIndex, Replicate, r_pathIndex, r_fluorescenceType);
			}
		}

		/// <summary>
		/// Returns the constant 1 for every row.
		/// </summary>
		public double DeltaDeltaCt
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Returns the RQN field of the entry stored under the RQC result type. In non-Experiment
		/// modes the lookup needs a further key, this row's target, and each level is checked
		/// before indexing.
		/// </summary>
		public double RQN
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					var relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
					if (relativeQuantityResult != null)
					{
						// Individual mode reads per-term results; other modes also key by target
						// dye name.
						if (m_analysisMode == AnalysisMode.Experiment)
						{
							if (relativeQuantityResult.RelativeQuantityResults.ContainsKey(r_fluorescenceType))
							{
								var relativeQuantityTermResult = relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType];
								if (relativeQuantityTermResult != null && relativeQuantityTermResult.ContainsKey(ResultType.RQC)
									&& relativeQuantityTermResult[ResultType.RQC].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
								{
									result = relativeQuantityTermResult[ResultType.RQC][r_plateIndex, r_wellIndex, r_pathIndex].RQN;
								}
							}
						}
						else
						{
							if (relativeQuantityResult.RelativeQuantityResultsForDye.ContainsKey(r_fluorescenceType))
							{
								var relativeQuantityTermResult = relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType];
								if (relativeQuantityTermResult != null && relativeQuantityTermResult.ContainsKey(ResultType.RQC)
									&& relativeQuantityTermResult[ResultType.RQC].ContainsKey(this.Target)
									&& relativeQuantityTermResult[ResultType.RQC][this.Target].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
								{
									result = relativeQuantityTermResult[ResultType.RQC][this.Target][r_plateIndex, r_wellIndex, r_pathIndex].RQN;
								}
							}
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Same routing as RQN, but under the RQCCtAverage result type, so the RQN comes from the
		/// group-averaged Ct.
		/// </summary>
		public double RQN_Avg
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					var relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
					if (relativeQuantityResult != null)
					{
						if (m_analysisMode == AnalysisMode.Experiment)
						{
							if (relativeQuantityResult.RelativeQuantityResults.ContainsKey(r_fluorescenceType)
								&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType].ContainsKey(ResultType.RQCCtAverage)
								&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCCtAverage].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
							{
								result = relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCCtAverage][r_plateIndex, r_wellIndex, r_pathIndex].RQN;
							}
						}
						else
						{
							if (relativeQuantityResult.RelativeQuantityResultsForDye.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType].ContainsKey(ResultType.RQCCtAverage)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCCtAverage].ContainsKey(this.Target)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCCtAverage][this.Target].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
							{
								result = relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCCtAverage][this.Target][r_plateIndex, r_wellIndex, r_pathIndex].RQN;
							}
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// The normalizer standard deviation is keyed by term and then by the analysis mode itself.
		/// There is no target level, whatever the mode.
		/// </summary>
		public double RQN_SD
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					var relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
					if (relativeQuantityResult != null
						&& relativeQuantityResult.NormalizerStandardDeviationValues.ContainsKey(r_fluorescenceType)
						&& relativeQuantityResult.NormalizerStandardDeviationValues[r_fluorescenceType].ContainsKey(m_analysisMode)
						&& relativeQuantityResult.NormalizerStandardDeviationValues[r_fluorescenceType][m_analysisMode].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
					{
						result = relativeQuantityResult.NormalizerStandardDeviationValues[r_fluorescenceType][m_analysisMode][r_plateIndex, r_wellIndex, r_pathIndex];
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Same keying as RQN_SD, reading the normalizer coefficient of variation.
		/// </summary>
		public double RQN_Cv
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					var relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
					if (relativeQuantityResult != null
						&& relativeQuantityResult.NormalizerCVValues.ContainsKey(r_fluorescenceType)
						&& relativeQuantityResult.NormalizerCVValues[r_fluorescenceType].ContainsKey(m_analysisMode)
						&& relativeQuantityResult.NormalizerCVValues[r_fluorescenceType][m_analysisMode].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
					{
						result = relativeQuantityResult.NormalizerCVValues[r_fluorescenceType][m_analysisMode][r_plateIndex, r_wellIndex, r_pathIndex];
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Same routing as RQN, but it returns the RQC field of the stored entry.
		/// </summary>
		public double RQC
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					var relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
					if (relativeQuantityResult != null)
					{
						if (m_analysisMode == AnalysisMode.Experiment)
						{
							if (relativeQuantityResult.RelativeQuantityResults.ContainsKey(r_fluorescenceType)
								&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType].ContainsKey(ResultType.RQC)
								&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQC].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
							{
								result = relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQC][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
							}
						}
						else
						{
							if (relativeQuantityResult.RelativeQuantityResultsForDye.ContainsKey(r_fluorescenceType)
								&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType].ContainsKey(ResultType.RQC)
								&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQC].ContainsKey(this.Target)
								&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQC][this.Target].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
							{
								result = relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQC][this.Target][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
							}
						}
					}
				}

				return result;
			}
		}

		public double FoldChangeToCalibrator
		{
			// Log base 2 of the calibrator-relative quantity: an RQC of 8 gives 3 and an RQC of 1
			// gives 0. Zero gives negative infinity and NaN stays NaN.
			get { return System.Math.Log(this.RQC, 2); }
		}

		/// <summary>
		/// Same routing as RQN_Avg, returning the RQC field of the averaged entry.
		/// </summary>
		public double RQC_Avg
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					var relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
					if (relativeQuantityResult != null)
					{
						if (m_analysisMode == AnalysisMode.Experiment)
						{
							if (relativeQuantityResult.RelativeQuantityResults.ContainsKey(r_fluorescenceType)
								&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType].ContainsKey(ResultType.RQCCtAverage)
								&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCCtAverage].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
							{
								result = relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCCtAverage][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
							}
						}
						else
						{
							if (relativeQuantityResult.RelativeQuantityResultsForDye.ContainsKey(r_fluorescenceType)
								&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType].ContainsKey(ResultType.RQCCtAverage)
								&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCCtAverage].ContainsKey(this.Target)
								&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCCtAverage][this.Target].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
							{
								result = relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCCtAverage][this.Target][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
							}
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// The calibrator standard deviation is keyed by term and mode, like RQN_SD.
		/// </summary>
		public double RQC_SD
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					var relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
					if (relativeQuantityResult != null
						&& relativeQuantityResult.CalibratorStandardDeviationValues.ContainsKey(r_fluorescenceType)
						&& relativeQuantityResult.CalibratorStandardDeviationValues[r_fluorescenceType].ContainsKey(m_analysisMode)
						&& relativeQuantityResult.CalibratorStandardDeviationValues[r_fluorescenceType][m_analysisMode].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
					{
						result = relativeQuantityResult.CalibratorStandardDeviationValues[r_fluorescenceType][m_analysisMode][r_plateIndex, r_wellIndex, r_pathIndex];
					}
				}

				return result;
			}
		}

		/// <summary>
		/// The calibrator coefficient of variation is keyed by term and mode.
		/// </summary>
		public double RQC_Cv
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					var relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
					if (relativeQuantityResult != null
						&& relativeQuantityResult.CalibratorCVValues.ContainsKey(r_fluorescenceType)
						&& relativeQuantityResult.CalibratorCVValues[r_fluorescenceType].ContainsKey(m_analysisMode)
						&& relativeQuantityResult.CalibratorCVValues[r_fluorescenceType][m_analysisMode].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
					{
						result = relativeQuantityResult.CalibratorCVValues[r_fluorescenceType][m_analysisMode][r_plateIndex, r_wellIndex, r_pathIndex];
					}
				}

				return result;
			}
		}

		public double RQC_Avg_Minus_1
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ErrorBarsAnalysisResult))
				{
					var errorBarsResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ErrorBarsAnalysisResult] as ErrorBarsAnalysisResult;
					if (errorBarsResult != null)
					{
						// Error bars exist only with replicates on and are looked up by plate,
						// term, target and replicate group; otherwise the result is NaN.
						if (r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
						{
							Dictionary<int, TermDyeReplicateDataSet<ErrorBarInfo>> errorBarResult;
							// Experiment mode uses the plain error-bar set, and other modes the
							// set kept by target. Both are nested by plate, term, target and
							// replicate group.
							if (AnalysisMode == AnalysisMode.Experiment)
								errorBarResult = errorBarsResult.ErrorBarResult;
							else
								 errorBarResult = errorBarsResult.ErrorBarResultByTarget;

							if (errorBarResult.ContainsKey(r_plateIndex)
								&& errorBarResult[r_plateIndex].ContainsKey(r_fluorescenceType)
								&& errorBarResult[r_plateIndex][r_fluorescenceType].ContainsKey(this.Target)
								&& errorBarResult[r_plateIndex][r_fluorescenceType][this.Target].ContainsKey(this.Replicate))
							{
								// Reads the lower bound stored for this row's replicate group.
								result = errorBarResult[r_plateIndex][r_fluorescenceType][this.Target][this.Replicate].LowerSem;
							}
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Same lookups as RQC_Avg_Minus_1; the result is the upper bound stored for the group.
		/// </summary>
		public double RQC_Avg_Plus_1
		{
			get
			{
				double result = double.NaN;

				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ErrorBarsAnalysisResult))
				{
					var errorBarsResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ErrorBarsAnalysisResult] as ErrorBarsAnalysisResult;
					if (errorBarsResult != null)
					{
						if (r_model[r_plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
						{
							Dictionary<int, TermDyeReplicateDataSet<ErrorBarInfo>> errorBarResult;
							if (AnalysisMode == AnalysisMode.Experiment)
								errorBarResult = errorBarsResult.ErrorBarResult;
							else
								errorBarResult = errorBarsResult.ErrorBarResultByTarget;

							if (errorBarResult.ContainsKey(r_plateIndex)
								&& errorBarResult[r_plateIndex].ContainsKey(r_fluorescenceType)
								&& errorBarResult[r_plateIndex][r_fluorescenceType].ContainsKey(this.Target)
								&& errorBarResult[r_plateIndex][r_fluorescenceType][this.Target].ContainsKey(this.Replicate))
							{
								result = errorBarResult[r_plateIndex][r_fluorescenceType][this.Target][this.Replicate].UpperSem;
							}
						}
					}
				}

				return result;
			}
		}

		public double RQC_Avg_Minus_1_Ct_SD
		{
			get
			{
				double result = double.NaN;

				RelativeQuantityAnalysisResult relativeQuantityResult = null;

				// The relative-quantity result is fetched once and shared by both lookups below.
				// When it is absent, both are skipped and NaN is returned.
				if (r_model.AnalysisModel != null
				&& r_model.AnalysisModel.PlateAnalysis != null
				&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
				}

				if (relativeQuantityResult != null)
				{
					if (m_analysisMode == AnalysisMode.Experiment)
					{
						if (relativeQuantityResult.RelativeQuantityResults.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType].ContainsKey(ResultType.RQCAvgMinusStandardDeviation)
							&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							result = relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
						}
					}
					else
					{
						if (relativeQuantityResult.RelativeQuantityResultsForDye.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType].ContainsKey(ResultType.RQCAvgMinusStandardDeviation)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation].ContainsKey(this.Target)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation][this.Target].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							result = relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation][this.Target][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
						}
					}
				}

				// The second lookup replaces the first result, so this returns the plus-one-SD
				// value.
				double avgValue = double.NaN;
				if (relativeQuantityResult != null)
				{
					if (m_analysisMode == AnalysisMode.Experiment)
					{
						if (relativeQuantityResult.RelativeQuantityResults.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType].ContainsKey(ResultType.RQCAvgPlusStandardDeviation)
							&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							avgValue = relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
						}
					}
					else
					{
						if (relativeQuantityResult.RelativeQuantityResultsForDye.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType].ContainsKey(ResultType.RQCAvgPlusStandardDeviation)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation].ContainsKey(this.Target)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation][this.Target].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							avgValue = relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation][this.Target][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
						}
					}
				}
				result = avgValue;

				return result;
			}
		}

		public double RQC_Avg_Plus_1_Ct_SD
		{
			get
			{
				double result = double.NaN;
				RelativeQuantityAnalysisResult relativeQuantityResult = null;

				// The result is fetched once for both lookups, as in the minus variant.
				if (r_model.AnalysisModel != null
				&& r_model.AnalysisModel.PlateAnalysis != null
				&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
				{
					relativeQuantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
				}

				if (relativeQuantityResult != null)
				{
					if (m_analysisMode == AnalysisMode.Experiment)
					{
						if (relativeQuantityResult.RelativeQuantityResults.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType].ContainsKey(ResultType.RQCAvgPlusStandardDeviation)
							&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							result = relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
						}
					}
					else
					{
						if (relativeQuantityResult.RelativeQuantityResultsForDye.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType].ContainsKey(ResultType.RQCAvgPlusStandardDeviation)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation].ContainsKey(this.Target)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation][this.Target].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							result = relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgPlusStandardDeviation][this.Target][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
						}
					}
				}

				// As in the minus variant, the second lookup wins, so this returns the
				// minus-one-SD value.
				double avgValue = double.NaN;
				if (relativeQuantityResult != null)
				{
					if (m_analysisMode == AnalysisMode.Experiment)
					{
						if (relativeQuantityResult.RelativeQuantityResults.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType].ContainsKey(ResultType.RQCAvgMinusStandardDeviation)
							&& relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							avgValue = relativeQuantityResult.RelativeQuantityResults[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
						}
					}
					else
					{
						if (relativeQuantityResult.RelativeQuantityResultsForDye.ContainsKey(r_fluorescenceType)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType].ContainsKey(ResultType.RQCAvgMinusStandardDeviation)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation].ContainsKey(this.Target)
							&& relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation][this.Target].HasValue(r_plateIndex, r_wellIndex, r_pathIndex))
						{
							avgValue = relativeQuantityResult.RelativeQuantityResultsForDye[r_fluorescenceType][ResultType.RQCAvgMinusStandardDeviation][this.Target][r_plateIndex, r_wellIndex, r_pathIndex].RQC;
						}
					}
				}
				result = avgValue;

				return result;
			}
		}

		public int MeltSmoothingNumberofPoints
		{
			get
			{
				if (r_model.AnalysisModel != null
				&& r_model.AnalysisModel.PlateAnalysis != null
				&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
				{
					var analysisResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult] as MeltCurveAnalysisResult;
					// Smoothing points are reported only when smoothing is applied; 0 means none.
					if (analysisResult != null && analysisResult.ApplySmoothing)
					{
						return analysisResult.SGFilterPoints;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Returns the melt result's Normalization value as text, or an empty string when no melt
		/// analysis result exists.
		/// </summary>
		public String MeltNormalization
		{
			get
			{
				if (r_model.AnalysisModel != null
				&& r_model.AnalysisModel.PlateAnalysis != null
				&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
				{
					var analysisResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult] as MeltCurveAnalysisResult;
					if (analysisResult != null)
					{
						string sgNumber = string.Empty;
						sgNumber = analysisResult.Normalization.ToString();
						return sgNumber ;
					}
				}
				return string.Empty;
			}
		}

		public double Tm1
		{
			get
			{
				// Tm1 to Tm6 read melt peaks 0 to 5; a missing peak gives NaN.
				return GetTmProduct(0);
			}
		}

		public double Tm2
		{
			get
			{
				return GetTmProduct(1);
			}
		}

		public double Tm3
		{
			get
			{
				return GetTmProduct(2);
			}
		}

		public double Tm4
		{
			get
			{
				return GetTmProduct(3);
			}
		}

		public double Tm5
		{
			get
			{
				return GetTmProduct(4);
			}
		}

		public double Tm6
		{
			get
			{
				return GetTmProduct(5);
			}
		}

		/// <summary>
		/// Returns a plate-wide distinct percentage, or NaN when no standard-curve result exists or
		/// the path's dye does not match.
		/// </summary>
		public double Distinct
		{
			get
			{
				if (r_model.AnalysisModel != null
					&& r_model.AnalysisModel.PlateAnalysis != null
					&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
				{
					var quantityResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;
					if (quantityResult != null)
					{
						var currentPath = GetCurrentPlateProtocolPath();

						// Distinct percentage is shown only for paths assigned the SYBR dye name,
						// rounded to two decimals of a percent.
						if (currentPath.AssignedDyeName == "SYBR")
						return System.Math.Round(quantityResult.GetDistinctPercentage(r_plateIndex, false) * 100, 2);
					}
				}
				return double.NaN;
			}
		}

		public string HRMManualCall
		{
			get
			{
				// Non-unknown wells never take a manual call; the three positive-control types
				// show their own well type instead.
				if (this.WellType != QpcrWellType.UNKNOWN.Abbreviation)
				{
					if (WellType == QpcrWellType.ALLELE_A_POSITIVE_CONTROL.Abbreviation ||
						WellType == QpcrWellType.ALLELE_B_POSITIVE_CONTROL.Abbreviation ||
						WellType == QpcrWellType.MIXED_POSITIVE_CONTROL.Abbreviation)
					{
						return WellType;
					}
					return string.Empty;
				}
				// For unknown wells the manual call is shown only once HRM calibration offsets
				// exist.
				if (this.Model[this.PlateIndex].AnalysisScreenModel.HRMCalibrationData != null &&
					this.Model[this.PlateIndex].AnalysisScreenModel.HRMCalibrationData.TemperatureOffsetList.Count() > 0)
				{
					// The stored call is an allele group name on this well's path. It is turned
					// into its configured label below.
					var alleleGroup = this.GetCurrentPlateProtocolPath().HRMManualCall;
					if (!string.IsNullOrEmpty(alleleGroup))
					{
						return GetHRMManualCallLabel(alleleGroup);
					}

					return string.Empty;
				}
				return string.Empty;
			}
			set
			{
				// Only unknown wells accept a call, and an unchanged value returns before
				// notifying or marking settings changed.
				if (this.WellType != QpcrWellType.UNKNOWN.Abbreviation
					|| GetCurrentPlateProtocolPath().HRMManualCall == value)
				{
					return;
				}
				// Writes into the shared plate protocol path, so any other view reading that path
				// sees the new call.
				this.GetCurrentPlateProtocolPath().HRMManualCall = value;
				this.RaisePropertyChanged(() => HRMManualCall);
				if (m_experimentService != null)
				{
					// Marks the analysis settings of the selected experiment as changed.
					m_experimentService.GetUndoRedoManager(m_experimentService.SelectedExperimentKey, "AnalysisSettings").IsChanged = true;
				}
			}
		}

		public bool IsChecked
		{
			get
			{
				// With the HRM feature off, no well reads as ticked, whatever is stored.
				if (!ApplicationConfigurations.EnableHRMFeature)
				{
					return false;
				}
				// Reading clears a stored tick on non-unknown wells, so this getter writes to the
				// protocol.
				if (this.WellType != QpcrWellType.UNKNOWN.Abbreviation && GetCurrentPlateProtocolPath().IsChecked)
				{
					GetCurrentPlateProtocolPath().IsChecked = false;
				}
				return this.GetCurrentPlateProtocolPath().IsChecked;
			}
			set
			{
				// The setter does not check well type or compare old and new values; every set
				// notifies and marks settings changed.
				this.GetCurrentPlateProtocolPath().IsChecked = value;
				this.RaisePropertyChanged(() => this.IsChecked);
				if (m_experimentService != null)
				{
					m_experimentService.GetUndoRedoManager(m_experimentService.SelectedExperimentKey, "AnalysisSettings").IsChanged = true;
				}
			}
		}

		#endregion

		public bool GetDisplayValue(string fieldName, out string displayValue)
		{

			// Always returns true; the text comes from the presenter.
			displayValue = r_presenter.GetDisplayValue(fieldName);

			return true;
		}

		#region Private Methods

		/// <summary>
		/// Uses the cached protocol, not a fresh lookup through r_model.
		/// </summary>
		private IPlateProtocolWell GetCurrentPlateProtocolWell()
		{
			return r_plateProtocol[r_wellIndex];
		}

		/// <summary>
		/// The optical path of this row's well, selected by path index, from the cached protocol.
		/// </summary>
		private IPlateProtocolOpticalPath GetCurrentPlateProtocolPath()
		{
			return r_plateProtocol[r_wellIndex][r_pathIndex];
		}

		/// <summary>
		/// Returns null when any link in the chain is missing, or when the stored entry is not a
		/// WellAnalysisResult, because of the as-cast.
		/// </summary>
		private WellAnalysisResult GetCurrentWellAnalysisResult()
		{
			if (r_model.AnalysisModel != null &&
				r_model.AnalysisModel.PlateAnalysis != null &&
				r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.WellAnalysisResult))
			{
				return r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.WellAnalysisResult] as WellAnalysisResult;
			}

			return null;
		}

		/// <summary>
		/// Returns null under the same conditions, for the text report results.
		/// </summary>
		private TextReportAnalysisResults GetCurrentTextReportAnalysisResults()
		{
			if (r_model.AnalysisModel != null &&
				r_model.AnalysisModel.PlateAnalysis != null &&
				r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.TextReportAnalysisResult))
			{
				return r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.TextReportAnalysisResult]
					as TextReportAnalysisResults;
			}

			return null;
		}

		/// <summary>
		/// Returns null under the same conditions, for the scatter-plot result.
		/// </summary>
		private ScatterPlotAnalysisResult GetCurrentScatterPlotAnalysisResult()
		{
			if (r_model.AnalysisModel != null &&
				r_model.AnalysisModel.PlateAnalysis != null &&
				r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ScatterPlotAnalysisResult))
			{
				return r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ScatterPlotAnalysisResult]
					as ScatterPlotAnalysisResult;
			}

			return null;
		}

		private string GetCurrentWellAbbreviatedName()
		{
			int columnCount = r_plateProtocol.ColumnCount;
            bool useReplicates = this.Model[this.PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
			if (columnCount > 0)
			{
				if (useReplicates)
				{
					// With replicates on, only wells that belong to no replicate group (index
					// below zero) get a name; grouped wells show the three-dash placeholder
					// instead.
					if (r_model[r_plateIndex].PlateSetupScreenModel.PlateProtocol[r_wellIndex].ReplicateIndex < 0)
					{
						// Well names are row letter plus one-based column. With 12 columns, well
						// index 13 gives row 13/12 = 1 ('B') and column 13%12+1 = 2, so "B2".
						int index = (r_wellIndex % columnCount) + 1;
						int index1 = r_wellIndex / columnCount;
						// Adding the row number to the byte value of 'A' and casting to char gives
						// the letter. Concatenating that char with the column string forms the
						// name.
						return (Char)(index1 + (Byte)'A') + index.ToString();
					}
					else
					{
						return LocalizationManager.ThreeDash;
					}
				}
				// Without replicates, every well gets a row-letter and column name, whatever its
				// replicate index.
				int index21 = (r_wellIndex % columnCount) + 1;
				int index11 = r_wellIndex / columnCount;
				return (Char)(index11 + (Byte)'A') + index21.ToString();
			}
			// A protocol with no columns yields an empty name, which also avoids dividing by zero
			// below.
			return string.Empty;
		}

		private bool IsReferenceDye()
		{
			// The reference path is found by comparing the protocol's reference dye index with
			// this row's optical path index.
			return r_plateProtocol.ReferenceDyeIndex == this.PathIndex;
		}
		#endregion
		#region Equals and GetHashCode implementation for IEquatable


		public override int GetHashCode()
		{
			// Hash packs plate, well and path into one int: plate 0, well 5, path 2 gives 500000*1
			// + 100*5 + 2 = 500502. Equal rows (same plate, well, path) always hash equal, which
			// is all Equals needs; Replicate is compared in Equals but not hashed.
			return 500000 * (r_plateIndex + 1) + 100 * r_wellIndex + r_pathIndex;
		}

		/// <summary>
		/// Two rows are equal when plate, well, replicate and optical path indexes all match, even
		/// if they are different instances or differ in dye or analysis term.
		/// </summary>
		public bool Equals(IResultDataRowItem other)
		{
			//Check whether the compared object is null.
			if (Object.ReferenceEquals(other, null)) return false;

			//Check whether the compared object references the same data.
			if (Object.ReferenceEquals(this, other)) return true;

			//Check whether the items' indices are equal.
			if (r_plateIndex.Equals(other.PlateIndex) && r_wellIndex.Equals(other.WellIndex) && Replicate.Equals(other.Replicate) && r_pathIndex.Equals(other.PathIndex))
				return true;

			// Any other combination, including the same well and path on a different plate, is
			// unequal.
			return false;
		}


		#endregion
		#region private tooling

		/// <summary>
		/// Returns a label only when the HRM feature is enabled and the plate's criteria hold HRM
		/// manual-call data; otherwise it returns an empty string.
		/// </summary>
		private string GetHRMManualCallLabel(string alleleGroup)
		{
			HRMManualCallData data = this.Model[this.PlateIndex].AnalysisScreenModel.AnalysisCriteria.HRMManualCallData;
			if (ApplicationConfigurations.EnableHRMFeature && data != null)
			{
				// Stored allele group names map to the configured labels; any other name gives an
				// empty label.
				switch (alleleGroup)
				{
					case "Allele A":
						return data.AlleleALabel;
					case "Allele B":
						return data.AlleleBLabel;
					case "Hetero":
						return data.HeteroLabel;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the melt peak at the given position for this plate, well and path, or NaN when
		/// there is no melt result or too few peaks.
		/// </summary>
		private double GetTmProduct(int index)
		{
			if (r_model.AnalysisModel != null
				&& r_model.AnalysisModel.PlateAnalysis != null
				&& r_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
			{
				var meltCurveResult = r_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult] as MeltCurveAnalysisResult;
				if (meltCurveResult != null)
				{
					// A dissociation term outside the four handled below leaves this empty vector,
					// so the length check fails and NaN is returned.
					IDoubleVector list=new DoubleVector();
					// The melt curve is picked by the dissociation term, under which the analysis
					// keeps the melt results, whichever plot's term the row has.
					AnalysisTerm meltTerm = r_model.AnalysisModel.TermSettings.DissociationTerm;
					if (meltTerm == AnalysisTerm.MinusR)
						list = meltCurveResult.RDash.GetTmProducts(r_plateIndex, r_wellIndex, r_pathIndex);
					else if (meltTerm == AnalysisTerm.R)
						list = meltCurveResult.RValues.GetTmProducts(r_plateIndex, r_wellIndex, r_pathIndex);
					else if (meltTerm == AnalysisTerm.Rn)
						list = meltCurveResult.RNValues.GetTmProducts(r_plateIndex, r_wellIndex, r_pathIndex);
					else if (meltTerm == AnalysisTerm.MinusRn)
						list = meltCurveResult.RNDash.GetTmProducts(r_plateIndex, r_wellIndex, r_pathIndex);
					// The null check covers a GetTmProducts call that returns nothing. An index
					// past the last peak, such as Tm6 on a curve with two peaks, gives NaN.
					if (list != null && list.Length > index)
					{
						return list[index];
					}
				}
			}
			return double.NaN;
		}

		#endregion
	}
}
