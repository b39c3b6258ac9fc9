using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.InstrumentStandIn;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.PlateRun;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Fewer than six optic modules: the jobs of the plate setup, the run, the models and the analysis screen on a new
    /// experiment of five modules (made as in PlateSetupScreenTests), whose plate's optical-path list ends in an empty slot.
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

        /// <summary>
        /// The run screen of a five-module plate (see PlateRunModelTests.RunScreen), its aggregator delivering UI-thread
        /// subscriptions on the publisher's thread, and the well types panel of the plate on the same aggregator.
        /// </summary>
        private static PlateRunViewModel FiveModuleRunScreen(MultiPlateRunScreenSetModel run, out WellTypesSettingPanelViewModel panel)
        {
            var events = TestSetup.PublisherThreadEvents();
            var service = ServiceLocator.Current.GetInstance<IExperimentService>();
            panel = new WellTypesSettingPanelViewModel(events, service, null);
            panel.MultiPlateRunScreenSetModel = run;
            var display = new PlateRunDisplayInfo(run[0], panel.Key, null, events, service);
            return PlateRunModelTests.RunScreen(new Dictionary<string, object> { { "m_key", panel.Key }, { "m_eventAggregator", events },
                { "m_experimentService", service }, { "m_plateRunScreenSetModel", run[0] }, { "m_plateRunState", display.CurrentPlateRunState },
                { "m_plateRunDisplayInfo", display }, { "m_currentRunInstrumentIPAddress", "127.0.0.1" } });
        }

        /// <summary>
        /// Run on a five-module plate with FAM on well A1, to an instrument without the ATTO425 module (5): the run's dye
        /// validation (PlateRunViewModel.RunExperiment's SyncDyeConfiguration) passes, as ATTO425 is on no well, and the
        /// check of the experiment's name on the instrument then syncs the plate's filter sets: that path is emptied.
        /// </summary>
        [Fact]
        public void ARunOfAFiveModulePlateValidatesItsDyesAndSyncsItsFilterSets()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = PlateSetupScreenTests.FiveModuleExperiment();
                run[0].PlateSetupScreenModel.PlateProtocol.SetWells(new[] { 0 }, well =>
                {
                    well.WellType = QpcrWellType.UNKNOWN;
                    well[0].AssignedDyeName = "FAM";
                });
                WellTypesSettingPanelViewModel panel;
                PlateRunViewModel screen = FiveModuleRunScreen(run, out panel);
                var display = (PlateRunDisplayInfo)typeof(PlateRunViewModel).GetField("m_plateRunDisplayInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
                InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();
                ushort port = InstrumentJobsTests.FreePort(SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                using (new InstrumentStandIn(port) { Root = Path.GetTempPath(), Dyes = new byte[] { 1, 2, 3, 4 } })
                {
                    var connected = new ManualResetEventSlim();
                    EventHandler<ConnectStatusEventArgs> onConnect = (sender, e) => connected.Set();
                    socket.ConnectStatusChanged += onConnect;
                    try
                    {
                        socket.ConnectToSocket("127.0.0.1", port, false);
                        Assert.True(connected.Wait(10000));
                        Assert.Equal(InstrumentState.Yes, display.SyncDyeConfiguration("127.0.0.1"));
                        Assert.True((bool)typeof(PlateRunViewModel).GetMethod("CheckExperimentFileExistanceAtInstrument", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(screen, new object[] { Path.GetRandomFileName() + ".amxd" }));
                    }
                    finally
                    {
                        socket.ConnectStatusChanged -= onConnect;
                        socket.DisconnectFromSocket("127.0.0.1", port, false, true);
                    }
                }
                Assert.Equal(new[] { "FAM", "HEX", "ROX", "Cy5", string.Empty, null }, Names(panel));
            }
        }

        /// <summary>
        /// Run on an empty five-module plate, answered Yes to its prompt: each well takes each module's dye, the empty slot
        /// none, and the run goes on to ask for the instrument.
        /// </summary>
        [Fact]
        public void RunOnAnEmptyFiveModulePlateGivesEachModuleItsDye()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = PlateSetupScreenTests.FiveModuleExperiment();
                // The limit of part 001's App.config.
                AriaMxConfigurationManager.Current.SetAppSetting("DataCollectionPointLimit", "1000");
                WellTypesSettingPanelViewModel panel;
                PlateRunViewModel screen = FiveModuleRunScreen(run, out panel);
                var events = (EventAggregator)typeof(PlateRunViewModel).GetField("m_eventAggregator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
                var asked = new List<InstrumentExplorerMode>();
                events.GetEvent<OpenInstrumentConnectionEvent>().Subscribe(asked.Add, ThreadOption.PublisherThread, true);
                screen.ShowMessageBox = (text, title, buttons, icon) => MessageBoxCustomResult.Yes;

                typeof(PlateRunViewModel).GetMethod("StartStopExperiment", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
                IPlateProtocolWell well = run[0].PlateSetupScreenModel.PlateProtocol[95];
                Assert.Equal(new[] { "FAM", "HEX", "ROX", "Cy5", "ATTO425", null }, Enumerable.Range(0, 6).Select(path => well[path].AssignedDyeName));
                Assert.Equal(InstrumentExplorerMode.SendConfiguration, Assert.Single(asked));
            }
        }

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
                var events = TestSetup.PublisherThreadEvents();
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
