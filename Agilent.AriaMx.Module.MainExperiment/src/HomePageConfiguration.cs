using Agilent.AriaMx.Infrastructure;
using System;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// HomePage configuration settings
    /// </summary>
    [Serializable]
    public class HomePageConfiguration
    {
        /// <summary>
        /// A parameterless constructor is kept so the serializable settings object can be created
        /// empty.
        /// </summary>
        public HomePageConfiguration()
        {
        }

        #region Properties

        /// <summary>
        /// Gets or sets whether the home page is shown on start-up.
        /// </summary>
        public bool IsHomePageShowOnStartUp { get; set; }
        #endregion
    }
}
