/*
 * Hosts analysis results as a control that MEF places in the result table region, with a new
 * instance for each import. The imported view model becomes the DataContext and receives a
 * callback that opens the column options dialog. The imported result data view is switched to
 * analysis-result display mode and shown inside the content control.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for ResultTable.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "ResultTableRegion")]
    public partial class ResultTable : UserControl
    {
        public ResultTable()
        {
            InitializeComponent();
        }

        [Import]
        public ResultTableViewModel ViewModel
        {
            get { return DataContext as ResultTableViewModel; }
            set
            {
                DataContext = value;
                // The view model can call this delegate to open the dialog through the view.
                value.OpenColumnOptionDialog = OpenColumnOptionDialog;
            }
        }

        [Import]
        public ResultDataView ResultDataView
        {
            set
            {
                ResultDataView view = value;
                // The display mode is set before the view is placed into the content control.
                view.DisplayMode = ResultDataDisplayMode.AnaysisResult;
                resultDataContentControl.Content = value;
            }
        }

        private void OpenColumnOptionDialog()
        {
            // Uses state read from the view model, so the ViewModel import must already have been
            // set.
            ColumnOptionView dlg = new ColumnOptionView(ViewModel.PlateRunScreenSetModel, ViewModel.EventAggregator, ViewModel.Key, ViewModel.MultiPlateRunScreenSetModel);
            // Owning the dialog by the main window keeps it above that window while ShowDialog
            // blocks until it closes.
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
        }
    }
}
