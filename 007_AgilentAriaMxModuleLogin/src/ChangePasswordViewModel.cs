using System;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// View model of the change password screen.
    /// </summary>
    public class ChangePasswordViewModel : NotificationObject
    {
        /// <summary>
        /// Gets or sets the action that closes the change password screen.
        /// </summary>
        public Action CloseChangePasswordDialog { get; set; }
    }
}
