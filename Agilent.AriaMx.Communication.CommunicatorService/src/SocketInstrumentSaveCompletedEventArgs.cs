/*
 * Event payload that pairs an IP address with a save-completed flag. Both properties have public
 * setters, so a handler can change them after the event is raised.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketInstrumentSaveCompletedEventArgs : EventArgs
    {
        public SocketInstrumentSaveCompletedEventArgs(string ipAddress,bool saveCompleted)
        {
            SaveCompleted = saveCompleted;
            IPAddress = ipAddress;
        }

        public bool SaveCompleted { get; set; }

        public string IPAddress { get; set; }
    }
}
