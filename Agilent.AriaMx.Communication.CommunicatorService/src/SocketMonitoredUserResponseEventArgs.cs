/*
 * Immutable event payload naming the user at the monitored instrument: name, level, type and
 * database. Two constructors are offered, one with a database name and one without, and all values
 * come back through getter-only properties.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketMonitoredUserResponseEventArgs : EventArgs
    {

        private string m_serverIPAddress;
        private string m_userName;
        private string m_databaseName;
        private int m_userLevel;
        private int m_userType;

        /// <summary>
        /// The order is userLevel before userType. Both are ints, so swapping them compiles without
        /// error.
        /// </summary>
        public SocketMonitoredUserResponseEventArgs(string serverIPAddress, string userName, int userLevel, int userType, string databaseName)
        {
            m_serverIPAddress = serverIPAddress;
            m_userName = userName;
            m_userLevel = userLevel;
            m_userType = userType;
            m_databaseName = databaseName;
        }

        /// <summary>
        /// Without a database argument, DatabaseName is set to string.Empty rather than left null,
        /// so readers can use it without a null check.
        /// </summary>
        public SocketMonitoredUserResponseEventArgs(string serverIPAddress, string userName, int userLevel, int userType)
        {
            m_serverIPAddress = serverIPAddress;
            m_userName = userName;
            m_userLevel = userLevel;
            m_userType = userType;
            m_databaseName = string.Empty;
        }

        public string DatabaseName
        {
            get { return m_databaseName; }
        }

        /// <summary>
        /// Returns the serverIPAddress passed to the constructor, under a different name.
        /// </summary>
        public string InstrumentIPAddress
        {
            get { return m_serverIPAddress; }
        }

        public string UserName
        {
            get { return m_userName; }
        }

        public int UserLevel
        {
            get { return m_userLevel; }
        }

        public int UserType
        {
            get { return m_userType; }
        }
    }
}
