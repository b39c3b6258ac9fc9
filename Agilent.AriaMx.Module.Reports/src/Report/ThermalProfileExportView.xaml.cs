/*
 * Shows temperature profile export data in a data grid whose columns are built at run time from
 * the view model's column header items, with each cell produced by a value converter. The imported
 * view model becomes the DataContext. Its setter hooks PropertyChanged, which rebuilds all columns
 * on any change, and hands the view model cleanup, column editing and sorted-refresh callbacks.
 * Grid selection is mirrored into the view model at once. The sorted row order is copied back only
 * when the view model invokes RefreshSortedDataAction after a user sort.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure.ReportServices;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Module.Reports.CustomControls;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using System.Windows.Data;
using Agilent.AriaMx.Module.Reports.Enum;

namespace Agilent.AriaMx.Module.Reports.Report
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ThermalProfileExportView : ReportPage
    {
        /// <summary>
        /// Imported options view model passed to the column options dialog each time it opens.
        /// </summary>
        ColumnOptionViewModel m_columnOptionViewModel;
        /// <summary>
        /// Marks a user sort not yet copied back; RefreshDataIfSorted acts only while it is set and
        /// clears it afterwards.
        /// </summary>
        bool m_isSorted = false;

        public ThermalProfileExportView()
        {
            InitializeComponent();
            this.IsItemNameVisible = true;

        }

        public override PageType PageType
        {
            // Fixed to TemperatureProfile even when no view model is attached.
            get { return PageType.TemperatureProfile; }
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

        [Import]
        public ThermalProfileDataExportViewModel ViewModel
        {
            // Held only as the DataContext, so it reads null when the DataContext is cleared or of
            // another type.
            get { return DataContext as ThermalProfileDataExportViewModel; }

            set
            {
                // Unhooks the old view model before the switch so it stops calling into this view;
                // assigning the same instance again ends with one subscription.
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= ResultDataViewModel_PropertyChanged;
                    ViewModel.CleanupAction = null;
                    ViewModel.EditAction = null;
                    ViewModel.RefreshSortedDataAction = null;
                }

                DataContext = value;

                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged += ResultDataViewModel_PropertyChanged;
                    ViewModel.CleanupAction = Cleanup;
                    ViewModel.EditAction = OpenColumnOptionDialog;
                    ViewModel.RefreshSortedDataAction = RefreshDataIfSorted;
                }
            }
        }

        protected override void OnIsInEditChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsInEditChanged(e);
            // Opens the options dialog each time the edit state changes, on entering or on leaving
            // edit.
            OpenColumnOptionDialog();
        }

        void ResultDataViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Rebuilds all columns on any property change, whatever its name.
                this.GenerateGridView();
            }
        }

        private void ThermalProfileDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column != null)
            {
                m_isSorted = true;
            }
        }

        void ThermalProfileDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (ThermalProfileDataGrid.SelectedItems != null && ViewModel != null && ViewModel.SelectedThermalProfileDataCollection != null)
            {
                // Replaces the view model's selection with the rows currently selected in the
                // grid.
                ViewModel.SelectedThermalProfileDataCollection.Clear();
                foreach (var item in ThermalProfileDataGrid.SelectedItems)
                {
                    ViewModel.SelectedThermalProfileDataCollection.Add(item as ThermalProfileExportData);
                }
            }
        }

        private void RefreshDataIfSorted()
        {
            // With no user sort since the last copy, the view model's collection is kept.
            if (m_isSorted == false) return;

            // Items is read in the grid's displayed order, so the new collection carries the
            // user's sort.
            ViewModel.ThermalProfileDataCollection = new ObservableCollection<ThermalProfileExportData>(ThermalProfileDataGrid.Items.Cast<ThermalProfileExportData>().ToList());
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
            DataGrid dataGrid = this.ThermalProfileDataGrid;
            if (dataGrid.Columns.Count > 0)
            {
                dataGrid.Columns.Clear();
            }

            int itemIndex = ViewModel.ColumnHeaderDataItems.Count;

            // When the view model sets RefreshSelectedListRow, the selection is dropped for this
            // rebuild and the request is reset.
            if (ViewModel.SelectedThermalProfileDataCollection != null && ViewModel.RefreshSelectedListRow)
            {
                ViewModel.SelectedThermalProfileDataCollection.Clear();
                ThermalProfileDataGrid.UnselectAllCells();
                ViewModel.RefreshSelectedListRow = false;
            }

            if (itemIndex > 0)
            {
                // Columns follow list order; hidden items are always skipped, and system items for
                // LIMS output. Example: items A, B (hidden) and C (system) give columns A and C,
                // or A alone for LIMS.
                for (int i = 0; i < itemIndex; i++)
                {
                    if (ViewModel.SelectedExportOutputType == Enum.ExportSaveType.LIMS && ViewModel.ColumnHeaderDataItems[i].TypeOfField == ColumnFieldType.system) // ignore if its system type for LIMS export
                        continue;

                    if (ViewModel.ColumnHeaderDataItems[i].IsVisible)
                    {
                        DataGridTextColumn textColumn = new DataGridTextColumn();
                        Binding binding = new Binding();
                        // The binding has no path, so the whole row reaches the converter, which
                        // gets PropertyField as its parameter to pick the value.
                        binding.Converter = new ThermalProfileExportDataValueConverterForReport();
                        binding.ConverterParameter = ViewModel.ColumnHeaderDataItems[i].PropertyField;
                        textColumn.Binding = binding;
                        textColumn.Header = ViewModel.ColumnHeaderDataItems[i].Name;
                        dataGrid.Columns.Add(textColumn);
                    }
                }
            }
        }

        private void Cleanup()
        {
            // Goes through the setter, so the handler and the three actions are removed before the
            // DataContext is cleared.
            ViewModel = null;
        }

        
    }
}
