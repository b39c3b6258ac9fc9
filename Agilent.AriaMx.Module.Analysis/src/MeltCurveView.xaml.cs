using System.Collections.Generic;

using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for MeltCurveView.xaml: draws the series of a MeltCurveViewModel and gives
    /// its image to reports and to PowerPoint.
    /// </summary>
    public partial class MeltCurveView
    {
        /// <summary>
        /// The data context as a MeltCurveViewModel (else null), given (hook true) or rid of its image and error callbacks.
        /// </summary>
        protected override PlotsControlViewModelBase HookViewModel(object dataContext, bool hook)
        {
            var viewModel = dataContext as MeltCurveViewModel;
            if (viewModel != null)
            {
                viewModel.SendImage = hook ? (pageType, resultsModule) => SendImage(resultsModule == ResultsModule.AmpliPlex, resultsModule, pageType) : (System.Action<PageType, ResultsModule>)null;
                viewModel.ShowErrorMessageAction = hook ? this.ShowErrorMessageBox : (System.Action<string>)null;
            }
            return viewModel;
        }

        /// <summary>
        /// Series of the melt curve view model.
        /// </summary>
        protected override IEnumerable<DataSeriesInfo> GetDataSeriesList(PlotsControlViewModelBase viewModel)
        {
            return ((MeltCurveViewModel)viewModel).DataSeriesList;
        }

        /// <summary>
        /// Analysis text of the melt curve view model for a report.
        /// </summary>
        protected override TextData GetAnalysisText(PlotsControlViewModelBase viewModel)
        {
            return new TextData() { TextValue = ((MeltCurveViewModel)viewModel).GetAnalysisText() };
        }
    }
}
