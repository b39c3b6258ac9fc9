/*
 * Shows experiment notes in a data grid whose columns are built at run time from the view model's
 * column header items. It also hands the view model callbacks for cleanup, column editing and
 * re-reading a sorted grid. The imported view model becomes the DataContext, and its setter wires
 * up PropertyChanged and the three actions. Any property change rebuilds the columns. Selection is
 * pushed into the view model at once, while the sorted row order is copied back only when the view
 * model invokes RefreshSortedDataAction.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure.ReportServices;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.Reports.Report
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ExperimentNotesExportView : ReportPage
    {
        /// <summary>
        /// Imported options view model, passed to the column options dialog each time it opens.
        /// </summary>
        ColumnOptionViewModel m_columnOptionViewModel;
        /// <summary>
        /// Set when the user sorts the grid and cleared once the sorted order has been copied back,
        /// so the copy runs at most once per sort.
        /// </summary>
        bool m_isSorted = false;

        public ExperimentNotesExportView()
        {
            InitializeComponent();
            this.IsItemNameVisible = true;
        }

        public override PageType PageType
        {
            // Falls back to ResultData while no view model is attached, for example after Cleanup.
            get { return ViewModel != null ? ViewModel.PageType : PageType.ResultData; }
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
        public ExperimentNotesExportViewModel ViewModel
        {
            // The view model is held only as the DataContext, so a DataContext of another type
            // reads as null here.
            get { return DataContext as ExperimentNotesExportViewModel; }

            set
            {
                // Detaches the previous view model first so it stops calling into this view;
                // assigning the same instance detaches and re-attaches, leaving a single
                // subscription.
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

        void ResultDataViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every property change, whatever its name, rebuilds all columns.
            if (ViewModel != null)
            {
                this.GenerateGridView();
            }
        }

        private void ExperimentNotesDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Only a sort on an actual column marks the data as sorted.
            if (e.Column != null)
            {
                m_isSorted = true;
            }
        }

        void ExperimentNotesDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (ExperimentNotesDataGrid.SelectedItems != null && ViewModel != null && ViewModel.SelectedExperimentNotesCollection != null)
            {
                // Replaces the view model's selection with the rows currently selected in the
                // grid.
                ViewModel.SelectedExperimentNotesCollection.Clear();
                foreach (var item in ExperimentNotesDataGrid.SelectedItems)
                {
                    ViewModel.SelectedExperimentNotesCollection.Add(item as ExperimentNotesData);
                }
            }
        }

        protected override void OnIsInEditChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsInEditChanged(e);
            // Runs on every change of the edit state, both on entering and on leaving edit.
            OpenColumnOptionDialog();
        }

        private void Cleanup()
        {
            // Going through the setter unhooks the event handler and clears the three actions
            // before the DataContext is dropped.
            ViewModel = null;
        }


        private void RefreshDataIfSorted()
        {
            // Without a user sort since the last copy, the view model's collection is left as it
            // is.
            if (m_isSorted == false) return;

            // Items is read in the grid's displayed order, so the new collection holds the rows in
            // the sorted order the user sees.
            ViewModel.ExperimentNotesCollection = new ObservableCollection<ExperimentNotesData>(ExperimentNotesDataGrid.Items.Cast<ExperimentNotesData>().ToList());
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
            DataGrid dataGrid = this.ExperimentNotesDataGrid;
            if (dataGrid.Columns.Count > 0)
            {
                dataGrid.Columns.Clear();
            }

            int itemIndex = ViewModel.ColumnHeaderDataItems.Count;

            // RefreshSelectedListRow asks for the selection to be dropped on this rebuild; it is
            // reset so later rebuilds keep the selection.
            if (ViewModel.SelectedExperimentNotesCollection != null && ViewModel.RefreshSelectedListRow)
            {
                ViewModel.SelectedExperimentNotesCollection.Clear();
                ExperimentNotesDataGrid.UnselectAllCells();
                ViewModel.RefreshSelectedListRow = false;
            }

            if (itemIndex > 0)
            {
                // Columns follow the order of ColumnHeaderDataItems. Example: items A (visible), B
                // (hidden) and C (system, visible) give columns A and C, or only A when the output
                // type is LIMS.
                for (int i = 0; i < itemIndex; i++)
                {
                    if (ViewModel.SelectedExportOutputType == Enum.ExportSaveType.LIMS && ViewModel.ColumnHeaderDataItems[i].TypeOfField == ColumnFieldType.system) // ignore if its system type for LIMS export
                        continue;

                    if (ViewModel.ColumnHeaderDataItems[i].IsVisible)
                    {
                        DataGridTextColumn textColumn = new DataGridTextColumn();
                        Binding binding = new Binding();
                        // The column binds straight to the row member named by PropertyField, with
                        // no converter.
                        binding.Path = new PropertyPath(ViewModel.ColumnHeaderDataItems[i].PropertyField);
                        textColumn.Binding = binding;
                        textColumn.Header = ViewModel.ColumnHeaderDataItems[i].Name;
                        dataGrid.Columns.Add(textColumn);
                    }
                }
            }
        }
    }
}
