using System.Collections.ObjectModel;
using System.Windows;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.Enum;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// Dialog that chooses the columns of an export page, over a ColumnOptionViewModel.
    /// </summary>
    public partial class ColumnOptionWindow : Window
    {
        public ColumnOptionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the column options of an export page.
        /// </summary>
        /// <param name="viewModel">The column option view model of the page.</param>
        /// <param name="columns">The columns of the page.</param>
        /// <param name="pageType">The page type.</param>
        /// <param name="exportSaveType">The selected export type.</param>
        /// <returns>true when the user applied the options</returns>
        public static bool ShowColumnOptions(ColumnOptionViewModel viewModel, ObservableCollection<IColumnHeaderDataItem> columns, PageType pageType, ExportSaveType exportSaveType)
        {
            if (viewModel == null || columns == null)
            {
                return false;
            }
            viewModel.ColumnHeaderDataItems = columns;
            viewModel.CurrentPageType = pageType;
            viewModel.SelectedExportOutputType = exportSaveType;
            viewModel.Initialize();
            var window = new ColumnOptionWindow { DataContext = viewModel, Owner = Application.Current.MainWindow };
            viewModel.CloseWindow = result => window.DialogResult = result;
            viewModel.ShowMessageBoxFunc = window.ShowMessageBox;
            return window.ShowDialog() == true;
        }
    }
}
