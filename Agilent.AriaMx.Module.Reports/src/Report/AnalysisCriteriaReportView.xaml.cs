/*
 * Single report page for analysis criteria that turns its view model's plot image, and a legend
 * image when present, into PNG image data and publishes it through the event aggregator. Replacing
 * the view model moves the PropertyChanged subscription and the CleanupAction hook to the new
 * model, so only the current model drives legend sizing and cleanup. Export builds a
 * ReportPageData titled with the localized page type, adds the legend before the plot, and
 * publishes it keyed by the page type name.
 */
using System.ComponentModel.Composition;
using System.Windows.Media;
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
    public partial class AnalysisCriteriaReportView : ReportPage, IReportPage
    {
        #region "Global variables"
        /// <summary>
        /// Filled by import through the write-only EventAggregator property. GetImageData publishes
        /// through it.
        /// </summary>
        private IEventAggregator m_eventAggregator;
        #endregion

        #region Constructor
        public AnalysisCriteriaReportView()
        {
            InitializeComponent();
        }

        [Import]
        public IEventAggregator EventAggregator
        {
            set
            {
                m_eventAggregator = value;
            }
        }
        #endregion


        public override PageType PageType
        {
            get { return PageType.AnalysisCriteria; }
        }

        [Import]
        public AnalysisCriteriaReportViewModel ViewModel
        {
            get { return DataContext as AnalysisCriteriaReportViewModel; }
            set
            {
                // Detach from the previous model so its property changes and cleanup requests no
                // longer reach this view.
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    ViewModel.CleanupAction = null;
                }

                DataContext = value;

                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                    ViewModel.CleanupAction = Cleanup;
                }
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LegendImage")
            {
                if (ViewModel.LegendImage != null)
                {
                    // A legend wider than the control's MaxWidth is scaled down with its aspect
                    // ratio kept. Narrower legends are shown at native size rather than enlarged.
                    if (ViewModel.LegendImage.Width > legendImage.MaxWidth)
                    {
                        legendImage.Stretch = Stretch.Uniform;
                    }
                    else
                    {
                        legendImage.Stretch = Stretch.None;
                    }
                }
            }
        }

        private void Cleanup()
        {
            ViewModel = null;
        }

        public int GetPageCount()
        {
            // Always exactly one page, unlike the multi-page view, which counts its child pages.
            return 1;
        }

        public void GetImageData(ReportSaveType reportSaveType)
        {
            // Publish the report page image data
            ReportPageData reportPageData = new ReportPageData();
            reportPageData.PageType = PageType;
            reportPageData.Title = LocalizationManager.GetLocalizedString(PageType.ToString());
            if (ViewModel != null)
            {
                if (ViewModel.LegendImage != null)
                {
                    // Marked IsLegend and tagged "LegendImage" so this entry can be told apart
                    // from the plot entry in the same collection.
                    ImageData legendImage = new ImageData() { Image = ImageHelper.GenerateImage(ViewModel.LegendImage, ImageType.Png), Tag = "LegendImage", IsLegend = true };
                    reportPageData.ReportDataCollection.Add(legendImage);
                }
            }
            ImageData plotImage = new ImageData() { Image = ImageHelper.GenerateImage(ViewModel.PlotImage, ImageType.Png), Tag = "PlotImage" };
            reportPageData.ReportDataCollection.Add(plotImage);
            // The key is the same page type name that was localized for the title.
            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(new KeyValuePair<string, ReportPageData>(PageType.ToString(), reportPageData));
        }
    }
}
