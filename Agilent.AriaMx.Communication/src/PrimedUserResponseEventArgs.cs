/*
 * Immutable event arguments for a primed-user response. They hold the instrument IP address, user
 * name, user level and database name, all set in the constructor and exposed only through getters.
 */
using System;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Event args class used for primed user responses.
    /// </summary>
    public class PrimedUserResponseEventArgs : System.EventArgs
    {
        string m_serverIPAddress;
        string m_userName;
        InstrumentUserLevel m_userLevel;
        string m_databaseName;

        public PrimedUserResponseEventArgs(string serverIPAddress, string userName, InstrumentUserLevel userLevel,
            string databaseName)
        {
            // The serverIPAddress argument is what InstrumentIPAddress returns. Strings are stored
            // as passed, so null or empty values reach handlers unchanged.
            m_serverIPAddress = serverIPAddress;
            m_userName = userName;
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
