/*
 * Event payload carrying a notification type, an IP address and a port. Every property has a
 * public setter, and the constructor assigns them through those setters.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{


    public class SocketInstrumentSettingsChangedEventArgs : EventArgs
    {
        
        /// <summary>
        /// A plain integer; this class defines no named values for it.
        /// </summary>
        public int NotificationType { get; set; }

        public string IPAddress { get; set; }

        /// <summary>
        /// Stored as ushort, so only 0 to 65535 can be held here.
        /// </summary>
        public ushort Port { get; set; }

        public SocketInstrumentSettingsChangedEventArgs(int notificationType, string ipAddress, ushort port)
        {
            NotificationType = notificationType;
            IPAddress = ipAddress;
            Port = port;
        }
    }
}
