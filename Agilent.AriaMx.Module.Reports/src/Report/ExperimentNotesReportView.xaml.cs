using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Interfaces;
using Agilent.AriaMx.Module.Reports.CustomControls;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Interaction logic for ExperimentNotesReportView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class ExperimentNotesReportView : ReportPage, IReportPage
    {
        /// <summary>
        /// Event aggregator
        /// </summary>
        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="eventAggregator">Event agrigator object</param>
        [ImportingConstructor]
        public ExperimentNotesReportView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            m_eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Report Page type
        /// </summary>
        public override PageType PageType
        {
            get
            {
                // Before the view model is set, the page reports IndividualTargetExpression;
                // afterwards the view model decides, so one view class serves several page types.
                if(this.ViewModel != null)
                {
                    return this.ViewModel.PageType;
                }
                else
                {
                    return PageType.IndividualTargetExpression;
                }
            }
        }

        /// <summary>
        /// View model
        /// </summary>
        [Import]
        public ExperimentNotesReportViewModel ViewModel
        {
            get
            {
                return this.DataContext as ExperimentNotesReportViewModel;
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
            // The title and text both come from the view model, so it must be set before export or
            // this line throws.
            TextData textData = new TextData { Title = this.ViewModel.Title, Tag = "ExperimentNotes", TextValue = this.ViewModel.ExperimentNotes, FontSize = 8 };
           
            // Create report page data from custom control
            ReportPageData data = new ReportPageData();
            data.PageType = this.PageType;
            data.ReportDataCollection.Add(textData);
           
            data.Title = this.ViewModel.Title;

            // The key follows the view model's page type, so notes pages with different page types
            // publish under different keys, while two with the same type collide.
            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(
                 new KeyValuePair<string, ReportPageData>(this.PageType.ToString(), data));
        }

    }
}
