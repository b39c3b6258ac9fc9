/*
 * Code-behind for a one-page report view that shows a plot, its legend and optional analysis
 * settings, and exports them. The imported view model is stored only as the DataContext. Its
 * setter hooks the model's PropertyChanged event and gives the model a cleanup callback, so the
 * model can detach the view. Legend updates decide how the legend image stretches. GetImageData
 * packs the model's title, images and text into a ReportPageData and publishes it through the
 * model's event aggregator, keyed by the page type name.
 */
using System.Windows;
using System.Windows.Controls;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

using System.ComponentModel.Composition;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Interfaces;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Infrastructure.ReportServices;

using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;

namespace Agilent.AriaMx.Module.Reports.MEA
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class PlotsPageReportView : ReportPage, IReportPage
    {
        #region -- Constructors --
        
        /// <summary>
        /// Initializes a new instance of the PlotsPageReportView class.
        /// </summary>
        public PlotsPageReportView()
        {
            this.InitializeComponent();
        }
        #endregion

        #region -- Properties --
        /// <summary>
        /// Falls back to TextBlock when no view model is attached, so the page still has a type
        /// before import and after cleanup.
        /// </summary>
        public override PageType PageType
        {
            get
            {
                if (ViewModel != null)
                {
                    return ViewModel.PageType;
                }
                return PageType.TextBlock;
            }
        }

        /// <summary>
        /// The getter casts DataContext back, so any other object placed in DataContext reads as
        /// null here.
        /// </summary>
        [Import]
        public PlotsPageReportViewModel ViewModel
        {
            set
            {
                // The previous model is detached first so it can no longer call into this view
                // once it has been replaced or cleared. Setting the same instance again just
                // unhooks it and hooks it back.
                if (ViewModel != null)
                {
                    this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    this.ViewModel.CleanupAction = null;
                }

                this.DataContext = value;
                if (ViewModel != null)
                {
                    ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                    // When the model invokes this callback, Cleanup sets this property to null,
                    // which runs the detach branch above.
                    this.ViewModel.CleanupAction = new Action(Cleanup);
                }
            }

            get { return this.DataContext as PlotsPageReportViewModel; }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LegendImage" && ViewModel.LegendImage != null)
            {
                // A legend wider than the control's MaxWidth is scaled down with its aspect ratio
                // kept, and a narrower one is shown at its native size. For example, a legend 600
                // wide against a MaxWidth of 400 gets Uniform.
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
        private void Cleanup()
        {
            this.ViewModel = null;
        }

        #endregion

        #region -- Methods --
        /// <summary>
        /// The plots page always fits on one report page.
        /// </summary>
        public int GetPageCount()
        {
            return 1;
        }

        /// <summary>
        /// Builds the export content for this single page in a fixed order: legend, then analysis
        /// settings, then plot. Without a view model nothing is exported.
        /// </summary>
        public void GetImageData(ReportSaveType reportSaveType)
        {
            ReportPageData result = new ReportPageData();

            result.PageType = this.PageType;
            if (ViewModel == null)
            {
                // Returning here publishes no event, so listeners get no data for this page.
                return;
            }
            result.Title = ViewModel.PlotTitle;

            if (ViewModel != null && ViewModel.LegendImage != null)
            {
                ImageData imageLegend = new ImageData()
                {
                    Image = ImageHelper.GenerateImage(ViewModel.LegendImage, ImageType.Bmp),
                    Tag = "LegendImage",
                    IsLegend = true
                };

                result.ReportDataCollection.Add(imageLegend);
            }

            // The settings text is exported only when the page shows it and the model has non-null
            // text, and an empty string still counts.
            if (this.IsAnalysisSettingsVisible && ViewModel != null && ViewModel.AnalysisSettingText != null)
            {
                TextData textData = new TextData()
                {
                    TextValue = ViewModel.AnalysisSettingText,
                    Tag = "analysis settings"
                };

                result.ReportDataCollection.Add(textData);
            }

            ImageData plotTextBlock = new ImageData()
            {
                Image = ImageHelper.GenerateImage(ViewModel.PlotImage, ImageType.Bmp),
                Tag = "PlotImage"
            };
            result.ReportDataCollection.Add(plotTextBlock);

            // Raise event
            ViewModel.EventAggregator.GetEvent<ReturnReportImageEvent>().Publish(new System.Collections.Generic.KeyValuePair<string, ReportPageData>(PageType.ToString(), result));
        }
        #endregion
    }
}
