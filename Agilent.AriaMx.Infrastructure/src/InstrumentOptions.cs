namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Enum for instrument options menu items
    /// </summary>
    public enum InstrumentOptions
    {
        /// <summary>
        /// Instrument options without any settings.
        /// </summary>
        None,

        /// <summary>
        /// Instrument options with configuration setting.
        /// </summary>
        SendConfiguation,

        /// <summary>
        /// Instrument options with monitor.
        /// </summary>
        MonitorRun,

        /// <summary>
        /// Instrument options with stop monitor.
        /// </summary>
        StopMonitor,

        /// <summary>
        /// Instrument options with operational test.
        /// </summary>
        OperationalTest,

        /// <summary>
        /// View the run going on the instrument in the running experiment tab.
        /// </summary>
        ViewRun,
    }
}
