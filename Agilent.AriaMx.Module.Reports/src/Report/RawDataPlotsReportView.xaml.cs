/*
 * Builds the raw data plots report page: it converts the view model's plot image into one bitmap
 * and publishes it, keyed by the page type name, for report assembly. The event aggregator is
 * injected through the constructor. The view model arrives through a MEF property import that only
 * sets DataContext, with no callbacks to wire or detach.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Interfaces;
using Agilent.AriaMx.Module.Reports.CustomControls;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Raw data plots report view
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class RawDataPlotsReportView : ReportPage, IReportPage
    {
        /// <summary>
        /// Event aggregator
        /// </summary>
        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventAggregator">EventAggregator</param>
        [ImportingConstructor]
        public RawDataPlotsReportView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // Stored here because GetImageData publishes through it.
            m_eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Page Type
        /// </summary>
        public override PageType PageType
        {
            get { return PageType.RawDataPlots; }
        }

        /// <summary>
        /// View model
        /// </summary>
        [Import]
        public RawDataPlotsReportViewModel ViewModel
        {
            get
            {
                return this.DataContext as RawDataPlotsReportViewModel;
            }

            set
            {
                // No handlers are attached, so swapping the view model needs no unhooking.
                this.DataContext = value;
            }
        }

        /// <summary>
        ///  Method to get page count
        /// </summary>
        /// <returns>Returns the specified number of Pages</returns>
        public int GetPageCount()
        {
            // The raw data plots always fit on a single page.
            return 1;
        }

        /// <summary>
        ///  Method to get Image Data
        /// </summary>
        /// <param name="reportSaveType">Report save type</param>
        public void GetImageData(ReportSaveType reportSaveType)
        {
            ReportPageData data = new ReportPageData();
            // The enum name, "RawDataPlots", serves as the localization key for the page title.
            data.Title = LocalizationManager.GetLocalizedString(PageType.ToString());
            data.PageType = this.PageType;

            // GetImageData requires a view model with a plot image, rendered here as a BMP.
            ImageData imageData = new ImageData {Image = ImageHelper.GenerateImage(this.ViewModel.PlotImage, ImageType.Bmp), Tag = "PlotImage"};

            data.ReportDataCollection.Add(imageData);

            // Published under the key "RawDataPlots" so the receiver can place this page's data.
            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(
                 new KeyValuePair<string, ReportPageData>(this.PageType.ToString(), data));
        }
    }
}
