using System.IO;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Fewer than six optic modules: the models' jobs on a five-module experiment (made as in PlateSetupScreenTests),
    /// whose plate's optical-path list ends in an empty slot.
    /// </summary>
    public class OpticModulesAnalysisModelTests
    {
        [Fact]
        public void AFiveModuleExperimentWhoseReferenceDyeThisComputerLacksReopens()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = PlateSetupScreenTests.FiveModuleExperiment();
                IPlateProtocolModel plate = run[0].PlateSetupScreenModel.PlateProtocol;
                // Path 1 holds a custom dye of the computer that made the file, the plate's reference dye; this
                // computer's dye configuration lacks it.
                plate.SetDefaultOpticalPath(1, new DyeInfo { DyeName = "MyDye", IsCustomDye = true, FilterSet = plate.DefaultOpticalPathList[1].FilterSet }, false);
                plate.ReferenceDye = "MyDye";
                var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                var storage = new StorageManager { Package = new PGPPackage(), EventAggregator = new EventAggregator(), m_experimentService = experimentService };
                string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".amxd");
                storage.Save(run, file, StorageOption.Experiment, -1, false);
                var opened = (MultiPlateRunScreenSetModel)storage.Load(file, StorageOption.Experiment, false, false);
                File.Delete(file);

                // The plate setup takes the opened experiment; as with six modules, the reference dye that no known
                // dye places on a path becomes None.
                var panel = new WellTypesSettingPanelViewModel(new EventAggregator(), experimentService, null);
                panel.MultiPlateRunScreenSetModel = opened;
                Assert.Null(opened[0].PlateSetupScreenModel.PlateProtocol.ReferenceDye);
            }
        }
    }
}
