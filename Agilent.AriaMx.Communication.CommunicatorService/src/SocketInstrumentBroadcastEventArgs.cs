/*
 * Pairs an instrument's IP address with a message it broadcast; the private setters leave both
 * values fixed once the constructor has run.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketInstrumentBroadcastEventArgs : EventArgs
    {
        public SocketInstrumentBroadcastEventArgs(string serverIpAddress, string message)
        {
            InstrumentIPAddress = serverIpAddress;
            Message = message;
        }

        public string InstrumentIPAddress { get; private set; }

        public string Message { get; private set; }
    }
}
