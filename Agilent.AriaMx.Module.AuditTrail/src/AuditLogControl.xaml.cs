using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Design;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.AuditTrail
{
    public partial class AuditLogControl : UserControl
    {
        private AuditLogViewModel m_viewModel;

        /// <summary>
        /// Takes its view model from the service locator and lets it show or hide the date column and
        /// show its errors.
        /// </summary>
        public AuditLogControl()
        {
            InitializeComponent();
            m_viewModel = ServiceLocator.Current.GetInstance<AuditLogViewModel>();
            m_viewModel.DateColumnVisiblityAction = ShowDateColumn;
            m_viewModel.ShowErrorMessageAction = this.ShowErrorMessageBox;
            DataContext = m_viewModel;
        }

        /// <summary>
        /// Internal, so the dialog's search box can forward keywords; filtering happens in the view
        /// model.
        /// </summary>
        internal void OnSearch(string keyword)
        {
            m_viewModel.Search(keyword);
        }

        private void ShowDateColumn(bool show)
        {
            if (show)
            {
                dateColumn.Visibility = Visibility.Visible;
                return;
            }
            // Hidden, not Collapsed, so the column keeps its layout space.
            dateColumn.Visibility = Visibility.Hidden;
        }

    }
}
