using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Qualification tests (part 038). Running a test protocol, its status, messages and report go through
    /// LocalizationManager, TestDetails (WPF colours) and the dialog, which need WPF. What runs here is the
    /// gate of the installation qualification: the signed definition of the installed files is evaluated
    /// against the key the module carries, so a definition that was changed after signing is refused.
    /// </summary>
    public class QualificationTests
    {
        [Fact]
        public void SignedInstallationDefinitionIsAcceptedAndAChangedCopyIsRefused()
        {
            Type test = Type.GetType("Agilent.AriaMx.Module.Qualification.SoftwareInstallationQualificationTest, Agilent.AriaMx.Module.Qualification", true);
            MethodInfo verify = test.GetMethod("VerifyXML");
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, (string)test.GetField("INPUT_FILENAME").GetValue(null));
            string changed = Path.Combine(Path.GetTempPath(), "ChangedInstallationDefinition.xml");
            File.WriteAllText(changed, File.ReadAllText(shipped, Encoding.Unicode).Replace("Agilent.AriaMx.exe\"", "Other.exe\""), Encoding.Unicode);

            Assert.True((bool)verify.Invoke(null, new object[] { shipped }));
            Assert.False((bool)verify.Invoke(null, new object[] { changed }));
        }
    }
}
