/*
 * Report page that takes its page type, page count and image export from the
 * MultiplePagesViewModelBase held in DataContext. When no such view model is set, it reports
 * RawData as its type and zero pages, and exporting does nothing. Otherwise image export is handed
 * to each child page in turn.
 */
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Interfaces;
using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports.MEA
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MultipleReportPageView : ReportPage, IReportPage
    {
        public MultipleReportPageView()
        {
            InitializeComponent();
        }

        public override PageType PageType
        {
            get 
            {
                if (ViewModel == null)
                {
                    return PageType.RawData;
                }

                return ViewModel.PageType;
            }
        }

        public MultiplePagesViewModelBase ViewModel
        {
            get { return DataContext as MultiplePagesViewModelBase; }
            set { DataContext = value; }
        }

        public int GetPageCount()
        {
            if (ViewModel == null)
            {
                return 0;
            }

            return ViewModel.ReportPages.Count;
        }

        public void GetImageData(ReportSaveType reportSaveType)
        {
            if (ViewModel != null)
            {
                // Each child page builds its own images for the given save type, and this view
                // adds no image of its own, so the export is only as complete as the view model's
                // ReportPages list.
                foreach (IReportPage item in ViewModel.ReportPages)
                {
                    item.GetImageData(reportSaveType);
                }
            }
        }
    }
}
