/*
 * Checks the configuration manager over a given config file path: reading, setting and saving
 * appSettings, and how it behaves when the file does not exist. MakeConfig writes a temporary file
 * holding the given appSettings entries and returns its path.
 */
using System.Configuration;
using System.IO;
using Agilent.AriaMx.Configuration;
using Xunit;

namespace Program.Tests
{
    public class ConfigurationTests
    {
        private static string MakeConfig(string appSettings)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            return path;
        }

        [Fact]
        public void AppSettingIsReadSetAndSavedToTheConfigFile()
        {
            string path = MakeConfig("<add key=\"ApplicationVersion\" value=\"AriaMx\" />");
            var manager = new AriaMxConfigurationManager(path);

            Assert.Equal("AriaMx", manager.GetAppSetting("ApplicationVersion"));
            // A key not present in the file reads as null instead of throwing.
            Assert.Null(manager.GetAppSetting("EnableHRMFeature"));

            Assert.True(manager.SetAppSetting("ApplicationVersion", "AriaDx"));
            // Setting a key the file does not have adds it, as the reopened manager shows.
            Assert.True(manager.SetAppSetting("LastSaveFileDirectory", "/tmp/experiments"));
            Assert.True(manager.Save(ConfigurationSaveMode.Modified));

            // A second manager on the same path shows the values reached the file and are not only
            // kept in memory.
            var reopened = new AriaMxConfigurationManager(path);
            Assert.Equal("AriaDx", reopened.GetAppSetting("ApplicationVersion"));
            Assert.Equal("/tmp/experiments", reopened.GetAppSetting("LastSaveFileDirectory"));
        }

        [Fact]
        public void MissingConfigFileGivesNoConfigurationAndRefusesWrites()
        {
            // The random name makes sure no file exists; the manager then holds no configuration,
            // reads null, and reports false for set and save instead of throwing.
            var manager = new AriaMxConfigurationManager(Path.Combine(Path.GetTempPath(), "absent-" + Path.GetRandomFileName() + ".config"));

            Assert.Null(manager.ApplicationConfiguration);
            Assert.Null(manager.GetAppSetting("ApplicationVersion"));
            Assert.False(manager.SetAppSetting("ApplicationVersion", "AriaMx"));
            Assert.False(manager.Save(ConfigurationSaveMode.Modified));
        }
    }
}
