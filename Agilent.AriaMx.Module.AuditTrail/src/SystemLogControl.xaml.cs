using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.AuditTrail
{
    public partial class SystemLogControl : UserControl
    {
        /// <summary>
        /// Takes its view model from the service locator and lets it show its errors.
        /// </summary>
        public SystemLogControl()
        {
            InitializeComponent();
            SystemLogViewModel viewModel = ServiceLocator.Current.GetInstance<SystemLogViewModel>();
            viewModel.ShowErrorMessageAction = this.ShowErrorMessageBox;
            DataContext = viewModel;
        }
    }
}
