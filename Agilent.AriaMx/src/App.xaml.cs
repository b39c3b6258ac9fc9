/*
 * Reads startup settings from the configuration manager into the static application configuration
 * while the application object is being constructed. It validates a license file when compliance
 * mode or the HRM feature is on, and shows a splash screen on its own STA thread once the
 * instance-count check passes. License, instance-check and missing-configuration failures set an
 * exit flag and request shutdown. OnStartup registers domain-wide exception handlers and then
 * returns early if that flag is set; otherwise it waits for the splash window, applies default
 * communication settings and a default animation frame rate, and runs the bootstrapper.
 * Dispatcher, first-chance and unhandled exceptions are logged, and the dispatcher and unhandled
 * cases are also shown in dialogs.
 */
namespace Agilent.AriaMx
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Xml.Serialization;

    using Agilent.AriaMx.CommonControls;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Util;

    using Microsoft.Practices.Prism;

    /// <summary>
    /// Interaction logic for App
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Assigned by the splash thread, so the window belongs to that thread and other threads
        /// must reach it through its Dispatcher.
        /// </summary>
        public static AriaMxSplashScreen Splash { get; internal set; }

        public App()
        {
            HwndSource hs = new HwndSource(new HwndSourceParameters());
          
            //Set software version
            ApplicationConfigurations.SoftwareVersion = FileVersionInfo.GetVersionInfo((Assembly.GetEntryAssembly().Location));

            // The culture is applied before any localized string, such as the product names or
            // error messages below, is read.
            LocalizationManager.UpdateNewCulture(Thread.CurrentThread.CurrentUICulture);

            // Get the section from xml and set all the value in Application Configuration.
            if (AriaMxConfigurationManager.Current.ApplicationConfiguration != null)
            {
                // A missing setting falls back to "False" through the null-coalescing operator,
                // and text that is not a boolean leaves the flag false because TryParse writes
                // false on failure.
                bool isOpacitySetting = false;
                bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("RenderModeSoftwareOnly")
                                             ?? "False", out isOpacitySetting);

                // overriding the opacity masker issue by setting the render mode as Software
                if (isOpacitySetting)
                {
                    // Applies to the whole process, and is set here, before the splash or main
                    // window exists.
                    RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                }

                // Must be stored before LicenseValidation runs, because that method decides from
                // this flag and the HRM flag whether a license is checked at all.
                bool isApplicationInComplianceMode = false;
                bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("EnableComplianceMode")
                                             ?? "False", out isApplicationInComplianceMode);

                ApplicationConfigurations.InComplianceMode = isApplicationInComplianceMode;

                bool enableHRMFeature = false;
                bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("EnableHRMFeature")
                                             ?? "False", out enableHRMFeature);
                ApplicationConfigurations.EnableHRMFeature = enableHRMFeature;

                // There is no fallback text here, but bool.TryParse on null returns false and
                // writes false, so a missing setting also disables the feature.
                bool isKeepCompletedExperimentEnabled;
                bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("KeepCompletedExperimentOnInstrument"), out isKeepCompletedExperimentEnabled);

                ApplicationConfigurations.KeepCompletedExperimentOnInstrument = isKeepCompletedExperimentEnabled;

                // A missing or non-numeric value makes TryParse write 0, so the stored timeout
                // becomes 0 seconds.
                int requestMissingDataTimeout;
                int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("RequestMissingDataTimeoutInSeconds"), out requestMissingDataTimeout);

                ApplicationConfigurations.RequestMissingDataTimeoutInSeconds = requestMissingDataTimeout;

                //License Validation 
                LicenseValidation();

                // setting application version
                var version = (ApplicationVersions)Enum.Parse(typeof(ApplicationVersions), AriaMxConfigurationManager.Current.GetAppSetting("ApplicationVersion"), true);
                // The preceding Enum.Parse ignores case and throws for an unknown name, so only
                // recognized values reach this switch.
                switch (version)
                {
                    case ApplicationVersions.AriaMx:
                        ApplicationConfigurations.ApplicationVersion = LocalizationManager.Mx;
                        break;

                    case ApplicationVersions.AriaDx:
                        ApplicationConfigurations.ApplicationVersion = LocalizationManager.Dx;
                        break;

                    case ApplicationVersions.AriaYQ:
                        ApplicationConfigurations.ApplicationVersion = LocalizationManager.YQBio;
                        break;

                    // Reached only for a value that parses but is not listed, for example a
                    // numeric string such as "7", which Enum.Parse turns into an undefined enum
                    // value.
                    default:
                        Logger.Log(@"Mode Not Recognized");
                        throw new ArgumentException(@"Mode Not Recognized");
                }

                // The initial 0.10 is used only when the setting is missing; text that fails to
                // parse makes TryParse write 0. The invariant culture keeps "0.10" meaning the
                // same under any UI culture.
                double noiseCutoffMarginPercent = 0.10;
                double.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("NoiseCutoffMarginPercent")
                                          ?? "0.10",
                                          NumberStyles.Float | NumberStyles.AllowThousands,
                                          CultureInfo.InvariantCulture,
                                          out noiseCutoffMarginPercent);

                ApplicationConfigurations.NoiseCutoffMarginPercent = noiseCutoffMarginPercent;

                // Show Splash Window
                string message = null;
                // When another instance is found, CanInstanceRun has already requested shutdown
                // and returns false with no message, so a dialog is shown only for errors.
                if (CanInstanceRun(ref message))
                {
                    // The splash event is created only here; if the splash is skipped the event
                    // stays null and OnStartup does not wait.
                    StartSplashThread();
                }
                else if (message != null)
                {
                    m_exitApplication = true;
                    MessageBox.Show(message, LocalizationManager.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                }

                // Contains compatible firmware version afte refreshing, application need to be closed to do so.
                int version1;
                // A missing or non-numeric setting falls back to 1802. This still runs after a
                // shutdown request above, because the constructor continues.
                version1 = int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("CompatibleFirmwareVersion"),
                    out version1) ? version1 : 1802;

                ApplicationConfigurations.CompatibleFirmwareVersion = version1;

                // Returning here skips the configuration-failure handling below.
                return;
            }

            // Reached only when the configuration manager has no application configuration.
            m_exitApplication = true;
            MessageBox.Show(LocalizationManager.LoadConfigFailedMessage, LocalizationManager.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Signalled by the splash thread once Splash has been assigned and shown; null when no
        /// splash was started.
        /// </summary>
        private AutoResetEvent m_splashScreenCreatedAutoResetEvent;
        /// <summary>
        /// Set by every path above that requests shutdown, so OnStartup can skip the rest of
        /// startup.
        /// </summary>
        private bool m_exitApplication;

        /// <summary>
        /// Per-thread re-entry guard. Logging inside the first-chance handler can itself throw,
        /// which raises another first-chance exception on the same thread and would otherwise
        /// recurse.
        /// </summary>
        [ThreadStatic]
        private static bool s_inFirstChanceHandler;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //For debugging on Test machines. Please do not delete
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;

            // Both handlers are attached before the early return, so they are active even while
            // the application is shutting down.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            if (m_exitApplication)
            {
                return;
            }

            // The splash runs on a background thread, so only the main window's closing ends the
            // application.
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;

            if (this.m_splashScreenCreatedAutoResetEvent != null)
            {
                // Blocks the UI thread until the splash thread has assigned and shown Splash, so
                // code started by the bootstrapper can use it. The event is waited on once and
                // then released.
                this.m_splashScreenCreatedAutoResetEvent.WaitOne();
                this.m_splashScreenCreatedAutoResetEvent.Close();
            }

            InitializeComSettings();

            // Sets 40 as the default DesiredFrameRate for every timeline that does not set its
            // own. WPF allows this metadata override only once per type, so this code must not run
            // twice.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                   typeof(Timeline),
                   new FrameworkPropertyMetadata { DefaultValue = 40 });
            var bootStrapper = new AriaMxBootStrapper();
            bootStrapper.Run();
        }

        public static void InitializeComSettings()
        {
            AriaMxConfigurationManager.Current.ComSettings = ComSettings.Default;
        }

        /// <summary>
        /// Check multiple instance running on machine
        /// We allow to run only instance running in machine
        /// </summary>
        private bool CanInstanceRun(ref string errorMessage)
        {
            try
            {
                // The result includes the current process, so one running instance gives a count
                // of 1.
                var currentProcess = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);

                bool exceptionalCase;

                // With MaxAppCount "2" and three processes of this name, 3 > 2 marks the launch as
                // exceptional. A non-numeric value makes Convert.ToInt32 throw, and the general
                // catch returns that exception's message.
                var appCount = AriaMxConfigurationManager.Current.GetAppSetting("MaxAppCount");
                if (appCount != null)
                {
                    exceptionalCase = currentProcess.Count() > Convert.ToInt32(appCount);
                }
                else
                {
                    exceptionalCase = currentProcess.Count() > 1;
                }

                if (exceptionalCase)
                {
                    // Picks the most recently started other instance, and that window is brought
                    // forward and flashed.
                    var process = currentProcess.Where(p => p.Id != Process.GetCurrentProcess().Id)
                        .OrderBy(p => p.StartTime)
                        .Last();

                    // http://www.codeproject.com/Tips/67375/How-to-bring-a-window-to-the-top-in-WPF
                    WindowHelper.SetForegroundWindow(process.MainWindowHandle);
                    WindowHelper.Flash(process.MainWindowHandle, 5);

                    // http://stackoverflow.com/questions/11493311/how-do-i-close-a-wpf-application-correctly
                    m_exitApplication = true;
                    // Returns false without setting errorMessage, so the constructor shows no
                    // error dialog for this case.
                    Application.Current.Shutdown();
                    return false;
                }
            }
            catch (Win32Exception ex)
            {
                // Win32 failures from the process queries are reported with the localized
                // launch-failed text instead of the raw exception message.
                Logger.Log(ex);
                errorMessage = LocalizationManager.GetLocalizedString("AppLaunchFailedMessage");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// WPF windows need an STA thread. Marking the thread as background keeps it from holding
        /// the process open after the main window closes.
        /// </summary>
        private void StartSplashThread()
        {
            this.m_splashScreenCreatedAutoResetEvent = new AutoResetEvent(false);
            var splashThread = new Thread(this.SplashThread);
            splashThread.IsBackground = true;
            splashThread.SetApartmentState(ApartmentState.STA);
            splashThread.Start();
        }

        /// <summary>
        /// Runs on the splash thread. Dispatcher.Run keeps the message loop of this thread alive so
        /// the splash stays responsive, and Set is called after Show so the waiting UI thread sees
        /// Splash assigned.
        /// </summary>
        private void SplashThread()
        {
            Splash = new AriaMxSplashScreen();
            Splash.ShowActivated = true;
            Splash.Show();
            this.m_splashScreenCreatedAutoResetEvent.Set();
            Dispatcher.Run();
        }

        /// <summary>
        /// Validates the license.
        /// </summary>
        /// <remarks>This method validation the licenced based on the encryption of the host id.</remarks>
        private void LicenseValidation()
        {
            var licenseError = LocalizationManager.GetLocalizedString("LicenseValidationError");
            // Does nothing unless compliance mode or the HRM feature is on.
            if (ApplicationConfigurations.InComplianceMode || ApplicationConfigurations.EnableHRMFeature)
            {
                try
                {
                    // NOTE: For Electra paired instruments, the host ID will have to read from the CL1 machine.
                    var hostID = LicenseHelper.GetSafeHostID(2);

                    ApplicationConfigurations.HostID = hostID;

                    // Looks for the license next to the executing assembly first, then in the
                    // default application file location.
                    var licenseFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        "AriaMx.lic");

                    if (!File.Exists(licenseFilePath))
                    {
                        licenseFilePath = Path.Combine(ApplicationConfigurations.DEFAULT_APP_FILE_LOCATION,
                            "AriaMx.lic");

                        if (!File.Exists(licenseFilePath))
                        {
                            // A missing license in both places is thrown here and turned into the
                            // error dialog by the catch below.
                            throw new Exception(LocalizationManager.GetLocalizedString("NoLicenseError"));
                        }
                    }

                    // Each enabled feature is checked with its own value, 1 for HRM and 0 for
                    // compliance. With both enabled, the HRM check runs first and any nonzero
                    // result is put into the localized error text.
                    int compLicenseValue = -1;

                    if (ApplicationConfigurations.EnableHRMFeature)
                    {
                        compLicenseValue = 1;

                        var valResult = LicenseHelper.ValidateLicense(hostID, licenseFilePath, compLicenseValue);

                        if (valResult != 0)
                        {
                            throw new Exception(string.Format(licenseError, valResult.ToString()));
                        }
                    }

                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        compLicenseValue = 0;

                        var valResult = LicenseHelper.ValidateLicense(hostID, licenseFilePath, compLicenseValue);

                        if (valResult != 0)
                        {
                            throw new Exception(string.Format(licenseError, valResult.ToString()));
                        }
                    }

                    // Stores the license text with platform newlines, backslashes and tabs
                    // removed. For example, "ab" + NewLine + "\tc\\d" becomes "abcd", while a lone
                    // "\n" is kept when it does not match NewLine.
                    using (StreamReader sr = new StreamReader(licenseFilePath))
                    {
                        var readString = sr.ReadToEnd();

                        var removeNewLineChars = readString.Replace(System.Environment.NewLine, "");
                        removeNewLineChars = removeNewLineChars.Replace(@"\", "");
                        removeNewLineChars = removeNewLineChars.Replace("\t", "");

                        ApplicationConfigurations.LicenceFile = removeNewLineChars;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing file or a rejected license, flags exit,
                    // shows the message and requests shutdown.
                    this.m_exitApplication = true;
                    MessageBox.Show(ex.Message, LocalizationManager.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                }
            }
        }

        // http://stackoverflow.com/questions/4209883/wpf-global-exception-handler
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Log(e.Exception);

            var exceptionString = new StringBuilder();
            // Arguments go into the localized format as exception type, stack trace and message,
            // in that order.
            exceptionString.AppendLine(string.Format(LocalizationManager.GetLocalizedString("UnhandledExceptionError"),
                e.Exception.GetType(),
                e.Exception.StackTrace,
                e.Exception.Message));

            // Only one level of inner exception is logged, and only its stack trace is added to
            // the dialog text.
            if (e.Exception.InnerException != null)
            {
                Logger.Log(e.Exception.InnerException);

                exceptionString.AppendLine(e.Exception.InnerException.StackTrace);
            }

            // The dialog is owned by the main window, so it stays on top of it while shown
            // modally.
            var dialog = new MessageBoxCustom(exceptionString.ToString(), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
            dialog.Dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Give the logger for the the exception and writes into the file.
        /// </summary>
        /// <param name="sender">The object which got the exeception.</param>
        /// <param name="e">The <see cref="FirstChanceExceptionEventArgs" /> instance containing the event data.</param>
        /// <remarks>This method is for debugging purpose only.</remarks>
        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // Skips exceptions raised while this handler is already logging on the same thread.
            if (s_inFirstChanceHandler)
            {
                return;
            }

            s_inFirstChanceHandler = true;
            try
            {
                Logger.LogToTemp(string.Format(
                        "\r\nMessage: {0} \r\n StackTrace: {1} \r\n", e.Exception.Message, e.Exception.StackTrace.ToString()));
            }
            catch (Exception exception)
            {
                // If the temp log fails, the failure is written through the regular logger
                // instead.
                Logger.Log(exception.ToString());
            }
            finally
            {
                // Cleared in finally so later exceptions on this thread are logged again.
                s_inFirstChanceHandler = false;
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // The exception can arise on any thread, so the dialog is marshalled to the UI
                // dispatcher. Invoke is synchronous, so the faulting thread waits until the dialog
                // is dismissed.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var dialog = new MessageBoxCustom(LocalizationManager.FatalErrorClosingApplication, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    dialog.Dialog.Owner = Application.Current.MainWindow;
                    dialog.ShowDialog();
                }));
            }
            catch (Exception exception)
            {
                // Failures while showing the dialog, such as a dispatcher that is no longer
                // available, are only logged.
                Logger.Log(exception.ToString());
            }
        }
    }
}
