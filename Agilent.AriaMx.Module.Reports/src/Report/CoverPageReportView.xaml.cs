/*
 * Renders the report's cover page as one bitmap and publishes it on the event aggregator for
 * report assembly. The view model lives in DataContext, and assigning it wires the view's edit and
 * cleanup callbacks into it after unhooking them from the previous one. GetImageData hides the
 * edit button and item names during capture, refreshes layout when the e-signature check returns
 * true, resets the e-signature afterwards, then restores the hidden items. Editing works on a
 * clone of the cover page settings and copies it back only when the dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Module.Reports.Interfaces;
using Agilent.AriaMx.Module.Reports.CustomControls;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Interaction logic for CoverPageReportView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class CoverPageReportView : ReportPage, IReportPage
    {
        /// <summary>
        /// Event aggregator
        /// </summary>
        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// Constructor
        /// </summary>
        public CoverPageReportView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event Aggregator
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator
        {
            // Set by MEF property import; GetImageData publishes through this field, so it must be
            // set before that call.
            set { m_eventAggregator = value; }
        }

        /// <summary>
        /// Page Type
        /// </summary>
        public override PageType PageType
        {
            get { return PageType.CoverPage; }
        }

        /// <summary>
        /// View model
        /// </summary>
        [Import]
        public CoverPageReportViewModel ViewModel
        {
            get
            {
                return this.DataContext as CoverPageReportViewModel;
            }
            set
            {
                // Detach the callbacks from the outgoing view model so it cannot call back into
                // this view after being replaced.
                if(ViewModel != null)
                {
                    ViewModel.EditCoverPage = null;
                    ViewModel.CleanupAction = null;
                }
                this.DataContext = value;
                // The getter now reads the new DataContext; if the value is null, nothing is
                // wired.
                if(ViewModel != null)
                {
                    ViewModel.EditCoverPage = EditCoverPage;
                    ViewModel.CleanupAction = Cleanup;
                }
            }
        }

        /// <summary>
        ///  Method to get page count
        /// </summary>
        /// <returns>Returns the specified number of Pages</returns>
        public int GetPageCount()
        {
            // The cover page is always exactly one page.
            return 1;
        }

        /// <summary>
        /// Cleanup method
        /// </summary>
        private void Cleanup()
        {
            // Going through the setter clears both callbacks on the current view model before
            // DataContext is emptied.
            this.ViewModel = null;
        }

        /// <summary>
        ///  Method to get Image Data
        /// </summary>
        /// <param name="reportSaveType">Report save type</param>
        public void GetImageData(ReportSaveType reportSaveType)
        {
            // Hidden so they do not appear in the captured bitmap; both are restored after
            // capture.
            IsEditButtonVisible = false;
            IsItemNameVisible = false;
            bool isCoverPageESEnabled = false;
            // The flag records that ResetESignature must run after the capture.
            if(ViewModel.CheckForESignature())
            {
                // Forces a layout pass so reportingContent is measured and arranged before it is
                // rendered to a bitmap.
                this.reportingContent.UpdateLayout();
                isCoverPageESEnabled = true;
            }
            ImageData coverPageImageData = new ImageData { Image = ImageHelper.GenerateImage(this.reportingContent, ImageType.Bmp), Tag = "CoverPageBackgroundImage" };
            if(isCoverPageESEnabled)
            {
                ViewModel.ResetESignature();
            }
            IsEditButtonVisible = true;
            IsItemNameVisible = true;
            ReportPageData data = new ReportPageData();
            data.PageType = PageType.CoverPage;
            data.ReportDataCollection.Add(coverPageImageData);
            // Keyed by the enum name, here "CoverPage", with a page data holding the single image.
            m_eventAggregator.GetEvent<ReturnReportImageEvent>().Publish(new KeyValuePair<string, ReportPageData>(PageType.CoverPage.ToString(), data));
        }

        /// <summary>
        /// Method to edit cover page audit data.
        /// </summary>
        private void EditCoverPage()
        {
            // A dialog instance comes from the service locator and is shown modally, owned by the
            // main window.
            var window = ServiceLocator.Current.GetInstance<CoverPagePropertiesView>();
            window.Owner = Application.Current.MainWindow;
            // The dialog edits a clone, so cancelling leaves the view model's settings untouched.
            window.ViewModel.CoverPageSettings = (CoverPageSettings)ViewModel.CoverPageSettings.Clone();
            window.ViewModel.DefaultSettings = this.ViewModel.DefaultSettings;
            window.ShowDialog();
            // DialogResult is nullable; only an explicit true applies the edits, while false or
            // null discards them.
            if (window.DialogResult.HasValue && window.DialogResult.Value)
            {
                // Copies into the existing settings object rather than replacing it.
                window.ViewModel.CoverPageSettings.CopyTo(ViewModel.CoverPageSettings);
            }
        }

    }
}
