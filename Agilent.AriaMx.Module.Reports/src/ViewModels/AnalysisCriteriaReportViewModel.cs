/*
 * Supplies the analysis criteria report page with its plot and legend images, fetched by a request
 * and reply over the event aggregator. When a section-loaded event for this Key arrives and the
 * page is in the UI, GetAnalysisCriteriaImage publishes a request tagged with Key, the results
 * module and the page type. Replies carrying the same three values reach UpdatePlotImage, which
 * turns them into bitmaps. Replacing or clearing either image disposes the previous image's
 * stream. Cleanup unsubscribes both events and clears both images.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AnalysisCriteriaReportViewModel : ResultPageViewModelBase
    {
        #region Member

        SubscriptionToken m_plotImageAvailableEventToken;
        /// <summary>
        /// Set when a legend arrives and cleared after each plot, so a legend is kept only for the
        /// plot that follows it.
        /// </summary>
        private bool m_isLegendAdded;
        private BitmapImage m_plotImage;
        private BitmapImage m_legendImage;
        ResultsModule m_resultsModule;
        private PageType m_pageType = PageType.AnalysisCriteria; 
        SubscriptionToken m_reportSectionLoadedSection;
        #endregion

        #region Constructor
        [ImportingConstructor]
        public AnalysisCriteriaReportViewModel(IEventAggregator eventAggregator, 
            IExperimentService service,IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        #endregion

        #region Public Property

        public bool AddedInUI { get;set; }
        public BitmapImage PlotImage
        {
            get { return m_plotImage; }
            set
            {
                // Returning early on the same instance keeps its stream from being disposed;
                // otherwise the outgoing image's stream is disposed before it is replaced.
                if (m_plotImage == value) { return; }
                if (PlotImage != null && PlotImage.StreamSource != null)
                {
                    PlotImage.StreamSource.Dispose();
                    PlotImage.StreamSource = null;
                }

                m_plotImage = value;
                RaisePropertyChanged(() => PlotImage);
            }
        }

        public BitmapImage LegendImage
        {
            get { return m_legendImage; }
            set
            {
                if (m_legendImage == value) { return; }
                if (m_legendImage != null && LegendImage.StreamSource != null)
                {
                    LegendImage.StreamSource.Dispose();
                    LegendImage.StreamSource = null;
                }

                m_legendImage = value;
                RaisePropertyChanged(() => LegendImage);
            }
        }
        #endregion

        #region Method

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The subscription keeps a strong reference, so the token must be unsubscribed in
            // UnsubscribeEventAggregatorEvents to release this view model. The filter drops
            // replies meant for other keys, results modules or page types.
            m_plotImageAvailableEventToken =
                      m_eventAggregator.GetEvent<PlotImageAvailableEvent>().
                      Subscribe(n =>
                      {
                          UpdatePlotImage(n.Value.Value);
                      }, ThreadOption.UIThread, true,
                n => n.Key == Key
                      && n.Value.Key == m_resultsModule
                      && n.Value.Value.PageType == m_pageType);

            m_reportSectionLoadedSection =
                m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>()
                .Subscribe(
                                     n =>
                                     {
                                         // Images are requested only once the page has been added
                                         // to the UI.
                                         if (!AddedInUI)
                                         {
                                             return;
                                         }
                                         GetAnalysisCriteriaImage();
                                     }, ThreadOption.UIThread, true,
                                     n => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            m_eventAggregator.GetEvent<PlotImageAvailableEvent>().
                Unsubscribe(m_plotImageAvailableEventToken);
            m_plotImageAvailableEventToken = null;
            m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>()
                .Unsubscribe(m_reportSectionLoadedSection);
            m_reportSectionLoadedSection = null;
        }

        /// <summary>
        /// Tears down only once, and only for an explicit cleanup; assigning null to the images
        /// goes through their setters, which dispose the streams.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    PlotImage = null;
                    LegendImage = null;
                }
            }
            base.Cleanup(isCleaning);
        }

        public void GetAnalysisCriteriaImage()
        {
            m_eventAggregator.GetEvent<GetPlotImageEvent>().Publish(
                new System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair
                    <Infrastructure.ReportServices.ResultsModule, PageType>>(
                     this.Key,
                new System.Collections.Generic.KeyValuePair<Infrastructure.ReportServices.ResultsModule, PageType>(
                    m_resultsModule, m_pageType)));
        }

        /// <summary>
        /// A legend is stored and flagged. A plot replaces the current plot and clears the legend
        /// unless a legend arrived just before it. For example, the sequence legend then plot shows
        /// both, and a later plot arriving alone removes the legend.
        /// </summary>
        private void UpdatePlotImage(ImageData imageData)
        {
            try
            {
                BitmapImage imageSource = ImageHelper.GetBitmapImage(imageData.Image);
                if (imageData.IsLegend)
                {
                    LegendImage = imageSource;
                    m_isLegendAdded = true;
                }
                else
                {
                    if (!m_isLegendAdded)
                    {
                        LegendImage = null;
                    }
                    PlotImage = imageSource;
                    m_isLegendAdded = false;
                }
            }
            finally
            {
                // The image data is disposed whether or not the bitmap conversion succeeded.
                if (imageData != null)
                {
                    imageData.Dispose();
                    imageData = null;
                }
            }

        }
        #endregion
    }
}
