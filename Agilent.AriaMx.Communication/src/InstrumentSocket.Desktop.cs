/*
 * Moves files and file listings from a networked instrument to this desktop host, choosing between
 * FTP helpers for firmware builds below TCP_FIRMWARE_VERSION and a block-based TCP download for
 * newer builds. Because of that choice, m_fwVer must already hold the instrument's version before
 * these paths run. The TCP download sends a fixed sequence of same-type requests through
 * SendAndWait and reads each reply from the shared m_tcpResponse list right after the send. User
 * lists and post-run pending lists are parsed from temporary text files, filtered by user level or
 * CFR database name, and deleted after reading. FTP access is reference-counted per instrument and
 * request type, and replies are awaited on shared wait handles, with fields such as m_isFTPEnable
 * and m_FTPfileStatus read only after a handle is signalled.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Agilent.AriaMx.Communication
{
    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {
        #region FTP
        /// <summary>
        /// Builds a tree of FileData for searchPath. Each folder entry gets its children in
        /// SubFiles through a recursive call, and file entries are filtered by wildCard. Any
        /// exception is logged and replaced by a new Exception that carries only the message, so
        /// the original stack trace survives only in the logs written in the catch block.
        /// </summary>
        private List<FileData> GetInstrumentFiles(string instrumentIPAddress, string searchPath, string wildCard, string userName, string password, FileType fileType, FileData parent)
        {
            string recursiveSearchPath = string.Empty;
            List<FileData> lstFile = new List<FileData>();
            List<FileData> lstRecursiveFile = new List<FileData>();
            try
            {
                // The firmware build read earlier selects the listing method: older builds go
                // through the FTP listing helper, newer ones through a TCP UserFolder download
                // that returns the listing as text.
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    lstFile = FTPHelper.ListInstrumentFiles(instrumentIPAddress, searchPath, wildCard, userName, password, parent);
                }
                else
                {
                    // The whole listing arrives as one byte array from DownloadFromInstrument and
                    // is decoded as ASCII text, with one file or folder per line.
                    Byte[] stringBytes = DownloadFromInstrument(instrumentIPAddress, TCPRequestType.UserFolder, searchPath);
                    string filesAndFolders = Encoding.ASCII.GetString(stringBytes);
                    string[] splitFilesAndFolders;
                    string name = string.Empty;
                    string dateTimeAndSizeString = string.Empty;
                    DateTime modifyDate;
                    int startIndex = -1;
                    
                    // These need to be synchronized with the server
                    int fileNameStartIndex = 37;
                    int wildCardIndex = -1;

                    // An empty listing leaves lstFile empty, so the loops below neither set file
                    // types nor recurse.
                    if (!string.IsNullOrEmpty(filesAndFolders))
                    {
                        // Splitting on Environment.NewLine means the server's line endings must
                        // match the host's. Empty lines survive StringSplitOptions.None but are
                        // dropped, because they contain no "<DIR>" marker and are not longer than
                        // fileNameStartIndex.
                        splitFilesAndFolders = filesAndFolders.Split(new string[] { Environment.NewLine },
                                                                      StringSplitOptions.None);

                        foreach (string fileOrFolder in splitFilesAndFolders)
                        {
                            startIndex = -1;
                            // A line containing "<DIR>" is a folder; its name is everything after
                            // the five-character marker, trimmed, so "...<DIR>    Data" gives
                            // "Data".
                            startIndex = fileOrFolder.IndexOf("<DIR>", 0);

                            if (startIndex != -1)
                            {
                                startIndex = startIndex + 5;
                                name = fileOrFolder.Substring(startIndex, fileOrFolder.Length - startIndex);
                                name = name.Trim();

                                // The first 15 characters must parse exactly as "MM-dd-yy  HH:mm",
                                // which has two spaces and is exactly 15 characters long. A folder
                                // whose line is too short or whose stamp fails to parse is
                                // silently left out, along with its whole subtree.
                                if (fileOrFolder.Length > 15)
                                {
                                    dateTimeAndSizeString = fileOrFolder.Substring(0, 15);

                                    if (DateTime.TryParseExact(dateTimeAndSizeString, "MM-dd-yy  HH:mm", 
                                                               CultureInfo.InvariantCulture, DateTimeStyles.None, out modifyDate))
                                    {
                                        FileData file = new FileData
                                        {
                                            Name = name,
                                            IsFile = false,
                                            ModifiedDate = modifyDate,
                                            FullName = searchPath,
                                            ParentHashCode = parent.GetHashCode()
                                        };

                                        lstFile.Add(file);
                                    }
                                }
                            }
                            else if (fileOrFolder.Length > fileNameStartIndex)
                            {
                                // File names start at the fixed column fileNameStartIndex, so the
                                // server's listing layout must keep that column; lines no longer
                                // than that column are skipped.
                                name = fileOrFolder.Substring(fileNameStartIndex, fileOrFolder.Length - fileNameStartIndex);
                                name = name.Trim();

                                // The wildcard is a case-insensitive substring test, not a glob
                                // pattern: ".txt" matches "Run.TXT" and also "a.txt.bak". An empty
                                // wildCard matches every name, because IndexOf of an empty string
                                // returns 0.
                                wildCardIndex = name.ToLower().IndexOf(wildCard.ToLower());

                                if ((wildCardIndex != -1) && fileOrFolder.Length > 15)
                                {
                                    dateTimeAndSizeString = fileOrFolder.Substring(0, 15);

                                    if (DateTime.TryParseExact(dateTimeAndSizeString, "MM-dd-yy  HH:mm", CultureInfo.InvariantCulture, 
                                                               DateTimeStyles.None, out modifyDate))
                                    {
                                        // FullName holds the containing folder path (searchPath),
                                        // not a path that includes the name. ParentHashCode ties
                                        // the entry back to the parent FileData passed in.
                                        FileData file = new FileData
                                        {
                                            Name = name,
                                            IsFile = true,
                                            ModifiedDate = modifyDate,
                                            FullName = searchPath,
                                            ParentHashCode = parent.GetHashCode()
                                        };

                                        lstFile.Add(file);
                                    }
                                }
                            }
                        }
                    }
                }
                // FileType is assigned after listing, so entries from both the FTP and the TCP
                // branch receive it; folder entries keep whatever FileType they already had.
                foreach (FileData file in lstFile.Where(n => n.IsFile))
                {
                    file.FileType = fileType;
                }

                // ToList snapshots the folders before recursing. Each child path is searchPath +
                // "/" + name, and the folder entry itself becomes the parent argument for its
                // children, so the recursion depth follows the instrument's folder nesting.
                foreach (FileData file in lstFile.Where(n => !n.IsFile).ToList())
                {
                    recursiveSearchPath = string.Format("{0}/{1}", searchPath, file.Name);
                    lstRecursiveFile = GetInstrumentFiles(instrumentIPAddress, recursiveSearchPath, wildCard, userName, password, fileType, file);
                    file.SubFiles = lstRecursiveFile;
                }
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                // Callers see only a plain Exception with the message text; the original exception
                // type and stack are written to the logs just above.
                throw new Exception(ex.Message);
            }

            return lstFile;
        }

        // Do not use this to download software updates (hex files) larger than 1 MB.  This is a blocking operation
        // that could freeze the UI while downloading, and it scales linearly.  We need the entire file in memory
        // to compare with downloaded hashcode.  The buffers are statically allocated, so going this route should
        // not have extra performance cost.
        private Byte[] DownloadFromInstrument(string instrumentIPAddress, TCPRequestType requestType, string sourceFilePath)
        {
            // The download runs as a fixed sequence of requests of the same requestType. First
            // comes a start request (parameter byte 0 plus the path), then an optional size
            // request (byte 3), one request per block (byte 1 plus the block number), and a
            // closing request (byte 2). Each reply is read from m_tcpResponse right after its
            // SendAndWait call. Blocks collect in the shared m_downloadedFileBytes field until
            // they are flattened at the end.
            Agilent.AriaMx.Communication.CommunicatorService.ICommunicatorService objCommunicatorService = GetCommunicatorService(instrumentIPAddress);

            List<Byte[]> outgoingParameters = new List<byte[]>();

            // Don't want to use BeginInvoke here, because we want to block in the event
            // of a lost connection.  We can't download without guaranteed connection.
            outgoingParameters.Add(new Byte[] { 0 });
            // The path is encoded as ASCII, so any non-ASCII character in sourceFilePath reaches
            // the instrument as '?'.
            outgoingParameters.Add(Encoding.ASCII.GetBytes(sourceFilePath));

            {   // Limit the scope of packedParameters.  Even though the actual function (TcpRequester.SendTcpRequest)
                // makes a copy, that copy would still be "referenced" by this function call until the call finishes.
                // In the worst case if this function doesn't complete quickly
                // this data could end up hanging around long after it's needed, so we force it out of scope during
                // the blocking operations.
                byte[] packedParameters = PackParameters(outgoingParameters);
                SendAndWait(objCommunicatorService, instrumentIPAddress,
                            requestType, packedParameters);
            }

            // Check that we got all of the data we wanted.
            if (m_tcpResponse.Count < 4)
            {
                // Only the first reply parameter is logged before throwing, which assumes the
                // short reply still holds at least one parameter.
                Logger.LogToTemp(Encoding.ASCII.GetString(m_tcpResponse[0]));
                Logger.Log(Encoding.ASCII.GetString(m_tcpResponse[0]));     // This should be client IPAddress
                throw new Exception(string.Format("Not enough parameters in response to start download. Expected {0} got {1}", 4, m_tcpResponse.Count));
            }

            // Now we have the file contents in the TCP response.
            m_downloadedFileBytes = new List<Byte[]>();

            // Both sizes are read with BitConverter as 32-bit integers from offset 0 of their
            // parameter; requestBlockSize from this reply is kept even when a later size request
            // replaces fileSize.
            int fileSize = BitConverter.ToInt32(m_tcpResponse[2], 0);                   // Skip the first parameter - it's ServerIPAddress
            int requestBlockSize = BitConverter.ToInt32(m_tcpResponse[3], 0);

            // However, the real fileSize may be bigger if a checkSum is required.
            if(m_tcpResponse.Count >= 5)
            {
                // A fifth parameter in the start reply is read as a delay that Thread.Sleep treats
                // as milliseconds. Zero means no wait, and a negative value other than -1 makes
                // Thread.Sleep throw ArgumentOutOfRangeException.
                int sleepTime = 0;      // Just to be safe
                // if there's a delay required, do it
                sleepTime = BitConverter.ToInt32(m_tcpResponse[4], 0);
                Thread.Sleep(sleepTime);

                // Note, this request is a bit of a kluge because packing changes every time you add a new parameter,
                // even if they are all one item.
                outgoingParameters = new List<byte[]> { new byte[] { 3 } };

                // The size query reuses the same requestType and carries only the single byte 3;
                // the first parameter of its reply overwrites fileSize.
                byte[] packedParameters = PackParameters(outgoingParameters);
                SendAndWait(objCommunicatorService, instrumentIPAddress,
                    requestType, packedParameters);    // Must be exactly the same request type

                if (m_tcpResponse == null)
                {
                    throw new Exception("TCP response for GetDownloadSize is null");
                }
                if (m_tcpResponse.Count < 1)
                {
                    throw new Exception("TCP response for GetDownloadSize has no parameters");
                }
                // From here on fileSize is the size the block loop and the final length check
                // compare against.
                fileSize = BitConverter.ToInt32(m_tcpResponse[0], 0);
            }

            // A zero fileSize passes this check and gives blockCount 0, so no block requests go
            // out, only the closing request, and an empty array is returned.
            if (fileSize < 0 || requestBlockSize <= 0)
            {
                throw new Exception(string.Format("Invalid download size. Got fileSize({0}) and blockSize({1})", fileSize, requestBlockSize));
            }

            // Decimal division keeps the fraction so the ceiling rounds up: fileSize 2500 with
            // block size 1024 gives 2.44, so 3 blocks of 1024, 1024 and 452 bytes.
            int blockCount = (int)System.Math.Ceiling((decimal)fileSize / requestBlockSize);
            if (blockCount < 0)
            {
                throw new Exception(string.Format("Invalid blockCount. Got {0} from fileSize({1}) / blockSize({2})", blockCount, fileSize, requestBlockSize));
            }

            // The running total is a long so that summing block lengths cannot overflow before it
            // is compared with fileSize.
            long receivedBytes = 0;
            for (int blockNumber = 0; blockNumber < blockCount; ++blockNumber)
            {
                // If we block here there may be a messy condition where the last block request gets
                // sent to the server at roughly the same time the server is sending back the last block.
                // Server might have already finished sending it, but client didn't send request obviously.
                // Then the client sends off the request, but server already gone, so this code would
                // presumably stop blocking if we lost connection to someone who sometimes generates timeouts.
                // Generally the syndrome here is that the file is 1 byte short.

                // MemoryStream seems like overkill here... fileStream.Write probably does FileStream.GetBuffer()
                // and then CopyTo(position).  I don't see any real reason to use a separate MemoryStream for
                // just moving bytes from one buffer to another.

                // Scope needed again to GC packedParameters.
                {
                    // Each block request carries the byte 1 and the block number as four
                    // BitConverter bytes; the block data comes back as the fourth reply parameter
                    // (index 3).
                    byte[] packedParameters = PackParameters(new List<byte[]> { new byte[] { 1 }, BitConverter.GetBytes(blockNumber) });

                    SendAndWait(objCommunicatorService, instrumentIPAddress,
                        requestType, packedParameters);

                    if (m_tcpResponse == null)
                    {
                        throw new Exception(string.Format("TCP response for block {0} is null", blockNumber.ToString()));
                    }
                    if (m_tcpResponse.Count < 4 || m_tcpResponse[3] == null)
                    {
                        throw new Exception(string.Format("TCP response for block {0} has no block data", blockNumber.ToString()));
                    }
                    // Sometimes the blocks transferred do not have the correct byte counts with the last block.  This is a minor
                    // bug on the server and is only a temporary fix, so we just want to log the event until the server is fixed
                    if (m_tcpResponse[3].Count() != requestBlockSize)
                    {
                        Logger.LogToTemp(string.Format("block {0}/{1} actual size {2} ", blockNumber, blockCount, m_tcpResponse[3].Count()));
                    }
                    // Overrun is checked after every block: once the running total passes
                    // fileSize, the collected blocks are dropped and the download fails. Short
                    // blocks pass here and are caught only by the final length check.
                    receivedBytes += m_tcpResponse[3].Length;
                    if (receivedBytes > fileSize)
                    {
                        m_downloadedFileBytes = null;
                        throw new InvalidOperationException(string.Format("InstrumentSocket.Desktop.cs DownloadFromInstrument - Downloading {0} got more data than expected. Expected {1} Got at least {2}", sourceFilePath, fileSize, receivedBytes));
                    }
                    // Blocks are stored in request order, so concatenating them later reproduces
                    // the file.
                    m_downloadedFileBytes.Add(m_tcpResponse[3]);

                }
            }

            {
                 // The closing request is sent after the last block; its reply is not inspected.
                 byte[] packedParameters = PackParameters(new List<byte[]> { new byte[] { 2 } });
                 SendAndWait(objCommunicatorService, instrumentIPAddress,
                     requestType, packedParameters);
            }

            // SelectMany concatenates the stored blocks in the order they were received into one
            // array sized to the total bytes received.
            byte[] returnVal = m_downloadedFileBytes.SelectMany(x => x).ToArray();
            m_downloadedFileBytes = null;               // Hurry up and GC, so we don't hold 60 MB of RAM per software upgrade...

            // Do a quick sanity check against the expected file size
            if (returnVal.Length != fileSize)
            {
                // A shortfall, such as the final block arriving one byte short, ends here as an
                // InvalidOperationException instead of returning truncated data.
                throw new InvalidOperationException(string.Format("InstrumentSocket.Desktop.cs DownloadFromInstrument - Downloading {0} got mismatched size. Expected {1} Got {2}", sourceFilePath, fileSize, returnVal.Length));
            }


            return returnVal;
        }

        /// <summary>
        /// Gets the instrument's user list into a temporary folder and parses it. It returns Yes
        /// when at least one user was read and No when the firmware query fails, the file is
        /// missing or no user line parses. It returns FailedToDownloadFile when the download fails
        /// or any exception is thrown. userList is always assigned, and is empty unless parsing
        /// succeeded.
        /// </summary>
        private InstrumentState DownloadUserListFromInstrument(string serverIPAddress, string userName, out List<UserInfo> userList)
        {
            userList = new List<UserInfo>();

            if (!RequestFirmwareVersion())
            {
                return InstrumentState.No;
            }

            string fileName = "UserList.txt";

            string processID = Process.GetCurrentProcess().Id.ToString();            
            // The temporary folder is keyed by this process's ID, so separate application
            // instances on one host do not read or delete each other's files; the folder path ends
            // with a backslash.
            string destinationFolderPath = string.Format(@"{0}Agilent AriaMx\TempFiles\{1}\", Path.GetTempPath(), processID);
            //Enabled Ftp is done before calling this function
            //So we dont need to enable it again here          
            try
            {
                // When the instrument's address equals this host's address, nothing is downloaded
                // and only a file already present in the temporary folder is read.
                if (GetHostIPAdd() != serverIPAddress)
                {
                    if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                    {
                        Thread.Sleep(10);
                        string sourceFilePath = "Hard Disk/Ftp File/";
                        // fileName is passed by ref, so the FTP helper may change it, and the
                        // later file path is built from whatever value it leaves.
                        FTPRequestStatus requestStatus = FTPHelper.DownloadFile(serverIPAddress, sourceFilePath, userName, "<ftp-password>", ref fileName, destinationFolderPath, true);
                        if (requestStatus != FTPRequestStatus.Success)
                        {
                            Logger.LogToTemp(string.Format("Request Status: {0}", requestStatus.ToString()));
                            Logger.Log(string.Format("Failed to download userlist. Request Status: {0}", requestStatus.ToString()));
                            return InstrumentState.FailedToDownloadFile;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The TCP branch writes the bytes under the name "UserList.txt", the
                            // same value fileName holds, so the shared read step below finds it.
                            // FileMode.Create replaces any leftover file of that name.
                            Byte[] fileBytes = DownloadFromInstrument(serverIPAddress, TCPRequestType.UserList, @"Hard Disk/Ftp File/Userlist.txt");
                            if (!Directory.Exists(destinationFolderPath))
                            {
                                Directory.CreateDirectory(destinationFolderPath);
                            }
                            using (var fileStream = new FileStream(Path.Combine(destinationFolderPath, "UserList.txt"), FileMode.Create))
                            {
                                fileStream.Write(fileBytes, 0, fileBytes.Length);
                                fileStream.Flush();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogToTemp(ex.ToString());
                            Logger.Log(ex.StackTrace);
                            return InstrumentState.FailedToDownloadFile;
                        }
                    }
                }

                // Plain concatenation is enough here because destinationFolderPath already ends
                // with a backslash.
                string filePath = string.Format("{0}{1}", destinationFolderPath, fileName);
                if (File.Exists(filePath))
                {
                    // ReadUserListFromFile deletes the file after reading it, so each downloaded
                    // list is parsed once.
                    userList = ReadUserListFromFile(filePath);

                    if (userList.Count > 0)
                    {
                        return InstrumentState.Yes;
                    }
                    else
                    {
                        return InstrumentState.No;
                    }
                }
                else
                {
                    Logger.LogToTemp(string.Format("File does not exist at: {0}",filePath));
                    Logger.Log(string.Format("File does not exist at: {0}",filePath));
                }

                return InstrumentState.No;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                return InstrumentState.FailedToDownloadFile;
            }
        }

        /// <summary>
        /// Parses lines of the form "name@level" into UserInfo entries, then closes and deletes the
        /// file. Lines without an '@' are skipped, and fields after the second are ignored. For
        /// example, "lab1@User" gives UserName "lab1" with level User.
        /// </summary>
        private List<UserInfo> ReadUserListFromFile(string filePath)
        {
            List<UserInfo> userList = new List<UserInfo>();
            string currentLine = string.Empty;
            InstrumentUserLevel userLevel = InstrumentUserLevel.None;

            System.IO.StreamReader file = new System.IO.StreamReader(filePath);
            while ((currentLine = file.ReadLine()) != null)
            {
                string[] splittedInput = currentLine.Split('@');
                if (splittedInput.Length >= 2)
                {
                    UserInfo userInfo = new UserInfo();
                    userInfo.UserName = splittedInput[0];

                    // Enum.TryParse is case-sensitive here and also accepts numeric strings. Any
                    // unrecognised level falls back to None, which later permission checks never
                    // allow.
                    if (!Enum.TryParse<InstrumentUserLevel>(splittedInput[1], out userLevel))
                    {
                        userLevel = InstrumentUserLevel.None;
                    }

                    userInfo.UserLevel = userLevel;
                    userList.Add(userInfo);
                }
            }

            // The reader must be closed before File.Delete, because an open handle on the file
            // would make the delete fail.
            file.Close();
            file.Dispose();
            File.Delete(filePath);

            return userList;
        }
        #endregion FTP
        #region Post Run

        /// <summary>
        /// Decides whether a pending post-run file owned by primedUserInfo may go to the current
        /// user. In CFR mode only the database names are compared and user levels are ignored.
        /// Otherwise a Guest owner is always refused, an Administrator owner only goes to an
        /// Administrator, and a User owner goes to any Administrator or to the User with the same
        /// name. For example, owner User "lab1" with logged-in User "lab2" gives false.
        /// </summary>
        bool IsUserAllowToTransferPostRunPendingFile(UserInfo primedUserInfo, UserInfo currentLoggedInUserInfo, bool isCFRMode)
        {
            // The CFR comparison is an exact, case-sensitive string equality between the two
            // database names.
            if(isCFRMode)
            {
                // Always transfer the pending files if they are in the same database
                // (It's possible that user log off before the last run complete, 
                // in that case we still want to transfer the pending files to that user database)
                return (primedUserInfo.CFRDatabaseName == currentLoggedInUserInfo.CFRDatabaseName);
            }

            //Consider - none, guest, admin, both
            if (primedUserInfo.UserLevel == InstrumentUserLevel.Guest)
            {
                // Guest-owned pending files are never transferred outside CFR mode, whoever is
                // logged in.
                return false;
            }

            //Primed Admin - Log in to admin user
            if (primedUserInfo.UserLevel == InstrumentUserLevel.Administrator && currentLoggedInUserInfo.UserLevel == InstrumentUserLevel.Administrator)
            {
                // An Administrator-owned file never goes to a User-level login.
                return true;
            }

            //Primed User - Log in to admin user
            if (primedUserInfo.UserLevel == InstrumentUserLevel.User)
            {
                // Any Administrator may collect files left by a User-level owner.
                if (currentLoggedInUserInfo.UserLevel == InstrumentUserLevel.Administrator)
                {
                    return true;
                }

                if (currentLoggedInUserInfo.UserLevel == InstrumentUserLevel.User && currentLoggedInUserInfo.UserName == primedUserInfo.UserName)
                {
                    return true;
                }

                return false;
            }
            return false;
        }


        /// <summary>
        /// Reads lines of the form "owner,level,path", with a fourth field holding the CFR database
        /// name in CFR mode. It keeps a PostRunFileInfo for each line the logged-in user may
        /// receive. A missing file gives an empty list, and the file is deleted after reading,
        /// including its refused lines.
        /// </summary>
        private List<PostRunFileInfo> ReadPostRunFileInfoFromFile(UserInfo loggedInUserInfo, string filePath, bool isCFRMode)
        {
            string currentLine = string.Empty;
            string cfrDBName = string.Empty;
            InstrumentUserLevel userLevel = InstrumentUserLevel.None;
            List<PostRunFileInfo> filePathList = new List<PostRunFileInfo>();
            // Lines with fewer fields than needed are skipped; in CFR mode a three-field line is
            // skipped because it has no database name.
            int excpectedPara = isCFRMode ? 4 : 3;
            bool isAllow = false ;

            if (!File.Exists(filePath))
            {
                return filePathList;
            }

            System.IO.StreamReader file = new System.IO.StreamReader(filePath);
            while ((currentLine = file.ReadLine()) != null)
            {
                // Splitting on commas means owner names or paths that contain a comma shift the
                // fields, so the path would be cut at the comma.
                string[] splittedInput = currentLine.Split(',');
                if (splittedInput.Length >= excpectedPara)
                {
                    if (!Enum.TryParse<InstrumentUserLevel>(splittedInput[1], out userLevel))
                    {
                        userLevel = InstrumentUserLevel.None;
                    }

                    if(isCFRMode)
                    {
                        // Outside CFR mode cfrDBName stays an empty string, and the permission
                        // check ignores it there.
                        cfrDBName = splittedInput[3];
                    }

                    UserInfo postRunOwner = new UserInfo() 
                    {
                        UserName = splittedInput[0],
                        UserLevel = userLevel,
                        CFRDatabaseName = cfrDBName
                    };

                    // Each line is checked on its own, so one file can hold entries for several
                    // owners and only the permitted ones are returned.
                    isAllow = IsUserAllowToTransferPostRunPendingFile(postRunOwner, loggedInUserInfo, isCFRMode);

                    if (isAllow)
                    {
                        PostRunFileInfo postRunFileInfo = new PostRunFileInfo(postRunOwner, splittedInput[2], string.Empty);
                        filePathList.Add(postRunFileInfo);
                    }
                }
            }

            file.Close();
            file.Dispose();
            // Deleting the file right after reading means refused entries are not kept on the host
            // for a later login.
            File.Delete(filePath);

            return filePathList;
        }
        #endregion Post Run
        #region InstrumentConnector

        /// <summary>
        /// An address with no connection entry is ignored, and the name is not stored.
        /// </summary>
        public void UpdateInstrumentName(string instrumentIPAddress, string instrumentName)
        {
            InstrumentConnection instrumentConn = null;
            m_listInstrumentConnections.TryGetValue(instrumentIPAddress, out instrumentConn);
            if (instrumentConn != null)
            {
                instrumentConn.ServerName = instrumentName;
            }
        }

        /// <summary>
        /// An empty string is returned when no connection is recorded for the address.
        /// </summary>
        public string GetInstrumentName(string instrumentIPAddress)
        {
            InstrumentConnection instrumentConn = null;
            m_listInstrumentConnections.TryGetValue(instrumentIPAddress, out instrumentConn);
            if (instrumentConn != null)
            {
                return instrumentConn.ServerName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns instrument FTP access on or off, counted per instrument by request type. An enable
        /// request is recorded and sent every time. A disable request removes one recorded use and
        /// is sent only when none remain. The command is retried up to m_communicationRetry times,
        /// each try waiting six response timeouts for a reply. The result is Yes, LostConnection,
        /// TimedOut or No, and exceptions give No.
        /// </summary>
        public InstrumentState RequestFTPEnable(string instrumentIPAddress, FTPRequestType ftpRequestType, bool isEnableFTP, string userName)
        {
            try
            {
                var commService = GetCommunicatorService(instrumentIPAddress);

                if (commService == null)
                {
                    Logger.Log(string.Format("RequestFTPEnable : {0}, {1}, communicator service is null, return InstrumentState.No", instrumentIPAddress, isEnableFTP?"FTP Enabled":"FTP Disabled"));
                    Logger.Log("Request FTP Enable Failed");
                    return InstrumentState.LostConnection;
                }

                int tryCount = 0;
                // The flag and the event are reset before sending so that an earlier reply cannot
                // count for this request; m_isFTPEnable is read only after m_waitFTPEnableResponse
                // is signalled.
                m_isFTPEnable = false;
                m_currentFTPRequestUserName = userName;
                m_waitFTPEnableResponse.Reset();

                //If the same FTP Enable request already sent to the instrument, don't send again only record how many times it has applied.
                //Once every request of this instrument is released, the FTP release command is sent
                if (isEnableFTP)
                {
                    // Enabling the same request type twice adds it twice, and each copy needs its
                    // own disable.
                    if (m_currentInstrumentFTPEnableList.ContainsKey(instrumentIPAddress))
                    {
                        m_currentInstrumentFTPEnableList[instrumentIPAddress].Add(ftpRequestType);
                    }
                    else
                    {
                        List<FTPRequestType> ftpRequestTypeList = new List<FTPRequestType>();
                        ftpRequestTypeList.Add(ftpRequestType);
                        m_currentInstrumentFTPEnableList.Add(instrumentIPAddress, ftpRequestTypeList);
                    }
                }
                else
                {
                    if (m_currentInstrumentFTPEnableList.ContainsKey(instrumentIPAddress))
                    {
                        // List.Remove drops one occurrence. For example, after two enables of
                        // PostRunExperimentFile, one disable leaves a count of 1, so Yes is
                        // returned without contacting the instrument; a disable for an untracked
                        // instrument is still sent.
                        m_currentInstrumentFTPEnableList[instrumentIPAddress].Remove(ftpRequestType);
                        if (m_currentInstrumentFTPEnableList[instrumentIPAddress].Count > 0)
                        {
                            return InstrumentState.Yes;
                        }
                        else
                        {
                            m_currentInstrumentFTPEnableList.Remove(instrumentIPAddress);
                        }
                    }
                }

                // The loop always sends at least once. A reply that arrives with m_isFTPEnable
                // false counts as a failed try just like a missed reply, and the command is sent
                // again.
                do
                {
                    if (IsConnected(instrumentIPAddress) != InstrumentState.Yes)
                    {
                        return InstrumentState.LostConnection;
                    }

                    commService.RequestFTPEnable(instrumentIPAddress, (UInt16)ftpRequestType, isEnableFTP, userName);
                    // The wait is six times the normal response timeout for every try, so the
                    // worst case is m_communicationRetry times that span.
                    if (m_waitFTPEnableResponse.WaitOne(m_communicationResponseTimeOut * 6))
                    {
                        if (m_isFTPEnable)
                        {
                            return InstrumentState.Yes;
                        }
                    }
                    ++tryCount;
                }
                while (tryCount < m_communicationRetry);
                

                // When m_communicationRetry is one or more, every exhausted loop ends here as
                // TimedOut, including loops whose replies all reported false; the No result below
                // is reached only when m_communicationRetry is below one.
                if (tryCount == m_communicationRetry)
                {
                    Logger.Log(string.Format("RequestFTPEnable : {0}, {1}, {2}, FTPEnable response timeout", instrumentIPAddress, ftpRequestType.ToString(), isEnableFTP ? "FTP Enabled" : "FTP Disabled"));
                    Logger.Log("Timeout at RequestFTPEnable");
                    return InstrumentState.TimedOut;
                }

                Logger.Log(string.Format("RequestFTPEnable : {0}, {1}, {2}, FTPEnable response = false", instrumentIPAddress, ftpRequestType.ToString(), isEnableFTP ? "FTP Enabled" : "FTP Disabled"));
                Logger.Log("Unable to Enable FTP");
                return InstrumentState.No;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                return InstrumentState.No;
            }
        }

        /// <summary>
        /// Asks the instrument for a file's status and waits up to six response timeouts for
        /// m_waitFTPFileStatusResponse. On a reply it returns m_FTPfileStatus. On timeout it
        /// returns FTPFileError and, when resetDataIfError is set, first calls ResetSendConfig for
        /// the instrument. An exception also gives FTPFileError.
        /// </summary>
        private InstrumentState RequestFTPFile(string instrumentIPAddress, string filePath, FTPFileStatusRequestMode ftpFileStatusRequestMode, bool resetDataIfError)
        {
            try
            {
                var commService = GetCommunicatorService(instrumentIPAddress);

                if (commService == null)
                {
                    Logger.Log(string.Format("RequestFTPFile : {0}, {1}, communicator service is null, return InstrumentState.No", instrumentIPAddress, filePath));
                    return InstrumentState.No;
                }
                
                // Resetting before the request keeps an earlier status reply from satisfying this
                // wait.
                m_waitFTPFileStatusResponse.Reset();
                commService.RequestFTPFile(instrumentIPAddress, filePath, (int)ftpFileStatusRequestMode);
                if (m_waitFTPFileStatusResponse.WaitOne(m_communicationResponseTimeOut * 6))
                {
                    return m_FTPfileStatus;
                }
                else                    // If we timed out, it generally means the download failed, and we need to reset the pointers
                {                       // so we can try again.
                    // The reset on timeout is optional so that callers probing a file can avoid
                    // clearing the instrument's send configuration.
                    if (resetDataIfError)
                    {
                        ResetSendConfig(instrumentIPAddress);
                    }
                    Logger.LogToTemp("Request FTP file failed");
                    Logger.Log("Request FTP file failed");
                    return InstrumentState.FTPFileError;
                }
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                return InstrumentState.FTPFileError;
            }
        }

        /// <summary>
        /// The public overload always resets the send configuration on timeout.
        /// </summary>
        public InstrumentState RequestFTPFile(string instrumentIPAddress, string filePath, FTPFileStatusRequestMode ftpFileStatusRequestMode)
        {
            return RequestFTPFile(instrumentIPAddress, filePath, ftpFileStatusRequestMode, true);
        }

        /// <summary>
        /// Builds the instrument path of an experiment file for the logged-in user and asks for its
        /// status with request mode 0. It waits one response timeout, not six, and returns TimedOut
        /// without any reset. A null communicator service gives No.
        /// </summary>
        public InstrumentState CheckExperimentFileNameExistanceAtInstrumnet(string instrumentIPAddress, string experimentFileName)
        {
            Agilent.AriaMx.Communication.CommunicatorService.ICommunicatorService commService = GetCommunicatorService(instrumentIPAddress);

            if (commService == null)
            {
                Logger.Log(string.Format("CheckExperimentFileNameExistanceAtInstrument : {0}, communicator service is null, return InstrumentState.No", instrumentIPAddress));
                return InstrumentState.No;
            }

            string loggedInUserName = "Guest";

            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                loggedInUserName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }

            string filePath = string.Empty;

            // In CFR mode the database name is read through the dictionary indexer without a
            // check, so this path needs an m_loggedInInstrumentInfo entry for the address, or a
            // KeyNotFoundException is thrown.
            if (m_isCFRComplianceMode)
            {
                filePath = string.Format("\\Hard Disk\\Program File CFR\\{0}\\{1}\\{2}", m_loggedInInstrumentInfo[instrumentIPAddress].CFRDatabaseName, loggedInUserName, experimentFileName);
            }
            else
            {
                filePath = string.Format("\\Hard Disk\\Program File\\{0}\\{1}", loggedInUserName, experimentFileName);
            }

            m_waitFTPFileStatusResponse.Reset();
            commService.RequestFTPFile(instrumentIPAddress, filePath, 0);

            // m_FTPfileStatus is read only after the status event is signalled, so a late reply
            // after the timeout is not returned here.
            if (m_waitFTPFileStatusResponse.WaitOne(m_communicationResponseTimeOut))
            {
                return m_FTPfileStatus;
            }
            return InstrumentState.TimedOut;
        }

        /// <summary>
        /// Reads the instrument's user list by FTP or TCP, depending on the firmware build. No is
        /// returned with an empty list when the firmware version cannot be read.
        /// </summary>
        public InstrumentState RequestInstrumentUserList(string instrumentIPAddress, out List<UserInfo> userList)
        {
            userList = new List<UserInfo>();

            // IPAddress is set before RequestFirmwareVersion, which takes no address argument;
            // after it succeeds, m_fwVer holds the build that picks the variant below.
            this.IPAddress = instrumentIPAddress;
            if(!RequestFirmwareVersion())
            {
                return InstrumentState.No;
            }

            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                return RequestInstrumentUserListFTP(instrumentIPAddress, out userList);
            }
            
            return RequestInstrumentUserListTCP(instrumentIPAddress, out userList);
        }
        
        /// <summary>
        /// Fetches the pending post-run experiment files for the logged-in user, or for "Guest"
        /// when none is recorded. It returns No when this host is the instrument itself. Older
        /// firmware wraps the download in an FTP enable and release; newer firmware downloads
        /// directly, and any exception there gives FailedToDownloadFile.
        /// </summary>
        public InstrumentState RequestPostRunFile(string instrumentIPAddress)   
        {
            //Note: Enabling FTP shouldn't be in UserLogIn since we want to check the FTP enable time 
            InstrumentState ftpEnableState = InstrumentState.No;

            // Comparing the host's address with the instrument's address keeps the host from
            // fetching files from itself.
            if (GetHostIPAdd() == instrumentIPAddress)
            {
                return InstrumentState.No;
            }

            //Default value: Guest
            string currentLoggedInUserName = "Guest";
            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                currentLoggedInUserName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }

            // This branch depends on m_fwVer already holding the instrument's version from an
            // earlier firmware request; it is not refreshed here.
            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {

                try
                {
                    // TimedOut passes through, No becomes Error, and other non-Yes results such as
                    // LostConnection fall through to the connection check below.
                    ftpEnableState = RequestFTPEnable(instrumentIPAddress, FTPRequestType.PostRunExperimentFile, true, currentLoggedInUserName);

                    if (ftpEnableState == InstrumentState.TimedOut)
                    {
                        return InstrumentState.TimedOut;
                    }
                    if (ftpEnableState == InstrumentState.No)
                    {
                        return InstrumentState.Error;
                    }
                    // The connection is checked again after enabling, since the enable retries can
                    // take several timeouts.
                    if (IsConnected(instrumentIPAddress) != InstrumentState.Yes)
                    {
                        return InstrumentState.LostConnection;
                    }

                    ftpEnableState = DownloadPostRunExperimentFilesFromInstrument(instrumentIPAddress, currentLoggedInUserName, m_isCFRComplianceMode);

                    return ftpEnableState;
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex);
                    InstrumentState conStatus = IsConnected(instrumentIPAddress);
                    if (conStatus == InstrumentState.Yes)
                    {
                        return InstrumentState.ParseError;
                    }
                    else
                    {
                        return InstrumentState.LostConnection;
                    }
                }
                finally
                {
                    // The finally block releases this request type's FTP use on every exit,
                    // including early returns and exceptions, which keeps the per-instrument count
                    // in RequestFTPEnable balanced.
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.PostRunExperimentFile, false, currentLoggedInUserName);
                }
            }
            else
            {                
                try
                {
                    // The TCP branch needs no FTP enable or release, and every exception is
                    // reported as FailedToDownloadFile without checking the connection.
                    ftpEnableState = DownloadPostRunExperimentFilesFromInstrument(instrumentIPAddress, currentLoggedInUserName, m_isCFRComplianceMode);
                    return ftpEnableState;
                }
                catch(Exception ex)
                {
                    Logger.Log(ex.Message);
                    return InstrumentState.FailedToDownloadFile;
                }                               
            }
        }

        /// <summary>
        /// Transfer single file at a time
        /// Transfers only pending file
        /// </summary>
        /// <param name="instrumentIPAddress"></param>
        /// <param name="downloadFilePath"></param>
        /// <param name="experimentSourcePath"></param>
        /// <param name="primedUserInfo"></param>
        public void TransferSinglePostRunPendingFile(string instrumentIPAddress, string downloadFilePath, string experimentSourcePath, UserInfo primedUserInfo)
        {
            //ex) \Hard Disk\Program File\Admin\GGG.eds       
            experimentSourcePath = "\\" + experimentSourcePath;

            // Adding a leading backslash and converting to forward slashes gives an instrument
            // path such as "/Hard Disk/Program File/lab1/run.eds", which GetFilePathFileName
            // splits into folder and file name.
            string instrumentfilePath = experimentSourcePath.Replace("\\", "/");
            string filePath, fileName;
            GetFilePathFileName(instrumentfilePath, out filePath, out fileName);
            string simpleFileName = fileName;

            string destinationFolderPath = string.Format("{0}\\{1}", downloadFilePath, simpleFileName);
            // When the target file already exists, AppendNumberToFileName supplies another name,
            // so earlier downloads are not overwritten.
            if (File.Exists(destinationFolderPath))
            {
                destinationFolderPath = string.Format("{0}\\{1}", downloadFilePath, AppendNumberToFileName(simpleFileName, downloadFilePath));
            }

            // The outcome is reported only through the status event: a failure carrying the copy
            // state, a failure for a missing local file, or a success carrying the local path.
            InstrumentState fileCopyState = CopyFileOnly(instrumentIPAddress, filePath + "/", destinationFolderPath, fileName, true);

            if (fileCopyState != InstrumentState.Yes)
            {
                PostRunPendingFileTransferStatusEventArgs evtNotOKArgs = new PostRunPendingFileTransferStatusEventArgs(simpleFileName, false, string.Empty, instrumentIPAddress, experimentSourcePath);
                evtNotOKArgs.FileInUsedState = fileCopyState;
                OnPostRunPendingFileTransferStatusChanged(evtNotOKArgs);
                return;
            }

            // Even after CopyFileOnly reports Yes, the local file must exist; otherwise a failure
            // event is raised without a FileInUsedState.
            if (!File.Exists(destinationFolderPath))
            {
                Logger.Log(string.Format("{0}, Failed to transfer post run experiment file. File not found in local drive. {1}", instrumentIPAddress, destinationFolderPath));
                PostRunPendingFileTransferStatusEventArgs evtNotOKArgs = new PostRunPendingFileTransferStatusEventArgs(simpleFileName, false, string.Empty, instrumentIPAddress, experimentSourcePath);
                OnPostRunPendingFileTransferStatusChanged(evtNotOKArgs);
                return;
            }

            PostRunPendingFileTransferStatusEventArgs evtOKArgs = new PostRunPendingFileTransferStatusEventArgs(simpleFileName, true, destinationFolderPath, instrumentIPAddress, experimentSourcePath);
            OnPostRunPendingFileTransferStatusChanged(evtOKArgs);
        }


        /// <summary>
        /// Starts copying the instrument's pending post-run files on a background thread. The
        /// request is ignored when the instrument has no pending entry, its list is empty, or its
        /// IsTransferingPostRunFile flag is set, and that flag is only read here.
        /// </summary>
        public void TransferPostRunPendingFile(string instrumentIPAddress, string downloadFilePath)
        {
            if (!m_postRunPendingFileTransferList.ContainsKey(instrumentIPAddress))
            {
                return;
            }
            PostRunPendingFileTransferInfo transferInfo = m_postRunPendingFileTransferList[instrumentIPAddress];
            // An empty pending list returns early, so no thread is created for an instrument with
            // nothing to copy.
            if (transferInfo.PostRunPendingFileList.Count == 0)
            {
                return;
            }

            // Checking this flag keeps two transfers for the same instrument from running at once.
            if (transferInfo.IsTransferingPostRunFile)
            {
                Logger.Log(string.Format("{0}, ignore the transfer request because previous transfer request is not completed yet", instrumentIPAddress));
                return;
            }

            // The thread is created only once per transfer info and stored there. It passes
            // StartTransferPostRunFile the PostRunPendingFileList object held by transferInfo,
            // along with the download folder given to this call.
            if (transferInfo.TransferThread == null)
            {
                ThreadStart trasferThreadStart = () =>
                {
                    StartTransferPostRunFile(instrumentIPAddress, downloadFilePath, transferInfo.PostRunPendingFileList);
                };

                Thread transferThrad = new Thread(trasferThreadStart);
                transferThrad.IsBackground = true;
                transferInfo.TransferThread = transferThrad;
            }

            // IsBackground was set above, so a transfer in progress does not keep the process
            // alive when the application exits.
            transferInfo.TransferThread.Start();
        }
        #endregion InstrumentConnector

        /// <summary>
        /// Completes a disconnect that was put off: DisconnectFromSocket is called with true only
        /// when a connection exists for the address and is flagged IsPendingDisconnect, and other
        /// addresses are left alone.
        /// </summary>
        private void ResumeDisconnectFromSocket(string instrumentIPAddress)
        {           
            if (m_listInstrumentConnections.ContainsKey(instrumentIPAddress))
            {
                if (m_listInstrumentConnections[instrumentIPAddress].IsPendingDisconnect)
                {
                    DisconnectFromSocket(instrumentIPAddress, true);
                }
            }
        }
    }
}
