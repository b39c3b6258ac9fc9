/*
 * Finds an Office application's executable through the registry App Paths entries, and reads the
 * major file version of any given file. GetComponentPath maps the enum value to an executable name
 * and reads the default value of that name's App Paths subkey under CurrentUser. If that gives
 * nothing, it tries LocalMachine, and it returns an empty string when neither gives a path.
 * GetMajorVersion is independent of it and returns 0 instead of throwing.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Agilent.AriaMx.Util
{
    public class OfficeComponentsVersion
    {
        /// <summary>
        /// Registy subkey path
        /// </summary>
        private const string RegKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";

        public enum OfficeComponent
        {
            Word,
            Excel,
            PowerPoint,
            Outlook
        }

        /// <summary>
        /// Returns the path of the requested component if the component can be found
        /// on the system. Otherwise an empty string is returned. If both Hive sections
        /// return a string, the CurrentUser section will be used
        /// </summary>
        public static string GetComponentPath(OfficeComponent component)
        {
            string sResult = string.Empty;
            string sComponent = string.Empty;
            switch (component)
            {
                case OfficeComponent.Word:
                    sComponent = "winword.exe";
                    break;
                case OfficeComponent.Excel:
                    sComponent = "excel.exe";
                    break;
                case OfficeComponent.PowerPoint:
                    sComponent = "powerpnt.exe";
                    break;
                case OfficeComponent.Outlook:
                    sComponent = "outlook.exe";
                    break;
            }

            RegistryKey rKey = Registry.CurrentUser;
            try
            {
                // Opened read-only; a missing subkey returns null, leaving sResult empty.
                rKey = rKey.OpenSubKey(RegKey + "\\" + sComponent, false);
                if (rKey != null)
                {
                    // The unnamed default value holds the path; any exception here is swallowed
                    // and sResult stays empty.
                    sResult = rKey.GetValue(string.Empty).ToString();
                }
            }
            catch
            {
            }

            // If nothing is found in the CurrentUser section search in LocalMachine
            rKey = Registry.LocalMachine;
            // A CurrentUser result takes precedence; LocalMachine is read only when that result is
            // empty.
            if (string.IsNullOrEmpty(sResult))
            {
                try
                {
                    rKey = rKey.OpenSubKey(RegKey + "\\" + sComponent, false);
                    if (rKey != null)
                    {
                        sResult = rKey.GetValue(string.Empty).ToString();
                    }
                }
                catch
                {
                }
            }

            if (rKey != null)
            {
                rKey.Close();
            }

            return sResult;
        }

        public static int GetMajorVersion(string path)
        {
            int version = 0;
            if (File.Exists(path))
            {
                try
                {
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
                    version = fileVersionInfo.FileMajorPart;
                }
                catch
                {
                }
            }

            return version;
        }
    }
}
