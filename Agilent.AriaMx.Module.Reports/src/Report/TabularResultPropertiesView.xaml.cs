using System.ComponentModel.Composition;
using System.Windows;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Dialog that chooses the columns and the target information of the tabular results page.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TabularResultPropertiesView : Window
    {
        public TabularResultPropertiesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the view model; its close command closes the dialog.
        /// </summary>
        [Import]
        public TabularResultPropertiesViewModel ViewModel
        {
            get { return DataContext as TabularResultPropertiesViewModel; }
            set
            {
                DataContext = value;
                if (value != null)
                {
                    value.CloseAction = result => DialogResult = result;
                    value.ShowMessageBoxFunc = this.ShowMessageBox;
                }
            }
        }
    }
}
