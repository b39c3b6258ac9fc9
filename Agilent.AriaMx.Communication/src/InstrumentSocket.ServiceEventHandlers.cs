using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Instrument communicator service class
    /// </summary>
    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {
        #region Event Handler

        /// <summary>
        /// Instrument socket user name response event handler
        /// </summary>
        /// <param name="sender">Object reference</param>
        /// <param name="e">SocketUserLoginResponseEventArgs reference</param>
        void instCommunicatorService_SocketUserLoginResponse(object sender, SocketUserLoginResponseEventArgs e)
        {
            // A response for an address not in the registry is dropped before anything else
            // happens, so m_waitUserLoginResponse is not set and m_loginUserPassword keeps its
            // value.
            if (!m_listInstrumentConnections.ContainsKey(e.InstrumentIPAddress))
            {
                return;
            }

            // Any earlier record for this instrument is removed before the status is checked, so a
            // failed login leaves no logged-in user stored for that address.
            if (m_loggedInInstrumentInfo.ContainsKey(e.InstrumentIPAddress))
            {
                m_loggedInInstrumentInfo.Remove(e.InstrumentIPAddress);
            }

            // The status is recorded for every handled response, success or failure, before the
            // waiter is released at the end.
            m_currentLoginStatus = e.LoginStatus;

            if (e.LoginStatus == LoginStatus.Success)
            {
                // The level starts from the CFR flag: a CFR user defaults to Administrator, anyone
                // else to Operator.
                InstrumentUserLevel level = e.IsCFRUser ? InstrumentUserLevel.Administrator : InstrumentUserLevel.Operator;

                // Enum.TryParse writes the enum's default into level when it fails, so the
                // CFR-based fallback has to be assigned again. A numeric string parses
                // successfully into that number even if no member has that value.
                if (!Enum.TryParse(e.UserLevel.ToString(), out level))
                {
                    level = e.IsCFRUser ? InstrumentUserLevel.Administrator : InstrumentUserLevel.Operator;
                }

                // A successful login with an empty user name sets the status but stores no user
                // record for the instrument.
                if (!string.IsNullOrEmpty(e.UserName))
                {
                    if (m_loggedInInstrumentInfo.ContainsKey(e.InstrumentIPAddress))
                    {
                        m_loggedInInstrumentInfo[e.InstrumentIPAddress].UserName = e.UserName;
                        m_loggedInInstrumentInfo[e.InstrumentIPAddress].UserLevel = level;
                        // The password is not part of the response; it comes from
                        // m_loginUserPassword, which is cleared at the end of this handler.
                        m_loggedInInstrumentInfo[e.InstrumentIPAddress].Password = m_loginUserPassword;
                        m_loggedInInstrumentInfo[e.InstrumentIPAddress].CFRDatabaseName = e.DatabaseName;
                        m_loggedInInstrumentInfo[e.InstrumentIPAddress].IsCFRUser = e.IsCFRUser;
                    }
                    else
                    {
                        UserInfo user = new UserInfo()
                        {
                            UserName = e.UserName,
                            UserLevel = level,
                            Password = m_loginUserPassword,
                            CFRDatabaseName = e.DatabaseName,
                            IsCFRUser = e.IsCFRUser
                        };

                        m_loggedInInstrumentInfo.Add(e.InstrumentIPAddress, user);
                    }
                }
            }

            // The stored password is cleared before the waiter is released, so whoever resumes on
            // the signal already sees the empty field.
            m_loginUserPassword = string.Empty;
            m_waitUserLoginResponse.Set();
        }

        /// <summary>
        /// Instrument socket Experiment abort complete notification event handler
        /// </summary>
        /// <param name="sender">Object reference</param>
        /// <param name="e">SocketExperimentAbortCompleteNotificationEventArgs reference</param>
        void instCommunicatorService_SocketExperimentAbortCompleteNotification(object sender, SocketExperimentAbortCompleteNotificationEventArgs e)
        {
            // During a monitor-run request the notification is only kept in m_completeAbortEvent,
            // and a later one overwrites an earlier one. No run-completion work is done here in
            // that case.
            if (IsRequestingMonitorRun)
            {
                m_completeAbortEvent = e;
                return;
            }

            // A BackgroundWorker runs the completion work on a thread-pool thread instead of the
            // event's calling thread.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(experimentAbortCompleteWorker_DoWork);

            // The worker travels in its own argument tuple so that DoWork can detach its handler
            // from that worker.
            Tuple<System.ComponentModel.BackgroundWorker, SocketExperimentAbortCompleteNotificationEventArgs> tuple = 
                new Tuple<System.ComponentModel.BackgroundWorker, SocketExperimentAbortCompleteNotificationEventArgs>(worker,e);

            worker.RunWorkerAsync(tuple);
        }

        /// <summary>
        /// Turns an abort/complete notification into a final InstrumentState and ends the run
        /// through RunCompleted if the connection still counts as running. Called only through the
        /// worker that the notification handler above starts.
        /// </summary>
        private void experimentAbortCompleteWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Tuple<System.ComponentModel.BackgroundWorker, SocketExperimentAbortCompleteNotificationEventArgs> tuple =
                e.Argument as Tuple<System.ComponentModel.BackgroundWorker, SocketExperimentAbortCompleteNotificationEventArgs>;

            // A new delegate built from the same target and method compares equal to the one
            // added, so this removal detaches the handler that was subscribed.
            tuple.Item1.DoWork -= new System.ComponentModel.DoWorkEventHandler(experimentAbortCompleteWorker_DoWork); 

            SocketExperimentAbortCompleteNotificationEventArgs abortNotification = tuple.Item2;
            string instrumentIP = abortNotification.InstrumentIPAddress;
            e.Result = e.Argument;

            if (!m_listInstrumentConnections.ContainsKey(instrumentIP))
            {
                return;
            }

            InstrumentConnection instCon = m_listInstrumentConnections[instrumentIP];

            // The fallback comes from m_isRunAbortedFromPC and is used only when AbortType has a
            // value the switch does not list. Example: AbortType.Completed yields
            // ExperimentCompleted whatever the flag says.
            InstrumentState abortType = ((m_isRunAbortedFromPC == true) ?
               InstrumentState.ExperimentAbortedFromPC : InstrumentState.ExperimentAbortedFromInstrument);
            switch (abortNotification.AbortType)
            {
                case AbortType.Completed:
                    abortType = InstrumentState.ExperimentCompleted;
                    break;

                case AbortType.InstrumentAborted:
                    abortType = InstrumentState.ExperimentAbortedFromInstrument;
                    break;

                case AbortType.PCAborted:
                    abortType = InstrumentState.ExperimentAbortedFromPC;
                    break;

                case AbortType.InstrumentCancel:
                    abortType = InstrumentState.ExperimentCancelPrimeFromInstrument;
                    break;

                case AbortType.PCCancel:
                    abortType = InstrumentState.ExperimentCancelPrimeFromPC;
                    break;

                case AbortType.StopByError:
                    abortType = InstrumentState.ExperimentStopByError;
                    break;

                case AbortType.StopByForceCancel:
                    abortType = InstrumentState.StopByForceCancel;
                    break;

                // NoRun returns without calling RunCompleted and without clearing
                // m_isRunAbortedFromPC.
                case AbortType.NoRun:
                    return;
            }

            // RunCompleted is skipped when the connection's IsRunning is already No.
            if (instCon.IsRunning != InstrumentState.No)
            {
               RunCompleted(instrumentIP, abortType, abortNotification.IsDiscardData);
            }

            // The PC-abort flag is cleared after each notification that gets this far, so it
            // affects the fallback for one notification at most.
            m_isRunAbortedFromPC = false;
        }

        /// <summary>
        /// Delete Current Experiment
        /// </summary>
        /// <param name="instrumentIPAddress">Instrument IP Address</param>
        public InstrumentState DeleteCurrentExperiment(string instrumentIPAddress)
        {           
            // The result flag is cleared and the handle reset before the command is sent, so a
            // success or signal left over from an earlier call cannot be read as this call's
            // answer.
            m_deleteSuccess = false;
            m_waitDeleteCurrentExperimentResponse.Reset();

            // No communicator service for the address returns No without sending anything.
            CommunicatorService.ICommunicatorService comm = GetCommunicatorService(instrumentIPAddress);
            if (comm != null)
            {
                comm.DeleteCompletedExperiment(instrumentIPAddress);

                // WaitOne takes milliseconds, and this wait is ten times the usual response
                // timeout. Example: a timeout of 3000 waits up to 30000 ms.
                if (m_waitDeleteCurrentExperimentResponse.WaitOne(m_communicationResponseTimeOut * 10, false))
                {
                    // m_deleteSuccess is written by whichever handler sets
                    // m_waitDeleteCurrentExperimentResponse. A signal with the flag still false
                    // returns FailedToDeleteFile.
                    if (m_deleteSuccess == true)
                    {
                        return InstrumentState.Yes;
                    }
                    else
                    {
                        return InstrumentState.FailedToDeleteFile;
                    }
                }
                else
                {
                    return InstrumentState.TimedOut;
                }
            }
            else
            {
                return InstrumentState.No;
            }
        }

        /// <summary>
        /// Stores whether FTP was enabled and releases the waiter.
        /// </summary>
        void instCommunicatorService_SocketFTPEnableResponse(object sender, SocketFTPEnableResponseEventArgs e)
        {
            m_isFTPEnable = e.Success;
            m_waitFTPEnableResponse.Set();
        }

        void instCommunicatorService_SocketTCPResponse(object sender, SocketTCPResponseEventArgs e)
        {
            // A null argument is logged and the handle is not set, so a waiter on
            // m_waitTCPResponse keeps waiting until its own timeout.
            if (e != null)
            {
                m_isTCPSuccess = e.Success;
                m_tcpResponse = e.ResponseMessage;

                m_waitTCPResponse.Set();
            }
            else
            {
                m_errorMessage = "Response received is null";
                Logger.LogToTemp(m_errorMessage);
                Logger.Log(m_errorMessage);
            }
        }

        void instCommunicatorService_SocketFTPFileResponse(object sender, SocketFTPFileResponseEventArgs e)
        {
            // The request type is parsed through its string form. An unparsable value falls back
            // to FileInUsedCheck, which selects the download-status table below.
            FTPFileStatusRequestMode mode = FTPFileStatusRequestMode.FileInUsedCheck;

            if (!Enum.TryParse(e.RequestType.ToString(), out mode))
            {
                mode = FTPFileStatusRequestMode.FileInUsedCheck;
            }

            // Validation checks use their own code table: FileValid maps to No while FileValidated
            // maps to Yes, and any unlisted code maps to No.
            if (mode == FTPFileStatusRequestMode.ValidationCheck)
            {
                switch (e.FileStatus)
                {
                    case (int)ValidationFTPFileCheckStatus.FileValid:
                        m_FTPfileStatus = InstrumentState.No;
                        break;

                    case (int)ValidationFTPFileCheckStatus.FileValidated:
                        m_FTPfileStatus = InstrumentState.Yes;
                        break;

                    case (int)ValidationFTPFileCheckStatus.FilenameTooLong:
                        m_FTPfileStatus = InstrumentState.FileNameTooLong;
                        break;

                    case (int)ValidationFTPFileCheckStatus.InvalidUserName:
                        m_FTPfileStatus = InstrumentState.InvalidUserName;
                        break;

                    default:
                        m_FTPfileStatus = InstrumentState.No;
                        break;
                }
            }
            else
            {
                // This table has no default case, so an unlisted status code leaves
                // m_FTPfileStatus as the previous response set it.
                switch (e.FileStatus)
                {
                    case (int)DownloadFTPFileStatus.FileValid:
                        m_FTPfileStatus = InstrumentState.Yes;
                        break;

                    case (int)DownloadFTPFileStatus.FileOpened:
                        m_FTPfileStatus = InstrumentState.FTPFileOpened;
                        break;

                    case (int)DownloadFTPFileStatus.FileRunning:
                        m_FTPfileStatus = InstrumentState.FTPFileRunning;
                        break;

                    case (int)DownloadFTPFileStatus.FileSaving:
                        m_FTPfileStatus = InstrumentState.FTPFileSavingInProgress;
                        break;

                    case (int)DownloadFTPFileStatus.NotExisted:
                        // An existence check reads "not there" as No, as the run screen's check does.
                        m_FTPfileStatus = mode == FTPFileStatusRequestMode.FileExistanceCheck ? InstrumentState.No : InstrumentState.DownloadFileNotExists;
                        break;
                }
            }

            // The waiter is released for every response, whatever table or code was used.
            m_waitFTPFileStatusResponse.Set();
        }

        void instCommunicatorService_SocketCopyDeleteExperimentFileResponse(object sender, SocketCopyDeleteExperimentFileResponseEventArgs e)
        {
            // The stored flag is the inverse of e.Status: a Status of true stores false.
            m_isCopyDeleteExperimentFile = !e.Status;
            m_waitCopyDeleteExperimentFileResponse.Set();            
        }

        void instCommunicatorService_SocketPendingFilesStatusChanged(object sender, SocketPendingFilesEventArgs e)
        {
            // Relays the pending-file counts and the user details field for field to this class's
            // own subscribers. Nothing is stored here.
            if (InstrumentPendingFilesNotification != null)
            {
                InstrumentPendingFilesNotification(this, new InstrumentPendingFilesArgs(e.InstrumentName, e.InstrumentIPAddress, e.PendingCFRFileCount, e.PendingNonCFRFileCount, 
                                                                                    e.RecenlytAddedFilename, e.RecenlytAddedFiletype, e.UserType, e.UserLevel, e.UserName, e.DatabaseName));
            }
        }

        /// <summary>
        /// Socket service instrument identification response handler
        /// </summary>
        /// <param name="sender">Object reference</param>
        /// <param name="e">SocketInstrumentIdentificationEventArgs reference</param>
        private void instCommunicatorService_SocketInstrumentIdentificationResponse(object sender, SocketInstrumentIdentificationEventArgs e)
        {
            // The responding address is recorded and the waiter released before compatibility is
            // worked out and the event raised, so a waiter may resume while this handler is still
            // running.
            m_lastResponseIPAddress = e.ServerIPAddress;

            m_waitInstrumentIdentification.Set();

            // Check to see if current PC App compatibility Version is higher or equal to received instrument representing Minimum PC Version
            // Targeted version should be from PC, not the FW responded from instrument
            Version PCAppVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

            bool isCompatVersion = true;
            // m_fwVer is a field, so the firmware version of the most recently identified
            // instrument stays available after this handler returns.
            m_fwVer = new Version(e.FWMajorVersion, e.FwMinorVersion, e.FWYearMonthRelease, e.FWDateRevision);
            Version minPCVer = new Version(e.MinPCMajorVersion, e.MinPCMinorVersion, e.MinPCYearMonthRelease, e.MinPCDateRevision);
            
            bool isMinimumVersion = compareVersion(minPCVer, PCAppVersion);

            InstrumentConnection connection = null;
            m_listInstrumentConnections.TryGetValue(e.ServerIPAddress, out connection);
            
            // A registered connection of type QPCRInstrument is treated as compatible without the
            // minimum-PC-version check. Any other case, including an unregistered address, uses
            // the result of compareVersion(minPCVer, PCAppVersion).
            if (connection != null && connection.CommunicatorType == CommunicatorServiceType.QPCRInstrument )
            {
                isCompatVersion = true;
            }
            else if (!isMinimumVersion) 
            {
                isCompatVersion = false;
            }

            /// Additional logic to check that PC application with FW 3.8 release should not be backward compatible
            if (e.FWMajorVersion == MinFW_AriaMx_Final.Major && e.FwMinorVersion == MinFW_AriaMx_Final.Minor)
            {
                // When the firmware's major and minor numbers match MinFW_AriaMx_Final, this
                // result replaces the earlier one outright, including for QPCRInstrument
                // connections.
                isCompatVersion = compareVersion(MinFW_AriaMx_Final, m_fwVer);
            }

            // The port comes from the registered connection, or is 0 when the address is not in
            // the registry.
            IInstrumentIdentification instrumentAdd = new InstrumentIdentification(e.InstrumentName,
                                                                                   e.InstrumentSerialNumber,
                                                                                   e.ServerIPAddress,
                                                                                   e.InstrumentSubnetMask,
                                                                                   e.InstrumentGatewayIPAddress,
                                                                                   e.InstrumentMACAddress,
                                                                                   connection != null ? connection.ServerPort : (ushort)0,
                                                                                   isCompatVersion);

            InstrumentIdentificationResponseEventArgs args = new InstrumentIdentificationResponseEventArgs(instrumentAdd);
            OnInstrumentIdentificationResponse(args);
        }

        private void socketService_SocketWellsTypeResponse(object sender, SocketWellsTypeResponseEventArgs e)
        {
            // Stores the plate's well count for the caller and releases the waiter on
            // m_waitWellsTypeResponse.
            InstrumentTotalWellsPerPlate = e.TotalWells;
            m_waitWellsTypeResponse.Set();
        }

        /// <summary>
        /// Socket service run time status changed handler
        /// </summary>
        /// <param name="sender">Object reference</param>
        /// <param name="e">SocketRuntimeStatusEventArgs reference</param>
        private void socketService_SocketRunTimeStatusChanged(object sender, SocketRuntimeStatusEventArgs e)
        {
            string instrIPAddress = e.RuntimeStatusData.ServerIPAddress;

            InstrumentConnection instrumentConn = null;
            m_listInstrumentConnections.TryGetValue(instrIPAddress, out instrumentConn);

            if (instrumentConn == null)
            {
                ActiveInstrumentConnection = "0.0.0.0";

                return;
            }

            // Only connections whose IsRunning is Yes or Pending are processed; any other state
            // ignores the packet.
            if ((instrumentConn.IsRunning != InstrumentState.Yes) &&
                (instrumentConn.IsRunning != InstrumentState.Pending))
            {
                return;
            }

            DataAvailable = e.RuntimeStatusData.DataAvailable;
            AccessDoorClosed = e.RuntimeStatusData.AccessDoorClosed;

            CurrentExperimentRunStatus = GetExperimentRunStatus(e.RuntimeStatusData.RunPauseStatus);
            // A paused status marks the connection ExperimentPaused, but unless the status is
            // RunIncubate processing continues, and IsRunning is set to Yes further down.
            if (CurrentExperimentRunStatus == ExperimentRunStatus.RunPaused)
            {
                Paused = true;

                instrumentConn.IsRunning = InstrumentState.ExperimentPaused;
            }

            // An incubate status returns before PreRunWaiting is updated, before any pending
            // waiter is released and before any event is raised.
            if (CurrentExperimentRunStatus == ExperimentRunStatus.RunIncubate)
            {
                return;
            }

            PreRunWaiting = (CurrentExperimentRunStatus == ExperimentRunStatus.PreRunWaiting);
            // While waiting before the run, the status data byte is read as warm-up progress.
            if (PreRunWaiting)
            {
                WarmupProgress = e.RuntimeStatusData.DataByte;
            }


            // The first processed status after a run start, while IsRunning is still Pending,
            // releases the waiter on m_waitRunStatusResponse. The state then becomes Yes just
            // below.
            if (instrumentConn.IsRunning == InstrumentState.Pending)
            {
                m_waitRunStatusResponse.Set();
            }

            instrumentConn.Connected = InstrumentState.Yes;
            instrumentConn.IsRunning = InstrumentState.Yes;
            // A running instrument is marked unavailable, and this client is marked as holding
            // capture.
            instrumentConn.InstrumentAvailable = InstrumentState.No;

            HasCapture = InstrumentState.Yes;

            ExperimentStatus expStatus = new ExperimentStatus(CurrentExperimentRunStatus,
                                                                e.RuntimeStatusData.AcquiringData,
                                                                e.RuntimeStatusData.DataAvailable,
                                                                e.RuntimeStatusData.AccessDoorClosed,
                                                                e.RuntimeStatusData.PauseRunCommanded);

            RuntimeStatus status = new RuntimeStatus(e.RuntimeStatusData.RemainingRunTime,
                                                      expStatus,
                                                      e.RuntimeStatusData.InstrumentFault,
                                                      e.RuntimeStatusData.CFRFiles,
                                                      e.RuntimeStatusData.NonCFRFiles);

            // The cycling status and runtime message are also kept in fields, so the latest values
            // stay readable after the event.
            m_thermalCyclingStatus = new ThermalCyclingStatus(e.RuntimeStatusData.Segment,
                                                                e.RuntimeStatusData.Cycle,
                                                                e.RuntimeStatusData.Plateau,
                                                                e.RuntimeStatusData.IsRamp,
                                                                e.RuntimeStatusData.LeftTemperature,
                                                                e.RuntimeStatusData.RightTemperature,
                                                                e.RuntimeStatusData.DataByte);
            m_runtimeMessage = new RuntimeMessage(status, m_thermalCyclingStatus);

            RuntimeStatusEventArgs args = new RuntimeStatusEventArgs(m_runtimeMessage);
            OnRuntimeStatusChanged(args);

            // update the temp graph
            if (!e.RuntimeStatusData.IsRamp && e.RuntimeStatusData.Plateau == 0)
            {
                m_leftTemp1.Add(e.RuntimeStatusData.Cycle, e.RuntimeStatusData.LeftTemperature);
                m_rightTemp1.Add(e.RuntimeStatusData.Cycle, e.RuntimeStatusData.RightTemperature);
            }
            else if (!e.RuntimeStatusData.IsRamp && e.RuntimeStatusData.Plateau == 1)
            {
                m_leftTemp2.Add(e.RuntimeStatusData.Cycle, e.RuntimeStatusData.LeftTemperature);
                m_rightTemp2.Add(e.RuntimeStatusData.Cycle, e.RuntimeStatusData.RightTemperature);
            }
            else if (!e.RuntimeStatusData.IsRamp && e.RuntimeStatusData.Plateau == 2)
            {
                m_leftTemp3.Add(e.RuntimeStatusData.Cycle, e.RuntimeStatusData.LeftTemperature);
                m_rightTemp3.Add(e.RuntimeStatusData.Cycle, e.RuntimeStatusData.RightTemperature);
            }
        }

        void socketService_SocketInstrumentConnectionStatusChanged(object sender, SocketInstrumentConnectionEventArgs e)
        {
            // Wraps the connection-slot details in the public args type and raises the event. No
            // state is changed.
            InstrumentConnectionStatus connectionStatus = new InstrumentConnectionStatus(e.ConnectionNumber,
                                                                                         e.Connected,
                                                                                         e.Active,
                                                                                         e.Captured,
                                                                                         e.ClientIPAddress,
                                                                                         e.ProcessID,
                                                                                         e.ClientMACAddress);

            InstrumentConnectionStatusEventArgs args = new InstrumentConnectionStatusEventArgs(connectionStatus);
            OnInstrumentConnectionResponse(args);
        }

        /// <summary>
        /// Updates capture, monitor and release state from one combined response, sets
        /// m_captureReleaseState from the status codes, and always releases
        /// m_waitCaptureReleaseResponse at the end.
        /// </summary>
        void socketService_SocketInstrumentCaptureMonitorReleaseResponse(object sender, SocketInstrumentCaptureMonitorReleaseResponseEventArgs e)
        {
            if (e.IsCapture)
            {
                // The number is 1 only for a successful capture that is not a release, and 0
                // otherwise. That number is cast to InstrumentState and compared with Yes.
                int stateNumber = (e.CaptureSuccess == true && e.IsRelease == false ? 1 : 0);
                InstrumentState captureRelease = (InstrumentState)stateNumber;

                if (InstrumentState.Yes == captureRelease)
                {
                    // A successful capture makes this instrument both the active connection and
                    // the last known good one. The port is recorded only if the address is in the
                    // registry.
                    ActiveInstrumentConnection = e.ServerIPAddress;
                    LastKnownGoodConnectionAddress = e.ServerIPAddress;
                    if (m_listInstrumentConnections.ContainsKey(e.ServerIPAddress))
                    {
                        LastKnownGoodConnectionPort = m_listInstrumentConnections[e.ServerIPAddress].ServerPort;
                    }
                   
                    HasCapture = captureRelease;
                }
                else if (e.ServerIPAddress == ActiveInstrumentConnection)
                {
                    HasCapture = captureRelease;
                }
                else if (e.IsRelease && e.CaptureSuccess)
                {
                    m_listInstrumentConnections[e.ServerIPAddress].InstrumentAvailable = InstrumentState.Yes;
                }
            }

            if (e.IsMonitor)
            {
                int stateNumber = (e.MonitorSuccess == true && e.IsRelease == false ? 1 : 0);
                InstrumentState monitorRelease = (InstrumentState)stateNumber;

                // A successful monitor makes the instrument active, and a monitor release clears
                // the active address whatever its success flag.
                if (InstrumentState.Yes == monitorRelease)
                {
                    ActiveInstrumentConnection = e.ServerIPAddress;
                }
                else if (e.IsRelease && e.IsMonitor)
                {
                    ActiveInstrumentConnection = "0.0.0.0";
                }
            }

            if (e.IsCapture && !e.IsRelease)
            {
                // Capture status codes 0 to 7 each map to a named state. An unlisted code leaves
                // m_captureReleaseState as the last response set it.
                switch (e.CaptureStatus)
                {
                    case 0:
                        m_captureReleaseState = InstrumentState.Yes;
                        break;

                    case 1:
                        m_captureReleaseState = InstrumentState.Capture_LowDiskSpace;
                        break;

                    case 2:
                        m_captureReleaseState = InstrumentState.Capture_UserType_NotExist;
                        break;

                    case 3:
                        m_captureReleaseState = InstrumentState.Capture_UserFolder_NotExist;
                        break;

                    case 4:
                        m_captureReleaseState = InstrumentState.Capture_Unavailable;
                        break;

                    case 5:
                        m_captureReleaseState = InstrumentState.Capture_Available;
                        break;

                    case 6:
                        m_captureReleaseState = InstrumentState.Capture_NotOwner;
                        break;

                    case 7:
                        m_captureReleaseState = InstrumentState.Capture_Diagnostic;
                        break;
                }
            }

            // This block runs after the capture block, so a response with both IsCapture and
            // IsMonitor set ends with the monitor result.
            if (e.IsMonitor && !e.IsRelease)
            {
                switch (e.MonitorStatus)
                {
                    case 0:
                        m_captureReleaseState = InstrumentState.Yes;
                        break;

                    case 1:
                        m_captureReleaseState = InstrumentState.Monitor_LowDiskSpace;
                        break;

                    case 2:
                        m_captureReleaseState = InstrumentState.Monitor_UserType_NotExist;
                        break;

                    case 3:
                        m_captureReleaseState = InstrumentState.Monitor_UserFolder_NotExist;
                        break;

                    case 4:
                        m_captureReleaseState = InstrumentState.Monitor_Unavailable;
                        break;

                    case 5:
                        m_captureReleaseState = InstrumentState.Monitor_Available;
                        break;

                    case 6:
                        m_captureReleaseState = InstrumentState.Monitor_NotOwner;
                        break;
                    case 7:
                        m_captureReleaseState = InstrumentState.Monitor_Diagnostic;
                        break;
                }
            }

            if (e.IsRelease)
            {
                // A release reads MonitorStatus even for a capture release, and only code 5
                // changes the state. Any other code leaves the earlier value.
                switch (e.MonitorStatus)
                {
                    case 5:
                        m_captureReleaseState = InstrumentState.Release_Available;
                        break;
                }
            }

            m_waitCaptureReleaseResponse.Set();
        }

        private void socketService_SocketFirmwareResponse(object sender, SocketFirmwareResponseEventArgs e)
        {
            // The firmware event is raised before the waiter is released, so subscribers run
            // first. The null check allows for the handle not having been created.
            FirmwareResponse fwResp = new FirmwareResponse(e.IPAddress, e.MajorVersion, e.MinorVersion, e.YearMonth, e.DayRev);
            FirmwareResponseEventArgs args = new FirmwareResponseEventArgs(fwResp);
            OnFirmwareResponse(args);

            // check if any one is still waiting for version response and if yes, release that lock.
            if (m_waitFirmwareVersionResponse != null)
            {
                m_waitFirmwareVersionResponse.Set();
            }           
        }

        private void socketService_SocketExperimentDataPacketResponse(object sender, SocketExperimentDataPacketEventArgs e)
        {
            // During a monitor-run request, packets are queued in arrival order instead of being
            // passed on.
            if (IsRequestingMonitorRun)
            {
                m_dataPacketWhileRequestMonitor.Enqueue(e);
                return;
            }

            OnReceivedDataPacket(e);
        }

        private void socketService_SocketEstimatedRunTimeResponse(object sender, SocketEstimatedRunTimeResponseEventArgs e)
        {
            // Stores the run time and releases the waiter on m_waitEstimatedRunTimeResponse.
            EstimatedRunTime = e.RunTime;
            m_waitEstimatedRunTimeResponse.Set();
        }

        /// <summary>
        /// Handler for socket MOP equipment status response
        /// </summary>
        /// <param name="sender">Object reference</param>
        /// <param name="e">SocketMOPEquipmentStatusEventArgs reference</param>
        void instCommunicatorService_SocketMOPEquipmentStatusChanged(object sender, SocketMOPEquipmentStatusEventArgs e)
        {
            // The requester is released before the monitor-run check, so a caller waiting for this
            // address is freed even while the rest of the update is skipped.
            if (e.ServerIPAddress == m_reqEquipStatus_IPAddress)
            {
                m_waitReqEquipmentStatus.Set();
            }

            if (IsRequestingMonitorRun)
            {
                return;
            }

            string instrIPAddress = e.ServerIPAddress;

            InstrumentConnection instrumentConn = null;
            m_listInstrumentConnections.TryGetValue(instrIPAddress, out instrumentConn);

            if (instrumentConn == null)
            {
                return;
            }

            // An instrument reporting this client as its monitor becomes the active connection
            // before the active-only fields below are updated.
            if (e.MonitoredClient)
            {
                ActiveInstrumentConnection = instrIPAddress;
            }

            // Errors from an earlier error notification are dropped once a status reports no
            // fault.
            if (!e.InstrumentFault && instrumentConn.EquipmentErrorList.Count > 0)
            {
                instrumentConn.EquipmentErrorList.Clear();
            }

            // The class-level door, position, initialization and readiness flags follow only the
            // active instrument. Status from other instruments updates just their own connection.
            if (ActiveInstrumentConnection == instrIPAddress)
            {
                DataAvailable = e.DataAvailable;
                AccessDoorClosed = e.AccessDoorClosed;
                HomePositionIsSet = e.HomePositionInSet;
                DetectorAccessPositionPresent = e.DetectorAccessPositionPresent;
                InitializeInProgress = e.InitializeInProgress;
                if (InitializeInProgress)
                {
                    InitProgress = e.DataByte;
                }
                AssayDefinitionDefined = e.AssayDefinitionDefined;
                ReadyToRun = e.ReadyToRun;
                PreRunWaiting = false;

                // assign assay definition event
                if (AssayDefinitionDefined)
                {
                    // The assay-defined event is set here only; nothing in this handler resets it.
                    m_assayDefinedEvent.Set();
                }
            }

            // A connection still Pending releases the waiter on m_waitExperimentStatusResponse.
            // IsRunning is not changed by this handler.
            if (instrumentConn.IsRunning == InstrumentState.Pending)
            {
                m_waitExperimentStatusResponse.Set();
            }

            InstrumentDiagnosticType type = InstrumentDiagnosticType.None;
            Enum.TryParse(e.DiagnosticType.ToString(), out type);

            EquipmentStatus equipStatus = new EquipmentStatus(instrIPAddress,
                                                               e.AccessDoorClosed,
                                                               e.HomePositionInSet,
                                                               e.DetectorAccessPositionPresent,
                                                               e.InitializeInProgress,
                                                               e.HardwareTestCalibrateInProgress,
                                                               e.ExperimentInProgress,
                                                               e.InstrumentAvailable,
                                                               e.PrimedClient,
                                                               e.MonitorAvailable,
                                                               e.MonitoredClient,
                                                               e.MonitoredAllow,
                                                               e.DataAvailable,
                                                               e.AssayDefinitionDefined,
                                                               e.ReadyToRun,
                                                               e.InstrumentFault,
                                                               e.DataByte,
                                                               e.RemainingRunTime,
                                                               e.CFRPendingFiles,
                                                               e.NonCFRPendingFiles,
                                                               e.UserType,
                                                               e.UserLevel,
                                                               e.UserName,
                                                               e.DatabaseName,
                                                               (InstrumentDiagnosticType)e.DiagnosticType,
                                                               e.LowDiskSpace,
                                                               e.ApplicationVersion);

            instrumentConn.EquipmentStatus = equipStatus;

            EquipmentStatusEventArgs args = new EquipmentStatusEventArgs(equipStatus);

            // Unparsable level and type strings fall back to None and Instrument. Only a CFR user
            // type makes the primed user a CFR user.
            InstrumentUserLevel dataLevel = InstrumentUserLevel.None;
            if (!Enum.TryParse(e.UserLevel.ToString(), out dataLevel))
            {
                dataLevel = InstrumentUserLevel.None;
            }

            InstrumentUserType userType = InstrumentUserType.Instrument;
            if (!Enum.TryParse<InstrumentUserType>(e.UserType.ToString(), out userType))
            {
                userType = InstrumentUserType.Instrument;
            }

            // The primed user is overwritten on every status, even when the status carries an
            // empty user name.
            instrumentConn.PrimedUserInfo.UserName = e.UserName;
            instrumentConn.PrimedUserInfo.UserLevel = dataLevel;
            instrumentConn.PrimedUserInfo.IsCFRUser = (userType == InstrumentUserType.CFR);
            instrumentConn.PrimedUserInfo.CFRDatabaseName = e.DatabaseName;

            // The monitored user is requested again for each status that reports this client as
            // monitor.
            if (e.MonitoredClient)
            {
                RequestMonitoredUser(instrumentConn.ServerIP);
            }

            // The event is raised last, after the connection's status and primed user are updated,
            // so subscribers see the new values.
            OnEquipmentStatusChanged(args);  
        }

        void socketService_SocketDyeConfigStatusChanged(object sender, SocketDyeConfigStatusResponseEventArgs e)
        {
            // The dye status is kept in a field, the event raised, and then any waiter released.
            m_dyeConfigurationStatus = new DyeConfigurationStatus(e.Dyes);
            DyeConfigurationEventArgs args = new DyeConfigurationEventArgs(m_dyeConfigurationStatus);
            OnDyeConfigurationStatusResponse(args);

            if(m_waitDyeCfgResponse != null)
            {
                m_waitDyeCfgResponse.Set();
            }
        }

        /// <summary>
        /// Handler for socket service discovery status response
        /// </summary>
        /// <param name="sender">Object reference</param>
        /// <param name="e">SocketDiscoverEventArgs reference</param>
        void socketService_SocketDiscoverStatusChanged(object sender, SocketDiscoverEventArgs e)
        {
            // Check to see if current PC App compatibility Version is higher or equal to received instrument representing Minimum PC Version
            // Targeted version should be from PC, not the FW responded from instrument
            Version PCAppVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            // As in the identification handler, the instrument is compatible unless a check below
            // says otherwise.
            bool isCompatVersion = true;
            Version fwVer = new Version(e.FWMajorVersion, e.FwMinorVersion, e.FWYearMonthRelease, e.FWDateRevision);
            Version minPCVer = new Version(e.MinPCMajorVersion, e.MinPCMinorVersion, e.MinPCYearMonthRelease, e.MinPCDateRevision);
            
            bool isMinimumVersion = compareVersion(minPCVer, PCAppVersion);

            if (!isMinimumVersion)
            {
                isCompatVersion = false;
            }

            /// Additional logic to check that PC application with FW 3.8 release should not be backward compatible
            if (e.FWMajorVersion == MinFW_AriaMx_Final.Major && e.FwMinorVersion == MinFW_AriaMx_Final.Minor)
            {
                isCompatVersion = compareVersion(MinFW_AriaMx_Final, fwVer);
            }

            // Discovery adds a third check: the instrument's application version must equal the
            // configured "ApplicationVersion" setting.
            string appVersion = Agilent.AriaMx.Configuration.AriaMxConfigurationManager.Current.GetAppSetting("ApplicationVersion");

            // String.Equals here is an ordinal, case-sensitive comparison. A mismatch marks the
            // instrument incompatible even when both version checks passed.
            if (!appVersion.Equals(e.ApplicationVersion))
            {
                isCompatVersion = false;
            }

            IInstrumentIdentification instrumentAdd = new InstrumentIdentification(e.InstrumentName,
                                                                                   e.InstrumentSerialNumber,
                                                                                   e.InstrumentIPAddress,
                                                                                   e.InstrumentSubnetMask,
                                                                                   e.InstrumentGatewayMask,
                                                                                   e.InstrumentMACAddress,
                                                                                   e.InstrumentCommunicationPort,
                                                                                   isCompatVersion);

            DiscoveryEventArgs args = new DiscoveryEventArgs(instrumentAdd);
            OnDiscovery(args);
        }

        /// <summary>
        /// Handler for discoonnect response
        /// </summary>
        /// <param name="sender">Object reference</param>
        /// <param name="e">SocketDisconnectionEventArgs reference</param>
        void socketService_SocketDisconnectStatusChanged(object sender, SocketDisconnectEventArgs e)
        {
            // During a monitor-run request a disconnect of the active instrument is stored in
            // m_disConnectEvent, and the rest of the handler still runs.
            if (IsRequestingMonitorRun && e.IPAddress == ActiveInstrumentConnection)
            {
                m_disConnectEvent = e;
            }

            InstrumentConnection instrumentConn = null;
            m_listInstrumentConnections.TryGetValue(e.IPAddress, out instrumentConn);

            if (instrumentConn == null)
            {
                return;
            }

            instrumentConn.Connected = InstrumentState.No;

            // Losing the active instrument clears the active address and this client's capture.
            if (ActiveInstrumentConnection == e.IPAddress)
            {
                ActiveInstrumentConnection = "0.0.0.0";
                HasCapture = InstrumentState.No;
            }

            ConnectStatus connectStatus = new ConnectStatus(e.IPAddress, e.ConnectionPort, false, e.Success);
            ConnectStatusEventArgs args = new ConnectStatusEventArgs(connectStatus);
            OnConnectStatusChanged(args);

            // A run that was active or pending ends with LostConnection. IsRunning is set to No
            // before the event is raised, so subscribers already see no run.
            if (instrumentConn.IsRunning == InstrumentState.Yes ||
               instrumentConn.IsRunning == InstrumentState.Pending)
            {
                RunCompleteEventArgs tempArgs = new RunCompleteEventArgs(InstrumentState.LostConnection, false, e.IPAddress);
                instrumentConn.IsRunning = InstrumentState.No;

                // create an empty status
                RuntimeStatus status = new RuntimeStatus(
                                                          0,
                                                          new ExperimentStatus(ExperimentRunStatus.RunIdle, false, false, true, false),
                                                          false,
                                                          0,
                                                          0);
                m_runtimeMessage = new RuntimeMessage(status, new ThermalCyclingStatus(0, 0, 0, true, 0d, 0d, 0d));
                OnRunCompleteStatusChanged(tempArgs);
                CurrentRunningExperimentKey = string.Empty;
                SetDefaultPlateBlockType();
            }
            // Every registered instrument that disconnects is removed from the registry at the
            // end, after the events have been raised.
            RemoveDisconnectedInstrumentFromList(e.IPAddress);
        }

        /// <summary>
        /// Connect status changed event handler
        /// </summary>
        /// <param name="sender">Object reference</param>
        /// <param name="e">SocketConnectEventArgs reference</param>
        void socketService_SocketConnectStatusChanged(object sender, SocketConnectEventArgs e)
        {
            // As with disconnects, a connect event for the active instrument during a monitor-run
            // request is also kept in m_connentEvent.
            if (IsRequestingMonitorRun && e.IPAddress == ActiveInstrumentConnection)
            {
                m_connentEvent = e;
            }

            InstrumentConnection instrumentConn;
            m_listInstrumentConnections.TryGetValue(e.IPAddress, out instrumentConn);
            if (instrumentConn == null)
            {
                return;
            }

            // e.Success is an int compared with the Success response code. Any other value counts
            // as a failed connect.
            if ((int)CommunicationEventResponseCode.Success == e.Success)
            {
                instrumentConn.Connected = InstrumentState.Yes;
                instrumentConn.InstrumentAvailable = InstrumentState.Yes;
            }
            else
            {
                if (true == m_listInstrumentConnections.ContainsKey(e.IPAddress))
                {
                    instrumentConn.Connected = InstrumentState.No;
                    instrumentConn.InstrumentAvailable = InstrumentState.No;
                    // The failed connection is removed from the registry, but the local reference
                    // still supplies the Connected value for the event below.
                    RemoveDisconnectedInstrumentFromList(e.IPAddress);
                }
            }            

            // The reported connected flag comes from the connection state just set, so a failed
            // connect reports false.
            ConnectStatus connectStatus = new ConnectStatus(e.IPAddress, e.ConnectionPort,
                                                            instrumentConn.Connected == InstrumentState.Yes, e.Success);
            
            ConnectStatusEventArgs args = new ConnectStatusEventArgs(connectStatus);
            OnConnectStatusChanged(args);
        }

       void instCommunicatorService_SocketInstrumentErrorNotification(object sender, SocketInstrumentErrorNotificationEventArgs e)
        {
            string instrIPAddress = e.ServerIPAddress;

            InstrumentConnection instrumentConn = null;
            m_listInstrumentConnections.TryGetValue(e.ServerIPAddress, out instrumentConn);
            if (instrumentConn == null)
            {
                return;
            }

            // The error list is rebuilt from scratch, so it holds only the errors in the latest
            // notification, each key mapped through GetInstrumentErrorCode.
            instrumentConn.EquipmentErrorList.Clear();

            foreach (var error in e.Errors)
            {
                var errCode = GetInstrumentErrorCode(error.Key);

                instrumentConn.EquipmentErrorList.Add(new EquipmentErrorStatus(error.Value, errCode));
            }

            // The args receive the error list of the connection just rebuilt; the registry lookup
            // returns the same connection.
            InstrumentErrorNotificationEventArgs args = new InstrumentErrorNotificationEventArgs(instrIPAddress, m_listInstrumentConnections[instrIPAddress].
                                                         EquipmentErrorList);

            OnInstrumentErrorNotification(args);
        }

        void instCommunicatorService_SocketInstrumentMonitorReleaseResponse(object sender, SocketInstrumentMonitorReleaseResponseEventArgs e)
        {
            // As in the combined capture handler, 1 means a successful monitor that is not a
            // release. A successful release clears the active address, and a failed one leaves it
            // unchanged.
            int stateNumber = (e.Success == true && e.Release == false ? 1 : 0);
            InstrumentState monitorRelease = (InstrumentState)stateNumber;

            if (InstrumentState.Yes == monitorRelease)
            {
                ActiveInstrumentConnection = e.ServerIPAddress;
            }
            else if (e.Release && e.Success)
            {
                ActiveInstrumentConnection = "0.0.0.0";
            }

            m_waitMonitorReleaseResponse.Set();
        }

        void instCommunicatorService_SocketInstrumentBroadcast(object sender, SocketInstrumentBroadcastEventArgs e)
        {
            // Relays the instrument's broadcast message to subscribers without storing anything.
            if (InstrumentBroadcast != null)
            {
                InstrumentBroadcast(this, new InstrumentBroadcastEventArgs(e.InstrumentIPAddress, e.Message));
            }
        }

        void instCommunicatorService_RunningExperimentFileNameMessage(object sender, SocketRunningFilenameEventArgs e)
        {
            // Stores the running file name for the caller and releases the waiter on
            // m_waitRunningExperimentFilename.
            m_currentRunningExperimentName = e.RunningFilename;
            m_waitRunningExperimentFilename.Set();
        }
        #endregion
    }
}
