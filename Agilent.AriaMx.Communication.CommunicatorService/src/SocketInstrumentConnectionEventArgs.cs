/*
 * Describes one client connection to the instrument: its connection number, whether it is
 * connected, active and captured, and the client's IP address, process ID and MAC address. Values
 * are set once by the constructor and exposed read-only.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketInstrumentConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// The -1 initializer is always overwritten by the constructor, which is the only way to
        /// build an instance, so a caller sees whatever number was passed in.
        /// </summary>
        int lConnectionNumber = -1;
        bool bConnected = false;
        bool bActive = false;
        bool bCaptured = false;
        string sClientIPAddress = "";
        int lProcessID = 0;
        string sClientMacAddress = "";


        /// <summary>
        /// Arguments are copied without validation, so null address strings reach subscribers as
        /// null.
        /// </summary>
        public SocketInstrumentConnectionEventArgs(int ConnectionNumber, bool Connected, bool Active, bool Captured,
            string clientIPAddress, int ProcessID, string clientMacAddress)
        {
            lConnectionNumber = ConnectionNumber;
            bConnected = Connected;
            bActive = Active;
            bCaptured = Captured;
            sClientIPAddress = clientIPAddress;
            lProcessID = ProcessID;
            sClientMacAddress = clientMacAddress;
        }

        public int ConnectionNumber
        {
            get
            {
                return lConnectionNumber;
            }
        }
        public bool Connected
        {
            get
            {
                return bConnected;
            }

        }

        public bool Active
        {
            get
            {
                return bActive;
            }

        }
        public bool Captured
        {
            get
            {
                return bCaptured;
            }
        }

        public string ClientIPAddress
        {
            get
            {
                return sClientIPAddress;
            }

        }

        public string ClientMACAddress
        {
            get
            {
                return sClientMacAddress;
            }
        }


        public int ProcessID
        {
            get
            {
                return lProcessID;
            }
        }


    }
}
