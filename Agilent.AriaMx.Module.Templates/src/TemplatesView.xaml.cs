using System.ComponentModel.Composition;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Storage;
using Microsoft.Win32;

namespace Agilent.AriaMx.Module.Templates
{
    /// <summary>
    /// The templates panel of the getting-started page: the template list with a plate thumbnail
    /// for each template, the experiment name and the create, browse and refresh commands.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), ViewExport(RegionName = "TemplatesRegion")]
    public partial class TemplatesView : UserControl
    {
        public TemplatesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model arrives as DataContext through the import and gets the browse dialog,
        /// which it cannot open itself.
        /// </summary>
        [Import]
        public TemplatesViewModel ViewModel
        {
            private get
            {
                return DataContext as TemplatesViewModel;
            }
            set
            {
                DataContext = value;
                value.OpenTemplateFunction = ShowOpenTemplateDialog;
            }
        }

        /// <summary>
        /// Shows the open dialog for template files and returns the chosen path, or null when the
        /// dialog is cancelled.
        /// </summary>
        string ShowOpenTemplateDialog()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = StorageData.s_fileDialogTemplateFilter;
            fileDialog.DefaultExt = StorageData.TEMPLATE_EXT;

            if (fileDialog.ShowDialog() == true)
            {
                return fileDialog.FileName;
            }

            return null;
        }
    }
}
