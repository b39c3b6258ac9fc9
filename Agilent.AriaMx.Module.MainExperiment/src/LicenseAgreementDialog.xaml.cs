using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.IO;
using System;
using System.Windows;
using System.Reflection;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for LicenceAgreementDialog.xaml
    /// </summary>
    public partial class LicenseAgreementDialog
    {
        private const string HTML_FOLDER = "HTML";
        string LICENSE_HTML_FILE = LocalizationManager.LicenseHtmlFile;

        /// <summary>
        /// Initializes a new instance of the LicenseAgreementDialog class.
        /// </summary>
        public LicenseAgreementDialog()
        {
            this.InitializeComponent();
            // The source is set while the dialog is being built, so the frame starts navigating
            // before the dialog is shown.
            SetLicenseAgreementFrameSource();
        }

        /// <summary>
        /// Set license agreement frame source.
        /// </summary>
        private void SetLicenseAgreementFrameSource()
        {
            try
            {
                string htmlFilePath = GetLicenseFileName();
                // A missing file, or an empty path, leaves the frame blank without an error.
                if (File.Exists(htmlFilePath))
                {
                    licenseAgreementFrame.Source = new Uri(htmlFilePath);
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets license file name.
        /// </summary>
        private string GetLicenseFileName()
        {
            try
            {
                string licenseFileName = LICENSE_HTML_FILE;
                string htmlFolderName = HTML_FOLDER;
                string licenseFilePath;
                // GetEntryAssembly can be null when the code is hosted in unmanaged code, and the
                // catch then returns an empty string.
                string applicationPath = System.IO.Path.GetDirectoryName(
                          Assembly.GetEntryAssembly().Location); //Application executable path
                licenseFilePath = Path.Combine(applicationPath, htmlFolderName);
                // The path resolves to the executable's folder, then HTML, then the localized
                // license file name.
                licenseFilePath = Path.Combine(licenseFilePath, licenseFileName);
                return licenseFilePath;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Hanldes the click event of the okButton.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
