/*
 * Covers configuration settings, saved user preferences, database host serialization and the
 * grouping of database experiments for the open dialog. Every test points the process-wide
 * configuration manager at its own temporary config file, and Dispose clears it afterwards. The
 * grouping test swaps in a service locator, which returns a remoting proxy as the experiment
 * service. That proxy answers only the signed-in user and returns null for every other call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Jobs of part 025 that load no WPF type. The experiment service (the open experiments and their undo/redo
    /// managers) cannot be made under Mono: its name field reads LocalizationManager, whose class holds WPF elements.
    /// </summary>
    public class InfrastructureTests : IDisposable
    {
        /// <summary>
        /// The random file name keeps tests apart. The appSettings text is inserted as written, so
        /// each test supplies its own add elements.
        /// </summary>
        private static string MakeConfig(string appSettings)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            return path;
        }

        public void Dispose()
        {
            // Cleared so that no later test reads a config file left over from this one.
            AriaMxConfigurationManager.Current = null;
        }

        [Fact]
        public void EditionAndLargeFileLimitAreReadFromTheSettings()
        {
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(MakeConfig(
                "<add key=\"ApplicationVersion\" value=\"AriaDx\" /><add key=\"LargeFileSizeLimit\" value=\"2048\" />"));
            Assert.Equal("AriaDx", ApplicationConfigurations.GetVersion());
            Assert.Equal(2048, ApplicationConfigurations.LARGE_FILE_SIZE_LIMIT);

            // Without the settings: the AriaMx edition and a limit of 1.5 MB.
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(MakeConfig(string.Empty));
            Assert.Equal("AriaMx", ApplicationConfigurations.GetVersion());
            // The default limit is 1572864 bytes, which is 1.5 × 1024 × 1024.
            Assert.Equal(1572864, ApplicationConfigurations.LARGE_FILE_SIZE_LIMIT);
        }

        [Fact]
        public void SavedPreferencesAreReadBackAfterTheConfigIsReopened()
        {
            string path = MakeConfig(string.Empty);
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path);
            var preferences = new UserPreferenceConfiguration();
            Assert.True(preferences.IsExportDecimalPoint);
            // The defaults are read while the file has no appSettings entries: decimal point on
            // and the month-day-year date format.
            Assert.Equal("MM-dd-yyyy", preferences.CustomExperimentProjectNameDateFormat);

            preferences.IsExportDecimalPoint = false;
            preferences.IsCustomExperimentProjectDate = true;
            preferences.CustomExperimentProjectNameDateFormat = "yyyy-MM-dd";
            Assert.True(preferences.Save());

            // A new manager on the same path re-reads the file, so the asserts below see what Save
            // wrote and not cached values.
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path);
            var reread = new UserPreferenceConfiguration();
            Assert.False(reread.IsExportDecimalPoint);
            Assert.True(reread.IsCustomExperimentProjectDate);
            // This flag was never set, so it must come back at its default, false.
            Assert.False(reread.IsCustomExperimentProjectName);
            Assert.Equal("yyyy-MM-dd", reread.CustomExperimentProjectNameDateFormat);
        }

        [Fact]
        public void PreferencesAreNotSavedWithoutAConfigFile()
        {
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(Path.Combine(Path.GetTempPath(), "absent-" + Path.GetRandomFileName() + ".config"));
            // Save reports false for a config path with no file behind it; the test expects no
            // file to be created.
            Assert.False(new UserPreferenceConfiguration().Save());
        }

        [Fact]
        public void DatabaseHostOfTheConfigurationToolIsWrittenAsXml()
        {
            XElement hosts = XElement.Parse(DatabaseHosts.SerializeDatabaseHostConfiguration("10.0.0.5\\SQLEXPRESS", "AriaDb", "sa", "secret"));

            // Single fails unless exactly one host element was written.
            XElement host = hosts.Elements("DatabaseHost").Single();
            Assert.Equal("10.0.0.5\\SQLEXPRESS", (string)host.Attribute("Host"));
            Assert.Equal("sa", (string)host.Attribute("Username"));
            Assert.Equal("secret", (string)host.Attribute("Password"));
            XElement database = host.Elements("Database").Single();
            Assert.Equal("AriaDb", (string)database.Attribute("DatabaseName"));
            // No archive attribute is written when only a working database is given.
            Assert.Null(database.Attribute("IsArchive"));
        }

        /// <summary>
        /// The experiment service as the open dialog reaches it: only the signed-in user is asked for.
        /// </summary>
        private class ExperimentServiceProxy : RealProxy
        {
            private readonly UserDetails m_user;

            public ExperimentServiceProxy(UserDetails user) : base(typeof(IExtendedExperimentService))
            {
                m_user = user;
            }

            /// <summary>
            /// Every call on the proxy comes through here. A method whose return type is
            /// UserDetails gets the configured user and every other method gets null. The
            /// ReturnMessage passes no out arguments.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = ((MethodInfo)call.MethodBase).ReturnType == typeof(UserDetails) ? m_user : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Locator : IServiceLocator
        {
            public object ExperimentService;

            public TService GetInstance<TService>()
            {
                // Every request returns the same object cast to the requested type. Asking for a
                // type the proxy does not implement throws InvalidCastException.
                return (TService)ExperimentService;
            }
        }

        private static ComplianceExperimentInfo Record(string id, string name, string user, int day)
        {
            // The day argument sets each record's order in time within one month.
            return new ComplianceExperimentInfo { ExperimentId = id, ExperimentName = name, DatabaseUserName = user, Date = new DateTime(2015, 3, day) };
        }

        [Fact]
        public void DatabaseExperimentsAreGroupedByOwnerAndFoundByNamePrefix()
        {
            // The user returned by the proxy is the one treated as signed in when records are
            // sorted into owner groups.
            var locator = new Locator { ExperimentService = new ExperimentServiceProxy(new UserDetails(true) { UserName = "anna" }).GetTransparentProxy() };
            ServiceLocator.SetLocatorProvider(() => locator);
            // Alpha has two records with the same id. The older one, day 1, belongs to the other
            // user and the newer one, day 5, to the signed-in user. Beta belongs only to the other
            // user and Gamma only to the signed-in user.
            var records = new ObservableCollection<ComplianceExperimentInfo>
            {
                Record("2", "Beta", "bert", 9),
                Record("1", "Alpha", "bert", 1),
                Record("1", "Alpha", "anna", 5),
                Record("3", "Gamma", "anna", 7),
            };

            List<HierarchicalDataInfo<ExperimentDataInfo>> owners;
            // The returned rows are the visible rows of the grid. The owners tree is passed to
            // SearchExperiment below, which updates those same rows in place.
            ObservableCollection<FlatDataInfo<ExperimentDataInfo>> rows = HierarchicalExperimentDataGridHelper.GetFlatDataInfoList(records, out owners);

            // Alpha was first saved by bert, but a later record of the signed-in user moves it to her group; the node
            // keeps one row per record and the latest record.
            HierarchicalDataInfo<ExperimentDataInfo> mine = owners[0];
            // The second group holds the experiments of all other users.
            HierarchicalDataInfo<ExperimentDataInfo> others = owners[1];
            Assert.Equal("anna", mine.Data.Name);
            Assert.Equal(new[] { "Alpha", "Gamma" }, mine.Children.Select(c => c.Data.Name));
            Assert.Equal(new[] { "Beta" }, others.Children.Select(c => c.Data.Name));
            HierarchicalDataInfo<ExperimentDataInfo> alpha = mine.Children[0];
            Assert.Equal(2, alpha.Children.Count);
            Assert.Equal("anna", alpha.Data.ComplianceExperimentInfo.DatabaseUserName);

            // The signed-in user's group is open, the other users' group closed.
            Assert.Equal(new[] { "anna", "Alpha", "Gamma", "Other Users" }, rows.Select(r => r.Data.Name));

            bool found;
            // "gam" matches Gamma's name although the case differs.
            HierarchicalExperimentDataGridHelper.SearchExperiment(owners, "gam", out found);
            Assert.True(found);
            // The same rows collection now holds only the matching experiment and the group rows
            // around it.
            Assert.Equal(new[] { "anna", "Gamma", "Other Users" }, rows.Select(r => r.Data.Name));

            HierarchicalExperimentDataGridHelper.SearchExperiment(owners, "delta", out found);
            Assert.False(found);
        }
    }
}
