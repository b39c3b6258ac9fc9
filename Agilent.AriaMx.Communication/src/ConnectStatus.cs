/*
 * Immutable record of a connection to an instrument server. It holds the address, port,
 * availability and an error code, all set once by the constructor.
 */
using System;
using System.Windows;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Communication
{
    public class ConnectStatus : IConnectStatus
    {
        private ushort _serverPort;
        private string _serverIPAddress;
        private bool _avail;
        private int _error;

        /// <summary>
        /// Arguments run address, port, availability, error. Because the port is a ushort, its
        /// value always lies between 0 and 65535.
        /// </summary>
        public ConnectStatus(string serverIPAddress, ushort serverPort, bool avail, int error)
        {
            _serverPort = serverPort;
            _serverIPAddress = serverIPAddress;
            _avail = avail;
            _error = error;
        }

        public string ServerIPAddress { get { return _serverIPAddress; } }
        public UInt16 ServerPort { get { return _serverPort; } }
        /// <summary>
        /// Connected returns the avail argument unchanged, and nothing here ties it to Error.
        /// </summary>
        public bool Connected { get { return _avail; } }
        public int Error { get { return _error; } }
    }
}
