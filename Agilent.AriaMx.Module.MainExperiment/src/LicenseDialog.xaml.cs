using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Windows;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public partial class LicenseDialog
    {
        /// <summary>
        /// Host ID.
        /// </summary>
        public static string HostID
        {
            get;
            set;
        }

        /// <summary>
        ///  LicencseFile.
        /// </summary>
        public static string LicenseFile
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the License Dialog class.
        /// </summary>
        public LicenseDialog()
        {
            // The static properties are set before InitializeComponent because the XAML reads them
            // through x:Static when it loads; changing them later does not update the text.
            HostID = ApplicationConfigurations.HostID;
            LicenseFile = ApplicationConfigurations.LicenceFile;
            this.InitializeComponent();
        }

        /// <summary>
        /// OkButton event handler.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// License Agreement event handler.
        /// </summary>
        private void LicenseAgreementButton_Click(object sender, RoutedEventArgs e)
        {
            // An owned, modal dialog stays above the license dialog and blocks it until closed.
            new LicenseAgreementDialog() { Owner = this }.ShowDialog();
        }
    }
}
