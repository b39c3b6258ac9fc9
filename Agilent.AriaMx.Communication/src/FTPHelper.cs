using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Agilent.AriaMx.Util;
using System.Globalization;
using System.Diagnostics;


namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Static helpers for FTP transfers to the instrument. Every request logs in as the given user
    /// name with the current process id appended, uses a 6 second timeout, and does not keep the
    /// connection alive.
    /// </summary>
    public class FTPHelper
    {
        /// <summary>
        /// Format the ftp search path if not in the right form.
        /// </summary>
        /// <param name="searchPath"></param>
        /// <returns></returns>
        private static string FormatSearchPath(string searchPath)
        {
            // Ensures a leading and trailing slash, so "runs" becomes "/runs/" and the file name
            // can be appended directly. A null path throws here, which callers catch and log.
            string returnPath = searchPath;

            if (returnPath.IndexOf("/") != 0)
            {
                returnPath = "/" + returnPath;
            }

            if (returnPath.LastIndexOf("/") != returnPath.Length - 1)
            {
                returnPath = returnPath + "/";
            }

            return returnPath;
        }
         
        /// <summary>
        /// Uploads a file over the FTP connection. Errors are logged and thrown to the caller.
        /// </summary>
        /// <param name="FTPServerUri">FTP Server URI</param>
        /// <param name="searchPath">Path to search. Application must hvae read writes to this directory.</param>
        /// <param name="userName">User name for the FTP connection.</param>
        /// <param name="password">Passowrd for the FTP connection</param>
        /// <param name="fileName">Fully Qualified filename</param>
        public static void UploadFile(string FTPServerUri, string searchPath, string userName, string password, string fileName)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                searchPath = FormatSearchPath(searchPath);

                string _uri = String.Format("ftp://{0}{1}{2}", FTPServerUri, searchPath, fileInfo.Name);
                FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri(_uri));
                string pid = Process.GetCurrentProcess().Id.ToString();
                // The process id is appended to the user name, so user "aria" in process 1234 logs
                // in as "aria1234".
                ftpRequest.Credentials = new NetworkCredential(userName + pid, password);
                ftpRequest.KeepAlive = false;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.UseBinary = true;
                // The server is told the exact byte count up front, so the file must not change
                // size while it is being sent.
                ftpRequest.ContentLength = fileInfo.Length;
                ftpRequest.Timeout = 6000;

                int buffLength = 2048;
                byte[] buff = new byte[buffLength];
                int contentLen;
                FileStream fs = fileInfo.OpenRead();
                Stream strm = null;

                try
                {
                    strm = ftpRequest.GetRequestStream();
                    contentLen = fs.Read(buff, 0, buffLength);
                    while (contentLen != 0)
                    {
                        strm.Write(buff, 0, contentLen);
                        contentLen = fs.Read(buff, 0, buffLength);
                    }
                }
                finally
                {
                    fs.Close();
                    if (strm != null)
                        strm.Close();
                }
                ftpRequest = null;
                
            }
            catch (Exception ex)
            {
                // Failures are logged and passed on, so the caller can tell a failed upload from a
                // successful one.
                Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                throw;
            }
        }

        /// <summary>
        /// Download a file. Appends a file number to the downloaded file if the file exists already. Returns the status of the request.
        /// </summary>
        /// <param name="FTPServerUri">FTP Server URI</param>
        /// <param name="searchPath">Path to search. Application must hvae read writes to this directory.</param>
        /// <param name="userName">User name for the FTP connection.</param>
        /// <param name="password">Passowrd for the FTP connection</param>
        /// <param name="fileName">Fully Qualified filename</param>
        /// <param name="downloadFilePath">Path where file should be downloaded</param>
        /// <param name="overwriteExistingFile">Signifies whether to overwrite the existing file</param>
        public static FTPRequestStatus DownloadFileWithNewFileName(string FTPServerUri, string searchPath, string userName, string password,
            string fileName, ref string newFileName, string downloadFilePath, bool overwriteExistingFile)
        {
            
            try
            {
                searchPath = FormatSearchPath(searchPath);

                // Backslash-terminated so the file name can be concatenated; "C:\data" becomes
                // "C:\data\".
                if (downloadFilePath.LastIndexOf("\\") != downloadFilePath.Length - 1)
                {
                    downloadFilePath += "\\";
                }

                string _URI = String.Format("ftp://{0}{1}{2}", FTPServerUri, searchPath, fileName);
                string fullFilePath = downloadFilePath + newFileName;

                FtpWebRequest ftpRequest = WebRequest.Create(_URI) as FtpWebRequest;

                //specify the method 
                //in this case, it is for getting the file 
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                string pid = Process.GetCurrentProcess().Id.ToString();
                ftpRequest.Credentials = new NetworkCredential(userName + pid, password);
                ftpRequest.KeepAlive = false;
                ftpRequest.Timeout = 6000;

                //if file not directory, then create destination directory
                try
                {
                    if (!System.IO.Directory.Exists(downloadFilePath))
                    {
                        System.IO.Directory.CreateDirectory(downloadFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                    ftpRequest = null;
                    return FTPRequestStatus.Error;
                }
                //if file exists, then append number to file name
                if (File.Exists(fullFilePath))
                {
                    if (overwriteExistingFile)
                    {
                        try
                        {
                            File.Delete(fullFilePath);
                            //continue using same file name
                        }
                        catch (IOException)
                        {                            
                            ftpRequest = null;
                            // An IOException on delete is taken to mean another process has the
                            // file open, so it is reported as FileInUse and nothing is downloaded.
                            return FTPRequestStatus.FileInUse;
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            Logger.LogToTemp(String.Format("Cannot replace file at {0}; Error Message: {1} ;\n StackTrace: {2}", fullFilePath, ex.Message, ex.StackTrace));
                            ftpRequest = null;
                            return FTPRequestStatus.FileCannotBeReplace;
                        }
                    }
                    else
                    {
                        // Numbering is only applied when the name has a dot. Without one, the
                        // existing file is overwritten by FileMode.Create below.
                        int extIndex = newFileName.IndexOf(".");

                        if (extIndex != -1)
                        {
                            newFileName = AppendNumberToFileName(newFileName, downloadFilePath);
                            fullFilePath = String.Format("{0}{1}", downloadFilePath, newFileName);
                        }
                    }
                }

                //retrieve file
                FileStream targetStream;

                try
                {
                    // The local file is created before the server is contacted, so a failed
                    // download can leave an empty file behind.
                    targetStream = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Logger.LogToTemp(String.Format("Cannot access {0}; Error Message: {1} ;\n StackTrace: {2}", fullFilePath, ex.Message, ex.StackTrace));
                    ftpRequest = null;
                    return FTPRequestStatus.AccessPermissionDeny;
                }

                ReceiveFile(ftpRequest, targetStream);
                ftpRequest = null;


                //manage to get the file, then return success
                return FTPRequestStatus.Success;
            }
            catch (System.Net.WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response == null)
                {
                    Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                    return FTPRequestStatus.Error;
                }

                Logger.LogToTemp(String.Format("WebException ErrorCode: {0} - {1}; \n Error Message: {2} ;\n StackTrace: {3}",
                    response.StatusCode, response.StatusDescription, ex.Message, ex.StackTrace));

                // The FTP 550 reply (file unavailable) is the only server error mapped to
                // FileNotExists; every other code is Error.
                if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                    return FTPRequestStatus.FileNotExists;
                else
                    return FTPRequestStatus.Error;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                return FTPRequestStatus.Error;
            }
        }

        /// <summary>
        /// Download a file. Appends a file number to the downloaded file if the file exists already. Returns the status of the request.
        /// </summary>
        /// <param name="FTPServerUri">FTP Server URI</param>
        /// <param name="searchPath">Path to search. Application must hvae read writes to this directory.</param>
        /// <param name="userName">User name for the FTP connection.</param>
        /// <param name="password">Passowrd for the FTP connection</param>
        /// <param name="fileName">Fully Qualified filename</param>
        /// <param name="downloadFilePath">Path where file should be downloaded</param>
        /// <param name="overwriteExistingFile">Signifies whether to overwrite the existing file</param>
        public static FTPRequestStatus DownloadFile(string FTPServerUri, string searchPath, string userName, string password,
            ref string fileName, string downloadFilePath, bool overwriteExistingFile)
        {
            try
            {
                searchPath = FormatSearchPath(searchPath);

                if (downloadFilePath.LastIndexOf("\\") != downloadFilePath.Length - 1)
                {
                    downloadFilePath += "\\";
                }

                string _URI = String.Format("ftp://{0}{1}{2}", FTPServerUri, searchPath, fileName);
                string fullFilePath = downloadFilePath + fileName;

                // Rejects names such as "..\x" that would write outside the download folder. This
                // check runs before any network request.
                if (!IsPathInsideFolder(fullFilePath, downloadFilePath))
                {
                    Logger.LogToTemp(String.Format("File name {0} resolves outside of {1}", fileName, downloadFilePath));
                    return FTPRequestStatus.Error;
                }

                FtpWebRequest ftpRequest = WebRequest.Create(_URI) as FtpWebRequest;

                //specify the method 
                //in this case, it is for getting the file 
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                string pid = Process.GetCurrentProcess().Id.ToString();
                ftpRequest.Credentials = new NetworkCredential(userName + pid, password);
                ftpRequest.KeepAlive = false;
                ftpRequest.Timeout = 6000;

                //if file not directory, then create destination directory
                if (!System.IO.Directory.Exists(downloadFilePath))
                {
                    System.IO.Directory.CreateDirectory(downloadFilePath);
                }

                //if file exists, then append number to file name
                if (File.Exists(fullFilePath))
                {
                    if (overwriteExistingFile)
                    {
                        try
                        {
                            File.Delete(fullFilePath);
                            //continue using same file name
                        }
                        catch (IOException ex)
                        {
                            // Here a delete failure does not abort; the file is saved under a
                            // numbered name instead, and fileName is updated.
                            Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                            //use new file name
                            fileName = AppendNumberToFileName(fileName, downloadFilePath);
                            fullFilePath = String.Format("{0}{1}", downloadFilePath, fileName);
                        }
                    }
                    else
                    {
                        int extIndex = fileName.IndexOf(".");

                        if (extIndex != -1)
                        {
                            fileName = AppendNumberToFileName(fileName, downloadFilePath);
                            fullFilePath = String.Format("{0}{1}", downloadFilePath, fileName);
                        }
                    }
                }

                //retrieve file
                FileStream targetStream = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write);
                ReceiveFile(ftpRequest, targetStream);
                ftpRequest = null;


                //manage to get the file, then return success
                return FTPRequestStatus.Success;
            }
            catch (System.Net.WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response == null)
                {
                    Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                    return FTPRequestStatus.Error;
                }

                Logger.LogToTemp(String.Format("WebException ErrorCode: {0} - {1}; Error Message: {2} ;\n StackTrace: {3}",
                    response.StatusCode, response.StatusDescription, ex.Message, ex.StackTrace));

                if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                    return FTPRequestStatus.FileNotExists;
                else
                    return FTPRequestStatus.Error;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                return FTPRequestStatus.Error;
            }
        }

        /// <summary>
        /// Copies the server's answer to the request into the local file, and closes the file
        /// whether or not the transfer ends well. Each read may wait at most 3 seconds; a stalled
        /// transfer throws, and the caller's general catch reports it as Error.
        /// </summary>
        private static void ReceiveFile(FtpWebRequest ftpRequest, FileStream targetStream)
        {
            try
            {
                WebResponse response = ftpRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                responseStream.ReadTimeout = 3000;
                Byte[] buffer = new Byte[2048];
                int contentLen = responseStream.Read(buffer, 0, 2048);

                while (contentLen != 0)
                {
                    targetStream.Write(buffer, 0, contentLen);
                    contentLen = responseStream.Read(buffer, 0, 2048);
                }

                //close the request to clear the Zombies Thread
                //Object got exception when gracefully closing the stream object and do an extensive log, you will found that is because the stream has been closed
                targetStream.Close();
                response.Close();
                responseStream.Close();
            }
            finally
            {
                targetStream.Close();
            }
        }

        /// <summary>
        /// Both paths are made absolute and compared case-insensitively. The trailing separator
        /// stops "C:\data2\f" from matching folder "C:\data".
        /// </summary>
        private static bool IsPathInsideFolder(string filePath, string folderPath)
        {
            string folder = Path.GetFullPath(folderPath);
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(filePath).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The date is written day, month, year: "run.PCRd" becomes "run_05032024_140709.PCRd". It
        /// splits at the first dot, unlike AppendNumberToFileName, which splits at the last.
        /// </summary>
        private static string AppendDateTimeToFileName(string experimentFileName)
        {
            int extIndex = experimentFileName.IndexOf(".");

            if (extIndex != -1)
            {
                string nameWithoutExtension = experimentFileName.Substring(0, extIndex);
                string extension = experimentFileName.Substring(extIndex + 1, experimentFileName.Length - extIndex - 1);
                string newFileName = string.Format("{0}_{1:00}{2:00}{3}_{4:00}{5:00}{6:00}.{7}",
                    nameWithoutExtension, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, extension);
                return newFileName;
            }

            return experimentFileName;
        }
        
        /// <summary>
        /// Lists local files matching "name*.ext" and picks the next free number. It returns an
        /// empty string when the name has no extension.
        /// </summary>
        private static string AppendNumberToFileName(string experimentFileName, string filePath)
        {
            int extIndex = experimentFileName.LastIndexOf(".");

            if (extIndex != -1)
            {
                string nameWithoutExtension = experimentFileName.Substring(0, extIndex);
                string extension = experimentFileName.Substring(extIndex + 1, experimentFileName.Length - extIndex - 1);
                string searchPattern = string.Format("{0}*.{1}", nameWithoutExtension, extension);
                DirectoryInfo dir = new DirectoryInfo(filePath);
                string[] experimentFiles = System.IO.Directory.GetFiles(filePath, searchPattern);
                return AppendNumberToFileName(experimentFileName, experimentFiles);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the highest "[n]" among existing names and returns one past it. For example, with
        /// "run [2].PCRd" present, "run.PCRd" becomes "run [3].PCRd". With no numbered file, it
        /// starts at [1].
        /// </summary>
        public static string AppendNumberToFileName(string experimentFileName, string[] files)
        {
            string filePath = Path.GetFileNameWithoutExtension(experimentFileName);
            string ext = Path.GetExtension(experimentFileName);
            string newFileName;

            //find the last file name index and increment the last found index by 1, when index not found, use 1
            int lastIndex = 0;
            int curIndexStart = -1;
            int curIndexEnd = -1;
            int curIndex = 0;

            foreach (string file in files)
            {
                curIndex = 0;
                curIndexStart = file.LastIndexOf("[");
                curIndexEnd = file.LastIndexOf("]");

                if (curIndexStart != -1 && curIndexEnd != -1 && curIndexEnd > curIndexStart)
                    int.TryParse(file.Substring(curIndexStart + 1, curIndexEnd - curIndexStart - 1), out curIndex);

                if (curIndex > lastIndex)
                    lastIndex = curIndex;
            }

            if (lastIndex == 0)
            {
                lastIndex = 1;
            }
            else
            {
                lastIndex = lastIndex + 1;
            }

            newFileName = string.Format("{0} [{1}]{2}", filePath, lastIndex, ext);

            return newFileName;
        }

        /// <summary>
        /// Download file from the server. Returns the status of the request.
        /// </summary>
        /// <param name="FTPServerUri">FTP Server URI</param>
        /// <param name="searchPath">Path to search. Application must hvae read writes to this directory.</param>
        /// <param name="userName">User name for the FTP connection.</param>
        /// <param name="password">Passowrd for the FTP connection</param>
        /// <param name="fileExtension">Extension of the file to download</param>
        /// <param name="downloadFilePath">Path where file should be downloaded</param>
        /// <param name="overwriteExistingFile">Signifies whether to overwrite the existing file</param>
        public static FTPRequestStatus DownloadFile(string FTPServerUri, string searchPath, string userName, string password,
             string fileExtension, string downloadFilePath, bool overwriteExistingFile, out string fileFullName)
        {
            try
            {
                fileFullName = string.Empty;
                string fileName = string.Empty;
                string wildCard = "*." + fileExtension;

                string[] files = FTPHelper.GetFiles(FTPServerUri, searchPath, wildCard, userName, password);

                if (files.Length > 0)
                {
                    fileName = files[0];
                }

                if (string.IsNullOrEmpty(fileName))
                    return FTPRequestStatus.Error;

                FTPRequestStatus requestStatus = DownloadFile(FTPServerUri, searchPath, userName, password, ref fileName, downloadFilePath, overwriteExistingFile);
                // The returned path uses the name actually saved, which may carry an added number.
                // It is set even when the download failed.
                fileFullName = Path.Combine(downloadFilePath, fileName);
                return requestStatus;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                fileFullName = string.Empty;
                return FTPRequestStatus.Error;
            }
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="FTPServerUri">FTP Server URI</param>
        /// <param name="searchPath">Path to search. Application must hvae read writes to this directory.</param>
        /// <param name="userName">User name for the FTP connection.</param>
        /// <param name="password">Passowrd for the FTP connection</param>
        /// <param name="fileName">Filename to delete</param>
        public static FTPRequestStatus DeleteFile(string FTPServerUri, string searchPath, string userName, string password, string fileName)
        {
            try
            {
                searchPath = FormatSearchPath(searchPath);
                string _URI = String.Format("ftp://{0}{1}{2}", FTPServerUri, searchPath, fileName);
                FtpWebRequest ftpRequest = WebRequest.Create(_URI) as FtpWebRequest;

                //specify the method
                ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                string pid = Process.GetCurrentProcess().Id.ToString();
                ftpRequest.Credentials = new NetworkCredential(userName + pid, password);
                ftpRequest.KeepAlive = false;
                ftpRequest.Timeout = 6000;

                //retrieve file
                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                string description = response.StatusDescription;
                response.Close();
                ftpRequest = null;

                return FTPRequestStatus.Success;
            }
            catch (System.Net.WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response == null)
                {
                    Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                    return FTPRequestStatus.Error;
                }

                Logger.LogToTemp(String.Format("WebException ErrorCode: {0} - {1}; Error Message: {2} ;\n StackTrace: {3}",
                     response.StatusCode, response.StatusDescription, ex.Message, ex.StackTrace));

                if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                    return FTPRequestStatus.FileNotExists;
                else
                    return FTPRequestStatus.Error;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                return FTPRequestStatus.Error;
            }
        }

        /// <summary>
        /// Get list of files starting with wild card specified.
        /// </summary>
        /// <param name="FTPServerUri">FTP Server URI</param>
        /// <param name="searchPath">Path to search. Application must hvae read writes to this directory.</param>
        /// <param name="wildCard">Wild card string</param>
        /// <param name="userName">User name for FTP connection</param>
        /// <param name="password">Password for FTP connection</param>
        /// <returns></returns>
        public static string[] GetFiles(string FTPServerUri, string searchPath, string wildCard, string userName, string password)
        {
            string returnData = string.Empty;
            
            try
            {
                searchPath = FormatSearchPath(searchPath);

                string _uri = String.Format("ftp://{0}{1}{2}", FTPServerUri, searchPath, wildCard);

                StringWriter sw = new StringWriter();

                FtpWebRequest ftpRequest = WebRequest.Create(new Uri(_uri)) as FtpWebRequest;

                //specify the method 
                //in this case, it is for listing the files 
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                string pid = Process.GetCurrentProcess().Id.ToString();
                ftpRequest.Credentials = new NetworkCredential(userName + pid, password);
                ftpRequest.KeepAlive = false;
                ftpRequest.Timeout = 6000;

                WebResponse response = ftpRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                responseStream.ReadTimeout = 3000;
                int bytesRead;

                while ((bytesRead = responseStream.ReadByte()) != -1)
                {
                    // Each byte is taken as one character, so names are read correctly only when
                    // they are single-byte characters.
                    returnData = returnData + Convert.ToChar(bytesRead);
                }

                //close the request to clear the Zombies Thread
                //Object got exception when gracefully closing the stream object and do an extensive log, you will found that is because the stream has been closed
                responseStream.Close();
                response.Close();
                ftpRequest = null;
            }
            catch (System.Net.WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response != null)
                {
                    Logger.LogToTemp(String.Format("WebException ErrorCode: {0} - {1}; \n Error Message: {2} ;\n StackTrace: {3}",
                         response.StatusCode, response.StatusDescription, ex.Message, ex.StackTrace));
                }
                else
                {
                    Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                }
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
            }

            string[] delimText = new[] { "\r\n"};
            return returnData.Split(delimText, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Download list of instrument files.
        /// </summary>
        /// <param name="FTPServerUri">FTP Server URI</param>
        /// <param name="searchPath">Path to search. Application must hvae read writes to this directory.</param>
        /// <param name="userName">User name for the FTP connection.</param>
        /// <param name="password">Passowrd for the FTP connection</param>
        /// <param name="wildcard">Wild card</param>
        /// <param name="parent">Parent directory of the files; its hash code is stored with each entry.</param>
        /// <returns></returns>
        public static List<FileData> ListInstrumentFiles(string FTPServerUri, string searchPath, string wildcard, string userName, string password, FileData parent)
        {
            List<FileData> returnFileList = new List<FileData>();

            try
            {
                //process unreferenced variables
                string responsesOutput = string.Empty;

                searchPath = FormatSearchPath(searchPath);
                // searchPath already starts with "/", so the URI holds a double slash after the
                // host.
                string _uri = "ftp://" + FTPServerUri + "/" + searchPath;

                StringWriter sw = new StringWriter();
                FtpWebRequest ftpRequest = WebRequest.Create(new Uri(_uri)) as FtpWebRequest;

                //specify the method 
                //in this case, it is for listing the directory details 
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                string pid = Process.GetCurrentProcess().Id.ToString();
                ftpRequest.Credentials = new NetworkCredential(userName + pid, password);
                ftpRequest.KeepAlive = false;
                ftpRequest.Timeout = 6000;
                
                WebResponse response = ftpRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader str = new StreamReader(responseStream);
                responseStream.ReadTimeout = 3000;

                string line = str.ReadLine();
                string name = string.Empty;
                string dateString = string.Empty;
                int indexDir;
                // In file lines the name starts at column 37 of the fixed-width format, so a
                // change in the server's column layout breaks file matching.
                int fileNameIndex = 37;
                int wildcardIndex = -1;
                
                //01-17-12  01:30PM       <DIR>          aaaaaaaaaaa
                //11-28-11  03:46PM               123850 PausedRun_F3.PCRd

                DateTime fileTime;

                while (line != null)
                {
                    indexDir = -1;
                    indexDir = line.IndexOf("<DIR>", 0);

                    if (indexDir != -1)
                    {
                        indexDir = indexDir + 5;
                        name = line.Substring(indexDir, line.Length - indexDir);
                        name = name.Trim();

                        if (line.Length > 15)
                        {
                            // The first 15 characters hold the date and time, "MM-dd-yy  HH:mm"
                            // with two spaces. The AM/PM suffix falls outside these 15 characters,
                            // so afternoon times are read as morning.
                            dateString = line.Substring(0, 15);

                            if (DateTime.TryParseExact(dateString, "MM-dd-yy  HH:mm", System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.None, out fileTime))
                            {

                                FileData directory = new FileData
                                {
                                    Name = name,
                                    IsFile = false,
                                    ModifiedDate = fileTime,
                                    FullName = searchPath,
                                    ParentHashCode = parent.GetHashCode()
                                };

                                returnFileList.Add(directory);
                            }
                        }
                    }
                    else
                    {
                        if (line.Length > fileNameIndex)
                        {
                            name = line.Substring(fileNameIndex, line.Length - fileNameIndex);
                            name = name.Trim();
                            // This is a substring match, not a glob, so the wildcard must be
                            // literal text such as ".PCRd".
                            wildcardIndex = name.ToLower().IndexOf(wildcard.ToLower());

                            if (wildcardIndex != -1)
                            {
                                if (line.Length > 15)
                                {
                                    dateString = line.Substring(0, 15);

                                    if (DateTime.TryParseExact(dateString, "MM-dd-yy  HH:mm", System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.None, out fileTime))
                                    {
                                        FileData file = new FileData
                                        {
                                            Name = name,
                                            IsFile = true,
                                            ModifiedDate = fileTime,
                                            FullName = searchPath,
                                            ParentHashCode = parent.GetHashCode()
                                        };

                                        returnFileList.Add(file);
                                    }
                                }
                            }
                        }
                    }

                    line = str.ReadLine();
                }

                str.Close();
                responseStream.Close();
                str.Dispose();
                responseStream.Dispose();
                ftpRequest = null;


            }
            catch (System.Net.WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response != null)
                {
                    Logger.LogToTemp(String.Format("WebException ErrorCode: {0} - {1}; \n Error Message: {2} ;\n StackTrace: {3}",
                         response.StatusCode, response.StatusDescription, ex.Message, ex.StackTrace));
                }
                else
                {
                    Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
                }
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(String.Format("Error Message: {0} ;\n StackTrace: {1}", ex.Message, ex.StackTrace));
            }

            return returnFileList;
        }
    }
}
