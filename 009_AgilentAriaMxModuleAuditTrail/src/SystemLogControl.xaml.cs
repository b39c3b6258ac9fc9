using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.AuditTrail
{
    public partial class SystemLogControl : UserControl
    {
        /// <summary>
        /// Takes its view model from the service locator.
        /// </summary>
        public SystemLogControl()
        {
            InitializeComponent();
            DataContext = ServiceLocator.Current.GetInstance<SystemLogViewModel>();
        }
    }
}
