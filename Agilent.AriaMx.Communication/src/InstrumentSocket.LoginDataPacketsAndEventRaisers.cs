/*
 * Carries out the instrument-facing requests and notifications of InstrumentSocket. Login,
 * user-query, missing-data and running-file requests go through the communicator service for the
 * instrument's address, and the synchronous ones block on a wait handle until it is set or
 * m_communicationResponseTimeOut elapses. Incoming fluorescence packets are reshaped into six
 * per-channel plate matrices, sized by the current plate block type, and raised through
 * ExperimentDataChanged. A background drain replays packets and deferred abort, connect and
 * disconnect events that were queued during a monitor request. RunCompleted resets run state once
 * per run, and helpers encrypt passwords, read configuration defaults, frame byte parameter lists
 * and query firmware before locating IQT experiment files.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.QPCRSimulator;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Communication
{
    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {
        #region IInstrumentConnector

        /// <summary>
        /// Request the login of the specified user with specified password.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public InstrumentState RequestUserLogin(string serverIPAddress, string userName, string password)
        {
            // Only addresses already in m_listInstrumentConnections can log in; an unknown address
            // returns No without any request being sent.
            if (!m_listInstrumentConnections.ContainsKey(serverIPAddress))
            {
                return InstrumentState.No;
            }

            var selectedInstrumentConnection = m_listInstrumentConnections[serverIPAddress];
            selectedInstrumentConnection.IsIQTExperiment = false;
            // Any earlier login for this address is dropped first, so after the wait the presence
            // of an entry is the success signal, and a failed or timed-out attempt leaves the
            // address logged out.
            if (m_loggedInInstrumentInfo.ContainsKey(serverIPAddress))
            {
                m_loggedInInstrumentInfo.Remove(serverIPAddress);
            }
            string guestUserName = "Guest";
            // The exact, case-sensitive name Guest is accepted locally with Guest level and is
            // never sent to the instrument.
            if (userName == guestUserName)
            {
                m_loggedInInstrumentInfo.Add(serverIPAddress, new UserInfo() { UserName = guestUserName, UserLevel = InstrumentUserLevel.Guest, Password = password });
                return InstrumentState.Yes;
            }

            ICommunicatorService instrumentDevice = GetCommunicatorService(serverIPAddress);
            if (instrumentDevice == null)
            {
                return InstrumentState.No;
            }

            // m_currentLoginStatus is set to -1 and the wait handle reset before sending, so a
            // status or signal left from an earlier request cannot be read as this reply;
            // RequestCFRUserLogin resets and waits on the same two fields.
            m_currentLoginStatus = -1;
            // The plain password is kept in m_loginUserPassword, while only the EncryptPassword
            // result is passed to the communicator service.
            m_loginUserPassword = password;
            m_waitUserLoginResponse.Reset();
            instrumentDevice.RequestUserLogin(serverIPAddress, userName, EncryptPassword(password));
            // Blocks the calling thread for up to m_communicationResponseTimeOut; false from
            // WaitOne means no signal arrived in time and maps to TimedOut.
            if (m_waitUserLoginResponse.WaitOne(m_communicationResponseTimeOut, false))
            {
                if (m_loggedInInstrumentInfo.ContainsKey(serverIPAddress))
                {
                    return InstrumentState.Yes;
                }
                else
                {
                    // With no entry added, the status code picks the failure: 1 gives
                    // InvalidUserName, 2 gives InvalidPassword, and -1 or any other value gives
                    // plain No.
                    if (m_currentLoginStatus == 1)
                    {
                        return InstrumentState.InvalidUserName;
                    }
                    else if (m_currentLoginStatus == 2)
                    {
                        return InstrumentState.InvalidPassword;
                    }
                    else
                    {
                        return InstrumentState.No;
                    }
                }
            }
            else
            {
                return InstrumentState.TimedOut;
            }
        }

        /// <summary>
        /// Sends network authentication request to Instrument
        /// </summary>
        /// <param name="instrumentIPAddress"></param>
        /// <param name="userName"></param>
        /// <param name="userLevel"></param>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public InstrumentState RequestCFRUserLogin(string instrumentIPAddress, string userName, InstrumentUserLevel userLevel, string databaseName)
        {
            if (!m_listInstrumentConnections.ContainsKey(instrumentIPAddress))
            {
                return InstrumentState.No;
            }

            var selectedInstrumentConnection = m_listInstrumentConnections[instrumentIPAddress];
            // IsIQTExperiment is set from the requested level before the login is attempted, so it
            // stays changed even if the login then fails or times out.
            if (userLevel == InstrumentUserLevel.IQT)
            {
                selectedInstrumentConnection.IsIQTExperiment = true;
            }
            else
            {
                selectedInstrumentConnection.IsIQTExperiment = false;
            }
            
            if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
            {
                m_loggedInInstrumentInfo.Remove(instrumentIPAddress);
            }

            //When the service is running on the same machine,
            //the login is accepted without communication with the instrument
            if (instrumentIPAddress == PC_IPAddress)
            {
                m_loggedInInstrumentInfo.Add(instrumentIPAddress, new UserInfo() { UserName = userName, UserLevel = userLevel, CFRDatabaseName = databaseName });
                return InstrumentState.Yes;
            }
            
            ICommunicatorService instrumentDevice = GetCommunicatorService(instrumentIPAddress);
            
            if (instrumentDevice == null)
            {
                return InstrumentState.No;
            }

            // Same reset, send and wait sequence as RequestUserLogin, but the result only
            // distinguishes Yes, No and TimedOut; m_currentLoginStatus is not read afterwards.
            m_currentLoginStatus = -1;
            m_waitUserLoginResponse.Reset();
            // The user level is sent as its integer enum value.
            instrumentDevice.RequestCFRUserLogin(instrumentIPAddress, userName, (int)userLevel, databaseName);
            if (m_waitUserLoginResponse.WaitOne(m_communicationResponseTimeOut, false))
            {
                if (m_loggedInInstrumentInfo.ContainsKey(instrumentIPAddress))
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

        /// <summary>
        /// Request the specified instrument to return the monitored user.
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <returns></returns>
        public InstrumentState RequestMonitoredUser(string serverIPAddress)
        {
            if (!m_listInstrumentConnections.ContainsKey(serverIPAddress))
            {
                return InstrumentState.No;
            }

            ICommunicatorService instrumentDevice = GetCommunicatorService(serverIPAddress);
            // Yes means only that the request was handed to the communicator service; this method
            // does not wait for any reply.
            if (instrumentDevice != null)
            {
                instrumentDevice.RequestMonitoredUser(serverIPAddress);
                return InstrumentState.Yes;
            }
            else
            {
                return InstrumentState.No;
            }
        }

        /// <summary>
        /// Request the specified instrument to return the Pimed operator. Know as the current session user.
        /// </summary>
        /// <param name="serverIPAddress"></param>
        /// <returns></returns>
        public InstrumentState RequestPrimedUser(string serverIPAddress)
        {
            if (!m_listInstrumentConnections.ContainsKey(serverIPAddress))
            {
                return InstrumentState.No;
            }

            ICommunicatorService instrumentDevice = GetCommunicatorService(serverIPAddress);
            // As with RequestMonitoredUser, Yes reports that the request was sent, not that the
            // primed user was received.
            if (instrumentDevice != null)
            {
                instrumentDevice.RequestPrimedUser(serverIPAddress);
                return InstrumentState.Yes;
            }
            else
            {
                return InstrumentState.No;
            }
        }

        //3.0tcp used for instrument broadcast
        public void ListenInstrumentBroadcast(bool activate)
        {
                if (activate)
                {
                    m_instrumentCommunicatorService[CommunicatorServiceType.DotNetSocket].StartListenBroadcast("255.255.255.255", 60710);
                }
                else
                {
                    m_instrumentCommunicatorService[CommunicatorServiceType.DotNetSocket].StopListenBroadcast("255.255.255.255", 60710);
                }
        }

        /// <summary>
        /// Response to Stop command, this flag and attributes are set to idle status
        /// </summary>
        /// <param name="runCompleteState"></param>
        private void RunCompleted(string serverIPAddress, InstrumentState runCompleteState, bool discardData)
        {
            //3.0tcp If RunCompleted already fired, don't fire it again
            if (!m_listInstrumentConnections.ContainsKey(serverIPAddress) || m_listInstrumentConnections[serverIPAddress].IsRunning == InstrumentState.No)
            {
                // Guard: an unknown address, or a connection whose IsRunning is already No,
                // returns here, so a second completion for the same run raises nothing.
                return;
            }
            
            var selectedInstrumentConnection = m_listInstrumentConnections[serverIPAddress];
            // IsRunning is cleared before the event is raised, so a handler that leads to
            // RunCompleted being called again stops at the guard above.
            selectedInstrumentConnection.IsRunning = InstrumentState.No;
            RunCompleteEventArgs e = new RunCompleteEventArgs(runCompleteState, discardData, serverIPAddress);
            // m_runtimeMessage is replaced by a RunIdle snapshot built from zeros, so status read
            // after the run does not carry the last live values.
            var defaultExptStatus = new ExperimentStatus(ExperimentRunStatus.RunIdle, false, false, true, false);
            var runtimeStatus = new RuntimeStatus(0, defaultExptStatus, false, 0, 0);
            m_runtimeMessage = new RuntimeMessage(runtimeStatus, new ThermalCyclingStatus(0, 0, 0, true, 0, 0, 0));
            OnRunCompleteStatusChanged(e);
            // The running key is cleared and the configured plate block type restored only after
            // the event, so handlers still see the finished run's key and block type.
            CurrentRunningExperimentKey = string.Empty;
            SetDefaultPlateBlockType();
            
            //After running or aborting experiment, 
            //the monitored operator is still the one who started the experiment
            //thus need to reset the monitored operator info
            selectedInstrumentConnection.PrimedUserInfo.ResetUserInfo();

            selectedInstrumentConnection.IsRunning = InstrumentState.No;
            // The instrument is marked available again only as the last step of the reset.
            selectedInstrumentConnection.InstrumentAvailable = InstrumentState.Yes;
        }

        /// <summary>
        /// Append number to Monitored Experiment File Name
        /// </summary>
        /// <param name="experimentFilePath"></param>
        /// <returns></returns>
        public string AppendNumberToMonitoredExperimentFileName(string experimentFilePath)
        {
            try
            {
                // Only backslash separators are recognised; a path without one is returned
                // unchanged and no file is touched. Example: C:\Exp\run.amxd splits into folder
                // C:\Exp and name run.amxd, and AppendNumberToFileName picks the new name inside
                // that folder.
                int indexOfLast = experimentFilePath.LastIndexOf(@"\");
                if (indexOfLast != -1)
                {
                    string experimentNameWithExtension = experimentFilePath.Substring(indexOfLast + 1, experimentFilePath.Length - (indexOfLast + 1));
                    string experimentRootFolder = experimentFilePath.Substring(0, indexOfLast);
                    string experimentName = AppendNumberToFileName(experimentNameWithExtension, experimentRootFolder);
                    string newExpFile = string.Format(@"{0}\{1}", experimentRootFolder, experimentName);
                    // m_experimentFileNameToMonitor is updated before the copy, so it already
                    // names the new file if the copy or delete then throws.
                    m_experimentFileNameToMonitor = newExpFile;
                    // Copy with overwrite followed by delete acts as a rename that replaces any
                    // existing file with the new name.
                    System.IO.File.Copy(experimentFilePath, newExpFile, true);
                    System.IO.File.Delete(experimentFilePath);

                    return m_experimentFileNameToMonitor;
                }
            }
            catch (Exception ex)
            {
                // Any path or IO exception is logged and the original path returned instead of
                // being thrown.
                Logger.Log(ex);
                return experimentFilePath;
            }
            return experimentFilePath;
        }
        
        /// <summary>
        /// Turns a raw [channel, well] array into six FluorescentDataMatrix objects laid out in the
        /// current plate's rows and columns, then wraps them with the packet's segment, cycle,
        /// temperature and ramp details.
        /// </summary>
        private FluorescentDataPacketEventArgs CreateFluorescenceDataPacketEvent(SocketExperimentDataPacketEventArgs e)
        {
            var cycleNumber = 0;
            // The integer value of CurrentExperimentPlateBlockType sets the length of every
            // channel array.
            var plateType = (int)CurrentExperimentPlateBlockType;
            var channel1 = new ushort[plateType];
            var channel2 = new ushort[plateType];
            var channel3 = new ushort[plateType];
            var channel4 = new ushort[plateType];
            var channel5 = new ushort[plateType];
            var channel6 = new ushort[plateType];
            // The two dimensions of FluorescenceData are read once, so channels or wells that were
            // not received can be zero-filled below.
            var channelsReceived = e.FluorescenceData.GetLength(0);
            var indicesReceived = e.FluorescenceData.GetLength(1);
            for (int index = 0; index < plateType; index++)
            {
                // A received value is copied only when both its channel and its well index exist;
                // otherwise the slot is 0. Example: a 4x96 array on a 96-well plate fills channel1
                // to channel4 and leaves channel5 and channel6 all zeros, and a 6x90 array leaves
                // wells 90 to 95 zero in every channel. Received wells beyond the plate size are
                // ignored.
                if (channelsReceived >= 1 && indicesReceived > index)
                {
                    channel1[index] = e.FluorescenceData[0, index];
                }
                else
                {
                    channel1[index] = 0;
                }
                if (channelsReceived >= 2 && indicesReceived > index)
                {
                    channel2[index] = e.FluorescenceData[1, index];
                }
                else
                {
                    channel2[index] = 0;
                }
                if (channelsReceived >= 3 && indicesReceived > index)
                {
                    channel3[index] = e.FluorescenceData[2, index];
                }
                else
                {
                    channel3[index] = 0;
                }
                if (channelsReceived >= 4 && indicesReceived > index)
                {
                    channel4[index] = e.FluorescenceData[3, index];
                }
                else
                {
                    channel4[index] = 0;
                }
                if (channelsReceived >= 5 && indicesReceived > index)
                {
                    channel5[index] = e.FluorescenceData[4, index];
                }
                else
                {
                    channel5[index] = 0;
                }
                if (channelsReceived >= 6 && indicesReceived > index)
                {
                    channel6[index] = e.FluorescenceData[5, index];
                }
                else
                {
                    channel6[index] = 0;
                }
            }

            var TotalRows = 0;
            var TotalCols = 0;
            GetRowsColsForPlateSetup(out TotalRows, out TotalCols);
            // The array length comes from m_maxPath, but indices 0 to 5 are always written, so an
            // m_maxPath below 6 throws IndexOutOfRangeException here.
            var fluorescentData = new FluorescentDataMatrix[m_maxPath];
            fluorescentData[0] = new FluorescentDataMatrix(TotalRows, TotalCols);
            fluorescentData[1] = new FluorescentDataMatrix(TotalRows, TotalCols);
            fluorescentData[2] = new FluorescentDataMatrix(TotalRows, TotalCols);
            fluorescentData[3] = new FluorescentDataMatrix(TotalRows, TotalCols);
            fluorescentData[4] = new FluorescentDataMatrix(TotalRows, TotalCols);
            fluorescentData[5] = new FluorescentDataMatrix(TotalRows, TotalCols);
            fluorescentData[0].InitializeMatrix(channel1, TotalRows, TotalCols);
            fluorescentData[1].InitializeMatrix(channel2, TotalRows, TotalCols);
            fluorescentData[2].InitializeMatrix(channel3, TotalRows, TotalCols);
            fluorescentData[3].InitializeMatrix(channel4, TotalRows, TotalCols);
            fluorescentData[4].InitializeMatrix(channel5, TotalRows, TotalCols);
            fluorescentData[5].InitializeMatrix(channel6, TotalRows, TotalCols);

            // The packet's own cycle number is kept unless a protocol model with a set
            // IsPreReadSetup exists: true forces cycle 0 and false forces cycle 1, while a null
            // model or null flag keeps e.CycleNumber.
            cycleNumber = e.CycleNumber;
            if (m_thermalProfileProtocolModel != null)
            {
                if (m_thermalProfileProtocolModel.IsPreReadSetup.HasValue)
                {
                    if (m_thermalProfileProtocolModel.IsPreReadSetup.GetValueOrDefault() == true && m_thermalProfileProtocolModel.IsPreReadSetup !=null)
                    {
                        cycleNumber = 0;
                    }
                    else
                    {
                        cycleNumber = 1;
                    }
                }
            }

            // Only ramp packets keep their packet number; plateau packets report 0.
            ushort packetNumber = (ushort)(e.IsRamp ? e.PacketNumber : 0);
            // Convert.ToByte throws OverflowException for segment, cycle or plateau values above
            // 255, so those fields must fit in a byte.
            var args = new FluorescentDataPacketEventArgs(
                    Convert.ToByte(e.SegmentNumber), Convert.ToByte(cycleNumber),
                    e.LeftTemperature, e.RightTemperature, e.IsRamp, Convert.ToByte(e.PlateauNumber), packetNumber,
                    fluorescentData, e.IsRecoveredData);
            return args;
        }
        
        public InstrumentState RequestMissingData(string instrumentIPAddress, int SegmentIndex, int SegmentElementIndex, SegmentElement SegmentElementType, int CycleIndex, int RampStepIndex)
        {
            if (!m_listInstrumentConnections.ContainsKey(instrumentIPAddress))
            {
                return InstrumentState.No;
            }
            ICommunicatorService instrumentDevice = GetCommunicatorService(instrumentIPAddress);
            if (instrumentDevice != null)
            {
                // The element index sent depends on the element type: CycleIndex for a plateau,
                // RampStepIndex for a ramp, and 0 for any other type. Example: Ramp with
                // RampStepIndex 3 sends 3 and ignores CycleIndex.
                int elementIndex = 0;
                if (SegmentElementType == SegmentElement.Plateau)
                {
                    elementIndex = CycleIndex ;
                }
                if (SegmentElementType == SegmentElement.Ramp)
                {
                    elementIndex = RampStepIndex ;
                }
                // Returns Yes once the request is handed over; the missing data is not awaited
                // here.
                instrumentDevice.RequestMissingData(instrumentIPAddress, SegmentIndex, SegmentElementIndex, elementIndex);
                return InstrumentState.Yes;
            }
            else
            {
                return InstrumentState.No;
            }
        }
        
        private void OnReceivedDataPacket(SocketExperimentDataPacketEventArgs e)
        {
            FluorescentDataPacketEventArgs args = CreateFluorescenceDataPacketEvent(e);
            // One left and one right temperature are appended per packet to m_meltLeftTemp and
            // m_meltRightTemp before subscribers receive the data.
            m_meltLeftTemp.Add(e.LeftTemperature);
            m_meltRightTemp.Add(e.RightTemperature);
            OnDataPacketChanged(args);
        }

        private void updateDataWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The as cast yields null for any other argument type, and that null is still raised
            // to subscribers.
            var currentData = e.Argument as FluorescentDataPacketEventArgs;
            OnDataPacketChanged(currentData);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Map the filter sets between instrument and PC
        /// </summary>
        /// <param name="filterSetSequence">Filter set colors from UUT and PC</param>
        public void MapFilterSetsBetweenInstrumentAndPC(Dictionary<int, int> filterSetSequence)
        {
            // The caller's dictionary is stored by reference, so later changes the caller makes to
            // it are visible here; passing null replaces any previous mapping.
            this.m_softwareInstrumentFilterSetMapping = filterSetSequence;
        }


        public string RequestRunningExperimentFilename(string instrumentIPAddress)
        {
            if (!m_listInstrumentConnections.ContainsKey(instrumentIPAddress))
            {
                return string.Empty;
            }

            ICommunicatorService instrumentDevice = GetCommunicatorService(instrumentIPAddress);
            if (instrumentDevice != null)
            {
                // The handle is reset before sending so an earlier signal cannot end this wait. On
                // a signal the current m_currentRunningExperimentName is returned; an unknown
                // address, a missing service or a timeout gives an empty string.
                m_waitRunningExperimentFilename.Reset();
                instrumentDevice.RequestRunningExperimentFileName(instrumentIPAddress);
                if (m_waitRunningExperimentFilename.WaitOne(m_communicationResponseTimeOut, false))
                {
                    return m_currentRunningExperimentName;
                }
                else
                    return string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// We always updates data packet and response based on the order the software receives them
        /// In some case, experiment could be complete or abort while software is having pending data packet to update
        /// The completeness of all fluorescene data is NOT guranteed on the instrument end due to timeout
        /// This method is to process all pending data packets and response before updating the abort result
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updateDataPacketWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Argument must be the BackgroundWorker running this method, since any other value
            // makes worker null and the next line throw. Unsubscribing at once means a later run
            // of the same worker does not repeat this drain unless the handler is attached again.
            var worker = e.Argument as System.ComponentModel.BackgroundWorker;
            worker.DoWork -= updateDataPacketWorker_DoWork;
            // Queued packets are replayed oldest first through OnReceivedDataPacket, 100 ms apart,
            // so data received during a monitor request reaches subscribers before the deferred
            // events below.
            while (m_dataPacketWhileRequestMonitor.Count > 0)
            {
                var data = m_dataPacketWhileRequestMonitor.Dequeue();
                OnReceivedDataPacket(data);
                System.Threading.Thread.Sleep(100);
            }

            // Deferred notifications run in a fixed order after all packets: abort or complete,
            // then connect, then disconnect. Each one is nulled after it runs, so it fires once.
            if (m_completeAbortEvent != null)
            {
                this.instCommunicatorService_SocketExperimentAbortCompleteNotification(this, m_completeAbortEvent);
                m_completeAbortEvent = null;
                System.Threading.Thread.Sleep(100);
            }
            
            if (m_connentEvent != null)
            {
                this.socketService_SocketConnectStatusChanged(this, m_connentEvent);
                m_connentEvent = null;
                System.Threading.Thread.Sleep(100);
            }

            if (m_disConnectEvent != null)
            {
                this.socketService_SocketDisconnectStatusChanged(this, m_disConnectEvent);
                m_disConnectEvent = null;
                System.Threading.Thread.Sleep(100);
            }
            
            // IsRequestingMonitorRun is cleared only after the whole replay, and the queue is
            // cleared as the last step.
            this.IsRequestingMonitorRun = false;
            m_dataPacketWhileRequestMonitor.Clear();
        }

        /// <summary>
        /// Like every On method below, this raises its event only when there are subscribers, and
        /// the handlers run synchronously on the calling thread, so a slow handler delays that
        /// caller.
        /// </summary>
        protected virtual void OnPostRunPendingFileTransferStatusChanged(PostRunPendingFileTransferStatusEventArgs e)
        {
            if (PostRunPendingFileTransferStatusChanged != null)
            {
                PostRunPendingFileTransferStatusChanged(this, e);
            }
        }

        protected virtual void OnPrimedUserResponse(PrimedUserResponseEventArgs e)
        {
            if (PrimedUserResponse != null)
            {
                PrimedUserResponse(this, e);
            }
        }

        protected virtual void OnMonitoredUserResponse(MonitoredUserResponseEventArgs e)
        {
            if (this.MonitoredUserResponse != null){
                this.MonitoredUserResponse(this, e);
            }
        }

        protected virtual void OnInstrumentIdentificationResponse(InstrumentIdentificationResponseEventArgs e)
        {
            if (this.InstrumentIdentificationResponse != null)
            {
                this.InstrumentIdentificationResponse(this, e);
            }
        }

        protected virtual void OnInstrumentErrorNotification(InstrumentErrorNotificationEventArgs e)
        {
            if (this.InstrumentErrorNotification != null)
            {
                this.InstrumentErrorNotification(this, e);
            }
        }

        protected virtual void OnRuntimeStatusChanged(RuntimeStatusEventArgs e)
        {
            if (this.RuntimeStatusChanged != null)
            {
                this.RuntimeStatusChanged(this, e);
            }
        }

        /// <summary>
        /// Called from the background drain as well as from updateDataWorker_DoWork, so
        /// ExperimentDataChanged handlers can run on a worker thread rather than the UI thread.
        /// </summary>
        protected virtual void OnDataPacketChanged(FluorescentDataPacketEventArgs e)
        {
            if (this.ExperimentDataChanged != null)
            {
                this.ExperimentDataChanged(this, e);
            }
        }

        protected virtual void OnEquipmentStatusChanged(EquipmentStatusEventArgs e)
        {
            if (this.EquipmentStatusChanged != null)
            {
                this.EquipmentStatusChanged(this, e);
            }
        }

        protected virtual void OnRunCompleteStatusChanged(RunCompleteEventArgs e)
        {
            if (this.RunCompleteStatusChanged != null)
            {
                this.RunCompleteStatusChanged(this, e);
            }
        }

        protected virtual void OnStartRunExperimentNotification(RunExperimentEventArgs e)
        {
            if (this.SendRunExperimentResponse != null)
            {
                this.SendRunExperimentResponse(this, e);
            }
        }

        protected virtual void OnDiscovery(DiscoveryEventArgs e)
        {
            if (this.Discovery != null)
            {
                this.Discovery(this, e);
            }
        }

        protected virtual void OnDyeConfigurationStatusResponse(DyeConfigurationEventArgs e)
        {
            if (this.DyeConfigurationStatusChanged != null)
            {
                this.DyeConfigurationStatusChanged(this, e);
            }
        }

        protected virtual void OnInstrumentAvailabilityStatusResponse(InstrumentAvailabilityEventArgs e)
        {
            if (this.InstrumentAvailabilityStatusChanged != null)
            {
                this.InstrumentAvailabilityStatusChanged(this, e);
            }
        }

        protected virtual void OnConnectStatusChanged(ConnectStatusEventArgs e)
        {
            if (this.ConnectStatusChanged != null)
            {
                this.ConnectStatusChanged(this, e);
            }
        }

        protected virtual void OnRequestAssayOwnerResponse(AssayOwnerResponseEventArgs e)
        {
            if (this.RequestAssayOwnerResponse != null)
            {
                this.RequestAssayOwnerResponse(this, e);
            }
        }

        protected virtual void OnAssayRecoveryChanged(AssayRecoveryChangedEventArgs e)
        {
            if (this.AssayRecoveryChanged != null)
            {
                this.AssayRecoveryChanged(this, e);
            }
        }

        protected virtual void OnAssayRecoveryProgressChanged(AssayRecoveryProgressChangedEventArgs e)
        {
            if (this.AssayRecoveryProgressChanged != null)
            {
                this.AssayRecoveryProgressChanged(this, e);
            }
        }

        protected virtual void OnStatusConfirmationResponse(StatusConfirmationEventArgs e)
        {
            if (this.StatusConfirmationResponse != null)
            {
                this.StatusConfirmationResponse(this, e);
            }
        }

        protected virtual void OnFirmwareResponse(FirmwareResponseEventArgs e)
        {
            if (this.FirmwareResponse != null)
            {
                this.FirmwareResponse(this, e);
            }
        }

        protected virtual void OnThermalVerificationStatus(ThermalVerificationStatusEventArgs e)
        {
            if (this.ThermalVerificationStatus != null)
            {
                this.ThermalVerificationStatus(this, e);
            }
        }

        protected virtual void OnInstrumentConnectionResponse(InstrumentConnectionStatusEventArgs e)
        {
            if (this.InstrumentConnectionResponse != null)
            {
                this.InstrumentConnectionResponse(this, e);
            }
        }

        protected virtual void OnFTPFileResponse(FTPFileResponseEventArgs e)
        {
            if (this.FTPFileResponse != null)
            {
                FTPFileResponse(this, e);
            }
        }
        
        /// <summary>
        /// http://msdn.microsoft.com/en-us/library/system.security.cryptography.tripledescryptoserviceprovider.aspx
        /// Encryption/Decryption is TripleDES encryption with a fixed key, mode = ECB, padding = PKCS7
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        private string EncryptPassword(string password)
        {
            // The key string is hashed with MD5 into 16 bytes, which become the TripleDES key.
            // With ECB mode and a fixed key, the same password always gives the same Base64
            // output.
            string key = "ENCRYPTION_KEY_PLACEHOLDER";
            byte[] encrypted;
            UTF8Encoding utf8Encoder = new UTF8Encoding();
            MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
            byte[] hashedBytes = md5Hasher.ComputeHash(utf8Encoder.GetBytes(key));
            TripleDESCryptoServiceProvider tdesAlgorithm = new TripleDESCryptoServiceProvider();
            tdesAlgorithm.Key = hashedBytes;
            tdesAlgorithm.Mode = CipherMode.ECB;
            tdesAlgorithm.Padding = PaddingMode.PKCS7;

            // The password is UTF-8 encoded, and PKCS7 pads it to the next multiple of the 8-byte
            // block: a 5-byte password gives 8 encrypted bytes and 12 Base64 characters, while an
            // 8-byte password gives 16 bytes and 24 characters.
            byte[] toEncryptArray = utf8Encoder.GetBytes(password);
            try
            {
                ICryptoTransform cTransform = tdesAlgorithm.CreateEncryptor();
                encrypted = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            }
            finally
            {
                // Both providers are cleared whether or not encryption throws.
                tdesAlgorithm.Clear();
                md5Hasher.Clear();
            }
            return Convert.ToBase64String(encrypted);
        }

        private void SetDefaultPlateBlockType()
        {
            int WellsPerPlate;
            // A missing setting falls back to 96, and text that does not parse leaves
            // WellsPerPlate at 0. Only a value equal to the 384-well enum value selects the 384
            // block; anything else gives the 96-well block.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("WellsPerPlate") ?? "96", out WellsPerPlate);
            if (WellsPerPlate == (int)PlateBlockType.Block_384Wells)
                this.CurrentExperimentPlateBlockType = PlateBlockType.Block_384Wells;
            else
                this.CurrentExperimentPlateBlockType = PlateBlockType.Block_96Wells;
        }

        private void GetRowsColsForPlateSetup(out int TotalRows, out int TotalCols)
        {
            // A 384-well block is laid out as 16 rows by 24 columns, and any other block type as 8
            // by 12, giving 96 wells.
            if (CurrentExperimentPlateBlockType == PlateBlockType.Block_384Wells)
            {
                TotalRows = 16;
                TotalCols = 24;
            }
            else
            {
                TotalRows = 8;
                TotalCols = 12;
            }
        }

        /// <summary>
        /// Convert from bitconverter to nonstandard convert formulae
        /// </summary>
        /// <param name="values">2 bytes array from the instrument</param>
        /// <returns></returns>
        private ushort ReverseShort(byte[] values)
        {
            // Reads the first two bytes as big-endian, high byte first: {0x01, 0x02} gives 0x0102
            // = 258, whereas BitConverter.ToUInt16 on a little-endian machine would give 0x0201 =
            // 513. An array shorter than two bytes throws IndexOutOfRangeException.
            return (ushort)(((values[0] << 8) + values[1]));
        }

        private int GetMeltIncrement()
        {
            int meltIncrement;
            // The setting key is read as spelled, MeltIcrement. A missing key gives 20, and text
            // that does not parse gives 0.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MeltIcrement") ?? "20", out meltIncrement);
            return meltIncrement;
        }

        private int GetRampRate(bool isFastRamping)
        {
            int fastRampRate;
            int normalRampRate;
            // Both settings are read on every call. A missing key gives 25 for fast and 15 for
            // normal, and text that does not parse gives 0.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("FastRampRate") ?? "25", out fastRampRate);
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("NormalRampRate") ?? "15", out normalRampRate);
            if (isFastRamping)
                return fastRampRate;
            else
                return normalRampRate;
        }

        private string GetHostIPAdd()
        {
            // The address returned is the first IPv4 entry in the resolver's list, so on a host
            // with several adapters the result follows that list order; any resolution exception
            // yields an empty string.
            try
            {
                // Resolve the local host name into an Internet address structure.
                string hostName = System.Net.Dns.GetHostName();
                
                // The GetHostEntry method resolves a host name into an IP address list.
                System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(hostName);
                
                // Extract all addresses that belong to Internet Protocol Version 4.
                IEnumerable<IPAddress> addressesIpV4 = hostEntry.AddressList.Where(
                    (IPAddress ip) => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

                // Ensure that there is at least one IPv4 address for this local host.
                if (addressesIpV4.Count() > 0)
                {
                    // Return the first IPv4 address.
                    System.Net.IPAddress ipHost = addressesIpV4.ElementAt(0);                    
                    return ipHost.ToString();
                }
                
                // The local host doesn't have any network address.
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion

        #region IInstrumentConnector Members
        public void DiscoverPendingFiles(ushort discoveryport)
        {
            // Forwarded only to the DotNetSocket communicator.
            m_instrumentCommunicatorService[CommunicatorServiceType.DotNetSocket].DiscoverPendingFiles(discoveryport);
        }

        public InstrumentState MonitorIQT(string instrumentIPAddress, string fileName, string userName)
        {
            InstrumentState state = InstrumentState.No;
            InstrumentConnection connection;
            // TryGetValue leaves connection null for an unknown address, and that is checked only
            // after the firmware query below.
            m_listInstrumentConnections.TryGetValue(instrumentIPAddress, out connection);

            // IPAddress is set to ServerIP because RequestFirmwareVersion sends its request to the
            // IPAddress property, not to instrumentIPAddress.
            IPAddress = ServerIP;

            //Sets the firmware version
            if (!RequestFirmwareVersion())
            {
                return InstrumentState.No;
            }

            //Check connection is null or not
            if (connection == null)
            {
                return InstrumentState.No;
            }
                        
            // Firmware builds below TCP_FIRMWARE_VERSION list files over FTP, with the user folder
            // enabled only while looking; newer builds list files through GetInstrumentFiles.
            if (m_fwVer.Build < TCP_FIRMWARE_VERSION)
            {
                // If enabling FTP access to the user folder does not return Yes, that state is
                // returned unchanged. This branch has no catch, so an exception from FTPHelper
                // reaches the caller.
                state = RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, true, userName);
                if (state == InstrumentState.Yes)
                {
                    //Checking in parent folder
                    String parentFolder = "Hard Disk/Ftp File/";
                    List<string> filesAndfolders = new List<string>(FTPHelper.GetFiles(instrumentIPAddress, parentFolder, fileName, userName, "FTP_PASSWORD_PLACEHOLDER"));
                    // A file still in Hard Disk/Ftp File/ is treated as a run to monitor: FTP is
                    // switched off, CaptureMonitorRelease is called, and the connection is flagged
                    // as a running IQT experiment.
                    if (filesAndfolders.Contains(fileName))
                    {
                        RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                        //Monitor Experiment. Not structured because Monitor Experiment may throw errors
                        //which will be handled in a different place.
                        state = CaptureMonitorRelease(false, true,false, instrumentIPAddress);

                        connection.IsIQTExperiment = true;
                        connection.IsRunning = InstrumentState.Yes;
                        return state;
                    }

                    String subFolder = "Hard Disk/IQT File/";
                    filesAndfolders = new List<string>(FTPHelper.GetFiles(instrumentIPAddress, subFolder, fileName, userName, "FTP_PASSWORD_PLACEHOLDER"));
                    // FTP is switched off before the result is checked, so a match in the IQT
                    // folder returns ExperimentCompleted and no match returns
                    // ExperimentFileNotExists with FTP already closed.
                    RequestFTPEnable(instrumentIPAddress, FTPRequestType.UserFolder, false, userName);
                    if (filesAndfolders.Contains(fileName))
                    {
                        return InstrumentState.ExperimentCompleted;
                    }
                    return InstrumentState.ExperimentFileNotExists;
                }
                else
                {
                    return state;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(instrumentIPAddress))//LIMS use case, new ipaddress is not found. 
                {
                    return InstrumentState.SendConfigurationError;
                }

                // A null communicator returns No from inside the try, and any exception below is
                // logged and also reported as No.
                ICommunicatorService instrumentDevice = GetCommunicatorService(instrumentIPAddress);
                
                try
                {
                    if (instrumentDevice == null)
                    {
                        return InstrumentState.No;
                    }

                    List<FileData> lstData = new List<FileData>();
                    //Checking in parent folder
                    String parentFolder = "Hard Disk/Ftp File/";
                    // root serves as the parent node for the listing, named after the instrument,
                    // with ParentHashCode -1.
                    FileData root = new FileData() { Name = GetInstrumentName(instrumentIPAddress), IsFile = true, FileType = FileType.TemplateFile, ParentHashCode = -1 }; // hard codded filetype
                    // The filter passed is the text after the last dot of fileName: run.amxd gives
                    // amxd, and a name with no dot passes the whole name. A match needs a file
                    // entry whose name equals fileName exactly, compared case-sensitively.
                    lstData = GetInstrumentFiles(instrumentIPAddress, parentFolder, fileName.Split('.').Last(), userName, "FTP_PASSWORD_PLACEHOLDER", FileType.ExperimentFile, root);
                    if (lstData != null && lstData.Count > 0)
                    {
                        if (lstData.Any(n => n.IsFile && n.Name.Equals(fileName)))
                        {
                            //Monitor Experiment. Not structured because Monitor Experiment may throw errors
                            //which will be handled in a different place.
                            state = CaptureMonitorRelease(false, true, false, instrumentIPAddress);

                            connection.IsIQTExperiment = true;
                            connection.IsRunning = InstrumentState.Yes;
                            return state;
                        }
                    }
                    
                    //Checking in sub folder
                    String subFolder = "Hard Disk/IQT File/";
                    List<string> filesAndfolders = new List<string>(FTPHelper.GetFiles(instrumentIPAddress, subFolder, fileName, userName, "FTP_PASSWORD_PLACEHOLDER"));
                    lstData = GetInstrumentFiles(instrumentIPAddress, subFolder, fileName.Split('.').Last(), userName, "FTP_PASSWORD_PLACEHOLDER", FileType.ExperimentFile, root);

                    // A file already in Hard Disk/IQT File/ returns ExperimentCompleted; anything
                    // else, including a null or empty listing, ends as ExperimentFileNotExists.
                    if (lstData != null && lstData.Count > 0)
                    {
                        if (lstData.Any(n => n.IsFile && n.Name.Equals(fileName)))
                        {
                            return InstrumentState.ExperimentCompleted;
                        }
                    }

                    if (lstData != null && lstData.Count > 0)
                    {
                        if (lstData.Any(n => n.IsFile && n.Name.Equals(fileName)))
                        {
                            return InstrumentState.ExperimentCompleted;
                        }
                        return InstrumentState.ExperimentFileNotExists;
                    }
                    else
                    {
                        return InstrumentState.ExperimentFileNotExists;
                    }
                    
                }
                catch (Exception ex)
                {
                    Logger.LogToTemp(ex.ToString());
                    Logger.Log(ex.StackTrace);
                    return InstrumentState.No;
                }
            }
        }

        public bool IsIQTExperiment(string instrumentIPAddress)
        {
            InstrumentConnection connection;
            // An unknown address gives false.
            m_listInstrumentConnections.TryGetValue(instrumentIPAddress, out connection);
            if (connection == null)
            {
                return false;
            }

            return connection.IsIQTExperiment;
        }

        public void StopListenAllBroadcast()
        {
            foreach (CommunicatorServiceType commType in m_instrumentCommunicatorService.Keys)
            {
                // Stops broadcast listening on every registered communicator type, not only
                // DotNetSocket.
                m_instrumentCommunicatorService[commType].StopListenAllBroadcast();
            }
        }

        private bool RequestFirmwareVersion()
        {
            try
            {
                // m_instrumentSocket is replaced by whatever GetInstrumentSocket returns on each
                // call, and a null result fails at once.
                m_instrumentSocket = GetInstrumentSocket();
                if (m_instrumentSocket != null)
                {
                    // The handler is attached only for this request and detached in finally;
                    // detaching with a new delegate works because delegates with the same target
                    // and method compare equal.
                    m_instrumentSocket.FirmwareResponse += new EventHandler<FirmwareResponseEventArgs>(m_instrumentSocket_FirmwareResponse);

                    // Only TimedOut and No count as failure, and any other state returns true.
                    InstrumentState state = RequestFirmware(IPAddress, Convert.ToUInt16("52604"));
                    if (state == InstrumentState.TimedOut)
                    {
                        Logger.LogToTemp("Timeout at request firmware version");
                        Logger.Log("Timeout at request firmware version");
                        return false;
                    }
                    else if (state == InstrumentState.No)
                    {
                        Logger.LogToTemp("Failed to Connect to Instrument");
                        Logger.Log("Failed to Connect to Instrument");
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogToTemp(ex.ToString());
                Logger.Log(ex.StackTrace);
                return false;
            }
            finally
            {
                if (m_instrumentSocket != null)
                {
                    m_instrumentSocket.FirmwareResponse -= new EventHandler<FirmwareResponseEventArgs>(m_instrumentSocket_FirmwareResponse);
                }
            }
            return true;
        }
        private void m_instrumentSocket_FirmwareResponse(object sender, FirmwareResponseEventArgs e)
        {
            if (e != null)
            {
                // The version text joins the four response fields with dots in the order Major,
                // Minor, YearMonth, DayRev; for example, values 1, 2, 3 and 4 give 1.2.3.4.
                FirmwareVersion = string.Format("{0}.{1}.{2}.{3}",e.MajorVersion, e.MinorVersion, e.YearMonth, e.DayRev);
            }
            else
            {
                m_errorMessage = "Response received is null";
                Logger.LogToTemp(m_errorMessage);
                Logger.Log(m_errorMessage);
            }
        }
        private byte[] PackParameters(List<byte[]> txParams)
        {
                if (txParams != null)
                {
                    List<byte> messageData = new List<byte>();
                    // The layout is a 4-byte parameter count, then for each parameter a 4-byte
                    // length followed by its bytes, with Int32 values in BitConverter's machine
                    // byte order. Example: {0xAA} and {0xBB, 0xCC} pack to 4 + (4 + 1) + (4 + 2) =
                    // 15 bytes. An empty list gives only a 4-byte count of 0, and a null element
                    // throws.
                    messageData.AddRange(BitConverter.GetBytes(txParams.Count));

                    txParams.ForEach(delegate(byte[] txParam)
                    {
                        messageData.AddRange(BitConverter.GetBytes(txParam.Count()));
                        messageData.AddRange(txParam);

                    });

                    return messageData.ToArray();
                }
                else
                {
                    m_errorMessage = "Parameters received is null";
                    Logger.LogToTemp(m_errorMessage);
                    Logger.Log(m_errorMessage);

                    // Null input is logged and returns null instead of throwing.
                    return null;
                }
        }

        private List<byte[]> UnpackParameters(byte[] rxMessageData, out byte rxRequestType)
        {
            if (rxMessageData != null)
            {
                // Expects one request-type byte in front of the PackParameters layout: the type at
                // offset 0, the count at offsets 1 to 4, and parameters from offset 5.
                rxRequestType = rxMessageData[0];
                int txParamsCount = BitConverter.ToInt32(rxMessageData, 1);
                List<byte[]> txParams = new List<byte[]>();

                var dataOnly = rxMessageData.Skip(5);
                while (txParamsCount > 0)
                {
                    // Each pass materialises the remaining bytes to read the next 4-byte length,
                    // then skips that length and takes that many bytes. Example: after the type
                    // byte, count 2, length 1, AA, length 2, BB CC gives [AA] and [BB, CC]. A
                    // length larger than the remaining bytes yields a shorter array without error,
                    // while fewer than 4 bytes left for a length makes ToInt32 throw.
                    int txParamLength = BitConverter.ToInt32(dataOnly.ToArray(), 0);
                    dataOnly = dataOnly.Skip(4);
                    txParams.Add(dataOnly.Take(txParamLength).ToArray());
                    dataOnly = dataOnly.Skip(txParamLength);
                    txParamsCount--;
                }
                return txParams;
            }
            else
            {
                m_errorMessage = "Parameters received is null";
                Logger.LogToTemp(m_errorMessage);
                Logger.Log(m_errorMessage);

                // On null input, rxRequestType is 0 and the result is null, so callers must check
                // the result before using it.
                rxRequestType = 0;

                return null;
            }
        }
        #endregion
    }
}
