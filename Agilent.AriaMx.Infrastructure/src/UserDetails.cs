using System;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Account details for one user. Only PasswordHash and IsEnabled raise PropertyChanged; the
    /// other setters store silently, so bindings to them do not see later changes.
    /// </summary>
    public class UserDetails : NotificationObject
    {
        #region Private Variables
        private string m_userName;
        private string m_fullName;
        private string m_passwordHash;
        private bool m_isEnable;
        /// <summary>
        /// Readonly, so only the fetch constructor can set it. Every other constructor leaves
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        private readonly DateTime r_passwordSetDate;
        #endregion

        #region Public Properties

        public string UserName 
        { 
            get 
            { 
                return m_userName; 
            } 
            set 
            { 
                m_userName = value; 
            } 

        }        

        public string FullName 
        { 
            get 
            { 
                return m_fullName; 
            } 
            set 
            { 
                m_fullName = value; 
            } 

        }

        public Role Role { get; set; }

        public string PasswordHash
        {
            get
            {
                return m_passwordHash;
            }

            set
            {
                m_passwordHash = value;
                // The name string must match the property name, or bindings will not react.
                RaisePropertyChanged("PasswordHash");
            }
        }

        /// <summary>
        /// Tells whether the user is active or not
        /// If IsEnable=true, user is not disabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return m_isEnable;
            }        
            set
            {
                m_isEnable = value;
                RaisePropertyChanged("IsEnabled");
            }

        }

        public bool IsCurrentUser { get; set; }

        public DateTime PasswordSetDate
        {
            get
            {
                return r_passwordSetDate;
            }
        }

        // Flag to tell UI whether Logout button should be displayed or not.
        public bool CanLogout { get; set; }
        #endregion

        private string m_applicationVersion;

        public string ApplicationVersion 
        {
            get
            {
                return m_applicationVersion;
            }
            set
            {
                m_applicationVersion = value;
            }
        }

        /// <summary>
        /// This constructor is used while editing and adding users
        /// Only IsEnable field will be of interest, when User is editing his item And,
        /// Only IsEnable field will be of interest, when User is adding a new item.
        /// </summary>
        /// <param name="isEnabled"></param>
        public UserDetails(bool isEnabled)
        {
            // Only IsEnabled is set. Names, hash and version stay null, and Role keeps its
            // default.
            m_isEnable = isEnabled;

        }

        /// <summary>
        /// This constructor is used for adding the user.
        /// </summary>
        /// <param name="isEnabled"></param>
        /// <param name="role"></param>
        /// <param name="applicationVersion"></param>
        public UserDetails(bool isEnabled, Role role, string applicationVersion)
        {
            m_isEnable = isEnabled;
            Role = role;
            m_applicationVersion = applicationVersion;

        }

        /// <summary>
        /// Constructor used while fetching all users.
        /// IsEnable, PassowrdHash fields may not be of interest.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        public UserDetails(string userId, string userName, DateTime passwordSetDate, string applicationVersion, string passwordHash = "")
        {
            // The first string goes into UserName and the second into FullName, despite the
            // parameter names. IsEnabled stays false and Role keeps its default here.
            m_userName = userId;
            m_fullName = userName;
            // An omitted hash is stored as an empty string, not null.
            m_passwordHash = passwordHash;
            r_passwordSetDate = passwordSetDate;
            m_applicationVersion = applicationVersion;
            
        }

        /// <summary>
        /// Constructor used while Updating a user
        /// Not of much interest.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="userName"></param>
        /// <param name="isEnabled"></param>
        /// <param name="passwordHash"></param>
        public UserDetails(string userId, string userName, bool isEnabled, Role role, string applicationVersion, string passwordHash = "")
        {
            // PasswordSetDate is not set here and stays DateTime.MinValue.
            m_userName = userId;
            m_fullName = userName;
            m_passwordHash = passwordHash;
            m_isEnable = isEnabled;
            Role = role;
            m_applicationVersion = applicationVersion;
        }
    }
}
