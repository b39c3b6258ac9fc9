/*
 * Moves experiment files between the PC and an instrument, and sets up and tears down the state
 * used to start or monitor a run. Each public operation first picks a transport from the firmware
 * build in m_fwVer. Builds below TCP_FIRMWARE_VERSION use FTP, where every file operation sits
 * between RequestFTPEnable(..., true, ...) and a matching disable. Newer builds send TCP requests
 * through DownloadFromInstrument or SendAndWait. The methods share the logged-in user name
 * (default "Guest"), the monitor fields, the six temperature lists that are cleared before each
 * run, and wait handles that are reset before a notification is sent and then waited on. Post-run
 * downloads report each file through OnPostRunPendingFileTransferStatusChanged, and the transfer
 * flag they set decides whether a delete may touch the post-run FTP access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Net;
using Agilent.AriaMx.Communication.CommunicatorService;
using System.Net.NetworkInformation;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using BK.Util;
using Agilent.AriaMx.ModelNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;

namespace Agilent.AriaMx.Communication
{
    #region InstrumentSocket

    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {
        #region Process -------------------------------------------------------
        #region Private Function -----------------------------------------------
        #region File Transfer to and from PC

        /// <summary>
        /// Transfer Post Run Experiment to PC
        /// </summary>
        /// <param name="instrumentIPAddress"></param>
        /// <param name="downloadFilePath"></param>
        /// <param name="postRunFileList"></param>
        private void StartTransferPostRunFile(string instrumentIPAddress, string downloadFilePath, List<PostRunFileInfo> postRunFileList)
        {
            // Stays true for the whole transfer. NotifyDeletePostRunPendingFile reads it and skips
            // enabling or disabling the post-run FTP access while it is set. Both finally blocks
            // below clear it, so it drops back to false even after an early return or an
            // exception.
            m_isInProgressTransferringPostRunFile = true;

            // The user name goes with every FTP enable and disable request. It stays "Guest"
            // unless the address has an entry in m_loggedInInstrumentInfo.
            string sUserName = "Guest";
            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                sUserName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }

            // A firmware build below TCP_FIRMWARE_VERSION selects the FTP path. m_fwVer must
            // already describe the instrument at instrumentIPAddress, because nothing here
            // requests the version again.
            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                try
                {
                    string sFileName = string.Empty;
                    string sExperimentFileName = string.Empty;
                    string sExperimentFilePath = string.Empty;
                    string sInstrumentFilePath = string.Empty;
                    string sInstrumentFilePathDestinationTemporaryFullPath = string.Empty;
                    string sDownloadedFilePath = string.Empty;

                    // FTP access is requested only when the address is not already in
                    // m_currentInstrumentFTPEnableList. If enabling fails, the return sits inside
                    // the try, so the finally block still runs: it clears the flag, sends the
                    // disable request, resumes disconnect handling and detaches TransferThread.
                    if (!m_currentInstrumentFTPEnableList.ContainsKey(instrumentIPAddress))
                    {
                        InstrumentState enableState = RequestFTPEnable(instrumentIPAddress, FTPRequestType.PostRunExperimentFile, true, sUserName);
                        if (enableState != InstrumentState.Yes)
                        {
                            Logger.Log(string.Format("{0}, Cancel post run experiment file transfer due to failure on enabling FTP. FTPEnable return {1}", instrumentIPAddress, enableState.ToString()));
                            return;
                        }
                    }
                    // Each file is handled on its own. Every per-file failure raises a status
                    // event with success false and an empty local path, then continues with the
                    // next entry, so one bad file does not stop the rest.
                    foreach (PostRunFileInfo postRunFileInfo in postRunFileList)
                    {

                        // Backslashes become forward slashes because GetFilePathFileName splits at
                        // the last '/'. For example, "Hard Disk\Run\a.xml" gives the folder "Hard
                        // Disk/Run" and the name "a.xml".
                        sInstrumentFilePath = postRunFileInfo.FullFilePathAtInstrument.Replace("\\", "/");
                        GetFilePathFileName(sInstrumentFilePath, out sExperimentFilePath, out sExperimentFileName);
                        sFileName = sExperimentFileName;

                        // The in-use check comes before any download. Its returned state is
                        // attached to the event args as FileInUsedState, so listeners can tell
                        // this failure apart from the later ones, which leave it unset.
                        InstrumentState ret = RequestFTPFile(instrumentIPAddress, sInstrumentFilePath, FTPFileStatusRequestMode.FileInUsedCheck, false);
                        if (ret != InstrumentState.Yes)
                        {
                            Logger.Log(string.Format("{0}, Failed to transfer post run experiment file. Path : {1}, File in used check, return state {2}", instrumentIPAddress, sInstrumentFilePath, ret.ToString()));

                            PostRunPendingFileTransferStatusEventArgs fileTransferStatusEventArgs = new PostRunPendingFileTransferStatusEventArgs(sExperimentFileName, false, string.Empty, instrumentIPAddress, postRunFileInfo.FullFilePathAtInstrument);
                            fileTransferStatusEventArgs.FileInUsedState = ret;
                            OnPostRunPendingFileTransferStatusChanged(fileTransferStatusEventArgs);
                            continue;
                        }

                        // sFileName is passed by ref, so the download may replace it with the name
                        // it actually used. That name drives the checks and the local target
                        // below. The events keep sExperimentFileName, the name taken from the
                        // instrument path.
                        ret = DownloadSpecificFileFromInstrument(instrumentIPAddress, sExperimentFilePath, sUserName, ref sFileName, out sInstrumentFilePathDestinationTemporaryFullPath);
                        if (ret != InstrumentState.Yes)
                        {
                            Logger.Log(string.Format("{0}, Failed to transfer post run experiment file. Path : {1}, return state {2}", instrumentIPAddress, sInstrumentFilePath, ret.ToString()));

                            PostRunPendingFileTransferStatusEventArgs fileTransferStatusEventArgs = new PostRunPendingFileTransferStatusEventArgs(sExperimentFileName, false, string.Empty, instrumentIPAddress, postRunFileInfo.FullFilePathAtInstrument);
                            OnPostRunPendingFileTransferStatusChanged(fileTransferStatusEventArgs);
                            continue;
                        }

                        // A Yes result alone is not taken as proof; the temporary file must also
                        // exist on the local drive.
                        if (!File.Exists(sInstrumentFilePathDestinationTemporaryFullPath))
                        {
                            Logger.Log(string.Format("{0}, Failed to transfer post run experiment file. File not found in local drive. {1}", instrumentIPAddress, sInstrumentFilePathDestinationTemporaryFullPath));

                            PostRunPendingFileTransferStatusEventArgs fileTransferStatusEventArgs = new PostRunPendingFileTransferStatusEventArgs(sExperimentFileName, false, string.Empty, instrumentIPAddress, postRunFileInfo.FullFilePathAtInstrument);
                            OnPostRunPendingFileTransferStatusChanged(fileTransferStatusEventArgs);
                            continue;
                        }

                        // The name is joined onto downloadFilePath, so it must be one plain entry:
                        // not empty, free of the characters Path.GetInvalidFileNameChars reports
                        // (directory separators among them on Windows), and neither "." nor "..".
                        // A rejected name also has its temporary file deleted, since that file
                        // will never be copied.
                        if (!IsPlainFileName(sFileName))
                        {
                            Logger.Log(string.Format("{0}, Failed to transfer post run experiment file. Invalid file name : {1}", instrumentIPAddress, sFileName));
                            File.Delete(sInstrumentFilePathDestinationTemporaryFullPath);

                            PostRunPendingFileTransferStatusEventArgs fileTransferStatusEventArgs = new PostRunPendingFileTransferStatusEventArgs(sExperimentFileName, false, string.Empty, instrumentIPAddress, postRunFileInfo.FullFilePathAtInstrument);
                            OnPostRunPendingFileTransferStatusChanged(fileTransferStatusEventArgs);
                            continue;
                        }

                        // If a file of the same name already exists in downloadFilePath, a
                        // numbered name is used instead. For example, "run.xml" becomes "run
                        // [1].xml" when no numbered copies exist yet.
                        sDownloadedFilePath = string.Format("{0}\\{1}", downloadFilePath, sFileName);
                        if (File.Exists(sDownloadedFilePath))
                        {
                            sDownloadedFilePath = string.Format("{0}\\{1}", downloadFilePath, AppendNumberToFileName(sFileName, downloadFilePath));
                        }

                        // The copy overwrites. Any IOException triggers one retry under a freshly
                        // computed numbered name. A second failure escapes to the outer catch,
                        // which ends the loop for all remaining files.
                        try
                        {
                            File.Copy(sInstrumentFilePathDestinationTemporaryFullPath, sDownloadedFilePath, true);
                        }
                        catch (IOException)
                        {
                            sDownloadedFilePath = string.Format("{0}\\{1}", downloadFilePath, AppendNumberToFileName(sFileName, downloadFilePath));
                            File.Copy(sInstrumentFilePathDestinationTemporaryFullPath, sDownloadedFilePath, true);
                        }
                        File.Delete(sInstrumentFilePathDestinationTemporaryFullPath);

                        // The success event carries the final local path, which can differ from
                        // the instrument-side name because of the numbering above.
                        PostRunPendingFileTransferStatusEventArgs e = new PostRunPendingFileTransferStatusEventArgs(sExperimentFileName, true, sDownloadedFilePath, instrumentIPAddress, postRunFileInfo.FullFilePathAtInstrument);
                        OnPostRunPendingFileTransferStatusChanged(e);
                    }
                }
                catch (Exception exc)
                {
                    // Any exception ends processing of the remaining files. Files not yet reached
                    // get no status event.
                    string loggerMsg = string.Format("StartTransferPostRunFile : {0}, {1}", instrumentIPAddress, exc.ToString());
                    Logger.Log(loggerMsg);
                }
                finally
                {
                    // Cleanup runs on every exit from the FTP path: the flag is cleared, post-run
                    // FTP access is disabled, and disconnect handling for the address resumes.
                    m_isInProgressTransferringPostRunFile = false;

                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.PostRunExperimentFile, false, sUserName);
                    ResumeDisconnectFromSocket(instrumentIPAddress);

                    // The pending-transfer entry, if one exists for this address, stops referring
                    // to the thread that ran this transfer.
                    PostRunPendingFileTransferInfo pendingFileTransferInfo = null;
                    m_postRunPendingFileTransferList.TryGetValue(instrumentIPAddress, out pendingFileTransferInfo);
                    if (pendingFileTransferInfo != null)
                    {
                        pendingFileTransferInfo.TransferThread = null;
                    }
                }
            }
            else
            {
                #region TCP
                // The TCP path sends no FTP enable or disable. Each file is fetched as a byte
                // array and then handled through the same temp-file, collision and event steps as
                // the FTP path.
                try
                {
                    string sFileName = string.Empty;
                    string sExperimentFileName = string.Empty;
                    string sExperimentFilePath = string.Empty;
                    string sInstrumentFilePath = string.Empty;
                    string sInstrumentFilePathDestinationTemporaryFullPath = string.Empty;
                    string sDownloadedFilePath = string.Empty;        
                
                    foreach (PostRunFileInfo postRunFileInfo in postRunFileList)
                    {
                        sInstrumentFilePath = postRunFileInfo.FullFilePathAtInstrument.Replace("\\", "/");
                        GetFilePathFileName(sInstrumentFilePath, out sExperimentFilePath, out sExperimentFileName);
                        sFileName = sExperimentFileName;

                        // Same name check as the FTP branch, made before anything is written
                        // locally, because the name is joined onto downloadFilePath.
                        if (!IsPlainFileName(sFileName))
                        {
                            Logger.Log(string.Format("{0}, Failed to transfer post run experiment file. Invalid file name : {1}", instrumentIPAddress, sFileName));

                            PostRunPendingFileTransferStatusEventArgs fileTransferStatusEventArgs = new PostRunPendingFileTransferStatusEventArgs(sExperimentFileName, false, string.Empty, instrumentIPAddress, postRunFileInfo.FullFilePathAtInstrument);
                            OnPostRunPendingFileTransferStatusChanged(fileTransferStatusEventArgs);
                            continue;
                        }

                        // An instrument path with an extension is taken as the file itself.
                        // Otherwise it is treated as a folder, and the last segment is appended as
                        // the file name. For example, "Hard Disk/Run" splits into "Hard Disk" and
                        // "Run", giving "Hard Disk/Run/Run".
                        string DownloadfilePath = string.Empty;

                        if(Path.HasExtension(sInstrumentFilePath))
                        {
                            DownloadfilePath = sInstrumentFilePath;
                        }
                        else
                        {
                            DownloadfilePath = string.Format("{0}/{1}", sInstrumentFilePath, sFileName);
                        }

                        byte[] fileData = DownloadFromInstrument(instrumentIPAddress, TCPRequestType.DownloadExperiment, DownloadfilePath );
                        // The data is written to a temporary file first, so no file already in
                        // downloadFilePath is touched.
                        sInstrumentFilePathDestinationTemporaryFullPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                        // FileMode.Create creates the randomly named temporary file, or truncates
                        // it if it already exists. The using block closes it before the copy reads
                        // it.
                        using (FileStream f = new FileStream(sInstrumentFilePathDestinationTemporaryFullPath, FileMode.Create))
                        {
                            f.Write(fileData, 0, fileData.Length);
                            f.Flush();
                            f.Dispose();
                        }

                        // The local target is built from the plain name that was already checked.
                        // The collision check that follows can still switch it to a numbered name.
                        sDownloadedFilePath = string.Format("{0}\\{1}", downloadFilePath, sFileName);

                        if (!File.Exists(sInstrumentFilePathDestinationTemporaryFullPath))
                        {
                            Logger.Log(string.Format("{0}, Failed to transfer post run experiment file. File not found in local drive. {1}", instrumentIPAddress, sInstrumentFilePathDestinationTemporaryFullPath));

                            PostRunPendingFileTransferStatusEventArgs fileTransferStatusEventArgs = new PostRunPendingFileTransferStatusEventArgs(sExperimentFileName, false, string.Empty, instrumentIPAddress, postRunFileInfo.FullFilePathAtInstrument);
                            OnPostRunPendingFileTransferStatusChanged(fileTransferStatusEventArgs);
                            continue;
                        }

                        if (File.Exists(sDownloadedFilePath))
                        {
                            sDownloadedFilePath = string.Format("{0}\\{1}", downloadFilePath, AppendNumberToFileName(sFileName, downloadFilePath));
                        }

                        // This retry works like the one in the FTP path, except that the first
                        // IOException's stack trace is written to the temp log before the numbered
                        // name is tried.
                        try
                        {
                            File.Copy(sInstrumentFilePathDestinationTemporaryFullPath, sDownloadedFilePath, true);
                        }
                        catch (IOException ex)
                        {
                            Logger.LogToTemp(string.Format("Transfer Post Run file failed with IOException: {0}", ex.StackTrace));
                            sDownloadedFilePath = string.Format("{0}\\{1}", downloadFilePath, AppendNumberToFileName(sFileName, downloadFilePath));
                            File.Copy(sInstrumentFilePathDestinationTemporaryFullPath, sDownloadedFilePath, true);
                        }
                        File.Delete(sInstrumentFilePathDestinationTemporaryFullPath);

                        PostRunPendingFileTransferStatusEventArgs e = new PostRunPendingFileTransferStatusEventArgs(sExperimentFileName, true, sDownloadedFilePath, instrumentIPAddress, postRunFileInfo.FullFilePathAtInstrument);
                        OnPostRunPendingFileTransferStatusChanged(e);
                    }
                                        
                }
                catch (Exception ex)
                {
                    // The exception is written to both logs. As in the FTP path, files after the
                    // failing one are not attempted.
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex);
                }
                finally
                {
                    // This cleanup matches the FTP path, without the FTP disable request, since
                    // nothing was enabled here.
                    m_isInProgressTransferringPostRunFile = false;
                    ResumeDisconnectFromSocket(instrumentIPAddress);

                    PostRunPendingFileTransferInfo pendingFileTransferInfo = null;
                    m_postRunPendingFileTransferList.TryGetValue(instrumentIPAddress, out pendingFileTransferInfo);
                    if (pendingFileTransferInfo != null)
                    {
                        pendingFileTransferInfo.TransferThread = null;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Deletes one experiment file on the instrument, then sends the copy/delete notification
        /// for the same path. isSingleFile selects user-folder FTP access. Otherwise post-run
        /// access is used, but only when no post-run transfer is running; a running transfer holds
        /// that access and disables it in its own finally block.
        /// </summary>
        public void NotifyDeletePostRunPendingFile(string instrumentIPAddress, string experimentFullPath,bool isSingleFile)
        {
            string experimentFilePath = string.Empty;
            string fileNameLocalExpJsonSettings = string.Empty;
            // The path is split at the last '/' into a folder and a bare file name. Both parts are
            // used by the FTP delete and the TCP delete request.
            string sInstrumentFilePath = experimentFullPath.Replace("\\", "/");
            GetFilePathFileName(sInstrumentFilePath, out experimentFilePath, out fileNameLocalExpJsonSettings);
            string sUserName = "Guest";
            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                sUserName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }

            try
            {
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    if (!m_currentInstrumentFTPEnableList.ContainsKey(instrumentIPAddress))
                    {
                        // ret starts at Yes. When a transfer is in progress and no enable is
                        // requested, the delete goes ahead under the access the transfer already
                        // holds.
                        InstrumentState ret = InstrumentState.Yes;
                        if (isSingleFile)
                        {
                            ret = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, true, sUserName);
                        }
                        else if (!m_isInProgressTransferringPostRunFile)
                        {
                            ret = RequestFTPEnable(instrumentIPAddress, FTPRequestType.PostRunExperimentFile, true, sUserName);
                        }

                        if (ret != InstrumentState.Yes)
                        {
                            Logger.Log(string.Format("{0}, Cancel post run experiment file delete notification due to failure on enabling FTP. FTPEnable return {1}", instrumentIPAddress, ret.ToString()));
                            return;
                        }
                    }

                    // The FTP delete receives the folder with forward slashes and the bare file
                    // name.
                    FTPHelper.DeleteFile(instrumentIPAddress, experimentFilePath, sUserName, "FTP_PASSWORD_PLACEHOLDER", fileNameLocalExpJsonSettings.Replace("/", "\\"));
                }
                else
                {
                    // TCP branch: the folder and name are rejoined as "folder/name" and sent as
                    // the only packed parameter of a Delete request. A failure here is only
                    // logged, so the notification below is still sent.
                    ICommunicatorService communicatorService = GetCommunicatorService(instrumentIPAddress);
                    try
                    {
                        // packedParams is not declared in this method. It is a member, shared with
                        // any other code that packs request parameters.
                        packedParams = PackParameters(new List<byte[]> { Encoding.ASCII.GetBytes(string.Format("{0}/{1}", experimentFilePath, fileNameLocalExpJsonSettings.Replace("/", "\\"))) });
                        SendAndWait(communicatorService, instrumentIPAddress, TCPRequestType.Delete, packedParams);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogToTemp(ex.ToString());
                        string loggerMsg = string.Format("NotifyDeletePostRunPendingFile : {0}, {1}", instrumentIPAddress, ex.ToString());
                        Logger.Log(loggerMsg);
                    }
                    finally
                    {
                        communicatorService = null;
                    }
                }

                // The notification is sent after the delete on either transport, with the full
                // path in backslash form. Its returned state is not checked.
                NotifyInstrumentOnCopyDeleteExperimentFile(instrumentIPAddress, experimentFullPath.Replace("/", "\\"));
            }
            catch (Exception exc)
            {
                // An exception here also skips the notification. The finally block still runs the
                // matching FTP disable.
                Logger.LogToTemp(exc.ToString());
                string loggerMsg = string.Format("NotifyDeletePostRunPendingFile : {0}, {1}", instrumentIPAddress, exc.ToString());
                Logger.Log(loggerMsg);
            }
            finally
            {
                // Mirrors the enable choices: user-folder access is disabled for a single file,
                // and post-run access only while no transfer is running. This runs even when the
                // early return after a failed enable was taken.
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    if (isSingleFile)
                    {
                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, sUserName);

                    }
                    else if (!m_isInProgressTransferringPostRunFile)
                    {
                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.PostRunExperimentFile, false, sUserName);
                    }
                }
            }

        }

        /// <summary>
        /// Builds an unused numbered name in filePath. The name is split at its first dot, so
        /// "a.b.xml" gives the stem "a" and the extension "b.xml". Files matching "stem*.extension"
        /// are scanned for a number between the last '[' and the last ']'. The highest number plus
        /// one is used, or 1 when none is found. A name with no dot is returned unchanged.
        /// </summary>
        private string AppendNumberToFileName(string experimentFileName, string filePath)
        {
            int iDotIndex = experimentFileName.IndexOf(".");
            if (iDotIndex != -1)
            {
                string fileName = experimentFileName.Substring(0, iDotIndex);
                string extention = experimentFileName.Substring(iDotIndex + 1, experimentFileName.Length - iDotIndex - 1);
                string returnFileName = experimentFileName;
                string searchPattern = string.Format("{0}*.{1}", fileName, extention);

                DirectoryInfo parentFolder = new DirectoryInfo(filePath);
                // The wildcard also matches unrelated names that share the stem, such as
                // "run2.xml" for "run". These only count when they contain a bracketed number.
                FileInfo[] files = parentFolder.GetFiles(searchPattern);

                int iMaxNumber = 0;
                int iFirstSquareBracketIndex = -1;
                int iSecondSquareBracketIndex = -1;
                int iNumber = 0;

                foreach (FileInfo file in files)
                {
                    iNumber = 0;
                    iFirstSquareBracketIndex = file.Name.LastIndexOf("[");
                    iSecondSquareBracketIndex = file.Name.LastIndexOf("]");

                    if (iFirstSquareBracketIndex != -1 && iSecondSquareBracketIndex != -1 && iSecondSquareBracketIndex > iFirstSquareBracketIndex)
                    {
                        // A failed parse leaves iNumber at 0, so text in brackets that is not a
                        // number is ignored. Negative numbers never beat the running maximum.
                        int.TryParse(file.Name.Substring(iFirstSquareBracketIndex + 1, iSecondSquareBracketIndex - iFirstSquareBracketIndex - 1), out iNumber);
                    }

                    if (iNumber > iMaxNumber)
                    {
                        iMaxNumber = iNumber;
                    }
                }

                // Worked example: with "run.xml", "run [1].xml" and "run [3].xml" present, the
                // maximum is 3 and the result is "run [4].xml". With only "run.xml" present, the
                // maximum stays 0 and the result is "run [1].xml".
                if (iMaxNumber == 0)
                {
                    iMaxNumber = 1;
                }
                else
                {
                    iMaxNumber++;
                }

                returnFileName = string.Format("{0} [{1}].{2}", fileName, iMaxNumber, extention);

                return returnFileName;
            }
            else
            {
                return experimentFileName;
            }
        }

        /// <summary>
        /// Splits at the last '/'. "a/b/c.xml" gives "a/b" and "c.xml". A path without '/' leaves
        /// both outputs empty, and a trailing '/' leaves the name empty, which IsPlainFileName then
        /// rejects.
        /// </summary>
        private void GetFilePathFileName(string fileFullPath, out string filePath, out string fileName)
        {
            filePath = string.Empty;
            fileName = string.Empty;

            int index = fileFullPath.LastIndexOf("/");
            if (index != -1)
            {
                filePath = fileFullPath.Substring(0, index);
                fileName = fileFullPath.Substring(index + 1, fileFullPath.Length - index - 1);
            }
        }

        /// <summary>
        /// True only for a single plain entry name: not null or empty, with no character from
        /// Path.GetInvalidFileNameChars, and not "." or "..". The transfer loops call it before a
        /// name is joined onto the download folder.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName)
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName != "."
                && fileName != "..";
        }

        /// <summary>
        /// Notify instrument that wants to copy / delete experiment file
        /// </summary>
        /// <param name="instrumentIPAddress"></param>
        /// <param name="experimentFilePath"></param>
        /// <returns></returns>
        private InstrumentState NotifyInstrumentOnCopyDeleteExperimentFile(string instrumentIPAddress, string experimentFilePath)
        {
            // Without a communicator service for the address, the result is Error and nothing is
            // sent.
            ICommunicatorService communicatorService = GetCommunicatorService(instrumentIPAddress);
            if (communicatorService == null)
            {
                Logger.Log(string.Format("NotifyInstrumentOnCopyDeleteExperimentFile : {0}, communicator service is null, return InstrumentState.No", instrumentIPAddress));
                return InstrumentState.Error;
            }

            // The handle is reset before the notification goes out, so a signal left over from an
            // earlier reply cannot end this wait.
            m_waitCopyDeleteExperimentFileResponse.Reset();
            // The mode argument is 2 in CFR compliance mode and 1 otherwise. After a signal within
            // m_communicationResponseTimeOut milliseconds, m_isCopyDeleteExperimentFile chooses
            // Yes or No. Without a signal, the result is TimedOut.
            communicatorService.NotifyCopyDeleteExperimentFile(instrumentIPAddress, m_isCFRComplianceMode ? 2 : 1, experimentFilePath);
            if (m_waitCopyDeleteExperimentFileResponse.WaitOne(m_communicationResponseTimeOut, false))
            {
                if (m_isCopyDeleteExperimentFile)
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
                return InstrumentState.TimedOut;
            }
        }
        #endregion

        /// <summary>Communicates with the <see cref="Instrument"/>, 
        /// waits for the reply, outputs <see cref="RunCompleteEventArgs"/></summary>
        public void UpdateMonitorRunStatus(string experimentKey, PlateBlockType plateBlockType)
        {
            // The connection for the monitored address is looked up before anything else. A null
            // connection together with a recorded disconnect event is how a lost connection is
            // detected below.
            InstrumentConnection instrumentConnection = null;
            m_listInstrumentConnections.TryGetValue(m_instrumentIPAddressToMonitor, out instrumentConnection);
            // Path.GetTempPath ends with a separator, so the subfolder is appended directly. The
            // whole folder is deleted recursively on every call.
            string tempDir = string.Format("{0}Agilent AriaMx\\TempFiles", Path.GetTempPath());
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }
            // If monitoring was requested and the instrument dropped, the only effect is a
            // LostConnection run-complete event. The experiment key is set just for that event and
            // cleared afterwards, and the disconnect record and request flag are reset.
            if (!string.IsNullOrEmpty(m_instrumentIPAddressToMonitor) && m_disConnectEvent != null && instrumentConnection == null && IsRequestingMonitorRun)
            {
                this.CurrentRunningExperimentKey = experimentKey;
                this.OnRunCompleteStatusChanged(new RunCompleteEventArgs(InstrumentState.LostConnection, true, m_disConnectEvent.IPAddress));
                this.CurrentRunningExperimentKey = string.Empty;
                m_disConnectEvent = null;
                this.IsRequestingMonitorRun = false;
            }
            else
            {
                if (instrumentConnection != null)
                {
                    // Otherwise a new run starts: the connection, if there is one, is marked
                    // Pending. The response rate, the abort flag and the six temperature lists are
                    // reset so earlier run data does not carry over.
                    instrumentConnection.IsRunning = InstrumentState.Pending;
                }
                this.RunTimeResponseRate = 0;
                this.m_isRunAbortedFromPC = false;
                m_leftTemp1.Clear();
                m_leftTemp2.Clear();
                m_leftTemp3.Clear();
                m_rightTemp1.Clear();
                m_rightTemp2.Clear();
                m_rightTemp3.Clear();

                Stopwatch sw = Stopwatch.StartNew();

                this.CurrentRunningExperimentKey = experimentKey;
                this.CurrentExperimentPlateBlockType = plateBlockType;
                RunExperimentEventArgs e = new RunExperimentEventArgs(this.CurrentRunningExperimentKey);
                // The key and plate type are set before the start notification, so handlers can
                // read them from this object.
                this.OnStartRunExperimentNotification(e);

                BackgroundWorker updateDataPacketWorker = new BackgroundWorker();
                updateDataPacketWorker.DoWork += new DoWorkEventHandler(updateDataPacketWorker_DoWork);
                // The worker is not stored anywhere. It receives itself as its argument so that
                // updateDataPacketWorker_DoWork can reach it.
                updateDataPacketWorker.RunWorkerAsync(updateDataPacketWorker);
            }
        }

        /// <summary>
        /// Communicates with the <see cref="Instrument"/> and sends
        /// the session file as notification
        /// </summary>
        public InstrumentState SendConfiguration(string instrumentIPAddress, string experimentKey, PlateBlockType plateBlockType, string experimentFileName, int estimatedRuntime)
        {
            // Upload order: find the service, take the bare file name, set IPAddress, request the
            // firmware version, check the connection, upload over FTP or TCP, check the connection
            // again, send the configuration and wait for the assay definition reply. A missing
            // service returns No before any state changes.
            ICommunicatorService communicatorService = GetCommunicatorService(instrumentIPAddress);
            if (communicatorService == null)
            {
                return InstrumentState.No;
            }

            // The running key is cleared at the start and set again only on success, so a failed
            // send leaves no experiment marked as running.
            CurrentRunningExperimentKey = string.Empty;
            string sUserName = "Guest";
            InstrumentState retVal = InstrumentState.No;
            // Only the part after the last backslash is sent in the configuration message. For
            // example, "C:\Runs\exp1.xml" becomes "exp1.xml". The full path is still used for the
            // upload.
            int slashIndex = experimentFileName.LastIndexOf('\\');
            string experimentFile = experimentFileName;
            if (slashIndex != -1)
            {
                experimentFile = experimentFileName.Substring(slashIndex + 1, experimentFileName.Length - slashIndex - 1);
            }

            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                sUserName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }

            IPAddress = instrumentIPAddress;

            // The transport branch below depends on m_fwVer.Build, so the version is requested
            // here, after IPAddress is set and before any upload. A false result returns No.
            if (!RequestFirmwareVersion())
            {
                return InstrumentState.No;
            }

            try
            {
                // Returns from inside this try, here and below, still pass through the finally
                // block, so on the FTP path the upload access is always disabled again.
                if (IsConnected(instrumentIPAddress) != InstrumentState.Yes)
                {
                    return InstrumentState.LostConnection;
                }

                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UploadExperiment, true, sUserName);
                    if (retVal != InstrumentState.Yes)
                    {
                        // ResetSendConfig clears the monitor fields and releases the capture
                        // state, so a failed upload does not leave a half-started run.
                        ResetSendConfig(instrumentIPAddress);
                        return InstrumentState.FTPEnableError;
                    }

                    retVal = FTPExperimentFileToInstrument(instrumentIPAddress, experimentFileName, sUserName);
                    if (retVal != InstrumentState.Yes)
                    {
                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.UploadExperiment, false, sUserName);
                        ResetSendConfig(instrumentIPAddress);
                        Logger.Log(string.Format("{0} - SendConfig : Failed to upload experiment file to instrument", instrumentIPAddress));
                        return retVal;
                    }
                }
                else
                {
                    retVal = TCPExperimentFileToInstrument(instrumentIPAddress, experimentFileName, sUserName);
                    if (retVal != InstrumentState.Yes)
                    {
                        ResetSendConfig(instrumentIPAddress);
                        Logger.LogToTemp(string.Format("{0} - SendConfig : Failed to upload experiment file to instrument", instrumentIPAddress));
                        return retVal;
                    }
                }
                

                if (IsConnected(instrumentIPAddress) != InstrumentState.Yes)
                {
                    return InstrumentState.LostConnection;
                }

                // The handle is reset just before the configuration is sent, so only a reply to
                // this send ends the wait. The timeout is a fixed 5000 ms, not
                // m_communicationResponseTimeOut.
                m_assayDefinedEvent.Reset();

                communicatorService.SendConfiguration(experimentFile, estimatedRuntime);

                if (m_assayDefinedEvent.WaitOne(5000, false))
                {
                    // A reply that arrives in time but leaves AssayDefinitionDefined false gives
                    // No, without ResetSendConfig. Only the timeout case resets.
                    if (this.AssayDefinitionDefined)
                    {
                        retVal = InstrumentState.Yes;
                    }
                    else
                    {
                        retVal = InstrumentState.No;
                        Logger.Log(string.Format("{0} - SendConfig : AssayDefinition not defined", instrumentIPAddress));
                    }
                }
                else
                {
                    retVal = InstrumentState.TimedOut;
                    ResetSendConfig(instrumentIPAddress);
                    Logger.Log(string.Format("{0} - SendConfig : Failed to get response on send configuration notification", instrumentIPAddress));
                }
            }
            catch (Exception ex)
            {
                // Any exception gives Error. On the FTP path the upload access is disabled again.
                retVal = InstrumentState.Error;
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UploadExperiment, false, sUserName);
                }
            }
            finally
            {
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UploadExperiment, false, sUserName);

                }
            }

            if (retVal == InstrumentState.Yes)
            {
                // On success the connection is marked Pending and the run state is reset as in
                // UpdateMonitorRunStatus. The start notification is raised with the new key and
                // plate type.
                m_listInstrumentConnections[instrumentIPAddress].IsRunning = InstrumentState.Pending;
                this.RunTimeResponseRate = 0;
                this.m_isRunAbortedFromPC = false;
                m_leftTemp1.Clear();
                m_leftTemp2.Clear();
                m_leftTemp3.Clear();
                m_rightTemp1.Clear();
                m_rightTemp2.Clear();
                m_rightTemp3.Clear();


                Stopwatch sw = Stopwatch.StartNew();

                this.CurrentRunningExperimentKey = experimentKey;
                this.CurrentExperimentPlateBlockType = plateBlockType;
                RunExperimentEventArgs e = new RunExperimentEventArgs(this.CurrentRunningExperimentKey);
                this.OnStartRunExperimentNotification(e);
            }
            // Every path that reaches this line sets the service timeout. Convert.ToUInt16 throws
            // OverflowException unless m_communicationResponseTimeOut is between 0 and 65535.
            communicatorService.TimeOut = Convert.ToUInt16(m_communicationResponseTimeOut);

            return retVal;
        }

        /// <summary>
        /// Communicates with the <see cref="Instrument"/> and sends
        /// the request of monitor run as notification
        /// </summary>
        public InstrumentState MonitorRun(string instrumentIPAddress, string downloadPath)
        {
            // Records the address and local path to monitor before anything can fail. Failure
            // paths clear them again through ResetMonitorRun. Then it releases the capture state,
            // requests the firmware version, downloads the experiment file (m_ext) and the XML
            // data-packet file, and prepares the run state.
            string sUserName = "Guest";
            this.IsRequestingMonitorRun = true;

            m_instrumentIPAddressToMonitor = instrumentIPAddress;
            m_experimentFileNameToMonitor = downloadPath;
            m_experimentDataPacketFileToMonitor = string.Empty;
            m_disConnectEvent = null;
            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                sUserName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;
            }

            //Release Monitor Client capture status
            InstrumentState retVal = CaptureMonitorRelease(false, true, false, instrumentIPAddress);
            // Any state other than Yes from the release ends monitoring setup and is returned
            // unchanged to the caller.
            if (retVal != InstrumentState.Yes)
            {
                ResetMonitorRun(instrumentIPAddress);
                return retVal;
            }

            IPAddress = instrumentIPAddress;

            if (!RequestFirmwareVersion())
            {
                return InstrumentState.No;
            }

            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                // On the FTP path, download access is enabled once for both downloads. A failed
                // enable is reported as FTPEnableError.
                retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.DownloadExperiment, true, sUserName);
                if (retVal != InstrumentState.Yes)
                {
                    ResetMonitorRun(instrumentIPAddress);
                    return InstrumentState.FTPEnableError;
                }
            }

            try
            {
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    // The experiment file is saved into the folder of downloadPath; for example,
                    // "C:\Data\run.xml" gives "C:\Data".
                    retVal = DownloadFileFromInstrument(instrumentIPAddress, sUserName, m_ext, false, Path.GetDirectoryName(downloadPath));
                    if (retVal != InstrumentState.Yes)
                    {
                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.DownloadExperiment, false, sUserName);
                        ResetMonitorRun(instrumentIPAddress);
                        return InstrumentState.FTPFileError;
                    }
                }
                else
                {
                    retVal = DownloadFileFromInstrumentTCP(instrumentIPAddress, sUserName, m_ext, Path.GetDirectoryName(downloadPath));
                    if (retVal != InstrumentState.Yes)
                    {
                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.DownloadExperiment, false, sUserName);
                        ResetMonitorRun(instrumentIPAddress);
                        return InstrumentState.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.DownloadExperiment, false, sUserName);
                }
                ResetMonitorRun(instrumentIPAddress);
                return InstrumentState.FTPFileError;
            }

            try
            {
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    // The second download fetches the XML data-packet file and stores its local
                    // path in m_experimentDataPacketFileToMonitor.
                    retVal = DownloadFileFromInstrument(instrumentIPAddress, sUserName, "XML", true, out m_experimentDataPacketFileToMonitor);
                    switch (retVal)
                    {
                        // Yes and DownloadFileNotExists are both accepted. On the FTP path retVal
                        // then becomes the result of disabling FTP access, so a successful disable
                        // turns either case into Yes. Any other state disables access, resets
                        // monitoring and returns FTPFileError.
                        case InstrumentState.Yes:
                        case InstrumentState.DownloadFileNotExists:
                            retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.DownloadExperiment, false, sUserName);
                            if (retVal != InstrumentState.Yes)
                            {
                                ResetMonitorRun(instrumentIPAddress);
                                return InstrumentState.FTPEnableError;
                            }
                            break;
                        default:
                            RequestFTPEnable(instrumentIPAddress, FTPRequestType.DownloadExperiment, false, sUserName);
                            ResetMonitorRun(instrumentIPAddress);
                            return InstrumentState.FTPFileError;
                    }
                }
                else
                {
                    retVal = DownloadFileFromInstrumentTCP(instrumentIPAddress, sUserName, "XML", out m_experimentDataPacketFileToMonitor);
                    switch (retVal)
                    {
                        // On the TCP path retVal keeps the download result. A missing data-packet
                        // file therefore returns DownloadFileNotExists and skips the run-state
                        // reset below.
                        case InstrumentState.Yes:
                        case InstrumentState.DownloadFileNotExists:
                            break;
                        default:
                            ResetMonitorRun(instrumentIPAddress);
                            return InstrumentState.Error;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex);
                if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
                {
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.DownloadExperiment, false, sUserName);
                }
                ResetMonitorRun(instrumentIPAddress);
                return InstrumentState.FTPFileError;
            }

            // Only a Yes result marks the connection Pending and clears the response rate, the
            // abort flag and the temperature lists.
            if (retVal == InstrumentState.Yes)
            {
                m_listInstrumentConnections[instrumentIPAddress].IsRunning = InstrumentState.Pending;
                this.RunTimeResponseRate = 0;
                this.m_isRunAbortedFromPC = false;
                m_leftTemp1.Clear();
                m_leftTemp2.Clear();
                m_leftTemp3.Clear();
                m_rightTemp1.Clear();
                m_rightTemp2.Clear();
                m_rightTemp3.Clear();

            }

            ICommunicatorService communicatorService = GetCommunicatorService(instrumentIPAddress);
            // The response timeout is applied to the service at the end, under the same 0 to 65535
            // limit that Convert.ToUInt16 enforces in SendConfiguration.
            communicatorService.TimeOut = Convert.ToUInt16(m_communicationResponseTimeOut);

            return retVal;
        }

        public InstrumentState DownloadExperimentInfo(string instrumentIPAddress, string fullpath)
        {
            // The indexer requires a logged-in entry for the address; an address without one
            // throws KeyNotFoundException here, before any request is sent.
            string sUserName = m_loggedInInstrumentInfo[instrumentIPAddress].UserName;

            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                // FTP path: enable ExperimentInfo access, download into fullpath, then disable it
                // in the finally block. A failed download also resets monitoring and returns
                // FTPFileError.
                InstrumentState retVal = RequestFTPEnable(instrumentIPAddress, FTPRequestType.ExperimentInfo, true, sUserName);
                if (retVal != InstrumentState.Yes)
                {
                    return InstrumentState.FTPEnableError;
                }

                try
                {
                    retVal = DownloadExperimentInfoFromInstrument(instrumentIPAddress, sUserName, fullpath);
                    if (retVal != InstrumentState.Yes)
                    {
                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.ExperimentInfo, false, sUserName);
                        ResetMonitorRun(instrumentIPAddress);
                        return InstrumentState.FTPFileError;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex.StackTrace);
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.ExperimentInfo, false, sUserName);
                    return InstrumentState.FTPFileError;
                }
                finally
                {
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.ExperimentInfo, false, sUserName);
                }
            }
            else
            {
                //fetch file from instrument -> saves in hdd -> read it and save it in local folder.
                try
                {
                    // TCP path: the file is always fetched from this fixed instrument path,
                    // whatever fullpath says. Only the local target comes from the argument.
                    String filename = "Hard Disk/Ftp File/ExperimentInfo.xml";
                    byte[] fileData = DownloadFromInstrument(instrumentIPAddress, TCPRequestType.ExperimentInfo, filename);
                    FileInfo fi = new FileInfo(fullpath);
                    String directory = fi.DirectoryName;

                    // The target folder is created if it is missing, so fullpath may point into a
                    // folder that does not exist yet.
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // FileMode.Create replaces any existing file at fullpath with the downloaded
                    // bytes.
                    using (FileStream f = new FileStream(fullpath, FileMode.Create))
                    {
                        f.Write(fileData, 0, fileData.Length);
                        f.Flush();
                        f.Dispose();
                    }

                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                    Logger.Log(ex.StackTrace);
                    Logger.LogToTemp(ex.ToString());
                    // Any exception on the TCP path gives No, not an FTP-specific state.
                    return InstrumentState.No;
                }
            }

            // Reached only when neither branch returned early, meaning the file was written on the
            // TCP path or the FTP download returned Yes.
            return InstrumentState.Yes;
        }

        /// <summary>
        /// Communicates with the <see cref="Instrument"/> and sends
        /// the reset of monitor run as notification
        /// </summary>
        public InstrumentState ResetMonitorRun(string serverIPAddress)
        {
            // The monitor fields and the queued data packets are cleared even when the address has
            // no connection record. In that case the result is LostConnection and the capture
            // release is skipped.
            this.IsRequestingMonitorRun = false;
            m_instrumentIPAddressToMonitor = string.Empty;
            m_experimentFileNameToMonitor = string.Empty;
            m_experimentDataPacketFileToMonitor = string.Empty;
            m_dataPacketWhileRequestMonitor.Clear();

            if (!m_listInstrumentConnections.ContainsKey(serverIPAddress))
            {
                return InstrumentState.LostConnection;
            }

            //Release Monitor Client capture status
            CaptureMonitorRelease(false, true, true, serverIPAddress);

            return InstrumentState.Yes;
        }

        /// <summary>
        /// Reset uploaded config and evt data file
        /// </summary>
        /// <param name="serverIPAddress"></param>
        public InstrumentState ResetSendConfig(string serverIPAddress)
        {
            // Same clearing as ResetMonitorRun. It differs only in the flags passed to
            // CaptureMonitorRelease, and SendConfiguration calls it on its failure paths.
            this.IsRequestingMonitorRun = false;
            m_instrumentIPAddressToMonitor = string.Empty;
            m_experimentFileNameToMonitor = string.Empty;
            m_experimentDataPacketFileToMonitor = string.Empty;
            m_dataPacketWhileRequestMonitor.Clear();

            if (!m_listInstrumentConnections.ContainsKey(serverIPAddress))
            {
                return InstrumentState.LostConnection;
            }

            //Release Monitor Client capture status
            CaptureMonitorRelease(true, false, true, serverIPAddress);

            return InstrumentState.Yes;
        }

        /// <summary>
        /// Maps every existing key back to itself, so each software filter set refers to the
        /// instrument filter set with the same number. The keys are copied into a list first, so
        /// the loop does not enumerate the key collection while the mapping is being written.
        /// </summary>
        private void ResetFilterSetMapping()
        {
            var keyList = m_softwareInstrumentFilterSetMapping.Keys.ToList();
            foreach (int key in keyList)
            {
                m_softwareInstrumentFilterSetMapping[key] = key;
            }
        }

        #endregion
        #endregion
    }
}
#endregion
