using System.ComponentModel.Composition;
using System.Windows;
using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports.Report
{
    /// <summary>
    /// Dialog that edits the cover page settings.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CoverPagePropertiesView : Window
    {
        public CoverPagePropertiesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the view model; its OK and Cancel commands close the dialog.
        /// </summary>
        [Import]
        public CoverPagePropertiesViewModel ViewModel
        {
            get { return DataContext as CoverPagePropertiesViewModel; }
            set
            {
                DataContext = value;
                if (value != null)
                {
                    value.SetDialogResult = result => DialogResult = result;
                }
            }
        }
    }
}
