/*
 * Event data for a settings change notice: an integer notice type, an IP address and a port, all
 * with public setters so any handler can change them.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class InstrumentSettingsChangedEventArgs : EventArgs {
        public int NotificationType { get; set; }

        public string IPAddress { get; set; }

        public ushort Port { get; set; }

        public InstrumentSettingsChangedEventArgs(int notificationType, string ipAddress, ushort port) {
            NotificationType = notificationType;
            IPAddress = ipAddress;
            Port = port;
        }
    }
}
