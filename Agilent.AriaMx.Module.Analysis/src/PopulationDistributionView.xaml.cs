using System.Collections.Generic;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for PopulationDistributionView.xaml: draws the series of a PopulationDistributionViewModel and gives
    /// its image to reports and to PowerPoint.
    /// </summary>
    public partial class PopulationDistributionView
    {
        /// <summary>
        /// Series of the population distribution view model.
        /// </summary>
        protected override IEnumerable<DataSeriesInfo> GetDataSeriesList(PlotsControlViewModelBase viewModel)
        {
            return ((PopulationDistributionViewModel)viewModel).DataSeriesList;
        }

        /// <summary>
        /// The data context as a PopulationDistributionViewModel (else null), given (hook true) or rid of its image callback.
        /// </summary>
        protected override PlotsControlViewModelBase HookViewModel(object dataContext, bool hook)
        {
            var viewModel = dataContext as PopulationDistributionViewModel;
            if (viewModel != null)
            {
                viewModel.SendImage = hook ? toPowerPoint => SendImage(toPowerPoint, ResultsModule.ResultPlots, PageType.PopulationDistribution) : (System.Action<bool>)null;
            }
            return viewModel;
        }
    }
}
