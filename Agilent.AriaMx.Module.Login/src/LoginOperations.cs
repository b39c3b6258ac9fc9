using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Configuration;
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
        /// Wrong passwords given in a row per user name since the program started.
        /// </summary>
        private readonly Dictionary<string, int> m_failedAttempts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginOperations"/> class.
        /// </summary>
        [ImportingConstructor]
        public LoginOperations(IStorage storage)
        {
            m_databaseStorage = storage;
        }

        /// <summary>
        /// Connects to the chosen database, then checks the user's password, whether the user is enabled and,
        /// with EnablePromptPasswordChange on, whether the password is older than PasswordChangeDays. With
        /// EnableUserAttempts on, the user is disabled at the DisableUserAttempts-th wrong password in a row.
        /// </summary>
        public AuthenticationResult ValidateUserCredentials(string userId, string password, DatabaseHost dbHost, DatabaseInfo dbInfo)
        {
            if (dbHost == null || dbInfo == null || !EstablishConnection(dbHost, dbInfo))
            {
                return AuthenticationResult.DatabaseConnectionFailed;
            }
            UserDetails user = GetUser(userId);
            if (user == null)
            {
                return AuthenticationResult.Failed;
            }
            if (!ValidatePassword(user, password))
            {
                return CountFailedAttempt(user.UserName) ? AuthenticationResult.UserDisabled : AuthenticationResult.Failed;
            }
            m_failedAttempts.Remove(user.UserName);
            return !user.IsEnabled ? AuthenticationResult.UserDisabled
                : IsPasswordExpired(user) ? AuthenticationResult.PasswordExpired : AuthenticationResult.Success;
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
            try
            {
                return m_databaseStorage.EstablishPrimaryDatabaseConnection(host.Host, host.Username, host.Password, info.DatabaseName);
            }
            catch (Exception)
            {
                // The storage has logged it: an unreachable server or a refused login is a failed connection.
                return false;
            }
        }

        /// <summary>
        /// Disables the user's account.
        /// </summary>
        public void DisableUser(string userName)
        {
            m_databaseStorage.EnableDisableUser(userName, false);
        }

        /// <summary>
        /// With EnablePromptPasswordChange on, a password set PasswordChangeDays days ago or earlier has expired;
        /// 0 days (or none) lets no password expire, as 0 minutes turns the auto-lockout off.
        /// </summary>
        private static bool IsPasswordExpired(UserDetails user)
        {
            bool prompt;
            int days;
            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting(ApplicationConfigurations.APPKEY_ENABLE_PASSWORD_CHANGE), out prompt);
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting(ApplicationConfigurations.APPKEY_PASSWORD_CHANGE_DAYS), out days);
            return prompt && days > 0 && user.PasswordSetDate.AddDays(days) <= DateTime.Now;
        }

        /// <summary>
        /// Counts a wrong password of the user; disables the user when the count reaches the limit of the settings.
        /// </summary>
        /// <returns><c>true</c> if the user was disabled.</returns>
        private bool CountFailedAttempt(string userName)
        {
            bool enabled;
            int limit;
            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting(ApplicationConfigurations.APPKEY_ENABLE_USER_ATTEMPTS), out enabled);
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting(ApplicationConfigurations.APPKEY_DISABLE_USER_ATTEMPTS), out limit);
            int count;
            m_failedAttempts.TryGetValue(userName, out count);
            m_failedAttempts[userName] = ++count;
            if (!enabled || limit <= 0 || count < limit)
            {
                return false;
            }
            m_failedAttempts.Remove(userName);
            DisableUser(userName);
            return true;
        }
    }
}
