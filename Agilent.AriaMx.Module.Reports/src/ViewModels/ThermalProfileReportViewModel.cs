/*
 * Shows the thermal profile page of the results report or export, which contains a plot image, an
 * optional legend image and text notes. Once GenerateReportSectionLoadedEvent arrives for this Key
 * and AddedInUI is true, it publishes GetPlotImageEvent with its Key, results module and page
 * type. Replies come back on PlotImageAvailableEvent, filtered by those same three values, and
 * UpdatePlotImage sends each one to LegendImage or PlotImage. Notes arrive through
 * TextNoteAvailableEvent. The image setters dispose the replaced image's stream, and Cleanup
 * unsubscribes every handler and clears both images.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ThermalProfileReportViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// The three tokens are kept so that UnsubscribeEventAggregatorEvents can remove exactly
        /// these subscriptions.
        /// </summary>
        private SubscriptionToken m_plotImageAvailableEventToken;
        private SubscriptionToken m_unableToGenerateImageEventToken;
        private SubscriptionToken m_reportSectionLoadedSection;

        /// <summary>
        /// True when a legend has arrived since the last plot; the next plot then keeps that
        /// legend, and a plot that arrives without one clears it.
        /// </summary>
        private bool m_isLegendAdded;

        private BitmapImage m_plotImage;
        private BitmapImage m_legendImage;
        
        private ResultsModule m_resultsModule;
        /// <summary>
        /// Used both in the image request and in the reply filter, so this page only takes thermal
        /// profile images.
        /// </summary>
        private PageType m_pageType = PageType.ThermalProfile;

        private string m_thermalProfileNotes = string.Empty;
        
        [ImportingConstructor]
        public ThermalProfileReportViewModel(IEventAggregator eventAggregator,
                                             IExperimentService service,
                                             IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }
        
        /// <summary>
        /// The section-loaded event is ignored unless this is true, so no image is requested for a
        /// page that is not shown.
        /// </summary>
        public bool AddedInUI { get; set; }

        public string ThermalProfileNotes
        {
            get
            {
                return m_thermalProfileNotes;
            }
            set
            {
                if (m_thermalProfileNotes == value) { return; }
                m_thermalProfileNotes = value;

                RaisePropertyChanged(() => ThermalProfileNotes);
            }
        }

        public BitmapImage PlotImage
        {
            get
            {
                return m_plotImage;
            }
            set
            {
                if (m_plotImage == value) { return; }

                // Disposing the old image's stream before replacing it releases the memory held by
                // the previous plot.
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
            get
            {
                return m_legendImage;
            }
            set
            {
                if (m_legendImage == value) { return; }

                // Same stream release as PlotImage, for the legend.
                if (m_legendImage != null && LegendImage.StreamSource != null)
                {
                    LegendImage.StreamSource.Dispose();
                    LegendImage.StreamSource = null;
                }
                m_legendImage = value;

                RaisePropertyChanged(() => LegendImage);
            }
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The subscription is strongly referenced and runs on the UI thread, and its filter
            // takes only replies for this Key, module and thermal profile page.
            m_plotImageAvailableEventToken = m_eventAggregator.GetEvent<PlotImageAvailableEvent>()
                                                    .Subscribe(n =>
                                                                      {
                                                                          UpdatePlotImage(n.Value.Value);
                                                                      },
                                                                        ThreadOption.UIThread,
                                                                        true,
                                                                        n => n.Key == Key &&
                                                                             n.Value.Key == m_resultsModule &&
                                                                             n.Value.Value.PageType == m_pageType);

            // There is no filter, so every note published on this event replaces
            // ThermalProfileNotes.
            m_unableToGenerateImageEventToken = m_eventAggregator.GetEvent<TextNoteAvailableEvent>()
                                  .Subscribe(n =>
                                  {
                                      ThermalProfileNotes = n;
                                  },
                                  ThreadOption.UIThread, true);


            // Filtered by Key only; the AddedInUI check happens inside the handler.
            m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>()
                                    .Subscribe(n =>
                                    {
                                        if (!AddedInUI)
                                        {
                                            return;
                                        }

                                        GetThermalProfileImage();
                                    },
                                    ThreadOption.UIThread, true, n => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            m_eventAggregator.GetEvent<PlotImageAvailableEvent>()
                .Unsubscribe(m_plotImageAvailableEventToken);
            m_plotImageAvailableEventToken = null;

            m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>()
                  .Unsubscribe(m_reportSectionLoadedSection);
            m_reportSectionLoadedSection = null;

            m_eventAggregator.GetEvent<TextNoteAvailableEvent>()
                .Unsubscribe(m_unableToGenerateImageEventToken);
            m_unableToGenerateImageEventToken = null;
        }

        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    // Unsubscribing first stops late image replies from setting images after they
                    // have been cleared.
                    UnsubscribeEventAggregatorEvents();
                    // Setting null through the setters disposes both image streams.
                    PlotImage = null;
                    LegendImage = null;
                }
            }
            base.Cleanup(isCleaning);
        }

        public void GetThermalProfileImage()
        {
            var thermalProfileData = new KeyValuePair<ResultsModule, PageType>(m_resultsModule, m_pageType);
            // The payload nests Key, then module and page type, which matches the checks in the
            // PlotImageAvailableEvent filter.
            var reportData = new KeyValuePair<string, KeyValuePair<ResultsModule, PageType>>(Key, thermalProfileData);
            m_eventAggregator.GetEvent<GetPlotImageEvent>().Publish(reportData);
        }

        private void UpdatePlotImage(ImageData imageData)
        {
            try
            {
                var bitmapImage = ImageHelper.GetBitmapImage(imageData.Image);

                //It will be true, if there is legend
                if (imageData.IsLegend)
                {
                    // The legend is stored and flagged, and the plot is expected in a later reply.
                    LegendImage = bitmapImage;
                    m_isLegendAdded = true;
                    return;
                }

                // A plot with no legend before it clears any legend left over from an earlier
                // plot.
                if (!m_isLegendAdded) { LegendImage = null; }

                PlotImage = bitmapImage;
                // The flag is reset so that the next plot without a new legend clears this legend.
                m_isLegendAdded = false;
            }
            finally
            {
                // Runs even if the conversion throws, so imageData is always disposed, and a null
                // imageData is skipped.
                imageData?.Dispose();
            }
        }
    }
}
