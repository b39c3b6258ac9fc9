/*
 * Carries an instrument error notification: the instrument's IP address and a dictionary of
 * integer error entries, both set at construction.
 */
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// error notification to be raised whenever instrument has any error
    /// </summary>
    public class SocketInstrumentErrorNotificationEventArgs : EventArgs
    {
        string m_serverIPAddress = "";
        Dictionary<int, int> m_error;

        public SocketInstrumentErrorNotificationEventArgs(string serverIPAdd, Dictionary<int, int> error)
        {
            m_serverIPAddress = serverIPAdd;
            // The dictionary reference is stored as passed, not copied, so changes made to it by
            // the sender or a subscriber are seen through Errors.
            m_error = error;
        }

        public string ServerIPAddress
        {
            get {
                return m_serverIPAddress;
            }
        }
        public Dictionary<int, int> Errors
        {
            get
            {
                return m_error;
            }
        }
    }
}
