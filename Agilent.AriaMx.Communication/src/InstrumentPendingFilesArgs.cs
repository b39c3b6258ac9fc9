/*
 * Event arguments describing an instrument's pending files: counts of CFR and non-CFR files, the
 * most recently added file and its type, and the user and database involved. The constructor fills
 * every property, yet all setters stay public.
 */
using System;

namespace Agilent.AriaMx.Communication
{
    public class InstrumentPendingFilesArgs : EventArgs
    {
        public string InstrumentName { get; set; }
        public string InstrumentIP { get; set; }
        public int PendingCFRFileCount { get; set; }
        public int PendingNonCFRFileCount { get; set; }
        public string RecentlyAddedFilename { get; set; }
        /// <summary>
        /// The file type stays a raw int, while user type and level become enums.
        /// </summary>
        public int RecentlyAddedFileType { get; set; }
        public InstrumentUserType UserType { get; set; }
        public InstrumentUserLevel UserLevel { get; set; }
        public string UserName { get; set; }
        public string DatabaseName { get; set; }

        public InstrumentPendingFilesArgs(string instrumentName, string instrumentIPAddress, int CFRcount, int NonCFRcount, string filename, int fileType, int userType, int userLevel, string userName, string databaseName)
        {
            InstrumentName = instrumentName;
            InstrumentIP = instrumentIPAddress;
            PendingCFRFileCount = CFRcount;
            PendingNonCFRFileCount = NonCFRcount;
            RecentlyAddedFilename = filename;
            RecentlyAddedFileType = fileType;
            // Both integers are cast straight to the enums with no range check, so a value with no
            // matching member is kept as an undefined enum value; for example, 99 stays 99.
            UserType = (InstrumentUserType)userType;
            UserLevel = (InstrumentUserLevel)userLevel;
            UserName = userName;
            DatabaseName = databaseName;
        }
    }
}
