using Agilent.AriaMx.Communication;

namespace  Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Availability of deivce for Run assgined for ViewModel
    /// Available: Available remote run
    /// Busy: Busy remote run
    /// Unavailable: Not availble ( error state)
    /// </summary>
    public enum InstrumentStatusSymbol
    {
        /// <summary>
        /// Availability of the instrument for a remote run, as shown by the view model.
        /// </summary>
        Available,
        Busy,
        Unavailable,
        /// <summary>
        /// Available, with a monitoring session in progress.
        /// </summary>
        AvailableMonitoring,
    }
}
