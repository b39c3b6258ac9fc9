/*
 * Shows the raw-data plot page of a generated report by requesting a plot image over the event
 * aggregator and displaying the image that comes back. When a report-section-loaded event carrying
 * this page's Key arrives and the page was added in the UI, GetPlotImage publishes a request keyed
 * by Key, results module and page type. The matching PlotImageAvailableEvent reply is turned into
 * a BitmapImage on the UI thread. Both subscriptions hold strong references, so Cleanup
 * unsubscribes them and releases the current image's stream.
 */
using System;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using System.ComponentModel.Composition;
using System.Windows.Media.Imaging;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// Non-shared MEF export: each report page gets its own instance, subscriptions and image.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class RawDataPlotsReportViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// Fixed page type used both in outgoing image requests and to filter incoming images.
        /// </summary>
        PageType m_pageType = PageType.RawDataPlots;
        private SubscriptionToken m_plotImageAvailableEventToken;
        private SubscriptionToken m_reportSectionLoadedSection;
        private BitmapImage m_plotImage;
        private string m_runStartDateTime;
        private string m_runEndDateTime;
        private string m_experimentName;
        private ResultsModule m_resultsModule;
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="service"></param>
        /// <param name="container"></param>
        [ImportingConstructor]
        public RawDataPlotsReportViewModel(IEventAggregator eventAggregator,
                                IExperimentService service,
                                IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {          
        }

        /// <summary>
        /// While false, the section-loaded event is ignored and no image is requested.
        /// </summary>
        public Boolean AddedInUI
        {
            get;
            set;
        }

        /// <summary>
        /// Plot image to be displayed on the chart.
        /// </summary>
        public BitmapImage PlotImage
        {
            get
            {
                return m_plotImage;
            }
            set
            {
                if (m_plotImage == value)
                    return;

                // Disposes the stream behind the image being replaced, read through the getter
                // before the field is overwritten; assigning null therefore just releases the old
                // stream.
                if(PlotImage!=null&&PlotImage.StreamSource!=null)
                {
                    PlotImage.StreamSource.Dispose();
                    PlotImage.StreamSource = null;
                }

                m_plotImage = value;

                RaisePropertyChanged(() => PlotImage);
            }
        }

        /// <summary>
        /// Run Start Date Time
        /// </summary>
        public string RunStartDateTime
        {
            get
            {
                return m_runStartDateTime;
            }
            set
            {
                if (m_runStartDateTime == value)
                    return;

                m_runStartDateTime = value;

                RaisePropertyChanged(() => RunStartDateTime);
            }
        }

        /// <summary>
        /// Run End Date Time
        /// </summary>
        public string RunEndDateTime
        {
            get { return m_runEndDateTime; }
            set
            {
                if (m_runEndDateTime == value)
                    return;

                m_runEndDateTime = value;

                RaisePropertyChanged(() => RunEndDateTime);
            }
        }

        /// <summary>
        /// Experiment name.
        /// </summary>
        public string ExperimentName
        {
            get { return m_experimentName; }
            set
            {
                if (m_experimentName == value)
                    return;

                m_experimentName = value;

                RaisePropertyChanged(() => ExperimentName);
            }
        }




        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // Subscribes on the UI thread with a strong reference. The filter accepts only
            // payloads whose outer key equals Key, whose results module equals m_resultsModule and
            // whose image is for this page type, so images meant for other pages are dropped.
            m_plotImageAvailableEventToken = m_eventAggregator.GetEvent<PlotImageAvailableEvent>().Subscribe((n) =>
                {
                    UpdatePlotImage(n.Value.Value);
                }, ThreadOption.UIThread, true, (n) =>
                {
                    if(n.Key== Key)
                    {
                        var v = n.Value;
                        if (v.Key == m_resultsModule)
                            return n.Value.Value.PageType == m_pageType;
                    }
                    return false;
                });

            // Fires only for a payload string equal to Key, and requests the image only once
            // AddedInUI is set.
            m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Subscribe((n) =>
            {
                if (!AddedInUI)
                    return;
                GetPlotImage();
            }, ThreadOption.UIThread, true, (n) =>
            {
                return n == Key;
            });
        }

        /// <summary>
        /// Removes both subscriptions made in InitializeAggregateEvents after the base class
        /// removes its own, and clears each token.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            
            m_eventAggregator.GetEvent<PlotImageAvailableEvent>().Unsubscribe(m_plotImageAvailableEventToken);
            m_plotImageAvailableEventToken = null;

            m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportSectionLoadedSection);
            m_reportSectionLoadedSection = null;
        }
    

        protected override void Cleanup(bool isCleaning)
        {
            // Runs the release steps only once and only for explicit cleanup; base.Cleanup is
            // called in every case.
            if(!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    // Setting null makes the PlotImage setter dispose the current image's stream.
                    PlotImage = null;
                }
            }
            base.Cleanup(isCleaning);
        }

        /// <summary>
        /// Get interval plot image.
        /// </summary>
        public void GetPlotImage()
        {
            // Request payload: Key paired with (results module, page type), the same values the
            // PlotImageAvailableEvent filter checks on the reply.
            m_eventAggregator.GetEvent<GetPlotImageEvent>().Publish(new System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<ResultsModule, PageType>>(Key, new System.Collections.Generic.KeyValuePair<ResultsModule, PageType>(m_resultsModule, m_pageType)));
        }

        /// <summary>
        /// Converts the received image to a BitmapImage, then in a finally block disposes the
        /// source image and nulls it on the ImageData, even if the conversion throws.
        /// </summary>
        private void UpdatePlotImage(ImageData imageData)
        {
            try
            {
                PlotImage = ImageHelper.GetBitmapImage(imageData.Image);
            }
            finally
            {
                if (imageData.Image != null)
                {
                    imageData.Image.Dispose();
                    imageData.Image = null;
                }
            }
        }
    }
}
