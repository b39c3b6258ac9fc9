using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using Abt.Controls.SciChart;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Base of the views (elements Legend, ChartGrid and chart) that draw the series of a plot's view
    /// model and give its image to reports and to PowerPoint.
    /// </summary>
    public abstract class PlotChartViewBase : System.Windows.Controls.UserControl
    {
        private PlotsControlViewModelBase m_viewModel;

        /// <summary>
        /// Loads the view's XAML and follows the view model in its data context.
        /// </summary>
        protected PlotChartViewBase()
        {
            DataContextChanged += View_DataContextChanged;
            ((System.Windows.Markup.IComponentConnector)this).InitializeComponent();
        }

        /// <summary>
        /// Shows the series of the new view model and hands it the report and clean-up callbacks.
        /// </summary>
        private void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ReleaseViewModel();
            m_viewModel = HookViewModel(DataContext, true);
            if (m_viewModel != null)
            {
                m_viewModel.DisposeAction = CleanUp;
                m_viewModel.GetPlotsReportData = GetPlotsReportData;
                m_viewModel.PropertyChanged += ViewModel_PropertyChanged;
                ShowDataSeries();
            }
        }

        /// <summary>
        /// The data context as the view model of the view (else null), given (hook true) or rid of its image callback.
        /// </summary>
        protected abstract PlotsControlViewModelBase HookViewModel(object dataContext, bool hook);

        /// <summary>
        /// Series of the view model.
        /// </summary>
        protected abstract IEnumerable<DataSeriesInfo> GetDataSeriesList(PlotsControlViewModelBase viewModel);

        /// <summary>
        /// Analysis text of the view model for a report, if it has one.
        /// </summary>
        protected virtual TextData GetAnalysisText(PlotsControlViewModelBase viewModel)
        {
            return null;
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
            var chart = (SciChartSurface)FindName("chart");
            chart.RenderableSeries.Clear();
            var dataSeriesSet = new DataSeriesSet<double, double>();
            if (GetDataSeriesList(m_viewModel) != null)
            {
                foreach (DataSeriesInfo info in GetDataSeriesList(m_viewModel))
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
            plotsReportData.PlotImage = GetPlotImage(PageType.BodyTopContent);
            if (resultsModule == ResultsModule.ReportGeneration)
            {
                plotsReportData.LegendImage = new ImageData
                {
                    Image = ImageHelper.GenerateImageAfterResizing((FrameworkElement)FindName("Legend"), false),
                    PageType = PageType.BodyTopContent,
                    Tag = m_viewModel.PlotType.ToString(),
                    IsLegend = true
                };
                plotsReportData.AnalysisText = GetAnalysisText(m_viewModel);
            }
            return plotsReportData;
        }

        /// <summary>
        /// Image of the chart, tagged with the plot type.
        /// </summary>
        private ImageData GetPlotImage(PageType pageType)
        {
            return new ImageData
            {
                Image = ImageHelper.GenerateImageAfterResizing((FrameworkElement)FindName("ChartGrid"), false),
                Title = m_viewModel.Title,
                PageType = pageType,
                Tag = m_viewModel.PlotType.ToString()
            };
        }

        /// <summary>
        /// Sends the chart image to PowerPoint (through the plots area) or to the report module that asked for it.
        /// </summary>
        protected void SendImage(bool toPowerPoint, ResultsModule resultsModule, PageType pageType)
        {
            ImageData imageData = GetPlotImage(pageType);
            if (toPowerPoint)
            {
                m_viewModel.EventAggregator.GetEvent<ReturnPlotImageEvent>().Publish(new KeyValuePair<string, ImageData>(m_viewModel.Key, imageData));
            }
            else
            {
                m_viewModel.EventAggregator.GetEvent<PlotImageAvailableEvent>().Publish(
                    new KeyValuePair<string, KeyValuePair<ResultsModule, ImageData>>(m_viewModel.Key, new KeyValuePair<ResultsModule, ImageData>(resultsModule, imageData)));
            }
        }

        /// <summary>
        /// Lets the view go of its view model and clears the chart.
        /// </summary>
        public void CleanUp()
        {
            ReleaseViewModel();
            ((SciChartSurface)FindName("chart")).RenderableSeries.Clear();
        }

        private void ReleaseViewModel()
        {
            if (m_viewModel != null)
            {
                m_viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                m_viewModel.DisposeAction = null;
                m_viewModel.GetPlotsReportData = null;
                HookViewModel(m_viewModel, false);
                m_viewModel = null;
            }
        }
    }
}
