using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The Import button of the plate setup's properties panel (part 024): its view model decides from the
    /// plate's run state whether a plate setup can be imported. The plate is made by the helpers of
    /// AnalysisTests (a plate layout proxy, as the real one holds WPF brushes). The well types panel and the
    /// crosstalk correction (part 022) on a new experiment (made as in ExperimentJobsTests) of five optic modules.
    /// The plate grid's undo steps (batch sample names, selections) and the run screen's grid on its run data.
    /// </summary>
    public class PlateSetupScreenTests
    {
        private static object Call(string name, params object[] args)
        {
            return typeof(AnalysisTests).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void ANewPlateTakesAnImportedPlateSetupUntilItsRunStarts()
        {
            TestSetup.UseExperimentService(new ActionManager<INotifyActionModel>());
            var wells = new List<IPlateProtocolWell> { (IPlateProtocolWell)Call("Well", QpcrWellType.UNKNOWN, double.NaN, new[] { "FAM" }) };
            var run = (MultiPlateRunScreenSetModel)Call("Run", ProtocolType.ComparativeQuantitation, wells, new[] { new[] { (Func<int, double>)Call("Rising", 18) } });
            var panel = new PlateSetupConfigurationPanelViewModel(new EventAggregator(), ServiceLocator.Current.GetInstance<IExperimentService>(), null);
            panel.MultiPlateRunScreenSetModel = run;

            Assert.True(panel.ImportPlateSetupCommand.CanExecute(null));
            run[0].CurrentPlateRunState = PlateRunState.Started;
            Assert.False(panel.ImportPlateSetupCommand.CanExecute(null));
            // An instrument that is connected and idle leaves the plate open to an import.
            run[0].CurrentPlateRunState = PlateRunState.Idle;
            Assert.True(panel.ImportPlateSetupCommand.CanExecute(null));
        }

        /// <summary>
        /// The communication settings of the start, holding a dye configuration of five optic modules.
        /// </summary>
        internal class FiveModules : ApplicationSettingsBase
        {
            private readonly XmlDocument m_dyes = new XmlDocument();

            public FiveModules()
            {
                string[] dyes = { "FAM", "HEX", "ROX", "Cy5", "ATTO425" };
                m_dyes.LoadXml("<DyeConfiguration><Filtersets>"
                    + string.Concat(dyes.Select((dye, i) => "<Filterset name=\"" + dye + " Module\" ID=\"" + (i + 1) + "\" PreferredDye=\"" + dye + "\" />"))
                    + "</Filtersets><Targets /><Dyes>" + string.Concat(dyes.Select(dye => "<Dye name=\"" + dye + "\" CustomDye=\"false\" filterset=\"" + dye + " Module\" />"))
                    + "</Dyes><OpticModules>" + string.Concat(dyes.Select(dye => "<OpticModule name=\"" + dye + "\" />")) + "</OpticModules></DyeConfiguration>");
            }

            public override object this[string propertyName]
            {
                get { return m_dyes; }
                set { }
            }
        }

        internal static MultiPlateRunScreenSetModel FiveModuleExperiment()
        {
            AriaMxConfigurationManager.Current.ComSettings = new FiveModules();
            return ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
        }

        [Fact]
        public void PlateSetupTakesAFiveModuleConfiguration()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = FiveModuleExperiment();
                var events = TestSetup.PublisherThreadEvents();
                var panel = new WellTypesSettingPanelViewModel(events, ServiceLocator.Current.GetInstance<IExperimentService>(), null);
                panel.MultiPlateRunScreenSetModel = run;
                // A run starts and ends: the panel checks its dyes against the plate's modules.
                events.GetEvent<ExperimentRunStatusChangedEvent>().Publish(new KeyValuePair<string, PlateRunState>(panel.Key, PlateRunState.Started));
                events.GetEvent<ExperimentRunStatusChangedEvent>().Publish(new KeyValuePair<string, PlateRunState>(panel.Key, PlateRunState.Idle));

                Assert.Equal(new[] { "FAM", "HEX", "ROX", "Cy5", "ATTO425", null }, panel.DyeSettings.Select(setting => setting.Dye == null ? null : setting.Dye.DyeName));
                // Well A1 made an unknown with FAM, then ROX chosen as the reference dye.
                run[0].PlateSetupScreenModel.ShallowPlateSelection[0] = true;
                panel.SelectedWellType = QpcrWellType.UNKNOWN;
                panel.DyeSettings[0].IsUsed = true;
                panel.ReferenceDye = "ROX";
                IPlateProtocolModel plate = run[0].PlateSetupScreenModel.PlateProtocol;
                Assert.Same(QpcrWellType.UNKNOWN, plate[0].WellType);
                Assert.Equal("FAM", plate[0][0].AssignedDyeName);
                Assert.Equal("ROX", plate.ReferenceDye);
            }
        }

        /// <summary>
        /// An experiment whose type has no analysis (as a file of such a type is loaded: PlateAnalysisGenerator gives none),
        /// well A1 made a standard with FAM: a quantity typed in the standard quantities panel lands in the well.
        /// </summary>
        [Fact]
        public void AStandardQuantityIsTakenOnAnExperimentWithNoAnalysis()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                run.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(ProtocolType.NoAmplificationData, run);
                var events = TestSetup.PublisherThreadEvents();
                var service = ServiceLocator.Current.GetInstance<IExperimentService>();
                var panel = new WellTypesSettingPanelViewModel(events, service, null) { MultiPlateRunScreenSetModel = run };
                run[0].PlateSetupScreenModel.ShallowPlateSelection[0] = true;
                panel.SelectedWellType = QpcrWellType.STANDARD;
                panel.DyeSettings[0].IsUsed = true;
                var quantities = new StandardQuantitiesSettingPanelViewModel(events, service, null) { MultiPlateRunScreenSetModel = run };

                quantities.StandardQtyText = "100";
                Assert.Equal(100, run[0].PlateSetupScreenModel.PlateProtocol[0][0].InitialQuantity);
            }
        }

        /// <summary>
        /// The plate setup page's grid and well types panel on a new experiment: wells A1 to the given row and column
        /// selected on the grid, made unknowns, and put in batch sample-name input (the grid's context menu item).
        /// </summary>
        private static PlateSetupGridViewModel BatchInput(int lastRow, int lastColumn, out WellTypesSettingPanelViewModel panel)
        {
            MultiPlateRunScreenSetModel run = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
            var events = TestSetup.PublisherThreadEvents();
            var service = ServiceLocator.Current.GetInstance<IExperimentService>();
            var grid = new PlateSetupGridViewModel(events, service, null, null) { MultiPlateRunScreenSetModel = run };
            panel = new WellTypesSettingPanelViewModel(events, service, null) { MultiPlateRunScreenSetModel = run };
            grid.ShallowPlateSelectionModel.SelectBlock(0, 0, lastRow, lastColumn);
            panel.SelectedWellType = QpcrWellType.UNKNOWN;
            grid.IsInSimpleNameBatchInputMode = true;
            grid.MenuInputSampleNameInBatchModeCommand.Execute(null);
            return grid;
        }

        /// <summary>
        /// Batch sample-name input on wells A1-B3, the names typed in the well types panel:
        /// after S1-S4 (A1-B1), Ctrl and row header C, then S5: it lands in B2, the next input well.
        /// </summary>
        [Fact]
        public void ABatchSampleNameAfterACtrlRowSelectionLandsInTheNextInputWell()
        {
            using (new ExperimentJobsTests())
            {
                WellTypesSettingPanelViewModel panel;
                PlateSetupGridViewModel grid = BatchInput(1, 2, out panel);
                foreach (string name in new[] { "S1", "S2", "S3", "S4" })
                {
                    panel.SampleName = name;
                }
                grid.IsCtrlKeyPress = grid.IsHeaderMouseClicked = true;
                grid.SelectRowCommand.Execute(grid.RowHeaderButtonsInfo[2]);
                panel.SampleName = "S5";

                IPlateProtocolModel plate = grid.PlateProtocolModel;
                Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5" }, new[] { 0, 1, 2, 12, 13 }.Select(well => plate[well].CustomWellName));
            }
        }

        /// <summary>
        /// Batch sample-name input on wells A1-A3: S1 typed, Ctrl and row header B, S2 and S3 typed; then Undo (as the tab
        /// runs the panel's Undo) until the names are gone and Redo until they are back. Each step takes back or puts back
        /// a name, the selection of row B, or the input well with the active well; a name typed after an Undo lands in
        /// the well whose name it took back.
        /// </summary>
        [Fact]
        public void BatchSampleNamesUndoInReverseOrderAndRedoInOrder()
        {
            using (new ExperimentJobsTests())
            {
                WellTypesSettingPanelViewModel panel;
                PlateSetupGridViewModel grid = BatchInput(0, 2, out panel);
                IActionManager manager = ServiceLocator.Current.GetInstance<IExperimentService>().GetUndoRedoManager(grid.Key, "PlateSetup");
                manager.Clear();
                panel.SampleName = "S1";
                grid.IsCtrlKeyPress = grid.IsHeaderMouseClicked = true;
                grid.SelectRowCommand.Execute(grid.RowHeaderButtonsInfo[1]);
                panel.SampleName = "S2";
                panel.SampleName = "S3";

                IPlateProtocolModel plate = grid.PlateProtocolModel;
                Func<string> state = () => string.Join(",", new[] { 0, 1, 2 }.Select(well => plate[well].CustomWellName)) + " " + plate.ActiveWellIndex
                    + (grid.ShallowPlateSelectionModel[12] ? " B" : "");
                var undone = new List<string>();
                while (manager.CanExecuteUndo)
                {
                    manager.ExecuteUndo();
                    undone.Add(state());
                }
                Assert.Equal(new[] { "S1,S2,S3 2 B", "S1,S2, 2 B", "S1,S2, 1 B", "S1,, 1 B", "S1,, 1", "S1,, 0", ",, 0" }, undone);
                var redone = new List<string>();
                while (manager.CanExecuteRedo)
                {
                    manager.ExecuteRedo();
                    redone.Add(state());
                }
                Assert.Equal(new[] { "S1,, 0", "S1,, 1", "S1,, 1 B", "S1,S2, 1 B", "S1,S2, 2 B", "S1,S2,S3 2 B", "S1,S2,S3 12 B" }, redone);
                manager.ExecuteUndo();
                manager.ExecuteUndo();
                panel.SampleName = "S3b";
                Assert.Equal("S3b", plate[2].CustomWellName);
            }
        }

        /// <summary>
        /// On the plate setup page's grid, A1 selected and then A2 with it: Undo gives back the selection of A1 alone.
        /// </summary>
        [Fact]
        public void AnUndoAfterTwoPlateSetupSelectionsRestoresTheFirst()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                var service = ServiceLocator.Current.GetInstance<IExperimentService>();
                var grid = new PlateSetupGridViewModel(TestSetup.PublisherThreadEvents(), service, null, null) { MultiPlateRunScreenSetModel = run };
                grid.ShallowPlateSelectionModel.Select(0, 0);
                grid.ShallowPlateSelectionModel.Select(1, 1);

                service.GetUndoRedoManager(grid.Key, "PlateSetup").ExecuteUndo();
                Assert.True(grid.ShallowPlateSelectionModel[0]);
                Assert.False(grid.ShallowPlateSelectionModel[1]);
            }
        }

        /// <summary>
        /// On the plate setup page's grid, B2 selected and then row header C clicked without Ctrl: one Undo gives back
        /// the selection of B2 alone.
        /// </summary>
        [Fact]
        public void AnUndoAfterARowHeaderClickRestoresTheEarlierSelection()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                var service = ServiceLocator.Current.GetInstance<IExperimentService>();
                var grid = new PlateSetupGridViewModel(TestSetup.PublisherThreadEvents(), service, null, null) { MultiPlateRunScreenSetModel = run };
                grid.ShallowPlateSelectionModel.Select(13, 13);
                grid.IsHeaderMouseClicked = true;
                grid.SelectRowCommand.Execute(grid.RowHeaderButtonsInfo[2]);

                service.GetUndoRedoManager(grid.Key, "PlateSetup").ExecuteUndo();
                Assert.Equal(new[] { 13 }, Enumerable.Range(0, 96).Where(well => grid.ShallowPlateSelectionModel[well]));
            }
        }

        /// <summary>
        /// The run screen's grid, made as RawDataPlotsViewModel makes it (the constructor hands it the experiment, then
        /// it is switched to run data), on a plate whose well A1 (unknown, FAM) has three readings at the raw data
        /// marker: a change of the run data's structure redraws A1 with them.
        /// </summary>
        [Fact]
        public void TheRunScreensGridFollowsItsRunData()
        {
            using (new ExperimentJobsTests())
            {
                MiniThermalProfileDataMarker marker;
                MultiPlateRunScreenSetModel run = PlateGridZoomTests.ExperimentWithA1Readings(out marker, 1000, 1001, 1002);
                run[0].ThermalProfileSetupScreenModel.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(marker.SegmentNumber, marker.SegmentElementIndex, marker.SegmentElementType);
                var container = new ExperimentsContainer();
                container.AddNewExperiment("1", run);
                var grid = new PlateSetupGridViewModel(TestSetup.PublisherThreadEvents(), ServiceLocator.Current.GetInstance<IExperimentService>(), container, null);
                grid.OriginalWellDisplayMode = WellDisplayMode.RunData;

                typeof(PlateRunInstrumentData).GetMethod("OnInstrumentDataStructureChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(run[0].PlateRunInstrumentData, new object[] { new InstrumentDataStructureChangedEventArgs() });
                Assert.Equal(3, grid.WellCollection[0].Dyes[0].FluorescenceValues.ElementCount);
            }
        }

        [Fact]
        public void TheCrosstalkCorrectionOfAFiveModulePlateKeepsItsCoefficients()
        {
            using (new ExperimentJobsTests())
            {
                IList<DyeInfo> paths = FiveModuleExperiment()[0].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;
                var correction = new CrosstalkCorrectionData();
                correction.CrosstalkCorrectionInfoDictionary = new Dictionary<string, Dictionary<string, double>> { { "FAM", new Dictionary<string, double> { { "HEX", 5 }, { "TXR", 2 } } } };

                // As the well analysis asks before its R values: FAM (path 0) spills 5 % into HEX (path 1); TXR is on no path.
                Dictionary<int, Dictionary<int, double>> byPath = correction.GetCrosstalkDataByIndex(paths);
                Assert.Equal(new[] { 0 }, byPath.Keys);
                Assert.Equal(new Dictionary<int, double> { { 1, 5 } }, byPath[0]);
            }
        }

        /// <summary>
        /// A plate setup whose selectable area is the upper left 6 x 4 wells, saved and loaded as the storage does it
        /// (PlateSetup.xml): it comes back with that area.
        /// </summary>
        [Fact]
        public void ThePlateSetupsSelectableAreaIsSavedAndLoadedBack()
        {
            using (new ExperimentJobsTests())
            {
                var screen = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe)[0].PlateSetupScreenModel;
                screen.ShallowPlateSelection.Boundaries = new ShallowPlateBoundary { EndColumnBoundIndex = 5, EndRowBoundIndex = 3 };
                var serializer = new XmlSerializer(typeof(PlateSetupScreenModel));
                var text = new StringWriter();
                serializer.Serialize(text, screen);

                var loaded = (PlateSetupScreenModel)serializer.Deserialize(new StringReader(text.ToString()));
                ShallowPlateBoundary area = loaded.ShallowPlateSelection.Boundaries;
                Assert.Equal(new[] { 0, 0, 5, 3 }, new[] { area.StartColumnBoundIndex, area.StartRowBoundIndex, area.EndColumnBoundIndex, area.EndRowBoundIndex });
                Assert.Equal(96, loaded.PlateProtocol.ElementCount);
            }
        }

        /// <summary>
        /// Well A1 an unknown, A2 a standard, A3 empty, named in the well types panel: A1 and A3 selected take the name;
        /// A1 and A2 selected (two sample types) are refused with a message and keep their names.
        /// </summary>
        [Fact]
        public void ASampleNameIsRefusedOnASelectionOfTwoWellTypes()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                IPlateProtocolModel plate = run[0].PlateSetupScreenModel.PlateProtocol;
                plate.SetWells(new[] { 0 }, well => well.WellType = QpcrWellType.UNKNOWN);
                plate.SetWells(new[] { 1 }, well => well.WellType = QpcrWellType.STANDARD);
                var panel = new WellTypesSettingPanelViewModel(TestSetup.PublisherThreadEvents(), ServiceLocator.Current.GetInstance<IExperimentService>(), null);
                panel.MultiPlateRunScreenSetModel = run;
                var errors = new List<string>();
                panel.ShowErrorMessageAction = errors.Add;
                ShallowPlateSelectionModel selection = run[0].PlateSetupScreenModel.ShallowPlateSelection;

                selection[0] = selection[2] = true;
                panel.SampleName = "S1";
                selection[2] = false;
                selection[1] = true;
                panel.SampleName = "S2";
                Assert.Equal(new[] { "S1", null, "S1" }, new[] { 0, 1, 2 }.Select(well => plate[well].CustomWellName));
                Assert.Equal(1, errors.Count);
            }
        }

        /// <summary>
        /// A plate whose wells show their well names, opened in the well types panel: the user then chooses to show
        /// the sample names, and the panel switches to them.
        /// </summary>
        [Fact]
        public void APlateShowingWellNamesSwitchesToSampleNames()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                IPlateProtocolModel plate = run[0].PlateSetupScreenModel.PlateProtocol;
                plate.SetWells(Enumerable.Range(0, plate.WellCount).ToArray(), well => well.CurrentWellNameState = "WellNameState");
                var panel = new WellTypesSettingPanelViewModel(TestSetup.PublisherThreadEvents(), ServiceLocator.Current.GetInstance<IExperimentService>(), null);
                panel.MultiPlateRunScreenSetModel = run;

                panel.IsSampleSelected = true;
                Assert.True(panel.IsSampleName);
            }
        }
    }
}
