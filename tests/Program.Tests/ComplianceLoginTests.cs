/*
 * Checks the compliance-mode login rules on LoginOperations and on the change-password, lock and
 * remove-database view models, with storage and services replaced by remoting proxies.
 * MakeOperations writes a temporary config with the appSettings under test and makes it the
 * current configuration. It also builds a storage proxy that records every call in m_calls, so
 * tests can assert which calls happened and with which arguments. That storage returns one enabled
 * user whose password was set 100 days ago and accepts a single password. Each test decides
 * through a delegate whether connecting succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Login;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Compliance-mode rules of part 007 on the storage interfaces (SQL Server is not here): a refused connection,
    /// an expired password, wrong passwords in a row, the lock and the removal of a database host. The messages
    /// shown for a refused login come from LocalizationManager, which needs WPF, so the results are checked.
    /// </summary>
    public class ComplianceLoginTests : IDisposable
    {
        /// <summary>
        /// Each entry is the method name followed by its arguments, all separated by spaces.
        /// </summary>
        private readonly List<string> m_calls = new List<string>();
        /// <summary>
        /// A password date 100 days in the past is beyond a 90-day change period but counts as
        /// current when no period applies.
        /// </summary>
        private readonly UserDetails m_user = new UserDetails("jdoe", "J. Doe", DateTime.Now.AddDays(-100), "1.0") { IsEnabled = true, Role = Role.User };
        private readonly DatabaseHost m_host = new DatabaseHost("10.0.0.5\\SQLEXPRESS", "sa", "secret");
        private readonly DatabaseInfo m_database = new DatabaseInfo("10.0.0.5\\SQLEXPRESS", "AriaDb", false);
        /// <summary>
        /// MakeOperations sets this so that the lock test can hand the same storage to
        /// AccessControlService.
        /// </summary>
        private IStorage m_storage;

        public void Dispose()
        {
            AriaMxConfigurationManager.Current = null;
        }

        /// <summary>
        /// The login's checks on a primary database where connecting does what the answer says and the user jdoe
        /// has the password pw1234; the settings are the appSettings given.
        /// </summary>
        private LoginOperations MakeOperations(string appSettings, Func<object> connect)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            // Current is static; Dispose sets it back to null after each test.
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path);
            m_storage = StandIn.Make<IStorage>((name, args) =>
            {
                m_calls.Add(name + " " + string.Join(" ", args));
                // connect runs inside the proxy, so an exception it throws is returned by
                // StandIn.Invoke as the exception of EstablishPrimaryDatabaseConnection.
                return name == "EstablishPrimaryDatabaseConnection" ? connect()
                    : name == "GetUser" ? m_user
                    : name == "ValidatePassword" ? (args[1] as string == "pw1234")
                    : name == "UpdatePassword" ? true : null;
            });
            return new LoginOperations(m_storage);
        }

        private AuthenticationResult Login(LoginOperations operations, string password)
        {
            return operations.ValidateUserCredentials("jdoe", password, m_host, m_database);
        }

        [Fact]
        public void AServerThatRefusesTheConnectionIsReportedAsAFailedConnection()
        {
            LoginOperations operations = MakeOperations(string.Empty, () => { throw new InvalidOperationException("A network-related error occurred."); });

            Assert.Equal(AuthenticationResult.DatabaseConnectionFailed, Login(operations, "pw1234"));
            // The missing GetUser call shows that a failed connection ends the login before the
            // user is looked up.
            Assert.DoesNotContain(m_calls, n => n.StartsWith("GetUser"));
        }

        [Fact]
        public void AnExpiredPasswordIsAskedToChangeAndTheNewOneIsStored()
        {
            LoginOperations operations = MakeOperations("<add key=\"EnablePromptPasswordChange\" value=\"True\" /><add key=\"PasswordChangeDays\" value=\"90\" />", () => true);
            bool closed = false;
            var change = new ChangePasswordViewModel(operations, m_host, m_database) { UserName = "jdoe", CloseChangePasswordDialog = () => closed = true };

            // The password is 100 days old against a change period of 90 days, so the right
            // password still yields PasswordExpired.
            Assert.Equal(AuthenticationResult.PasswordExpired, Login(operations, "pw1234"));
            // The old password, the new one and its confirmation are passed; success is stored
            // through UpdatePassword with the new password and closes the dialog.
            Assert.True(change.ChangePassword("pw1234", "secret42", "secret42"));
            Assert.Contains("UpdatePassword jdoe secret42", m_calls);
            Assert.True(closed);
        }

        [Fact]
        public void APasswordChangePromptOfZeroDaysLetsTheUserIn()
        {
            // As the general settings save the prompt ticked with no days typed: no password expires.
            LoginOperations operations = MakeOperations("<add key=\"EnablePromptPasswordChange\" value=\"True\" /><add key=\"PasswordChangeDays\" value=\"0\" />", () => true);

            // A period of zero days is read as no limit, so even a 100-day-old password logs in.
            Assert.Equal(AuthenticationResult.Success, Login(operations, "pw1234"));
        }

        [Fact]
        public void TheThirdWrongPasswordInARowDisablesTheUserAndARightOneStartsTheCountAgain()
        {
            LoginOperations operations = MakeOperations("<add key=\"EnableUserAttempts\" value=\"True\" /><add key=\"DisableUserAttempts\" value=\"3\" />", () => true);

            Assert.Equal(AuthenticationResult.Failed, Login(operations, "wrong"));
            Assert.Equal(AuthenticationResult.Failed, Login(operations, "wrong"));
            // The right password after two wrong ones succeeds and starts the count of wrong
            // attempts again from zero.
            Assert.Equal(AuthenticationResult.Success, Login(operations, "pw1234"));
            Assert.Equal(AuthenticationResult.Failed, Login(operations, "wrong"));
            Assert.Equal(AuthenticationResult.Failed, Login(operations, "wrong"));
            // Two wrong passwords since the reset stay below the limit of three, so no user has
            // been disabled yet.
            Assert.DoesNotContain(m_calls, n => n.StartsWith("EnableDisableUser"));

            // The third wrong password in a row returns UserDisabled and calls EnableDisableUser
            // with False.
            Assert.Equal(AuthenticationResult.UserDisabled, Login(operations, "wrong"));
            Assert.Contains("EnableDisableUser jdoe False", m_calls);
        }

        [Fact]
        public void LockIsAnnouncedAndTheNextLoginUnlocks()
        {
            LoginOperations operations = MakeOperations(string.Empty, () => true);
            var events = new EventAggregator();
            // A null answer makes every call that is not a stored property return null.
            var experimentService = StandIn.Make<IExperimentService>(null);
            // AccessControlService and LoginViewModel share one EventAggregator, so the lock they
            // announce reaches the subscriber below.
            var access = new AccessControlService(new DatabaseHostConfiguration(new PGPPackage()), m_storage, experimentService, events);
            var login = new LoginViewModel(access, operations, events, experimentService) { UserName = "jdoe", SelectedHost = m_host, SelectedDatabase = m_database };
            var announced = new List<bool>();
            // announced keeps the payload of each UserLockedEvent in order: true when the
            // application locks, false when it unlocks.
            events.GetEvent<UserLockedEvent>().Subscribe(announced.Add);

            access.LockApplication();
            Assert.True(login.IsLockEnabled);

            // A successful login returns true and clears the lock, which shows up as a second
            // event carrying false.
            Assert.True(login.Login("pw1234"));
            Assert.False(login.IsLockEnabled);
            Assert.Equal(new[] { true, false }, announced);
        }

        [Fact]
        public void RemovingTheLastDatabaseOfAHostTakesTheHostOutOfTheSavedConfiguration()
        {
            var other = new DatabaseHost("10.0.0.6", "sa", "secret");
            // m_host now holds only this archive database, so it is the single database listed for
            // DatabaseType.Archive.
            m_host.DatabaseList.Add(new DatabaseInfo(m_host.Host, "AriaArchive", true));
            other.DatabaseList.Add(new DatabaseInfo(other.Host, "OtherDb", false));
            var hosts = new List<DatabaseHost> { m_host, other };
            string saved = null;
            var access = StandIn.Make<IAccessControlService>((name, args) =>
            {
                if (name != "SaveDatabaseHostConfiguration")
                {
                    // The getter returns the live list, so the removal made through the service
                    // shows up in hosts.
                    return name == "get_DatabaseHosts" ? hosts : null;
                }
                // saved captures the databases left at the moment of saving, each DatabaseDetails
                // giving the host, a backslash and the database name.
                saved = string.Join(" ", hosts.SelectMany(n => n.DatabaseList).Select(n => n.DatabaseDetails));
                return true;
            });
            bool closed = false;
            var remove = new RemoveDatabaseViewModel(access) { CloseDialogAction = () => closed = true };

            remove.DatabaseType = DatabaseType.Archive;
            remove.SelectedDatabase = Assert.Single(remove.AttachedDatabases);
            remove.RemoveDatabaseCommand.Execute();

            // Removing the only database of m_host takes the host itself out of the list, leaving
            // just the other host.
            Assert.Equal(new[] { other }, hosts);
            Assert.Equal("10.0.0.6\\OtherDb", saved);
            Assert.True(closed);
        }

        /// <summary>
        /// A stand-in for an interface of the program: properties keep what is set, other calls go to the answer.
        /// </summary>
        private class StandIn : RealProxy, IRemotingTypeInfo
        {
            /// <summary>
            /// Property values are keyed by the property name without its get_ or set_ prefix.
            /// </summary>
            private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
            private readonly Func<string, object[], object> m_answer;

            private StandIn(Type type, Func<string, object[], object> answer) : base(type)
            {
                m_answer = answer;
            }

            public string TypeName { get; set; }

            public static T Make<T>(Func<string, object[], object> answer)
            {
                return (T)new StandIn(typeof(T), answer).GetTransparentProxy();
            }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInterface;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                try
                {
                    string name = call.MethodName;
                    // A setter stores its value; a getter returns the stored value if one was set
                    // and otherwise goes to the answer, as every other call does.
                    if (name.StartsWith("set_"))
                    {
                        m_values[name.Substring(4)] = call.Args[0];
                    }
                    else if (!(name.StartsWith("get_") && m_values.TryGetValue(name.Substring(4), out result)) && m_answer != null)
                    {
                        result = m_answer(name, call.Args);
                    }
                }
                catch (Exception e)
                {
                    // An exception thrown by the answer is returned as the call's exception, so
                    // the caller sees it thrown from the interface method.
                    return new ReturnMessage(e, call);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
