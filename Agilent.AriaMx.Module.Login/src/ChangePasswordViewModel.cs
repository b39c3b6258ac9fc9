using System;
using System.Text.RegularExpressions;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// View model of the change password screen.
    /// </summary>
    public class ChangePasswordViewModel : NotificationObject
    {
        private readonly ILoginOperations m_loginOperations;
        private readonly DatabaseHost m_host;
        private readonly DatabaseInfo m_database;
        private string m_errorMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangePasswordViewModel"/> class for the database the
        /// login dialog has chosen.
        /// </summary>
        public ChangePasswordViewModel(ILoginOperations loginOperations, DatabaseHost host, DatabaseInfo database)
        {
            m_loginOperations = loginOperations;
            m_host = host;
            m_database = database;
        }

        /// <summary>
        /// Gets or sets the action that closes the change password screen.
        /// </summary>
        public Action CloseChangePasswordDialog { get; set; }

        /// <summary>
        /// Gets or sets the name of the user whose password is changed.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets the reason the last change was refused.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_errorMessage; }
            private set
            {
                m_errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Checks the old password (expired or not) on the database, then sets the new one when it is confirmed
        /// and follows the password rule; the screen closes once it is set.
        /// </summary>
        /// <returns><c>true</c> if the password was changed.</returns>
        public bool ChangePassword(string oldPassword, string newPassword, string confirmPassword)
        {
            AuthenticationResult result = m_loginOperations.ValidateUserCredentials(UserName, oldPassword, m_host, m_database);
            if (result != AuthenticationResult.Success && result != AuthenticationResult.PasswordExpired)
            {
                ErrorMessage = LoginViewModel.GetErrorMessage(result, UserName);
            }
            else if (newPassword != confirmPassword)
            {
                ErrorMessage = LocalizationManager.ResetPasswordDontMatch;
            }
            else if (!Regex.IsMatch(newPassword ?? string.Empty, ApplicationConfigurations.PASSWORD_REGEXPRESSION))
            {
                ErrorMessage = LocalizationManager.PasswordRequirement;
            }
            else if (!m_loginOperations.ChangePassword(UserName, newPassword))
            {
                ErrorMessage = LocalizationManager.GetLocalizedString("DatabaseOperationError");
            }
            else
            {
                CloseChangePasswordDialog();
                return true;
            }
            return false;
        }
    }
}
