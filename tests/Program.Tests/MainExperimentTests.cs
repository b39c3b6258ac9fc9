using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.MainExperiment;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.UndoRedo;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The main experiment screen of part 004. A new experiment's plate (PlateProtocolModel) loads the dye
    /// configuration, whose dyes hold WPF brushes, so only the thermal profile side of a new experiment runs here:
    /// the default profile a type gets, which the screen also restores when the user resets the profile.
    /// </summary>
    public class MainExperimentTests
    {
        public MainExperimentTests()
        {
            TestSetup.UseExperimentService(new ActionManager<INotifyActionModel>());
        }

        [Fact]
        public void ANewExperimentGetsTheDefaultProfileOfItsType()
        {
            ThermalProfileProtocolModel dye = ModelGenerator.DefaultThermalProfileScreenModel(ProtocolType.QPCRdsDNABindingDye);
            Assert.Equal(3, dye.SegmentCount);
            IThermalProfileProtocolSegment hold = dye.GetSegment(0);
            IThermalProfileProtocolSegment cycling = dye.GetSegment(1);
            IThermalProfileProtocolSegment melt = dye.GetSegment(2);
            Assert.Equal(SegmentType.Plateau, hold.SegmentType);
            Assert.Equal(180, ((IThermalProfileProtocolPlateau)hold[1]).DurationInSeconds);
            Assert.Equal(95.0, ((IThermalProfileProtocolPlateau)hold[1]).LeftTemperature);
            Assert.Equal(SegmentType.Amplification, cycling.SegmentType);
            Assert.Equal(40, cycling.NumberOfCyclesRequested);
            Assert.Equal(SegmentType.Melt, melt.SegmentType);
            Assert.Equal(0.5, melt.Resolution);

            Assert.Equal(2, ModelGenerator.DefaultThermalProfileScreenModel(ProtocolType.CellCycleAssay).SegmentCount);
            Assert.Equal(0.2, ModelGenerator.DefaultThermalProfileScreenModel(ProtocolType.TmGenotyping).GetSegment(2).Resolution);

            ThermalProfileProtocolModel absolute = ModelGenerator.DefaultThermalProfileScreenModel(ProtocolType.AbsoluteQuantification);
            Assert.Equal(1, absolute.SegmentCount);
            Assert.Equal(25.0, ((IThermalProfileProtocolPlateau)absolute.GetSegment(0)[1]).LeftTemperature);
        }

        [Fact]
        public void TheLicenceTextWithNeitherComplianceNorHrmIsTheStandardLicence()
        {
            ApplicationConfigurations.InComplianceMode = false;
            ApplicationConfigurations.EnableHRMFeature = false;
            // Under Mono the string table is empty and each text is its key.
            Assert.Equal("QualificationStandardLicense", new LicenseStatusConverter().Convert(null, typeof(string), null, null));
        }
    }
}
