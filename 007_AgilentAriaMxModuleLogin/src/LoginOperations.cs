using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Credential checks and account changes of the compliance mode, done on the primary database.
    /// </summary>
    [Export(typeof(ILoginOperations))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LoginOperations : ILoginOperations
    {
        private readonly IDatabaseStorage m_databaseStorage;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginOperations"/> class.
        /// </summary>
        [ImportingConstructor]
        public LoginOperations(IStorage storage)
        {
            m_databaseStorage = (IDatabaseStorage)storage;
        }

        /// <summary>
        /// Connects to the chosen database, then checks the user's password and whether the user is enabled.
        /// </summary>
        public AuthenticationResult ValidateUserCredentials(string userId, string password, DatabaseHost dbHost, DatabaseInfo dbInfo)
        {
            if (dbHost == null || dbInfo == null || !EstablishConnection(dbHost, dbInfo))
            {
                return AuthenticationResult.DatabaseConnectionFailed;
            }
            UserDetails user = GetUser(userId);
            if (user == null || !ValidatePassword(user, password))
            {
                return AuthenticationResult.Failed;
            }
            return user.IsEnabled ? AuthenticationResult.Success : AuthenticationResult.UserDisabled;
        }

        /// <summary>
        /// Sets a new password for the user.
        /// </summary>
        public bool ChangePassword(string userId, string newPassword)
        {
            return m_databaseStorage.UpdatePassword(userId, newPassword);
        }

        /// <summary>
        /// Reads the user from the primary database; null if there is none of that name.
        /// </summary>
        public UserDetails GetUser(string userName)
        {
            return m_databaseStorage.GetUser(userName) as UserDetails;
        }

        /// <summary>
        /// Checks the clear password against the stored hash of the user.
        /// </summary>
        public bool ValidatePassword(UserDetails userDetails, string clearPassword)
        {
            return m_databaseStorage.ValidatePassword(userDetails, clearPassword);
        }

        /// <summary>
        /// Opens the connection to the primary database of the host.
        /// </summary>
        public bool EstablishConnection(DatabaseHost host, DatabaseInfo info)
        {
            return m_databaseStorage.EstablishPrimaryDatabaseConnection(host.Host, host.Username, host.Password, info.DatabaseName);
        }

        /// <summary>
        /// Disables the user's account.
        /// </summary>
        public void DisableUser(string userName)
        {
            m_databaseStorage.EnableDisableUser(userName, false);
        }
    }
}
