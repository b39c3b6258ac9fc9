/*
 * Row object for a results grid: it holds the setup fields of one well (well name, type,
 * replicate, sample, dye, target) in backing fields, and a long list of auto-properties for
 * computed values such as Ct, quantities, relative quantification and melt temperatures.
 * GetDisplayValue turns a field name into display text and reports whether it handled that name.
 * Text fields go through GetDefaultTextFieldValue, which reads the property of the same name by
 * reflection. The setters shown raise no change notification, so anything bound to them is not
 * told of new values.
 */
using System.Collections.ObjectModel;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Derives from QPCRViewModelBase and implements IResultDataRowItem, which GetDisplayValue and
    /// Equals serve.
    /// </summary>
    public class PlateSetupData : QPCRViewModelBase, IResultDataRowItem
    {
        #region Member Variables

        private string m_well;
        private string m_wellNamesToDisplay;
        private string m_wellType;
        private int m_replicate;
        private string m_sampleName;
        private string m_dye;
        private string m_target;
        /// <summary>
        /// Holds rows of this same type, so a row can carry a nested list of other rows; no member
        /// of this class reads it.
        /// </summary>
        private ObservableCollection<PlateSetupData> m_plateSetupDataCollection;

        #endregion
        public string Well
        {
            get { return m_well; }
            set
            {
                // The early return only skips a redundant write, since neither branch raises a
                // notification; the same holds for the other hand-written setters below.
                if (m_well == value) return;
                m_well = value;
            }
        }

        public string WellType
        {
            get { return m_wellType; }
            set
            {
                if (m_wellType == value) return;
                m_wellType = value;
            }
        }

        public int Replicate
        {
            get { return m_replicate; }
            set
            {
                if (m_replicate == value) return;
                m_replicate = value;
            }
        }

        public string SampleName
        {
            get { return m_sampleName; }
            set
            {
                if (m_sampleName == value) return;
                m_sampleName = value;
            }
        }

        public string WellNamesToDisplay
        {
            get { return m_wellNamesToDisplay; }
            set
            {
                if (m_wellNamesToDisplay == value) return;
                m_wellNamesToDisplay = value;
            }
        }

        public string Dye
        {
            get { return m_dye; }
            set
            {
                if (m_dye == value) return;
                m_dye = value;
            }
        }

        public string Target
        {
            get { return m_target; }
            set
            {
                if (m_target == value) return;
                m_target = value;
            }
        }

        public ObservableCollection<PlateSetupData> PlateSetupDataCollection
        {
            get { return m_plateSetupDataCollection; }
            set
            {
                if (m_plateSetupDataCollection == value) return;
                m_plateSetupDataCollection = value;
            }
        }

        public ModelNew.Generic.ChartSetting.Plots Plot { get; set; }

        /// <summary>
        /// Returns true with text set for the listed names only; for any other name it returns
        /// false and leaves displayValue empty, so the caller must format that field some other
        /// way.
        /// </summary>
        public bool GetDisplayValue(string fieldName, out string displayValue)
        {
            displayValue = string.Empty;

            switch (fieldName)
            {
                case "Replicate":
                    // A negative replicate falls back to the well name: Replicate -1 with Well
                    // "A1" shows "A1", while Replicate 2 shows "2".
                    displayValue = Replicate < 0 ? Well : Replicate.ToString();
                    return true;
                case "SampleName":
                    // Returned as stored, so an unset name gives null here rather than the "Error"
                    // text of the reflection path.
                    displayValue = SampleName;
                    return true;
                case "WellNamesToDisplay":
                    displayValue = WellNamesToDisplay;
                    return true;
                case "Well":
                case "WellType":
                case "Dye":
                // PlateName and PathIndex have no backing field and are read by reflection like
                // the rest; PathIndex is an int, so it is never null and shows its digits, e.g. 3
                // gives "3".
                case "PlateName":
                case "PathIndex":
                case "Target":
                    displayValue = GetDefaultTextFieldValue(fieldName);
                    return true;
            }

            return false;
        }

        #region Get Default Value


        private string GetDefaultTextFieldValue(string fieldName)
        {
            // The name must match a public property of this class exactly; every case routed here
            // does, and a new case without such a property would leave propertyInfo null and make
            // GetValue throw.
            var propertyInfo = GetType().GetProperty(fieldName);

            // If the property has no value, error is returned
            var displayValue = propertyInfo.GetValue(this, null);
            // An unset string property such as Dye is null and shows "Error", whereas a Dye set to
            // "" shows an empty cell.
            return displayValue == null ? "Error" : displayValue.ToString();
        }
        #endregion

        public MultiPlateRunScreenSetModel Model { get; set; }

        public AnalysisMode AnalysisMode { get; set; }

        public AnalysisTerm AnalysisTerm { get; set; }

        public string PlateName { get; set; }
        public int WellIndex { get; set; }
        public int PathIndex { get; set; }
        public double RLast { get; set; }
        public double dRLast { get; set; }
        public double RnLast { get; set; }
        public double dRnLast { get; set; }
        public double RLastByRFirst { get; set; }
        public double RPre { get; set; }
        public double RPost { get; set; }
        public double RnPre { get; set; }
        public double RnPost { get; set; }
        public double RPostMinusRPre { get; set; }
        public double RnPostMinusRnPre { get; set; }
        public double RPostByRPre { get; set; }

        public double Threshold { get; set; }
        public int BaselineStartCycle { get; set; }
        public int BaselineEndCycle { get; set; }
        public double Ct { get; set; }
        public double PValues { get; set; }
        public bool IncreaseValue { get; set; }
        public bool IsPValueComputable { get; set; }
        public string FinalCall { get; set; }
        public string Genotype { get; set; }
        public double Quantity { get; set; }
        public double QuantityAverage { get; set; }
        public double QuantitySD { get; set; }
        public double RelQtyToStd { get; set; }
        public double RelQtyToStdAvg { get; set; }
        public double RelQtyToStdSD { get; set; }
        public double RSq { get; set; }
        public double Slope { get; set; }
        public double Intercept { get; set; }
        public double Efficiency { get; set; }

        #region RelQuantification
        public double CtAvgTreatInd { get; set; }
        public double CtAvg { get; set; }
        public double CtSDTreatInd { get; set; }
        public double DeltaDeltaCt { get; set; }
        public double RQN { get; set; }
        public double RQN_Avg { get; set; }
        public double RQN_SD { get; set; }
        public double RQN_Cv { get; set; }
        public double RQC { get; set; }
        public double FoldChangeToCalibrator { get; set; }
        public double RQC_Avg { get; set; }
        public double RQC_SD { get; set; }
        public double RQC_Cv { get; set; }
        public double RQC_Avg_Minus_1 { get; set; }
        public double RQC_Avg_Plus_1 { get; set; }
        public double RQC_Avg_Minus_1_Ct_SD { get; set; }
        public double RQC_Avg_Plus_1_Ct_SD { get; set; }
        #endregion

        //Melt Curves
        public int MeltSmoothingNumberofPoints { get; set; }
        public string MeltNormalization { get; set; }
        public double Tm1 { get; set; }
        public double Tm2 { get; set; }
        public double Tm3 { get; set; }
        public double Tm4 { get; set; }
        public double Tm5 { get; set; }
        public double Tm6 { get; set; }
        public double Distinct { get; set; }
        public bool IsHighlight { get; set; }

        public bool IsChecked { get; set; }
        public string HRMManualCall { get; set; }

        /// <summary>
        /// Returns true for any argument, null included, so any two rows compare equal through this
        /// method.
        /// </summary>
        public bool Equals(IResultDataRowItem other)
        {
            return true;
        }

        public int ID { get; set; }
    }
}
