/*
 * Immutable event arguments for a monitored-user response. The instrument's IP address, user name,
 * user level and database name are set once in the constructor and exposed only through getters.
 * PrimedUserResponseEventArgs has the same fields but is a separate type, so a handler for one
 * never receives the other.
 */
using System;
using System.Linq;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Event args raised when a monitored user response is received from an instrument.
    /// </summary>
    public class MonitoredUserResponseEventArgs : System.EventArgs
    {
        /// <summary>
        /// Stored from serverIPAddress but returned as InstrumentIPAddress.
        /// </summary>
        string m_serverIPAddress;
        string m_userName;
        InstrumentUserLevel m_userLevel;
        string m_databaseName;

        public MonitoredUserResponseEventArgs(string serverIPAddress, string userName, InstrumentUserLevel userLevel,
            string databaseName)
        {
            m_serverIPAddress = serverIPAddress;
            m_userName = userName;
            // The level arrives already typed as the enum, unlike InstrumentPendingFilesArgs,
            // which casts it from an int.
            m_userLevel = userLevel;
            m_databaseName = databaseName;
        }

        public string InstrumentIPAddress
        {
            get { return m_serverIPAddress; }
        }

        public string UserName
        {
            get { return m_userName; }
        }

        public InstrumentUserLevel UserLevel
        {
            get { return m_userLevel; }
        }

        public string DatabaseName
        {
            get { return m_databaseName; }
        }
    }
}
