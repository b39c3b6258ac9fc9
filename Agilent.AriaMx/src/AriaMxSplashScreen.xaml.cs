/*
 * A startup splash window that sets the UI culture, version text and image according to the
 * configured application version before and after loading its markup. A close button lets the user
 * abort startup. IsShellInitializing disables that button while the shell is being set up, and
 * CloseSplash closes the window and shuts down its dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Markup;
using CommonControls = Agilent.AriaMx.CommonControls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Agilent.AriaMx
{
    /// <summary>
    /// Interaction logic for AriaMxSplashScreen.xaml
    /// </summary>
    public partial class AriaMxSplashScreen : Window
    {
        /// <summary>
        /// Set to true only by the close button click here.
        /// </summary>
        public bool IsCancelRequested { get; set; }

        private bool m_isShellInitializing = false;
        public bool IsShellInitializing
        {
            get { return m_isShellInitializing; }
            // Both branches go through Dispatcher.Invoke, so the setter can be called from a
            // thread other than the one that owns the window.
            set
            {
                m_isShellInitializing = value;
                if (value)
                    Dispatcher.Invoke(new System.Action(() => 
                        {
                            splashCloseButton.IsEnabled = false;
                        }));
                else
                    Dispatcher.Invoke(new System.Action(() =>
                        {
                            splashCloseButton.IsEnabled = true;
                        }));
            }
        }

        public AriaMxSplashScreen()
        {
            // The culture is set before InitializeComponent, so anything the markup resolves
            // through the current UI culture while loading sees the chosen one.
            ApplyLocalization();
            InitializeComponent();
            UpdateVersion();
            UpdateSplashImage();
        }

        public void CloseSplash()
        {
            // Runs synchronously on the window's own dispatcher, so a caller on another thread
            // waits until the window is closed.
            this.Dispatcher.Invoke(
                new System.Action(
                    () =>
                    {
                        Close();
                        //remove the reference of splashCloseView
                        splashCloseButton.Template = null;
                        // Shutting down at Send, the highest priority, ends the message loop of
                        // the dispatcher this window runs on.
                        Dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
                    }),
                null);
        }

        private void UpdateVersion()
        {
            var prodver = ApplicationConfigurations.SoftwareVersion;
            // Shows only the major and minor file-version parts, e.g. 2 and 1 give "2.1".
            versionTextBlock.Text = string.Format("{0}.{1}", prodver.FileMajorPart,prodver.FileMinorPart);
        }

        private void UpdateSplashImage()
        {
            string image = string.Empty;
            // The same three-way split as ApplyLocalization: Mx, Dx, and any other version uses
            // the third image.
            if (ApplicationConfigurations.ApplicationVersion.Equals(LocalizationManager.Mx))
                image = "pack://application:,,,/Agilent.AriaMx;component/Images/SplashImage.Mx.png";
            else if (ApplicationConfigurations.ApplicationVersion.Equals(LocalizationManager.Dx))
                image = "pack://application:,,,/Agilent.AriaMx;component/Images/SplashImage.Dx.png";
            else
                image = "pack://application:,,,/Agilent.AriaMx;component/Images/SplashImage.Cn.png";
            this.splashImage.Source = (new ImageSourceConverter()).ConvertFromString(image) as ImageSource;
        }

        /// <summary>
        /// Method to perform <see cref="LocalizationManager"/> startup configuration.
        /// </summary>
        /// <remarks>
        /// This method performs the following steps:
        /// <list type="bullet">
        /// <item><description>Sets the localization culture</description></item>
        /// <item><description>Updates the global Properties.Resources strings managed by LocalizationManager with the specified culture</description></item>
        /// </list>
        /// </remarks>
        /// <exception cref="CultureNotFoundException">
        /// Unable to get <see cref="CultureInfo"/> for the application culture
        /// </exception>
        private void ApplyLocalization()
        {
            // Any version that matches neither Mx nor Dx gets the zh-CHS culture.
            if (ApplicationConfigurations.ApplicationVersion.Equals(LocalizationManager.Mx))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            else if (ApplicationConfigurations.ApplicationVersion.Equals(LocalizationManager.Dx))
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-PH");
            else
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CHS");

            LocalizationManager.UpdateNewCulture(Thread.CurrentThread.CurrentUICulture);
        }

        /// <summary>
        /// Handles the Click event of the splashCloseButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SplashCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before the window closes, so it is already true once the splash is
            // gone.
            IsCancelRequested = true;

            CloseSplash();

            // Shutdown is queued with BeginInvoke, so it runs later on the application's
            // dispatcher rather than inside this click handler.
            Application.Current.Dispatcher.BeginInvoke(
                new System.Action(
                    () => 
                    {
                        Application.Current.Shutdown();
                    }));
        }
    }
}
