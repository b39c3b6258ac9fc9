/*
 * Builds a one-page report page of consolidated plots. An imported view model becomes the
 * DataContext, and GetImageData renders the view model's plot image to PNG, wraps it with this
 * page's type and a localized title, and publishes it through the event aggregator keyed by the
 * page type's name. The aggregator comes from the importing constructor and is kept for that
 * publish.
 */
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Interfaces;
using Agilent.AriaMx.Module.Reports.ViewModels;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Enum;

namespace Agilent.AriaMx.Module.Reports.Report
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ConsolidatedPlotsReportView : ReportPage, IReportPage
    {
        #region "Global variables"
        /// <summary>
        /// Kept from construction so GetImageData can publish; it is not reassigned elsewhere here.
        /// </summary>
        private IEventAggregator m_eventAggregator;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventAggregator"></param>
        [ImportingConstructor]
        public ConsolidatedPlotsReportView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            m_eventAggregator = eventAggregator;
         }
        #endregion


        public override PageType PageType
        {
            // Fixed regardless of the view model, and its ToString() is the key of the published
            // pair.
            get { return PageType.ConsolidatedPlots; }
        }

        [Import]
        public ConsolidatedPlotsReportViewModel ViewModel
        {
            // Yields null when DataContext holds any other type.
            get { return DataContext as ConsolidatedPlotsReportViewModel; }
            set
            {
                DataContext = value;
            }
        }

        public int GetPageCount()
        {
            // All plots go into a single image, so the count is always one.
            return 1;
        }

        public void GetImageData(ReportSaveType reportSaveType)
        {
            // Publish the report page image data
            ReportPageData reportPageData = new ReportPageData();
            reportPageData.PageType = PageType;
            // The title is a fixed localized string rather than one looked up by the page type
            // name.
            reportPageData.Title = LocalizationManager.GraphicalDisplays;
            // Reads ViewModel.PlotImage directly, so the view model must be set before this is
            // called.
            ImageData plotImage = new ImageData() { Image = ImageHelper.GenerateImage(ViewModel.PlotImage, ImageType.Png), Tag = "PlotImage" };
            reportPageData.ReportDataCollection.Add(plotImage);
            // Publishes under the AllPlots page type name, using the same event as the other
            // report pages.
            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(new KeyValuePair<string, ReportPageData>(PageType.ToString(), reportPageData));
        }
    }
}
