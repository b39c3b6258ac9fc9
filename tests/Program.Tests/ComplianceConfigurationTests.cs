/*
 * Runs the installer's configuration entry point with installer-style switches, then applies the
 * parsed values to a temporary config file and reads them back. The database hosts setting is
 * checked by decrypting it with PGPPackage. UpdateConfigurationFile applies what Main parsed, so
 * Main has to run first. A second test passes a server switch with no value and finds a
 * NullReferenceException appended to the installer error log in the temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Agilent.AriaMx.ComplianceConfiguration;
using Agilent.AriaMx.Storage;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Job 42: the installer's configuration tool (part 044). Main writes only to the fixed
    /// %ProgramData%\Agilent\Agilent Aria\Agilent.AriaMx.exe.Config (no argument or setting moves it), so the
    /// tests run Main with the installer's arguments and hand a made .config to the update method Main calls.
    /// </summary>
    public class ComplianceConfigurationTests
    {
        [Fact]
        public void InstallerArgumentsUpdateTheExistingKeysOfAConfig()
        {
            // A folder with a unique name per run keeps repeated runs from sharing the file; it is
            // only deleted if every assertion before the delete passes.
            string dir = Path.Combine(Path.GetTempPath(), "cc044_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string config = Path.Combine(dir, "Agilent.AriaMx.exe.Config");
            // Every key starts with the value x, so each asserted value shows the update overwrote
            // it, and the count of four shows no key was added.
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new[] { "DatabaseHosts", "EnableComplianceMode", "EnableHRMFeature", "ApplicationVersion" }
                    .Select(k => new XElement("add", new XAttribute("key", k), new XAttribute("value", "x")))))).Save(config);

            // The password uses the colon form while the other switches take the next argument as
            // their value; the hosts XML checked below shows both forms are read.
            MainProgram.Main(new[] { "/s", "127.0.0.1", "/u", "sa", "/p:pw1", "/d", "AriaDb", "/compliance", "True", "/isenablehrm", "false", "/applicationmode", "AriaDx" });
            MainProgram.UpdateConfigurationFile(config);

            var values = XDocument.Load(config).Descendants("add").ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            Assert.Equal(4, values.Count);
            Assert.Equal("True", values["EnableComplianceMode"]);
            Assert.Equal("false", values["EnableHRMFeature"]);
            Assert.Equal("AriaDx", values["ApplicationVersion"]);
            // DatabaseHosts holds base64 text of encrypted bytes; Decrypt takes both streams by
            // ref, so the locals are typed as Stream.
            Stream input = new MemoryStream(Convert.FromBase64String(values["DatabaseHosts"]));
            Stream output = new MemoryStream();
            new PGPPackage().Decrypt(ref input, ref output);
            string hosts = Encoding.UTF8.GetString(((MemoryStream)output).ToArray());
            Assert.Contains("Username=\"sa\" Password=\"pw1\"><Database DatabaseName=\"AriaDb\"", hosts);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ServerSwitchWithoutValueIsLoggedToTheInstallerErrorLog()
        {
            string log = Path.Combine(Path.GetTempPath(), "AriaMxInstallerError.log");
            // The log may already hold entries from earlier runs, so only the text after its
            // previous length is searched.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;

            // The server switch is directly followed by another switch, so it has no value; the
            // test expects Main to log the exception rather than let it escape.
            MainProgram.Main(new[] { "/s", "/u", "sa", "/p", "pw", "/d", "AriaDb" });

            string text = File.ReadAllText(log);
            Assert.Contains("Type: System.NullReferenceException", text.Substring((int)before));
        }
    }
}
