using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Fewer than six optic modules: the analysis screen's jobs (part 011) on a new experiment of five modules (made as in
    /// PlateSetupScreenTests), whose plate's optical-path list ends in an empty slot.
    /// </summary>
    public class OpticModulesAnalysisTests
    {
        [Fact]
        public void InstrumentDataImportedIntoAFiveModulePlateKeepsItsEmptySlot()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = PlateSetupScreenTests.FiveModuleExperiment();
                IPlateProtocolModel plate = run[0].PlateSetupScreenModel.PlateProtocol;
                // The plate reads a custom dye, VIC, on its HEX module; the file was exported from a plate reading HEX there.
                var vic = new DyeInfo { DyeName = "VIC", FilterSet = plate.DefaultOpticalPathList[1].FilterSet, IsCustomDye = true };
                plate.AriaMxDyeConfiguration.Dyes.Add(vic);
                plate.SetDefaultOpticalPath(1, vic, false);
                string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
                File.WriteAllLines(file, new[] { "Segment Number,Ramp/Plateau,Ramp/Plateau #,Well,Dye,Cycle #,Fluorescence,Temperature" }
                    .Concat(Enumerable.Range(1, 40).SelectMany(cycle => new[] { "2,P,2,1,FAM," + cycle + ",1000,60", "2,P,2,1,HEX," + cycle + ",1000,60" })));

                // The analysis screen of the open experiment, its events delivered on the publishing thread.
                SynchronizationContext context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                var events = new EventAggregator();
                SynchronizationContext.SetSynchronizationContext(context);
                var service = ServiceLocator.Current.GetInstance<IExperimentService>();
                var container = new ExperimentsContainer();
                container.AddNewExperiment(service.SelectedExperimentKey, run);
                new MainAnalysisViewModel(events, service, container);

                // Instrument > Import Instrument Data: the file's dyes come first, the modules' other dyes after them.
                events.GetEvent<LoadImportInstrumentDataChangedEvent>().Publish(new KeyValuePair<string, string>(service.SelectedExperimentKey, file));
                File.Delete(file);
                Assert.Equal(new[] { "FAM", "HEX", "ROX", "Cy5", "ATTO425", null }, plate.DefaultOpticalPathList.Select(dye => dye == null ? null : dye.DyeName));
            }
        }
    }
}
