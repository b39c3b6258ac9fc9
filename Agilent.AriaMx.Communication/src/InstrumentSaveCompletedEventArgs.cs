/*
 * Event arguments reporting whether an instrument save finished, keyed by the instrument's IP
 * address.
 */
using System;

namespace Agilent.AriaMx.Communication
{
    public class InstrumentSaveCompletedEventArgs : EventArgs
    {
        public bool SaveCompleted { get; set; }
        public string IPAddress { get; set; }

        /// <summary>
        /// The address comes first and the flag second, the reverse of the property order.
        /// </summary>
        public InstrumentSaveCompletedEventArgs(string ipAddress, bool saveCompleted)
        {
            SaveCompleted = saveCompleted;
            IPAddress = ipAddress;
        }
    }
}
