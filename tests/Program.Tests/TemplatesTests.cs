using System.Linq;
using System.Xml.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Templates;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Templates (part 017): a template as the database hands it is read into the plate layout,
    /// thermal profile and protocol that a new experiment is made from. Only a protocol without
    /// type labels keeps the path clear of the localisation class, which needs WPF.
    /// </summary>
    public class TemplatesTests
    {
        [Fact]
        public void DatabaseTemplateGivesPlateProfileAndProtocolForANewExperiment()
        {
            var doc = XDocument.Parse(
                "<Template Name='Assay A' Id='42' CreatedDate='2024-01-31T10:00:00' User='lab'>" +
                "<Grid Width='2' Height='1'/><PlateProtocolWell WellType='NTC'/><PlateProtocolWell/>" +
                "<ThermalProfilePlateau LeftTemperature='95' RightTemperature='95'/>" +
                "<ThermalProfilePlateau LeftTemperature='60' RightTemperature='60'/>" +
                "<ProtocolInfo ProtocolType='QuantitativePCR'/></Template>");

            var template = new LoadSettingService(doc).GetSettingsFromDatabaseXml();

            Assert.Equal(2, template.TemplatePlateModel.Columns);
            Assert.Equal(1, template.TemplatePlateModel.Rows);
            // A well without a type is shown as blank, so the count still matches the plate.
            Assert.Equal(new IWellType[] { QpcrWellType.NTC, QpcrWellType.BLANK }, template.TemplatePlateModel.WellTypes.ToArray());
            Assert.Equal(new double[] { 25, 95, 95, 60, 60 }, template.ThermalProfile.ToArray());
            var info = (ComplianceExperimentInfo)template.FileInfo;
            Assert.Equal(ProtocolType.QuantitativePCR, info.Protocol);
            Assert.Equal("42", info.TemplateId);
            Assert.Equal("Assay A", template.Filename);
            Assert.True(template.IsPlateSelected && template.IsThermalProfileSelected);
        }
    }
}
