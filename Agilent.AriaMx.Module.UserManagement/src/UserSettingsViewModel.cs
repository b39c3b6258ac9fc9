/*
 * Backs the user management dialog: it lists stored users, creates new ones, changes the selected
 * user's password, enables or disables users, and prints or exports the user list. The view model
 * starts in edit mode on the first stored user, and CreateUserCommand switches it to create mode
 * with a fresh NewUser. SaveCommand and CancelCommand act on whichever mode is active. Creating a
 * user or starting a password change publishes a close dialog constraint under one fixed key, and
 * save or cancel publishes its removal. Every accepted change is written through IStorage and
 * recorded with ISystemAuditor against the logged-in user. Failed checks report through
 * IsValidationError and ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Timers;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Storage;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.UserManagement
{
    /// <summary>
    /// NonShared gives each import its own instance, so selection and mode state are not shared
    /// between dialogs.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class UserSettingsViewModel : QPCRViewModelBase
    {
        #region "member variables"

        /// <summary>
        /// Column count shared by the print DataTable and the Excel array; both fill FullName,
        /// UserName, Role and status in that order.
        /// </summary>
        const int USERTABLECOUNT = 4;
        /// <summary>
        /// Key under which this dialog adds and removes its close confirmation constraint; the add
        /// and remove events must use the same key.
        /// </summary>
        const string USER_SETTING_DIALOG_CONSTRAINT = "UserSetting";
        private IDatabaseStorage m_databaseStorageManager;
        /// <summary>
        /// True means an existing user is edited; false means NewUser is being created. The view
        /// model starts in edit mode.
        /// </summary>
        private bool m_isEditView = true;
        private bool m_enablePasswordButton = true;
        private ObservableCollection<UserDetails> m_userDetailCollection;
        private UserDetails m_selectedUser;
        private UserDetails m_newUser;
        /// <summary>
        /// Set by ChangePasswordCommand and cleared by an edit mode cancel or a successful password
        /// change; while set, CreateUserCommand cannot run.
        /// </summary>
        private bool m_changePasswordButtonClick;
        private string m_reTypePasswrd;
        private string m_errorMessage;
        private UserDetails m_currentLoggedInUser;
        private bool m_ValidationError;
        private ISystemAuditor m_systemAuditor;
        #endregion "member variables"

        #region Public Propeties
        public string ErrorMessage
        {
            get
            {
                return m_errorMessage;
            }
            set
            {
                if (m_errorMessage != value)
                {
                    m_errorMessage = value;
                    RaisePropertyChanged(() => ErrorMessage);
                }
            }
        }

        public ObservableCollection<UserDetails> UserDetailCollection
        {
            get
            {
                return m_userDetailCollection;
            }

            set
            {
                m_userDetailCollection = value;
                if (m_userDetailCollection != null)
                {
                    m_userDetailCollection.OrderBy(x => x.UserName);
                }
                RaisePropertyChanged("UserDetailCollection");
            }
        }

        public string DatabaseDetailsString
        {
            get;
            set;
        }

        public UserDetails SelectedUser
        {
            get
            {
                return m_selectedUser;
            }
            // Moves the IsEnabled watcher from the old user to the new one, so enable or disable
            // writes go to storage only for the user currently selected.
            set
            {
                if (SelectedUser != value)
                {
                    if (SelectedUser != null)
                    {
                        SelectedUser.PropertyChanged -= SelectedUser_PropertyChanged;
                    }

                    m_selectedUser = value;
                    if (SelectedUser != null)
                    {
                        SelectedUser.PropertyChanged += SelectedUser_PropertyChanged;
                    }

                    RaisePropertyChanged(() => SelectedUser);

                    // m_selectedUser already holds the new user here, so the cancel reloads the
                    // stored password hash for the newly selected user and ends any pending
                    // password change.
                    if (EnableEditView)
                    {
                        CancelCommand.Execute(null);
                    }
                }
            }
        }

        public UserDetails NewUser
        {
            get
            {
                return m_newUser;
            }

            set
            {
                m_newUser = value;
                RaisePropertyChanged("NewUser");
            }
        }

        public string ReTypePassword
        {
            get
            {
                return m_reTypePasswrd;
            }

            set
            {
                m_reTypePasswrd = value;
                RaisePropertyChanged("ReTypePassword");
            }
        }

        /// <summary>
        /// Also decides what SaveCommand and CancelCommand do: update the selected user when true,
        /// or create and discard NewUser when false.
        /// </summary>
        public bool EnableEditView
        {
            get
            {
                return m_isEditView;
            }

            set
            {
                m_isEditView = value;
                RaisePropertyChanged("EnableEditView");
            }
        }

        public bool IsValidationError
        {
            get
            {
                return m_ValidationError;
            }

            set
            {
                m_ValidationError = value;
                RaisePropertyChanged("IsValidationError");
            }
        }
        #endregion Public Propeties

        #region Commands

        public RelayCommand SaveCommand
        {
            get;
            set;
        }

        public RelayCommand CancelCommand
        {
            get;
            set;
        }

        public RelayCommand CreateUserCommand
        {
            get;
            set;
        }

        public RelayCommand ChangePasswordCommand
        {
            get;
            set;
        }

        public RelayCommand PrintCommand
        {
            get;
            set;
        }

        [Import]
        public IExcel ExcelService
        {
            get;
            set;
        }

        public bool EnablePasswordButton
        {
            get
            {
                return m_enablePasswordButton;
            }
            set
            {
                m_enablePasswordButton = value;
                RaisePropertyChanged("EnablePasswordButton");
            }
        }
        
        public DataTable UserDetailTable
        {
            get;
            set;
        }

        public Action Print
        {
            get;
            set;
        }

        public Action SetFocusOnPasswordTextBox { get; set; }


        public RelayCommand ExportExcelCommand
        {
            get;
            set;
        }


        #endregion"Commands

        [ImportingConstructor]
        public UserSettingsViewModel(IEventAggregator eventAggregator, IExperimentService experimentService, IStorage storageManager, Agilent.AriaMx.Infrastructure.AuditTrailServices.ISystemAuditor systemAuditor)
            : base(eventAggregator, experimentService)
        {
            #region "Commands"

            // Commands must exist before SelectedUser is set below, because the setter runs
            // CancelCommand while the view model is in edit mode.
            SaveCommand = new RelayCommand(x => ExecuteSaveCommand());
            CreateCommands();

            #endregion"Commands"

            m_databaseStorageManager = storageManager;
            // The as cast yields null when storage returns some other collection type, and later
            // code checks for that null.
            m_userDetailCollection = m_databaseStorageManager.GetAllUsers() as ObservableCollection<UserDetails>;
            m_systemAuditor = systemAuditor;
            var extendedExperimentService = experimentService as IExtendedExperimentService;

            if (extendedExperimentService != null)
            {
                // Only an IExtendedExperimentService supplies the logged-in user and the database
                // host and name; otherwise m_currentLoggedInUser stays null.
                m_currentLoggedInUser = extendedExperimentService.CurrentUserDetails;
                SetCurrentUserProperty(m_currentLoggedInUser);
                // Joined as host, backslash, database name.
                DatabaseDetailsString = extendedExperimentService.DatabaseInfo.Host + "\\" + extendedExperimentService.DatabaseInfo.DatabaseName;
            }

            if (m_userDetailCollection != null && m_userDetailCollection.Count > 0)
            {
                // Selecting the first user runs CancelCommand through the setter, which loads that
                // user's stored hash.
                SelectedUser = m_userDetailCollection[0];
            }
        }

        private void SetCurrentUserProperty(UserDetails currentUser)
        {
            // Single throws when no stored user name, or more than one, equals the logged-in
            // user's name.
            if ((currentUser != null) && (m_userDetailCollection != null) && m_userDetailCollection.Count > 0)
            {
                var userInListModified = m_userDetailCollection.Single(n => n.UserName.Equals(currentUser.UserName));
                userInListModified.IsCurrentUser = true;
            }
        }

        private void CreateCommands()
        {
            // The version is read once per view model and is given to each new user this command
            // creates.
            var appValue = ApplicationConfigurations.GetVersion();
            CreateUserCommand = new RelayCommand(
                n =>
                {
                    NewUser = new UserDetails(true, Role.User, appValue);
                    CreateMode();
                    m_eventAggregator.GetEvent<AddCloseDialogConstraintEvent>().Publish(new KeyValuePair<string, Tuple<string, bool>>(USER_SETTING_DIALOG_CONSTRAINT,
                                                                                                                          new Tuple<string, bool>(LocalizationManager.DialogCloseConfirmationMessage, true)));
                },
                n =>
                {
                    // Creating is allowed only in edit mode and only while no password change is
                    // pending.
                    return !m_changePasswordButtonClick && EnableEditView == true;
                });

            // In edit mode this drops a pending password change and puts the stored hash back into
            // the selected user; in create mode it discards NewUser and returns to edit mode.
            CancelCommand = new RelayCommand(n =>
                                                 {
                                                     IsValidationError = false;
                                                     ErrorMessage = string.Empty;

                                                     if (EnableEditView == true)
                                                     {
                                                         EnablePasswordButton = true;
                                                         ReTypePassword = string.Empty;
                                                             // The hash is reloaded from storage because
                                                             // ChangePasswordCommand and a typed new password
                                                             // overwrite SelectedUser.PasswordHash in memory.
                                                             UserDetails user = (m_databaseStorageManager.GetUser(SelectedUser.UserName)) as UserDetails;
                                                             SelectedUser.PasswordHash = user.PasswordHash;
                                                         m_changePasswordButtonClick = false;
                                                     }
                                                     else
                                                     {
                                                         ResetToEditMode();
                                                     }
                                                     // Releases the constraint added by CreateUserCommand
                                                     // or ChangePasswordCommand.
                                                     m_eventAggregator.GetEvent<RemoveCloseDialogConstraintEvent>().Publish(USER_SETTING_DIALOG_CONSTRAINT);
                                                 });

            ChangePasswordCommand = new RelayCommand(n =>
                                                         {
                                                             IsValidationError = false;
                                                             ErrorMessage = string.Empty;
                                                             // Clearing the hash empties the password field so
                                                             // the new password can be typed into
                                                             // SelectedUser.PasswordHash.
                                                             SelectedUser.PasswordHash = string.Empty;

                                                             EnablePasswordButton = false;
                                                             // The view must set SetFocusOnPasswordTextBox before
                                                             // this command runs, because it is called without a
                                                             // null check.
                                                             SetFocusOnPasswordTextBox();
                                                             m_changePasswordButtonClick = true;
                                                             m_eventAggregator.GetEvent<AddCloseDialogConstraintEvent>().Publish(new KeyValuePair<string, Tuple<string, bool>>(USER_SETTING_DIALOG_CONSTRAINT,
                                                                                                                                                                       new Tuple<string, bool>(LocalizationManager.DialogCloseConfirmationMessage, true)));
                                                         });

            PrintCommand = new RelayCommand(n =>
            {
                // The table is rebuilt on each print from the current collection; the view must
                // set Print before this command runs.
                PopulateUserDetailsTable();
                Print();
            });
            ExportExcelCommand = new RelayCommand(n =>
            {
                ExportToExcel();
            });
        }

        /// <summary>
        /// Any non-null result from storage for the new name counts as a duplicate.
        /// </summary>
        private bool UserExists()
        {
            if (m_databaseStorageManager.GetUser(NewUser.UserName) != null)
            {
                this.IsValidationError = true;
                this.ErrorMessage = LocalizationManager.UserExist;
                return true;
            }

            return false;
        }

        private void PopulateUserDetailsTable()
        {
            UserDetailTable = new DataTable();
            UserDetailTable.Columns.AddRange(new DataColumn[USERTABLECOUNT] {
                new DataColumn("FullName"),
                new DataColumn("UserName"),
                new DataColumn("Role"),
                new DataColumn("IsEnabled")
            });
            DataRow drNew;

            // One row per user in collection order, with IsEnabled shown as the text Enabled or
            // Disabled.
            foreach (UserDetails userdetails in UserDetailCollection)
            {
                drNew = UserDetailTable.NewRow();
                drNew.ItemArray = new object[USERTABLECOUNT] { userdetails.FullName,
                                                userdetails.UserName,
                                                userdetails.Role,
                                                (userdetails.IsEnabled)? "Enabled" : "Disabled"
                                              };

                UserDetailTable.Rows.Add(drNew);
            }
        }

        private bool SaveUser()
        {
            // The checks short-circuit in this order, so only the first failure sets ErrorMessage
            // and the storage lookup runs only when all fields are filled.
            if (EmptyFieldValidation() && !UserExists() && UserNameValidation() && PasswordValidationsForNewUser())
            {
                if (m_databaseStorageManager.AddNewUser(NewUser))
                {
                    // The audit entry is written only when storage reports the insert succeeded.
                    m_systemAuditor.WriteLog(m_currentLoggedInUser, string.Format(LocalizationManager.AddedNewUser, NewUser.UserName));
                }

                // Reloading replaces the list, so the current-user flag must be set again and the
                // selection found again by user name.
                UserDetailCollection = m_databaseStorageManager.GetAllUsers() as ObservableCollection<UserDetails>;
                SetCurrentUserProperty(m_currentLoggedInUser);
                // Selecting the new user also runs CancelCommand, since EnableEditView is still
                // false at this point only if ResetToEditMode has not run; here it is false, so
                // the setter skips the cancel.
                SelectedUser = (UserDetailCollection != null) ? UserDetailCollection.FirstOrDefault(u => string.Equals(u.UserName, NewUser.UserName)) : null;
            }
            else
            {
                return false;
            }

            return true;
        }

        private void ResetToEditMode()
        {
            IsValidationError = false;
            ErrorMessage = string.Empty;
            EnableEditView = true;
            NewUser = null;
            ReTypePassword = string.Empty;
        }

        private void CreateMode()
        {
            EnableEditView = false;
        }

        private bool UserNameValidation()
        {
            bool returnValue = true;

            // Trim drops outer spaces, so "bob" and " bob " pass this check and "bo b" fails.
            if (NewUser.UserName.Trim().Contains(' '))
            {
                returnValue = false;
            }

            // Allows only ASCII letters, digits, space, underscore and hyphen; "bo-b_1" passes and
            // "bob!" fails.
            var regex = new Regex(@"^[\ A-Za-z0-9_-]*$");

            if (!regex.IsMatch(NewUser.UserName))
            {
                returnValue = false;
            }

            if (!returnValue)
            {
                IsValidationError = true;
                ErrorMessage = LocalizationManager.UserNameRequirement;
            }

            return returnValue;
        }

        private bool EmptyFieldValidation()
        {
            // PasswordHash holds the typed password for a new user at this stage, and the retyped
            // copy is held in m_reTypePasswrd.
            if (string.IsNullOrWhiteSpace(NewUser.UserName) || string.IsNullOrWhiteSpace(NewUser.FullName) || string.IsNullOrWhiteSpace(NewUser.PasswordHash) || string.IsNullOrWhiteSpace(m_reTypePasswrd))
            {
                IsValidationError = true;
                ErrorMessage = LocalizationManager.EmptyFieldsError;
                return false;
            }

            return true;
        }

        private bool PasswordValidationsForNewUser()
        {
            // The match check comes before the format check, so mismatched entries report the
            // mismatch message.
            if (!NewUser.PasswordHash.Equals(m_reTypePasswrd))
            {
                IsValidationError = true;
                ErrorMessage = LocalizationManager.ResetPasswordDontMatch;
                return false;
            }

            return CheckPasswordFormat();
        }

        private bool CheckPasswordFormat()
        {
            // The lookaheads require at least six characters, one lowercase ASCII letter and one
            // digit: "abc123" passes, "abcdef" fails for lack of a digit, and "ab12" fails for
            // length.
            var regex = new Regex(@"^.*(?=.{6,})(?=.*[a-z])(?=.*[\d]).*$");

            if (!regex.IsMatch(m_reTypePasswrd))
            {
                IsValidationError = true;
                ErrorMessage = LocalizationManager.PasswordRequirement;
                return false;
            }

            return true;
        }

        private bool CheckIfSamePasswordEntered()
        {
            // Compares the newly typed password, now held in SelectedUser.PasswordHash, with the
            // retyped copy.
            if (!string.Equals(SelectedUser.PasswordHash, m_reTypePasswrd))
            {
                IsValidationError = true;
                ErrorMessage = LocalizationManager.ResetPasswordDontMatch;
                return false;
            }
            return true;
        }

        private void ChangeEnableState()
        {
            // Storage receives the flag already set on the user object, and the audit text then
            // follows that same flag.
            m_databaseStorageManager.EnableDisableUser(SelectedUser.UserName, SelectedUser.IsEnabled);

            if (SelectedUser.IsEnabled)
            {
                m_systemAuditor.WriteLog(m_currentLoggedInUser, string.Format(LocalizationManager.EnabledUser, SelectedUser.UserName));
            }
            else
            {
                m_systemAuditor.WriteLog(m_currentLoggedInUser, string.Format(LocalizationManager.DisabledUser, SelectedUser.UserName));
            }
        }

        private bool ChangePassword()
        {
            // ReTypePassword equals SelectedUser.PasswordHash here, because the match check runs
            // before this call.
            return m_databaseStorageManager.UpdatePassword(SelectedUser.UserName, ReTypePassword);
        }

        private void ExecuteSaveCommand()
        {
            // Messages from an earlier attempt are cleared first, so ErrorMessage shows only this
            // attempt's failure.
            IsValidationError = false;
            ErrorMessage = string.Empty;

            if (EnableEditView)
            {
                // Both fields must be filled and match, and the password must pass the format
                // check, before storage is updated.
                if (!string.IsNullOrEmpty(SelectedUser.PasswordHash) &&
                    !string.IsNullOrEmpty(ReTypePassword) && 
                    CheckIfSamePasswordEntered() && 
                    CheckPasswordFormat())
                {
                    if (ChangePassword())
                    {
                        m_systemAuditor.WriteLog(m_currentLoggedInUser, string.Format(LocalizationManager.PasswordChangedForUser, SelectedUser.UserName));

                        ReTypePassword = string.Empty;
                        EnablePasswordButton = true;
                        m_changePasswordButtonClick = false;
                    }
                    else
                    {
                        // On a failed update the button stays disabled and the password change
                        // remains pending.
                        ReTypePassword = string.Empty;
                    }

                    // The stored hash replaces the typed password in memory whether the update
                    // succeeded or not.
                    UserDetails user = (m_databaseStorageManager.GetUser(SelectedUser.UserName)) as UserDetails;
                    SelectedUser.PasswordHash = user.PasswordHash;

                }
                else
                {
                    // Empty, mismatched or badly formed input clears both fields so the user types
                    // the password again.
                    ReTypePassword = string.Empty;
                    SelectedUser.PasswordHash = string.Empty;
                }
            }
            else if (SaveUser())
            {
                ResetToEditMode();
            }
            // The close constraint is removed in both modes, whether or not the save went through.
            m_eventAggregator.GetEvent<RemoveCloseDialogConstraintEvent>().Publish(USER_SETTING_DIALOG_CONSTRAINT);
        }

        private bool ExportToExcel()
        {

            try
            {
                if ((ExcelService) != null)
                {
                    // Prepares the Excel service for a single worksheet before a new workbook
                    // instance is created.
                    ExcelService.ResetWorkSheetAmount();
                    ExcelService.ReportWorkSheetQuantity(1);
                    ExcelService.CreateNewInstance(true);

                    var dataForReport = new WorkSheetData()
                    {
                        Title = LocalizationManager.UserSettings,
                        WorkSheetIndex = 1,
                        Data = ConvertUserInfoToObjectArray()
                    };

                    // The array is null when there are no users, and then nothing is sent to the
                    // worksheet.
                    var userInfoArray = (object[,])dataForReport.Data;
                    if (userInfoArray != null)
                    {
                        ExcelService.SendToWorkSheet(dataForReport, false, null);
                    }
                }
            }
            
            catch (Exception exception)
            {
                if (ShowErrorMessageAction != null)
                {
                    ShowErrorMessageAction(exception.Message);
                }
                return false;
            }

            return false;
        }

        private object[,] ConvertUserInfoToObjectArray()
        {
            object[,] returnObject = null;
            // Returns null for a missing or empty list instead of a table with only a header row.
            if (UserDetailCollection!=null && UserDetailCollection.Count > 0)
            {
                // Row 0 holds the headers and the users follow, so three users give a 4 by 4
                // array.
                returnObject = new object[UserDetailCollection.Count + 1, USERTABLECOUNT];
                //Adding headers
                int index = 0;
                returnObject[index, 0] = LocalizationManager.UserFullNameHeader;
                returnObject[index, 1] = LocalizationManager.UserNameHeader;
                returnObject[index, 2] = LocalizationManager.UserRoleHeader;
                returnObject[index, 3] = LocalizationManager.Status;
                index++;
                foreach (var user in UserDetailCollection)
                {
                    returnObject[index, 0] = user.FullName;
                    returnObject[index, 1] = user.UserName;
                    // Role is written as text here, whereas the print table holds the Role value
                    // itself.
                    returnObject[index, 2] = user.Role.ToString();
                    returnObject[index, 3] = (user.IsEnabled == true) ? "Enabled" : "Disabled";
                    index++;
                }
            }

            return returnObject;
        }


        void SelectedUser_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsEnabled changes are written to storage at once; other property changes are
            // saved through the commands.
            if (e.PropertyName.Equals("IsEnabled"))
            {
                ChangeEnableState();
            }
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Detaching stops the selected user from triggering storage and audit writes after
            // this view model is torn down.
            if (SelectedUser != null)
            {
                SelectedUser.PropertyChanged -= SelectedUser_PropertyChanged;
            }
        }
    }
}
