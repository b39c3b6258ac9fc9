/*
 * Hosts the plot area in the PlotAreaRegion, with the imported view model as its DataContext and
 * the imported chart held in a content control. Once MEF has satisfied the imports, it subscribes
 * to event-aggregator events for preview images, print data, plot images and the graph properties
 * dialog. Each subscription's filter accepts only messages whose key matches the view model's key.
 * The tokens are stored so that an UnsubscribeEventAggregatorEvents message with the same key can
 * remove every subscription and clean up the chart. Size changes of the control are copied to the
 * view model, which lays out the plots.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.Module.Analysis.Views.ChartView;
using Agilent.AriaMx.Model.Analysis.Results;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for PlotsAreaView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "PlotAreaRegion")]
    public partial class PlotsAreaView : UserControl, IPartImportsSatisfiedNotification
    {
        #region Event Tokens
        /// <summary>
        /// Each token is returned by a Subscribe call and is needed to unsubscribe. It is set to
        /// null afterwards so a repeated teardown skips it.
        /// </summary>
        SubscriptionToken m_generateAllPlotsToken;
        SubscriptionToken m_getPlotImageEventToken;
        SubscriptionToken m_unsubscribeToken;
        SubscriptionToken m_openGraphPropertiesDialogEventToken;
        SubscriptionToken m_getPrintImageEventToken;
        #endregion

        #region Constructor & Destructor
        public PlotsAreaView()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties_MEFTwoWayBindings
        [Import]
        public PlotsAreaViewModel ViewModel
        {
            // Returns null when the DataContext is not a PlotsAreaViewModel. Every subscription
            // filter below reads ViewModel.Key, so they all depend on this being set.
            get { return DataContext as PlotsAreaViewModel; }
            set { DataContext = value; }
        }
        #endregion

        #region Properities_Dependency Import
        /// <summary>
        /// Dummy C1 Chart used for Saving image to File
        /// </summary>
        [Import]
        public DummyC1Chart DummyChart
        {
            get { return dummyChartContainer.Content as DummyC1Chart; }
            set
            {
                dummyChartContainer.Content = value;
            }
        }

        [Import]
        public IEventAggregator EventAggregator { get; set; }
        #endregion

        #region EventAggregator Initialization
        /// <summary>
        /// Runs from OnImportsSatisfied, so EventAggregator and ViewModel are already assigned.
        /// Every subscription passes true to keep a strong reference to its handler. That is why
        /// the explicit unsubscribe message is needed to release this view.
        /// </summary>
        private void InitializedEventAggregator()
        {
            m_generateAllPlotsToken = EventAggregator.GetEvent<GeneratePreviewImageEvent>()
             .Subscribe(n =>
             {
                 this.ViewModel.AddToPowerPoint(this);
             }, ThreadOption.PublisherThread, true,
                 n => n.Key == ViewModel.Key && n.Value == MajorScreen.Analysis
             );

            // Handle the GetPrintDataEvent
            m_getPrintImageEventToken = EventAggregator.GetEvent<GetPrintDataEvent>()
            .Subscribe(n =>
            {
                // The page data goes back through the callback delegate carried in the message.
                // When GetDataForPrint returns null, the callback is not invoked at all.
                ReportPageData p = ViewModel.GetDataForPrint(this);
                if (p != null)
                    n.Value.Value(p);
            },
            ThreadOption.PublisherThread, true,
            n => n.Key == ViewModel.Key && n.Value.Key == PageType.PlotPage);

            // Handle the GetPlotImageEvent
            m_getPlotImageEventToken = EventAggregator.GetEvent<GetPlotImageEvent>()
            .Subscribe(n =>
            {
                // The view is refreshed first, so the image the view model sends to the report
                // module is taken after the refresh.
                this.RefreshDependencyObject();
                ViewModel.SendImageToReportModule(this);

            },
            ThreadOption.PublisherThread, true,
            n => n.Key == ViewModel.Key && n.Value.Value == PageType.PlotPage);

            // Unlike the other handlers, this one runs on the UI thread, because it creates and
            // shows a modal window.
            m_openGraphPropertiesDialogEventToken = EventAggregator.GetEvent<OpenGraphPropertiesDialogEvent>()
                .Subscribe(n =>
                {
                    GraphPropertiesDialog gpd = new
                    GraphPropertiesDialog(ViewModel.MultiPlateRunScreenSetModel,
                                          ViewModel.AnalysisMode,
                                          ViewModel.TargetName,
                                          ViewModel.PlateIndex, n.Value.ChartSetting,
                                          n.Value.GraphPropertiesPanelOption, n.Value.ShowMEAOptions, n.Value.ThresholdSettings);
                    // For multiple-experiment runs, the dialog gets a new collection copied from
                    // the traces data plus the same-colour flag. When no setting is returned,
                    // those dialog values are left untouched.
                    if (ViewModel.IsMultipleExperimentsType)
                    {
                        MultiExperimentsTracesSetting t = ViewModel.GetMultiExperiementsTracesData(n.Value.PlotType);
                        if (t != null)
                        {
                            gpd.ViewModel.MultiExperimentsTracesData = new ObservableCollection<TracesData>(t.TracesData);
                            gpd.ViewModel.IsApplySameColorsToExperiment = t.IsEnabled;
                        }
                    }
                    gpd.Owner = System.Windows.Application.Current.MainWindow;

                    // ShowDialog blocks until the dialog closes, so CleanUp runs only after the
                    // user has finished with it.
                    gpd.ShowDialog();
                    gpd.CleanUp();
                },
                ThreadOption.UIThread, true,
                n => n.Key == ViewModel.Key);

            // This subscription tears down all of them. Its filter compares the message itself, a
            // key, with the view model's key.
            m_unsubscribeToken = EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>()
               .Subscribe(n => UnsubscribeEventAggregatorEvents(),
                   ThreadOption.PublisherThread, true,
                   n => n == ViewModel.Key
               );

        }

        /// <summary>
        /// Does nothing when EventAggregator was never imported. Each token is checked and cleared,
        /// so a second call unsubscribes nothing again. DummyChart.CleanUp still runs on every
        /// call.
        /// </summary>
        private void UnsubscribeEventAggregatorEvents()
        {
            if (EventAggregator != null)
            {
                if (m_generateAllPlotsToken != null)
                {
                    EventAggregator.GetEvent<GeneratePreviewImageEvent>().Unsubscribe(m_generateAllPlotsToken);
                    m_generateAllPlotsToken = null;
                }

                if (m_getPrintImageEventToken != null)
                {
                    EventAggregator.GetEvent<GetPrintDataEvent>().Unsubscribe(m_getPrintImageEventToken);
                    m_getPrintImageEventToken = null;
                }

                if (m_unsubscribeToken != null)
                {
                    EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeToken);
                    m_unsubscribeToken = null;
                }

                if (m_getPlotImageEventToken != null)
                {
                    EventAggregator.GetEvent<GetPlotImageEvent>().Unsubscribe(m_getPlotImageEventToken);
                    m_getPlotImageEventToken = null;
                }

                if (m_openGraphPropertiesDialogEventToken != null)
                {
                    EventAggregator.GetEvent<OpenGraphPropertiesDialogEvent>().Unsubscribe(m_openGraphPropertiesDialogEventToken);
                    m_openGraphPropertiesDialogEventToken = null;
                }
                DummyChart.CleanUp();
            }
        }
        #endregion

        /// <summary>
        /// The view model arranges the plots within the size of the area.
        /// </summary>
        private void PlotsAreaView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When no view model is set, the new size is ignored rather than dereferencing null.
            if (ViewModel != null)
            {
                ViewModel.Width = e.NewSize.Width;
                ViewModel.Height = e.NewSize.Height;
            }
        }

        #region IImportsSatisfiedNotification Interface Implementation

        public void OnImportsSatisfied()
        {
            InitializedEventAggregator();
        }
        #endregion
    }
}
