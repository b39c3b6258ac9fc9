using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.PlateSetup;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Zoom in of the plate grid's context menu (part 024): a new experiment's plate shows all its wells, so the
    /// grid can zoom in before the minimap has sent a zoom. The experiment is made as in ExperimentJobsTests,
    /// whose set-up (the dye configuration and the services of the start) it borrows.
    /// </summary>
    public class PlateGridZoomTests
    {
        [Fact]
        public void ANewPlateShowsAllItsWellsAndCanZoomIn()
        {
            using (new ExperimentJobsTests())
            {
                var model = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                var grid = new PlateSetupGridViewModel(new EventAggregator(), ServiceLocator.Current.GetInstance<IExperimentService>(), null, null);
                grid.MultiPlateRunScreenSetModel = model;

                Assert.True(grid.MenuZoomInCommand.CanExecute(null));
            }
        }
    }
}
