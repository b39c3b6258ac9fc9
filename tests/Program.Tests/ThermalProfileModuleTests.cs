using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.MainExperiment;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The thermal profile screen of part 015: the estimated run time it shows for the profile being edited.
    /// </summary>
    public class ThermalProfileModuleTests
    {
        public ThermalProfileModuleTests()
        {
            TestSetup.UseExperimentService(new ActionManager<INotifyActionModel>());
        }

        private static ThermalProfileProtocolSegment Segment(int cycles, SegmentType type, params ThermalProfileProtocolPlateau[] plateaus)
        {
            var segment = new ThermalProfileProtocolSegment(type.ToString(), cycles) { SegmentType = type };
            foreach (var plateau in plateaus)
            {
                segment.AddPlateauAndRamp(plateau);
            }
            return segment;
        }

        /// <summary>
        /// The estimate as the screen computes it (new calculator over the protocol), with an empty configuration:
        /// the default ramp rates apply.
        /// </summary>
        private static long Estimate(ThermalProfileSetupScreenModel screen)
        {
            string config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings /></configuration>");
            AriaMxConfigurationManager previous = AriaMxConfigurationManager.Current;
            try
            {
                AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(config);
                return new AssayRunTimeCalculator(screen.ThermalProfileProtocol).GetAssayRunTime();
            }
            finally
            {
                AriaMxConfigurationManager.Current = previous;
                File.Delete(config);
            }
        }

        [Fact]
        public void EditedProfileGetsItsRunTimeEstimate()
        {
            // Hold 180 s at 95, then 40 cycles of 5 s at 95 and 10 s at 60 (fast ramping, 2 degrees/s).
            var screen = new ThermalProfileSetupScreenModel();
            screen.AddSegment(0, Segment(1, SegmentType.HotStart, new ThermalProfileProtocolPlateau(180, 95.0)));
            screen.AddSegment(1, Segment(40, SegmentType.Amplification,
                new ThermalProfileProtocolPlateau(5, 95.0, CollectionType.None), new ThermalProfileProtocolPlateau(10, 60.0, CollectionType.End)));

            // 35 s up to 95.49 + 180 s; per cycle 15 s hold + 18 s down to 58.86, and 39 ramps of 18 s back up.
            Assert.Equal(215 + 600 + 720 + 702, Estimate(screen));

            // The edit adds a cycle: one more hold, one more ramp down and one more ramp back up.
            screen.ThermalProfileProtocol[1].NumberOfCyclesRequested = 41;
            Assert.Equal(215 + 615 + 738 + 720, Estimate(screen));
        }

        [Fact]
        public void MeltRampIsTimedInResolutionStepsWithSoak()
        {
            // 95, 65, then a reading ramp up to 95 at 0.5 degree steps with a 5 s soak.
            var lastPlateau = new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None);
            ThermalProfileProtocolSegment melt = Segment(1, SegmentType.Melt,
                new ThermalProfileProtocolPlateau(30, 95.0, CollectionType.None), new ThermalProfileProtocolPlateau(30, 65.0, CollectionType.None), lastPlateau);
            lastPlateau.PreviousRamp.CollectionType = CollectionType.All;
            melt.Resolution = 0.5;
            melt.SoakTime = 5;
            var screen = new ThermalProfileSetupScreenModel();
            screen.AddSegment(0, melt);

            // 35 s up to 95.49, 16 s down to 64.09, then 63 steps of 0.5: 62 soaks of 5 s + 32 s; 3 holds of 30 s.
            Assert.Equal(35 + 16 + 310 + 32 + 90, Estimate(screen));
        }

        /// <summary>
        /// The data marker of a melt ramp that reads all the way: building it leaves the ramp's collection as it is;
        /// switching the marker off and on again reads at the end.
        /// </summary>
        [Fact]
        public void DataMarkerKeepsTheCollectionOfItsInterval()
        {
            var container = new CompositionContainer();
            container.ComposeExportedValue(ServiceLocator.Current.GetInstance<IExperimentService>());
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            ServiceLocator.SetLocatorProvider(() => new TabHubTests.Locator { Container = container });
            var ramp = new ThermalProfileProtocolRamp(CollectionType.All);

            var marker = new DataMarkerViewModel(ramp);
            Assert.True(marker.IsEnabled);
            Assert.Equal(CollectionType.All, ramp.CollectionType);

            marker.IsEnabled = false;
            marker.IsEnabled = true;
            Assert.Equal(CollectionType.End, ramp.CollectionType);
        }

        /// <summary>
        /// Remove on the last plateau of the only melt segment of an HRM experiment, answered Cancel at the melt segment
        /// warning: the segment stays, and its plateau and ramp stay in it.
        /// </summary>
        [Fact]
        public void CancelledRemovalOfTheLastMeltPlateauKeepsItInItsSegment()
        {
            using (new ExperimentJobsTests())
            {
                var tab = new TabHubTests();
                var ui = new TabHubTests.UIThread();
                MainBodyViewModel body;
                string key = tab.BodyInTab(ui, out body);
                MultiPlateRunScreenSetModel hrm = ExperimentJobsTests.NewExperiment(ProtocolType.HRM);
                tab.OpenIntoTab(key, hrm);
                ui.Run();
                var screens = new CompositionContainer(new TypeCatalog(typeof(ThermalProfileFactory)), tab.m_container);
                ServiceLocator.SetLocatorProvider(() => new TabHubTests.Locator { Container = screens });
                var setup = (ThermalProfileSetup)screens.GetExportedValue<ThermalProfileFactory>().GetThermalProfile(ThermalProfileType.Setup);
                setup.ThermalProfileSetupScreenModel = hrm[0].ThermalProfileSetupScreenModel;
                setup.ShowAddRemoveMeltSegmentWarningMessage = (message, caption, button, icon) => MessageBoxCustomResult.Cancel;
                SegmentViewModel melt = setup.Segments.Single(segment => segment.SegmentType == SegmentType.Melt);
                while (melt.Plateaus.Count > 1)
                {
                    melt.Plateaus.Last().IsSelected = true;
                    setup.RemovePlateauCommand.Execute(null);
                }

                PlateauViewModel last = melt.Plateaus.Single();
                last.IsSelected = true;
                setup.RemovePlateauCommand.Execute(null);

                Assert.Contains(melt, setup.Segments);
                Assert.NotNull(last.ThermalProfileProtocolPlateau.ParentSegment);
                Assert.NotNull(last.ThermalProfileProtocolPlateau.PreviousRamp.ParentSegment);
            }
        }

        /// <summary>
        /// The thermal profile screen given its control view model a second time (a rebinding): Send to PowerPoint on the
        /// control still reaches the screen's export, which here, with no PowerPoint, tells the user.
        /// </summary>
        [Fact]
        public void SendToPowerPointFromTheControlStillExportsAfterTheSameControlIsSetAgain()
        {
            using (new ExperimentJobsTests())
            {
                var tab = new TabHubTests();
                var ui = new TabHubTests.UIThread();
                MainBodyViewModel body;
                string key = tab.BodyInTab(ui, out body);
                tab.OpenIntoTab(key, ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe));
                ui.Run();
                var screens = new CompositionContainer(new TypeCatalog(typeof(ThermalProfileFactory), typeof(ThermalProfileViewModel), typeof(PowerPointManager)), tab.m_container);
                ServiceLocator.SetLocatorProvider(() => new TabHubTests.Locator { Container = screens });
                var screen = screens.GetExportedValue<ThermalProfileViewModel>();
                var errors = new List<string>();
                screen.ShowErrorMessageAction = errors.Add;
                ThermalProfileControlViewModel control = screens.GetExportedValue<ThermalProfileFactory>().GetThermalProfile(ThermalProfileType.Setup);

                screen.ThermalProfileCtrlViewModel = control;
                screen.ThermalProfileCtrlViewModel = control;
                control.OnSendToPowerPoint();

                Assert.Single(errors);
            }
        }
    }
}
