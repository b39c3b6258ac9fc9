/*
 * Event arguments pairing an instrument IP address with a broadcast message string. Both are set
 * in the constructor and have private setters.
 */
using System;

namespace Agilent.AriaMx.Communication
{
    public class InstrumentBroadcastEventArgs : EventArgs
    {
        public InstrumentBroadcastEventArgs(string serverIpAddress, string message)
        {
            InstrumentIPAddress = serverIpAddress;
            Message = message;
        }

        public string InstrumentIPAddress { get; private set; }
        public string Message { get; private set; }
    }
}
