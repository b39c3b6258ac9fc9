/*
 * Shows the consolidated plots image for one results page by requesting it over the event
 * aggregator and taking the reply. When a report-section-loaded event arrives for this Key and the
 * page is flagged AddedInUI, GetPlotImage publishes a request carrying Key, the results module and
 * the ConsolidatedPlots page type. The reply event is accepted only when all three match, and
 * UpdatePlotImage turns its image data into the bound PlotImage. Each replaced image has its
 * stream disposed, and Cleanup unsubscribes both handlers and clears the image.
 */
namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    using Microsoft.Practices.Prism.Events;
    using System;
    using System.ComponentModel.Composition;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.Module.Reports.Events;
    using Agilent.AriaMx.Storage;

    /// <summary>
    /// Consolidated plots page view model 
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ConsolidatedPlotsReportViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// m_plotImageAvailableEventToken
        /// </summary>
        SubscriptionToken m_plotImageAvailableEventToken;

        /// <summary>
        /// m_reportSectionLoadedSection
        /// </summary>
        SubscriptionToken m_reportSectionLoadedSection;

        /// <summary>
        /// Plot image
        /// </summary>
        private BitmapImage m_plotImage;

        /// <summary>
        /// Sent with the image request and compared in the reply filter, so replies for other
        /// modules that share the same Key are ignored.
        /// </summary>
        private ResultsModule m_resultsModule;

        /// <summary>
        /// Fixed page type that tags the outgoing request and filters the incoming reply.
        /// </summary>
        private PageType m_pageType = PageType.ConsolidatedPlots;


        /// <summary>
        /// Creates the consolidated plots page view model
        /// </summary>
        /// <param name="service">The experiment service.</param>
        /// <param name="container">Container to resolve all required dependencies</param>
        [ImportingConstructor]
        public ConsolidatedPlotsReportViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        /// <summary>
        /// Gets/sets AddedInUI
        /// </summary>
        public bool AddedInUI
        {
            // Gates the section-loaded handler: while it is false, loading a report section
            // triggers no image request for this page.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets image for consolidated plots page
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
                {
                    return;
                }

                // Dispose of the previous image's memory stream
                if (PlotImage != null && PlotImage.StreamSource != null)
                {
                    PlotImage.StreamSource.Dispose();
                    PlotImage.StreamSource = null;
                }

                m_plotImage = value;
                RaisePropertyChanged(() => PlotImage);
            }
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The third argument, true, keeps a strong reference to this view model in the
            // aggregator until UnsubscribeEventAggregatorEvents runs. The handler is marshalled to
            // the UI thread because it sets a bound image.
            m_plotImageAvailableEventToken = m_eventAggregator.GetEvent<PlotImageAvailableEvent>().Subscribe(
            (n) =>
            {
                UpdatePlotImage(n.Value.Value);
            }, ThreadOption.UIThread, true, n =>
            {
                // The outer key must equal this page's Key, the inner key this results module, and
                // the image data's page type ConsolidatedPlots; any mismatch returns false, and
                // the handler is not called.
                if (n.Key == Key)
                {
                    var kvp = n.Value;
                    if (kvp.Key == m_resultsModule)
                    {
                        return n.Value.Value.PageType == m_pageType;
                    }
                }

                return false;
            });



            m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Subscribe((n) =>
            {
                if (!AddedInUI)
                {
                    return;
                }

                GetPlotImage();

            }, ThreadOption.UIThread, true,
            n => (n == Key));
        }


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
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    // Setting null goes through the setter, which disposes the current image's
                    // stream before dropping it.
                    PlotImage = null;
                }

            }

            base.Cleanup(isCleaning);
        }

        public void GetPlotImage()
        {
            // The image does not come back from this call; it arrives through
            // PlotImageAvailableEvent and is handled by the subscription above.
            m_eventAggregator.GetEvent<GetPlotImageEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, PageType>>
                        (Key, new KeyValuePair<ResultsModule, PageType>(m_resultsModule, m_pageType)));
        }

        private void UpdatePlotImage(ImageData imageData)
        {

            try
            {
                // The image data is disposed in the finally block whether the conversion succeeds
                // or throws.
                PlotImage = ImageHelper.GetBitmapImage(imageData.Image);
            }

            finally
            {
                if (imageData != null)
                {
                    imageData.Dispose();
                    imageData.Dispose();
                }
            }


        }


    }
}
