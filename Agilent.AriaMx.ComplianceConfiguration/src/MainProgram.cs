using System;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Xml.Linq;
using Agilent.AriaMx.Infrastructure;
using System.Collections.Generic;
using Agilent.AriaMx.Storage;
using System.Reflection;

namespace Agilent.AriaMx.ComplianceConfiguration
{
    class MainProgram
    {
        //used to serialize the connection properties.
        const string KEY = "key";
        const string VALUE = "value";
        const string APPSETTINGS = "appSettings";
        const string DATABASEHOSTS = "DatabaseHosts";
        const string ENABLECOMPLIANCEMODE = "EnableComplianceMode";

        //parameters to be passed by the installer from the command line.
        const string SERVER_NAME_PARM = "s";
        const string USER_NAME_PARM = "u";
        const string PASSWORD_PARM = "p";
        const string DATABASE_NAME_PARM = "d";
        const string COMPLIANCE_PARM = "compliance";
        const string HRM_PARM = "isenablehrm";
        const string SOL_APP_CONFIG = "";
        const string VS_DEBUG_MODE_APP_CONFIG = "Agilent.AriaMx.vshost.exe.Config";
        const string APP_CONFIG = "Agilent.AriaMx.exe.Config";
        const string INSTALLER_ERROR_LOG = @"AriaMxInstallerError.log";

        private const string LOCAL = "(local)";
        static PGPPackage s_package = new PGPPackage();
        static String s_databaseHostsValue;
        static String s_complianceValue;
        static Arguments s_arguments;
        static String s_enableHRMFeatures;
        const string ENABLEHRMFEATURES = "EnableHRMFeature";

        const string APPLICATION_MODE_PARM = "applicationmode";
        const string APPLICATIONVERSION = "ApplicationVersion";
        static String s_applicationMode;
        /// <summary>
        /// this program is used to take care of all the commands that come from the kit. it basically 
        /// does all the stuff to configure the compliance package.
        /// </summary>
        internal static void Main(string[] args)
        {

            // Not read below.
            string exePath = Assembly.GetExecutingAssembly().Location;
            try
            {
                #region Compliance and Analys Module Configuration
                s_arguments = new Arguments(args);
                List<string> configFiles = new List<string>();
                //add the location of the production configuration file.
                configFiles.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Agilent\\Agilent Aria", APP_CONFIG));
                //make sure we have data to work with. we loop through all the configuration files found
                //transforming the values as needed.
                GenerateConfigurationValues();
                foreach (String configfile in configFiles)
                {
                    if (File.Exists(configfile))
                    {
                        UpdateConfigurationFile(configfile);
                    }

                }
                #endregion

            }
            catch (Exception ex)
            {
                //to generate a log with all the possible error that we can find from the installer.
                GenerateLogFile(ex);
            }

        }

        /// <summary>
        /// This function drops error logs in the users temp folder in case something is wrong within the installer
        /// </summary>
        /// <param name="ex">the possible exeption found in error</param>
        private static void GenerateLogFile(Exception ex)
        {
            string result = CreateLogEntry(ex);
            //Logs are dropping in the temp folder.
            string path = Path.GetTempPath();
            string filePath = Path.Combine(path, INSTALLER_ERROR_LOG);
            // Appends, so entries from repeated runs build up in the same file.
            using (StreamWriter w = File.AppendText(filePath))
            {
                w.WriteLine(result);
            }
        }

        public static String CreateLogEntry(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Environment.NewLine);
            sb.AppendFormat("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
            sb.Append(Environment.NewLine);
            sb.Append("---------------------------------------");
            sb.Append(Environment.NewLine);
            CreateExceptionString(sb, ex, String.Empty);

            return sb.ToString();
        }

