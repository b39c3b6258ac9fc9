using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// View model of the login dialog.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoginViewModel : NotificationObject
    {
        private readonly IAccessControlService m_accessControlService;
        private readonly ILoginOperations m_loginOperations;
        private readonly IEventAggregator m_eventAggregator;
        private readonly IExtendedExperimentService m_experimentService;
        private bool m_accessCleared;
        private DatabaseHost m_selectedHost;
        private string m_errorMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        [ImportingConstructor]
        public LoginViewModel(IAccessControlService accessControlService, ILoginOperations loginOperations, IEventAggregator eventAggregator, IExperimentService experimentService)
        {
            m_accessControlService = accessControlService;
            m_loginOperations = loginOperations;
            m_eventAggregator = eventAggregator;
            m_experimentService = experimentService as IExtendedExperimentService;
        }

        /// <summary>
        /// Gets or sets the name the user logs in with.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets the configured database hosts.
        /// </summary>
        public List<DatabaseHost> DatabaseHosts
        {
            get { return m_accessControlService.DatabaseHosts; }
        }

        /// <summary>
        /// Gets or sets the chosen host; choosing one lists its primary databases.
        /// </summary>
        public DatabaseHost SelectedHost
        {
            get { return m_selectedHost; }
            set
            {
                m_selectedHost = value;
                RaisePropertyChanged(() => SelectedHost);
                RaisePropertyChanged(() => Databases);
            }
        }

        /// <summary>
        /// Gets the primary databases of the chosen host.
        /// </summary>
        public List<DatabaseInfo> Databases
        {
            get { return m_selectedHost == null ? null : m_accessControlService.FetchPrimaryDatabase(m_selectedHost); }
        }

        /// <summary>
        /// Gets or sets the chosen database.
        /// </summary>
        public DatabaseInfo SelectedDatabase { get; set; }

        /// <summary>
        /// Gets the reason the last login attempt failed.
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
        /// Gets a value indicating whether the dialog is shown to unlock the application.
        /// </summary>
        public bool IsLockEnabled
        {
            get { return m_accessControlService.IsLockEnabled; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user was granted access.
        /// </summary>
        public bool AccessCleared
        {
            get { return m_accessCleared; }
            set
            {
                m_accessCleared = value;
                RaisePropertyChanged(() => AccessCleared);
            }
        }

        /// <summary>
        /// Gets or sets the action, set by the view, that shows the change password screen.
        /// </summary>
        public Action<ChangePasswordViewModel> ShowChangePasswordAction { get; set; }

        /// <summary>
        /// Checks the credentials on the chosen database; on success the user becomes the session
        /// user and the login is announced. An expired password is to be changed first.
        /// </summary>
        /// <returns><c>true</c> if the user was granted access.</returns>
        public bool Login(string password)
        {
            AuthenticationResult result = m_loginOperations.ValidateUserCredentials(UserName, password, SelectedHost, SelectedDatabase);
            if (result != AuthenticationResult.Success)
            {
                ShowError(result);
                if (result == AuthenticationResult.PasswordExpired)
                {
                    ChangePassword();
                }
                return false;
            }

            UserDetails user = m_loginOperations.GetUser(UserName);
            m_experimentService.DatabaseInfo = SelectedDatabase;
            m_experimentService.CurrentUserDetails = user;
            m_accessControlService.EnableAdminFeatures = user.Role == Role.Admin;
            AccessCleared = true;
            m_eventAggregator.GetEvent<UserChangedEvent>().Publish(user);
            m_eventAggregator.GetEvent<UserLoginEvent>().Publish(user);
            if (IsLockEnabled)
            {
                m_eventAggregator.GetEvent<UserLockedEvent>().Publish(false);
            }
            return true;
        }

        /// <summary>
        /// Shows the change password screen for the typed user name on the chosen database.
        /// </summary>
        public void ChangePassword()
        {
            ShowChangePasswordAction(new ChangePasswordViewModel(m_loginOperations, SelectedHost, SelectedDatabase) { UserName = UserName });
        }

        /// <summary>
        /// Gives the reason a login or a password check failed.
        /// </summary>
        internal static string GetErrorMessage(AuthenticationResult result, string userName)
        {
            return result == AuthenticationResult.UserDisabled ? string.Format(LocalizationManager.DisabledUser, userName) :
                result == AuthenticationResult.PasswordExpired ? LocalizationManager.PasswordExpired :
                result == AuthenticationResult.DatabaseConnectionFailed ? LocalizationManager.DatabaseConnectionFailed : LocalizationManager.UsernamePasswordIncorrect;
        }

        /// <summary>
        /// Tells the user why the login failed.
        /// </summary>
        private void ShowError(AuthenticationResult result)
        {
            ErrorMessage = GetErrorMessage(result, UserName);
        }
    }
}
