/*
 * Renders a tabular results report page. The grid's columns are rebuilt from the view model's
 * column options whenever those options change. On request, the page exports its data as string
 * tables published through the event aggregator. Assigning ViewModel hooks the PropertyChanged
 * handler, hands the view model a cleanup callback and sets the DataContext; when the view model
 * invokes that callback, everything is detached again. Export reads the same column options and
 * row items the grid binds to, passing each cell through the same converter type as the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Module.Reports.Enum;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Interaction logic for TabularResultsReportView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TabularResultsReportView : ReportPage
    {
        #region private

        #region Members
        /// <summary>
        /// Set through the write-only EventAggregator import; GetImageData publishes through it, so
        /// it must be imported before an export is requested.
        /// </summary>
        private IEventAggregator m_eventAggregator;
        private TabularResultsReportViewModel m_ViewModel;

        #endregion

        #region Properties

        [Import]
        public IEventAggregator EventAggregator
        {
            set { m_eventAggregator = value; }
        }

        public override PageType PageType
        {
            get { return PageType.TabularResults; }
        }

        public TabularResultsReportViewModel ViewModel
        {
            get { return m_ViewModel; }
            // Detaches from the previous view model before attaching the new one, so at most one
            // view model drives the grid; assigning null leaves the view detached with no
            // DataContext.
            set
            {
                if (m_ViewModel != null)
                {
                    m_ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    // ViewModel still returns the old instance here because the field has not been
                    // replaced yet.
                    ViewModel.CleanupAction = null;
                }

                m_ViewModel = value;
                if (m_ViewModel != null)
                {
                    m_ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                    // Lets the view model release this view: invoking the callback runs Cleanup,
                    // which assigns null back through this setter.
                    m_ViewModel.CleanupAction = Cleanup;
                }

                DataContext = value;
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a ColumnOptions notification rebuilds the grid; other property changes are
            // ignored.
            if (e.PropertyName == "ColumnOptions")
            {
                GenerateGridView();
            }
        }

        #endregion

        #region Constructor
        public TabularResultsReportView()
        {
            InitializeComponent();
        }
        #endregion

        #region Method

        private void Cleanup()
        {
            ViewModel = null;
        }

        public int GetPageCount()
        {
            return 1;
        }

        /// <summary>
        /// Rebuilds the columns in two passes. The first pass adds a column for each checked option
        /// in ascending DisplayIndex order. The second applies each option's DisplayIndex to
        /// columns whose header text equals the option's Name.
        /// </summary>
        private void GenerateGridView()
        {
            if (ResultDataGrid.Columns.Count > 0)
            {
                ResultDataGrid.Columns.Clear();
            }
            // Columns are already cleared at this point, so null options leave an empty grid.
            if (ViewModel.ColumnOptions == null)
            {
                return;
            }
            foreach (var col in ViewModel.ColumnOptions.OrderBy(col => col.DisplayIndex))
            {
                if (col.IsChecked)
                {
                    ResultDataGrid.Columns.Add(CreateColumn(col));
                }
            }

            // A DisplayIndex is applied only when it is above zero and below the column count.
            // With three checked columns, an option at index 3 is skipped and its column keeps its
            // added position. A column whose header came from a WrappedHeader different from Name
            // finds no match here.
            foreach (var columnOption in ViewModel.ColumnOptions.OrderBy(col => col.DisplayIndex))
            {
                var column = ResultDataGrid.Columns.Where(f => f.Header.ToString() == columnOption.Name.ToString());
                foreach (var g in column)
                {
                    if (columnOption.DisplayIndex > 0 && columnOption.DisplayIndex < ResultDataGrid.Columns.Count)
                    {
                        g.DisplayIndex = columnOption.DisplayIndex;
                    }
                }
            }
        }

        /// <summary>
        /// The binding passes the whole row item to the converter, which picks the value named by
        /// PropertyField, so one converter type serves every column; the header prefers
        /// WrappedHeader over Name.
        /// </summary>
        private static DataGridTextColumn CreateColumn(ColumnOption columnOption)
        {   
            return
                new DataGridTextColumn
                {
                    Binding = new Binding
                    {
                        Converter = new ResultDataitemValueConverterForReport(),
                        ConverterParameter = columnOption.PropertyField
                    },
                    Header = columnOption.WrappedHeader ?? columnOption.Name,
                    Width = new DataGridLength(columnOption.Width, DataGridLengthUnitType.Pixel)
                };
        }

        /// <summary>
        /// On the first page with target information shown, the target table is added ahead of the
        /// results table. The page data is published keyed by the TabularResults page type name.
        /// </summary>
        public void GetImageData(ReportSaveType reportSaveType)
        {
            var resultPageData = new ReportPageData
            {
                Title = ItemName,
                PageType = PageType
            };
            TableData resultTableData = GetTableData();
            if (ViewModel.IsFirstPage && ViewModel.ShowTargetInformation)
            {
                TableData targetInformationTableData = GetTargetInformation();
                resultPageData.ReportDataCollection.Add(targetInformationTableData);
            }
            resultPageData.ReportDataCollection.Add(resultTableData);

            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(
                new KeyValuePair<string, ReportPageData>(PageType.TabularResults.ToString(), resultPageData));
        }

        /// <summary>
        /// Exports every column option, checked or not, as a string column named by its
        /// WrappedHeader; DataTable rejects duplicate column names with a DuplicateNameException.
        /// Cells are converted with the invariant culture, and only the first page's table gets a
        /// title.
        /// </summary>
        private TableData GetTableData()
        {
            if (ViewModel == null)
            {
                return null;
            }
            var dataTable = new DataTable();
            int columnCount = ViewModel.ColumnOptions.Count;
            int rowCount = ViewModel.ResultDataRowItems.Count;
            foreach (var item in ViewModel.ColumnOptions)
            {
                dataTable.Columns.Add(item.WrappedHeader, typeof(string));
            }
            var valueConverter = new ResultDataitemValueConverterForReport();
            for (int i = 0; i <= rowCount - 1; i++)
            {
                string[] data = new string[columnCount];
                for (int j = 0; j <= columnCount - 1; j++)
                {
                    data[j] = valueConverter.Convert(ViewModel.ResultDataRowItems[i],
                        typeof(string),
                        ViewModel.ColumnOptions[j].PropertyField,
                        System.Globalization.CultureInfo.InvariantCulture) as string;
                }
                dataTable.Rows.Add(data);
            }

            return new TableData()
            {
                Title = ViewModel.IsFirstPage ? LocalizationManager.TabularResults : "",
                Tag = "TabularResultTable",
                DataTable = dataTable
            };
        }

        /// <summary>
        /// Column names come from the target grid's headers, but values are placed by position, so
        /// the grid must have at least six columns for the fixed assignments below.
        /// </summary>
        private TableData GetTargetInformation()
        {
            if(ViewModel == null)
            {
                return null;
            }
            var dataTable = new DataTable();
            int columnCount = TargetDataGrid.Columns.Count;
            int rowCount = ViewModel.TargetInformation.Count;
            foreach (var item in TargetDataGrid.Columns)
            {
                dataTable.Columns.Add(item.Header.ToString(), typeof(string));
            }
            for (var i = 0; i <= rowCount - 1; i++)
            {
                string[] data = new string[columnCount];
                data[0] = ViewModel.TargetInformation[i].Target;
                data[1] = ViewModel.TargetInformation[i].Dye;
                data[2] = ViewModel.TargetInformation[i].Threshold;
                data[3] = ViewModel.TargetInformation[i].RSq;
                data[4] = ViewModel.TargetInformation[i].Slope;
                data[5] = ViewModel.TargetInformation[i].Efficiency;
                dataTable.Rows.Add(data);
            }
            return new TableData
            {
                Title = ViewModel.IsFirstPage ? LocalizationManager.TabularResults : "",
                Tag = "ShowTargetInformationTable",
                DataTable = dataTable
            };
        }
        #endregion

        #endregion
    }
}
