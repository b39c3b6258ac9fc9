using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Module.Analysis.ViewModels;

namespace Agilent.AriaMx.Module.Analysis.Views.ChartView
{
    /// <summary>
    /// Context menu of the analysis charts. Its items run the commands of a
    /// ChartContextMenuViewModel; the threshold items are shown only for a chart with threshold
    /// settings.
    /// </summary>
    public class ChartContextMenu : ContextMenu
    {
        #region Private Members

        private ThresholdControlSettings m_thresholdSettings;
        private MenuItem m_resetCurrentThresholdItem;
        private MenuItem m_resetAllThresholdItem;

        #endregion

        #region Constructor

        public ChartContextMenu()
        {
            DataContext = new ChartContextMenuViewModel();
            m_resetCurrentThresholdItem = AddItem("ResetCurrentExperimentThreshold", "ResetCurrentExperimentThresholdFluorescenceCommand");
            m_resetAllThresholdItem = AddItem("ResetAllExperimentsThreshold", "ResetAllExperimentsThresholdFluorescenceCommand");
            ThresholdSettings = null;

            // The HRM manual call of the checked wells, shown for an HRM experiment.
            MenuItem callCheckedWellsItem = new MenuItem { Header = LocalizationManager.CallCheckedWells };
            callCheckedWellsItem.SetBinding(VisibilityProperty, new Binding("ShowHRMManualCall") { Converter = new BooleanToVisibilityConverter() });
            AddCallItem(callCheckedWellsItem, "AlleleALabel", "Allele A");
            AddCallItem(callCheckedWellsItem, "AlleleBLabel", "Allele B");
            AddCallItem(callCheckedWellsItem, "HeteroLabel", "Hetero");
            Items.Add(callCheckedWellsItem);
            Opened += ChartContextMenu_Opened;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Chart setting of the chart
        /// </summary>
        public ChartSetting CurrentChartSetting { get; set; }

        /// <summary>
        /// Threshold settings of the chart; null hides the threshold items
        /// </summary>
        public ThresholdControlSettings ThresholdSettings
        {
            get { return m_thresholdSettings; }
            set
            {
                m_thresholdSettings = value;
                Visibility visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
                m_resetCurrentThresholdItem.Visibility = visibility;
                m_resetAllThresholdItem.Visibility = visibility;
            }
        }

        /// <summary>
        /// Whether the genotypes of the chart are called by hand
        /// </summary>
        public bool IsManualGenotypeCall { get; set; }

        /// <summary>
        /// Plate index of the chart
        /// </summary>
        public int PlateIndex { get; set; }

        /// <summary>
        /// Allele groups of an allele determination chart
        /// </summary>
        public ObservableCollection<LegendListInfo> AlleleGroupList { get; set; }

        /// <summary>
        /// Genotype call of an allele determination chart
        /// </summary>
        public GenotypeCall GenotypeCall { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Lets the menu go of the chart and its view model.
        /// </summary>
        public void CleanUp()
        {
            CurrentChartSetting = null;
            m_thresholdSettings = null;
            AlleleGroupList = null;
            PlacementTarget = null;
            DataContext = null;
        }

        #endregion

        #region Private Methods

        private MenuItem AddItem(string headerKey, string commandPath)
        {
            MenuItem item = new MenuItem { Header = LocalizationManager.GetLocalizedString(headerKey) };
            item.SetBinding(MenuItem.CommandProperty, new Binding(commandPath));
            Items.Add(item);
            return item;
        }

        private static void AddCallItem(MenuItem parent, string labelPath, string alleleGroup)
        {
            MenuItem item = new MenuItem { CommandParameter = alleleGroup };
            item.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding(labelPath));
            item.SetBinding(MenuItem.CommandProperty, new Binding("SelectAlleleCommand"));
            parent.Items.Add(item);
        }

        private void ChartContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ChartContextMenuViewModel viewModel = DataContext as ChartContextMenuViewModel;
            if (viewModel != null)
            {
                viewModel.InitializeHRMManualCallLabels();
            }
        }

        #endregion
    }
}
