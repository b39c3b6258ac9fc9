/*
 * Asks for a user name and password and confirms them against the account already held in
 * UserDetails, then closes its window with the outcome. OkCommand first requires the typed name to
 * match UserDetails.UserName ignoring case, then looks the user up through the injected storage
 * and checks the password there. A match closes the window with true; anything else leaves it open
 * and shows the localized incorrect-credentials message. Editing either field clears that message,
 * and both commands stay disabled until UserDetails is set.
 */
namespace Agilent.AriaMx.Module.Reports
{
    using System;
    using Agilent.AriaMx.Infrastructure;
    using Microsoft.Practices.Prism.Events;
    using System.Windows.Input;
    using System.ComponentModel.Composition;
    using Microsoft.Practices.Prism.Regions;
    using Agilent.AriaMx.Localization;
    using System.Data.SqlClient;
    using Agilent.AriaMx.Module.Reports.ViewModels;
    using Agilent.AriaMx.Storage;
    using Agilent.AriaMx.Util;

    /// <summary>
    /// NonShared creation gives each import its own instance, so each dialog keeps its own typed
    /// credentials, error text and CloseWindow callback.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ValidateUserViewModel : ResultPageViewModelBase
    {

        private string m_userName;
        private string m_password;
        private string m_errorMessage;

        /// <summary>
        /// The account the typed credentials must belong to; OK and Cancel can execute only while
        /// it is non-null.
        /// </summary>
        private UserDetails m_userDetails;
        /// <summary>
        /// Storage that OkCommand uses for the user lookup and the password check; it is assigned
        /// once in the constructor.
        /// </summary>
        private IDatabaseStorage m_databaseStorage;


        [ImportingConstructor]
        public ValidateUserViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container, IStorage storage): base(eventAggregator, service, container)
        {
            m_databaseStorage = storage;
        }

        public UserDetails UserDetails
        {
            get
            {
                return m_userDetails;
            }
            set
            {
                if (m_userDetails == value)
                {
                    return;
                }
                
                m_userDetails = value;
                RaisePropertyChanged(() => UserDetails);
            }
        }

        /// <summary>
        /// Gets/sets UserName
        /// </summary>
        public string UserName
        {
            get
            {
                return m_userName;
            }
            set
            {
                if (m_userName == value)
                {
                    return;
                }
                
                m_userName = value;
                RaisePropertyChanged(() => UserName);
                // Any edit clears the previous failure message, so the error disappears as soon as
                // the user starts correcting the input.
                ErrorMessage = null;
            }
        }
        
        /// <summary>
        /// Gets/sets Password
        /// </summary>
        public string Password
        {
            get
            {
                return m_password;
            }
            set
            {
                if (m_password == value)
                {
                    return;
                }
                
                m_password = value;
                RaisePropertyChanged(() => Password);
                ErrorMessage = null;
            }
        }

        /// <summary>
        /// Gets whether to show error message
        /// </summary>
        public bool ShowErrorMessage
        {
            get
            {
                // Derived from ErrorMessage, so a null or empty message hides the error area.
                return !string.IsNullOrEmpty(ErrorMessage);
            }
        }

        /// <summary>
        /// Get/set ErrorMessage
        /// </summary>
        public string ErrorMessage 
        {
            get 
            { 
                return m_errorMessage; 
            }
            set 
            {
                if (m_errorMessage == value)
                {
                    return;
                }
                m_errorMessage = value;
                
                // ShowErrorMessage has no backing field, so its change notification has to be
                // raised here whenever the message changes.
                RaisePropertyChanged(() => ShowErrorMessage);
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Gets/sets the Ok command
        /// </summary>
        public ICommand OkCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets/sets the Cancel command
        /// </summary>
        public ICommand CancelCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Supplied by whoever shows the dialog and called directly by both commands, so it must be
        /// assigned before either runs; true means the credentials were accepted, false means
        /// cancelled.
        /// </summary>
        public Action<bool> CloseWindow
        {
            get;
            set;
        }



        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            OkCommand = new RelayCommand(
            p =>
            {
                // The name check runs before storage is touched, so the password of a different
                // account cannot pass. With UserDetails.UserName "Lab1", typing "lab1" goes on to
                // the password check, while typing "Lab2" falls straight through to the error
                // message.
                if (String.Equals(UserDetails.UserName, UserName, StringComparison.InvariantCultureIgnoreCase))
                {
                    object user = m_databaseStorage.GetUser(UserName);
                    bool passwordValidated = m_databaseStorage.ValidatePassword(user, Password);
                    if (passwordValidated)
                    {
                        // Returning here skips the error assignment below, which every failed path
                        // reaches.
                        CloseWindow(true);
                        return;
                    }
                }
                ErrorMessage = LocalizationManager.UsernamePasswordIncorrect;
            },
            p => UserDetails != null);

            CancelCommand = new RelayCommand(
            p =>
            {
                CloseWindow(false);
            },
            p => UserDetails != null);

        }

        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
            }
            base.Cleanup(isCleaning);
        }
    }
}
