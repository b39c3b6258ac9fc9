/*
 * Drives the home page. At construction it loads the saved home page settings from user config
 * storage, creating defaults when none exist, and copies the show-on-startup flag into its own
 * state. It also works out which folder holds the home page's HTML files. Two commands set that
 * flag to true or false and save the settings at once. A third command publishes a close event
 * through the event aggregator. The class is exported for composition as non-shared, so each
 * import gets a fresh instance that reloads the settings.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.MainExperiment.Events;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Logging;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Agilent.AriaMx.Module.MainExperiment
{
     /// <summary>
     /// NonShared creation means no instance is reused between importers.
     /// </summary>
     [Export]
     [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HomePageViewModel : QPCRViewModelBase 
    {
        [ImportingConstructor]
        public HomePageViewModel(IEventAggregator eventAggregator,
            IExperimentService experimentService, IUserConfigStorage userConfigManager) : base(eventAggregator, experimentService)
        {
            m_userConfigManager = userConfigManager;                
            // When nothing has been saved, LoadConfig can return null. The flag then keeps its
            // field default of true, and a new settings object is created so later saves have
            // something to write.
            m_homePageConfiguration = m_userConfigManager.LoadConfig<HomePageConfiguration>();
            
            if (m_homePageConfiguration != null)
            {
                IsHomePageShowOnStartUp = m_homePageConfiguration.IsHomePageShowOnStartUp;                
            }
            else
            {
                m_homePageConfiguration = new HomePageConfiguration();
            }               

            CheckAndSetThePathForHtmlFiles();
        }

        /// <summary>
        /// Looks first for an "HTML" folder beside the running executable. A process started from
        /// X\app.exe gives X\HTML.
        /// </summary>
        private void CheckAndSetThePathForHtmlFiles()
        {
            HtmlFilesPath = Path.Combine(Directory.GetParent(Process.GetCurrentProcess().MainModule.FileName).FullName,"HTML");
            
            if(!Directory.Exists(HtmlFilesPath))
            {
                // Used only when that folder does not exist.
                string assemblyPath = Assembly.GetExecutingAssembly().Location;
                // Fallback path built under the folder that holds the executing assembly.
                // The result is not checked for existence.
                HtmlFilesPath = Path.Combine(Path.GetDirectoryName(assemblyPath), "Agilent AriaMx", "HTML");
            }
        }

        /// <summary>
        /// Returns false when SearchPath is null, empty, or not an existing directory; otherwise it
        /// returns true.
        /// </summary>
        private bool PathIsValid()
        {
            if (string.IsNullOrEmpty(SearchPath) || !Directory.Exists(SearchPath) ||
                Directory.EnumerateDirectories(SearchPath) == null)
            {
                return false;
            }
           return true;
        }

        #region Private Data
        private string m_searchPath = string.Empty;
        /// <summary>
        /// Defaults to true so the home page shows on startup when no saved settings exist.
        /// </summary>
        private bool m_isHomePageShowOnStartUp = true;
        /// <summary>
        /// The settings object that both commands update and save; the constructor guarantees it is
        /// never null after construction.
        /// </summary>
        private HomePageConfiguration m_homePageConfiguration;
        private string m_htmlFilesPath = string.Empty;
        private RelayCommand m_showHomePageOnStartUpCommand;
        private RelayCommand m_closeHomePageOnStartUpCommand;
        private RelayCommand m_closeHomePageCommand;
        private IUserConfigStorage m_userConfigManager;

        #endregion

        #region Public Methods

        /// <summary>
        /// XmlIgnore leaves this property out of XML serialization of the object.
        /// </summary>
        [XmlIgnore]
        public string SearchPath
        {
            get { return m_searchPath; }
            set
            {
                if (value == m_searchPath) return;
                m_searchPath = value;
                RaisePropertyChanged(() => SearchPath);
            }
        }

        [XmlIgnore]
        public string HtmlFilesPath
        {
            get { return m_htmlFilesPath; }
            set
            {
                if (value == m_htmlFilesPath) return;
                m_htmlFilesPath = value;
                RaisePropertyChanged(() => HtmlFilesPath);
            }
        }

        /// <summary>
        /// Setting this only updates the UI and raises notification. Persisting the value happens
        /// only in the two startup commands.
        /// </summary>
        public bool IsHomePageShowOnStartUp
        {
            get { return m_isHomePageShowOnStartUp; }
            set
            {
                if (value == m_isHomePageShowOnStartUp) return;
                m_isHomePageShowOnStartUp = value;
                RaisePropertyChanged(() => IsHomePageShowOnStartUp);
            }
        }
        #endregion

        #region Commnands
        public ICommand ShowHomePageOnStartUpCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command
                // instance.
                if (m_showHomePageOnStartUpCommand == null)
                {
                    m_showHomePageOnStartUpCommand = new RelayCommand(
                      param =>
                      {
                          ShowHomePageOnStartUp_OnExecuting();

                      }, (param) => { return true; });
                }
                return m_showHomePageOnStartUpCommand;
            }
        }

        public ICommand CloseHomePageOnStartUpCommand
        {
            get
            {
                if (m_closeHomePageOnStartUpCommand == null)
                {
                    m_closeHomePageOnStartUpCommand = new RelayCommand(
                      param =>
                      {
                          CloseHomePageOnStartUp_OnExecuting();

                      }, (param) => { return true; });
                }
                return m_closeHomePageOnStartUpCommand;
            }
        }

        public ICommand CloseHomePageCommand
        {
            get
            {
                if (m_closeHomePageCommand == null)
                {
                    m_closeHomePageCommand = new RelayCommand(
                      param =>
                      {
                          // The event is published with a null payload, so subscribers cannot rely
                          // on its argument.
                          m_eventAggregator.GetEvent<CloseHomePageEvent>().Publish(null);

                      });
                }
                return m_closeHomePageCommand;
            }
        }

        /// <summary>
        /// The property is set first and then copied into the settings, so the saved value matches
        /// what the UI shows. The settings are saved on every execution.
        /// </summary>
        private void ShowHomePageOnStartUp_OnExecuting()
        {
            IsHomePageShowOnStartUp = true;
            m_homePageConfiguration.IsHomePageShowOnStartUp = IsHomePageShowOnStartUp;
            
            m_userConfigManager.SaveConfig<HomePageConfiguration>(m_homePageConfiguration);
        }

        /// <summary>
        /// Same as the show command, but with false, so the home page is not shown at the next
        /// startup.
        /// </summary>
        private void CloseHomePageOnStartUp_OnExecuting()
        {
            IsHomePageShowOnStartUp = false;
            m_homePageConfiguration.IsHomePageShowOnStartUp = IsHomePageShowOnStartUp;
            
            m_userConfigManager.SaveConfig<HomePageConfiguration>(m_homePageConfiguration);
        }

        #endregion
    }
}
