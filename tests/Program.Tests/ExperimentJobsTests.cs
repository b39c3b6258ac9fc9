using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Xml;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.ImportFromLimsFile;
using Agilent.AriaMx.Module.ImportFromLimsFile.ViewModels;
using Agilent.AriaMx.Module.MainExperiment;
using Agilent.AriaMx.Module.PlateRun;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The experiment jobs: a new experiment made by the generator the tab uses for its type, saved and opened with the
    /// program's storage, made from a LIMS file by the import wizard, and converted to another analysis. The tab and the
    /// shell are WPF; their models run here with the dye configuration the start hands the configuration manager (a
    /// colourless one: dye colours are WPF brushes) and an entry assembly, as the program has one (a new plate's run
    /// information reads its version).
    /// </summary>
    public class ExperimentJobsTests : IDisposable
    {
        private const string Dyes = "<DyeConfiguration><Filtersets>"
            + "<Filterset name=\"FAM Module\" excitationwavelength=\"492\" emissionwavelength=\"516\" ID=\"95\" PreferredDye=\"FAM\" />"
            + "<Filterset name=\"HEX-JOE Module\" excitationwavelength=\"535\" emissionwavelength=\"555\" ID=\"115\" PreferredDye=\"HEX\" />"
            + "</Filtersets><Targets /><Dyes><Dye name=\"FAM\" CustomDye=\"false\" filterset=\"FAM Module\" />"
            + "<Dye name=\"HEX\" CustomDye=\"false\" filterset=\"HEX-JOE Module\" /></Dyes>"
            + "<OpticModules><OpticModule name=\"FAM\" /><OpticModule name=\"HEX\" /></OpticModules></DyeConfiguration>";

        private readonly string m_work = Path.Combine(Path.GetTempPath(), "ExperimentJobsTests-" + Path.GetRandomFileName());
        private readonly AriaMxConfigurationManager m_keptConfiguration = AriaMxConfigurationManager.Current;
        private readonly ExperimentService m_experimentService;

        /// <summary>
        /// The communication settings of the start, holding only the dye configuration.
        /// </summary>
        private class DyeSettings : ApplicationSettingsBase
        {
            private readonly XmlDocument m_dyes = new XmlDocument();

            public DyeSettings(string dyes = Dyes)
            {
                m_dyes.LoadXml(dyes);
            }

            public override object this[string propertyName]
            {
                get { return m_dyes; }
                set { }
            }
        }

        private class Locator : IServiceLocator
        {
            public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

            public TService GetInstance<TService>()
            {
                return (TService)Services[typeof(TService)];
            }
        }

        public ExperimentJobsTests()
        {
            Directory.CreateDirectory(m_work);
            if (Assembly.GetEntryAssembly() == null)
            {
                var entry = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("AriaMxEntry"), AssemblyBuilderAccess.Save, m_work);
                TypeBuilder program = entry.DefineDynamicModule("AriaMxEntry", "AriaMxEntry.exe").DefineType("Program");
                MethodBuilder main = program.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
                main.GetILGenerator().Emit(OpCodes.Ret);
                program.CreateType();
                entry.SetEntryPoint(main);
                entry.Save("AriaMxEntry.exe");
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(m_work, "AriaMxEntry.exe"));
            }

            string config = Path.Combine(m_work, "app.config");
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(config) { ComSettings = new DyeSettings() };
            // The experiment tab that is open (the tab hub selects it when it adds it).
            m_experimentService = new ExperimentService { SelectedExperimentKey = "1" };
            var locator = new Locator();
            locator.Services[typeof(IExperimentService)] = m_experimentService;
            locator.Services[typeof(IUserConfigStorage)] = new UserConfigurationManager();
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            AriaMxConfigurationManager.Current = m_keptConfiguration;
            Directory.Delete(m_work, true);
        }

        /// <summary>
        /// A new experiment of the type, made as the tab makes it (ExperimentViewModel.GenerateNewExperiment).
        /// </summary>
        internal static MultiPlateRunScreenSetModel NewExperiment(ProtocolType type)
        {
            ModelGenerator generator = type == ProtocolType.UserDefined ? new UserDefinedModelGenerator(type)
                : (ModelGenerator)Activator.CreateInstance(typeof(ModelGenerator).Assembly.GetType("Agilent.AriaMx.Module.MainExperiment.ClassicModelGenerator"),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { type }, null);
            generator.Initialize();
            return generator.GetModel();
        }

        [Fact]
        public void ANewExperimentOfEachTypeGetsThePlateProfileAndAnalysisOfItsType()
        {
            var types = new Dictionary<ProtocolType, Type>
            {
                { ProtocolType.QPCRdsDNABindingDye, typeof(DsDnaBindingDyeAnalysis) },
                { ProtocolType.QPCRFluorescentProbe, typeof(FluorescentProbeAnalysis) },
                { ProtocolType.AlleleDiscrimination, typeof(AlleleDiscriminationAnalysis) },
                { ProtocolType.ComparativeQuantitation, typeof(ComparativeQuantitationAnalysis) },
                { ProtocolType.UserDefined, typeof(FluorescentProbeAnalysis) },
            };
            foreach (KeyValuePair<ProtocolType, Type> type in types)
            {
                MultiPlateRunScreenSetModel model = NewExperiment(type.Key);

                Assert.Equal(type.Key, model[0].CurrentProtocolType);
                Assert.Equal(AnalysisTerm.R, model.AnalysisModel.TermSettings.FluorescenceTerm);
                Assert.Equal(96, model[0].PlateSetupScreenModel.PlateProtocol.WellCount);
                Assert.Equal(new[] { "FAM", "HEX" }, model[0].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Take(2).Select(d => d.DyeName));
                Assert.IsType(type.Value, PlateAnalysisGenerator.GetPlateAnalysis(type.Key, model));
                // The thermal profile screen's count on its data-collection update: 40 amplification readings, and
                // the melt segment's collecting ramp from 65 to 95 degrees in 0.5 degree steps.
                Assert.Equal(type.Key == ProtocolType.UserDefined ? 0 : 40 + 61, model[0].ThermalProfileSetupScreenModel.CalculateTotalDataCollectionPoint());
            }
            Assert.Equal(0, NewExperiment(ProtocolType.UserDefined)[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount);
            Assert.Equal(3, NewExperiment(ProtocolType.AlleleDiscrimination)[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount);
        }

        [Fact]
        public void ASavedExperimentOpensWithItsWellsTargetsAndNote()
        {
            MultiPlateRunScreenSetModel model = NewExperiment(ProtocolType.QPCRFluorescentProbe);
            IPlateProtocolModel plate = model[0].PlateSetupScreenModel.PlateProtocol;
            plate.SetWells(new[] { 0, 13 }, well =>
            {
                well.WellType = QpcrWellType.UNKNOWN;
                well[0].AssignedDyeName = "GAPDH";
            });
            plate.AriaMxDyeConfiguration.AddTarget("GAPDH");
            model[0].Note = "AB & <CD>\r";
            var storage = new StorageManager { Package = new PGPPackage(), EventAggregator = new EventAggregator(), m_experimentService = m_experimentService };
            string file = Path.Combine(m_work, "Run.amxd");
            string template = Path.Combine(m_work, "Layout.amxt");

            storage.Save(model, file, StorageOption.Experiment, -1, false);
            storage.Save(model, template, StorageOption.Template, -1, false);
            var opened = (MultiPlateRunScreenSetModel)storage.Load(file, StorageOption.Experiment, false, false);
            var fromTemplate = (MultiPlateRunScreenSetModel)storage.Load(template, StorageOption.Template, false, false);

            foreach (MultiPlateRunScreenSetModel loaded in new[] { opened, fromTemplate })
            {
                IPlateProtocolModel wells = loaded[0].PlateSetupScreenModel.PlateProtocol;
                Assert.Same(QpcrWellType.UNKNOWN, wells[13].WellType);
                Assert.Equal("GAPDH", wells[13][0].AssignedDyeName);
                Assert.Null(wells[14].WellType);
                Assert.Contains("GAPDH", wells.AriaMxDyeConfiguration.Targets.Select(t => t.TargetName));
                Assert.Equal(ProtocolType.QPCRFluorescentProbe, loaded[0].CurrentProtocolType);
            }
            Assert.Equal("Run", opened[0].Name);
            Assert.Equal("AB & <CD>\r", opened[0].Note);
        }

        private static string Text(string field)
        {
            return EnumToDescriptionConverter.GetDescription(typeof(LimsDataImportMappingField), field);
        }

        /// <summary>
        /// Writes a LIMS file of a fluorescence-probe experiment of three wells and the lines given (of its thermal profile
        /// section, or sections of their own), and imports it as the wizard's page does (its file read by the wizard's
        /// worker, then Import); gives the setups the import published (null for none) and adds the messages shown to the
        /// errors.
        /// </summary>
        private List<LimsImportExperimentSetupInfo> ImportLimsFile(List<string> errors, params string[] moreLines)
        {
            Func<string, string> section = key => "[" + EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), key) + "]";
            string file = Path.Combine(m_work, "Lims.csv");
            File.WriteAllLines(file, new[]
            {
                section("ExperimentSetup"),
                string.Join(",", Text("ExperimentName"), Text("ExperimentType"), Text("ExperimentNote")),
                string.Join(",", "Run 7", Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("QuantitativePCR") + " "
                    + Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("FluorescenceProbe"), "From LIMS"),
                section("PlateSetup"),
                string.Join(",", Text("WellId"), Text("WellType"), Text("DyeName"), Text("TargetName")),
                string.Join(",", "A1", QpcrWellType.UNKNOWN.Abbreviation, "FAM", "GAPDH"),
                string.Join(",", "A1", QpcrWellType.UNKNOWN.Abbreviation, "HEX", "ACTB"),
                string.Join(",", "B2", QpcrWellType.NTC.Abbreviation, "FAM", "GAPDH"),
            }.Concat(moreLines.Length == 0 || moreLines[0].StartsWith("[") ? moreLines : new[] { section("ThermalProfileSetup") }.Concat(moreLines)));
            var events = new EventAggregator();
            var wizard = new ImportFromLimsFileWizardViewModel(events, m_experimentService);
            wizard.ShowErrorMessageAction = errors.Add;
            wizard.ShowMessageBoxFunc = (message, caption, button, icon) => { errors.Add(message); return Agilent.AriaMx.CommonControls.MessageBoxCustomResult.OK; };
            List<LimsImportExperimentSetupInfo> imported = null;
            events.GetEvent<ImportExperimentFromLimsFileEvent>().Subscribe(n => imported = n.Value, ThreadOption.PublisherThread, true);

            // The file chosen with "..." is read by the wizard's worker.
            wizard.LimsFileName = file;
            wizard.LoadLimsFileCommand.Execute(null);
            for (int wait = 0; wait < 200 && !wizard.IsReadyToImport; wait++)
            {
                Thread.Sleep(50);
            }
            Assert.Empty(errors);
            wizard.DoImport();
            return imported;
        }

        [Fact]
        public void ALimsFileImportsAsTheExperimentItNames()
        {
            var errors = new List<string>();
            List<LimsImportExperimentSetupInfo> imported = ImportLimsFile(errors);
            Assert.True(errors.Count == 0, string.Join("|", errors));

            LimsImportExperimentSetupInfo setup = Assert.Single(imported);
            Assert.Equal(new object[] { "Run 7", ProtocolType.QPCRFluorescentProbe, "From LIMS" }, new object[] { setup.ExperimentName, setup.ExperimentType, setup.ExperimentNotes });
            Assert.Equal(new[] { 0, 13 }, setup.PlateSetupInfoCollection.Select(w => w.WellIndex).OrderBy(i => i));
            LimsImportWellSetupInfo a1 = setup.PlateSetupInfoCollection.Single(w => w.WellIndex == 0);
            Assert.Equal(QpcrWellType.UNKNOWN.Abbreviation, a1.WellType);
            Assert.Equal(new[] { "GAPDH", "ACTB" }, new[] { a1.DyeTargetSettingCollection["FAM"].TargetName, a1.DyeTargetSettingCollection["HEX"].TargetName });
        }

        [Fact]
        public void ALimsMeltMarkerIsTakenOnlyOnARisingRampAfterTheMeltsFirstPlateau()
        {
            string melt = Agilent.AriaMx.Localization.LocalizationManager.Melt, ramp = Agilent.AriaMx.Localization.LocalizationManager.Ramp;
            string header = string.Join(",", Text("SegmentType"), Text("PlateauNum"), Text("Temperature"), Text("PlateauDuration"), Text("DataCollectionMarker"));
            // On the first plateau (no ramp before it in the segment) and on a falling ramp the file is refused.
            foreach (string[] plateaus in new[] { new[] { "1,65,30," + ramp, "2,95,30," }, new[] { "1,95,30,", "2,65,30," + ramp } })
            {
                var errors = new List<string>();
                Assert.Null(ImportLimsFile(errors, header, melt + "," + plateaus[0], melt + "," + plateaus[1]));
                Assert.Single(errors);
            }

            var accepted = new List<string>();
            LimsImportExperimentSetupInfo setup = Assert.Single(ImportLimsFile(accepted, header, melt + ",1,65,30,", melt + ",2,95,30," + ramp));
            Assert.Equal(new[] { false, true }, Assert.Single(setup.ThermalProfileSetupInfoCollection).PlateauSetupDataCollection.Select(p => p.HasCollectionMarker));
        }

        /// <summary>
        /// A Default optical module section, on five optic modules: the wizard publishes six paths, empty where the section
        /// assigns none (the sixth always). The tab's import (ExperimentViewModel.LoadExperimentFromLimsDataImporting) keeps
        /// such a path empty where the plate has no module, and the open skips the empty colours of the others; under Mono it
        /// stops at WPF before them (GenerateNewExperiment's CheckAndInstanceIAnalysis, the wells' analysis results).
        /// </summary>
        [Fact]
        public void ALimsDefaultOpticalModuleSectionGivesSixPathsEmptyWhereItAssignsNone()
        {
            AriaMxConfigurationManager.Current.ComSettings = new PlateSetupScreenTests.FiveModules();
            string[] section = { "[" + EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), "DefaultOpticalModuleSetup") + "]", Text("DefaultOMPath") + "," + Text("DefaultOMDye") };
            Func<string[], List<string>> paths = rows => Assert.Single(ImportLimsFile(new List<string>(), section.Concat(rows).ToArray())).DOMPathDyeInfo;

            Assert.Equal(new[] { "HEX", "", "", "", "", "" }, paths(new[] { "1,HEX" }));
            Assert.Equal(new[] { "FAM", "HEX", "ROX", "Cy5", "ATTO425", "" }, paths(new[] { "1,FAM", "2,HEX", "3,ROX", "4,Cy5", "5,ATTO425" }));
        }

        [Fact]
        public void ABadLimsFileReportsItsErrorAndIsNotImported()
        {
            string file = Path.Combine(m_work, "NoPlate.csv");
            File.WriteAllText(file, "[" + EnumToDescriptionConverter.GetDescription(typeof(ImportMappingArea), "ExperimentSetup") + "]\r\nRun 7\r\n");
            var wizard = new ImportFromLimsFileWizardViewModel(new EventAggregator(), m_experimentService);
            var errors = new List<string>();
            // As the wizard's view hands it its message boxes.
            wizard.ShowErrorMessageAction = errors.Add;
            wizard.ShowMessageBoxFunc = (message, caption, button, icon) => { errors.Add(message); return Agilent.AriaMx.CommonControls.MessageBoxCustomResult.OK; };

            wizard.LimsFileName = file;
            wizard.LoadLimsFileCommand.Execute(null);
            for (int wait = 0; wait < 200 && errors.Count == 0; wait++)
            {
                Thread.Sleep(50);
            }

            Assert.Single(errors);
            Assert.False(wizard.IsReadyToImport);
        }

        /// <summary>
        /// File > Open of experiment A into a tab that shows a two-plate project on its second plate: the tab keeps the run
        /// screen that MEF made for it while it showed an experiment. The open names the tab closing, lets the project go
        /// once the screens have let go of it (ExperimentViewModel.LoadExperiment) and marks the tab single before its
        /// screens hear of A (ExperimentsViewModel.OpenExperiment).
        /// </summary>
        [Fact]
        public void AnExperimentOpenedIntoATabShowingAProjectOnItsSecondPlateReachesTheRunScreenAndItsGrid()
        {
            var tab = new TabHubTests();
            var ui = new TabHubTests.UIThread();
            MainBodyViewModel body;
            string key = tab.BodyInTab(ui, out body);
            var screens = new CompositionContainer(new TypeCatalog(typeof(RawDataPlotsViewModel), typeof(ThermalProfileFactory), typeof(PowerPointManager)), tab.m_container);
            ServiceLocator.SetLocatorProvider(() => new TabHubTests.Locator { Container = screens });
            var run = screens.GetExportedValue<RawDataPlotsViewModel>();
            MultiPlateRunScreenSetModel project = tab.OpenProjectIntoTab(key, ui);
            Assert.Same(project[1], run.PlateGridViewModel.PlateRunScreenSetModel);

            var service = screens.GetExportedValue<IExperimentService>();
            service.ClosingExperimentKey = key;
            screens.GetExportedValue<IEventAggregator>().GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(n => project.Dispose(), ThreadOption.PublisherThread, true);
            screens.GetExportedValue<ExperimentsViewModel>().SelectedExperiment.IsMultipleExperimentsType = service.IsSelectedExperimentSupportMEA = false;
            MultiPlateRunScreenSetModel a = NewExperiment(ProtocolType.QPCRFluorescentProbe);
            tab.OpenIntoTab(key, a);
            ui.Run();

            Assert.Same(a, run.MultiPlateRunScreenSetModel);
            Assert.Same(a, run.PlateGridViewModel.MultiPlateRunScreenSetModel);
            Assert.Same(a[0], run.PlateGridViewModel.PlateRunScreenSetModel);
        }

        /// <summary>
        /// The run screen that MEF makes for a tab holding a new experiment: its plate shows run data wells (the selector's
        /// run template, with the curves), which take the screen's filter panel.
        /// </summary>
        [Fact]
        public void TheRunScreenOfANewExperimentShowsRunDataWellsWithItsFilterPanel()
        {
            var tab = new TabHubTests();
            MainBodyViewModel body;
            tab.BodyInTab(new TabHubTests.UIThread(), out body);
            var screens = new CompositionContainer(new TypeCatalog(typeof(RawDataPlotsViewModel), typeof(ThermalProfileFactory), typeof(PowerPointManager)), tab.m_container);
            ServiceLocator.SetLocatorProvider(() => new TabHubTests.Locator { Container = screens });
            var run = screens.GetExportedValue<RawDataPlotsViewModel>();

            Assert.Equal(96, run.PlateGridViewModel.WellCollection.Count);
            Assert.All(run.PlateGridViewModel.WellCollection, well => Assert.Equal(WellDisplayMode.RunData, well.DisplayMode));
            Assert.All(run.PlateGridViewModel.WellCollection, well => Assert.Same(run.PlateRunFilterPanelInfo, well.PlateRunFilterPanel));
        }

        /// <summary>
        /// A plate picked in the body's project list of an analysed two-plate project: the analysis criteria screen keeps
        /// one plate per grid and moves its highlighted grid to the picked plate's grid; the plate setup's grid and the run
        /// screen's grid show the picked plate.
        /// </summary>
        [Fact]
        public void APlatePickedInAProjectMovesTheAnalysisCriteriaHighlightWhileEachOfItsGridsKeepsItsPlate()
        {
            var tab = new TabHubTests();
            var ui = new TabHubTests.UIThread();
            MainBodyViewModel body;
            string key = tab.BodyInTab(ui, out body);
            var screens = new CompositionContainer(new TypeCatalog(typeof(SetAnalysisCriteriaViewModel), typeof(RawDataPlotsViewModel), typeof(ThermalProfileFactory), typeof(PowerPointManager)), tab.m_container);
            ServiceLocator.SetLocatorProvider(() => new TabHubTests.Locator { Container = screens });
            // The run screen and the plate setup's grid, made while the tab shows an experiment.
            var run = screens.GetExportedValue<RawDataPlotsViewModel>();
            var setup = new PlateSetupGridViewModel(screens.GetExportedValue<IEventAggregator>(), screens.GetExportedValue<IExperimentService>(), screens.GetExportedValue<IExperimentsContainer>(), null);
            MultiPlateRunScreenSetModel project = tab.OpenProjectIntoTab(key, ui);
            project.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(ProtocolType.QPCRFluorescentProbe, project);
            var criteria = screens.GetExportedValue<SetAnalysisCriteriaViewModel>();

            foreach (int pick in new[] { 0, 1 })
            {
                body.SelectedPlateIndex = pick;
                ui.Run();

                Assert.Equal(new[] { project[0], project[1] }, criteria.PlateGridViewModels.Select(grid => grid.PlateRunScreenSetModel));
                Assert.Equal(new[] { 0, 1 }, criteria.PlateGridViewModels.Select(grid => grid.PlateIndex));
                Assert.Same(criteria.PlateGridViewModels[pick], criteria.PlateGridViewModel);
                Assert.Same(project[pick], setup.PlateRunScreenSetModel);
                Assert.Same(project[pick], run.PlateGridViewModel.PlateRunScreenSetModel);
            }
        }

        /// <summary>
        /// Two steps of the profile picked one after the other on the run screen's mini profile, the second while the run
        /// screen still draws the first: the screen ends on the second.
        /// </summary>
        [Fact]
        public void TheRunScreenEndsOnTheLastOfTwoQuicklyPickedSteps()
        {
            var tab = new TabHubTests();
            MainBodyViewModel body;
            string key = tab.BodyInTab(new TabHubTests.UIThread(), out body);
            // The tab's experiment gets a cycling step of two data collecting plateaus before the run screen is made.
            var cycling = new ThermalProfileProtocolSegment("Cycling", 40);
            cycling.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(0, 30, 95.0, CollectionType.End));
            cycling.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(0, 30, 60.0, CollectionType.End));
            ThermalProfileSetupScreenModel profile = ((MultiPlateRunScreenSetModel)tab.m_container.GetExportedValue<IExperimentsContainer>().GetExperiment(key))[0].ThermalProfileSetupScreenModel;
            profile.AddSegment(0, cycling);
            var screens = new CompositionContainer(new TypeCatalog(typeof(RawDataPlotsViewModel), typeof(ThermalProfileFactory), typeof(PowerPointManager)), tab.m_container);
            ServiceLocator.SetLocatorProvider(() => new TabHubTests.Locator { Container = screens });
            var run = screens.GetExportedValue<RawDataPlotsViewModel>();

            profile.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(0, 0, SegmentElement.Plateau);
            profile.RawDataPlotsSetupModel.UpdateRawDataPlotsModel(0, 1, SegmentElement.Plateau);
            FieldInfo selected = typeof(RawDataPlotsViewModel).GetField("m_selectedThermalProfileDataMarker", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int wait = 0; wait < 100 && ((MiniThermalProfileDataMarker)selected.GetValue(run)).SegmentElementIndex != 1; wait++)
            {
                Thread.Sleep(50);
            }

            Assert.Equal(1, ((MiniThermalProfileDataMarker)selected.GetValue(run)).SegmentElementIndex);
        }

        /// <summary>
        /// Import Plate Setup of an experiment file on the two modules onto a tab's plate that holds run data, on five modules
        /// or on two whose first is another module: the import is refused for its filter sets and the plate keeps its allele
        /// dyes.
        /// </summary>
        [Fact]
        public void APlateSetupImportRefusedForItsFilterSetsLeavesThePlatesAlleleDyes()
        {
            MultiPlateRunScreenSetModel saved = NewExperiment(ProtocolType.QPCRFluorescentProbe);
            saved[0].PlateSetupScreenModel.PlateProtocol.AlleleA = "HEX";
            string file = Path.Combine(m_work, "Setup.amxd");
            new StorageManager { Package = new PGPPackage(), EventAggregator = new EventAggregator(), m_experimentService = m_experimentService }
                .Save(saved, file, StorageOption.Experiment, -1, false);
            var refusals = new Dictionary<ApplicationSettingsBase, string>
            {
                { new PlateSetupScreenTests.FiveModules(), Agilent.AriaMx.Localization.LocalizationManager.DifferentFilterSet },
                { new DyeSettings(Dyes.Replace("FAM Module", "FAM 2 Module").Replace("95", "96")),
                    Agilent.AriaMx.Localization.LocalizationManager.InvalidFilterSetMatch },
            };
            foreach (KeyValuePair<ApplicationSettingsBase, string> refusal in refusals)
            {
                AriaMxConfigurationManager.Current.ComSettings = refusal.Key;
                var tab = new TabHubTests();
                MainBodyViewModel body;
                string key = tab.BodyInTab(new TabHubTests.UIThread(), out body);
                SinglePlateRunScreenSetModel plate = ((MultiPlateRunScreenSetModel)tab.m_container.GetExportedValue<IExperimentsContainer>().GetExperiment(key))[0];
                // The import takes a file of the plate's original type, which the type's generator sets (ClassicModelGenerator).
                plate.OriginalProtocolType = ProtocolType.QPCRFluorescentProbe;
                plate.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = "FAM";
                plate.PlateRunInstrumentData.SegmentDataList[1] = new Agilent.AriaMx.Model.PlateRunData.SegmentData();
                ExperimentViewModel experiment = tab.m_container.GetExportedValue<ExperimentsViewModel>().SelectedExperiment;
                var errors = new List<string>();
                experiment.ShowErrorMessageAction = errors.Add;

                experiment.ImportPlateSetup(file);

                Assert.Equal(new[] { refusal.Value }, errors);
                Assert.Equal("FAM", plate.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye);
            }
        }

        /// <summary>
        /// Import Plate Setup of an experiment file onto plate B, the selected plate of a two-plate project, when B holds the
        /// standard quantitation type that asks for a new type on import: B takes the new type and the project an analysis
        /// of it; plate A keeps its type.
        /// </summary>
        [Fact]
        public void APlateSetupImportOntoAProjectsSecondPlateGivesThatPlateItsNewType()
        {
            string file = Path.Combine(m_work, "Setup.amxd");
            new StorageManager { Package = new PGPPackage(), EventAggregator = new EventAggregator(), m_experimentService = m_experimentService }
                .Save(NewExperiment(ProtocolType.QPCRFluorescentProbe), file, StorageOption.Experiment, -1, false);
            var tab = new TabHubTests();
            var ui = new TabHubTests.UIThread();
            MainBodyViewModel body;
            MultiPlateRunScreenSetModel project = tab.OpenProjectIntoTab(tab.BodyInTab(ui, out body), ui);
            project[1].OriginalProtocolType = ProtocolType.QPCRFluorescentProbe;
            project[1].CurrentProtocolType = ProtocolType.QUANTITATION_STANDARD_0;
            ExperimentViewModel experiment = tab.m_container.GetExportedValue<ExperimentsViewModel>().SelectedExperiment;
            // The tab holds the opened project, as its load sets it.
            experiment.MultiPlateRunScreenModel = project;
            var errors = new List<string>();
            experiment.ShowErrorMessageAction = errors.Add;
            experiment.ShowMessageBoxFunc = (text, caption, button, icon) => Agilent.AriaMx.CommonControls.MessageBoxCustomResult.OK;

            experiment.ImportPlateSetup(file);

            Assert.Empty(errors);
            Assert.Equal(ProtocolType.QPCRFluorescentProbe, project[0].CurrentProtocolType);
            Assert.Equal(ProtocolType.MeltCurve, project[1].CurrentProtocolType);
            Assert.IsType<DsDnaBindingDyeAnalysis>(project.AnalysisModel.PlateAnalysis);
        }

        [Fact]
        public void AConvertedExperimentGetsTheAnalysisOfItsNewType()
        {
            MultiPlateRunScreenSetModel model = NewExperiment(ProtocolType.QPCRdsDNABindingDye);
            foreach (ProtocolType allele in new[] { ProtocolType.AlleleDiscriminationRealTime, ProtocolType.AlleleDiscriminationPlateRead })
            {
                // As the Convert menu does (ExperimentViewModel.ConvertExperimentType, ConvertAnalysisObjects).
                model[0].CurrentProtocolType = allele;
                IPlateAnalysis analysis = PlateAnalysisGenerator.GetPlateAnalysis(allele, model);

                Assert.IsType<AlleleDiscriminationAnalysis>(analysis);
                Assert.True(analysis.AnalysisResults.ContainsKey(AnalysisResultType.ScatterPlotAnalysisResult));
            }

            model[0].CurrentProtocolType = ProtocolType.UserDefined;
            Assert.IsType<FluorescentProbeAnalysis>(PlateAnalysisGenerator.GetPlateAnalysis(ProtocolType.UserDefined, model));
        }
    }
}
