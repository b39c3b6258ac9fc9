/*
 * Shows the result table's columns as checkable options and writes the choice back to the table's
 * screen settings. The constructor loads those settings once, and FillColumnOptionList builds a
 * fresh list from them: first the visible columns, checked, in their saved order and width, then
 * the hidden field names, unchecked. Select all checks every row, and Reset calls
 * FillColumnOptionList again. Apply hands the whole list to UpdateInvisibleList, publishes
 * ColumnOptionChangedEvent with the key and closes with true, while Cancel closes with false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Analysis;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports
{    
    /// <summary>
    /// Interaction logic for ColumnOptionView.xaml: the column chooser of the analysis result
    /// table. It works on ColumnOption copies and writes to the screen settings only on Apply.
    /// </summary>
    public partial class ColumnOptionView : Window
    {
        private IEventAggregator m_eventAggregator;
        /// <summary>
        /// Not read here except as the ColumnOptionChangedEvent payload on Apply.
        /// </summary>
        private string m_key;
        /// <summary>
        /// Null when the stored data is not a TextReportScreenSettings; the list then stays empty
        /// and Apply only closes the window.
        /// </summary>
        private TextReportScreenSettings m_screenSettings;

        public ColumnOptionView(IPlateRunScreenSetModel plateRunScreenSetModel, IEventAggregator eventAggregator,
            string key, MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            InitializeComponent();
            m_eventAggregator = eventAggregator;
            m_key = key;
            // The result table keeps its column settings under the amplification plots screen name.
            m_screenSettings = plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.GetApplicationData(
                Plots.AmpPlots.ToString()) as TextReportScreenSettings;
            FillColumnOptionList();
        }

        private void FillColumnOptionList()
        {
            var list = new ObservableCollection<ColumnOption>();
            if (m_screenSettings != null && m_screenSettings.SelectedColumnHeaderWithOrder != null)
            {
                foreach (ColumnHeaderDataItem item in m_screenSettings.SelectedColumnHeaderWithOrder)
                {
                    list.Add(new ColumnOption { Name = item.Name, PropertyField = item.PropertyField, DisplayIndex = item.Index, Width = item.ColumnWidth, IsChecked = true });
                }
                // A null invisible list is treated as empty, so hidden columns are simply not
                // offered.
                foreach (string field in m_screenSettings.GetInvisibleList() ?? new List<string>())
                {
                    // DisplayIndex takes the count before the add, so hidden columns are numbered
                    // after what is already listed; with 3 visible columns the first hidden one
                    // gets 3 and the next gets 4.
                    list.Add(new ColumnOption { Name = field, PropertyField = field, DisplayIndex = list.Count });
                }
            }
            // Each fill assigns a new collection, so edits on the old items are dropped rather
            // than merged.
            columnOptionItemsControl.ItemsSource = list;
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast relies on ItemsSource always being the ObservableCollection that
            // FillColumnOptionList set.
            foreach (ColumnOption option in (ObservableCollection<ColumnOption>)columnOptionItemsControl.ItemsSource)
            {
                option.IsChecked = true;
            }
        }

        private void ResetColumnOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Discards the edits not applied yet.
            FillColumnOptionList();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_screenSettings != null)
            {
                m_screenSettings.UpdateInvisibleList((ObservableCollection<ColumnOption>)columnOptionItemsControl.ItemsSource, true);
                // The result table reloads the screen settings and rebuilds its columns.
                m_eventAggregator.GetEvent<ColumnOptionChangedEvent>().Publish(m_key);
            }
            CloseWindow(true);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        private void MainBorder_mouseDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove only works while the left mouse button is down.
            this.DragMove();
        }

        public void CloseWindow(bool result)
        {
            // Setting DialogResult closes a window opened with ShowDialog and becomes that call's
            // return value.
            DialogResult = result;
        }
    }
}
