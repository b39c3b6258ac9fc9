/*
 * Represents one row of relative quantity results. It wraps a well's analysis data, keeps plate,
 * well and dye indices plus display state, and exposes columns through CustomListView attributes
 * that give position, header and an optional converter or number format. The quantity column picks
 * the dR or dRn value according to ActiveFluorescenceTerm, and the fold column is the base-2
 * logarithm of that same value. Index, name, visibility and enabled setters notify on every set;
 * the two highlight flags notify only when they actually change.
 */
using System;
using Agilent.AriaMx.Infrastructure;
using System.ComponentModel;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.Analysis.Models;

namespace Agilent.AriaMx.Module.Analysis{
    /// <summary>
    /// Container for multi-round quantification analysis data 
    /// </summary>
    public class RelativeQuantityPlotData : IPlotsData, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The highlight flags start false, and the plate, well and dye indices stay 0 until they
        /// are assigned.
        /// </summary>
        public RelativeQuantityPlotData(IAnalysisWellData analysisWellData, AnalysisSettings analysisScreenModel, ErrorBarsAnalysisResult errorBarsAnalysisResult)
        {
            m_analysisWellData = analysisWellData;
            m_analysisScreenModel = analysisScreenModel;
            m_errorBarsAnalysisResult = errorBarsAnalysisResult;
            m_isHighlighted = false;
            m_isVisibleBeforeHighlighted = false;
        }

        IAnalysisWellData m_analysisWellData;
        AnalysisSettings m_analysisScreenModel;
        ErrorBarsAnalysisResult m_errorBarsAnalysisResult;
        bool m_isHighlighted;
        bool m_isVisibleBeforeHighlighted;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local so that an unsubscribe after the null check cannot
            // leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override int GetHashCode()
        {
            // Packs plate, well and dye into one number; for example, plate 0, well 5, dye 2 gives
            // 100000*1 + 500 + 2 = 100502. Values stay distinct only while DyeIndex is below 100
            // and WellIndex is below 1000, and the result changes whenever an index setter runs.
            return 100000 * (PlateIndex + 1) + 100 * WellIndex + DyeIndex;
        }

        int m_plateIndex;
        public int PlateIndex
        {
            get { return m_plateIndex; }
            set {
                m_plateIndex = value;
                // Every set raises PlateIndex, even when the value is unchanged.
                OnPropertyChanged("PlateIndex");
            }
        }

        int m_wellIndex;
        public int WellIndex
        {
            get { return m_wellIndex; }
            set
            {
                m_wellIndex = value;
                OnPropertyChanged("WellIndex");
            }
        }

        int m_dyeIndex;
        public int DyeIndex
        {
            get { return m_dyeIndex; }
            set
            {
                m_dyeIndex = value;
                OnPropertyChanged("DyeIndex");
            }
        }

        string m_dyeName;
        [CustomListView(2, "Target")]
        public string DyeName
        {
            get { return m_dyeName; }
            set
            {
                m_dyeName = value;
                OnPropertyChanged("DyeName");
            }
        }

        /// <summary>
        /// Backing field for Visible, declared ahead of the read-only columns.
        /// </summary>
        bool m_visible;
        [CustomListView(0, "Well")]
        public string WellIdentifier
        {
            get { return m_analysisWellData.WellIdentifier; }
        }

        /// <summary>
        /// Column 1 passes the replicate through ReplicateIndexConverter, which turns an unassigned
        /// replicate into fallback text or dashes.
        /// </summary>
        [CustomListView(1, "Repl", typeof(ReplicateIndexConverter), "")]
        public int Replicate
        {
            get { return m_analysisWellData.Replicate; }
        }

        [CustomListView(3, "Type")]
        public string WellTypeName
        {
            // Returns null when either the well data or its well type is missing, rather than
            // throwing.
            get { return (m_analysisWellData != null && m_analysisWellData.WellType != null) ? m_analysisWellData.WellType.Abbreviation : null; }
        }

        [CustomListView(-1, "Visible")]
        public bool Visible
        {
            get { return m_visible; }
            set
            {
                m_visible = value;
                OnPropertyChanged("Visible");
            }
        }

        bool m_enabled;
        [CustomListView(-1, "Enabled")]
        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                m_enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        [CustomListView(-1, "Selected")]
        public bool IsSelected
        {
            get { return m_analysisWellData.IsSelected; }
        }

        /// <summary>
        /// DRValue and DRnValue carry the same "Quantity" label. RelativeQuantity shows DRn when
        /// the active (threshold) term is dRn and DR otherwise.
        /// </summary>
        [CustomListView(-1, "Quantity")]
        public double DRValue { get; set; }

        /// <summary>
        /// A relative quantity row carries no Ct of its own; the value stays 0.
        /// </summary>
        public double CTValue { get; private set; }

        [CustomListView(-1, "Quantity")]
        public double DRnValue { get; set; }

        [CustomListView(4, "Quantity", typeof(NumberFormatter), "n3")]
        public double RelativeQuantity
        {
            // Value shown in the Quantity column: DRnValue when the active term is dRn, and
            // DRValue for every other term.
            get
            {
                if (ActiveFluorescenceTerm == AnalysisTerm.dRn)
                {
                    return DRnValue;
                }

                return DRValue;
            }
        }

        [CustomListView(5, "Fold Qty", typeof(NumberFormatter), "n3")]
        public double FoldQuantity
        {
            // Base-2 logarithm of the value RelativeQuantity returns; for example, 8 gives 3 and
            // 0.5 gives -1. As with Math.Log, zero gives negative infinity and a negative input
            // gives NaN.
            get
            {
                if (ActiveFluorescenceTerm == AnalysisTerm.dRn)
                {
                    return System.Math.Log(DRnValue, 2.0);
                }

                return System.Math.Log(DRValue, 2.0);
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return m_isHighlighted;
            }
            set
            {
                // Unlike the index setters, an unchanged value returns without raising
                // PropertyChanged.
                if (m_isHighlighted == value)
                {
                    return;
                }

                m_isHighlighted = value;
                OnPropertyChanged("IsHighlighted");
            }
        }

        public bool IsVisibleBeforeHighlighted
        {
            get
            {
                return m_isVisibleBeforeHighlighted;
            }
            set
            {
                if (m_isVisibleBeforeHighlighted == value)
                {
                    return;
                }

                m_isVisibleBeforeHighlighted = value;
                OnPropertyChanged("IsVisibleBeforeHighlighted");
            }
        }

        /// <summary>
        /// Setting this auto-property raises no PropertyChanged, even though RelativeQuantity and
        /// FoldQuantity depend on it.
        /// </summary>
        public AnalysisTerm ActiveFluorescenceTerm { get; set; }

    }
}
