/*
 * Hosts the log viewer in a window that MEF creates anew for each import of ILogViewerDialog.
 * Keywords typed in the search box are passed to the AuditLogControl element. The imported view
 * model becomes the data context and is handed a callback that closes this window.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.CommonControls;


namespace Agilent.AriaMx.Module.AuditTrail
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ILogViewerDialog))]
    public partial class LogViewerDialog : Window, ILogViewerDialog

    {
        public LogViewerDialog()
        {
            InitializeComponent();
            searchTxtBox.OnSearch += (s, e) =>
            {
                SearchTextEventArgs arg = e as SearchTextEventArgs;
                AuditLogControl.OnSearch(arg.Keyword);
                e.Handled = true;
            };
        }

        [Import]
        public LogViewerViewModel ViewModel
        {
            set
            {
                this.DataContext = value;
                if (null != value)
                {
                    // A null view model only clears the data context and gets no close callback.
                    value.CloseWindowAction = () => { Close(); };
                }
            }
        }
    }
}
