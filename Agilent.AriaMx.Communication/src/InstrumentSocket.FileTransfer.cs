/*
 * Moves files between this host and an instrument and builds a tree of the files stored on the
 * instrument. Each call chooses between an FTP route and a TCP route by comparing m_fwVer.Build
 * with TCP_FIRMWARE_VERSION. On the FTP route most methods ask the instrument to open access with
 * RequestFTPEnable, call FTPHelper, then ask it to close access again. On the TCP route they use
 * GetCommunicatorService, GetInstrumentFiles, DownloadFromInstrument, UploadFile or SendAndWait,
 * with requests packed into the shared packedParams field. The user name comes from
 * m_loggedInInstrumentInfo when the address has an entry, else Guest. Transfers are skipped when
 * the target address equals GetHostIPAdd(), and failures are logged and returned as
 * InstrumentState values instead of being thrown.
 */
namespace Agilent.AriaMx.Communication
{
    using Agilent.AriaMx.Communication.CommunicatorService;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.InstrumentCommunicator;
    using Agilent.AriaMx.QPCRSimulator;
    using Agilent.AriaMx.Util;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Instrument Socket.
    /// </summary>
    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {
        /// <summary>
        /// Used only when ARIA is trying to connect to instrument and attempt to iqt or ftp download from instrument
        /// Communication retry on Firmware that is below tcp-1703 may cause error when ARIA is not using GUEST account
        /// </summary>
        public InstrumentState DownloadFileFromInstrument(string instrumentIPAddress, string userName, string fileExtension, bool overwriteFile, string downloadFilePath)
        {
            // A null or empty address fails at once. This method never looks at the firmware build
            // and always takes the FTP route.
            if (string.IsNullOrEmpty(instrumentIPAddress))
            {
                return InstrumentState.FailedToDownloadFile;
            }

            try
            {
                // Stays empty unless FTPHelper fills it, so when the address equals GetHostIPAdd()
                // nothing is fetched and the final check gives No.
                string downloadFileName = string.Empty;

                if (GetHostIPAdd() != instrumentIPAddress)
                {
                    // Fetches a file with the given extension from the instrument's "/Hard
                    // Disk/Ftp File/" folder into downloadFilePath. The out value is the name that
                    // is later tested with File.Exists.
                    FTPRequestStatus filterDownloadFileStatus = FTPHelper.DownloadFile(instrumentIPAddress, @"/Hard Disk/Ftp File/", userName, "12345678", fileExtension, downloadFilePath, overwriteFile, out downloadFileName);
                    
                    if (filterDownloadFileStatus != FTPRequestStatus.Success)
                    {
                        // Only FileNotExists is told apart; every other non-success status becomes
                        // FailedToDownloadFile.
                        return filterDownloadFileStatus == FTPRequestStatus.FileNotExists ? InstrumentState.DownloadFileNotExists : InstrumentState.FailedToDownloadFile;
                    }
                }

                // A successful transfer is not enough on its own: Yes also needs the reported file
                // to be present on local disk, otherwise the result is No.
                if (!string.IsNullOrEmpty(downloadFileName) && File.Exists(downloadFileName))
                {
                    return InstrumentState.Yes;
                }
                else
                {
                    return InstrumentState.No;
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to both the temp log and the main log, while the caller
                // only sees FailedToDownloadFile.
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex);
                return InstrumentState.FailedToDownloadFile;
            }            
        }

        /// <summary>
        /// Used by upload, download and CopyFileOnly purpose
        /// </summary>
        public InstrumentState DownloadFileFromInstrumentTCP(string instrumentIPAddress, string userName, string fileExtension, string downloadFilePath)
        {
            // Same empty-address guard as above; this method also never checks the firmware build.
            if (string.IsNullOrEmpty(instrumentIPAddress))
            {
                return InstrumentState.FailedToDownloadFile;
            }

            /* StepLog: DownloadFileFromInstrumentTCP 1 - Get communicator service */
            ICommunicatorService serv = GetCommunicatorService(instrumentIPAddress);
            // With no communicator service for the address nothing is attempted, and the result is
            // the same No that a missing file gives at the end.
            if (serv == null)
                return InstrumentState.No;

            string destinationPath = string.Empty;
            try
            {
                /* StepLog: DownloadFileFromInstrumentTCP 2 - Prepare local file */
                string downloadFileName = string.Empty;
                // Keeps the caller's folder, because downloadFilePath is reused below as the out
                // argument of DownloadSpecificFileFromInstrument and is overwritten there.
                string tempPath = downloadFilePath;
                if (GetHostIPAdd() != instrumentIPAddress)
                {
                    // Root node passed to GetInstrumentFiles as the parent of the listed entries;
                    // ParentHashCode -1 marks it as having no parent.
                    FileData instrumentFileData = new FileData()
                    {
                        Name = GetInstrumentName(instrumentIPAddress),
                        IsFile = true,
                        FileType = FileType.ExperimentFile,
                        ParentHashCode = -1
                    };
                    List<FileData> fileList = GetInstrumentFiles(instrumentIPAddress, @"/Hard Disk/Ftp File/", fileExtension, userName, "12345678", FileType.ExperimentFile, instrumentFileData);
                    // Takes the first listed entry that is a file. If there is none, First()
                    // throws and the outer catch returns FailedToDownloadFile.
                    downloadFileName = fileList.Where(n => n.IsFile).First().Name;

                    // The name is later joined onto a local folder, so it must be a bare file
                    // name. Empty, ".", ".." and any name that Path.GetFileName would shorten are
                    // rejected. For example, "sub\Run1.amxd" gives "Run1.amxd", which differs from
                    // the input, so it fails.
                    if (string.IsNullOrEmpty(downloadFileName) ||
                        downloadFileName == "." || downloadFileName == ".." ||
                        !string.Equals(Path.GetFileName(downloadFileName), downloadFileName, StringComparison.Ordinal))
                    {
                        Logger.LogToTemp(string.Format("Instrument reported an invalid file name ({0})", downloadFileName));
                        return InstrumentState.FailedToDownloadFile;
                    }
                    
                    /* StepLog: DownloadFileFromInstrumentTCP 3 - Get file from optics */
                    InstrumentState retVal = DownloadSpecificFileFromInstrument(instrumentIPAddress, userName, downloadFileName, out downloadFilePath);

                    // Any result other than Yes, such as a timeout, is handed back unchanged so
                    // the caller sees the specific reason.
                    if (InstrumentState.Yes != retVal)
                    {
                        Logger.LogToTemp(string.Format("DownloadSpecificFileFromInstrument() failed to return InstrumentState.Yes. Got {0}", retVal));
                        return retVal;
                    }

                    // Guards the Path.GetDirectoryName and File.Move calls below, which need a
                    // real path even though Yes was reported.
                    if (string.IsNullOrEmpty(downloadFilePath))
                    {
                        Logger.LogToTemp("DownloadSpecificFileFromInstrument() output null or empty downloadFilePath even though returned InstrumentState.Yes");
                        return InstrumentState.FailedToDownloadFile;
                    }

                    /* StepLog: DownloadFileFromInstrumentTCP 4 - Move file to local destination*/
                    destinationPath = string.Format(@"{0}//{1}", tempPath, downloadFileName);
                    try
                    {
                        // The file is moved only when it was saved in a different folder from the
                        // destination; when the folders match, it is left where it was written.
                        if (!Path.GetDirectoryName(destinationPath).Equals(Path.GetDirectoryName(downloadFilePath)))
                        {
                            // File.Move does not overwrite, so an existing file at the destination
                            // is deleted first; without this the move would throw.
                            if (File.Exists(destinationPath))
                            {
                                File.Delete(destinationPath);
                            }
                            
                            File.Move(downloadFilePath, destinationPath);    
                        }
                    }
                    catch (Exception)
                    {
                        // Each path is logged both as text and as the hex of its ASCII bytes, so
                        // characters that do not print still show up in the log.
                        if (!string.IsNullOrEmpty(downloadFilePath))
                        {
                            Logger.LogToTemp(string.Format("On exception, value of downloadFilePath is ({0}) (hex:{1})", downloadFilePath, BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(downloadFilePath))));
                        }

                        if (!string.IsNullOrEmpty(destinationPath))
                        {
                            Logger.LogToTemp(string.Format("On exception, value of destination is ({0}) (hex:{1})", destinationPath, BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(destinationPath))));
                        }

                        // Rethrown so the outer catch logs it and returns FailedToDownloadFile.
                        throw;
                    }
                }

                /* StepLog: DownloadFileFromInstrumentTCP 5 - Verify file existce. Return status */
                if (!string.IsNullOrEmpty(downloadFileName) && File.Exists(destinationPath))
                {
                    // Yes needs a listed name and a file at destinationPath. When the address
                    // equals GetHostIPAdd(), destinationPath is still empty and the result is No.
                    return InstrumentState.Yes;
                }
                else
                {
                    return InstrumentState.No;
                }
            }
            catch (Exception ex)
            {
                // Failures in the listing, the transfer or the move all end here as
                // FailedToDownloadFile.
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex);
                return InstrumentState.FailedToDownloadFile;
            }
        }
        
        /// <summary>
        /// Download Experiment Info File From Instrument.
        /// Used only when ARIA is trying to upload file to inst
        /// Communication retry on Firmware that is below tcp-1703 may cause error when ARIA is not using GUEST account
        /// </summary>
        public InstrumentState DownloadExperimentInfoFromInstrument(string instrumentIPAddress, string userName, string fullpath)
        {
            // The folder part of fullpath becomes the download folder and is created if missing.
            // This runs before the address check, so even a call with an empty address creates the
            // folder.
            FileInfo fileInfo = new FileInfo(fullpath);
            string downloadFilePath = fileInfo.DirectoryName;
            string ext = "xml";
            // Its starting value only matters if the FTP download is skipped, because the
            // download's out argument overwrites it before the File.Exists test.
            string fileName = Path.GetFileNameWithoutExtension(fileInfo.Name);

            if (!Directory.Exists(downloadFilePath))
            {
                Directory.CreateDirectory(downloadFilePath);
            }

            if (string.IsNullOrEmpty(instrumentIPAddress))
            {
                return InstrumentState.FailedToDownloadFile;
            }

            /* firmware compatible */
            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                try
                {
                    int i = 0;
                    // The do-while body runs at least once, even when m_communicationRetry is zero
                    // or negative.
                    do
                    {
                        if (GetHostIPAdd() != instrumentIPAddress)
                        {
                            // A failing FTP status ends the loop at once. So another attempt only
                            // happens when the transfer reports success but no local file is
                            // found, or when the address equals GetHostIPAdd() and nothing is
                            // fetched.
                            FTPRequestStatus filedownloadStatus = FTPHelper.DownloadFile(instrumentIPAddress, @"/Hard Disk/Ftp File/", userName, "12345678", ext, downloadFilePath, true, out fileName);
                            if (filedownloadStatus != FTPRequestStatus.Success)
                            {
                                return filedownloadStatus == FTPRequestStatus.FileNotExists ? InstrumentState.DownloadFileNotExists : InstrumentState.FailedToDownloadFile;
                            }
                        }

                        // With m_communicationRetry at 3 and the file never found, the body runs
                        // three times and the method ends with No.
                        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                        {
                            return InstrumentState.Yes;
                        }

                        i++;

                    } while (i < m_communicationRetry);
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    // The temp log gets the full exception text, but the main log gets only the
                    // stack trace.
                    Logger.Log(ex.StackTrace);
                    return InstrumentState.FailedToDownloadFile;
                }
            }
            else
            {
                try
                {
                    ICommunicatorService serv = GetCommunicatorService(instrumentIPAddress);
                    if (serv == null)
                        return InstrumentState.No;

                    // The TCP request names ExperimentInfo.xml by a fixed instrument path instead
                    // of matching by extension as the FTP branch does.
                    var experimentInfoPath = @"/Hard Disk/Ftp File/ExperimentInfo.xml";
                    // packedParams is a field shared with the other request methods; it is set
                    // here and then read by SendAndWait.
                    packedParams = PackParameters(new List<byte[]> { System.Text.Encoding.ASCII.GetBytes(experimentInfoPath) });
                    SendAndWait(serv, instrumentIPAddress, TCPRequestType.ExperimentInfo, packedParams);
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex.StackTrace);
                    return InstrumentState.FailedToDownloadFile;
                }
            }
            // Reached by the TCP branch once the request has been sent, and by the FTP branch when
            // every attempt finds no local file; both give No.
            return InstrumentState.No;   
        }

        /// <summary>
        /// Download IQT From Instrument.
        /// </summary>        
        public InstrumentState DownloadIQTFromInstrument(string instrumentIPAddress, string userName, string filePath, string fileName)
        {
            if (string.IsNullOrEmpty(instrumentIPAddress))
            {
                return InstrumentState.FailedToDownloadFile;
            }

            // Starts as Yes and is only reassigned on the FTP route, by the enable request.
            InstrumentState retVal = InstrumentState.Yes;

            // firmware compatible
            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                try
                {
                    FTPRequestStatus requestStatus;

                    if (GetHostIPAdd() != instrumentIPAddress)
                    {
                        // Asks the instrument to open FTP access to the user folder. TimedOut and
                        // LostConnection are passed through; any other answer but Yes becomes
                        // FTPEnableError.
                        retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, true, userName);

                        if (retVal == InstrumentState.TimedOut || retVal == InstrumentState.LostConnection)
                        {
                            return retVal;
                        }

                        if (retVal != InstrumentState.Yes)
                        {
                            return InstrumentState.FTPEnableError;
                        }

                        // The class field m_ext selects the extension. The out argument replaces
                        // the caller's fileName with the name reported by FTPHelper, which is then
                        // tested locally.
                        requestStatus = FTPHelper.DownloadFile(instrumentIPAddress, @"/Hard Disk/IQT File/", userName, "12345678", m_ext, filePath, true, out fileName);

                        if (requestStatus != FTPRequestStatus.Success)
                        {
                            return requestStatus == FTPRequestStatus.FileNotExists ? InstrumentState.DownloadFileNotExists : InstrumentState.FailedToDownloadFile;
                        }

                        // Access is closed again after a successful transfer; the answer to this
                        // request is not checked.
                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                    }

                    // As on the other FTP paths, Yes needs the file to be present on local disk.
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    {
                        return InstrumentState.Yes;
                    }
                    else
                    {
                        return InstrumentState.No;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex);
                    return InstrumentState.FailedToDownloadFile;
                }
            }
            else
            {
                try
                {
                    // Root node for the listing, marked as a directory with no parent.
                    FileData instrumentFileData = new FileData()
                    {
                        Name = GetInstrumentName(instrumentIPAddress),
                        IsFile = false,
                        FileType = FileType.Directory,
                        ParentHashCode = -1
                    };
                    // An m_ext of "AMXD" selects ".amxd"; any other value selects ".adxd". The
                    // entries are requested as FileType.ExperimentFile.
                    List<FileData> fileList = GetInstrumentFiles(instrumentIPAddress, @"/Hard Disk/IQT File/", m_ext == "AMXD" ? ".amxd" : ".adxd", userName, "12345678", FileType.ExperimentFile, instrumentFileData);
                    // The instrument path is the first entry's FullName and Name joined with
                    // nothing in between. An empty listing throws here, and the catch returns
                    // FailedToDownloadFile.
                    string destinationFile = string.Format("{0}{1}", fileList[0].FullName, fileList[0].Name);
                    byte[] data = DownloadFromInstrument(instrumentIPAddress, TCPRequestType.DownloadExperiment, destinationFile);

                    // The caller's fileName becomes the base of the local name and gets the
                    // extension added: "Run1" becomes "Run1.amxd" when m_ext is "AMXD".
                    fileName = string.Format("{0}{1}", fileName, (m_ext == "AMXD" ? ".amxd" : ".adxd"));

                    // FileMode.Create replaces any existing local file with the same name.
                    using (FileStream sw = new FileStream(Path.Combine(filePath, fileName), FileMode.Create))
                    {
                        sw.Write(data, 0, data.Length);
                        sw.Flush();
                        sw.Dispose();
                    }
                    return InstrumentState.Yes;
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex.StackTrace);
                    return InstrumentState.FailedToDownloadFile;
                }
            }
        }

        /// <summary>
        /// Upload template file to instrument
        /// </summary>
        public InstrumentState UploadTemplateFileToInstrument(string instrumentIPAddress, string templateFileFullPath, string templateFileName)
        {
            // Guest is used unless m_loggedInInstrumentInfo holds an entry for this address.
            string userName = "Guest";

            InstrumentState retVal = InstrumentState.Yes;

            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                userName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }
            
            // firmware compatible
            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                try
                {
                    #region FTP

                    if (GetHostIPAdd() != instrumentIPAddress)
                    {
                        // Opens FTP access first; the same pass-through and FTPEnableError mapping
                        // applies as in the download methods.
                        retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, true, userName);

                        if (retVal == InstrumentState.TimedOut || retVal == InstrumentState.LostConnection)
                        {
                            return retVal;
                        }

                        if (retVal != InstrumentState.Yes)
                        {
                            return InstrumentState.FTPEnableError;
                        }

                        string ftpPath = "Hard Disk/Template/";

                        // Narrows the listing by wildcard; for example, "Plate.amxt" gives the
                        // pattern "Plate*.amxt". The exact name is then tested below.
                        string pattern = string.Format("{0}*{1}", Path.GetFileNameWithoutExtension(templateFileName), Path.GetExtension(templateFileName));

                        string[] filesInInstrument = FTPHelper.GetFiles(instrumentIPAddress, ftpPath, pattern, userName, "12345678");
                        // An exact match means the template is already on the instrument, so
                        // access is closed and FileExists is returned without uploading.
                        if (filesInInstrument.Contains(templateFileName))
                        {
                            RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                            return InstrumentState.FileExists;
                        }

                        // Uploads the local file into the instrument's template folder. The
                        // upload's result is not read, so retVal stays Yes when this returns
                        // normally.
                        FTPHelper.UploadFile(instrumentIPAddress, "Hard Disk/Template/", userName, "12345678", templateFileFullPath);

                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                    }
                    // finished
                    return retVal;

                    #endregion
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex.StackTrace);

                    // Access is closed on failure too, so the instrument does not keep FTP open
                    // after an error.
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);

                    // Return FTPFileError and if someone need actual reason
                    // they should check the log saved by FTPHelper
                    return InstrumentState.FTPFileError;
                }
            }
            else
            {
                #region TCP

                // This empty-address check exists only on the TCP route, and it returns
                // SendConfigurationError.
                if (string.IsNullOrEmpty(instrumentIPAddress))
                {
                    return InstrumentState.SendConfigurationError;
                }

                // Removes any folder part up to the last backslash. For example, in
                // "C:\T\Plate.amxt" the last backslash is at index 4, so Substring(5, 15 - 4 - 1)
                // gives "Plate.amxt".
                int length = templateFileName.LastIndexOf('\\');
                string fileName = templateFileName;
                if (length != -1)
                {
                    fileName = templateFileName.Substring(length + 1, templateFileName.Length - length - 1);
                }

                // Called outside the try block, so an exception thrown by this call leaves the
                // method instead of becoming Error.
                ICommunicatorService serv = GetCommunicatorService(instrumentIPAddress);
                try
                {
                    if (serv == null)
                        return InstrumentState.No;

                    FileData instrumentFileData = new FileData()
                    {
                        Name = GetInstrumentName(instrumentIPAddress),
                        IsFile = true,
                        FileType = FileType.TemplateFile,
                        ParentHashCode = -1
                    };
                    // The extension filter is the text after the last dot, with no leading dot;
                    // for example, "amxt".
                    List<FileData> fileList = GetInstrumentFiles(instrumentIPAddress, @"/Hard Disk/Template/", fileName.Split('.').Last(), userName, "12345678", FileType.TemplateFile, instrumentFileData);
                    if (fileList != null && fileList.Count > 0)
                    {
                        // Only a file entry with exactly the same name blocks the upload, and the
                        // comparison is case-sensitive.
                        if (fileList.Any(n => n.IsFile && n.Name.Equals(fileName)))
                        {
                            return InstrumentState.FileExists;
                        }
                    }
                    // The code returned by LoadFile is passed to UploadFile along with the target
                    // path under "Hard Disk/Template/".
                    int retCode = LoadFile(templateFileFullPath);
                    UploadFile(serv, instrumentIPAddress, fileName, string.Format(@"Hard Disk/Template/{0}", fileName), retCode, TCPRequestType.Upload);
                    return InstrumentState.Yes;
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex.StackTrace);
                    return InstrumentState.Error;
                }
                finally
                {
                    // Clears the local reference on every exit from the try, including the
                    // FileExists and error returns.
                    serv = null;
                }
                #endregion
            }
        }

        /// <summary>
        /// Copy Delete File.
        /// </summary>
        public InstrumentState CopyDeleteFile(string instrumentIPAddress, string sourceFilePath, string destinationFilePath, string fileName, ref string newFileName, bool isDeleteFile)
        {
            // Holds the whole file name; this is the value FTPHelper.DeleteFile receives.
            string userName = "Guest";
            string ext = fileName;
            // Folder and name are joined with no separator, so sourceFilePath must end with one.
            // This path is used for the in-use check and for the notification.
            string filePath = string.Format("{0}{1}", sourceFilePath, fileName);
            InstrumentState retVal = InstrumentState.Yes;

            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                userName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }

            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                try
                {
                    #region FTP

                    FTPRequestStatus requestStatus;

                    if (GetHostIPAdd() != instrumentIPAddress)
                    {
                        // Opens FTP access; TimedOut and LostConnection pass through, and any
                        // other answer but Yes becomes FTPEnableError.
                        retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, true, userName);

                        if (retVal == InstrumentState.TimedOut || retVal == InstrumentState.LostConnection)
                        {
                            return retVal;
                        }

                        if (retVal != InstrumentState.Yes)
                        {
                            return InstrumentState.FTPEnableError;
                        }

                        // Asks the instrument whether the file is in use before copying; any
                        // answer but Yes is returned as it is.
                        retVal = RequestFTPFile(instrumentIPAddress, filePath, FTPFileStatusRequestMode.FileInUsedCheck, false);
                        if (retVal != InstrumentState.Yes)
                        {
                            return retVal;
                        }

                        // newFileName is passed by ref, so FTPHelper can report the local name it
                        // actually wrote.
                        requestStatus = FTPHelper.DownloadFileWithNewFileName(instrumentIPAddress, sourceFilePath, userName, "12345678", fileName, ref newFileName, destinationFilePath, true);
                        // Each FTP status maps to its own InstrumentState, and only Success
                        // carries on to the optional delete.
                        if (requestStatus == FTPRequestStatus.FileInUse)
                        {
                            return InstrumentState.FTPAccessDeny;
                        }
                        else if (requestStatus == FTPRequestStatus.FileNotExists)
                        {
                            return InstrumentState.DownloadFileNotExists;
                        }
                        else if (requestStatus == FTPRequestStatus.AccessPermissionDeny)
                        {
                            return InstrumentState.FTPFile_Access_Deny_Download;
                        }
                        else if (requestStatus == FTPRequestStatus.FileCannotBeReplace)
                        {
                            return InstrumentState.Local_Cannot_Delete_File;
                        }
                        else if (requestStatus != FTPRequestStatus.Success)
                        {
                            return InstrumentState.FailedToDownloadFile;
                        }

                        if (requestStatus == FTPRequestStatus.Success)
                        {
                            if (isDeleteFile)
                            {
                                // The instrument's copy is removed only after a successful
                                // download and only when isDeleteFile is set. A failed delete
                                // changes retVal but leaves the local copy in place.
                                requestStatus = FTPHelper.DeleteFile(instrumentIPAddress, sourceFilePath, userName, "12345678", ext);
                                if (requestStatus != FTPRequestStatus.Success)
                                {
                                    retVal = requestStatus == FTPRequestStatus.FileNotExists ? InstrumentState.DownloadFileNotExists : InstrumentState.FailedToDeleteFile;
                                }
                                else
                                {
                                    // The instrument is notified with the file's path, with
                                    // forward slashes turned into backslashes.
                                    NotifyInstrumentOnCopyDeleteExperimentFile(instrumentIPAddress, filePath.Replace("/", @"\"));
                                }
                            }
                        }
                    }
                    return retVal;

                    #endregion
                }
                catch (UnauthorizedAccessException ae)
                {
                    // Access errors map to FTPAccessDeny; the finally block still closes FTP
                    // access.
                    Logger.LogToTemp(ae.ToString());
                    Logger.Log(ae.StackTrace);
                    return InstrumentState.FTPAccessDeny;
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex.StackTrace);
                    // The finally block also runs after this, so on this path the close request is
                    // sent a second time.
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                    return InstrumentState.FTPFileError;
                }
                finally
                {
                    // Runs on every exit from the try, including the early returns after a failed
                    // enable or in-use check, and also when the address equals GetHostIPAdd().
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                }
            }
            else
            {
                try
                {
                    if (GetHostIPAdd() != instrumentIPAddress)
                    {
                        // The TCP route joins folder and name with "/", unlike filePath above,
                        // which adds no separator.
                        string source = string.Format("{0}/{1}", sourceFilePath, fileName);
                        byte[] data = DownloadFromInstrument(instrumentIPAddress, TCPRequestType.DownloadExperiment, source);

                        // Writes into destinationFilePath under the original name; newFileName is
                        // left unchanged on this route.
                        using (FileStream sw = new FileStream(Path.Combine(destinationFilePath, fileName), FileMode.Create))
                        {
                            sw.Write(data, 0, data.Length);
                            sw.Flush();
                            sw.Dispose();
                        }

                        // As over FTP, the instrument's file is deleted only by a copy and delete.
                        if (!isDeleteFile)
                            return retVal;
                        // The service is fetched only when a delete is wanted. If none is found,
                        // No is returned even though the local copy has already been written.
                        ICommunicatorService serv = GetCommunicatorService(instrumentIPAddress);
                        if (serv == null)
                            return InstrumentState.No;

                        try
                        {
                            packedParams = PackParameters(new List<byte[]> { System.Text.Encoding.ASCII.GetBytes(source) });
                            // Sends a Delete request for the same instrument path. Yes is set once
                            // SendAndWait returns without throwing.
                            SendAndWait(serv, instrumentIPAddress, TCPRequestType.Delete, packedParams);
                            retVal = InstrumentState.Yes;
                        }
                        finally
                        {
                            serv = null;
                        }
                    }
                    // When the address equals GetHostIPAdd(), nothing is copied and the initial
                    // Yes is returned.
                    return retVal;
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex);
                    return InstrumentState.Error;
                }
            }
        }

        /// <summary>
        /// Copies one instrument file to local disk without removing it. Unlike CopyDeleteFile,
        /// destinationFilePath here names the target file itself, not a folder.
        /// </summary>
        public InstrumentState CopyFileOnly(string instrumentIPAddress, string sourceFilePath, string destinationFilePath, string fileName, bool isDeleteFile)
        {
            string userName = "Guest";
            // Same rule as in CopyDeleteFile: sourceFilePath must end with a separator, because
            // nothing is inserted between folder and name.
            string filePath = string.Format("{0}{1}", sourceFilePath, fileName);
            InstrumentState retVal = InstrumentState.Yes;

            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                userName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }

            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                try
                {
                    #region FTP

                    if (GetHostIPAdd() != instrumentIPAddress)
                    {
                        // Opens FTP access, with the same pass-through of TimedOut and
                        // LostConnection and the same mapping of other failures to FTPEnableError.
                        retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, true, userName);

                        if (retVal == InstrumentState.TimedOut || retVal == InstrumentState.LostConnection)
                        {
                            return retVal;
                        }

                        if (retVal != InstrumentState.Yes)
                        {
                            return InstrumentState.FTPEnableError;
                        }

                        // The in-use check must pass before the copy starts; any other answer is
                        // returned unchanged.
                        retVal = RequestFTPFile(instrumentIPAddress, filePath, FTPFileStatusRequestMode.FileInUsedCheck, false);
                        if (retVal != InstrumentState.Yes)
                        {
                            return retVal;
                        }

                        // The destination is a file path: the file is fetched into its folder under its name.
                        string destinationFileName = Path.GetFileName(destinationFilePath);
                        // The target is split into folder and name; for example,
                        // "C:\Out\Run1.amxd" gives folder "C:\Out" and name "Run1.amxd".
                        FTPRequestStatus req = FTPHelper.DownloadFileWithNewFileName(instrumentIPAddress, sourceFilePath, userName, "12345678", fileName, ref destinationFileName, Path.GetDirectoryName(destinationFilePath), false);
                        if (req != FTPRequestStatus.Success)
                        {
                            // A failed copy does not return early; retVal is set and the finally
                            // block still closes access.
                            retVal = req == FTPRequestStatus.FileNotExists ? InstrumentState.DownloadFileNotExists : InstrumentState.FailedToDownloadFile;
                        }
                    }
                    return retVal;

                    #endregion
                }
                catch (UnauthorizedAccessException ae)
                {
                    // Access errors map to FTPAccessDeny; other exceptions map to FTPFileError
                    // after an extra close request.
                    Logger.Log(ae);
                    Logger.LogToTemp(ae.ToString());
                    return InstrumentState.FTPAccessDeny;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    Logger.LogToTemp(ex.ToString());
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                    return InstrumentState.FTPFileError;
                }
                finally
                {
                    // Closes FTP access on every exit from the try, including early returns.
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                }
            }
            else
            {
                try
                {
                    if (GetHostIPAdd() != instrumentIPAddress)
                    {
                        string source = string.Format("{0}/{1}", sourceFilePath, fileName);
                        byte[] data = DownloadFromInstrument(instrumentIPAddress, TCPRequestType.DownloadExperiment, source);

                        // Writes straight to destinationFilePath with FileMode.Create, replacing
                        // any file already there.
                        using (FileStream sw = new FileStream(destinationFilePath, FileMode.Create))
                        {
                            sw.Write(data, 0, data.Length);
                            sw.Flush();
                            sw.Dispose();
                        }
                        retVal = InstrumentState.Yes;
                    }
                    return retVal;
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex.StackTrace);
                    return InstrumentState.Error;
                }
            }
        }

        /// <summary>
        /// Get Instrument Experiment And Template File.
        /// CFRL-15 : Tree Folder structure based on owner/user.
        /// CFRL-16 : All dataset are save in ‘Program File’
        /// </summary>
        public InstrumentState GetInstrumentExperimentAndTemplateFiles(string instrumentIPAddress, out List<FileData> instrumentFileList)
        {
            bool includeFolder = false;
            // Serves as the current user when the address has no login entry, and is appended to
            // the downloaded user list outside compliance mode.
            UserInfo guestUser = new UserInfo() { UserName = "Guest", UserLevel = InstrumentUserLevel.Guest };
            UserInfo curLoggedInUser = guestUser;

            // Set before any check, so the caller always gets a non-null list, even on early
            // returns.
            instrumentFileList = new List<FileData>();

            if (string.IsNullOrEmpty(instrumentIPAddress))
            {
                return InstrumentState.FTPFileError;
            }

            if (this.m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                curLoggedInUser = this.m_loggedInInstrumentInfo[instrumentIPAddress];
            }

            string currentDir;            
            List<FileData> expFileList = new List<FileData>();
            List<FileData> templateFileList = new List<FileData>();
            List<FileData> calibFileList = new List<FileData>();
            
            FileData instrumentFileData = new FileData()
            {
                Name = GetInstrumentName(instrumentIPAddress),
                IsFile = false,
                FileType = FileType.Directory,
                ParentHashCode = -1
            };

            // The list holds only this root node; all folders and files hang beneath it through
            // SubFiles.
            instrumentFileList.Add(instrumentFileData);

            // The ApplicationVersion setting selects the extensions: one configured value gives
            // .ADXD and .ADXT, and any other value gives .AMXD and .AMXT.
            string appName = AriaMxConfigurationManager.Current.GetAppSetting("ApplicationVersion");
            string iqtFileExtension, templateFileExtension;

            if (appName.Equals("AriaDx"))
            {
                iqtFileExtension = ".ADXD";
                templateFileExtension = ".ADXT";
            }
            else
            {
                iqtFileExtension = ".AMXD";
                templateFileExtension = ".AMXT";                
            }

            try
            {
                if (GetHostIPAdd() != instrumentIPAddress) // if connecting to an instrument
                {
                    InstrumentState retVal = InstrumentState.No;
                    // FTP access is opened only for firmware below TCP_FIRMWARE_VERSION; on the
                    // TCP route no access request is made.
                    if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                    {
                        retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, true, curLoggedInUser.UserName);

                        if (retVal == InstrumentState.TimedOut || retVal == InstrumentState.LostConnection)
                        {
                            return retVal;
                        }

                        if (retVal != InstrumentState.Yes)
                        {
                            return InstrumentState.FTPEnableError;
                        }
                    }                    
                    
                    List<UserInfo> instrumentUsers = new List<UserInfo>();
                    // In compliance mode only the logged-in user's folder is considered. Otherwise
                    // the full user list is read from the instrument and Guest is added to it.
                    if (this.m_isCFRComplianceMode)
                    {                       
                        instrumentUsers.Add(curLoggedInUser);                       
                    }
                    else
                    {
                        // If the user list cannot be read, its state is returned, with the list
                        // still holding just the root node.
                        retVal = DownloadUserListFromInstrument(instrumentIPAddress, curLoggedInUser.UserName, out instrumentUsers);
                        if (retVal != InstrumentState.Yes)
                        {
                            Logger.Log(string.Format("GetInstrumentExperimentAndTemplateFiles : {0}, Error requesting instrument user list. Return value {1}", instrumentIPAddress, retVal.ToString()));
                            return retVal;
                        }

                        //Append Guest User
                        instrumentUsers.Add(guestUser);                        
                    }
                    
                    //Upper User Level can see User Folder From Lower User Level
                    foreach (var userFolder in instrumentUsers)
                    {
                        // Each user's folder is kept or skipped according to the logged-in user's
                        // level.
                        includeFolder = IsAllowToShowUserFolder(userFolder, curLoggedInUser);
                        if (includeFolder)
                        {
                            // ParentHashCode is the root node's GetHashCode(), which is how child
                            // nodes point to their parent.
                            FileData userFolderInfo = new FileData()
                            {
                                Name = userFolder.UserName,
                                IsFile = false,
                                FileType = FileType.Directory,
                                ParentHashCode = instrumentFileData.GetHashCode()
                            };

                            instrumentFileData.SubFiles.Add(userFolderInfo);
                            //Experiment File
                            if (this.m_isCFRComplianceMode)
                            {
                                // In compliance mode experiment files live under the user's
                                // CFRDatabaseName and user name; otherwise they live under the
                                // user name alone.
                                currentDir = string.Format(@"/Hard Disk/Program File CFR/{0}/{1}", userFolder.CFRDatabaseName, userFolder.UserName);
                            }
                            else
                            {
                                currentDir = string.Format(@"/Hard Disk/Program File/{0}", userFolder.UserName);
                            }
                            // The listing is made with the logged-in user's name, whichever folder
                            // is read. The result replaces SubFiles only when it is not empty.
                            expFileList = GetInstrumentFiles(instrumentIPAddress, currentDir, iqtFileExtension, curLoggedInUser.UserName, "12345678", FileType.ExperimentFile, userFolderInfo);
                            if (expFileList.Count > 0)
                            {
                                userFolderInfo.SubFiles = expFileList;
                            }
                        }
                    }

                    //Template File
                    FileData templateFileData = new FileData()
                    {
                        Name = "Template",
                        IsFile = false,
                        FileType = FileType.Directory,
                        ParentHashCode = instrumentFileData.GetHashCode()
                    };

                    instrumentFileData.SubFiles.Add(templateFileData);

                    currentDir = @"/Hard Disk/Template";
                    // Templates come from one shared folder, not a folder per user.
                    templateFileList = GetInstrumentFiles(instrumentIPAddress, currentDir, templateFileExtension, curLoggedInUser.UserName, "12345678", FileType.TemplateFile, templateFileData);
                    if (templateFileList.Count > 0)
                    {
                        templateFileData.SubFiles = templateFileList;
                    }

                    // Calibration Plate File
                    FileData calibFileData = new FileData()
                    {
                        Name = "Calibration Plate",
                        IsFile = false,
                        FileType = FileType.Directory,
                        ParentHashCode = instrumentFileData.GetHashCode()
                    };

                    instrumentFileData.SubFiles.Add(calibFileData);

                    currentDir = @"/Hard Disk/HCP";
                    // Calibration plate files are matched with the same data-file extension as
                    // experiments, but are read from /Hard Disk/HCP.
                    calibFileList = GetInstrumentFiles(instrumentIPAddress, currentDir, iqtFileExtension, curLoggedInUser.UserName, "12345678", FileType.HCPFile, calibFileData);
                    if (calibFileList.Count > 0)
                    {
                        calibFileData.SubFiles = calibFileList;
                    }

                    if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                    {
                        // Closing access is checked too. TimedOut and LostConnection return with
                        // the tree intact, while any other failure discards it.
                        retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, curLoggedInUser.UserName);

                        // CFRL-66 - If instrument is disconnected, returns.
                        if (retVal == InstrumentState.TimedOut || retVal == InstrumentState.LostConnection)
                        {
                            return retVal;
                        }

                        if (retVal != InstrumentState.Yes)
                        {
                            // Clearing also removes the root node, so the caller receives an empty
                            // list.
                            instrumentFileList.Clear();
                            return InstrumentState.FTPEnableError;
                        }
                    }
                }
                // Also reached when the address equals GetHostIPAdd(); in that case the list holds
                // only the root node.
                return InstrumentState.Yes;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex);

                // Let's try this for < tcp-1703
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    // Access is closed only for older firmware, matching where it was opened.
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, curLoggedInUser.UserName);
                }

                // Any partly built tree is discarded, so a failed listing always leaves an empty
                // list.
                instrumentFileList.Clear();
                return InstrumentState.FTPFileError;
            }
        }

        /// <summary>
        /// Decides by user level whether the folder of userInfo may be shown to loggedInUserInfo.
        /// Administrator sees every folder; User sees Guest folders and a User folder with its own
        /// name; Guest sees Guest folders only; any other level sees none.
        /// </summary>
        bool IsAllowToShowUserFolder(UserInfo userInfo, UserInfo loggedInUserInfo)
        {
            //Administrator User can See all user Folder
            if (loggedInUserInfo.UserLevel == InstrumentUserLevel.Administrator)
            {
                return true;
            }

            //User Can See User and Guest Folder
            if (loggedInUserInfo.UserLevel == InstrumentUserLevel.User)
            {
                // For example, a logged-in User named "u1" sees the User folder "u1" and any Guest
                // folder, but not the User folder "u2" or an Administrator folder.
                if ((userInfo.UserLevel == InstrumentUserLevel.User && userInfo.UserName == loggedInUserInfo.UserName) ||
                    userInfo.UserLevel == InstrumentUserLevel.Guest)
                {
                    return true;
                }
            }

            //Guest User can See Guest Folder Only
            if (loggedInUserInfo.UserLevel == InstrumentUserLevel.Guest)
            {
                if (userInfo.UserLevel == InstrumentUserLevel.Guest)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
