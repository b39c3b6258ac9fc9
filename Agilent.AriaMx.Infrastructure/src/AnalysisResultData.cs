/*
 * Holds the data behind an analysis results grid and chart: a collection of row items, a
 * collection of column header items and a plot setting. It builds on the shared qPCR view model
 * base.
 */
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Infrastructure
{
    public class AnalysisResultData : QPCRViewModelBase
    {
        #region Private Members

        private System.Collections.ObjectModel.ObservableCollection<IResultDataRowItem> m_resultDataRowCollection;
        private System.Collections.ObjectModel.ObservableCollection<IColumnHeaderDataItem> m_columnHeaderDataCollection;

        #endregion

        #region Public Properties
        public System.Collections.ObjectModel.ObservableCollection<IResultDataRowItem> ResultDataRowCollection
        {
            get
            {
                return m_resultDataRowCollection;
            }
            // The setter only stores the new collection reference and returns early for the same
            // instance. It raises no property-changed notification, so a bound view does not learn
            // that the collection was replaced.
            set
            {
                if (value == m_resultDataRowCollection)
                {
                    return;
                }

                m_resultDataRowCollection = value;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<IColumnHeaderDataItem> ColumnHeaderDataCollection
        {
            get
            {
                return m_columnHeaderDataCollection;
            }
            set
            {
                if (value == m_columnHeaderDataCollection)
                {
                    return;
                }

                m_columnHeaderDataCollection = value;
            }
        }

        /// <summary>
        /// This auto-property raises no change notification, unlike the plate model properties of
        /// the base class.
        /// </summary>
        public Plots Plot { get; set; } 
        #endregion
        
    }
}
