using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.AuditTrail;
using Agilent.AriaMx.Module.MainExperiment;
using Agilent.AriaMx.Module.MainMenu;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The tab hub of part 004 (ExperimentsViewModel) composed as the program composes it: the MEF parts of the hub, its
    /// tabs, the menu and their services, with the service locator over the container. The views are WPF and are not
    /// made. New experiments run on the settings of the experiment jobs (a dye configuration and an entry assembly, see
    /// ExperimentJobsTests).
    /// </summary>
    public class TabHubTests
    {
        private IEventAggregator m_events;
        internal CompositionContainer m_container;

        internal class Locator : IServiceLocator
        {
            public CompositionContainer Container;

            public TService GetInstance<TService>()
            {
                return Container.GetExportedValue<TService>();
            }
        }

        /// <summary>
        /// The report engine (part 029 draws with WPF) in the print's place: each call does nothing.
        /// </summary>
        private class NoPdf : RealProxy
        {
            public NoPdf() : base(typeof(IPdf))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                return new ReturnMessage(type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// The UI thread's dispatcher: posted handlers wait, and run in the order they were posted.
        /// </summary>
        internal class UIThread : SynchronizationContext
        {
            private readonly Queue<Action> m_posted = new Queue<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                m_posted.Enqueue(() => callback(state));
            }

            public void Run()
            {
                while (m_posted.Count > 0)
                {
                    m_posted.Dequeue()();
                }
            }
        }

        public TabHubTests()
        {
            m_events = TestSetup.PublisherThreadEvents();
        }

        /// <summary>
        /// Composes the hub as the start does and returns it (with its first tab).
        /// </summary>
        private ExperimentsViewModel ComposeHub()
        {
            m_container = new CompositionContainer(new TypeCatalog(typeof(ExperimentsViewModel), typeof(ExperimentViewModel), typeof(MainMenuViewModel),
                typeof(ExperimentService), typeof(ExperimentsContainer), typeof(StorageManager), typeof(PGPPackage), typeof(MostRecentlyUsedFilesManager),
                typeof(UserConfigurationManager), typeof(AuditTrailService)));
            var batch = new CompositionBatch();
            batch.AddExportedValue(m_events);
            batch.AddExportedValue<IAccessControlService>(null);
            batch.AddExportedValue<ISystemAuditor>(null);
            m_container.Compose(batch);
            ServiceLocator.SetLocatorProvider(() => new Locator { Container = m_container });
            return m_container.GetExportedValue<ExperimentsViewModel>();
        }

        /// <summary>
        /// Composes the hub and makes a fluorescent probe experiment in its first tab; returns the tab's key.
        /// </summary>
        private string ExperimentInTab()
        {
            string key = ComposeHub().SelectedExperiment.Key;
            m_events.GetEvent<CreateNewExperimentEvent>().Publish(new KeyValuePair<string, NewExperimentOptions>(key,
                new AdvancedExperimentOptions { ExperimentType = ProtocolType.QPCRFluorescentProbe }));
            return key;
        }

        /// <summary>
        /// File > Open of a model into the tab. Mono cannot run ExperimentViewModel.LoadExperiment (its dispatcher calls), so its
        /// steps stand here: the screens let go of the tab's experiment and the opened one stands under the key; the hub then
        /// tells the tab's screens (ExperimentsViewModel.OpenExperiment).
        /// </summary>
        internal void OpenIntoTab(string key, MultiPlateRunScreenSetModel opened)
        {
            var container = m_container.GetExportedValue<IExperimentsContainer>();
            m_events.GetEvent<UnsubscribeEventHandlersEvent>().Publish(key);
            container.RemoveExperiment(key);
            container.AddNewExperiment(key, opened);
            m_events.GetEvent<ExperimentModelCreatedEvent>().Publish(new KeyValuePair<string, bool>(key, false));
        }

        [Fact]
        public void TheHubHoldsASelectedTabFromTheStartAndAfterItsLastTabCloses()
        {
            ExperimentsViewModel hub = ComposeHub();
            IExperimentService service = m_container.GetExportedValue<IExperimentService>();
            ExperimentViewModel first = Assert.Single(hub.Experiments);
            Assert.Same(first, hub.SelectedExperiment);
            Assert.Equal(first.Key, service.SelectedExperimentKey);
            Assert.True(first.HideBody);

            first.CloseCommand.Execute(null);
            ExperimentViewModel fresh = Assert.Single(hub.Experiments);
            Assert.NotEqual(first.Key, fresh.Key);
            Assert.Equal(fresh.Key, service.SelectedExperimentKey);

            // File > Open asks the selected tab for its changes, then shows its dialog (here cancelled).
            var menu = m_container.GetExportedValue<MainMenuViewModel>();
            bool asked = false;
            menu.OpenExperimentFunction = () => { asked = true; return null; };
            menu.OpenExperimentCommand.Execute(null);
            Assert.True(asked);
        }

        [Fact]
        public void NewOnTheStartsEmptyTabFillsThatTab()
        {
            using (new ExperimentJobsTests())
            {
                ExperimentsViewModel hub = ComposeHub();
                ExperimentViewModel first = hub.SelectedExperiment;
                var menu = m_container.GetExportedValue<MainMenuViewModel>();

                // File > New Experiment and the '+' button keep the empty tab; its page then makes the experiment there.
                menu.AddNewExperimentCommand.Execute(null);
                hub.AddExperimentCommand.Execute(null);
                Assert.Same(first, Assert.Single(hub.Experiments));
                m_events.GetEvent<CreateNewExperimentEvent>().Publish(new KeyValuePair<string, NewExperimentOptions>(first.Key,
                    new AdvancedExperimentOptions { ExperimentType = ProtocolType.QPCRFluorescentProbe }));
                Assert.Same(first, Assert.Single(hub.Experiments));
                Assert.False(first.HideBody);

                // With its experiment made, New adds a tab.
                menu.AddNewExperimentCommand.Execute(null);
                Assert.Equal(2, hub.Experiments.Count);
                Assert.NotSame(first, hub.SelectedExperiment);
            }
        }

        [Fact]
        public void NewOnTheStartTabShowingRecentlyOpenedShowsItsExperimentTypes()
        {
            ExperimentsViewModel hub = ComposeHub();
            var menu = m_container.GetExportedValue<MainMenuViewModel>();
            // The start tab's page, as its view makes it; the user picks Recently Opened (the view's radio groups clear
            // Experiment Types and the New Experiment header).
            var page = new GettingStartedPageViewModel(m_events, m_container.GetExportedValue<IExperimentService>(), null, new UserConfigurationManager());
            page.IsExperimentTypesSelected = page.IsNewExperimentSelected = false;
            page.IsRecentExperimentsSelected = true;

            menu.AddNewExperimentCommand.Execute(null);
            Assert.True(page.IsExperimentTypesSelected);
            Assert.True(page.IsNewExperimentSelected);

            // '+' does the same.
            page.IsExperimentTypesSelected = false;
            hub.AddExperimentCommand.Execute(null);
            Assert.True(page.IsExperimentTypesSelected);
            Assert.Equal(page.Key, Assert.Single(hub.Experiments).Key);
        }

        [Fact]
        public void PrintWhereTheReportFolderCannotBeMadeReportsItsError()
        {
            ComposeHub();
            var batch = new CompositionBatch();
            batch.AddExportedValue((IPdf)new NoPdf().GetTransparentProxy());
            m_container.Compose(batch);
            var menu = m_container.GetExportedValue<MainMenuViewModel>();
            // The selected screen answers that it prints and with what, as the screens do.
            m_events.GetEvent<GetPrintPageAvailabilityEvent>().Subscribe(n => n.Value(false, true, PageType.ExperimentNotesPage), ThreadOption.PublisherThread, true);
            m_events.GetEvent<GetPrintDataEvent>().Subscribe(n => n.Value.Value(new ReportPageData { PageType = n.Value.Key }), ThreadOption.PublisherThread, true);
            var captions = new List<string>();
            menu.ShowMessageBoxFunc = (message, caption, button, icon) => { captions.Add(caption); return MessageBoxCustomResult.OK; };

            // A file stands where the report folder goes (under Mono the public Documents folder is the working folder).
            string kept = Environment.CurrentDirectory;
            string work = Path.Combine(Path.GetTempPath(), "PrintTests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(work);
            Environment.CurrentDirectory = work;
            try
            {
                File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("DefaultReportPath")), "");
                menu.PrintCommand.Execute(null);
            }
            finally
            {
                Environment.CurrentDirectory = kept;
                Directory.Delete(work, true);
            }
            Assert.Equal("PrintFileSaveError", Assert.Single(captions));
        }

        [Fact]
        public void ASecondExperimentInATabHasOnlyItsOwnAuditEntries()
        {
            using (new ExperimentJobsTests())
            {
                ApplicationConfigurations.InComplianceMode = true;
                try
                {
                    ExperimentsViewModel hub = ComposeHub();
                    IAuditTrailService audit = m_container.GetExportedValue<IAuditTrailService>();
                    string key = hub.SelectedExperiment.Key;
                    var newExperiment = new AdvancedExperimentOptions { ExperimentType = ProtocolType.QPCRFluorescentProbe };

                    // The plate setup writes to the auditor of its tab; File > Open or a new experiment then fills the tab again.
                    m_events.GetEvent<CreateNewExperimentEvent>().Publish(new KeyValuePair<string, NewExperimentOptions>(key, newExperiment));
                    audit.GetExperimentAuditor(key).Write("Well B2 of experiment A set to NTC");
                    m_events.GetEvent<CreateNewExperimentEvent>().Publish(new KeyValuePair<string, NewExperimentOptions>(key, newExperiment));
                    audit.GetExperimentAuditor(key).Write("Well C3 of experiment B set to NTC");

                    var info = new ComplianceExperimentInfo();
                    audit.GetExperimentAuditor(key).ComposeExperimentAuditTrail(info);
                    string records = string.Concat(info.AuditRecords);
                    Assert.Contains("experiment B", records);
                    Assert.DoesNotContain("experiment A", records);
                }
                finally
                {
                    ApplicationConfigurations.InComplianceMode = false;
                }
            }
        }

        [Fact]
        public void TheScreensOfATabShowTheExperimentOpenedIntoIt()
        {
            using (new ExperimentJobsTests())
            {
                string key = ExperimentInTab();
                // The plate setup's well types panel, made as MEF makes it for the tab.
                var panel = new WellTypesSettingPanelViewModel(m_events, m_container.GetExportedValue<IExperimentService>(), m_container.GetExportedValue<IExperimentsContainer>());

                // File > Open of experiment B into the tab.
                MultiPlateRunScreenSetModel b = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRdsDNABindingDye);
                OpenIntoTab(key, b);

                Assert.Same(b, panel.MultiPlateRunScreenSetModel);
                b[0].PlateSetupScreenModel.ShallowPlateSelection[0] = true;
                panel.SelectedWellType = QpcrWellType.UNKNOWN;
                panel.DyeSettings[0].IsUsed = true;
                Assert.Equal("FAM", b[0].PlateSetupScreenModel.PlateProtocol[0][0].AssignedDyeName);
            }
        }

        /// <summary>
        /// A tab showing an experiment, with its events' UI thread handlers posted to <paramref name="ui"/>, and the tab's
        /// body as its view makes it; returns the tab's key.
        /// </summary>
        internal string BodyInTab(UIThread ui, out MainBodyViewModel body)
        {
            SynchronizationContext kept = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            m_events = new EventAggregator();
            SynchronizationContext.SetSynchronizationContext(kept);
            string key = ExperimentInTab();
            ui.Run();
            TestSetup.CacheBrush("#FFBADDE9");
            body = new MainBodyViewModel(m_events, m_container.GetExportedValue<IExperimentService>(), m_container.GetExportedValue<IExperimentsContainer>());
            return key;
        }

        /// <summary>
        /// File > Open of a saved two-plate project (plates A and B) into the tab: the load marks the tab's experiment a project,
        /// and the hub tells the service so for the selected tab.
        /// </summary>
        internal MultiPlateRunScreenSetModel OpenProjectIntoTab(string key, UIThread ui)
        {
            var project = new MultiPlateRunScreenSetModel(new List<SinglePlateRunScreenSetModel>
            {
                ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe)[0], ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe)[0]
            });
            project[0].Name = "A";
            project[1].Name = "B";
            m_container.GetExportedValue<ExperimentsViewModel>().SelectedExperiment.IsMultipleExperimentsType =
                m_container.GetExportedValue<IExperimentService>().IsSelectedExperimentSupportMEA = true;
            OpenIntoTab(key, project);
            ui.Run();
            return project;
        }

        [Fact]
        public void AProjectOpenedIntoATabShowingAnExperimentReachesItsScreensOnThePlateTheBodySelects()
        {
            using (new ExperimentJobsTests())
            {
                var ui = new UIThread();
                MainBodyViewModel body;
                string key = BodyInTab(ui, out body);
                // The plate setup's grid in the region that the body's view holds.
                var grid = new PlateSetupGridViewModel(m_events, m_container.GetExportedValue<IExperimentService>(), m_container.GetExportedValue<IExperimentsContainer>(), null);

                MultiPlateRunScreenSetModel project = OpenProjectIntoTab(key, ui);

                Assert.Equal(1, body.SelectedPlateIndex);
                Assert.Same(project, grid.MultiPlateRunScreenSetModel);
                Assert.Same(project[1], grid.PlateRunScreenSetModel);
            }
        }

        [Fact]
        public void RemoveOnAProjectItemTakesItsPlateOutOnYesButNotTheLastIncludedPlate()
        {
            using (new ExperimentJobsTests())
            {
                var ui = new UIThread();
                MainBodyViewModel body;
                MultiPlateRunScreenSetModel project = OpenProjectIntoTab(BodyInTab(ui, out body), ui);
                // The messages, as MainBody.xaml.cs hands them to the body; each question is answered Yes.
                var shown = new List<string>();
                body.ShowErrorMessageAction = shown.Add;
                body.ShowMessageBoxFunc = (text, caption, button, icon) => { shown.Add(text); return MessageBoxCustomResult.Yes; };
                body.Experiments[0].IsIncluded = false;

                // The remove button of B's item: B is the last plate included, so it stays.
                body.RemoveCommand.Execute(body.Experiments[1].ExperimentFilename);
                Assert.Equal(new[] { "MEAUnableRemoveSelectedExperiment" }, shown);
                Assert.Equal(2, project.PlateCount);

                // The excluded A is removed on Yes. (The hub's reload that it posts to the UI thread is left: its worker ends
                // on WPF's Application.)
                body.RemoveCommand.Execute(body.Experiments[0].ExperimentFilename);
                Assert.Equal(new[] { "MEAUnableRemoveSelectedExperiment", "MEARemoveSelectedExperiment" }, shown);
                Assert.Equal(1, project.PlateCount);
                Assert.Equal("B", project[0].Name);
                Assert.Equal("B", Assert.Single(body.Experiments).ExperimentFilename);
            }
        }

        [Fact]
        public void TheNotesExportOfATabGivesTheNoteOfTheExperimentOpenedIntoIt()
        {
            using (new ExperimentJobsTests())
            {
                string key = ExperimentInTab();
                var container = m_container.GetExportedValue<IExperimentsContainer>();
                ((MultiPlateRunScreenSetModel)container.GetExperiment(key))[0].Note = "Note of A\r12/14/2026 9:00:00 AM";
                // The notes section of the Export Data page, as the export preview makes it; the page is shown.
                var notes = new ExperimentNotesExportViewModel(m_events, m_container.GetExportedValue<IExperimentService>(), container) { PageType = PageType.ExperimentNotes };
                m_events.GetEvent<ExportDataSectionLoadedEvent>().Publish(key);

                // B is opened into the tab; the page shown loads again (MainBodyViewModel).
                MultiPlateRunScreenSetModel b = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                b[0].Note = "Note of B\r12/14/2026 10:00:00 AM";
                OpenIntoTab(key, b);
                m_events.GetEvent<ExportDataSectionLoadedEvent>().Publish(key);
                var answers = new List<ExportData>();
                m_events.GetEvent<ExportDataAvailableEvent>().Subscribe(n => answers.Add(n.Value), ThreadOption.PublisherThread, true, n => n.Key == key);
                m_events.GetEvent<ExportDataEvent>().Publish(new KeyValuePair<string, PageType>(key, PageType.ExperimentNotes));

                Assert.Equal("Note of B\t", Assert.Single(Assert.Single(answers).ExperimentNotesDataRowCollection).Notes);
            }
        }

        [Fact]
        public void TheAnalysisPlotsOfAProjectInATabShowEachPlateAndSelectTheClickedPlot()
        {
            using (new ExperimentJobsTests())
            {
                // A two-plate project is opened into the tab, with the analysis that the open gives it; the tab's plots area is made.
                MultiPlateRunScreenSetModel project = OpenProjectIntoTab(ExperimentInTab(), new UIThread());
                project.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(ProtocolType.QPCRFluorescentProbe, project);
                var area = new PlotsAreaViewModel(m_events, m_container.GetExportedValue<IExperimentService>(), m_container.GetExportedValue<IExperimentsContainer>(), null);
                Assert.Equal(new[] { 0, 1 }, area.PlotCtrlList.Select(child => child.PlateIndex));

                // A click on the first plate's plot (the plot's view binds IsSelectedCmd) selects it, and the screens hear its plate.
                var active = new List<int>();
                m_events.GetEvent<ActivePlotsChangedEvent>().Subscribe(n => active.Add(n.Value.Item1), ThreadOption.PublisherThread, true);
                PlotsChildControlViewModel first = area.PlotCtrlList[0];
                first.IsSelectedCmd.Execute(null);

                Assert.Same(first, area.SelectedChild);
                Assert.Same(first, Assert.Single(area.PlotCtrlList, child => child.IsSelected));
                Assert.Equal(new[] { 0 }, active);
            }
        }

        [Fact]
        public void AProjectOpenedIntoATabListsEachPlateWithItsOwnRunTime()
        {
            using (new ExperimentJobsTests())
            {
                var ui = new UIThread();
                MainBodyViewModel body;
                string key = BodyInTab(ui, out body);
                var project = new MultiPlateRunScreenSetModel(new List<SinglePlateRunScreenSetModel>
                {
                    ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe)[0], ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe)[0]
                });
                project[0].PlateRunInstrumentData.ExperimentRunTime = new DateTime(2026, 12, 1);
                project[1].PlateRunInstrumentData.ExperimentRunTime = new DateTime(2026, 12, 2);
                m_container.GetExportedValue<ExperimentsViewModel>().SelectedExperiment.IsMultipleExperimentsType =
                    m_container.GetExportedValue<IExperimentService>().IsSelectedExperimentSupportMEA = true;
                OpenIntoTab(key, project);
                ui.Run();

                Assert.Equal(new[] { new DateTime(2026, 12, 1), new DateTime(2026, 12, 2) }, body.Experiments.Select(item => item.Date));
            }
        }
    }
}
