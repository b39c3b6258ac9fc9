using System;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;


namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Implementers of IEquatable should override object.Equals and GetHashCode to agree with
    /// Equals, or hash-based collections of rows can miss matches.
    /// </summary>
    public interface IResultDataRowItem : IEquatable<IResultDataRowItem>
    {
        /// <summary>
        /// Data model for Plate Run experiment.
        /// </summary>
        MultiPlateRunScreenSetModel Model { get; }
        /// <summary>
        /// Apart from ID, IsHighlight, IsChecked and HRMManualCall, this is the only settable
        /// member. The rest are read-only.
        /// </summary>
        AnalysisMode AnalysisMode { get; set; }
        AnalysisTerm AnalysisTerm { get; }

        /// <summary>
        /// ID to match with results table's row.
        /// </summary>
        int ID { get; set; }
        /// <summary>
        /// Index of the plate.
        /// </summary>
        int PlateIndex { get; }
        /// <summary>
        /// Title of the plate.
        /// </summary>
        string PlateName { get; }
        /// <summary>
        /// Index of the well.
        /// </summary>
        int WellIndex { get; }
        /// <summary>
        /// Index of the optical path.
        /// </summary>
        int PathIndex { get; }
        /// <summary>
        /// Gets replicate.
        /// </summary>
        int Replicate { get; }
        /// <summary>
        /// Well.
        /// </summary>
        string Well { get; }

        /// <summary>
        /// Type of well.
        /// </summary>
        string WellType { get; }

        /// <summary>
        /// Sample name.
        /// </summary>
        string SampleName { get; }

        /// <summary>
        /// Get Well Names to be displayed in the cells along with state if any
        /// </summary>
        string WellNamesToDisplay { get; }

        /// <summary>
        /// Dye and Target have like-named members in ColumnFieldType. Keep the two lists in step
        /// when adding a value.
        /// </summary>
        string Dye { get; }
        string Target { get; }
        /// <summary>
        /// From here on, most values have a like-named ColumnFieldType member. Intercept and CtAvg
        /// do not.
        /// </summary>
        double RLast { get; }
        double dRLast { get; }
        double RnLast { get; }
        double dRnLast { get; }
        double RLastByRFirst { get; }
        /// <summary>
        /// Gets R pre.
        /// </summary>
        double RPre { get; }
        /// <summary>
        /// Gets R post.
        /// </summary>
        double RPost { get; }
        /// <summary>
        /// Gets Rn pre.
        /// </summary>
        double RnPre { get; }
        /// <summary>
        /// Gets Rn post.
        /// </summary>
        double RnPost { get; }
        /// <summary>
        /// Gets R post-R pre
        /// </summary>
        double RPostMinusRPre { get; }
        /// <summary>
        /// Gets Rn post-Rn pre
        /// </summary>
        double RnPostMinusRnPre { get; }
        /// <summary>
        /// Gets R post/R pre.
        /// </summary>
        double RPostByRPre { get; }

        /// <summary>
        /// Gets Threshold.
        /// </summary>
        double Threshold { get;}
        /// <summary>
        /// Gets BaselineStartCycle.
        /// </summary>
        int BaselineStartCycle { get; }
        /// <summary>
        /// Gets BaselineEndCycle.
        /// </summary>
        int BaselineEndCycle { get; }

        /// <summary>
        /// Typed double like the other results, so callers format it for display.
        /// </summary>
        double Ct { get; }
        /// <summary>
        /// Gets Pvalue.
        /// </summary>
        double PValues { get; }
        /// <summary>
        /// IncreaseValue and IsPValueComputable have no ColumnFieldType member, so they are not
        /// column fields.
        /// </summary>
        bool IncreaseValue { get; }
        bool IsPValueComputable { get; }
        /// <summary>
        /// Text results, unlike the double values around them.
        /// </summary>
        string FinalCall { get; }
        string Genotype { get; }
        /// <summary>
        /// Gets Quantity.
        /// </summary>
        double Quantity { get; }
        /// <summary>
        /// Average quantity
        /// </summary>
        double QuantityAverage { get; }
        /// <summary>
        /// standard deviation of quantity
        /// </summary>
        double QuantitySD { get; }
        /// <summary>
        /// Gets Rel Qty To STD.
        /// </summary>
        double RelQtyToStd { get; }
        /// <summary>
        /// Gets Rel Qty To STD Avg.
        /// </summary>
        double RelQtyToStdAvg { get; }
        /// <summary>
        /// Gets Rel Qty To STD SD.
        /// </summary>
        double RelQtyToStdSD { get; }
        /// <summary>
        /// Gets R^2.
        /// </summary>
        double RSq { get; }
        /// <summary>
        /// Gets Slope.
        /// </summary>
        double Slope { get; }
        /// <summary>
        /// Gets Intercept.
        /// </summary>
        double Intercept { get; }
        /// <summary>
        /// Gets efficency
        /// </summary>
        double Efficiency { get; }
        /// <summary>
        /// Gets Ct AvgTreatInd.
        /// </summary>
        double CtAvgTreatInd { get; }
        /// <summary>
        /// Gets Ct Avg.
        /// </summary>
        double CtAvg { get; }
        /// <summary>
        /// Gets Ct SDTreatInd.
        /// </summary>
        double CtSDTreatInd { get; }
        /// <summary>
        /// Gets DeltaDeltaCt
        /// </summary>
        double DeltaDeltaCt { get; }
        /// <summary>
        /// Gets RQN
        /// </summary>
        double RQN { get; }
        /// <summary>
        /// RQN Average
        /// </summary>
        double RQN_Avg { get; }
        /// <summary>
        /// RQN Standard Deviation
        /// </summary>
        double RQN_SD { get; }
        /// <summary>
        /// RQN Coefficient of Variation
        /// </summary>
        double RQN_Cv { get; }
        /// <summary>
        /// Gets RQC
        /// </summary>
        double RQC { get; }
        /// <summary>
        /// FoldChange of calibrator
        /// </summary>
        double FoldChangeToCalibrator { get; }
        /// <summary>
        /// RQC Average
        /// </summary>
        double RQC_Avg { get; }
        /// <summary>
        /// RQC Standard Deviation
        /// </summary>
        double RQC_SD { get; }
        /// <summary>
        /// RQC Coefficient of Variation
        /// </summary>
        double RQC_Cv { get; }
        /// <summary>
        /// The four RQC_Avg bound values are doubles with like-named ColumnFieldType members.
        /// </summary>
        double RQC_Avg_Minus_1 { get; }
        double RQC_Avg_Plus_1 { get; }
        double RQC_Avg_Minus_1_Ct_SD { get; }
        double RQC_Avg_Plus_1_Ct_SD { get; }
        /// <summary>
        /// This is an int and MeltNormalization is a string, unlike the double values around them.
        /// </summary>
        int MeltSmoothingNumberofPoints { get; }
        string MeltNormalization { get; }
        /// <summary>
        /// Six separate slots, Tm1 to Tm6, each with its own ColumnFieldType member.
        /// </summary>
        double Tm1 { get; }
        double Tm2 { get; }
        double Tm3 { get; }
        double Tm4 { get; }
        double Tm5 { get; }
        double Tm6 { get; }
        double Distinct { get; }

        /// <summary>
        /// IsHighlight and IsChecked are settable row state, apart from the analysis values.
        /// </summary>
        bool IsHighlight { get; set; }
        bool IsChecked { get; set; }
        /// <summary>
        /// Settable text, unlike the read-only FinalCall and Genotype.
        /// </summary>
        string HRMManualCall { get; set; }
        /// <summary>
        /// Try pattern: when it returns false there is no display text for fieldName, and
        /// displayValue should not be used.
        /// </summary>
        bool GetDisplayValue(string fieldName, out string displayValue);
    }
}
