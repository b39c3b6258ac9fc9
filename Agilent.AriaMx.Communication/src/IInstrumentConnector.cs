using System.Net.Sockets;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Interface to communicate with qPCR Instrument
    /// </summary>
    public interface IInstrumentConnector
    {
        /// <summary>
        /// Initialize communication with Instrument
        /// </summary>
        /// <param name="thermalProfileModel">Thermal profile protocol to pass onto Instrument for execution</param>
        /// <param name="bUseRealInstrument">True; if this communication connect to the real instrument</param>
        void Initialize(IThermalProfileProtocolModel thermalProfileModel, bool bUseRealInstrument);

        /// <summary>
        /// Start Experiment Run
        /// </summary>
        /// <returns>InstrumentState enum</returns>
        InstrumentState StartRun();

        /// <summary>
        /// Abort Experiment run
        /// </summary>
        InstrumentState AbortRun(bool discardData);

        /// <summary>
        /// Estimated run time
        /// </summary>
        int EstimatedRunTime { get;}
    }
}
