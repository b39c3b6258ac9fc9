/*
 * Turns one analysis result row into the text shown in each column of a results grid.
 * GetDisplayValue maps a column key to a per-column method. Each method runs an ordered chain of
 * checks (missing instrument data, missing reference dye, reference, normalizer or calibrator
 * roles, missing controls or standards, NaN values backed by an error lookup) and formats the
 * number only when every check passes. The constructor captures the row, its plate's protocol, the
 * plate analysis error lists and the instrument-data flag; the column methods otherwise read the
 * live model on each call. HasErrors builds an error key whose shape depends on the error type,
 * and any exception raised while a column is computed becomes the text "Error".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Util;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// One instance serves one row, and every lookup is keyed by the row's PlateIndex, WellIndex
    /// and PathIndex. The constructor indexes the model by PlateIndex without the PlateCount guard
    /// that GetDisplayValue applies, so the row's plate must exist when the presenter is built.
    /// </summary>
    public class ResultDataRowItemPresenter
    {
        /// <summary>
        /// Fixed cell texts. Unlike the melt On/Off text, which comes from LocalizationManager,
        /// these are not localized.
        /// </summary>
        private const string NO_DATA = "No data";
        private const string NO_CQ = "No Cq";
        private const string NO_INSTRUMENT_DATA = "No Instrument Data";
        private const string BASELINE_CORRECTION_ERROR = "Baseline Correction Error";
        private const string NO_REFERENCE = "No Reference";
        private const string REFERENCE = "Reference";
        private const string R = "R";
        private const string NORMALIZER = "Normalizer";
        private const string CALIBRATOR = "Calibrator";
        private const string BACKGROUND_ERROR = "Background Error";
        private const string NOT_AVAILABLE = "N/A";

        /// <summary>
        /// Source of every value and index shown; the presenter reads its properties but never
        /// assigns to them.
        /// </summary>
        private readonly ResultDataRowItem r_resultDataRow;
        private bool m_isBaselineCorrectionError;
        /// <summary>
        /// Indexed first by well and then by path. Its ReferenceDyeIndex is compared with the row's
        /// PathIndex to find the reference dye, and a negative value leads the columns to report
        /// "No Reference".
        /// </summary>
        private readonly IPlateProtocolModel r_plateProtocol;
        /// <summary>
        /// Keyed by error type. Left null when the model has no plate analysis at construction
        /// time, and read only through HasErrors.
        /// </summary>
        private readonly Dictionary<ErrorType, IErrorList> r_analysisErrors;
        /// <summary>
        /// The true initializer is always replaced in the constructor; the field then holds the
        /// plate's HaveData value for the life of the presenter.
        /// </summary>
        private readonly bool r_hasData = true;
        /// <summary>
        /// Used only to ask whether the selected experiment supports MEA, which turns off the HRM
        /// N/A override for the melt columns.
        /// </summary>
        private Infrastructure.IExperimentService m_experimentService;
        /// <summary>
        /// Step order matters: the plate protocol must be assigned before CheckBackgroundError,
        /// which scans it. isBaselineCorrectionError comes from the caller and is not recomputed
        /// here.
        /// </summary>
        public ResultDataRowItemPresenter(ResultDataRowItem rowItem, bool isBaselineCorrectionError)
        {
            r_resultDataRow = rowItem;
            // Both the plate protocol and the reference-dye checks throughout this class come from
            // the row's own plate.
            r_plateProtocol = r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.PlateProtocol;
            // When set, this turns dRLast and relative-quantity cells into "Baseline Correction
            // Error" after the no-data and reference checks.
            m_isBaselineCorrectionError = isBaselineCorrectionError;
            if (r_resultDataRow.Model.AnalysisModel.PlateAnalysis != null)
            {
                r_analysisErrors = r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisErrors;
            }
            CheckBackgroundError();
            // The no-data flag is read once, when the presenter is built. Instrument data arriving
            // later is not seen by this instance, except in GetPlateReadDisplayMessage, which
            // rereads HaveData.
            r_hasData = r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateRunInstrumentData.HaveData;
            // Resolved once per presenter through the global service locator, so a locator must be
            // configured before any row is presented.
            m_experimentService = ServiceLocator.Current.GetInstance<Infrastructure.IExperimentService>();
        }

        /// <summary>
        /// Returns true only when the list for this error type exists, reports any errors, and
        /// contains one matching this row's key. Example: a THRESHOLD_CYCLE error recorded for
        /// plate 0, well 12, path 1 matches only the row with those three indexes.
        /// </summary>
        private bool HasErrors(ErrorType errorType)
        {
            ErrorParam errorParam = null;
            // Which fields identify the error depends on the error type. Adding an ErrorType that
            // should be looked up requires adding it to the matching case group.
            switch (errorType)
            {
                case ErrorType.BaselineCorrectionEndCycleError:
                case ErrorType.BaselineCorrectionStartCycleError:
                case ErrorType.THRESHOLD_CYCLE:
                case ErrorType.FinalCallError:
                case ErrorType.DRnError:
                case ErrorType.StandardCurveExperimentError:
                case ErrorType.RQCommonError:
                case ErrorType.DRError:
                case ErrorType.CompuationOfRFailed:
                case ErrorType.RError:
                    // Per-well errors: the key is plate, well and path, so only this row's exact
                    // well and dye match.
                    errorParam = new WellPathErrorParam(r_resultDataRow.PlateIndex, r_resultDataRow.WellIndex,
                                                        r_resultDataRow.PathIndex);
                    break;

                case ErrorType.ErrorBarsComputationError:
                    // Error-bar errors are shared by a replicate group: every row with the same
                    // plate, term, dye and replicate index gets the same answer.
                    errorParam = new ErrorBarErrorParam(r_resultDataRow.PlateIndex, r_resultDataRow.AnalysisTerm, r_resultDataRow.Dye, r_resultDataRow.Replicate);
                    break;

                // Threshold and standard-curve errors are per dye on a plate, so all rows for that
                // plate, term and dye report them together.
                case ErrorType.ThresholdFluorescenceErrorType:
                case ErrorType.StandardCurveError:
                    errorParam = new ThersholdFluroscenceErrorParam(r_resultDataRow.PlateIndex, r_resultDataRow.AnalysisTerm, r_resultDataRow.Dye);
                    break;
            }

            // Each error type is keyed by a different parameter shape: well/path, error bar
            // (plate, term, dye, replicate), dye/well/path, or plate/term/dye for threshold and R
            // squared. An error type not listed in the switch passes a null parameter to
            // ContainsError. What that returns is decided by the error list, not here.
            return r_analysisErrors.ContainsKey(errorType) && r_analysisErrors[errorType].HasErrors && r_analysisErrors[errorType].ContainsError(errorParam);
        }

        /// <summary>
        /// Returns the text for one cell. Column methods that copy a row string as-is (SampleName,
        /// WellNamesToDisplay, genotype, final call) can return null.
        /// </summary>
        public string GetDisplayValue(string fieldName)
        {
            // With no plates loaded, every column is blank. This check comes before any indexing
            // into the model by PlateIndex.
            if (r_resultDataRow.Model.PlateCount <= 0)
            {
                return string.Empty;
            }
            
            string value = string.Empty;

            // The catch has no filter, so a reflection failure, a bad cast, a missing dictionary
            // key or a null reference in any column method all end as "Error" instead of reaching
            // the grid.
            try
            {
               
                // The field name is the column key. Unknown keys show "Ignored", and the three
                // RelQtyToStd keys are left blank on purpose because of the break with no
                // assignment.
                switch (fieldName)
                {
                    // For example, Replicate 2 shows "2" in both modes; only a negative index
                    // differs between them.
                    case "Replicate":
                        // With UseReplicate on, a negative replicate index falls back to the well
                        // name. With it off, a negative index shows "--".
                        value = r_resultDataRow.UseReplicate ? r_resultDataRow.Replicate >= 0 ? r_resultDataRow.Replicate.ToString() : r_resultDataRow.Well : r_resultDataRow.Replicate >= 0 ? r_resultDataRow.Replicate.ToString() : "--";
                        break;
                    // Copied as stored, without the reflection read, so a null name passes through
                    // as null instead of becoming "Error".
                    case "SampleName":
                        value = r_resultDataRow.SampleName;
                        break;
                    case "WellNamesToDisplay":
                        value = r_resultDataRow.WellNamesToDisplay;
                        break;
                    // These keys are also row property names. GetDefaultTextFieldValue reads the
                    // property of the same name, so renaming a row property turns its column into
                    // "Error".
                    case "PlateName":
                    case "Well":
                    case "Dye":
                    case "Target":
                    case "Distinct":
                    case "WellType":
                    case "PlateIndex":
                        value = GetDefaultTextFieldValue(fieldName);
                        break;
                    // Final call and genotype share the plate-read override for multiplex
                    // quantitation protocols, which runs before their own checks.
                    case "FinalCall":
                        value = GetFinalCallValue();
                        break;
                    case "Genotype":
                        value = GetGenotypeValue();
                        break;
                    // Baseline columns have no instrument-data check: they show the stored cycle
                    // even before instrument data exists.
                    case "BaselineStartCycle":
                        value = GetBaselineStartCycleValue();
                        break;
                    case "BaselineEndCycle":
                        value = GetBaselineEndCycleValue();
                        break;
                    case "Threshold":
                        value = GetThresholdValue();
                        break;
                    // RSq, Slope and Efficiency share the standard-curve checks but apply them in
                    // different orders; see each method.
                    case "RSq":
                        value = GetRSqValue();
                        break;
                    case "Slope":
                        value = GetSlopeValue();
                        break;
                    case "Efficiency":
                        value = GetEfficiencyValue();
                        break;
                    case "QuantitySD":
                        value = GetQuantitySDValue();
                        break;
                    case "Ct":
                        value = GetCtValue();
                        break;
                    case "CtAvgTreatInd":
                        value = GetCtAvgTreatIndValue();
                        break;
                    case "CtSDTreatInd":
                        value = GetCtSDTreatIndValue();
                        break;
                    case "Quantity":
                        value = GetQuantityValue();
                        break;
                    case "QuantityAverage":
                        value = GetQuantityAverageValue();
                        break;
                    // The column key is also the row property read by reflection, so each key
                    // needs a property of that name whose text is empty or numeric.
                    case "RQN":
                    case "RQN_Avg":
                    case "RQN_SD":
                    case "RQN_Cv":
                        value = GetRQNFieldValue(fieldName);
                        break;
                    // RQC keys also name row properties. DeltaDeltaCt has an extra efficiency gate
                    // that can blank it before any property is read.
                    case "RQC":
                    case "FoldChangeToCalibrator":
                    case "RQC_Avg":
                    case "RQC_SD":
                    case "RQC_Cv":
                    case "RQC_Avg_Minus_1":
                    case "RQC_Avg_Plus_1":
                    case "RQC_Avg_Minus_1_Ct_SD":
                    case "RQC_Avg_Plus_1_Ct_SD":
                    case "DeltaDeltaCt":
                        value = GetRQCFieldValue(fieldName);
                        break;
                    case "MeltNormalization":
                        value = GetNormalization();
                        break;
                    case "MeltSmoothingNumberofPoints":
                        value = GetMeltSmoothingValue();
                        break;
                    // Tm columns pass a 1-based index that both picks Tm1 to Tm6 and is compared
                    // with the melt result's product count.
                    case "Tm1":
                        value = GetTmValue(1);
                        break;
                    case "Tm2":
                        value = GetTmValue(2);
                        break;
                    case "Tm3":
                        value = GetTmValue(3);
                        break;
                    case "Tm4":
                        value = GetTmValue(4);
                        break;
                    case "Tm5":
                        value = GetTmValue(5);
                        break;
                    case "Tm6":
                        value = GetTmValue(6);
                        break;
                    case "RLast":
                        value = GetRLastValue();
                        break;
                    case "dRLast":
                        value = GetdRLastValue();
                        break;
                    case "RnLast":
                        value = GetRnLastValue();
                        break;
                    case "dRnLast":
                        value = GetdRnLastValue();
                        break;
                    case "RLastByRFirst":
                        value = GetRLastByRFirstValue();
                        break;
                    // The key must be both an AnalysisTerm member name and a row property name,
                    // since it is parsed into the term and then read by reflection.
                    case "RPre":
                    case "RPost":
                    case "RnPre":
                    case "RnPost":
                    case "RPostMinusRPre":
                    case "RnPostMinusRnPre":
                    case "RPostByRPre":
                        value = GetPlateReadTermValue(fieldName);
                        break;
                    // p-values can be replaced by plate-read messages, the reference marker or
                    // control-count text before formatting; see GetDisplayPValue.
                    case "PValues":
                        value = GetDisplayPValue();
                        break;
                    // Read by reflection, so a missing or null HRMManualCall property gives
                    // "Error" before the UNKNOWN test runs.
                    case "HRMManualCall":
                        value = GetDefaultTextFieldValue(fieldName);
                        // A manual call equal to the UNKNOWN well type's text is shown blank.
                        value = (value == QpcrWellType.UNKNOWN.ToString()) ? string.Empty : value;
                        break;
                    // Shown with the property value's ToString; for a bool that is "True" or
                    // "False".
                    case "IsChecked":
                        value = GetDefaultTextFieldValue(fieldName);
                        break;
                    case "WellIndex":
                        // The WellIndex column reads the property whose name is the localized Well
                        // string. This only resolves when that string matches a property name on
                        // the row.
                        value = GetDefaultTextFieldValue(Localization.LocalizationManager.Well);
                        break;
                    case "RelQtyToStd":
                    case "RelQtyToStdAvg":
                    case "RelQtyToStdSD":
                        break;
                    // Unknown keys get the visible text "Ignored" rather than an empty cell.
                    default:
                        value = @"Ignored";
                        break;
                }
            }
            catch
            {
                value = "Error";
            }
            return value;
        }

        /// <summary>
        /// Reads a row property by name. Type.GetProperty returns null for an unknown name, and the
        /// GetValue call on that null throws, so a bad key lands in the catch and shows "Error".
        /// </summary>
        private string GetDefaultTextFieldValue(string fieldName)
        {
            try
            {
                object value = r_resultDataRow.GetType().GetProperty(fieldName).GetValue(r_resultDataRow, null);
                // A null property value is shown as "Error", the same as a missing property.
                return value == null ? "Error" : value.ToString();
            }
            catch
            {
                return "Error";
            }
        }

        /// <summary>
        /// Returns N/A only while the plate run is active and the thermal profile has an HRM
        /// segment, and returns empty otherwise. Experiments that support MEA always get empty, so
        /// their melt columns are never overridden.
        /// </summary>
        private string HRMMeltDataDuringRun
        {
            // Reevaluated on every read; the melt methods read it twice per cell, once to test it
            // and once to take the value.
            get
            {
                // no HRM data message for mea 
                if(m_experimentService.IsSelectedExperimentSupportMEA)
                {
                    return string.Empty;
                }
                // HRM presence is read from the thermal profile of the row's plate, not from the
                // melt result.
                bool hasHRMSegment = r_resultDataRow.Model[r_resultDataRow.PlateIndex].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile();
                PlateRunState plateRunState = r_resultDataRow.Model[r_resultDataRow.PlateIndex].CurrentPlateRunState;
                // Only the Started state counts; every other run state falls through to the empty
                // result.
                if (hasHRMSegment && plateRunState.Equals(PlateRunState.Started))
                {
                    return NOT_AVAILABLE;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Shows a plate-read term such as RPre or RPostByRPre. Example: RPost with plate-read
        /// cycle 1 invalid gives "No data" and the property is never read; with both cycles valid,
        /// the number is read and shown with the default "{0}" format.
        /// </summary>
        private string GetPlateReadTermValue(string fieldName)
        {
            string tempValue = null;
            // The field name must parse as an AnalysisTerm member name, compared case-sensitively.
            // "RPre" only works if the enum has a member spelled exactly that way; otherwise
            // Enum.Parse throws and the cell reads "Error".
            AnalysisTerm analysisTerm = (AnalysisTerm)Enum.Parse(typeof(AnalysisTerm), fieldName);
            tempValue = GetPlateReadDisplayMessage(analysisTerm);

            // A non-empty message from GetPlateReadDisplayMessage (No data, No pre, No post, No
            // Reference) replaces the number. Only an empty message lets the numeric value
            // through.
            if (string.IsNullOrEmpty(tempValue))
            {
                // Reached only when the live HaveData check passed, but GetDefaultFieldValue tests
                // the flag captured at construction, so a presenter built before data arrived
                // still shows "No data".
                tempValue = GetDefaultFieldValue(fieldName);
            }

            return tempValue;
        }

        /// <summary>
        /// Returns an empty string when the term's reads are usable, otherwise a short reason.
        /// Callers treat any non-empty result as replacing the numeric value.
        /// </summary>
        private string GetPlateReadDisplayMessage(AnalysisTerm term)
        {
            string message = string.Empty;

            if (!r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateRunInstrumentData.HaveData)
            {
                return NO_DATA;
            }

            // The scatter plot result supplies cycle validity. The as-cast leaves it null if the
            // stored object has another type, and every read is then reported as missing.
            ScatterPlotAnalysisResult scatterPlotAnalysisResult = null;
            if (r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults
                    .ContainsKey(AnalysisResultType.ScatterPlotAnalysisResult))
            {
                scatterPlotAnalysisResult = r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ScatterPlotAnalysisResult] as ScatterPlotAnalysisResult;
            }

            // Plate-read cycle 0 is the pre read and cycle 1 is the post read, going by how the
            // RPRE/RPOST terms map onto them below. Without a SCATTERPLOT result, both flags are
            // false, so every plate-read term reports a missing read.
            bool isPlateReadCycleValid
                = scatterPlotAnalysisResult != null && scatterPlotAnalysisResult.IsPlateReadCycleValid(r_resultDataRow.PlateIndex, 0);
            bool isPlateReadCycleValid1
                = scatterPlotAnalysisResult != null && scatterPlotAnalysisResult.IsPlateReadCycleValid(r_resultDataRow.PlateIndex, 1);

            // Terms not listed here get only the no-data check, so the message is empty whenever
            // data exists. That applies when GetDisplayPValue, GetGenotypeValue or
            // GetFinalCallValue pass a row term outside the plate-read set.
            switch (term)
            {
                case AnalysisTerm.RPre:
                    {
                        if (!isPlateReadCycleValid)
                        {
                            message = NO_DATA;
                        }

                        break;
                    }
                case AnalysisTerm.RPost:
                    {
                        if (!isPlateReadCycleValid1)
                        {
                            message = NO_DATA;
                        }

                        break;
                    }
                // For normalized reads, a missing read is reported before a missing reference dye:
                // with no reference and an invalid pre read, the cell says "No data", not "No
                // Reference".
                case AnalysisTerm.RnPre:
                    {
                        if (!isPlateReadCycleValid)
                        {
                            message = NO_DATA;
                        }
                        else if (r_plateProtocol.ReferenceDyeIndex < 0)
                        {
                            message = NO_REFERENCE;
                        }

                        break;
                    }
                case AnalysisTerm.RnPost:
                    {
                        if (!isPlateReadCycleValid1)
                        {
                            message = NO_DATA;
                        }
                        else if (r_plateProtocol.ReferenceDyeIndex < 0)
                        {
                            message = NO_REFERENCE;
                        }

                        break;
                    }
                // For the difference and ratio terms, the pre read is checked before the post
                // read. When both are missing, only "No pre" is shown.
                case AnalysisTerm.RPostMinusRPre:
                case AnalysisTerm.RPostByRPre:
                    {
                        if (!isPlateReadCycleValid)
                        {
                            message = "No pre";
                        }
                        else if (!isPlateReadCycleValid1)
                        {
                            message = "No post";
                        }

                        break;
                    }
                // The normalized difference also needs a reference dye, but that is only reported
                // once both reads are present.
                case AnalysisTerm.RnPostMinusRnPre:
                    {
                        if (!isPlateReadCycleValid)
                        {
                            message = "No pre";
                        }
                        else if (!isPlateReadCycleValid1)
                        {
                            message = "No post";
                        }
                        else if (r_plateProtocol.ReferenceDyeIndex < 0)
                        {
                            message = NO_REFERENCE;
                        }

                        break;
                    }
            }

            return message;
        }

        private string GetDefaultFieldValue(string fieldName)
        {
            string value;

            // This is the shared numeric read for plate-read terms and PValues. The property is
            // looked up by name twice, and a null value throws and ends up as "Error". An empty
            // string gives NaN, which is shown as N/A unless the plate has no instrument data.
            double fieldDoubleValue = (string.IsNullOrEmpty(
                            r_resultDataRow.GetType().GetProperty(fieldName).GetValue(r_resultDataRow, null).ToString()))
                                               ? double.NaN
                                               : Convert.ToDouble(
                                                   r_resultDataRow.GetType().GetProperty(fieldName).GetValue(
                                                       r_resultDataRow, null));

            // The property read happens before this check, so a bad property name still shows
            // "Error" even when the plate has no data.
            if (!r_hasData)
            {
                value = NO_DATA;
            }
            else if (double.IsNaN(fieldDoubleValue))
            {
                value = NOT_AVAILABLE;
            }
            else
            {
                // Among this method's callers, only PValues has a dedicated format; plate-read
                // terms fall to the default "{0}".
                string format = GetStringFormat(fieldName);
                value = string.Format(format, fieldDoubleValue);
            }

            return value;
        }

        /// <summary>
        /// Example for a non-QPLEX row with IncreaseValue false and a p-value of 0.0456:
        /// GetDefaultFieldValue gives "0.046%", and the wrapping makes "(0.046%)". The wrapping
        /// applies to whatever text came back, so a no-data row in that state shows "(No data)".
        /// </summary>
        private string GetDisplayPValue()
        {
            string tempValue = null;

            // For QPLEX protocols, a plate-read problem for the row's own AnalysisTerm replaces
            // the p-value entirely. The reference-dye and control-count rules below are then
            // skipped.
            if (r_resultDataRow.Model[r_resultDataRow.PlateIndex].CurrentProtocolType == ProtocolType.MultiplexQuantitation)
            {
                // The row's own AnalysisTerm is checked, so for terms outside the plate-read set,
                // only missing instrument data can stop the p-value here.
                tempValue = GetPlateReadDisplayMessage(r_resultDataRow.AnalysisTerm);
                if (!string.IsNullOrEmpty(tempValue))
                {
                    return tempValue;
                }
            }

            // Computed before the overrides below, so a failing property read turns even a
            // reference-dye row into "Error".
            tempValue = GetDefaultFieldValue("PValues");

            // The formatted value is computed first and then overridden: a reference dye always
            // shows "Reference", and too few controls shows the "<3 ... Controls" text. Only rows
            // where IncreaseValue is false keep the number, wrapped in parentheses, for example
            // "(1.234%)" when the format is "{0:0.000}%".
            if(IsReferenceDye())
            {
               tempValue = REFERENCE;
            }
            else
            {
                // "<3" wording: a p-value is treated as not computable with fewer than three
                // controls for the target, as the message text says. The count itself comes from
                // IsPValueComputable on the row.
                if (!r_resultDataRow.IsPValueComputable)
                {
                    // Example: Target "T1" with too few controls gives "<3 T1 Controls".
                    tempValue = "<3 " + r_resultDataRow.Target + " Controls";
                }
                else if(!r_resultDataRow.IncreaseValue)
                {
                    tempValue = "(" + tempValue + ")";
                }
            }

            return tempValue;
        }

        #region Baseline

        /// <summary>
        /// Priority: reference dye, then the start-cycle error for this well and path, then N/A in
        /// replicate mode, else the stored cycle number.
        /// </summary>
        private string GetBaselineStartCycleValue()
        {
            string value;

            if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if (HasErrors(ErrorType.BaselineCorrectionStartCycleError))
            {
                // The error is shown by its enum member name through ToString, not by a translated
                // message; every HasErrors branch in this class does the same.
                value = ErrorType.BaselineCorrectionStartCycleError.ToString();
            }
            else
            {
                // With replicates in use, baseline cycles are shown as N/A, because there is no
                // single per-row value.
                value = r_resultDataRow.Model[r_resultDataRow.PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates ? NOT_AVAILABLE : r_resultDataRow.BaselineStartCycle.ToString();
            }

            return value;
        }

        /// <summary>
        /// Same priority chain as the start cycle, using the end-cycle error type.
        /// </summary>
        private string GetBaselineEndCycleValue()
        {
            string value;

            if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if (HasErrors(ErrorType.BaselineCorrectionEndCycleError))
            {
                value = ErrorType.BaselineCorrectionEndCycleError.ToString();
            }
            else
            {
                value = r_resultDataRow.Model[r_resultDataRow.PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates ? NOT_AVAILABLE : r_resultDataRow.BaselineEndCycle.ToString();
            }

            return value;
        }
        #endregion

        #region Thershold

        /// <summary>
        /// Checks run in this order: no data, no reference for Rn or dRn rows, reference dye, no
        /// control wells for the target, NaN threshold. The missing-reference test comes before the
        /// reference-dye test here, the reverse of the regression columns.
        /// </summary>
        private string GetThresholdValue()
        {
            string value;

            double dext_thresholdValue = r_resultDataRow.Threshold;
            // Control wells are fetched up front even when an earlier branch wins, and an
            // exception from this lookup makes the whole cell "Error".
            List<int> controlWells = AnalysisResultsHelper.GetControlWellsForPath(r_resultDataRow.Model,
                                                                                  r_resultDataRow.PlateIndex,
                                                                                  r_resultDataRow.Target,
                                                                                  r_resultDataRow.AnalysisTerm);

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if ((r_plateProtocol.ReferenceDyeIndex < 0) && ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) || (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if (controlWells.Count == 0)
            {
                value = "No " + r_resultDataRow.Target + " Controls";
            }
            else if (Double.IsNaN(dext_thresholdValue))
            {
                value = NOT_AVAILABLE;
                // N/A is the fallback; a threshold error recorded for this plate, term and dye
                // replaces it.
                if (HasErrors(ErrorType.ThresholdFluorescenceErrorType))
                    value = ErrorType.ThresholdFluorescenceErrorType.ToString();
            }
            else
            {
                // Threshold has no entry in the format table, so it shows with "{0}" at full
                // precision; for example, 0.123456 stays "0.123456".
                string format = GetStringFormat("Threshold");
                value = string.Format(format, dext_thresholdValue);
            }

            return value;
        }

        #endregion

        #region Regression

        /// <summary>
        /// Order: no data, reference dye, no reference for Rn or dRn, too few distinct standards,
        /// missing intercept for non-standard rows, NaN RSq. Standard rows skip the intercept test
        /// here, but not in Slope or Efficiency.
        /// </summary>
        private string GetRSqValue()
        {
            string value;

            double dextRsq = r_resultDataRow.RSq;
            if (!r_hasData)
            {
                value = NO_DATA;
            }
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if ((r_plateProtocol.ReferenceDyeIndex < 0) &&
                ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) ||
                 (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (IsValidForStandardWellCheck() && IsLessUniqueStandards())
            {
                value = "<2 Unique " + r_resultDataRow.Target + " Standards";
                // " with Reference" is only appended for the DELTARN term. NORMALIZEDDELTARN shows
                // the plain standards message.
                if (r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn)
                {
                    value += " with Reference";
                }
            }
            else if (r_resultDataRow.WellType != "Standard" &&
                (Double.IsNaN(r_resultDataRow.Intercept) || (r_resultDataRow.Intercept < 0.0001)))
            {
                // Example: a non-standard row with Intercept 0.00005 falls below the 0.0001 cutoff
                // and shows "No Cq for T1 Standards" when the target is "T1".
                value = "No Cq for " + r_resultDataRow.Target + " Standards";
            }
            else if (Double.IsNaN(dextRsq))
            {
                value = NOT_AVAILABLE;
                if (HasErrors(ErrorType.StandardCurveError))
                    value = ErrorType.StandardCurveError.ToString();
            }
            else
            {
                // For example, 0.98765 shows as "0.988".
                string format = GetStringFormat("RSq");
                value = string.Format(format, dextRsq);
            }

            return value;
        }

        /// <summary>
        /// Slope applies the same checks as RSq, except that the intercept test runs for every well
        /// type, standards included.
        /// </summary>
        private string GetSlopeValue()
        {
            string value;

            double dextSlope = r_resultDataRow.Slope;
            if (!r_hasData)
            {
                value = NO_DATA;
            }
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if ((r_plateProtocol.ReferenceDyeIndex < 0) &&
                ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) ||
                 (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (IsValidForStandardWellCheck() && IsLessUniqueStandards())
            {
                value = "<2 Unique " + r_resultDataRow.Target + " Standards";
                if (r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn)
                {
                    value += " with Reference";
                }
            }
            else if (Double.IsNaN(r_resultDataRow.Intercept) || (r_resultDataRow.Intercept < 0.0001))
            {
                value = "No Cq for " + r_resultDataRow.Target + " Standards";
            }
            else if (Double.IsNaN(dextSlope))
            {
                value = NOT_AVAILABLE;
                if (HasErrors(ErrorType.StandardCurveError))
                    value = ErrorType.StandardCurveError.ToString();
            }
            else
            {
                string format = GetStringFormat("Slope");
                // For example, -3.32193 shows as "-3.322".
                value = string.Format(format, dextSlope);
            }

            return value;
        }

        /// <summary>
        /// Efficiency tests the intercept before the standards count, the reverse of RSq and Slope.
        /// With several standard wells that share one quantity and a NaN intercept, this column
        /// reads "No Cq for ... Standards" while the other two read "&lt;2 Unique ...".
        /// </summary>
        private string GetEfficiencyValue()
        {
            string value;

            double dexEfficiency = r_resultDataRow.Efficiency;
            if (!r_hasData)
            {
                value = NO_DATA;
            }
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if ((r_plateProtocol.ReferenceDyeIndex < 0) &&
                ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) ||
                 (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (Double.IsNaN(r_resultDataRow.Intercept) || (r_resultDataRow.Intercept < 0.0001))
            {
                value = "No Cq for " + r_resultDataRow.Target + " Standards";
            }
            else if (IsValidForStandardWellCheck() && IsLessUniqueStandards())
            {
                value = "<2 Unique " + r_resultDataRow.Target + " Standards";
                if (r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn)
                {
                    value += " with Reference";
                }
            }
            else if (double.IsNaN(dexEfficiency))
            {
                // A NaN efficiency shows "Infinity" instead of N/A, unless a standard-curve error
                // is recorded for this plate, term and dye.
                value = "Infinity";
                if (HasErrors(ErrorType.StandardCurveError))
                    value = ErrorType.StandardCurveError.ToString();
            }
            else
            {
                string format = GetStringFormat("Efficiency");
                // For example, 98.76 shows as "98.8".
                value = string.Format(format, dexEfficiency);
            }

            return value;
        }
        #endregion

        #region Quantity

        /// <summary>
        /// Replicate mode shows N/A before the Cq test, and this column has no reference-dye
        /// availability test.
        /// </summary>
        private string GetQuantitySDValue()
        {
            string value;

            double quantitySD = r_resultDataRow.QuantitySD;
            double ctAvg = r_resultDataRow.CtAvg;

            if (!r_hasData)
            {
                value = NO_DATA;
            }
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if (r_resultDataRow.Model[r_resultDataRow.PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
            {
                value = NOT_AVAILABLE;
            }
            else if (Double.IsNaN(r_resultDataRow.Ct))
            {
                value = NO_CQ;
            }
            else if (Double.IsNaN(quantitySD))
            {
                value = NOT_AVAILABLE;
            }
            else
            {
                string format = GetStringFormat("QuantitySD");
                // QuantitySD has no format entry, so it uses "{0}".
                value = string.Format(format, quantitySD);
            }

            return value;
        }

        /// <summary>
        /// Order: no data, no reference for Rn or dRn, reference dye, no control wells, then NaN Cq
        /// with a threshold-cycle error lookup for this well and path.
        /// </summary>
        private string GetCtValue()
        {
            string value;

            double dand_ctValue = r_resultDataRow.Ct;
            List<int> controlWells = AnalysisResultsHelper.GetControlWellsForPath(r_resultDataRow.Model,
                                                                                  r_resultDataRow.PlateIndex,
                                                                                  r_resultDataRow.Target,
                                                                                  r_resultDataRow.AnalysisTerm);

            if (!r_hasData)
            {
                value = NO_DATA;
            }           
            else if ((r_plateProtocol.ReferenceDyeIndex < 0) && ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) || (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if (controlWells.Count == 0)
            {
                value = "No " + r_resultDataRow.Target + " Controls";
            }
            else if (double.IsNaN(dand_ctValue))
            { 
                value = NO_CQ;
                if (HasErrors(ErrorType.THRESHOLD_CYCLE))
                    value = ErrorType.THRESHOLD_CYCLE.ToString();
            } 
            else
            {
                string format = GetStringFormat("Ct");
                // For example, 24.567 shows as "24.57".
                value = string.Format(format, dand_ctValue);
            }

            return value;
        }

        /// <summary>
        /// Same chain as Ct, but without the control-well test and without an error lookup for NaN.
        /// </summary>
        private string GetCtAvgTreatIndValue()
        {
            string value;


            double andCtAvgTreatIndValue = r_resultDataRow.CtAvgTreatInd;

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if ((r_plateProtocol.ReferenceDyeIndex < 0) && ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) || (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if (double.IsNaN(andCtAvgTreatIndValue))
            {
                value = NO_CQ;
            }
            else
            {
                string format = GetStringFormat("CtAvgTreatInd");
                value = string.Format(format, andCtAvgTreatIndValue);
            }

            return value;
        }

        /// <summary>
        /// Mirrors the treat-individually average column above, reading CtSDTreatInd instead.
        /// </summary>
        private string GetCtSDTreatIndValue()
        {
            string value;

            double andCtSDTreatIndValue = r_resultDataRow.CtSDTreatInd;

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if ((r_plateProtocol.ReferenceDyeIndex < 0) && ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) || (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if (double.IsNaN(andCtSDTreatIndValue))
            {
                value = NO_CQ;
            }
            else
            {
                string format = GetStringFormat("CtSDTreatInd");
                value = string.Format(format, andCtSDTreatIndValue);
            }

            return value;
        }

        /// <summary>
        /// Standard rows skip both standard-curve tests below, so they go straight from the
        /// reference checks to the Cq and quantity tests.
        /// </summary>
        private string GetQuantityValue()
        {
            string value;

            double quantityValue = r_resultDataRow.Quantity;
            double ctValue = r_resultDataRow.Ct;

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if ((r_plateProtocol.ReferenceDyeIndex < 0) &&
                ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) ||
                 (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (r_resultDataRow.WellType != "Standard" && IsValidForStandardWellCheck() && IsLessUniqueStandards())
            {
                value = "<2 Unique " + r_resultDataRow.Target + " Standards";
                if (r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn)
                {
                    value += " with Reference";
                }
            }
            else if (r_resultDataRow.WellType != "Standard" && (Double.IsNaN(r_resultDataRow.Intercept)))
            {
                // Only a NaN intercept gives this message here; the 0.0001 cutoff used by RSq,
                // Slope and Efficiency is not applied.
                value = "No Cq for " + r_resultDataRow.Target + " Standards";
            }
            else if (Double.IsNaN(ctValue))
            {
                value = NO_CQ;
                // The lookup is keyed by well and path, so only an error recorded for this exact
                // well and dye replaces "No Cq".
                if (HasErrors(ErrorType.StandardCurveExperimentError))
                    value = ErrorType.StandardCurveExperimentError.ToString();
            }
            else if (double.IsNaN(quantityValue))
            {
                value = NOT_AVAILABLE;
            }
            else
            {
                string format = GetStringFormat("Quantity");
                // Quantity uses the default "{0}" format; for example, 12500 shows as "12500".
                value = string.Format(format, quantityValue);
            }

            return value;
        }

        /// <summary>
        /// Returns true only when more than one standard well is selected across the plates in
        /// scope. In replicate mode, that becomes more than one distinct replicate index among
        /// those wells. INDIVIDUAL mode looks at the row's own plate; every other mode scans all
        /// plates. For example, three standard wells that all share replicate 2 pass without
        /// replicates but fail with them.
        /// </summary>
        private bool IsValidForStandardWellCheck()
        {
            // Holds well indexes without plate identity, so well 5 marked standard on two plates
            // counts twice. Example: outside Experiment mode, one standard well on each of two
            // plates passes the count test without replicates.
            List<int> standardWellsList = new List<int>();
            List<int> standardWellReplicateList = new List<int>();
            // Replicate mode is taken from the row's plate and applied to every plate scanned.
            var useReplicate = r_resultDataRow.Model[r_resultDataRow.PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates;

            for (int plateIndex = 0; plateIndex < r_resultDataRow.Model.PlateCount; plateIndex++)
            {
                if (r_resultDataRow.AnalysisMode != AnalysisMode.Experiment || plateIndex == r_resultDataRow.PlateIndex)
                {
                    PlateSetupScreenModel plateSetupScreenModel = r_resultDataRow.Model[plateIndex].PlateSetupScreenModel;

                    IPlateProtocolModel plateProtocol = plateSetupScreenModel.PlateProtocol;
                    ShallowPlateSelectionModel plateSelection = plateSetupScreenModel.ShallowPlateSelection;
                    // Only selected wells are considered; an unselected standard well is never
                    // counted.
                    IntegerVector selectedWells = plateSelection.GetSelectedWells();

                    foreach (int wellIndex in selectedWells)
                    {
                        if (plateProtocol[wellIndex].WellType != null
                            && plateProtocol[wellIndex].WellType == QpcrWellType.STANDARD)
                        {
                            standardWellsList.Add(wellIndex);
                            if (useReplicate)
                            {
                                int replicate = plateProtocol[wellIndex].ReplicateIndex;
                                // Replicate indexes are collected across plates without plate
                                // identity, so replicate 1 on plate 0 and replicate 1 on plate 1
                                // count once.
                                if (!standardWellReplicateList.Contains(replicate))
                                    standardWellReplicateList.Add(replicate);
                            }
                        }
                    }
                }
            }

            // This threshold and the one in IsLessUniqueStandards both use 2. The "<2 Unique ...
            // Standards" message only appears when there are enough standard wells, or replicate
            // groups, to pass this check but fewer than two distinct initial quantities or target
            // wells.
            if (((!useReplicate) && (standardWellsList.Count > 1)) || ((useReplicate) && (standardWellReplicateList.Count > 1)))
                return true;
            else
                return false;
        }

        /// <summary>
        /// No reference-availability or replicate-mode test here, and a NaN row Ct shows "No Cq"
        /// even though the column is an average.
        /// </summary>
        private string GetQuantityAverageValue()
        {
            string value;

            double dext_quantityAverage = r_resultDataRow.QuantityAverage;
            double ctAvg = r_resultDataRow.CtAvg;

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if (IsReferenceDye())
            {
                value = REFERENCE;
            }
            else if (Double.IsNaN(r_resultDataRow.Ct))
            {
                value = NO_CQ;
            }
            else if (Double.IsNaN(dext_quantityAverage))
            {
                value = NOT_AVAILABLE;
                if (HasErrors(ErrorType.StandardCurveExperimentError))
                    value = ErrorType.StandardCurveExperimentError.ToString();
            }
            else
            {
                string format = GetStringFormat("QuantityAverage");
                value = string.Format(format, dext_quantityAverage);
            }

            return value;
        }
        #endregion

        #region Relative quantity
        /// <summary>
        /// The first matching branch of the message chain below wins. The normalizer and calibrator
        /// data gathered first feed only the last branches of that chain.
        /// </summary>
        private string GetRQNFieldValue(string fieldName)
        {
            // This reads the RQN field by reflection, with the same rules as the RQC read: the
            // name must be a real property, a null value throws and is caught by GetDisplayValue
            // as "Error", and an empty string maps to NaN.
            var relativeQuantity = (string.IsNullOrEmpty(
                            r_resultDataRow.GetType().GetProperty(fieldName).GetValue(r_resultDataRow, null).ToString()))
                                               ? double.NaN
                                               : Convert.ToDouble(
                                                   r_resultDataRow.GetType().GetProperty(fieldName).GetValue(
                                                       r_resultDataRow, null));

            string message;
            // Replicate mode from the row's plate turns only the SD and CV columns into N/A; RQN
            // and RQN_Avg still show values.
            bool useReplicates = r_resultDataRow.Model[r_resultDataRow.PlateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates;
            // Control wells are looked up for the row's plate, target and term; an empty list
            // gives "No Controls" later.
            List<int> controlWells = AnalysisResultsHelper.GetControlWellsForPath(r_resultDataRow.Model, r_resultDataRow.PlateIndex, r_resultDataRow.Target, r_resultDataRow.AnalysisTerm);
            RelativeQuantityAnalysisResult rqResult = null;
            // The as-cast yields null if the stored result has another type, and that is handled
            // the same as no result.
            if (r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
            {
                rqResult = r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
            }

            // Both flags stay false and both lists null when no relative-quantity result exists.
            // The "Norm. has no Cq" and "No Cal Cq" branches then cannot fire, and a NaN value
            // reads "No Norm Cq".
            List<NormalizerInfo> normaizers = null;
            List<NormalizerInfo> calibratorNormaizers = null;
            bool isNormalizerExists = false;
            bool isCalibratorNormalizersExist = false;

            AnalysisMode analysisMode = r_resultDataRow.AnalysisMode;
            if (rqResult != null)
            {
         
                // R and NORMALIZEDDELTARN rows always show N/A once a relative-quantity result
                // exists. This return comes before the no-data, reference and normalizer checks
                // below. Without a relative-quantity result, those terms fall through to the
                // message chain instead.
                if ((r_resultDataRow.AnalysisTerm == AnalysisTerm.R) || (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn))
                {
                    message = NOT_AVAILABLE;
                    return message;
                }

                // STUDY_GROUP rows look up normalizer Ct values as if the mode were COMBINED. The
                // row's own AnalysisMode is left unchanged; only the local copy passed to
                // GetNormalizerCtValue and used for the calibrator-normalizer scan is remapped.
                if (analysisMode == AnalysisMode.BY_SAMPLE)
                {
                    analysisMode = AnalysisMode.Consolidated;
                }

                // The two lookups differ only in the final flag; the false result feeds the
                // normalizer check and the true result the calibrator check.
                normaizers = rqResult.GetNormalizerCtValue(r_resultDataRow.PlateIndex, r_resultDataRow.WellIndex, r_resultDataRow.AnalysisTerm, analysisMode, false);
                calibratorNormaizers = rqResult.GetNormalizerCtValue(r_resultDataRow.PlateIndex, r_resultDataRow.WellIndex, r_resultDataRow.AnalysisTerm, analysisMode, true);

                // Entries of -1 mark empty normalizer slots. Example: [-1, 3] sets
                // isNormalizerExists at index 1; all -1, or an empty collection, leaves it false.
                ObservableCollection<int> normalizerIndexes = r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.PlateProtocol[r_resultDataRow.WellIndex].NormalizerDyesIndexes;
                for (int i = 0; i < normalizerIndexes.Count; i++)
                {
                    if (normalizerIndexes[i] != -1)
                    {
                        isNormalizerExists = true;
                        break;
                    }
                }

                // Experiment mode reads only the flag for the row's plate, and a plate missing
                // from the dictionary counts as false.
                if (analysisMode == AnalysisMode.Experiment)
                {
                    if (rqResult.IsCalibratorNormalizersExist.ContainsKey(r_resultDataRow.PlateIndex))
                        isCalibratorNormalizersExist = rqResult.IsCalibratorNormalizersExist[r_resultDataRow.PlateIndex];
                }
                else
                {
                    // A plate excluded by IsPlateFiltered does not count, even if its
                    // calibrator-normalizer flag is set. The scan stops at the first unfiltered
                    // plate whose flag is true.
                    for (int i = 0; i < r_resultDataRow.Model.PlateCount; i++)
                    {
                        if (!r_resultDataRow.Model.IsPlateFiltered(i))
                        {
                            if (rqResult.IsCalibratorNormalizersExist.ContainsKey(i) && rqResult.IsCalibratorNormalizersExist[i])
                            {
                                isCalibratorNormalizersExist = true;
                                break;
                            }
                        }
                    }
                }
            }



            // Unlike most columns, only Rn rows, not dRn, get the missing-reference message here.
            if (!r_hasData)
            {
                message = NO_DATA;
            }           
            else if ((r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex < 0) && ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn)))
            {
                message = NO_REFERENCE;
            }
            else if (IsReferenceDye()) message = REFERENCE;
            else if (IsNormalizerDye()) message = NORMALIZER;
            else if (IsCalibratorWell()) message = CALIBRATOR;
            else if (useReplicates && (fieldName == "RQN_SD" || fieldName == "RQN_Cv")) message = NOT_AVAILABLE;
            else if (m_isBaselineCorrectionError)
            {
                message = BASELINE_CORRECTION_ERROR;
            }
            else if (controlWells.Count == 0)
            {
                // This text omits the target name, unlike the "No ... Controls" messages of the Ct
                // and threshold columns.
                message = "No Controls";

            }
            else if (double.IsNaN(r_resultDataRow.Ct)) 
            {
                message = NO_CQ;
                if (HasErrors(ErrorType.THRESHOLD_CYCLE))
                    message = ErrorType.THRESHOLD_CYCLE.ToString();
            }
            else if (isNormalizerExists && (normaizers == null || normaizers.Count == 0))
            {
                // Shown when the well has a normalizer slot set but the result holds no normalizer
                // Cq for it.
                message = "Norm. has no Cq";
            }
            else if (isCalibratorNormalizersExist && (calibratorNormaizers == null || calibratorNormaizers.Count == 0))
            {
                // Raised only when some plate in scope flags calibrator normalizers and none were
                // found for this well.
                message = "No Cal Cq";
            }            
            else if (Double.IsNaN(relativeQuantity))
            {
                if (normaizers == null || normaizers.Count == 0)
                {
                    message = "No Norm Cq";
                }
                else
                {
                    message = NOT_AVAILABLE;
                    if (HasErrors(ErrorType.RQCommonError))
                        message = ErrorType.RQCommonError.ToString();
                }
            }
            else
            {
                // The double overload always returns "{0}"; for example, 2.5 shows as "2.5".
                string format = GetStringFormat(relativeQuantity);
                message = string.Format(format, relativeQuantity);
            }

            return message;
        }

        /// <summary>
        /// RQC differs from RQN: it has no baseline-error or control-well step, checks for a usable
        /// calibrator path, reports a missing calibrator normalizer Cq whenever that list is empty
        /// at that step, and shows "Calibrator" for a zero fold change.
        /// </summary>
        private string GetRQCFieldValue(string fieldName)
        {
            IAnalysisCriteria analysisCriteria = r_resultDataRow.Model[r_resultDataRow.PlateIndex].AnalysisScreenModel.AnalysisCriteria;

            // DeltaDeltaCt is left blank when any dye efficiency differs from exactly 1 and the RQ
            // mode is not PFAFFL. With every efficiency at 1, or with PFAFFL, the value is shown.
            // If the DyeEfficiencies dictionary is empty, isUnity stays true and the value is
            // shown.
            if (fieldName == "DeltaDeltaCt")
            {
                bool isUnity = true;
                // The cast assumes DyeEfficiencies is a Dictionary<string,
                // DyeAmplificationEfficiency>. Any other runtime type throws here, and
                // GetDisplayValue's catch turns that into "Error".
                foreach (KeyValuePair<string, DyeAmplificationEfficiency> eff in (Dictionary<string, DyeAmplificationEfficiency>)analysisCriteria.DyeEfficiencies)
                {
                    // The comparison is exact, so an efficiency of 0.99 already counts as not
                    // unity and blanks the column outside Pfaffl mode.
                    if (eff.Value.Efficiency != 1)
                    {
                        isUnity = false;
                        break;
                    }
                }
                // This return comes before any other check, so the blank also wins over "No data"
                // and "Reference".
                if (!isUnity && analysisCriteria.RQAnalysisMode != RQAnalysisMode.Pfaffl)
                    return string.Empty;
            }

            double relativeQuantity = (string.IsNullOrEmpty(
                                 r_resultDataRow.GetType().GetProperty(fieldName).GetValue(r_resultDataRow, null).ToString()))
                                                    ? double.NaN
                                                    : Convert.ToDouble(r_resultDataRow.GetType().GetProperty(fieldName).GetValue(r_resultDataRow, null));

            // Replicate mode comes from the same criteria object used for the DeltaDeltaCt gate.
            bool useReplicates = analysisCriteria.UseReplicates;
            RelativeQuantityAnalysisResult rqResult = null;
            if (r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
            {
                rqResult = r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
            }

            List<NormalizerInfo> normaizers = null;
            List<NormalizerInfo> calibratorNormaizers = null;
            bool isNormalizerExists = false;

            AnalysisMode analysisMode = r_resultDataRow.AnalysisMode;
            // Same shortcut for R and dRn terms and the same BY_SAMPLE remap as the RQN method; no
            // calibrator-normalizer flags are computed here.
            if (rqResult != null)
            {
                if ((r_resultDataRow.AnalysisTerm == AnalysisTerm.R) || (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn))
                {
                    return NOT_AVAILABLE;
                }

                if (analysisMode == AnalysisMode.BY_SAMPLE)
                {
                    analysisMode = AnalysisMode.Consolidated;
                }

                normaizers = rqResult.GetNormalizerCtValue(r_resultDataRow.PlateIndex, r_resultDataRow.WellIndex, r_resultDataRow.AnalysisTerm, analysisMode, false);
                calibratorNormaizers = rqResult.GetNormalizerCtValue(r_resultDataRow.PlateIndex, r_resultDataRow.WellIndex, r_resultDataRow.AnalysisTerm, analysisMode, true);

                ObservableCollection<int> normalizerIndexes = r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.PlateProtocol[r_resultDataRow.WellIndex].NormalizerDyesIndexes;
                for (int i = 0; i < normalizerIndexes.Count; i++)
                {
                    if (normalizerIndexes[i] != -1)
                    {
                        isNormalizerExists = true;
                        break;
                    }
                }
            }


            string message;
            // With no relative-quantity result, calibratorNormaizers stays null, so a row that
            // passes the Cq test shows "No Cal Cq".
            if (!r_hasData)
            {
                message = NO_DATA;
            }            
            else if ((r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex < 0) && ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn)))
            {
                message = NO_REFERENCE;
            }
            else if (IsReferenceDye()) message = REFERENCE;
            else if (IsNormalizerDye()) message = NORMALIZER;
            else if (IsCalibratorWell()) message = CALIBRATOR;
            else if (useReplicates && (fieldName == "RQC_SD" || fieldName == "RQC_Cv")) message = NOT_AVAILABLE;
            else if (!IsCalibratorPathValid()) message = "No Calibrator";
            else if (double.IsNaN(r_resultDataRow.Ct))
            {
                message = NO_CQ;
                if (HasErrors(ErrorType.THRESHOLD_CYCLE))
                    message = ErrorType.THRESHOLD_CYCLE.ToString();
            }
            else if (isNormalizerExists && (normaizers == null || normaizers.Count == 0))
            {
                message = "Norm. has no Cq";
            }
            else if (calibratorNormaizers == null || calibratorNormaizers.Count == 0)
            {
                message = "No Cal Cq";
            }
            else if (Double.IsNaN(relativeQuantity))
            {
                message = NOT_AVAILABLE;
                if (HasErrors(ErrorType.RQCommonError))
                    message = ErrorType.RQCommonError.ToString();
            }
            else if (fieldName == "FoldChangeToCalibrator" && relativeQuantity == 0)
            {
                // A fold change of exactly zero is labelled "Calibrator" rather than shown as 0.
                message = CALIBRATOR;
            }
            else
            {
                string format = GetStringFormat(relativeQuantity);
                message = string.Format(format, relativeQuantity);
            }

            return message;
        }
        #endregion

        #region Melt curve

        /// <summary>
        /// Reports whether the melt result applies normalization. Example: MinMaxNormalization
        /// gives the localized On text, any other algorithm gives Off, and a missing melt result
        /// gives N/A; an active HRM run replaces all three with N/A.
        /// </summary>
        private string GetNormalization()
        {
         
            string value;

            MeltCurveAnalysisResult meltResult = null;
            if (r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
            {
                meltResult = r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult] as MeltCurveAnalysisResult;
            }

            string message = string.Empty;
            if (meltResult != null)
            {
                // Only LINEAR and PARABOLIC normalization count as "On"; any other algorithm shows
                // "Off". Without a MELTCURVE result the value is N/A.
                if (meltResult.Normalization == NormalizationAlgorithms.MinMaxNormalization ||
                    meltResult.Normalization == NormalizationAlgorithms.EndpointNormalization)
                {
                    // On and Off are localized, unlike the N/A fallback.
                    message = Localization.LocalizationManager.On;
                }
                else
                {
                    message = Localization.LocalizationManager.Off;
                }
            }

            if (!string.IsNullOrEmpty(message))
            {
                value = message;
            }
            else
            {
                value = NOT_AVAILABLE;
            }

            // Applied after the normal value, so the HRM override replaces even a computed On or
            // Off.
            value = string.IsNullOrEmpty(HRMMeltDataDuringRun) ? value : HRMMeltDataDuringRun;
            return value;
        }

        /// <summary>
        /// Example: smoothing on with SGFilterPoints 7 gives "7"; smoothing off, zero points or no
        /// melt data gives N/A unless the HRM override applies.
        /// </summary>
        private string GetMeltSmoothingValue()
        {
            string value = string.Empty;

            int points = 0;
            MeltCurveAnalysisResult meltResult = null;
            if (r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
            {
                meltResult = r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult] as MeltCurveAnalysisResult;
            }
            // Smoothing points are shown only when the melt result has data, smoothing is on and
            // the filter point count is positive. Anything else leaves the value empty, and it
            // falls back to N/A after the HRM override.
            if (meltResult != null && meltResult.HasData && meltResult.ApplySmoothing && meltResult.SGFilterPoints > 0)
            {
                points = meltResult.SGFilterPoints;
            }

            if (points != 0)
            {
                value = points.ToString();
            }
            value = string.IsNullOrEmpty(HRMMeltDataDuringRun) ? value : HRMMeltDataDuringRun;
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            value = NOT_AVAILABLE;
            return value;

        }

        /// <summary>
        /// Shows the number-th melting temperature. Example: with two Tm products, Tm1 and Tm2 show
        /// numbers and Tm3 to Tm6 show N/A; with none, Tm1 shows "No Tm" and the rest show N/A.
        /// </summary>
        private string GetTmValue(int number)
        {
            string value;

            MeltCurveAnalysisResult meltResult = null;
            if (r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
            {
                meltResult = r_resultDataRow.Model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult] as MeltCurveAnalysisResult;
            }

            // Stays NaN for any number outside 1 to 6, since no case sets it.
            double tm = double.NaN;
            int numberOfTm = 0;
            if (meltResult != null)
            {
                // Without a melt result the product count stays 0, so on a plate with data every
                // Tm column falls into the product-count branch.
                numberOfTm = meltResult.NumberOfTMProducts;
            }

            switch (number)
            {
                case 1:
                    tm = r_resultDataRow.Tm1;
                    break;

                case 2:
                    tm = r_resultDataRow.Tm2;
                    break;

                case 3:
                    tm = r_resultDataRow.Tm3;
                    break;

                case 4:
                    tm = r_resultDataRow.Tm4;
                    break;

                case 5:
                    tm = r_resultDataRow.Tm5;
                    break;

                case 6:
                    tm = r_resultDataRow.Tm6;
                    break;
            }

            // No data is reported before the product count is tested.
            if (!r_hasData)
            {
                value = NO_DATA;
            }
            else if (numberOfTm < number)
            {
                value = NOT_AVAILABLE;
                if (number == 1)
                {
                    value = "No Tm";
                }
            }
            else if (double.IsNaN(tm))
            {
                value = NOT_AVAILABLE;
                if (number == 1)
                {
                    value = "No Tm";
                }
                // TM1 is the error type looked up for a NaN value in every Tm column, not only
                // Tm1.
                if (HasErrors(ErrorType.MeltingTemperatureError))  
                {
                    // MeltingTemperatureError has no case in HasErrors' switch, so it is looked up
                    // with a null error parameter.
                    value = ErrorType.MeltingTemperatureError.ToString();
                }
            }
            else
            {
                // For example, 84.236 shows as "84.24".
                string format = GetStringFormat("Tm");
                value = string.Format(format, tm);
            }
            // While an HRM segment is in the thermal profile and the run is active, N/A replaces
            // any computed Tm, even "No data". The same override applies to the melt normalization
            // and smoothing columns.
            value = string.IsNullOrEmpty(HRMMeltDataDuringRun) ? value : HRMMeltDataDuringRun;
            return value;
        }
        #endregion

        #region R

        /// <summary>
        /// No reference or baseline checks: RLast shows whenever data exists, and a NaN value falls
        /// back to N/A or the R-computation error for this well and path.
        /// </summary>
        private string GetRLastValue()
        {
            string value;

            double rLast = r_resultDataRow.RLast;


            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if (double.IsNaN(rLast))
            {
                value = NOT_AVAILABLE;
                if (HasErrors(ErrorType.CompuationOfRFailed))
                    value = ErrorType.CompuationOfRFailed.ToString();
            }
            else
            {
                string format = GetStringFormat("RLast");
                value = string.Format(format, rLast);
            }
            return value;
        }

        /// <summary>
        /// The baseline correction error sits between the no-data test and the NaN test, so it
        /// hides even valid numbers.
        /// </summary>
        private string GetdRLastValue()
        {
            string value;
            double dRLast = r_resultDataRow.dRLast;

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if (m_isBaselineCorrectionError)
            {
                value = BASELINE_CORRECTION_ERROR;
            }
            else if (double.IsNaN(dRLast))
            {
                value = NOT_AVAILABLE;
                // A NaN dRLast looks up the RLASTBYRFIRST error; RnLast looks up RFIRST.
                if (HasErrors(ErrorType.RError))
                    value = ErrorType.RError.ToString();
            }
            else
            {
                string format = GetStringFormat("dRLast");
                value = string.Format(format, dRLast);
            }

            return value;
        }

        /// <summary>
        /// Rn columns need a reference dye; a negative ReferenceDyeIndex shows "No Reference"
        /// before the value is examined.
        /// </summary>
        private string GetRnLastValue()
        {
            string value;

            double rnLast = r_resultDataRow.RnLast;

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if (r_plateProtocol.ReferenceDyeIndex < 0)
            {
                value = NO_REFERENCE;
            }
            else if (double.IsNaN(rnLast))
            {
                value = NOT_AVAILABLE;
                if (HasErrors(ErrorType.DRError))
                    value = ErrorType.DRError.ToString();
            }
            else
            {
                string format = GetStringFormat("RnLast");
                value = string.Format(format, rnLast);
            }

            return value;
        }

        /// <summary>
        /// Same chain as RnLast, with the dRn error type for NaN values.
        /// </summary>
        private string GetdRnLastValue()
        {
            string value;

            double dRnLast = r_resultDataRow.dRnLast;

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if (r_plateProtocol.ReferenceDyeIndex < 0)
            {
                value = NO_REFERENCE;
            }
            else if (double.IsNaN(dRnLast))
            {
                value = NOT_AVAILABLE;
                if (HasErrors(ErrorType.DRnError))
                    value = ErrorType.DRnError.ToString();
            }
            else
            {
                string format = GetStringFormat("dRnLast");
                value = string.Format(format, dRnLast);
            }

            return value;
        }

        /// <summary>
        /// Shares RLast's chain and its error type for NaN values.
        /// </summary>
        private string GetRLastByRFirstValue()
        {
            string value;

            double rLastByRFirst = r_resultDataRow.RLastByRFirst;

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if (double.IsNaN(rLastByRFirst))
            {
                value = NOT_AVAILABLE;
                if (HasErrors(ErrorType.CompuationOfRFailed))
                    value = ErrorType.CompuationOfRFailed.ToString();
            }
            else
            {
                string format = GetStringFormat("RLastByRFirst");
                value = string.Format(format, rLastByRFirst);
            }

            return value;
        }

        #endregion

        /// <summary>
        /// Order: QPLEX plate-read message, no data, no reference for Rn or dRn, reference shown as
        /// "R", no controls, QPLEX with too few controls, standard-curve experiment error, then the
        /// stored genotype.
        /// </summary>
        private string GetGenotypeValue()
        {
            string value;

            string genotype = r_resultDataRow.Genotype;
            List<int> controlWells = AnalysisResultsHelper.GetControlWellsForPath(r_resultDataRow.Model,
                                                                                  r_resultDataRow.PlateIndex,
                                                                                  r_resultDataRow.Target,
                                                                                  r_resultDataRow.AnalysisTerm);

            // For QPLEX protocols, a plate-read message for the row's own term replaces the
            // genotype before the no-data and reference checks run.
            if (r_resultDataRow.Model[r_resultDataRow.PlateIndex].CurrentProtocolType == ProtocolType.MultiplexQuantitation)
            {
               value = GetPlateReadDisplayMessage(r_resultDataRow.AnalysisTerm);
               if (!string.IsNullOrEmpty(value))
               {
                   return value;
               }
            }

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if ((r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex < 0) && ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) || (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (IsReferenceDye())
            {
                // Genotype and final call mark the reference dye with the short "R" rather than
                // "Reference".
                value = R;
            }
            else if (controlWells.Count == 0)
            {
                value = "No " + r_resultDataRow.Target + " Controls";
            }
            else if (r_resultDataRow.Model[r_resultDataRow.PlateIndex].CurrentProtocolType == ProtocolType.MultiplexQuantitation && !r_resultDataRow.IsPValueComputable)
            {
                // Example: Target "T1" gives "<3 T1 Ctrls.", a shorter form than the p-value
                // column's "<3 T1 Controls".
                value = value = "<3 " + r_resultDataRow.Target + " Ctrls.";                
            }
            else if (HasErrors(ErrorType.StandardCurveExperimentError))
                value = ErrorType.StandardCurveExperimentError.ToString();
            else
            {
                value = genotype;
            }
            return value;
        }

        /// <summary>
        /// Same chain as genotype, except that the final-call error is tested before the QPLEX
        /// control-count text, so a recorded error wins over "&lt;3 ... Ctrls." here.
        /// </summary>
        private string GetFinalCallValue()
        {
            string value;

            string finalCall = r_resultDataRow.FinalCall;
            List<int> controlWells = AnalysisResultsHelper.GetControlWellsForPath(r_resultDataRow.Model,
                                                                                  r_resultDataRow.PlateIndex,
                                                                                  r_resultDataRow.Target,
                                                                                  r_resultDataRow.AnalysisTerm);

            if (r_resultDataRow.Model[r_resultDataRow.PlateIndex].CurrentProtocolType == ProtocolType.MultiplexQuantitation)
            {
                value = GetPlateReadDisplayMessage(r_resultDataRow.AnalysisTerm);
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            if (!r_hasData)
            {
                value = NO_DATA;
            }            
            else if ((r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex < 0) && ((r_resultDataRow.AnalysisTerm == AnalysisTerm.Rn) || (r_resultDataRow.AnalysisTerm == AnalysisTerm.dRn)))
            {
                value = NO_REFERENCE;
            }
            else if (IsReferenceDye())
            {
                value = R;
            }
            else if (controlWells.Count == 0)
            {
                value = "No " + r_resultDataRow.Target + " Controls";
            }
            else if (HasErrors(ErrorType.FinalCallError))
                value = ErrorType.FinalCallError.ToString();
            else if (r_resultDataRow.Model[r_resultDataRow.PlateIndex].CurrentProtocolType == ProtocolType.MultiplexQuantitation && !r_resultDataRow.IsPValueComputable)
            {
                value = value = "<3 " + r_resultDataRow.Target + " Ctrls.";                
            }
            else
            {
                value = finalCall;
            }
            return value;
        }

        /// <summary>
        /// Relative-quantity values use the plain "{0}" format, so they show full double precision
        /// in the current culture.
        /// </summary>
        private static string GetStringFormat(double value)
        {
            return "{0}";
        }

        /// <summary>
        /// Maps a column key to a composite format string used with string.Format in the current
        /// culture, so the decimal separator follows the user's locale.
        /// </summary>
        private string GetStringFormat(string fieldName)
        {
            string format;
            switch (fieldName)
            {
                // Ct and Tm both round to two decimals.
                case "Ct":
                    format = "{0:0.00}";
                    break;
                case "RSq":
                case "Slope":
                    format = "{0:0.000}";
                    break;
                case "Efficiency":
                    format = "{0:0.0}";
                    break;
                case "Tm":
                    format = "{0:0.00}";
                    break;
                case "PValues":
                    // The "%" here is a literal suffix, not a percent format specifier, so the
                    // value is not multiplied by 100. For example, 0.0123 shows as "0.012%".
                    format = "{0:0.000}%";
                    break;
                // Fields without an entry, such as Quantity and the R terms, use "{0}" and show
                // full precision.
                default:
                    format = "{0}";
                    break;
            }            

            return format;
        }

        /// <summary>
        /// Compares indexes only; the path's dye name and type are not consulted.
        /// </summary>
        private bool IsReferenceDye()
        {
            // The reference dye is identified by path index. When ReferenceDyeIndex is negative,
            // no path matches, so no row is treated as the reference.
            if (r_plateProtocol.ReferenceDyeIndex == r_resultDataRow.PathIndex)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the row's well whether the row's path is a normalizing probe; a normalizer row
        /// shows "Normalizer" in the relative-quantity columns.
        /// </summary>
        private bool IsNormalizerDye()
        {
            return r_plateProtocol[r_resultDataRow.WellIndex].IsNormalizingProbe(r_resultDataRow.PathIndex);
        }

        private bool IsCalibratorWell()
        {
            // Calibrator wells are matched by well-type abbreviation rather than by the well-type
            // object. Unlike IsCalibratorPathValid, WellType is not null-checked here.
            return r_plateProtocol[r_resultDataRow.WellIndex].WellType.Abbreviation == QpcrWellType.CALIBRATOR.Abbreviation;
        }

        /// <summary>
        /// The scan runs only when the background threshold start and end cycles are equal. It
        /// stops counting selected wells with the row's target once more than one is found.
        /// </summary>
        private void CheckBackgroundError()
        {
            // Both cycle values come from the analysis criteria of the row's own plate.
            int startCycle
                = r_resultDataRow.Model[r_resultDataRow.PlateIndex].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdStartCycle;
            int endCycle
                = r_resultDataRow.Model[r_resultDataRow.PlateIndex].AnalysisScreenModel.AnalysisCriteria.BackgroundThresholdEndCycle;

            // Example: start 3 and end 5 returns at once; start 5 and end 5 goes on to scan the
            // selected wells.
            if (endCycle != startCycle)
                return;

            string target = r_resultDataRow.Target;

            int noOfWellsWithTarget = 0;

            // When the protocol is null, the scan is skipped and nothing is counted.
            if (r_plateProtocol != null)
                for (int wellIndex = 0; wellIndex < r_plateProtocol.ElementCount; wellIndex++)
                {
                    // Dye names are compared with string equality, which is ordinal and
                    // case-sensitive, against the row's Target; only the row's PathIndex is
                    // examined in each well.
                    if (r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.ShallowPlateSelection[wellIndex]
                        &&
                        r_plateProtocol[wellIndex][r_resultDataRow.PathIndex].AssignedDyeName == target)
                    {
                        noOfWellsWithTarget++;
                        if (noOfWellsWithTarget > 1)
                            break;
                    }
                }
        }

        /// <summary>
        /// Counts selected standard wells carrying the row's target and groups them by
        /// InitialQuantity. It returns true when fewer than two such wells exist, or all of them
        /// share one quantity. For example, wells at 10, 10 and 100 give two keys and return false;
        /// wells at 10, 10 and 10 give one key and return true.
        /// </summary>
        private bool IsLessUniqueStandards()
        {
            bool result = false;
            // The cutoff of 2 serves both tests below: fewer than two target-bearing standard
            // wells, or fewer than two distinct quantities.
            int uniqueStandardCount = 2;
            int noOfWells = 0;

            Hashtable FoundIntialQuantityDye = new Hashtable();
            // Scope matches IsValidForStandardWellCheck: only the row's plate in Experiment mode,
            // all plates otherwise. This method walks every well and tests ShallowPlateSelection
            // per index, rather than asking for the selected-well list.
            for (int plateIndex = 0; plateIndex < r_resultDataRow.Model.PlateCount; plateIndex++)
            {
                if (r_resultDataRow.AnalysisMode != AnalysisMode.Experiment || plateIndex == r_resultDataRow.PlateIndex)
                {
                    IPlateProtocolModel plateProtocol = r_resultDataRow.Model[plateIndex].PlateSetupScreenModel.PlateProtocol;
                    for (int wellIndex = 0; wellIndex < plateProtocol.ElementCount; wellIndex++)
                    {
                        if (r_resultDataRow.Model[plateIndex].PlateSetupScreenModel.ShallowPlateSelection[wellIndex]
                            && plateProtocol[wellIndex].WellType != null
                            && plateProtocol[wellIndex].WellType.Equals(QpcrWellType.STANDARD))
                        {
                            // Only the first path in a well that carries the target is counted.
                            // The break stops a well from being counted twice if the same dye name
                            // appears on several paths.
                            for (int pathIndex = 0; pathIndex < plateProtocol[wellIndex].ElementCount; pathIndex++)
                            {
                                if (plateProtocol[wellIndex][pathIndex].AssignedDyeName == r_resultDataRow.Target)
                                {
                                    noOfWells++;
                                    // Hashtable keys use the boxed InitialQuantity's Equals.
                                    // Quantities that differ only by floating-point rounding count
                                    // as separate standards.
                                    if (FoundIntialQuantityDye.ContainsKey(plateProtocol[wellIndex][pathIndex].InitialQuantity))
                                    {
                                        int count = (int)FoundIntialQuantityDye[plateProtocol[wellIndex][pathIndex].InitialQuantity];
                                        count++;
                                        FoundIntialQuantityDye[plateProtocol[wellIndex][pathIndex].InitialQuantity] = count;
                                    }
                                    else
                                    {
                                        FoundIntialQuantityDye.Add(plateProtocol[wellIndex][pathIndex].InitialQuantity, 1);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Example: a single standard well at 100 gives noOfWells 1 and returns true before the
            // key count is consulted.
            if (noOfWells < uniqueStandardCount)
            {
                result = true;
            }
            else if (FoundIntialQuantityDye.Keys.Count < uniqueStandardCount)
            {
                result = true;
            }

            return result;

        }

        /// <summary>
        /// Looks only at the row's own plate. It returns true at the first selected calibrator well
        /// whose path at the row's PathIndex is not a normalizing probe.
        /// </summary>
        private bool IsCalibratorPathValid()
        {
            // A null protocol, or no qualifying well, returns false, which GetRQCFieldValue shows
            // as "No Calibrator".
            if (r_plateProtocol != null)
                for (int wellIndex = 0; wellIndex < r_plateProtocol.ElementCount; wellIndex++)
                {
                    if (r_resultDataRow.Model[r_resultDataRow.PlateIndex].PlateSetupScreenModel.ShallowPlateSelection[wellIndex] 
                        && r_plateProtocol[wellIndex].WellType != null 
                        && r_plateProtocol[wellIndex].WellType.Equals(QpcrWellType.CALIBRATOR) 
                        && (!r_plateProtocol[wellIndex].IsNormalizingProbe(r_resultDataRow.PathIndex)))
                    {
                        return true;
                    }
                }
            return false;
        }
    }
}
