using System.ComponentModel;
using System.Windows;

using Abt.Controls.SciChart;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for PopulationDistributionView.xaml: draws the series of a PopulationDistributionViewModel and gives
    /// its image for reports.
    /// </summary>
    public partial class PopulationDistributionView
    {
        private PopulationDistributionViewModel m_viewModel;

        public PopulationDistributionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the series of the new view model and hands it the report and clean-up callbacks.
        /// </summary>
        private void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ReleaseViewModel();
            m_viewModel = DataContext as PopulationDistributionViewModel;
            if (m_viewModel != null)
            {
                m_viewModel.DisposeAction = CleanUp;
                m_viewModel.GetPlotsReportData = GetPlotsReportData;
                m_viewModel.PropertyChanged += ViewModel_PropertyChanged;
                ShowDataSeries();
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DataSeriesList")
            {
                ShowDataSeries();
            }
        }

        /// <summary>
        /// Puts one line on the chart for each series of the view model.
        /// </summary>
        private void ShowDataSeries()
        {
            chart.RenderableSeries.Clear();
            var dataSeriesSet = new DataSeriesSet<double, double>();
            if (m_viewModel.DataSeriesList != null)
            {
                foreach (DataSeriesInfo info in m_viewModel.DataSeriesList)
                {
                    var dataSeries = new XyDataSeries<double, double>();
                    dataSeries.Append(info.XValues, new[] { info.Values });
                    dataSeries.SeriesName = info.Label;
                    dataSeriesSet.Add(dataSeries);
                    chart.RenderableSeries.Add(new FastLineRenderableSeries
                    {
                        Tag = info,
                        DataSeries = dataSeries,
                        SeriesColor = ShareResources.GetColor(info.DataSeriesColor)
                    });
                }
            }
            chart.DataSet = dataSeriesSet;
        }

        /// <summary>
        /// Images of the chart (and of the legend for a report) with the plot's title and key.
        /// </summary>
        public PlotsReportData GetPlotsReportData(ResultsModule resultsModule, PageType pageType)
        {
            var plotsReportData = new PlotsReportData();
            plotsReportData.PlateIndex = m_viewModel.PlateIndex;
            plotsReportData.PageType = pageType;
            plotsReportData.Title = m_viewModel.Title;
            plotsReportData.ResultDataKey = m_viewModel.ResultDataKey;
            plotsReportData.PlotImage = new ImageData
            {
                Image = ImageHelper.GenerateImageAfterResizing(ChartGrid, false),
                Title = m_viewModel.Title,
                PageType = PageType.BodyTopContent,
                Tag = m_viewModel.PlotType.ToString()
            };
            if (resultsModule == ResultsModule.ReportGeneration)
            {
                plotsReportData.LegendImage = new ImageData
                {
                    Image = ImageHelper.GenerateImageAfterResizing(Legend, false),
                    PageType = PageType.BodyTopContent,
                    Tag = m_viewModel.PlotType.ToString(),
                    IsLegend = true
                };
            }
            return plotsReportData;
        }

        /// <summary>
        /// Lets the view go of its view model and clears the chart.
        /// </summary>
        public void CleanUp()
        {
            ReleaseViewModel();
            chart.RenderableSeries.Clear();
        }

        private void ReleaseViewModel()
        {
            if (m_viewModel != null)
            {
                m_viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                m_viewModel.DisposeAction = null;
                m_viewModel.GetPlotsReportData = null;
                m_viewModel = null;
            }
        }
    }
}
