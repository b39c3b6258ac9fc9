/*
 * Tests that settings given to the program and the database host list reach the production
 * configuration file and are read back through the configuration manager's shared Current
 * instance. The constructor writes a temporary configuration with four empty appSettings keys,
 * points the production path at it and clears Current. Dispose restores the saved path, clears
 * Current again and deletes the file, so no test sees a manager or file left by another.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Agilent.AriaMx.ComplianceConfiguration;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Login;
using Agilent.AriaMx.Storage;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Where the program reads its settings: the production configuration file that the installer's tool
    /// (part 044) edits, when it exists, through the one AriaMxConfigurationManager.Current that every reader
    /// and writer uses. The production path is pointed at a made file here.
    /// </summary>
    public class ProgramSettingsTests : IDisposable
    {
        /// <summary>
        /// Read before the constructor body changes it, so Dispose can restore it.
        /// </summary>
        private readonly string m_savedProductionPath = AriaMxConfigurationManager.ProductionConfigFilePath;
        /// <summary>
        /// A GUID in the name gives each test instance its own file.
        /// </summary>
        private readonly string m_config = Path.Combine(Path.GetTempPath(), "settings_" + Guid.NewGuid().ToString("N") + ".Config");

        public ProgramSettingsTests()
        {
            // Each of the four keys starts present with an empty value.
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new[] { "DatabaseHosts", "EnableComplianceMode", "EnableHRMFeature", "ApplicationVersion" }
                    .Select(k => new XElement("add", new XAttribute("key", k), new XAttribute("value", "")))))).Save(m_config);
            AriaMxConfigurationManager.ProductionConfigFilePath = m_config;
            // Dropping Current discards any manager loaded from another path.
            AriaMxConfigurationManager.Current = null;
        }

        public void Dispose()
        {
            AriaMxConfigurationManager.ProductionConfigFilePath = m_savedProductionPath;
            AriaMxConfigurationManager.Current = null;
            File.Delete(m_config);
        }

        [Fact]
        public void TheProgramReadsTheSettingsTheInstallerToolWroteToTheProductionFile()
        {
            // The switches carry a host, user, password and database plus the compliance, HRM and
            // application-mode values; UpdateConfigurationFile then writes them to the made file.
            MainProgram.Main(new[] { "/s", "127.0.0.1", "/u", "sa", "/p", "pw1", "/d", "AriaDb", "/compliance", "True", "/isenablehrm", "True", "/applicationmode", "AriaDx" });
            MainProgram.UpdateConfigurationFile(m_config);

            Assert.Equal("True", AriaMxConfigurationManager.Current.GetAppSetting("EnableComplianceMode"));
            Assert.Equal("True", AriaMxConfigurationManager.Current.GetAppSetting("EnableHRMFeature"));
            Assert.Equal("AriaDx", AriaMxConfigurationManager.Current.GetAppSetting("ApplicationVersion"));
            // The host list is read through a new host configuration and holds exactly the one
            // host and database given on the command line.
            DatabaseHost host = Assert.Single(new DatabaseHostConfiguration(new PGPPackage()).DatabaseHosts);
            Assert.Equal("sa", host.Username);
            Assert.Equal("AriaDb", Assert.Single(host.DatabaseList).DatabaseName);
        }

        [Fact]
        public void AnAddedDatabaseStaysWhenTheGeneralSettingsAreSavedAfterIt()
        {
            var hosts = new DatabaseHostConfiguration(new PGPPackage());
            var host = new DatabaseHost("127.0.0.1\\SQLEXPRESS", "sa", "secret");
            host.DatabaseList.Add(new DatabaseInfo(host.Host, "AriaDb", false));
            hosts.DatabaseHosts.Add(host);
            // The host list is saved first, and the general settings are then saved through
            // Current.
            Assert.True(hosts.Save());

            // The general settings dialog writes its keys through the same manager.
            Assert.True(AriaMxConfigurationManager.Current.SetAppSetting("EnableSignature", "True"));
            // Saved in Modified mode; the host list must still be in the file after this save.
            Assert.True(AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified));

            // A separate manager reads the file from disk, so both values are checked as written,
            // not as held in memory.
            var written = new AriaMxConfigurationManager(m_config);
            Assert.Equal("True", written.GetAppSetting("EnableSignature"));
            Assert.NotEmpty(written.GetAppSetting("DatabaseHosts"));
            // Current is swapped so the new host configuration reads the reloaded file.
            AriaMxConfigurationManager.Current = written;
            Assert.Equal("127.0.0.1\\SQLEXPRESS", Assert.Single(new DatabaseHostConfiguration(new PGPPackage()).DatabaseHosts).Host);
        }
    }
}
