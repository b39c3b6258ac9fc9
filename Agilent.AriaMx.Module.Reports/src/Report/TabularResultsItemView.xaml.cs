/*
 * Hosts the tabular results section of a report, which can span several pages held as
 * TabularResultsReportView items in the view model's TabularResultPages. The page count is the
 * size of that collection, and GetImageData delegates to each page in order; this item publishes
 * nothing itself. Assigning the view model wires the edit and cleanup callbacks after removing
 * them from any previous view model. The edit handler opens the column properties dialog with the
 * column options sorted by Index and then records on the view model whether the edit was
 * cancelled.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using TelerikReporting = Telerik.Reporting;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Interfaces;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// User control to show Tabular Results report with page
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class TabularResultsItemView : ReportPage, IReportPage
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public TabularResultsItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Page Type
        /// </summary>
        public override PageType PageType
        {
            get { return PageType.TabularResults; }
        }

        /// <summary>
        /// View model
        /// </summary>
        [Import]
        public TabularResultsItemViewModel ViewModel
        {
            get
            {
                return this.DataContext as TabularResultsItemViewModel;
            }
            set
            {
                // Unhook the outgoing view model so its edit and cleanup actions no longer reach
                // this view.
                if(ViewModel != null)
                {
                    ViewModel.EditTabularResultAction = null;
                    ViewModel.CleanupAction = null;
                }
                this.DataContext = value;
                if (ViewModel != null)
                {
                    ViewModel.EditTabularResultAction = OnEditClicked;
                    ViewModel.CleanupAction = Cleanup;
                }
            }
        }

        /// <summary>
        /// Cleanup method
        /// </summary>
        private void Cleanup()
        {
            // Through the setter, this detaches both callbacks and empties DataContext.
            this.ViewModel = null;
        }

        /// <summary>
        ///  Method to get page count
        /// </summary>
        /// <returns>Returns the specified number of Pages</returns>
        public int GetPageCount()
        {
            // Requires a view model; for example, three result pages give a count of 3.
            return ViewModel.TabularResultPages.Count;
        }

        /// <summary>
        /// Function to handle Edit click
        /// </summary>
        private void OnEditClicked()
        {
            var window = ServiceLocator.Current.GetInstance<TabularResultPropertiesView>();
            // When ColumnOptions is null the dialog is never shown, its DialogResult stays null,
            // and the edit counts as cancelled.
            if (ViewModel.ColumnOptions != null)
            {
                // A new collection sorted by Index, so option indices 2, 0, 1 are listed as 0, 1,
                // 2 and the view model's own collection is not reordered.
                window.ViewModel.ColumnOptions = new System.Collections.ObjectModel.ObservableCollection<ColumnOption>(ViewModel.ColumnOptions.OrderBy((ColumnOption colOpt)=>colOpt.Index));
                window.ViewModel.ResultDataRowItems = ViewModel.ResultDataRowItems;
                window.ViewModel.TargetInformation = ViewModel.TargetInformation;
                window.ViewModel.FrozenColumnCount = ViewModel.FrozenColumnCount;
                window.ViewModel.ShowTargetInformation = ViewModel.ShowTargetInformation;
                window.ViewModel.ExperimentKey = ViewModel.Key;
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
            }
            // Only a true dialog result marks the edit as not cancelled; false or null sets
            // IsCancelClicked to true.
            ViewModel.IsCancelClicked = (window.DialogResult != null)? !(bool)window.DialogResult : true;
            // Runs whether or not the dialog was shown.
            window.ViewModel.Cleanup();
        }

        /// <summary>
        ///  Method to get Image Data
        /// </summary>
        /// <param name="reportSaveType">Report save type</param>
        public void GetImageData(ReportSaveType reportSaveType)
        {
            // With no view model there are no pages, and nothing is produced.
            if(ViewModel != null)
            {
                // Each item is cast to TabularResultsReportView, so an item of another type throws
                // InvalidCastException.
                foreach(TabularResultsReportView page in ViewModel.TabularResultPages)
                {
                    page.GetImageData(reportSaveType);
                }
            }
        }
    }
}
