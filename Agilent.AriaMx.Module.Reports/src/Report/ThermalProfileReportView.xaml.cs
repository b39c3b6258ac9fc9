/*
 * Builds the thermal profile page of a report. MEF creates a new instance for each import, passing
 * the event aggregator to the constructor and setting the view model through a property that
 * stores it as DataContext. When GetImageData is called, it turns the view model's PlotImage into
 * a bitmap, puts that image (or a text note if none was produced) into a ReportPageData titled
 * with the localized page type name, and publishes it through ReturnReportImageEvent.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Module.Reports.Enum;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Interaction logic for ThermalProfileReportView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ThermalProfileReportView: ReportPage
    {
        #region Private

        #region Members
        private IEventAggregator m_eventAggregator;
        #endregion

        #region Constructor
        /// <summary>
        /// MEF uses this constructor to inject the aggregator that GetImageData later publishes
        /// through.
        /// </summary>
        [ImportingConstructor]
        public ThermalProfileReportView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            m_eventAggregator = eventAggregator;
        }
        #endregion

        #region Property

        public override PageType PageType
        {
            get { return PageType.ThermalProfile; }
        }

        [Import]
        public ThermalProfileReportViewModel ViewModel
        {
            // The view model is read back from DataContext with "as", so if DataContext is
            // replaced by an object of another type, this returns null.
            get { return DataContext as ThermalProfileReportViewModel; }
            set { DataContext = value; }
        }

        #endregion

        #region Method
        /// <summary>
        /// The whole thermal profile fits on one report page.
        /// </summary>
        public int GetPageCount()
        {
            return 1;
        }

        /// <summary>
        /// If the thermal profile image cannot be generated, a small localized note replaces it, so
        /// the page is still published without an image.
        /// </summary>
        public void GetImageData(ReportSaveType reportSaveType)
        {
            var reportPageData = new ReportPageData
            {
                Title = LocalizationManager.GetLocalizedString(PageType.ToString()),
                PageType = PageType
            };
            // The view model's plot image is converted to BMP, and a null result picks the
            // text-note branch below.
            ImageData imageData = new ImageData
            {
                Image = ImageHelper.GenerateImage(ViewModel.PlotImage, ImageType.Bmp),
                Tag = "PlotImage"
            };

            // Only one of the image or the note goes into the page data, never both.
            if (imageData.Image == null)
            {
                var textData = new TextData();
                textData.Tag = "ThermalProfileNotes";
                textData.TextValue = LocalizationManager.FailedToGenerateThermalProfileImage;
                // Font size for the fallback note that stands in for the image.
                textData.FontSize = 8;
                reportPageData.ReportDataCollection.Add(textData);
                imageData = null;
                }
            else
            {
                reportPageData.ReportDataCollection.Add(imageData);
                }

            // Published under the page type name, ThermalProfile.
            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(new KeyValuePair<string, Infrastructure.ReportPageData>(PageType.ToString(), reportPageData));
            }
        #endregion
        #endregion
    }
}
