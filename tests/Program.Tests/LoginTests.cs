/*
 * These tests check the password rule, how AccessControlService splits a host's databases into
 * primary and archive, a full LoginViewModel.Login, and the add-database dialog's archive switch.
 * The last two run against StandIn, a RealProxy that answers interface calls by method name. Its
 * property setters and getters share one dictionary, GetUser and ValidatePassword accept a single
 * user and password, and GetSQLServerDatabases reports one primary database and no archive.
 * CanCastTo accepts any interface, so the same class serves as both IStorage and
 * IExperimentService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Threading;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Login;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Log in and database connections (part 007). The login and change password screens and the lock need WPF and
    /// compliance mode needs SQL Server, so the password rule, the host list of the access control and the
    /// login on a stand-in primary database and the add-database dialog on a stand-in server run here.
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void PasswordWithoutDigitOrShorterThanSixIsRefused()
        {
            // Six letters with no digit must be refused.
            Assert.False(Regex.IsMatch("abcdef", ApplicationConfigurations.PASSWORD_REGEXPRESSION));
            // Has digits but only five characters, so it must be refused.
            Assert.False(Regex.IsMatch("abc12", ApplicationConfigurations.PASSWORD_REGEXPRESSION));
            // Six characters including digits is the smallest kind of password the rule should
            // accept.
            Assert.True(Regex.IsMatch("abc123", ApplicationConfigurations.PASSWORD_REGEXPRESSION));
        }

        [Fact]
        public void AccessControlSplitsTheHostDatabasesIntoPrimaryAndArchive()
        {
            // Storage and experiment service are null here; the three fetch calls below are
            // expected to work from the added host alone.
            var service = new AccessControlService(new DatabaseHostConfiguration(new PGPPackage()), null, null, new EventAggregator());
            var host = new DatabaseHost("10.0.0.5\\SQLEXPRESS", "sa", "secret");
            // The third argument is the archive flag: false lands in the primary list, true in the
            // archive list.
            host.DatabaseList.Add(new DatabaseInfo(host.Host, "AriaDb", false));
            host.DatabaseList.Add(new DatabaseInfo(host.Host, "AriaArchive", true));
            service.DatabaseHosts.Add(host);

            // FetchDatabaseHosts must hand back the very instance added, not a copy.
            Assert.Same(host, Assert.Single(service.FetchDatabaseHosts()));
            Assert.Equal(new[] { "AriaDb" }, service.FetchPrimaryDatabase(host).Select(d => d.DatabaseName));
            Assert.Equal(new[] { "AriaArchive" }, service.FetchArchiveDatabase(host).Select(d => d.DatabaseName));
        }

        [Fact]
        public void LoginWithTheRightPasswordMakesTheUserTheSessionUserAndAnnouncesIt()
        {
            var user = new UserDetails("jdoe", "J. Doe", true, Role.Admin, "1.0");
            // The only user and password pair this proxy's GetUser and ValidatePassword accept.
            var storage = (IStorage)new StandIn(user, "pw1234").GetTransparentProxy();
            // Cast to IExperimentService succeeds because CanCastTo accepts any interface; its
            // properties just keep what is set.
            var experimentService = (IExperimentService)new StandIn(null, null).GetTransparentProxy();
            var events = new EventAggregator();
            var access = new AccessControlService(new DatabaseHostConfiguration(new PGPPackage()), storage, experimentService, events);
            var host = new DatabaseHost("10.0.0.5\\SQLEXPRESS", "sa", "secret");
            var database = new DatabaseInfo(host.Host, "AriaDb", false);
            UserDetails announced = null;
            events.GetEvent<UserLoginEvent>().Subscribe(n => announced = n);
            var viewModel = new LoginViewModel(access, new LoginOperations(storage), events, experimentService) { UserName = "jdoe", SelectedHost = host, SelectedDatabase = database };

            // Login takes the password directly; the proxy's ValidatePassword compares it with the
            // stored one.
            Assert.True(viewModel.Login("pw1234"));
            Assert.True(viewModel.AccessCleared);
            Assert.Same(user, announced);
            Assert.Same(user, access.CurrentUserDetails);
            Assert.Same(database, access.DatabaseInfo);
            // Expected because the user was made with Role.Admin.
            Assert.True(access.EnableAdminFeatures);
        }

        [Fact]
        public void SwitchingTheNewDatabaseToArchiveOnAServerWithNoArchiveLeavesNothingToAdd()
        {
            var storage = (IStorage)new StandIn(null, null).GetTransparentProxy();
            var viewModel = new AddDatabaseViewModel(new DatabaseHostConfiguration(new PGPPackage()), storage, null) { SelectedSQLServerText = "10.0.0.5\\SQLEXPRESS", Password = "secret" };
            // The connect command finishes on another thread, so the test spins up to 10 seconds
            // until the proxy's primary list has filled SelectedDatabase.
            viewModel.ConnectDatabaseCommand.Execute();
            Assert.True(SpinWait.SpinUntil(() => viewModel.SelectedDatabase == "AriaDb", 10000));

            // The proxy answers an archive request with an empty list, so there is no database
            // left to add.
            viewModel.DatabaseType = DatabaseType.Archive;

            Assert.False(viewModel.AddDatabaseCommand.CanExecute());
        }

        /// <summary>
        /// The primary database and the experiment service as the login reaches them: every connection opens, one
        /// user with one password; properties keep what is set.
        /// </summary>
        private class StandIn : RealProxy, IRemotingTypeInfo
        {
            /// <summary>
            /// Keyed by property name without the accessor prefix, so a set and a later get of the
            /// same property meet here.
            /// </summary>
            private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
            private readonly UserDetails m_user;
            private readonly string m_password;

            /// <summary>
            /// IStorage is only the declared type; casts to other interfaces go through CanCastTo.
            /// </summary>
            public StandIn(UserDetails user, string password) : base(typeof(IStorage))
            {
                m_user = user;
                m_password = password;
            }

            /// <summary>
            /// Required by IRemotingTypeInfo; nothing here reads it.
            /// </summary>
            public string TypeName { get; set; }

            /// <summary>
            /// Returning true for every interface is what lets one proxy class be cast to both
            /// IStorage and IExperimentService.
            /// </summary>
            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInterface;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                string name = call.MethodName;
                object[] args = call.Args;
                object result = null;
                // args[0] is the requested DatabaseType and args[4] the out list, which reaches
                // the caller through the ReturnMessage below.
                if (name == "GetSQLServerDatabases")
                {
                    // The server holds one primary database and no archive.
                    args[4] = (DatabaseType)args[0] == DatabaseType.Primary ? new List<string> { "AriaDb" } : new List<string>();
                    result = true;
                }
                else if (name.StartsWith("set_"))
                {
                    // For example set_UserName stores its value under "UserName".
                    m_values[name.Substring(4)] = call.Args[0];
                }
                else if (name.StartsWith("get_"))
                {
                    // A property never set reads as null.
                    m_values.TryGetValue(name.Substring(4), out result);
                }
                else
                {
                    // GetUser answers only for the stored user's name; ValidatePassword is true
                    // only for that same instance with the stored password; the connection always
                    // opens; every other method returns null.
                    result = name == "GetUser" ? (call.Args[0] as string == m_user.UserName ? m_user : null)
                        : name == "ValidatePassword" ? (call.Args[0] == m_user && call.Args[1] as string == m_password)
                        : name == "EstablishPrimaryDatabaseConnection" ? true : null;
                }
                // Passing args back as the out arguments is what carries the args[4] list to the
                // caller.
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
        }
    }
}
