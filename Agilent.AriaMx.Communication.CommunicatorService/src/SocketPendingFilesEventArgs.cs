/*
 * Event payload reporting an instrument's pending-file state: CFR and non-CFR file counts, the
 * recently added file's name and type, and the current user's type, level, name and database. It
 * can be built from a PendingFilesReplyData reply or from separate values. In both cases the data
 * is copied into private fields and exposed only through getters.
 */
using System;


namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketPendingFilesEventArgs: EventArgs
    {

        /// <summary>
        /// Fields without an access modifier are private by default in C#, the same as the ones
        /// marked private.
        /// </summary>
        string m_instName;
        string m_instIPAdd;
        int m_pendingCFRfileCount;
        int m_pendingNonCFRfileCount;
        private string m_recentlyAddedFilename;
        private int m_recentlyAddedFileType;
        int m_userType;
        int m_userLevel;
        string m_userName;
        private string m_databaseName;

        /// <summary>
        /// Reads each value from the reply, one member at a time. The address is kept as the text
        /// that ToString returns, not as the original object.
        /// </summary>
        public SocketPendingFilesEventArgs(PendingFilesReplyData discoveryRepliedMessage)
        {      
         m_instName = discoveryRepliedMessage.InstrumentIdentificationString;         
         m_instIPAdd = discoveryRepliedMessage.InstrumentIPAddress.ToString();
         m_pendingCFRfileCount = discoveryRepliedMessage.InstrumentPendingCFRFilesCount;
         m_pendingNonCFRfileCount = discoveryRepliedMessage.InstrumentPendingNonCFRFilesCount;
         m_recentlyAddedFilename = discoveryRepliedMessage.InstrumentRecentlyAddedFilename;
         m_recentlyAddedFileType = discoveryRepliedMessage.InstrumentRecentlyAddedFiletype;
         m_userType = discoveryRepliedMessage.UserType;
         m_userLevel = discoveryRepliedMessage.UserLevel;
         m_userName = discoveryRepliedMessage.UserName;
         m_databaseName = discoveryRepliedMessage.DatabaseName;
        }

        /// <summary>
        /// Takes eleven positional arguments, several of which share a type: the two counts,
        /// FileType, UserType and UserLevel are all ints. A misordered call therefore still
        /// compiles.
        /// </summary>
        public SocketPendingFilesEventArgs(string InstrumentName, string InstrumentSerialNumber, string InstrumentIPAddress,  int CFRCount,
            int NonCFRCount, string Filename, int FileType, int UserType, int UserLevel, string UserName, string DatabaseName)
        {
            m_instName = InstrumentName;
            m_instIPAdd = InstrumentIPAddress;
            m_pendingCFRfileCount = CFRCount;
            m_pendingNonCFRfileCount = NonCFRCount;
            m_recentlyAddedFilename = Filename;
            m_recentlyAddedFileType = FileType;
            m_userType = UserType;
            m_userName = UserName;
            m_databaseName = DatabaseName;
            // The user level is assigned last, unlike in the reply-based constructor, but the
            // assignment order makes no difference to the result.
            m_userLevel = UserLevel; 

        }

        public string InstrumentName
        {
            get { return m_instName; }
        }

        public string InstrumentIPAddress
        {
            get { return m_instIPAdd; }
        }

        public int PendingCFRFileCount
        {
            get { return m_pendingCFRfileCount; }
        }

        public int PendingNonCFRFileCount
        {
            get { return m_pendingNonCFRfileCount; }
        }

        /// <summary>
        /// The property name is spelled "Recenlyt" as it stands, so callers must use that spelling.
        /// </summary>
        public string RecenlytAddedFilename
        {
            get
            {
                return m_recentlyAddedFilename;
            }
        }

        public int RecenlytAddedFiletype
        {
            get
            {
                return m_recentlyAddedFileType;
            }
        }

        public int UserType { get { return m_userType; } }

        public int UserLevel
        {
            get { return m_userLevel; }
        }

        public string UserName
        {
            get { return m_userName; }
        }

        public string DatabaseName
        {
            get { return m_databaseName; }
        }
    }
}
