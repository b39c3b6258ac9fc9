/*
 * Shows tabular analysis results in a data grid whose columns are built from the view model's
 * column header items, ordered by each item's Index. When the user drags columns, it writes the
 * new positions back into those indexes. The imported view model becomes the DataContext and
 * receives cleanup, edit and sorted-refresh callbacks, and any property change on it triggers a
 * full column rebuild. The m_isInitilizing flag keeps the rebuild itself from writing display
 * indexes back while columns are added. Selection flows straight into the view model, while the
 * grid's sorted order is copied back only when RefreshSortedDataAction is invoked.
 */
using System;
using System.Linq;
using System.Windows;
using Agilent.AriaMx.Infrastructure;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Infrastructure.ReportServices;
using System.Windows.Controls;
using System.Windows.Data;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports.Report
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class TabularResultExportView : ReportPage
    {
        /// <summary>
        /// Imported options view model passed to the column options dialog.
        /// </summary>
        ColumnOptionViewModel m_columnOptionViewModel;
        /// <summary>
        /// Set by a user sort; while the export collection exists, it decides whether
        /// RefreshDataIfSorted copies the grid order.
        /// </summary>
        bool m_isSorted = false;
        /// <summary>
        /// True while columns are being rebuilt, so index changes caused by adding columns are not
        /// stored into the header items; it starts true, so display index changes before the first
        /// rebuild are ignored.
        /// </summary>
        bool m_isInitilizing = true;

        public TabularResultExportView()
        {
            InitializeComponent();
            this.IsItemNameVisible = true;
        }

        public override PageType PageType
        {
            // Fixed to AnalysisResult whether or not a view model is attached.
            get { return PageType.AnalysisResult; }
        }

        [Import]
        public TabularResultDataExportViewModel ViewModel
        {
            get { return DataContext as TabularResultDataExportViewModel; }

            set
            {
                // Re-assigning the attached instance returns at once and leaves the wiring
                // unchanged.
                if (ViewModel == value) return;

                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    ViewModel.CleanupAction = null;
                    ViewModel.EditAction = null;
                    ViewModel.RefreshSortedDataAction = null;
                }

                DataContext = value;

                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                    ViewModel.CleanupAction = Cleanup;
                    ViewModel.EditAction = OpenColumnOptionDialog;
                    ViewModel.RefreshSortedDataAction = RefreshDataIfSorted;
                }
            }
        }

        [Import]
        public ColumnOptionViewModel ColumnOptionViewModel
        {
            get { return m_columnOptionViewModel; }
            set
            {
                if (m_columnOptionViewModel == value) return;
                m_columnOptionViewModel = value;
            }
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every property change, whatever its name, rebuilds all columns.
            if (ViewModel != null)
            {
                this.GenerateGridView();
            }
        }

        private void TabularResultDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column != null)
            {
                m_isSorted = true;
            }
        }

        void TargetDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            if (!m_isInitilizing)
            {
                // Writes each column's current DisplayIndex into every header item whose Name
                // equals the column's header text, so the next rebuild, which orders by Index,
                // keeps the user's order. Example: dragging column B ahead of A gives B index 0
                // and A index 1. Items sharing a name all get the same index, and items with no
                // shown column keep their old Index.
                foreach (var column in TabularResultDataGrid.Columns)
                {
                    var Options = ViewModel.ColumnHeaderDataItems.Where(f => f.Name == column.Header.ToString());
                    foreach (var columnOption in Options)
                    {
                        columnOption.Index = column.DisplayIndex;
                    }
                }
            }
        }

        void TabularResultDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (TabularResultDataGrid.SelectedItems != null && ViewModel != null && ViewModel.SelectedResultDataRowItems != null)
            {
                // Replaces the view model's selection with the rows currently selected in the
                // grid.
                ViewModel.SelectedResultDataRowItems.Clear();
                foreach (var item in TabularResultDataGrid.SelectedItems)
                {
                    ViewModel.SelectedResultDataRowItems.Add(item as IResultDataRowItem);
                }
            }
        }

        protected override void OnIsInEditChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsInEditChanged(e);
            // Opens the options dialog on every edit state change, in either direction.
            OpenColumnOptionDialog();
        }

        private void RefreshDataIfSorted()
        {
            // Returns only when no user sort is pending and the export collection exists; if
            // ResultDataRowItemsForExport is null, the grid order is copied even without a sort.
            if (m_isSorted == false && ViewModel.ResultDataRowItemsForExport != null) return;

            // Items is read in displayed order, so a sorted grid yields a collection in that
            // sorted order.
            ViewModel.ResultDataRowItems = new ObservableCollection<IResultDataRowItem>(TabularResultDataGrid.Items.Cast<IResultDataRowItem>().ToList());
            m_isSorted = false;
        }

        /// <summary>
        /// Opens the column options of this page; the grid is built again when they are applied.
        /// </summary>
        private void OpenColumnOptionDialog()
        {
            if (ViewModel != null && ColumnOptionWindow.ShowColumnOptions(ColumnOptionViewModel, ViewModel.ColumnHeaderDataItems, PageType, ViewModel.SelectedExportOutputType))
            {
                GenerateGridView();
            }
        }

        private void GenerateGridView()
        {

            // Requires a non-null ViewModel; both callers check it first.
            if (TabularResultDataGrid.Columns.Count > 0)
            {
                TabularResultDataGrid.Columns.Clear();
            }
            // Raised before columns are added so TargetDataGrid_ColumnDisplayIndexChanged ignores
            // the index changes the additions cause.
            m_isInitilizing = true;

            // Drops the selection once when the view model asks for it, then resets the request.
            if (ViewModel.SelectedResultDataRowItems != null && ViewModel.RefreshSelectedListRow)
            {
                ViewModel.SelectedResultDataRowItems.Clear();
                TabularResultDataGrid.UnselectAllCells();
                ViewModel.RefreshSelectedListRow = false;
            }

            // Columns are added in ascending Index order; hidden items, and system items for LIMS
            // output, are skipped but keep their Index.
            foreach (var columnOption in ViewModel.ColumnHeaderDataItems.OrderBy(col => col.Index))
            {
                if (ViewModel.SelectedExportOutputType == Enum.ExportSaveType.LIMS && columnOption.TypeOfField == ColumnFieldType.system) // ignore if its system type for LIMS export
                    continue;

                if (columnOption.IsVisible)
                {
                    DataGridTextColumn textColumn = CreateColumn(columnOption);

                    // For the Well column, sorting uses the member named by
                    // LocalizationManager.WellIndex instead of the PropertyField set in
                    // CreateColumn.
                    if(textColumn.Header.Equals(LocalizationManager.Well))
                    {
                        textColumn.SortMemberPath = LocalizationManager.WellIndex;
                    }
                    
                    TabularResultDataGrid.Columns.Add(textColumn);
                }
            }
            // The flag is cleared inside this loop, so it becomes false only when
            // ColumnHeaderDataItems has at least one item; with none it stays true.
            foreach (var columnOption in ViewModel.ColumnHeaderDataItems.OrderBy(col => col.Index))
            {
                m_isInitilizing = false;
            }
        }

        /// <summary>
        /// The binding has no path, so the converter receives the whole row and gets PropertyField
        /// as its parameter to produce the cell text. SortMemberPath is set to the same
        /// PropertyField so sorting uses that row member. Cells are read-only.
        /// </summary>
        private static DataGridTextColumn CreateColumn(IColumnHeaderDataItem columnOption)
        {
            var textColumn = new DataGridTextColumn();
            var binding = new Binding();
            binding.Converter = new ResultDataitemValueConverterForReport();
            binding.ConverterParameter = columnOption.PropertyField;
            textColumn.SortMemberPath = columnOption.PropertyField;
            textColumn.Binding = binding;
            textColumn.Header = columnOption.Name;
            textColumn.IsReadOnly = true;
            return textColumn;
        }

        private void Cleanup()
        {
            // Unhooks the view model through the setter, which also clears the DataContext.
            ViewModel = null;
        }
    }
}
