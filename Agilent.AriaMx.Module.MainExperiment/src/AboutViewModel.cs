using System.Reflection;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// View model for about window
    /// </summary>
    [System.ComponentModel.Composition.Export, System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class AboutViewModel : QPCRViewModelBase
    {
       
        #region Private Data members

        /// <summary>
        /// Set once, in the constructor.
        /// </summary>
        private string m_versionString;

        #endregion

        #region Public Properties

        /// <summary>
        /// Property to hold software version string
        /// </summary>
        public string VersionString
        {
            get { return m_versionString; }
            set
            {
                // Raises the change notice only when the value actually changes, so setting the
                // same string again causes no update.
                if (value != m_versionString)
                {
                    m_versionString = value;
                    RaisePropertyChanged("VersionString");
                }
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The version is read when the object is created. Because the export is NonShared, each
        /// about window gets a new instance and reads the value again.
        /// </summary>
        public AboutViewModel()
        {
            //Update software version string
            UpdateVersionString();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Method to update software version string
        /// </summary>
        private void UpdateVersionString()
        {
            //Get File Version from the Configurations
            string fileVersion = ApplicationConfigurations.SoftwareVersion.FileVersion;

            //Set the File Version to the property
            VersionString = fileVersion;
        }

        #endregion
    }
}
