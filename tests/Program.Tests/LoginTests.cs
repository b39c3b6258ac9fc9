using System.Linq;
using System.Text.RegularExpressions;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Login;
using Agilent.AriaMx.Storage;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Log in and database connections (part 007). The login and change password screens and the lock need WPF and
    /// compliance mode needs SQL Server, so only the password rule and the host list of the access control run here.
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void PasswordWithoutDigitOrShorterThanSixIsRefused()
        {
            Assert.False(Regex.IsMatch("abcdef", ApplicationConfigurations.PASSWORD_REGEXPRESSION));
            Assert.False(Regex.IsMatch("abc12", ApplicationConfigurations.PASSWORD_REGEXPRESSION));
            Assert.True(Regex.IsMatch("abc123", ApplicationConfigurations.PASSWORD_REGEXPRESSION));
        }

        [Fact]
        public void AccessControlSplitsTheHostDatabasesIntoPrimaryAndArchive()
        {
            var service = new AccessControlService(new DatabaseHostConfiguration(new PGPPackage()), null, null);
            var host = new DatabaseHost("10.0.0.5\\SQLEXPRESS", "sa", "secret");
            host.DatabaseList.Add(new DatabaseInfo(host.Host, "AriaDb", false));
            host.DatabaseList.Add(new DatabaseInfo(host.Host, "AriaArchive", true));
            service.DatabaseHosts.Add(host);

            Assert.Same(host, Assert.Single(service.FetchDatabaseHosts()));
            Assert.Equal(new[] { "AriaDb" }, service.FetchPrimaryDatabase(host).Select(d => d.DatabaseName));
            Assert.Equal(new[] { "AriaArchive" }, service.FetchArchiveDatabase(host).Select(d => d.DatabaseName));
        }
    }
}
