/*
 * Shows an about window bound to a new AboutViewModel, with the logo image sized to the pixel
 * dimensions of the packaged app icon. The OK button closes the window, and the license button
 * opens a modal license dialog owned by this window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Agilent.AriaMx.Module.MainExperiment;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutViewModel ViewModel
        {
            // Returns null if the data context has been replaced by anything other than an
            // AboutViewModel.
            get { return this.DataContext as AboutViewModel; }
            set { this.DataContext = value; }
        }
        public AboutDialog()
        {
            InitializeComponent();
            SizeLogo();

            ViewModel = new AboutViewModel();
        }

        private void SizeLogo()
        {
            BitmapImage logo = new BitmapImage(new Uri("pack://application:,,,/Agilent.AriaMx.Images;component/Images/App_Icon.png"));
            // Pixel size is used instead of the image's DPI-scaled size, so the logo gets one
            // device-independent unit per bitmap pixel.
            logoImage.Width = logo.PixelWidth;
            logoImage.Height = logo.PixelHeight;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LicenseAgreementButton_Click(object sender, RoutedEventArgs e)
        {
            LicenseAgreementDialog licenseAgreementBox = 
                new LicenseAgreementDialog() { Owner = this };

            licenseAgreementBox.ShowDialog();
        }
    }
}
