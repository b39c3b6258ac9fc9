using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Infrastructure;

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
        private bool m_accessCleared;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// </summary>
        [ImportingConstructor]
        public LoginViewModel(IAccessControlService accessControlService)
        {
            m_accessControlService = accessControlService;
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
    }
}
