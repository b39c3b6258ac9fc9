/*
 * Input request for an instrument explorer that carries a mode and settable instrument connection
 * details, with the base request fields left null.
 */
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Qualification
{
    public class InstrumentExplorerEventArgs : InputRequiredEventArgs
    {
        /// <summary>
        /// Only Mode is set here; IPAddress, Name, SerialNumber and PortNumber stay null until
        /// someone assigns them.
        /// </summary>
        public InstrumentExplorerEventArgs(InstrumentExplorerMode mode)
        {
            Mode = mode;
        }

        public string IPAddress { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string PortNumber { get; set; }

        public InstrumentExplorerMode Mode { get; set; }
    }
}
