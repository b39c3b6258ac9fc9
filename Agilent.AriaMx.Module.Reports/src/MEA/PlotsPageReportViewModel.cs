/*
 * View model for the plots report page, holding the title, the analysis-settings text and the
 * legend and plot bitmaps that the view shows and exports. Each setter ignores an unchanged value
 * and otherwise raises a change notification. The image setters first dispose the stream behind
 * the bitmap being replaced. GetPlotImage requests the plot by publishing on the event aggregator,
 * and Cleanup unsubscribes events and releases both images.
 */
using System.ComponentModel.Composition;
using System.Windows.Media.Imaging;

using Microsoft.Practices.Prism.Events;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports.MEA
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class PlotsPageReportViewModel : ResultPageViewModelBase
    {
        [ImportingConstructor]
        public PlotsPageReportViewModel(IEventAggregator eventAggregator
                                   , IExperimentService service
                                   , IExperimentsContainer container)
             : base(eventAggregator, service, container)
        {

        }
        #region -- Properties --
        public string ResultDataKey { get; set; }

        /// <summary>
        /// Exposes the inherited aggregator so the view can publish its exported page data on it.
        /// </summary>
        public IEventAggregator EventAggregator
        {
            get { return m_eventAggregator; }
        }

        /// <summary>
        /// Sent with the plot request, and read by the view as its page type and as its export key.
        /// </summary>
        public PageType PageType { get; set; }

        private ResultsModule m_resultsModule;

        private string m_plotTitle;

        private string m_analysisSettingText;
        public string AnalysisSettingText
        {
            get { return m_analysisSettingText; }
            set
            {
                if (m_analysisSettingText == value)
                {
                    return;
                }

                m_analysisSettingText = value;
                this.RaisePropertyChanged(() => this.AnalysisSettingText);
            }
        }
        public string PlotTitle
        {
            get { return m_plotTitle; }
            set
            {
                if (m_plotTitle == value)
                {
                    return;
                }

                m_plotTitle = value;
                this.RaisePropertyChanged(() => this.PlotTitle);
            }
        }

        private BitmapImage m_plotImage = null;
        public BitmapImage PlotImage
        {
            get { return m_plotImage; }
            set
            {
                if (m_plotImage == value)
                {
                    return;
                }

                // The outgoing bitmap's stream is disposed and detached before the new value is
                // stored, so the replaced image no longer holds it. Setting null releases the
                // current image in the same way.
                if (PlotImage != null && PlotImage.StreamSource != null)
                {
                    PlotImage.StreamSource.Dispose();
                    PlotImage.StreamSource = null;
                }

                m_plotImage = value;
                this.RaisePropertyChanged(() => this.PlotImage);
            }
        }

        private BitmapImage m_legendImage = null;
        public BitmapImage LegendImage
        {
            get { return m_legendImage; }
            set
            {
                if (m_legendImage == value)
                {
                    return;
                }

                // Releases the outgoing legend's stream in the same way as PlotImage does.
                if (m_legendImage != null && LegendImage.StreamSource != null)
                {
                    LegendImage.StreamSource.Dispose();
                    LegendImage.StreamSource = null;
                }

                m_legendImage = value;
                base.RaisePropertyChanged(() => this.LegendImage);
            }
        }
        #endregion

        #region -- Methods --
        protected override void Cleanup(bool isCleaning)
        {
            // The IsCleaned guard stops a second call from unsubscribing and disposing again. The
            // base cleanup still runs every time.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    //isCleaning method: to clean up managed resource
                    UnsubscribeEventAggregatorEvents();

                    // Clearing through the setters disposes each image's stream and raises change
                    // notifications. The view's legend handler ignores the null value.
                    LegendImage = null;
                    PlotImage = null;
                }
            }
            base.Cleanup(isCleaning);
        }

        public void GetPlotImage()
        {
            // The request is keyed by the inherited Key and carries the results module together
            // with this page's type.
            m_eventAggregator.GetEvent<GetPlotImageEvent>().Publish(new System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.KeyValuePair<ResultsModule, PageType>>(Key, new System.Collections.Generic.KeyValuePair<ResultsModule, PageType>(m_resultsModule, this.PageType)));
        }
        #endregion
    }
}
