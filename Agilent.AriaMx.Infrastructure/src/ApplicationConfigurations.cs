/*
 * Holds the application's global settings: constant setting-key names, formats and limits; static
 * auto-properties that other code sets and reads as shared process-wide state; and read-only
 * properties that recompute their value on every access from app settings, user preferences, the
 * command line or the installed Excel version. Helper methods build the e-signature text from the
 * current user and map the first plate's protocol type to a localized experiment type name. They
 * also resolve an IP literal or "localhost" to a short host name by reverse DNS, and map the
 * ApplicationVersion setting to a product name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Util;

using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Every member is static, and the auto-properties do no validation, so the value that was set
    /// last is what every reader sees.
    /// </summary>
    public class ApplicationConfigurations
    {
        #region Constants

        /// <summary>
        /// These two separators are what ExportDecimalSeparator returns, depending on the user's
        /// export preference.
        /// </summary>
        private const string POINT = ".";

        private const string COMMA = ",";

        /// <summary>
        /// Max Rows in XLSX Excel Sheet
        /// </summary>
        public const int EXCEL_MAX_ROWS_XLSX = 1048576;

        /// <summary>
        /// Max Rows in XLS Excel Sheet
        /// </summary>
        public const int EXCEL_MAX_ROWS_XLS = 65536;

        /// <summary>
        /// Only the key names of these account and signature settings are defined here; this class
        /// does not read their values.
        /// </summary>
        public const string APPKEY_PASSWORD_CHANGE_DAYS = "PasswordChangeDays";

        public const string APPKEY_DISABLE_USER_ATTEMPTS = "DisableUserAttempts";

        public const string APPKEY_AUTO_LOCKOUT_MINUTES = "AutoLockoutMinutes";

        public const string APPKEY_ENABLE_SIGNATURE = "EnableSignature";

        public const string AUTORENAME_RESTORE_APPKEY = "AutoRenameRestore";

        public const string APPKEY_ENABLE_USER_ATTEMPTS = "EnableUserAttempts";

        public const string APPKEY_ENABLE_LOCKOUT_MINUTES = "EnableAutoLockout";

        public const string APPKEY_ENABLE_PASSWORD_CHANGE = "EnablePromptPasswordChange";
        /// <summary>
        /// DateTime formats used in XAML
        /// </summary>
        public const string DATE_TIME_FORMAT = "dd MMM yyyy  HH:mm:ss";

        public const string XAML_DATE_TIME_FORMAT = "{0:dd MMM yyyy  HH:mm:ss}";
        /// <summary>
        /// Same layout as DATE_TIME_FORMAT but with underscores in place of colons, which Windows
        /// does not allow in file names.
        /// </summary>
        public const string FILENAME_DATE_TIME_FORMAT = "dd MMM yyyy  HH_mm_ss";

        /// <summary>
        /// regular expresion for password validation
        /// </summary>
        public const string PASSWORD_REGEXPRESSION = "^.*(?=.{6,})(?=.*[a-z])(?=.*[\\d]).*$";

        /// <summary>
        /// Accepts only letters, digits, spaces, underscores and hyphens; because of the *
        /// quantifier an empty name matches as well.
        /// </summary>
        public const string USERNAME_REGEXPRESSION = "^[\\ A-Za-z0-9_-]*$";

        /// <summary>
        /// arguemnt used to set internal mode as true
        /// </summary>
        public const string INTERNAL_COMMANDLINE = "/internal";

        /// <summary>
        /// Session Manager import/export content maximum number of plates allowed
        /// </summary>
        public const string IMPORT_MAXIMUM_LIMIT = "ImportMaximumLimit";
        /// <summary>
        /// Like IMPORT_MAXIMUM_LIMIT, this is a setting key name, not the limit itself.
        /// </summary>
        public const string EXPORT_MAXIMUM_LIMIT = "ExportMaximumLimit";
        public const int WARNING_MESSAGE_LIMIT = 10;

        /// <summary>
        /// Month, day, hour, minute and second are not zero-padded, and the hour is on a 12-hour
        /// clock followed by the AM/PM designator.
        /// </summary>
        public const string RUN_DATE_FORMAT = "M/d/yyyy h:m:s tt";

        public const string ENABLE_HRM_FEATURES = "EnableHRMFeature";

        public static bool InComplianceMode { get; set; }

        public static string DEFAULT_APP_FILE_LOCATION
        {
            get
            {
                // Recomputed on each read: the shared public Documents folder joined with the
                // localized generic application name, so the path follows the current
                // localization.
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), LocalizationManager.GenericApplicationName);
            }
        }

        public static string DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION
        {
            get
            {
                // The Experiments subfolder under DEFAULT_APP_FILE_LOCATION, rebuilt on every
                // read.
                return Path.Combine(DEFAULT_APP_FILE_LOCATION, "Experiments");
            }
        }

        /// <summary>
        /// Release Version of the application
        /// </summary>
        public static FileVersionInfo SoftwareVersion { get; set; }

        /// <summary>
        /// Firmware Version of the application
        /// </summary>
        public static FileVersionInfo FirmwareVersion { get; set; }

        /// <summary>
        /// HostID of the License Key
        /// </summary>
        public static string HostID { get; set; }

        /// <summary>
        /// Contains full path of the license file
        /// </summary>
        public static string LicenceFile { get; set; }

        /// <summary>
        /// given access HRM Setup,DLG/Dx Library
        /// </summary>
        public static bool EnableHRMFeature { get; set; }

        public static string ApplicationVersion { get; set; }

        public static int LARGE_FILE_SIZE_LIMIT
        {
            get
            {
                // When the LargeFileSizeLimit setting is absent, the fallback string is
                // 1024*1024*1.5 = 1572864 bytes. A setting that is present but not an integer
                // fails TryParse and yields 0, not the fallback.
                int outVal = 0;
                // default to 1.5MB
                int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("LargeFileSizeLimit") ?? (1024 * 1024 * 1.5).ToString(), out outVal);
                return outVal;
            }
        }


        public static bool KeepCompletedExperimentOnInstrument { get; set; }

        public static int RequestMissingDataTimeoutInSeconds { get; set; }

        public static int CompatibleFirmwareVersion { get; set; }

        public static int ExportMaximumRows {
            get {
                // Queried anew on every read: Excel major versions below 12 get the XLS cap of
                // 65536 rows, and 12 and above get the XLSX cap of 1048576.
                var majorVersion = OfficeComponentsVersion.GetMajorVersion(OfficeComponentsVersion.GetComponentPath(OfficeComponentsVersion.OfficeComponent.Excel));
                if (majorVersion < 12)
                    return EXCEL_MAX_ROWS_XLS;
                else
                  return EXCEL_MAX_ROWS_XLSX;
            }

        }

        /// <summary>
        /// Noise Cutoff Margin to represent noise line as ** value in worksheet 
        /// </summary>
        public static double NoiseCutoffMarginPercent { get; set; }
        #endregion

        #region Public Methods
        public static string GenerateNewUniqueId()
        {
            // Guid.ToString() gives the 36-character form of 32 hex digits in hyphen-separated
            // groups of 8-4-4-4-12.
            return Guid.NewGuid().ToString();
        }


        public static bool IsInternalMode
        {
            get
            {
                //// Get the command line arguments that were passed to app.
                var comArgs = Environment.GetCommandLineArgs();
                // Contains on the argument array is an exact, case-sensitive match, so only the
                // literal /internal counts and "/INTERNAL" does not; index 0 of the array is the
                // executable path.
                return comArgs.Contains(INTERNAL_COMMANDLINE);
            }
        }

        public static string ExportDecimalSeparator
        {
            // A new UserPreferenceConfiguration is built on each read, so a changed preference
            // applies on the next call; true gives "." and false gives ",".
            get { return new UserPreferenceConfiguration().IsExportDecimalPoint ? POINT : COMMA; }
        }

        /// <summary>
        /// Returns e-signature (Authenticated By) of the current session user
        /// </summary>
        /// <returns></returns>
        public static string GetESignature()
        {
            // If the locator yields null, the signature is an empty string; otherwise it is the
            // localized ApprovedBy text, a space, then the current user's full name.
            IAccessControlService accessControlService = ServiceLocator.Current.GetInstance<IAccessControlService>();
            if (accessControlService == null)
                return string.Empty;

            return LocalizationManager.ApprovedBy + " " + accessControlService.CurrentUserDetails.FullName;
        }

        public static string GetExperimentType(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            // Starts as the localized unassigned name in angle brackets. That value is returned
            // when the model is null, has no plates, has a null first plate, or has a protocol
            // type with no case below.
            string defaultValue = string.Format("<{0}>", LocalizationManager.UnassignedExperimentType);
            string experimentType = defaultValue;
            if (multiPlateRunScreenSetModel != null && multiPlateRunScreenSetModel.PlateCount > 0 && multiPlateRunScreenSetModel[0] != null)
            {
                // Only the first plate decides the experiment type; the other plates are not
                // consulted.
                switch (multiPlateRunScreenSetModel[0].OriginalProtocolType)
                {
                    case ProtocolType.AlleleDiscriminationRealTime:
                        experimentType = LocalizationManager.AlleleDiscriminationRealTimeExperimentType;
                        break;
                    // A new allele discrimination experiment tells its chemistry by the probe flag.
                    case ProtocolType.AlleleDiscrimination:
                        experimentType = multiPlateRunScreenSetModel[0].OriginalProtocolInfo.IsAlleleDiscriminationFluorescenceProbe
                            ? LocalizationManager.AlleleDiscriminationFluorescenceProbeExperimentType
                            : LocalizationManager.AlleleDiscriminationRealTimeExperimentType;
                        break;
                    // Plate read (Convert > Allele Fluorescence Probe) shares the fluorescence-probe name.
                    case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                    case ProtocolType.AlleleDiscriminationPlateRead:
                        experimentType = LocalizationManager.AlleleDiscriminationFluorescenceProbeExperimentType;
                        break;
                    case ProtocolType.QualificationTestResults:
                        experimentType = LocalizationManager.QualificationTestResultsExperimentType;
                        break;
                    case ProtocolType.QPCRdsDNABindingDye:
                        experimentType = LocalizationManager.QPCRdsDNABindingDyeExperimentType;
                        break;
                    case ProtocolType.QPCRFluorescentProbe:
                        experimentType = LocalizationManager.QPCRFluorescentProbeExperimentType;
                        break;
                    case ProtocolType.ComparativeQuantitation:
                        experimentType = LocalizationManager.ComparativeQuantitation;
                        break;
                    case ProtocolType.UserDefined:
                        experimentType = LocalizationManager.UserDefined;
                        break;
                    case ProtocolType.HRMCalibrationPlate:
                        experimentType = LocalizationManager.HRMCalibrationPlateExperimentType;
                        break;
                }
            }
            return experimentType;
        }
        #endregion


        /// <summary>
        /// Only a numeric IP literal or "localhost" is accepted; any other name returns false. On
        /// success, hostName holds the reverse-lookup name up to its first dot, or the whole
        /// address where the lookup answers with it.
        /// </summary>
        public static bool TryResolveIpAddress(string inputIpAddress, out string hostName)
        {
            hostName = String.Empty;

            // A null input throws here before any lookup; "localhost" in any letter case is
            // replaced by the IPv4 loopback so that it passes the numeric parse below.
            if (inputIpAddress.Equals("localhost", StringComparison.OrdinalIgnoreCase))
            {
                inputIpAddress = "127.0.0.1";
            }

            IPAddress ipAddress;
            // TryParse accepts IPv4 and IPv6 literals; any host name other than localhost fails
            // here and returns false without a DNS query.
            var parseTry = IPAddress.TryParse(inputIpAddress, out ipAddress);
            if (parseTry)
            {
                IPHostEntry ipHostEntry = null;

                try
                {
                    // Reverse lookup of the parsed address; a SocketException, such as when no
                    // name is found, is logged and turned into false.
                    ipHostEntry = Dns.GetHostEntry(ipAddress.ToString());
                }
                catch (System.Net.Sockets.SocketException se)
                {
                    Logger.Log(se);
                    return false;
                }

                // When the entry lists no addresses, hostName stays empty while the method still
                // returns true.
                if (ipHostEntry != null && ipHostEntry.AddressList.Length > 0)
                {
                    // Only the first label of a name is kept, so "name.domain.tld" becomes "name";
                    // a lookup that answers with the address itself keeps it whole.
                    string[] hostNameWithDomain = ipHostEntry.HostName.Split('.');
                    if (IPAddress.TryParse(ipHostEntry.HostName, out ipAddress))
                    {
                        hostName = ipHostEntry.HostName;
                    }
                    else if (hostNameWithDomain.Length > 0)
                    {
                        hostName = hostNameWithDomain[0];
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            else
            {
                return false;
            }



            return true;


        }

        public static string GetVersion()
        {
            // Unknown or missing ApplicationVersion values fall through to the default "AriaMx";
            // only "AriaYQ" maps to a localized name instead of echoing the setting.
            switch (AriaMxConfigurationManager.Current.GetAppSetting("ApplicationVersion"))
            {
                case "AriaMx":
                    return "AriaMx";
                case "AriaDx":
                    return "AriaDx";
                case "AriaYQ":
                    return LocalizationManager.YQBio;
            }
            return "AriaMx";
        }



    }

}
