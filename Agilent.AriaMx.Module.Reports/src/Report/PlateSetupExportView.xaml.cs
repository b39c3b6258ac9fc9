/*
 * Code-behind for a report page that shows plate setup rows in a data grid whose columns are built
 * at run time from the view model's column header items. MEF supplies the data view model, which
 * becomes the DataContext, and a column option view model. Setting the data view model hooks its
 * PropertyChanged to rebuild the grid and gives it actions to clean up, open the column option
 * dialog and copy back the user's sort order. Grid selection is mirrored into the view model's
 * selected rows.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.CustomControls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Agilent.AriaMx.Module.Reports.Report
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PlateSetupExportView : ReportPage
    {
        private ColumnOptionViewModel m_columnOptionViewModel;
        private bool m_isSorted;

        public PlateSetupExportView()
        {
            InitializeComponent();
            IsItemNameVisible = true;
        }

        #region Properties

        /// <summary>
        /// Identifies this page as the plate setup page, and the same value is passed to the column
        /// option dialog.
        /// </summary>
        public override Infrastructure.ReportServices.PageType PageType
        {
            get { return Infrastructure.ReportServices.PageType.PlateSetup; }
        }

        /// <summary>
        /// Retrieve the column option view model through MEF.
        /// </summary>
        [Import]
        public ColumnOptionViewModel ColumnOptionViewModel
        {
            get
            {
                return m_columnOptionViewModel;
            }
            set { 
                if (m_columnOptionViewModel == value) return;
                
                m_columnOptionViewModel = value; 
            }
        }

        /// <summary>
        /// Retrieve the result data export data view model through MEF.
        /// </summary>
        [Import]
        public PlateSetupExportDataViewModel ViewModel
        {
            get { return this.DataContext as PlateSetupExportDataViewModel; }
            set
            {
                // Detach from the previous view model first, so that it no longer rebuilds this
                // grid or calls back into this view.
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= ResultDataViewModel_PropertyChanged;
                    ViewModel.CleanupAction = null;
                    ViewModel.EditAction = null;
                    ViewModel.RefreshSortedDataAction = null;
                }

                // The view model lives only as the DataContext, so the getter returns null if the
                // DataContext holds anything else.
                this.DataContext = value;

                // A null value skips the wiring, which is how Cleanup detaches the view.
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged += ResultDataViewModel_PropertyChanged;
                    ViewModel.CleanupAction = new Action(Cleanup);
                    ViewModel.EditAction = new Action(OpenColumnOptionDialog);
                    ViewModel.RefreshSortedDataAction = new Action(RefreshDataIfSorted);
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Any property change on the view model, whatever its name, rebuilds every column.
        /// </summary>
        private void ResultDataViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                GenerateGridView();
            }
        }

        private void PlateSetupDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Only a sort on an actual column marks the grid as sorted for RefreshDataIfSorted.
            if (e.Column != null)
            {
                m_isSorted = true;
            }
        }

        private void PlateSetupDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // On every change, the view model's selection is replaced by the grid's currently
            // selected items.
            if (PlateSetupDataGrid.SelectedItems != null && ViewModel != null && ViewModel.SelectedResultDataRowItems != null)
            {
                ViewModel.SelectedResultDataRowItems.Clear();
                foreach (var input in PlateSetupDataGrid.SelectedItems)
                {
                    ViewModel.SelectedResultDataRowItems.Add(input as IResultDataRowItem);
                }
            }
        }

        /// <summary>
        /// The base handling runs first, and then the column options open each time this change is
        /// reported.
        /// </summary>
        protected override void OnIsInEditChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsInEditChanged(e);
            OpenColumnOptionDialog();
        }

        /// <summary>
        /// Refresh data grid if earlier user sorted the data.
        /// </summary>
        private void RefreshDataIfSorted()
        {
            // Without a user sort, the view model's order already matches the grid, so nothing is
            // copied.
            if (!m_isSorted)
            {
                return;
            }

            // Items follows the grid's sorted view, so this copies the rows into a new collection
            // in their displayed order. After a sort by Well, for example, the view model's rows
            // follow that order. The flag is then reset so the next call copies only after another
            // sort.
            ViewModel.ResultDataRowItems = new ObservableCollection<IResultDataRowItem>(PlateSetupDataGrid.Items.Cast<IResultDataRowItem>().ToList());
            m_isSorted = false;
        }

        /// <summary>
        /// Clean up necessary data.
        /// </summary>
        private void Cleanup()
        {
            // Going through the ViewModel setter removes the handler and clears all three actions.
            ViewModel = null;
        }

        /// <summary>
        /// Opens the column options of this page; the grid is built again when they are applied.
        /// </summary>
        private void OpenColumnOptionDialog()
        {
            // The grid is rebuilt only when ShowColumnOptions returns true, and the selected
            // output type is passed so the dialog matches the export kind.
            if (ViewModel != null && ColumnOptionWindow.ShowColumnOptions(ColumnOptionViewModel, ViewModel.ColumnHeaderDataItems, PageType, ViewModel.SelectedExportOutputType))
            {
                GenerateGridView();
            }
        }

        /// <summary>
        /// Generate Grid View.
        /// </summary>
        private void GenerateGridView()
        {
            DataGrid tempGrid = PlateSetupDataGrid;
            // Columns are dropped every time and rebuilt from the header items in their list
            // order.
            if (tempGrid.Columns.Count > 0)
            {
                tempGrid.Columns.Clear();
            }

            // RefreshSelectedListRow is a one-shot request: the selection is cleared in both the
            // view model and the grid, and then the flag is reset.
            if (ViewModel.SelectedResultDataRowItems != null && ViewModel.RefreshSelectedListRow)
            {
                ViewModel.SelectedResultDataRowItems.Clear();
                PlateSetupDataGrid.UnselectAllCells();
                ViewModel.RefreshSelectedListRow = false;
            }

            if (ViewModel.ColumnHeaderDataItems != null)
            {
                int totalRows = ViewModel.ColumnHeaderDataItems.Count;

                if (totalRows > 0)
                {
                    for (int index = 0; index < totalRows; index++)
                    {
                        //Do not display system fields if it's a lims export instance
                        if (ViewModel.SelectedExportOutputType == ExportSaveType.LIMS 
                            && ViewModel.ColumnHeaderDataItems[index].TypeOfField == ColumnFieldType.system)
                        {
                            // For LIMS output, system fields are left out even when they are
                            // marked visible.
                            continue;
                        }

                        if (!ViewModel.ColumnHeaderDataItems[index].IsVisible)
                        {
                            continue;
                        }

                        DataGridTextColumn tempColumn = new DataGridTextColumn();

                        // A Binding without a Path binds to the whole row item, and the converter
                        // picks out the value named by PropertyField.
                        Binding bind = new Binding();
                        bind.Converter = new ResultDataitemValueConverterForReport();
                        bind.ConverterParameter = ViewModel.ColumnHeaderDataItems[index].PropertyField;
                        tempColumn.Binding = bind;
                        
                        tempColumn.Header = ViewModel.ColumnHeaderDataItems[index].Name;

                        // The column headed with the localized Well text sorts by the member named
                        // by LocalizationManager.WellIndex, while every other column sorts by its
                        // own PropertyField.
                        if (tempColumn.Header.Equals(LocalizationManager.Well))
                        {
                            tempColumn.SortMemberPath = LocalizationManager.WellIndex;
                        }
                        else
                        {
                            tempColumn.SortMemberPath = ViewModel.ColumnHeaderDataItems[index].PropertyField;
                        }

                        tempGrid.Columns.Add(tempColumn);
                    }
                }
            }
        }
    }
}
