/*
 * A status-bar control, exported into the "StatusBarRegion" as a non-shared part, whose buttons
 * open the about and license dialogs modally over the main window or start a support email. The
 * email path first looks up the default mail client in the registry. It then builds a mailto link
 * whose subject and body carry the major.minor file version of the executing assembly. A missing
 * client, or any exception on that path, ends in the same localized warning box.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Microsoft.Win32;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for StatusBarView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "StatusBarRegion")]
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }       

        private void AboutScreenButtonClick(object sender, RoutedEventArgs e)
        {
            AboutDialog dialog = new AboutDialog();
            // Setting Owner before ShowDialog ties the modal dialog to the application's main
            // window.
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
        }
       

        private void LicenseScreenButtonClick(object sender, RoutedEventArgs e)
        {
            var view = new LicenseDialog {Owner = Application.Current.MainWindow};
            view.ShowDialog();
        }

        private void ContactSupportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var key = Registry.LocalMachine;
                // The default value of this key names the registered mail client; a missing key is
                // treated like an empty value.
                var subKey = key?.OpenSubKey(@"SOFTWARE\Clients\Mail");
                var value = subKey != null ? (string)subKey.GetValue(string.Empty) : String.Empty;
                if (string.IsNullOrEmpty(value))
                {
                    this.ShowMessageBox
                    (
                        LocalizationManager.GetLocalizedString("UnableSendEmailMessage"),
                        LocalizationManager.Title,
                        MessageBoxCustomButton.OK,
                        MessageBoxCustomIcon.Warning
                    );
                    return;
                }

                var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.Split('.');
                var versionNumber = $"v{version[0]}.{version[1]}";

                Process sendEmail = new Process();
                var emailSubjectFormat = LocalizationManager.GetLocalizedString("EmailSubject");
                var emailSubject = string.Format(emailSubjectFormat, versionNumber);
                var emailBodytFormat = LocalizationManager.GetLocalizedString("EmailBodyPart1");
                var emailBody = string.Format(emailBodytFormat, versionNumber);
                // Subject and body text are placed into the mailto link as they are, with no URI
                // encoding.
                sendEmail.StartInfo.FileName = $"mailto:{LocalizationManager.GetLocalizedString("SupportEmailAddress")}?subject={emailSubject}&body={emailBody}";
                sendEmail.Start();
            }
            catch (Exception)
            {
                // Registry, version and process-start failures all show the same warning as having
                // no mail client.
                this.ShowMessageBox
                (
                    LocalizationManager.GetLocalizedString("UnableSendEmailMessage"),
                    LocalizationManager.Title,
                    MessageBoxCustomButton.OK,
                    MessageBoxCustomIcon.Warning
                );
            }
        }
    }
}
