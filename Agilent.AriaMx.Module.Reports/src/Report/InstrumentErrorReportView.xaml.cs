using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Interfaces;
using Agilent.AriaMx.Module.Reports.CustomControls;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Instrument error report 
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class InstrumentErrorReportView : ReportPage, IReportPage
    {
        /// <summary>
        /// Event aggregator
        /// </summary>
        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eventAggregator">Event agrigator object</param>
        [ImportingConstructor]
        public InstrumentErrorReportView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            m_eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Page type
        /// </summary>
        public override PageType PageType
        {
            get { return PageType.InstrumentError; }
        }

        /// <summary>
        /// View model
        /// </summary>
        [Import]
        public InstrumentErrorReportViewModel ViewModel
        {
            get
            {
                // Returns null until MEF has set the imported view model, so GetImageData must not
                // run before composition completes.
                return this.DataContext as InstrumentErrorReportViewModel;
            }

            set
            {
                this.DataContext = value;
            }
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
            // The page always goes out as a single text block with a fixed 8-point font, matching
            // GetPageCount returning 1 regardless of how long the error text is.
            TextData textData = new TextData { Title = LocalizationManager.InstrumentError, Tag = "InstrumentErrors", TextValue = ViewModel.InstrumentError, FontSize = 8 };

            // Create report page data from custom control
            ReportPageData data = new ReportPageData();
            data.PageType = this.PageType;
            data.ReportDataCollection.Add(textData);
            data.Title = LocalizationManager.InstrumentError;

            // The key is the page type name, so every instance of this view publishes under the
            // same key; the receiver must expect at most one instrument error page.
            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(new KeyValuePair<string, ReportPageData>(this.PageType.ToString(), data));
        }
    }
}
