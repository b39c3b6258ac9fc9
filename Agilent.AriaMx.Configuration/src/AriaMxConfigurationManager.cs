using System;
using System.Configuration;
using System.IO;

namespace Agilent.AriaMx.Configuration
{
    /// <summary>
    /// Reads and writes the application settings (appSettings) of the program: those of the production
    /// configuration file that the installer's configuration tool edits when it exists, else those of the
    /// program's own .config file. One instance serves the whole process through <see cref="Current"/>.
    /// </summary>
    public class AriaMxConfigurationManager : IAriaMxConfigurationService
    {
        private static readonly object s_lock = new object();
        private static AriaMxConfigurationManager s_current;
        private static string s_productionConfigFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Agilent", "Agilent Aria", "Agilent.AriaMx.exe.Config");

        private readonly System.Configuration.Configuration m_configuration;

        /// <summary>
        /// Opens the production configuration file when it exists, else the .config file of the running
        /// program.
        /// </summary>
        public AriaMxConfigurationManager()
            : this(null)
        {
        }

        /// <summary>
        /// Opens the given .config file; a null path opens the production configuration file when it
        /// exists, else the running program's one.
        /// </summary>
        /// <param name="configFilePath">The path of the .config file.</param>
        public AriaMxConfigurationManager(string configFilePath)
        {
            try
            {
                if (configFilePath == null)
                {
                    configFilePath = File.Exists(ProductionConfigFilePath) ? ProductionConfigFilePath : AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                }

                if (File.Exists(configFilePath))
                {
                    ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                    fileMap.ExeConfigFilename = configFilePath;
                    m_configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                }
            }
            catch (ConfigurationErrorsException)
            {
                m_configuration = null;
            }
        }

        /// <summary>
        /// Gets or sets the path of the production configuration file, which the installer's configuration
        /// tool edits: Agilent.AriaMx.exe.Config in Agilent\Agilent Aria under the common application-data
        /// folder.
        /// </summary>
        public static string ProductionConfigFilePath
        {
            get { return s_productionConfigFilePath; }
            set { s_productionConfigFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the configuration manager of the process.
        /// </summary>
        public static AriaMxConfigurationManager Current
        {
            get
            {
                lock (s_lock)
                {
                    if (s_current == null)
                    {
                        s_current = new AriaMxConfigurationManager();
                    }

                    return s_current;
                }
            }
            set
            {
                lock (s_lock)
                {
                    s_current = value;
                }
            }
        }

        /// <summary>
        /// Gets the application configuration, or null when the .config file could not be loaded.
        /// </summary>
        public System.Configuration.Configuration ApplicationConfiguration
        {
            get { return m_configuration; }
        }

        /// <summary>
        /// Gets or sets the communication settings of the program (its dye configuration).
        /// </summary>
        public ApplicationSettingsBase ComSettings { get; set; }

        /// <summary>
        /// Gets an application setting.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>the value, or null when the key or the configuration is missing</returns>
        public string GetAppSetting(string key)
        {
            if (m_configuration == null)
            {
                return null;
            }

            KeyValueConfigurationElement element = m_configuration.AppSettings.Settings[key];
            return element == null ? null : element.Value;
        }

        /// <summary>
        /// Sets an application setting; a missing key is added.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>true if succeeded, false otherwise</returns>
        public bool SetAppSetting(string key, string value)
        {
            if (m_configuration == null)
            {
                return false;
            }

            KeyValueConfigurationElement element = m_configuration.AppSettings.Settings[key];
            if (element == null)
            {
                m_configuration.AppSettings.Settings.Add(key, value);
            }
            else
            {
                element.Value = value;
            }

            return true;
        }

        /// <summary>
        /// Saves the configuration, and the communication settings when they are set.
        /// </summary>
        /// <param name="mode">The save mode.</param>
        /// <returns>true if succeeded, false otherwise</returns>
        public bool Save(ConfigurationSaveMode mode)
        {
            if (m_configuration == null)
            {
                return false;
            }

            try
            {
                m_configuration.Save(mode);
                ConfigurationManager.RefreshSection("appSettings");
                if (ComSettings != null)
                {
                    ComSettings.Save();
                }

                return true;
            }
            catch (ConfigurationErrorsException)
            {
                return false;
            }
        }
    }
}
