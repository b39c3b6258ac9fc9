using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Xml;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup;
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
        /// Batch sample-name input (the grid's context menu item) on wells A1-B3, the names typed in the well types panel:
        /// after S1-S4 (A1-B1), Ctrl and row header C, then S5: it lands in B2, the next input well.
        /// </summary>
        [Fact]
        public void ABatchSampleNameAfterACtrlRowSelectionLandsInTheNextInputWell()
        {
            using (new ExperimentJobsTests())
            {
                MultiPlateRunScreenSetModel run = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                var events = TestSetup.PublisherThreadEvents();
                var service = ServiceLocator.Current.GetInstance<IExperimentService>();
                var grid = new PlateSetupGridViewModel(events, service, null, null) { MultiPlateRunScreenSetModel = run };
                var panel = new WellTypesSettingPanelViewModel(events, service, null) { MultiPlateRunScreenSetModel = run };
                foreach (int well in new[] { 0, 1, 2, 12, 13, 14 })
                {
                    run[0].PlateSetupScreenModel.ShallowPlateSelection[well] = true;
                }
                panel.SelectedWellType = QpcrWellType.UNKNOWN;
                grid.IsInSimpleNameBatchInputMode = true;
                grid.MenuInputSampleNameInBatchModeCommand.Execute(null);
                foreach (string name in new[] { "S1", "S2", "S3", "S4" })
                {
                    panel.SampleName = name;
                }
                grid.IsCtrlKeyPress = grid.IsHeaderMouseClicked = true;
                grid.SelectRowCommand.Execute(grid.RowHeaderButtonsInfo[2]);
                panel.SampleName = "S5";

                IPlateProtocolModel plate = run[0].PlateSetupScreenModel.PlateProtocol;
                Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5" }, new[] { 0, 1, 2, 12, 13 }.Select(well => plate[well].CustomWellName));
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
    }
}
