/*
 * Immutable event payload for a login reply: the instrument address, user name and level, a
 * database name, an integer login status and a CFR-user flag. Two constructors are offered, a
 * short one that fills defaults and a full one that takes every value.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{


    public class SocketUserLoginResponseEventArgs : EventArgs
    {
        private string m_serverIPAddress;
        private string m_userName;
        private string m_databaseName;
        private int m_userLevel;
        private int m_loginStatus;
        private bool m_isCFRUser;

        /// <summary>
        /// Sets IsCFRUser to false and DatabaseName to string.Empty, so neither is left unset or
        /// null.
        /// </summary>
        public SocketUserLoginResponseEventArgs(string serverIPAddress, string userName, int userLevel, int loginStatus)
        {
            m_isCFRUser = false;
            m_databaseName = string.Empty;
            m_serverIPAddress = serverIPAddress;
            m_userName = userName;
            m_userLevel = userLevel;
            m_loginStatus = loginStatus;
        }

        /// <summary>
        /// isCFRUser comes first, and databaseName comes before userLevel. The two trailing ints,
        /// userLevel and loginStatus, can be swapped without a compile error.
        /// </summary>
        public SocketUserLoginResponseEventArgs(bool isCFRUser, string serverIPAddress, string userName, string databaseName, int userLevel, int loginStatus)
        {
            m_isCFRUser = isCFRUser;
            m_serverIPAddress = serverIPAddress;
            m_userName = userName;
            m_userLevel = userLevel;
            m_databaseName = databaseName;
            m_loginStatus = loginStatus;
        }

        public bool IsCFRUser
        {
            get { return m_isCFRUser; }
        }

        /// <summary>
        /// Returns the serverIPAddress passed to either constructor.
        /// </summary>
        public string InstrumentIPAddress
        {
            get { return m_serverIPAddress; }
        }

        public string UserName
        {
            get { return m_userName; }
        }    

        public string DatabaseName
        {
            get { return m_databaseName; }
        }

        public int UserLevel
        {
            get { return m_userLevel; }
        }

        /// <summary>
        /// A plain integer; this class gives no meaning to its values.
        /// </summary>
        public int LoginStatus
        {
            get { return m_loginStatus; }
        }
    }
}
