/*
 * Drives the database experiment dialogs (open, export to files, audit trail) through the flat
 * tree rows their view models expose. In that tree a level-2 row is a snapshot and appears once
 * its experiment row is expanded. The three records form two experiments: Alpha, with snapshots 1a
 * and 1b, and Beta, with 2a. Service interfaces are remoting proxies built on RealProxy: StandIn
 * answers by method name or return type, and Sheets keeps the worksheet sent to Excel. The static
 * ServiceLocator is pointed at a Locator holding the experiment service proxy, and the static
 * configuration manager is reset after each test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Module.AuditTrail;
using Agilent.AriaMx.Module.MainMenu;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The database lists of the compliance dialogs (open from the database, export database experiments to files, the
    /// audit trail of the log viewer), driven as their views drive them: the experiment grid's rows expand, select and
    /// check through the row objects they bind.
    /// </summary>
    public class ComplianceDialogsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets fresh records, and the
        /// change one test makes to a record stays within that test.
        /// </summary>
        private readonly ObservableCollection<ComplianceExperimentInfo> m_records;

        public ComplianceDialogsTests()
        {
            // Every view model that resolves a service through the static ServiceLocator gets this
            // one proxy back.
            var locator = new Locator { ExperimentService = new StandIn(typeof(IExtendedExperimentService), name => null).GetTransparentProxy() };
            ServiceLocator.SetLocatorProvider(() => locator);
            m_records = new ObservableCollection<ComplianceExperimentInfo>
            {
                new ComplianceExperimentInfo { ExperimentId = "1", ExperimentDataId = "1a", ExperimentName = "Alpha", DatabaseUserName = "anna", Date = new DateTime(2015, 3, 1) },
                new ComplianceExperimentInfo { ExperimentId = "1", ExperimentDataId = "1b", ExperimentName = "Alpha", DatabaseUserName = "anna", Date = new DateTime(2015, 3, 5) },
                new ComplianceExperimentInfo { ExperimentId = "2", ExperimentDataId = "2a", ExperimentName = "Beta", DatabaseUserName = "bert", Date = new DateTime(2015, 3, 9) },
            };
        }

        public void Dispose()
        {
            // Current is static, so a temporary configuration set by one test would otherwise
            // still be in place for later tests.
            AriaMxConfigurationManager.Current = null;
        }

        [Fact]
        public void OpenFromTheDatabaseTakesTheSelectedSnapshotAndOnlyAnExperimentEnablesOpen()
        {
            var viewModel = new OpenFileViewModel { ExperimentInfoCollection = m_records };
            // The rows are read after the records are assigned, so they reflect the records
            // grouped by owner and experiment.
            ObservableCollection<FlatDataInfo<ExperimentDataInfo>> rows = viewModel.ExperimentCollection;

            // An owner row selects no experiment; an experiment row its latest snapshot.
            viewModel.SelectedFlatDataInfo = rows[0];
            Assert.False(viewModel.IsOpenEnabled);
            viewModel.SelectedFlatDataInfo = rows.Single(r => r.Data.Name == "Alpha");
            Assert.True(viewModel.IsOpenEnabled);
            // The experiment row takes 1b because its date is later than that of 1a.
            Assert.Equal("1b", viewModel.SelectedExperimentInfo.ExperimentDataId);

            // The expander shows the snapshots, and the first one is taken as it is.
            rows.Single(r => r.Data.Name == "Alpha").IsExpanded = true;
            // Expanding Alpha inserts its snapshot rows at level 2; the first of them is 1a, which
            // is taken even though it is not the latest.
            viewModel.SelectedFlatDataInfo = rows.First(r => r.Link.Level == 2);
            Assert.Equal("1a", viewModel.SelectedExperimentInfo.ExperimentDataId);

            // No name contains "gamma", so the not-found message shows; "al" can only match Alpha
            // if case is ignored, and then the message hides.
            viewModel.SearchFiles("gamma");
            Assert.True(viewModel.ShowSearchMessage);
            viewModel.SearchFiles("al");
            Assert.False(viewModel.ShowSearchMessage);
        }

        [Fact]
        public void ExportToFilesNamesEachCheckedSnapshotInTheChosenFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings /></configuration>");
            // Current is set to a manager over an empty appSettings section before the view model
            // is built.
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path);
            bool closed = false;
            var viewModel = new DatabaseFileExportViewModel { ExperimentInfoCollection = m_records, CloseDialog = () => closed = true };

            FlatDataInfo<ExperimentDataInfo> alpha = viewModel.ExperimentCollection.Single(r => r.Data.Name == "Alpha");
            alpha.IsExpanded = true;
            // Only 1b is checked, so after ExperimentSelectionChanged recomputes the states its
            // parent Alpha is partly checked, which reads as null.
            viewModel.ExperimentCollection.Last(r => r.Link.Level == 2).IsChecked = true;
            viewModel.ExperimentSelectionChanged();
            Assert.Null(alpha.IsChecked);
            // A checked snapshot alone does not enable the export; a folder has to be chosen as
            // well.
            Assert.False(viewModel.IsImportEnabled);

            string folder = Path.GetTempPath();
            viewModel.FolderPath = folder;
            Assert.True(viewModel.IsImportEnabled);

            viewModel.ImportCommand.Execute(null);
            Assert.True(closed);
            ComplianceExperimentInfo exported = viewModel.SelectedExperimentInfoCollection.Single();
            Assert.Equal("1b", exported.ExperimentDataId);
            // The file name is the experiment name, an underscore, then the snapshot date as day,
            // month abbreviation and year, two spaces, and the time with underscores between its
            // parts, followed by the experiment extension.
            Assert.Equal(Path.Combine(folder, "Alpha_05 Mar 2015  00_00_00") + StorageData.EXPERIMENT_EXT, exported.FullPath);
        }

        [Fact]
        public void TheAuditTrailShowsTheLogOfTheSelectedExperimentOrOfOneSnapshot()
        {
            var logs = new List<LogResult>
            {
                new LogResult { Username = "anna", Timestamp = new DateTime(2015, 3, 1), Description = "Created" + Environment.NewLine },
                new LogResult { Username = "anna", Timestamp = new DateTime(2015, 3, 5), Description = "Renamed" + Environment.NewLine },
            };
            // Storage answers the experiment list and the audit logs by method name; every other
            // call falls through to StandIn's defaults by return type.
            var storage = (IStorage)new StandIn(typeof(IStorage), name => name == "GetAllExperimentInformationFromDatabase" ? m_records
                : name == "GetExperimentAuditLogs" ? (object)logs : null).GetTransparentProxy();
            // AuditTrailService is built through a non-public constructor with a null first
            // argument and the storage proxy.
            var service = (IAuditTrailService)Activator.CreateInstance(typeof(AuditTrailService), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { null, storage }, null);
            var viewModel = new AuditLogViewModel(service, new EventAggregator(), (IExperimentService)new StandIn(typeof(IExtendedExperimentService), name => null).GetTransparentProxy(), null);

            FlatDataInfo<ExperimentDataInfo> alpha = viewModel.ExperimentInfoCollection.Single(r => r.Data.Name == "Alpha");
            viewModel.SelectedNode = alpha;
            // The descriptions stored end in a NewLine but are compared without it, so the shown
            // entries are trimmed somewhere between the service and the view model.
            Assert.Equal(new[] { "Created", "Renamed" }, viewModel.AuditLog.Select(l => l.Description));
            // Printing is enabled as soon as a node with log entries is selected, even though no
            // Excel object was given.
            Assert.True(viewModel.PrintCommand.CanExecute());

            // The expander shows the snapshots; the second one shows its own entry.
            alpha.IsExpanded = true;
            viewModel.SelectedNode = viewModel.ExperimentInfoCollection.Last(r => r.Link.Level == 2);
            // Storage returns the same two logs for every request, so narrowing the list to one
            // entry for 1b happens in the service or the view model.
            Assert.Equal(new[] { "Renamed" }, viewModel.AuditLog.Select(l => l.Description));
        }

        /// <summary>
        /// A stand-in for interfaces of the program: each call is answered by the method's name, else by its return
        /// type (the signed-in user, the database), else with the type's default.
        /// </summary>
        private class StandIn : RealProxy, IRemotingTypeInfo
        {
            /// <summary>
            /// Called with the method name only; any non-null answer takes priority over the
            /// defaults by return type.
            /// </summary>
            private readonly Func<string, object> m_answer;

            public StandIn(Type type, Func<string, object> answer) : base(type)
            {
                m_answer = answer;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                // CanCastTo decides casts of the transparent proxy, so returning true for any
                // interface lets a proxy built for IExtendedExperimentService be cast to
                // IExperimentService too.
                return fromType.IsInterface;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                // The fallbacks give a signed-in user and a database, so code that asks for them
                // gets an object. Other value types get their default through Activator, because a
                // null return for a value type would fail when unboxed. Void and reference types
                // get null.
                object result = m_answer(call.MethodName) ?? (type == typeof(UserDetails) ? new UserDetails(true) { UserName = "anna" }
                    : type == typeof(DatabaseInfo) ? new DatabaseInfo("host", "AriaDb", false)
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
                // The ReturnMessage carries the result with no out arguments.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Locator : IServiceLocator
        {
            public object ExperimentService;

            public TService GetInstance<TService>()
            {
                // Every requested service type gets the same object, and the cast accepts it as
                // long as TService is an interface.
                return (TService)ExperimentService;
            }
        }

        /// <summary>
        /// The audit trail's Excel export of a snapshot made from no other gives no base experiment date, also after a
        /// snapshot made from another (1b from 1a) was shown.
        /// </summary>
        [Fact]
        public void TheAuditTrailExportOfASnapshotWithoutBaseExperimentGivesNoBaseExperimentDate()
        {
            // 1b now names 1a as its base, so exporting 1b fills the base experiment date with the
            // date of 1a.
            m_records[1].BaseExperimentDataId = "1a";
            var logs = new List<LogResult>
            {
                new LogResult { Username = "anna", Timestamp = new DateTime(2015, 3, 1), Description = "Created" },
                new LogResult { Username = "anna", Timestamp = new DateTime(2015, 3, 5), Description = "Renamed" },
            };
            var storage = (IStorage)new StandIn(typeof(IStorage), name => name == "GetAllExperimentInformationFromDatabase" ? m_records
                : name == "GetExperimentAuditLogs" ? (object)logs : null).GetTransparentProxy();
            var service = (IAuditTrailService)Activator.CreateInstance(typeof(AuditTrailService), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { null, storage }, null);
            // Sheets records the cell array of each SendToWorkSheet call; the last one sent is
            // what the assertions read.
            var excel = new Sheets();
            var viewModel = new AuditLogViewModel(service, new EventAggregator(), (IExperimentService)new StandIn(typeof(IExtendedExperimentService), name => null).GetTransparentProxy(),
                (IExcel)excel.GetTransparentProxy());
            viewModel.ExperimentInfoCollection.Single(r => r.Data.Name == "Alpha").IsExpanded = true;

            viewModel.SelectedNode = viewModel.ExperimentInfoCollection.Last(r => r.Link.Level == 2);
            viewModel.ExportToExcelCommand.Execute();
            // The base date is written as day, month abbreviation and year, two spaces, then the
            // time with colons.
            Assert.Equal("01 Mar 2015  00:00:00", excel.Sent[2, 1]);

            viewModel.SelectedNode = viewModel.ExperimentInfoCollection.First(r => r.Link.Level == 2);
            viewModel.ExportToExcelCommand.Execute();
            // Exporting 1a right after 1b shows that the date shown for 1b's base is not carried
            // over to a snapshot without a base.
            Assert.Null(excel.Sent[2, 1]);
        }

        /// <summary>
        /// Excel in the export's place: keeps the cells of the last worksheet sent.
        /// </summary>
        private class Sheets : RealProxy
        {
            /// <summary>
            /// Sent stays null until SendToWorkSheet is called, and each call replaces it.
            /// </summary>
            public object[,] Sent;

            public Sheets() : base(typeof(IExcel))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "SendToWorkSheet")
                {
                    Sent = ((WorkSheetData)call.Args[0]).Data;
                }
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                // Every call returns the default of its return type, so methods returning a value
                // type do not fail on a null.
                return new ReturnMessage(type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
