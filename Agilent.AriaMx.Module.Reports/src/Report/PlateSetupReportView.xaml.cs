using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Windows.Media;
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
    /// PlateSetup report view
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class PlateSetupReportView : ReportPage, IReportPage
    {
        /// <summary>
        /// Event aggregator
        /// </summary>
        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// Constructor
        /// </summary>
        public PlateSetupReportView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event Aggregator
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator
        {
            set { m_eventAggregator = value; }
        }

        /// <summary>
        /// Page Type
        /// </summary>
        public override PageType PageType
        {
            // The page type also sets the page's localized title key and its publish key.
            get { return PageType.PlateSetup; }
        }

        /// <summary>
        /// View model
        /// </summary>
        [Import]
        public PlateSetupReportViewModel ViewModel
        {
            get
            {
                return this.DataContext as PlateSetupReportViewModel;
            }

            set
            {
                if(ViewModel != null)
                {
                    // Detach the handler from the old view model so it stops driving this view's
                    // legend stretch.
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    ViewModel.CleanupAction = null;
                }
                this.DataContext = value;
                if(ViewModel != null)
                {
                    ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                    ViewModel.CleanupAction = Cleanup;
                }
            }
        }

        /// <summary>
        /// Funtion to handle PropetyChanged Event of ViewModel
        /// Optimize the Size of report PlateSetup Indicatod if width is greater than ImageMaxSize else set Stretch to None
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; a null legend leaves the previous stretch in
            // place.
            if (e.PropertyName == "LegendImage" && ViewModel.LegendImage != null)
            {
                // Wider than MaxWidth shrinks uniformly to fit; otherwise the legend is drawn at
                // native size. For example, a 900-wide image with MaxWidth 600 is scaled to 600.
                if (ViewModel.LegendImage.Width > this.legendImage.MaxWidth)
                {
                    this.legendImage.Stretch = Stretch.Uniform;
                }
                else
                {
                    this.legendImage.Stretch = Stretch.None;
                }
            }
        }

        /// <summary>
        /// Cleanup method
        /// </summary>
        private void Cleanup()
        {
            this.ViewModel = null;
        }

        /// <summary>
        ///  Method to get page count
        /// </summary>
        /// <returns>Returns the specified number of Pages</returns>
        public int GetPageCount()
        {
            return 1;
        }

        /// <summary>
        ///  Method to get Image Data
        /// </summary>
        /// <param name="reportSaveType">Report save type</param>
        public void GetImageData(ReportSaveType reportSaveType)
        {
            ReportPageData data = new ReportPageData();
            data.Title = LocalizationManager.GetLocalizedString(this.PageType.ToString());
            data.PageType = this.PageType;

            // The legend is optional and is added before the plot, so when present it comes first
            // in the collection.
            if (ViewModel != null && ViewModel.LegendImage != null)
            {
                ImageData imageData = new ImageData { Image = ImageHelper.GenerateImage(ViewModel.LegendImage, ImageType.Bmp), Tag = "LegendImage", IsLegend = true };
                data.ReportDataCollection.Add(imageData);
            }

            // Unlike the legend, the plot image has no null check and the view model must be set.
            ImageData plotImageData = new ImageData { Image = ImageHelper.GenerateImage(this.ViewModel.PlotImage, ImageType.Bmp), Tag = "PlotImage" };
            data.ReportDataCollection.Add(plotImageData);

            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(
                 new KeyValuePair<string, ReportPageData>(this.PageType.ToString(), data));
        }
    }
}
