using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for ResultDataView.xaml: the result data table, one column per visible
    /// column header of the view model, bound to the row item property the header names.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class ResultDataView : UserControl
    {
        public ResultDataView()
        {
            InitializeComponent();
        }

        [Import]
        public ResultDataViewModel ViewModel
        {
            get { return DataContext as ResultDataViewModel; }
            set
            {
                DataContext = value;
                value.PropertyChanged += ViewModel_PropertyChanged;
                // Freezing keeps the columns up to the current one in place while the rest scroll.
                value.FreezeColumnAction = index => resultDataGrid.FrozenColumnCount = index + 1;
                value.UnfreezeColumnAction = () => resultDataGrid.FrozenColumnCount = 0;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<OpenEditManualCallDialogEvent>().Subscribe(
                    OpenEditManualCallDialog, ThreadOption.UIThread, false, k => IsVisible && k == ViewModel.Key);
            }
        }

        /// <summary>
        /// Screen type of the table, handed to the view model.
        /// </summary>
        public ResultDataDisplayMode DisplayMode
        {
            get { return ViewModel.DisplayMode; }
            set { ViewModel.DisplayMode = value; }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ColumnHeaderDataItems" || ViewModel.ColumnHeaderDataItems == null)
            {
                return;
            }
            resultDataGrid.Columns.Clear();
            foreach (ColumnHeaderDataItem item in ViewModel.ColumnHeaderDataItems.Where(c => c.IsVisible))
            {
                resultDataGrid.Columns.Add(new DataGridTextColumn { Header = item.Name, Binding = new Binding(item.PropertyField) });
            }
        }

        /// <summary>
        /// Opens the manual call settings dialog for the HRM manual call data of the experiment.
        /// </summary>
        private void OpenEditManualCallDialog(string key)
        {
            new ManualCallSettingsDialog
            {
                Owner = Window.GetWindow(this),
                ViewModel = new ManualCallSettingDialogViewModel(ViewModel.PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.HRMManualCallData)
            }.ShowDialog();
        }

        private void ResultDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.SelectedResultDataRowItems = resultDataGrid.SelectedItems.Cast<IResultDataRowItem>().ToList();
            // The row a manual call is assigned to, and whether the check item shows it checked.
            ViewModel.CurrentSelectedRowItem = resultDataGrid.SelectedItem as IResultDataRowItem;
            ViewModel.IsItemChecked = ViewModel.CurrentSelectedRowItem != null && ViewModel.CurrentSelectedRowItem.IsChecked;
            ViewModel.SelectionChangedCommand.Execute(null);
        }

        private void ResultDataGrid_CurrentCellChanged(object sender, System.EventArgs e)
        {
            if (resultDataGrid.CurrentColumn != null)
            {
                ViewModel.SelectedColumnIndex = resultDataGrid.CurrentColumn.DisplayIndex;
            }
        }
    }
}
