/*
 * Renders the template information page and exports it as a two-column table of localized labels
 * and template values, published through the event aggregator. The view model is imported by MEF
 * and kept only as the DataContext, so ViewModel returns null whenever the DataContext holds
 * anything else.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using ReportContent = Agilent.AriaMx.Module.Reports.CustomControls.ReportPage;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Interaction logic for TemplateReportView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TemplateReportView : ReportContent
    {

        #region Members
        private IEventAggregator m_eventAggregator;
        #endregion

        #region Constructor
        /// <summary>
        /// The aggregator arrives through the constructor, so it is available before any export is
        /// requested.
        /// </summary>
        [ImportingConstructor]
        public TemplateReportView(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            m_eventAggregator = eventAggregator;
        }
        #endregion

        #region Property

        public override Agilent.AriaMx.Infrastructure.ReportServices.PageType PageType
        {
            get { return Agilent.AriaMx.Infrastructure.ReportServices.PageType.TemplateInformation; }
        }

        [Import]
        public TemplateReportViewModel ViewModel
        {
            get { return DataContext as TemplateReportViewModel; }
            set { DataContext = value; }
        }


        #endregion

        #region Method
        /// <summary>
        /// Template information always fits on a single page.
        /// </summary>
        public int GetPageCount()
        {
            return 1;
        }

        /// <summary>
        /// Builds one Title/Data table with ten fixed rows, each pairing a localized label with the
        /// view model's value, and publishes it keyed by the TemplateInformation page type name.
        /// The page title is looked up by the page type's name, while the table itself carries an
        /// empty title. ViewModel must be set, since every row reads from it.
        /// </summary>
        public void GetImageData(Agilent.AriaMx.Module.Reports.Enum.ReportSaveType reportSaveType)
        {
            ReportPageData reportPageData = new ReportPageData
            {
                Title =  Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString(PageType.ToString()),
                PageType = PageType
            };
            var dataTable = new DataTable();
            dataTable.Columns.Add("Title", typeof(string));
            dataTable.Columns.Add("Data", typeof(string));

            dataTable.Rows.Add(LocalizationManager.TemplateName, ViewModel.TemplateName);
            dataTable.Rows.Add(LocalizationManager.BarCode, ViewModel.Barcode);
            dataTable.Rows.Add(LocalizationManager.Description, ViewModel.Description);
            dataTable.Rows.Add(LocalizationManager.TemplateID, ViewModel.Guid);
            dataTable.Rows.Add(LocalizationManager.Usage, ViewModel.TemplateUsage);
            dataTable.Rows.Add(LocalizationManager.Version, ViewModel.Version);
            dataTable.Rows.Add(LocalizationManager.SaveDate, ViewModel.SaveDate);
            dataTable.Rows.Add(LocalizationManager.SaveTime, ViewModel.SaveTime);
            dataTable.Rows.Add(LocalizationManager.SavedBy, ViewModel.SavedBy);
            dataTable.Rows.Add(LocalizationManager.Comment, ViewModel.Comments);
            TableData tableData = new TableData()
            {
                Title = "",
                Tag = "TemplateDetailsTable",
                DataTable = dataTable
            };
            reportPageData.ReportDataCollection.Add(tableData);
            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(new KeyValuePair<string, Infrastructure.ReportPageData>(PageType.TemplateInformation.ToString(), reportPageData));           
        }
        #endregion
    }
}
