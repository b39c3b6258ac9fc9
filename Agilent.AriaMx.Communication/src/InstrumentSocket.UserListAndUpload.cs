/*
 * Moves data between the PC and an instrument: it fetches the instrument's user list and uploads
 * experiment files, either through FTP access the instrument opens on request or through TCP
 * requests. Every TCP exchange goes through SendAndWait, which resets the shared response signal
 * and buffer, sends the request, and lets WaitResponse turn the reply, the success flag or a
 * timeout into an InstrumentState. A block upload has two stages: LoadFile cuts the file into
 * m_blockSize chunks held in m_fileBlockList, and UploadFile then sends a start request, every
 * block and a completion request, resending any blocks the instrument reports as missing. Retry
 * counts and wait times come from m_communicationRetry and m_communicationTimeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Data;
using System.Reflection;
using System.Net.Sockets;
using System.Net;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;

namespace Agilent.AriaMx.Communication
{
    public partial class InstrumentSocket : ISocketService,IInstrumentConnector, IDisposable
    {
        #region RequestInstrumentUserList

        /// <summary>
        /// Opens the instrument's FTP access for the user list as Guest1 and downloads the list;
        /// after each failed download it closes and reopens that access and tries again. The
        /// do-while makes at least one attempt, and m_communicationRetry attempts when that value
        /// is 1 or more: with 3, failures leave count at 1, 2 and 3, and the third ends the loop.
        /// The result is the last download state, FTPEnableError if access could not be opened, or
        /// Error on an exception.
        /// </summary>
        public InstrumentState RequestInstrumentUserListFTP(string instrumentIPAddress, out List<UserInfo> userList)
        {
            int count = 0;

            InstrumentState returnState = InstrumentState.No;
            userList = new List<UserInfo>();
            IPAddress = instrumentIPAddress;

            #region New Logic using FTP
            try
            {
                returnState = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserList, true, "Guest1");

                // This early return still runs the finally block, so a disable request is sent
                // even though enabling failed.
                if (returnState != InstrumentState.Yes)
                {
                    return InstrumentState.FTPEnableError;
                }

                do
                {
                    // The list is emptied before each attempt and then reassigned through the out
                    // parameter, so after the last failed attempt it holds whatever that call
                    // returned.
                    userList.Clear();

                    returnState = DownloadUserListFromInstrument(instrumentIPAddress, "Guest1", out userList);

                    if (returnState == InstrumentState.Yes)
                    {
                        break;
                    }
                    // Access is closed and reopened before the next attempt; the results of both
                    // calls are not checked.
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserList, false, "Guest1");

                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserList, true, "Guest1");

                    count++;

                    Logger.LogToTemp(string.Format("Retrying RequestUserList; ({0}) times", count));

                } while (count < m_communicationRetry);

            }
            catch (Exception err)
            {
                Logger.LogToTemp(err.ToString());
                Logger.Log(err.StackTrace);

                // On an exception, disable is sent here and again by the finally block, so two
                // disable requests go out.
                RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserList, false, "Guest1");

                returnState = InstrumentState.Error;
            }
            finally
            {
                // Runs on every exit, including success and the FTPEnableError return, so closing
                // the user-list FTP access is always requested.
                RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserList, false, "Guest1");
            }       

            return returnState;

            #endregion New Logic using FTP
        }

        /// <summary>
        /// Fetches the user list in a single attempt without opening FTP access. count only numbers
        /// the log line and no second download is made. The result is the download state, or Error
        /// if an exception is thrown.
        /// </summary>
        public InstrumentState RequestInstrumentUserListTCP(string instrumentIPAddress, out List<UserInfo> userList)
        {
            int count = 0;

            InstrumentState returnState = InstrumentState.No;
            userList = new List<UserInfo>();
            IPAddress = instrumentIPAddress;

            #region New Logic using TCP
            try
            {
                userList.Clear();

                returnState = DownloadUserListFromInstrument(instrumentIPAddress, "Guest1", out userList);

                if (returnState != InstrumentState.Yes)
                {
                    count++;

                    Logger.LogToTemp(string.Format("Retrying RequestUserList; ({0}) times", count));
                }

            }
            catch (Exception err)
            {
                Logger.LogToTemp(err.ToString());
                Logger.Log(err.StackTrace);

                returnState = InstrumentState.Error;
            }

            return returnState;

            #endregion New Logic using TCP
        }
        #endregion RequestInstrumentUserList


        /// <summary>
        /// method to determine if the tcp request is complete
        /// </summary>
        /// <param name="requestType">Type of Request</param>
        /// <returns>Status of request</returns>
        public InstrumentState WaitResponse(TCPRequestType requestType)
        {
            // The signal is reset before the request is sent (SendAndWait), so a response that
            // arrives before WaitOne starts is kept.
            if (!m_waitTCPResponse.WaitOne(m_communicationTimeout))
            {
                // The timeout text is logged and m_errorMessage is then emptied; SendAndWait
                // treats TimedOut as retryable.
                m_errorMessage = string.Format("Timeout at {0}", requestType.ToString());
                Logger.LogToTemp(m_errorMessage);
                Logger.Log(m_errorMessage);
                m_errorMessage = string.Empty;
                return InstrumentState.TimedOut;
            }

            // The success flag is checked before the buffer. A failed reply reports Error even
            // when no payload arrived, and in that case the logged text is whatever m_errorMessage
            // already held.
            if (!m_isTCPSuccess)
            {
                if (m_tcpResponse != null)
                {
                    // The instrument's error text is the first entry of m_tcpResponse, read as
                    // ASCII.
                    m_errorMessage = string.Format("{0} Failed; Error from Instrument: {1}", requestType.ToString(),
                        Encoding.ASCII.GetString(m_tcpResponse[0]));
                }

                Logger.LogToTemp(m_errorMessage);
                Logger.Log(m_errorMessage);
                
                return InstrumentState.Error;
            }

            // A success flag with no payload counts as a bad packet, which SendAndWait retries
            // like a timeout.
            if (m_tcpResponse == null)
            {
                Logger.LogToTemp("Invalid packet dropped!");
                Logger.Log("Invalid packet dropped!");
                return InstrumentState.Invalid_Packet_Received;
            }
            return InstrumentState.Yes;
        }

        /// <summary>
        ///  method to send tcp request and waits for it to complete
        /// </summary>
        /// <param name="ipAddress">Instrument IP Address</param>
        /// <param name="requestType">Type of Request</param>
        /// <param name="parameters">Packed Parameter</param>
        public void SendAndWait(Agilent.AriaMx.Communication.CommunicatorService.ICommunicatorService communicatorService, string ipAddress, TCPRequestType requestType, byte[] parameters)
        {
            // Sends one request to port 52604 up to m_communicationRetry times, with the request
            // type sent as its ushort value. Timeouts and bad packets move on to the next attempt.
            // An Error reply is thrown at once with the instrument's text in the message, and any
            // other state returns. When every attempt times out or is dropped, "Retry Operation
            // Failed" is thrown; with a retry count of 0 nothing is sent and that exception
            // follows directly. All exceptions are logged and rethrown.
            try
            {
                for (int i = 0; i < m_communicationRetry; i++)
                {
                    if (i > 0)
                    {
                        Logger.LogToTemp(string.Format("Retrying Request: ({0}) time/s", i));
                    }
                    // Resetting the signal and clearing the buffer before sending keeps a reply
                    // from an earlier request from ending this wait or being read as this
                    // request's answer.
                    m_waitTCPResponse.Reset();
                    m_tcpResponse = null;
                    communicatorService.RequestTcpTransfer(ipAddress, 52604, (ushort)requestType, parameters);
                    InstrumentState retState = WaitResponse(requestType);
                    switch (retState)
                    {
                        case InstrumentState.TimedOut:
                            continue;
                        case InstrumentState.Invalid_Packet_Received:
                            continue;
                    }
                    if (retState == InstrumentState.Error)
                    {
                        Logger.LogToTemp("Error at Retry");
                        // The exception message carries the instrument's reply text; UploadFile
                        // searches that text for the list of missing blocks.
                        throw new Exception(string.Format("Exception/Error encountered: {0}", Encoding.ASCII.GetString(m_tcpResponse[0])));
                    }
                    else
                    {
                        return;
                    }
                }
                Logger.LogToTemp("Retry Operation Failed");
                Logger.Log("Retry Operation Failed");
                throw new Exception("Retry Operation Failed");
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.ToString());
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        #region Send File (Upload to Instrument)

        /// <summary>
        /// Uploads through TCPExperimentFileToInstrument and returns its state. A failure is only
        /// logged, and any exception becomes Error.
        /// </summary>
        public InstrumentState RequestUploadTCP(string instrumentIPAddress, string fileName, string userName)
        {
            try
            {
                InstrumentState transferResult = TCPExperimentFileToInstrument(instrumentIPAddress, fileName, userName);

                if (transferResult != InstrumentState.Yes)
                {
                    Logger.LogToTemp(string.Format("{0} - Send File to Instrument : Failed to upload to instrument", instrumentIPAddress));
                }

                return transferResult;
            }
            catch (Exception errCause)
            {
                Logger.LogToTemp("Failed to Request Upload using FTP for IQT");
                return InstrumentState.Error;
            }
        }

        /// <summary>
        /// Opens FTP access for an experiment upload as userName, transfers the file and then
        /// closes the access. If opening fails or the transfer does not return Yes, ResetSendConfig
        /// is called for the instrument. An exception in any step returns Error.
        /// </summary>
        public InstrumentState RequestUploadFTP(string instrumentIPAddress, string fileName, string userName)
        {
            try
            {
                InstrumentState transferResult = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UploadExperiment, true, userName);

                if (transferResult != InstrumentState.Yes)
                {
                    ResetSendConfig(instrumentIPAddress);
                    return InstrumentState.FTPEnableError;
                }

                transferResult = FTPExperimentFileToInstrument(instrumentIPAddress, fileName, userName);

                // Access is closed before the result is checked, so it is closed whether the
                // transfer succeeded or failed.
                RequestFTPEnable(instrumentIPAddress, FTPRequestType.UploadExperiment, false, userName);

                if (transferResult != InstrumentState.Yes)
                {
                    ResetSendConfig(instrumentIPAddress);
                    Logger.Log(string.Format("{0} - Send File to Instrument : Failed to upload to instrument", instrumentIPAddress));
                }

                return transferResult;
            }
            catch (Exception errCause)
            {
                Logger.LogToTemp("Failed to Request Upload using FTP for IQT");
                return InstrumentState.Error;
            }
        }

        /// <summary>
        /// Reads the whole file into m_fileBlockList as m_blockSize chunks plus one shorter tail,
        /// and returns the byte count. Example with m_blockSize 1024: a 2500-byte file gives blocks
        /// of 1024, 1024 and 452; a 2048-byte file gives two full blocks and no tail; an empty file
        /// gives an empty list and size 0. Each call replaces the list, so it must run before
        /// UploadFile for the same file. Errors are logged and rethrown.
        /// </summary>
        public int LoadFile(string experimentFileName)
        {
            try
            {
                int fileSize = -1;

                int lastIndex = experimentFileName.LastIndexOf('\\');
                string file;

                if (lastIndex != -1)
                {
                    file = experimentFileName.Substring(lastIndex + 1, experimentFileName.Length - lastIndex - 1);
                }

                // FileShare.ReadWrite allows the file to be opened even while another process
                // holds it open for writing.
                using (FileStream fs = new FileStream(experimentFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Convert.ToInt32 throws OverflowException for files of 2 GB or more.
                    fileSize = Convert.ToInt32(fs.Length);

                    m_fileBlockList = new List<byte[]>();

                    byte[] chunk;
                    int chunkread = 0;
                    int index = 0;
                    // Full blocks are taken while at least m_blockSize bytes remain; index
                    // advances by the number of bytes actually read.
                    while (m_blockSize <= fs.Length - index)
                    {
                        chunk = new byte[m_blockSize];
                        chunkread = fs.Read(chunk, 0, chunk.Length);
                        m_fileBlockList.Add(chunk);
                        index += chunkread;
                    }
                    // Only a non-zero remainder becomes a final, shorter block.
                    if (fs.Length != index)
                    {
                        chunk = new byte[fs.Length - index];
                        chunkread = fs.Read(chunk, 0, chunk.Length);
                        m_fileBlockList.Add(chunk);
                        index += chunkread;
                    }

                }
                return fileSize;
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Sends a loaded file as requests of type requestType, whose first byte selects the step.
        /// Step 0 starts the transfer with the path, file size and block size. Step 1 adds one
        /// block with its zero-based index and length. Step 2 asks the instrument to complete the
        /// transfer. fileSize and m_fileBlockList come from LoadFile. A failed start request
        /// propagates out of this method, while block failures are only logged, because the
        /// completion step reports what is missing.
        /// </summary>
        private InstrumentState UploadFile(Agilent.AriaMx.Communication.CommunicatorService.ICommunicatorService communicatorService, string instrumentIPAddress, string fileName, string fullPath, int fileSize, TCPRequestType requestType)
        {
            // An empty file is rejected before anything is sent.
            if (fileSize <= 0)
            {
                Logger.LogToTemp(string.Format("File ({0}) selected is empty", fullPath));
                throw new IOException(string.Format("File ({0}) selected is empty", fullPath));
            }


            // The integers are packed with BitConverter, which uses the machine's byte order.
            packedParams = PackParameters(new List<byte[]>(new byte[][]{
                       new byte[] {0} ,//RequestType: Start file transfer
                       Encoding.ASCII.GetBytes(fullPath),//File Name to be transferred
                       BitConverter.GetBytes(fileSize),//File Size in bytes
					   BitConverter.GetBytes(m_blockSize)//blockSize in bytes
				    }));
            SendAndWait(communicatorService, instrumentIPAddress, requestType, packedParams);

            //File transfer in blocks
            if (m_fileBlockList == null)
            {
                throw new Exception("m_fileBlocklist is null");
            }
            for (int i = 0; i < m_fileBlockList.Count; i++)
            {
                packedParams = PackParameters(new List<byte[]>(new byte[][]{
                           new byte[] {1} ,//RequestType: Add file block
                           BitConverter.GetBytes(i),//Block index in a zero based index
                           BitConverter.GetBytes(m_fileBlockList[i].Length), //Block size in bytes. Note this override the blockSize received in StartFileTransBinaryCallBack request
                           m_fileBlockList[i]//binary file block received
                        }));
                // A failed block is logged and skipped; the completion step below finds it and
                // sends it again.
                try
                {
                    SendAndWait(communicatorService, instrumentIPAddress, requestType, packedParams);
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    //Block transferred may or may not be missing at this point.

                }
            }
            int index=0,startIndex=0, endIndex=0;
            string errMessage;
            string[] messageFields,blockIndexTexts;
            int missingBlock;
            // m_retrySuccess is a field, so it is reset here; otherwise a previous upload's
            // success would end the loop below before any request is sent.
            m_retrySuccess = false;
            //And retry to confirm integrity of the file
            for (int i = 0; i <= m_communicationRetry && !m_retrySuccess; )
            {
                // The completion request is tried up to m_communicationRetry + 1 times, and the
                // loop ends either with m_retrySuccess set or with a throw once the retries are
                // spent. Example with a retry count of 3: failures at i 0, 1 and 2 each lead to a
                // resend pass, and a fourth failure raises i to 4 and is rethrown.
                try
                {
                    if (!m_retrySuccess)
                    {
                        packedParams = PackParameters(new List<byte[]>(new byte[][]{
                           new byte[] {2} //RequestType: Complete file transfer
                        }));
                        // Each completion attempt also gets SendAndWait's own retries on timeouts
                        // and bad packets.
                        SendAndWait(communicatorService, instrumentIPAddress, requestType, packedParams);
                        m_retrySuccess = true;
                    }
                }
                catch (Exception ex)
                {
                    i++;
                    if (i <= m_communicationRetry)
                    {
                        m_retrySuccess = false;
                        /*On error message received from Instrument make a request resend missing blocks*/
                        errMessage = ex.Message;
                        // Only an instrument reply that names missing blocks leads to a resend;
                        // any other error simply repeats the completion request.
                        if (errMessage.Contains("CompleteUploadfileTransaction - Missing"))
                        {
                            
                            int totalMissing=0;
                            // Enumerable.First on a string returns its first character, so these
                            // calls search for the first 'M' and the first 'b'. When the
                            // instrument text begins with "CompleteUploadfileTransaction -
                            // Missing", neither letter appears earlier, so they land on "Missing"
                            // and "blocks". The +8 skips "Missing " and the -1 drops the space
                            // before "blocks", leaving the count, for example "2".
                            startIndex = errMessage.IndexOf(Enumerable.First("Missing")) + 8;
                            endIndex = errMessage.IndexOf(Enumerable.First("blocks")) - 1;
                            // A count that fails to parse becomes 0. That never matches the list
                            // below, because Split always yields at least one entry, so this case
                            // throws.
                            Int32.TryParse(errMessage.Substring(startIndex, endIndex - startIndex), out totalMissing);
                            /*Parse the missing blocks list from message*/
                            messageFields = errMessage.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                            // Only the first line is used, and the block list is its fourth
                            // ':'-separated field, counting the colon in SendAndWait's prefix; a
                            // field of " 4, 7" gives blocks 4 and 7.
                            messageFields = messageFields[0].Split(':');

                            blockIndexTexts = messageFields[3].Split(',');
                            string[] missingBlockList = Array.ConvertAll(blockIndexTexts,p =>p.Trim());

                            // A count that disagrees with the list leaves the method, because it
                            // is thrown from inside the catch block.
                            if (totalMissing != missingBlockList.Count())
                            {
                                Logger.LogToTemp(string.Format("Exception {0}; {1}", ex.Message, ex.InnerException));
                                throw new Exception("Missing block count is not equal to missing block list");
                            }
                            
                            // Each listed zero-based index is resent with the same layout as the
                            // first pass. Failures are logged and left for the next completion
                            // attempt.
                            foreach (string maxNumber in missingBlockList)
                            {
                                 index = Convert.ToInt32(maxNumber);
                                packedParams = PackParameters(new List<byte[]>(new byte[][]{
                                    new byte[] {1} ,//RequestType: Add file block
                                    BitConverter.GetBytes(index),//Block index in a zero based index
                                    BitConverter.GetBytes(m_fileBlockList[index].Length), //Block size in bytes. Note this override the blockSize received in StartFileTransBinaryCallBack request
                                    m_fileBlockList[index]//binary file block received
                                     }));
                                try
                                {
                                    SendAndWait(communicatorService, instrumentIPAddress, requestType, packedParams);
                                }
                                catch (Exception missException)
                                {
                                    Logger.LogToTemp(string.Format("Exception {0}; {1}", missException.Message, missException.InnerException));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Once i passes m_communicationRetry, the last completion error is thrown
                        // again as a new exception with the same message and inner exception.
                        Logger.LogToTemp(string.Format("Exception {0}; {1}", ex.Message, ex.InnerException));
                        throw new Exception(ex.Message,ex.InnerException);
                    }
                }
            }
            if (m_retrySuccess)
            {
                return InstrumentState.Yes;
            }
            else
            {
                return InstrumentState.Error;
            }
        }
        #endregion Send File (Upload to Instrument)
    }
}
