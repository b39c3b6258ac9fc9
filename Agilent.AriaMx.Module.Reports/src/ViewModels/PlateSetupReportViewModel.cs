/*
 * Supplies the plate setup picture for a generated report: it requests plot images for its results
 * module and page type, and keeps the latest plot and legend as BitmapImages. When
 * GenerateReportSectionLoadedEvent carries this instance's Key and AddedInUI is set,
 * GetPlateSetupImage publishes GetPlotImageEvent. Replies arrive through PlotImageAvailableEvent,
 * filtered by Key, results module and page type, and go to UpdatePlotImage. Replacing either image
 * disposes the old image's stream source. Cleanup unsubscribes and sets both images to null, which
 * releases their streams.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PlateSetupReportViewModel : ResultPageViewModelBase
    {
        #region Fields

        private SubscriptionToken m_plotImageAvailableEventToken;
        private SubscriptionToken m_reportSectionLoadedSection;
        /// <summary>
        /// True after a legend arrives and false after each plot. UpdatePlotImage uses it to decide
        /// whether a plot should clear the legend.
        /// </summary>
        private bool m_isLegendAdded;
        private BitmapImage m_plotImage;
        private BitmapImage m_legendImage;
        private ResultsModule m_resultsModule;
        /// <summary>
        /// Fixed to PlateSetup and used in both the request and the reply filter, so only
        /// plate-setup images are accepted.
        /// </summary>
        private PageType m_pageType = PageType.PlateSetup;

        #endregion

        #region cnstr

        [ImportingConstructor]
        public PlateSetupReportViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
       : base(eventAggregator, service, container)
        {
            
        }

        #endregion

        #region Properties

        /// <summary>
        /// When false, section-loaded events are ignored and no image is requested.
        /// </summary>
        public bool AddedInUI { get; set; }

        public BitmapImage PlotImage
        {
            get { return m_plotImage; }
            set
            {
                if (m_plotImage == value) return;
                // Disposes and detaches the outgoing image's stream before replacing it. Assigning
                // null therefore also frees the current stream.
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
                if (m_legendImage == value) return;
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

        #region EventAggregator
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // The filter requires a matching Key, results module and page type, so replies meant
            // for other sections are ignored. Passing true keeps a strong reference until the
            // handler is unsubscribed.
            m_plotImageAvailableEventToken = m_eventAggregator
                                                .GetEvent<PlotImageAvailableEvent>()
                                                    .Subscribe(n =>
                                                    {
                                                        UpdatePlotImage(n.Value.Value);
                                                    },
                                                        ThreadOption.UIThread,
                                                        true,
                                                        (n) =>
                                                        n.Key == Key && n.Value.Key == m_resultsModule && n.Value.Value.PageType == m_pageType);
            // The payload is compared directly with Key, so only the section that carries this
            // instance's key triggers a request.
            m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>()
                                                    .Subscribe(n =>
                                                    {
                                                        if (!AddedInUI)
                                                            return;
                                                        GetPlateSetupImage();
                                                    },
                                                        ThreadOption.UIThread,
                                                        true,
                                                        (n) => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            m_eventAggregator.GetEvent<PlotImageAvailableEvent>().Unsubscribe(m_plotImageAvailableEventToken);
            m_plotImageAvailableEventToken = null;

            m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportSectionLoadedSection);
            m_reportSectionLoadedSection = null;
        }
        #endregion EventAggregator

        #region Dispose
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    // Assigning null goes through the setters, which dispose the current images'
                    // stream sources.
                    PlotImage = null;
                    LegendImage = null;
                }
            }
            base.Cleanup(isCleaning);
        }

        #endregion

        #region Public Methods
        public void GetPlateSetupImage()
        {
            // The published payload carries Key plus the results module and page type, which are
            // the same values the reply filter checks.
            m_eventAggregator.GetEvent<GetPlotImageEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, PageType>>(Key, new KeyValuePair<ResultsModule, PageType>(m_resultsModule, m_pageType)));
        }
        #endregion

        #region Private method

        /// <summary>
        /// The plate grid sends the plot, then its legend; the plot branch clears a legend only
        /// when none arrived since the last plot.
        /// </summary>
        private void UpdatePlotImage(ImageData imageData)
        {
            try
            {
                // The finally block disposes imageData whether conversion succeeds or throws, and
                // any exception still propagates to the caller.
                var bitmapImage = ImageHelper.GetBitmapImage(imageData.Image);
                if (imageData.IsLegend)
                {
                    LegendImage = bitmapImage;
                    m_isLegendAdded = true;
                }
                else
                {
                    // Trace for the sequence plot, legend, plot, plot. The first plot clears the
                    // legend. The legend then sets the flag. The second plot keeps that legend and
                    // resets the flag. The third plot finds the flag false and clears the legend.
                    if (!m_isLegendAdded)
                    {
                        LegendImage = null;
                    }
                    PlotImage = bitmapImage;
                    m_isLegendAdded = false;
                }
            }
            finally
            {
                if (imageData != null)
                {
                    imageData.Dispose();
                    imageData = null;
                }
            }
        }
        #endregion Private method

    }

}