        /// <summary>
        /// Each nested inner exception is indented four more spaces and its header starts with
        /// "Inner ", so the chain reads as a tree.
        /// </summary>
        private static void CreateExceptionString(StringBuilder sb, Exception ex, String indent)
        {
            if (indent == null)
            {
                indent = String.Empty;
            }
            else if (indent.Length > 0)
            {
                sb.AppendFormat("{0}Inner ", indent);
            }
            sb.AppendFormat("Exception Found:");
            sb.Append(Environment.NewLine);
            sb.AppendFormat("{0}Type: {1}", indent, ex.GetType().FullName);
            sb.Append(Environment.NewLine);
            sb.AppendFormat("{0}Message: {1}", indent, ex.Message);
            sb.Append(Environment.NewLine);
            sb.AppendFormat("{0}Source: {1}", indent, ex.Source);
            sb.Append(Environment.NewLine);
            sb.AppendFormat("{0}Stacktrace: {1}", indent, ex.StackTrace);
            if (ex.InnerException != null)
            {
                sb.Append(Environment.NewLine);
                CreateExceptionString(sb, ex.InnerException, indent + "    ");
            }

        }
        /// <summary>
        /// this will take the arguments transform them 
        /// and create a valid connection string.
        /// </summary>
        private static void GenerateConfigurationValues()
        {
            try
            {
                // The indexer throws KeyNotFoundException when any of /s, /u, /p or /d is absent.
                // The catch below then returns, so the compliance, HRM and mode switches are not
                // applied either.
                String serverName = s_arguments.Parameters[SERVER_NAME_PARM];
                String user = s_arguments.Parameters[USER_NAME_PARM];
                String password = s_arguments.Parameters[PASSWORD_PARM];
                String database = s_arguments.Parameters[DATABASE_NAME_PARM];

                // serverName should contain only ipaddress or ipaddress\instancename
                // If host name is given instead of ipaddress, resolve it.
                string serverPart;
                var parts = serverName.Split('\\');
                if (parts.Length >= 1) serverPart = parts[0];
                else serverPart = string.Empty;

                string resolvedServerIP = null;
                if (ApplicationConfigurations.TryResolveIpAddress(serverPart, out resolvedServerIP))
                {
                    if (parts.Length > 1) // Instance name is given too.
                        serverName = resolvedServerIP + @"\" + parts[1]; // Use ipaddress\instancename as serverName.
                    else
                        serverName = resolvedServerIP; // Use resolved ip as serverName.
                }

                // All four values must be non-empty. Otherwise s_databaseHostsValue stays null and
                // the DatabaseHosts entry is left unchanged.
                if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(database))
                {
                    //SerializeDatabaseHostConfiguration is expecting databaseName next to serverName.
                    string connectionString = DatabaseHosts.SerializeDatabaseHostConfiguration(serverName, database, user, password);

                    s_databaseHostsValue = EncryptToBase64String(connectionString);
                }
            }
            catch (KeyNotFoundException)
            {
                //if any parameter is missing we cant continue with the config file
                return;
            }

