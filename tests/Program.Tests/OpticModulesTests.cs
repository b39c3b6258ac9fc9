using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Math;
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
    /// Fewer than six optic modules: the plate setup's jobs on a new experiment of five modules (made as in
    /// PlateSetupScreenTests), whose plate's optical-path list ends in an empty slot.
    /// </summary>
    public class OpticModulesTests
    {
        private static IEnumerable<string> Names(WellTypesSettingPanelViewModel panel)
        {
            return panel.DyeSettings.Select(setting => setting.Dye == null ? null : setting.Dye.DyeName);
        }

        [Fact]
        public void WellsOfAFiveModulePlateAreCopiedAndPasted()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = PlateSetupScreenTests.FiveModuleExperiment();
                IPlateProtocolModel plate = run[0].PlateSetupScreenModel.PlateProtocol;
                plate.SetWells(new[] { 0 }, well =>
                {
                    well.WellType = QpcrWellType.UNKNOWN;
                    well[0].AssignedDyeName = "FAM";
                });
                Type copyPaste = typeof(WellTypesSettingPanelViewModel).Assembly.GetType("Agilent.AriaMx.Module.PlateSetup.Behaviours.WellCopyPaste");

                // As the plate's context menu does: well A1 selected and copied, then well B2 selected and pasted on.
                run[0].PlateSetupScreenModel.ShallowPlateSelection[0] = true;
                copyPaste.GetMethod("CopyWells", new[] { typeof(IntegerVector), typeof(IPlateRunScreenSetModel) }).Invoke(null, new object[] { null, run[0] });
                run[0].PlateSetupScreenModel.ShallowPlateSelection[0] = false;
                run[0].PlateSetupScreenModel.ShallowPlateSelection[13] = true;
                copyPaste.GetMethod("PasteWells", new[] { typeof(IntegerVector), typeof(bool), typeof(IPlateRunScreenSetModel), typeof(List<QpcrWellType>) })
                    .Invoke(null, new object[] { null, true, run[0], QpcrWellType.QuantitativePCR.ToList() });
                Assert.Same(QpcrWellType.UNKNOWN, plate[13].WellType);
                Assert.Equal("FAM", plate[13][0].AssignedDyeName);
            }
        }

        [Fact]
        public void ASavedFiveModulePlateOpensIntoThePlateSetup()
        {
            using (new ExperimentJobsTests())
            {
                var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
                var storage = new StorageManager { Package = new PGPPackage(), EventAggregator = new EventAggregator(), m_experimentService = experimentService };
                string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".amxd");
                storage.Save(PlateSetupScreenTests.FiveModuleExperiment(), file, StorageOption.Experiment, -1, false);
                var opened = (MultiPlateRunScreenSetModel)storage.Load(file, StorageOption.Experiment, false, false);
                File.Delete(file);

                var panel = new WellTypesSettingPanelViewModel(new EventAggregator(), experimentService, null);
                panel.MultiPlateRunScreenSetModel = opened;
                // The well types panel shows the plate's paths, the empty slot in its place.
                Assert.Equal(new[] { "FAM", "HEX", "ROX", "Cy5", "ATTO425", null }, Names(panel));
            }
        }

        [Fact]
        public void ARunSyncsTheFilterSetsOfAFiveModulePlate()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = PlateSetupScreenTests.FiveModuleExperiment();
                var events = new EventAggregator();
                var panel = new WellTypesSettingPanelViewModel(events, ServiceLocator.Current.GetInstance<IExperimentService>(), null);
                panel.MultiPlateRunScreenSetModel = run;

                // As Run does, with autoSync, for an instrument without the ATTO425 module (5): that path is emptied.
                events.GetEvent<SyncInstrumentFilterSetsEvent>().Publish(new KeyValuePair<string, Tuple<List<int>, bool>>(panel.Key, Tuple.Create(new List<int> { 1, 2, 3, 4 }, true)));
                Assert.Equal(new[] { "FAM", "HEX", "ROX", "Cy5", string.Empty, null }, Names(panel));
            }
        }
    }
}
