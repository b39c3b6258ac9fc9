using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Instrument availability response notification
    /// </summary>
    public class SocketInstrumentAvailabilityResponseEventArgs : EventArgs
    {
        string sServerIPAdd = "";
        /// <summary>
        /// Held as ushort, so the id ranges from 0 to 65535.
        /// </summary>
        ushort iClientProcessID = 0;
        string sClientPCIPAdd = "";
        bool bInstAvailable = false; 

        /// <summary>
        /// The availability flag comes last, after both addresses. Swapping ServerIPAddress and
        /// ClientPCIPAddress still compiles because both are strings, so call sites must keep the
        /// order.
        /// </summary>
        public SocketInstrumentAvailabilityResponseEventArgs(string ServerIPAddress,ushort clientProcessID, 
            string ClientPCIPAddress, bool InstrumentAvailable)
        {
            sServerIPAdd = ServerIPAddress;
            iClientProcessID = clientProcessID;
            sClientPCIPAdd = ClientPCIPAddress;
            bInstAvailable = InstrumentAvailable;
        }

        /// <summary>
        /// Instrument server IP address
        /// </summary>
        public string ServerIPAddress 
        {
            get
            {
                return sServerIPAdd;
            }
        }

        /// <summary>
        /// Client process id that has been assigned by the instrument server
        /// </summary>

        public ushort ClientProcessID
        {
            get
            {
                return iClientProcessID;
            }
        }

        /// <summary>
        /// IP address of the client PC
        /// </summary>

        public string ClientPCIPAddress
        {
            get
            {
                return sClientPCIPAdd;
            }
        }

        /// <summary>
        /// Flag to hold the instrument availablity flag
        /// </summary>

        public bool InstrumentAvailable
        {
            // Tells the client whether it can use the instrument; the process id above identifies
            // this client's session.
            get
            {
                return bInstAvailable;
            }
        }
    }
}
