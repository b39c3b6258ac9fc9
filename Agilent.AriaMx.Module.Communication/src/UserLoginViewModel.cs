/*
 * Drives the login dialog for an instrument: Initialize picks the socket service, fetches the user
 * names the instrument offers and sets the prompt text, and LoginCommand then validates the entry
 * and verifies it. For the monitor login modes the list is narrowed around the user the instrument
 * reports as primed. An instrument named Simulator is served from three built-in accounts without
 * any socket call. The view is reached only through the ShowMessageBox and CloseUserLogin
 * callbacks, which are invoked without null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using System.Linq.Expressions;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;


namespace Agilent.AriaMx.Module.Communication
{
    public class UserLoginViewModel : NotificationObject, ICleanable
    {
        /// <summary>
        /// Set by the view; used to report failures while fetching the user list or the primed
        /// user.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBox { get; set; }

        /// <summary>
        /// Set by the view and called only after a successful login; its return value is ignored.
        /// </summary>
        public Func<string> CloseUserLogin { get; set; }

        private LoginMode m_userLoginMode = LoginMode.None;

        private string m_instrumentIPAddress;
        private string m_instrumentName;

        private bool m_isEnablePassword = false;
        private string m_loginDisplay;
        private string m_selectedUserName;
        /// <summary>
        /// Overwritten by GetInstrumentPrimedUserInfo in FilterUserList; its name fills the monitor
        /// login prompt.
        /// </summary>
        private UserInfo m_primedUserInfo = new UserInfo();
        private string m_password;
        private string m_errorMessage;
        /// <summary>
        /// Guest needs no password and is appended to every fetched list; comparisons against its
        /// name decide whether the password box is enabled.
        /// </summary>
        private UserInfo m_guestUserInfo;
        private UserInfo m_userUserInfo;
        private UserInfo m_adminUserInfo;

        private List<string> m_userNameList;
        public ICommand LoginCommand { get; private set; }

        private bool m_isEnableLogin = false;

        /// <summary>
        /// Chosen in Initialize: the selected plate-run experiment's connector, or the shared
        /// instrument socket.
        /// </summary>
        private ISocketService m_instrumentSocketService;

        public UserLoginViewModel()
        {
            m_password = string.Empty;
            m_guestUserInfo = new UserInfo()
            {
                UserName = "Guest",
                UserLevel = InstrumentUserLevel.Guest
            };

            m_userNameList = new List<string>();
            IsEnableLogin = true;
            InitializeCommands();
        }

        public string LoginDisplay
        {
            get { return m_loginDisplay; }
            set
            {
                if (m_loginDisplay == value)
                {
                    return;
                }
                m_loginDisplay = value;
                RaisePropertyChanged(() => LoginDisplay);
            }
        }

        public List<string> UserNameList
        {
            get { return m_userNameList; }
            set
            {
                if (m_userNameList == value)
                {
                    return;
                }
                m_userNameList = value;
                // Assigning a non-empty list selects its first name, which through
                // SelectedUserName also clears the password; an empty list keeps the old
                // selection.
                if (m_userNameList.Count > 0)
                {
                    SelectedUserName = m_userNameList[0];
                }
                RaisePropertyChanged(() => UserNameList);
            }
        }

        public string SelectedUserName
        {
            get { return m_selectedUserName; }
            set
            {
                if (m_selectedUserName == value)
                {
                    return;
                }
                m_selectedUserName = value;
                // Any name other than Guest enables the password box, and every change of user
                // clears the password.
                IsEnablePassword = m_selectedUserName != m_guestUserInfo.UserName ? true : false;
                Password = string.Empty;
                RaisePropertyChanged(() => SelectedUserName);
            }
        }

        public string Password
        {
            get { return m_password; }
            set
            {
                if (m_password == value)
                {
                    return;
                }
                m_password = value;
                // Stored trimmed, so surrounding spaces never reach validation or the instrument;
                // the notification reports the trimmed value.
                m_password = m_password.Trim();
                RaisePropertyChanged(() => Password);
            }
        }

        public bool IsEnablePassword
        {
            get { return m_isEnablePassword; }
            set
            {
                if (m_isEnablePassword == value)
                {
                    return;
                }
                m_isEnablePassword = value;
                RaisePropertyChanged(() => IsEnablePassword);
            }
        }

        public bool IsEnableLogin
        {
            get { return m_isEnableLogin; }
            set
            {
                if (m_isEnableLogin == value)
                {
                    return;
                }
                m_isEnableLogin = value;
                RaisePropertyChanged(() => IsEnableLogin);
            }
        }

        public string ErrorMessage
        {
            get { return m_errorMessage; }
            set
            {
                if (m_errorMessage == value)
                {
                    return;
                }
                m_errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Returns false only when PopulateInstrumentUserList fails, which has already shown an
        /// error box.
        /// </summary>
        public bool Initialize(string instrumentName, string instrumentIPAddress, LoginMode userLoginMode, bool isLoggedInUserInfoChanged)
        {
            // Written to the field directly, so no change notification fires for the cleared
            // error.
            m_errorMessage = string.Empty;
            m_instrumentName = instrumentName;
            m_instrumentIPAddress = instrumentIPAddress;
            m_userLoginMode = userLoginMode;

            var experimentsContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
            var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            var selectedExperimentKey = experimentService.SelectedExperimentKey;
            // The experiment's own connector is used only for a created experiment that does not
            // support MEA; e.g. an uncreated or MEA experiment falls back to the shared socket.
            if (experimentService.IsExperimentCreated.ContainsKey(selectedExperimentKey) &&
                experimentService.IsExperimentCreated[selectedExperimentKey] &&
                !experimentService.IsSelectedExperimentSupportMEA)
            {
                var multiPlateVm = experimentsContainer.GetExperiment(selectedExperimentKey) as MultiPlateRunScreenSetModel;
                // Takes the connector of the first plate-run model in the multi-plate set.
                m_instrumentSocketService = multiPlateVm[0].InstrumentConnector;
            }
            else
            {
                m_instrumentSocketService = InstrumentSocket.GetInstrumentSocket();
            }

            if (!PopulateInstrumentUserList())
            {
                return false;
            }

            // A changed logged-in user takes precedence over the mode; the monitor modes name the
            // primed user in the prompt, which FilterUserList filled during the list fetch.
            if (isLoggedInUserInfoChanged)
            {
                LoginDisplay = LocalizationManager.GetLocalizedString("UserInfoChange_ReLogin");
            }
            else if (m_userLoginMode == LoginMode.McpRunningLogin || m_userLoginMode == LoginMode.McpStartupLogin || m_userLoginMode == LoginMode.McpRestartLogin)
            {
                LoginDisplay = string.Format(LocalizationManager.GetLocalizedString("MonitorRunLogIn"), m_instrumentName, m_primedUserInfo.UserName, m_primedUserInfo.UserName);
            }
            else
            {
                LoginDisplay = string.Format(LocalizationManager.GetLocalizedString("EnterUserNameAndPassword"), instrumentName);

            }

            return true;
        }

        /// <summary>
        /// Run by LoginCommand: clears the previous error, rejects a missing password, and on a
        /// failed verification clears the password so it must be retyped; success closes the
        /// dialog.
        /// </summary>
        public void Login()
        {
            ErrorMessage = string.Empty;

            if (!ValidateUserNameAndPassword())
            {
                return;
            }

            if (VerifyLogin())
            {
                CloseUserLogin();
            }
            else
            {
                Password = string.Empty;
            }
        }

        private bool PopulateInstrumentUserList()
        {
            List<UserInfo> availableUserList = new List<UserInfo>();
            // The Simulator path rebuilds the three fixed accounts in the order User, Admin,
            // Guest, so User is preselected.
            if (m_instrumentName.Equals("Simulator"))
            {
                List<string> userList = new List<string>();
                m_userUserInfo = new UserInfo()
                {
                    UserName = "User",
                    UserLevel = InstrumentUserLevel.User
                };
                m_adminUserInfo = new UserInfo()
                {
                    UserName = "Admin",
                    UserLevel = InstrumentUserLevel.Administrator
                };
                m_guestUserInfo = new UserInfo()
                {
                    UserName = "Guest",                    
                    UserLevel = InstrumentUserLevel.Guest

                };
                userList.Add(m_userUserInfo.UserName);
                userList.Add(m_adminUserInfo.UserName);
                userList.Add(m_guestUserInfo.UserName);
                UserNameList = userList;
                return true;
            }
            //Request UserList from the instrument
            var userListState = m_instrumentSocketService.RequestInstrumentUserList(m_instrumentIPAddress, out availableUserList);
            // Any state other than Yes counts as a failure: the error box is shown and false
            // propagates to Initialize.
            if (userListState != InstrumentState.Yes)
            {
                availableUserList.Clear();
                ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FailedToRetrieveUserList"),
                    m_instrumentName), LocalizationManager.GetLocalizedString("Login"),
                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                return false;
            }
            // Guest is appended after the instrument's users in every login mode.
            availableUserList.Add(m_guestUserInfo);

            // Monitor login modes build their list through FilterUserList; other modes show every
            // name in the instrument's order.
            if (m_userLoginMode == LoginMode.McpRunningLogin || m_userLoginMode == LoginMode.McpStartupLogin
                || m_userLoginMode == LoginMode.McpRestartLogin)
            {
                if (FilterUserList(availableUserList))
                {
                    return true;
                }
                return false;
            }
            else
            {
                List<string> userNameList = new List<string>();
                foreach (UserInfo user in availableUserList)
                {
                    userNameList.Add(user.UserName);
                }
                UserNameList = userNameList;
            }

            return true;
        }

        private void InitializeCommands()
        {
            LoginCommand = new RelayCommand(
                n => { Login(); },
                n => IsEnableLogin);
        }

        /// <summary>
        /// Fetches the primed user into m_primedUserInfo and sets UserNameList from it; returns
        /// false, after an error box, when the fetch reports Error or an empty name.
        /// </summary>
        private bool FilterUserList(List<UserInfo> availableUserList)
        {
            List<UserInfo> filteredUserList = new List<UserInfo>();

            //Get the Primed User Info
            var primedUserInfoState = m_instrumentSocketService.GetInstrumentPrimedUserInfo(m_instrumentIPAddress,
                out m_primedUserInfo);
    
            if (primedUserInfoState == InstrumentState.Error  || m_primedUserInfo.UserName == string.Empty)
            {
                string primedUserInfoMessage = string.Format(
           LocalizationManager.GetLocalizedString("FailedToRetrievePrimedUserInfo"),
           m_instrumentName);
                ShowMessageBox(primedUserInfoMessage, LocalizationManager.GetLocalizedString("Login"),
                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                return false;
            }
            //Filter the UserList per User Level
            if (m_primedUserInfo.UserLevel == InstrumentUserLevel.Guest) //For Guest, all users will be shown in the combo box
            {                
                filteredUserList = availableUserList;
            }
            else if (m_primedUserInfo.UserLevel == InstrumentUserLevel.User || m_primedUserInfo.UserLevel ==  InstrumentUserLevel.Administrator)
            {
                //The primed User and the Level1 users are shown in the combo box during instrument connection/monitor
                var primedUserInfoResult = availableUserList.Where( n => n.UserName == m_primedUserInfo.UserName);
                // For a User or Administrator primed user, the list is that user first if present,
                // then every other Administrator; e.g. primed User a with administrators b and c
                // gives a, b, c, and Guest is left out.
                if (primedUserInfoResult.Count() > 0)
                {
                    filteredUserList.Add(primedUserInfoResult.ElementAt(0));
                }
                var users = availableUserList.Where(n => n.UserLevel == InstrumentUserLevel.Administrator && n.UserName != m_primedUserInfo.UserName);
                foreach (var user in users)
                {
                    filteredUserList.Add(user);
                }
            }

            // Any other primed level leaves the list empty, which keeps the previous selection.
            List<string> userNameList = new List<string>();
            foreach (UserInfo user in filteredUserList)
            {
                userNameList.Add(user.UserName);
            }

            UserNameList = userNameList;      
    
            return true;
        }

        private bool ValidateUserNameAndPassword()
        {
            // Guest may log in with an empty password; any other name needs one, and the failure
            // is shown through ErrorMessage rather than a box.
            if (SelectedUserName != m_guestUserInfo.UserName && Password.Length == 0)
            {
                ErrorMessage = LocalizationManager.GetLocalizedString("PleaseEnterPassword");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only for an accepted login. A null socket service, a name outside the three
        /// Simulator accounts and an instrument state not handled below all fail without setting
        /// ErrorMessage.
        /// </summary>
        private bool VerifyLogin()
        {
            if (m_instrumentSocketService != null)
            {
                // The Simulator compares against fixed passwords locally instead of asking an
                // instrument.
                if (m_instrumentName.Equals("Simulator"))
                {
                    if ((SelectedUserName == m_adminUserInfo.UserName) )
                    {
                        if (Password.Equals("admin"))
                        {
                            return true;
                        }
                        else
                        {
                            ErrorMessage = LocalizationManager.GetLocalizedString("InvalidPassword");
                        }
                    }
                    else if (SelectedUserName == m_userUserInfo.UserName)
                    {
                        if (Password.Equals("user"))
                        {
                            return true;
                        }
                        else
                        {
                            ErrorMessage = LocalizationManager.GetLocalizedString("InvalidPassword");
                        }
                    }
                    else if (SelectedUserName == m_guestUserInfo.UserName)
                    {
                        return true;                       
                    }                  
                }
                else
                {
                    var loginState = m_instrumentSocketService.RequestUserLogin(m_instrumentIPAddress, SelectedUserName, Password);
                    if (loginState == InstrumentState.InvalidPassword)
                    {
                        ErrorMessage = LocalizationManager.GetLocalizedString("InvalidPassword");
                    }
                    else if (loginState == InstrumentState.InvalidUserName)
                    {
                        ErrorMessage = LocalizationManager.GetLocalizedString("InvalidUsername");
                        // An unknown name means the instrument's users changed, so the list is
                        // fetched again while the error is shown.
                        PopulateInstrumentUserList();
                    }
                    else if (loginState == InstrumentState.Error || loginState == InstrumentState.Uninitialized)
                    {
                        ErrorMessage = LocalizationManager.GetLocalizedString("FailedToVerifyUserLogin");
                    }

                    if (loginState == InstrumentState.Yes)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the user list as a BackgroundWorker DoWork handler, discarding the result.
        /// </summary>
        private void populateUserListWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            PopulateInstrumentUserList();
        }

        public void CleanUp()
        {
        }
    }
}