            //finally we parse the compliance parm to be enabled.
            //we need to have all the parms available to move on. database information and the compliance flag.
            if (s_arguments.Parameters.ContainsKey(COMPLIANCE_PARM) && !String.IsNullOrEmpty(s_arguments.Parameters[COMPLIANCE_PARM]) && !String.IsNullOrEmpty(s_databaseHostsValue))
            {
                s_complianceValue = s_arguments.Parameters[COMPLIANCE_PARM];
            }
            if (s_arguments.Parameters.ContainsKey(HRM_PARM) && !String.IsNullOrWhiteSpace(s_arguments.Parameters[HRM_PARM]))
            {
                // Omitting the switch leaves the file's current value in place.
                s_enableHRMFeatures = s_arguments.Parameters[HRM_PARM];
            }
            if (s_arguments.Parameters.ContainsKey(APPLICATION_MODE_PARM) && !String.IsNullOrWhiteSpace(s_arguments.Parameters[APPLICATION_MODE_PARM]))
            {
                // This value is written under the ApplicationVersion key, not a key named after
                // the mode.
                s_applicationMode = s_arguments.Parameters[APPLICATION_MODE_PARM];
            }
        }
        /// <summary>
        /// this method will load and correctly modify the xml.config file
        /// by using xml linq.
        /// </summary>
        /// <param name="configFilePath">path of the configuration file to update</param>
        internal static void UpdateConfigurationFile(string configFilePath)
        {
            // When nothing was supplied, the file is neither loaded nor saved, so its formatting
            // and timestamp stay untouched.
            if (!String.IsNullOrEmpty(s_databaseHostsValue) || !String.IsNullOrEmpty(s_complianceValue) || !String.IsNullOrEmpty(s_enableHRMFeatures) || !String.IsNullOrEmpty(s_applicationMode))
            {
                XDocument configXmlDom = XDocument.Load(configFilePath);
                // Matches appSettings at any depth. The element-name comparison is exact and
                // case-sensitive.
                var appSettings = from element in configXmlDom.Descendants()
                                  where element.Name == APPSETTINGS
                                  select element;

                //update the connection string's if availables
                if (!String.IsNullOrEmpty(s_databaseHostsValue))
                {
                    // SingleOrDefault throws if the key appears twice. A key that is absent is
                    // left alone and no new entry is created.
                    XElement databaseHostsNode = appSettings.Elements().Where(el => (string)el.Attribute(KEY) == DATABASEHOSTS).SingleOrDefault();
                    if (databaseHostsNode != null)
                    {
                        databaseHostsNode.Attribute(VALUE).Value = s_databaseHostsValue;
                    }
                }

                //update the compliance value
                if (!String.IsNullOrEmpty(s_complianceValue))
                {
                    XElement complianceNode = appSettings.Elements().Where(el => (string)el.Attribute(KEY) == ENABLECOMPLIANCEMODE).SingleOrDefault();
                    if (complianceNode != null)
                    {
                        complianceNode.Attribute(VALUE).Value = s_complianceValue;
                    }
                }
                if (!String.IsNullOrEmpty(s_enableHRMFeatures))
                {
                    XElement hrmNode = appSettings.Elements().Where(el => (string)el.Attribute(KEY) == ENABLEHRMFEATURES).SingleOrDefault();
                    if (hrmNode != null)
                    {
                        hrmNode.Attribute(VALUE).Value = s_enableHRMFeatures;
                    }
                }
                //update the Application Mode  value
                if (!String.IsNullOrEmpty(s_applicationMode))
                {
                    XElement complianceNode = appSettings.Elements().Where(el => (string)el.Attribute(KEY) == APPLICATIONVERSION).SingleOrDefault();
                    if (complianceNode != null)
                    {
                        complianceNode.Attribute(VALUE).Value = s_applicationMode;
                    }
                }
                //finally save the config file.
                configXmlDom.Save(configFilePath);
            }

        }

        /// <summary>
        /// this function take care of the password encryption before writting the value to the config file.
        /// </summary>
        /// <param name="inputString">the text to encrypt</param>
        /// <returns>the encrypted text as a base64 string</returns>
        private static string EncryptToBase64String(String inputString)
        {
            string encryptedString;
            // The text is encoded as UTF-8 before encryption, so reading it back must decode the
            // same way after decrypting the Base64 value.
            var writeStream = new MemoryStream(Encoding.UTF8.GetBytes(inputString));
            Stream inputfiles = writeStream;
            Stream outputFile = new MemoryStream();
            // Passed by ref, so the package may replace either stream. That is why outputFile is
            // cast only after this call and both are disposed afterwards.
            s_package.Encrypt(ref inputfiles, ref outputFile);
            encryptedString = Convert.ToBase64String(((MemoryStream)outputFile).ToArray());
            inputfiles.Dispose();
            outputFile.Dispose();
            return encryptedString;
        }
    }
}
