/*
 * Keeps one live TCP connection per instrument address, turning method calls into framed requests
 * and incoming bytes into typed events. All connection state lives in AriaMxSocket objects held in
 * a dictionary keyed by IP address and locked on every access; each object carries its own request
 * queue, acknowledge wait handle, retry counter, receive buffer and capture state. A connection
 * must exist before any request to that address does anything. Run requests also need a capture
 * confirmation, which marks the connection captured and supplies the well and dye counts used to
 * decode data packets. Sending runs on pool threads, and message events are raised on the receive
 * thread of the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.InstrumentCommunicator
{
    /// <summary>
    /// TCP client of the instruments: one AriaMxSocket per instrument address. Requests are framed
    /// with the message encoder and queued; one request at a time is sent and the next waits until
    /// the instrument acknowledges it (0xAA), at most TimeOut milliseconds. A checksum mismatch
    /// (0xBB) makes the request go out again, up to MaxRetry times. A receive thread per connection
    /// splits the stream with the decoder and raises one event per message.
    /// </summary>
    public class TCPCommunicator : IDisposable
    {
        /// <summary>
        /// How often a request is sent again after the instrument answered 0xBB.
        /// </summary>
        private const int MaxRetry = 3;

        /// <summary>
        /// A single encoder/decoder serves every connection: it frames all outgoing requests and
        /// decodes all incoming messages.
        /// </summary>
        private readonly IEncoderDecoder m_encoderDecoder = new AriaMxMessageEncoderDecoder();
        /// <summary>
        /// Keyed by IP address only, so a second connection to the same address replaces the first
        /// whatever its port. Every read or write of this dictionary happens under lock(m_sockets).
        /// </summary>
        private readonly Dictionary<string, AriaMxSocket> m_sockets = new Dictionary<string, AriaMxSocket>();

        /// <summary>
        /// Message events are raised on the receive thread of the connection the message arrived
        /// on. A slow handler therefore delays every later message from that instrument, including
        /// the acknowledges that SendQueued waits for.
        /// </summary>
        public event EventHandler<SocketMOPEquipmentStatusEventArgs> MOPEquipmentStatusMessage;
        public event EventHandler<SocketDyeConfigStatusResponseEventArgs> DyeConfigurationStatusResponse;
        public event EventHandler<SocketFirmwareResponseEventArgs> FirmwareResponse;
        public event EventHandler<SocketDisconnectEventArgs> DisconnectResponse;
        public event EventHandler<SocketWellsTypeResponseEventArgs> WellsTypeResponse;
        public event EventHandler<SocketInstrumentCaptureMonitorReleaseResponseEventArgs> CaptureReleaseResponse;
        public event EventHandler<SocketInstrumentMonitorReleaseResponseEventArgs> MonitorReleaseResponse;
        public event EventHandler<SocketFTPEnableResponseEventArgs> FTPEnableResponse;
        public event EventHandler<SocketTCPResponseEventArgs> TCPResponse;
        public event EventHandler<SocketInstrumentIdentificationEventArgs> InstrumentIdentificationResponse;
        public event EventHandler<SocketEstimatedRunTimeResponseEventArgs> EstimatedRunTimeResponse;
        public event EventHandler<SocketUserLoginResponseEventArgs> UserLoginResponse;
        public event EventHandler<SocketPrimedUserResponseEventArgs> PrimeUserResponse;
        public event EventHandler<SocketRuntimeStatusEventArgs> RunTimeStatusMessage;
        public event EventHandler<SocketExperimentDataPacketEventArgs> ExperimentDataPacketMessage;
        public event EventHandler<SocketExperimentAbortCompleteNotificationEventArgs> ExperimentAbortCompleteMessage;
        public event EventHandler<SocketInstrumentErrorNotificationEventArgs> InstrumentErrorNotification;
        /// <summary>
        /// Raised from the pool thread that ran Connect, with Success 1 on a connection and 0 on a
        /// timeout or any exception.
        /// </summary>
        public event EventHandler<SocketConnectEventArgs> ConnectStatusChanged;
        /// <summary>
        /// The encoder/decoder has no decoder for the connection status answer, so nothing raises
        /// this yet.
        /// </summary>
        public event EventHandler<SocketInstrumentConnectionEventArgs> InstrumentConnectionMessage;
        public event EventHandler<SocketFTPFileResponseEventArgs> FTPFileStatusMessage;
        public event EventHandler<SocketCopyDeleteExperimentFileResponseEventArgs> CopyDeleteExperimentFileResponse;
        public event EventHandler<SocketDeleteCurrentExperimentFileResponse> DeleteExperimentConfirmationResponse;
        public event EventHandler<SocketInstrumentSettingsChangedEventArgs> InstrumentSettingsChangedMessage;
        public event EventHandler<SocketInstrumentSaveCompletedEventArgs> InstrumentSaveCompletedMessage;
        public event EventHandler<SocketRunningFilenameEventArgs> RunningFilenameMessage;
        public event EventHandler<SocketMonitoredUserResponseEventArgs> MonitoredUserResponse;

        public TCPCommunicator()
        {
            // The default of 350 ms bounds both the connect attempt and each wait for an
            // acknowledge.
            TimeOut = 350;
        }

        /// <summary>
        /// Milliseconds to wait for a connection and for the acknowledge of each request.
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// When set, every frame sent or received is written to the TCP trace log.
        /// </summary>
        public bool IsEnableMessageLog { get; set; }

        #region Connection

        /// <summary>
        /// Connects on a pool thread and returns at once; ConnectStatusChanged tells the result
        /// (Success 1 or 0), after the caller has recorded the pending connection.
        /// </summary>
        public void ConnectToInstrument(string serverIPAddress, ushort connectionPort)
        {
            // Returns before the attempt starts. Any failure, including an unparsable address, is
            // caught inside Connect and reported only through the event.
            ThreadPool.QueueUserWorkItem(delegate { Connect(serverIPAddress, connectionPort); });
        }

        /// <summary>
        /// The entry is removed before the socket is closed. When the receive thread then fails, it
        /// finds no entry for itself and raises no second DisconnectResponse with Success 0. For an
        /// unknown address, no event is raised at all.
        /// </summary>
        public void RequestDisconnectFromInstrument(string serverIPAddress, ushort connectionPort)
        {
            AriaMxSocket ariaMxSocket = Remove(serverIPAddress);
            if (ariaMxSocket == null)
            {
                return;
            }
            // The disconnect frame bypasses the queue, so it goes out at once even while a queued
            // request is still waiting for its acknowledge. Success 1 is reported even if this
            // send fails.
            Send(ariaMxSocket, m_encoderDecoder.EncodeMessagePacket(CommunicatorConfiguration.MSGID_COMMAND_DISCONNECT, null).GetByte());
            ariaMxSocket.TCPSocket.Close();
            Raise(DisconnectResponse, new SocketDisconnectEventArgs(serverIPAddress, connectionPort, 1));
        }

        /// <summary>
        /// Closes every connection without raising events.
        /// </summary>
        public void Dispose()
        {
            // The sockets are copied and the dictionary cleared under the lock, and the sockets
            // are closed outside it. Each receive thread then ends without finding its entry and
            // raises nothing. Any pending queued frames fail to send and are drained.
            List<AriaMxSocket> sockets;
            lock (m_sockets)
            {
                sockets = m_sockets.Values.ToList();
                m_sockets.Clear();
            }
            foreach (AriaMxSocket ariaMxSocket in sockets)
            {
                ariaMxSocket.TCPSocket.Close();
            }
        }

        /// <summary>
        /// Waits at most TimeOut for the connection. On success it registers the socket and starts
        /// its receive thread, and in every case it ends by raising ConnectStatusChanged.
        /// </summary>
        private void Connect(string serverIPAddress, ushort connectionPort)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            int success = 0;
            try
            {
                // IPAddress.Parse throws on a malformed address; the catch below turns that into
                // Success 0.
                IAsyncResult result = socket.BeginConnect(IPAddress.Parse(serverIPAddress), connectionPort, null, null);
                // If the wait runs out, success stays 0 and the socket is closed below, which
                // abandons the pending connect.
                if (result.AsyncWaitHandle.WaitOne(TimeOut))
                {
                    socket.EndConnect(result);
                    AriaMxSocket ariaMxSocket = new AriaMxSocket(socket, serverIPAddress, connectionPort);
                    // An older connection to the same address is closed. Its receive thread then
                    // sees that the dictionary holds a different socket and raises no disconnect
                    // event.
                    AriaMxSocket previous = Remove(serverIPAddress);
                    if (previous != null)
                    {
                        previous.TCPSocket.Close();
                    }
                    lock (m_sockets)
                    {
                        m_sockets[serverIPAddress] = ariaMxSocket;
                    }
                    // Background thread, so it does not keep the process alive after the
                    // application exits.
                    Thread receiver = new Thread(Receive);
                    receiver.IsBackground = true;
                    receiver.Name = "TCPCommunicator receive from:" + serverIPAddress;
                    receiver.Start(ariaMxSocket);
                    // Set only after the receive thread is running, so a failure anywhere before
                    // this point reports 0 and closes the socket.
                    success = 1;
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.Message, "Connect");
            }
            if (success == 0)
            {
                socket.Close();
            }
            Raise(ConnectStatusChanged, new SocketConnectEventArgs(serverIPAddress, connectionPort, success));
        }

        /// <summary>
        /// Returns the removed socket, or null when no connection exists for the address.
        /// </summary>
        private AriaMxSocket Remove(string serverIPAddress)
        {
            AriaMxSocket ariaMxSocket;
            lock (m_sockets)
            {
                if (m_sockets.TryGetValue(serverIPAddress, out ariaMxSocket))
                {
                    m_sockets.Remove(serverIPAddress);
                }
            }
            return ariaMxSocket;
        }

        #endregion

        #region Requests

        public void RequestEquipmentStatus(string serverIPAddress, ushort connectionPort, byte startStop)
        {
            // startStop is the single payload byte of the equipment status request.
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_EQUIPMENT_STATUS, new byte[] { startStop });
        }

        public void RequestFirmware(string serverIPAddress, ushort connectionPort, string serverMACAddress)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_FIRMWARE_STATUS, null);
        }

        public void RequestDyeConfigurationStatus(string serverIPAddress)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_DYE_CONFIGURATION_STATUS, null);
        }

        public void RequestInstrumentIdentification(string serverIPAddress, ushort connectionPort)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_INSTRUMENT_IDENTIFICATION, null);
        }

        public void RequestWellsType(string serverIPAddress)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_WELLS_TYPE, null);
        }

        public void RequestPrimedUser(string serverIPAddress)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_PRIMED_USER, null);
        }

        public void RequestMonitoredUser(string serverIPAddress)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_MONITORED_USER, null);
        }

        public void RequestRunningExperimentName(string serverIPAddress)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_RUNNING_FILENAME, null);
        }

        public void RequestFTPFile(string serverIPAddress, string filePath, int requestType)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.REQUEST_FTP_FILE, m_encoderDecoder.EncodeFTPFile(filePath, requestType));
        }

        public void RequestUserLogin(string serverIPAddress, string userName, string password)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.MSGID_USER_LOGIN_REQUEST, m_encoderDecoder.EncodeRequestUserLogin(userName, password));
        }

        public void RequestCFRUserLogin(string serverIPAddress, string userName, int userLevel, string databaseName)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_REQUEST, m_encoderDecoder.EncodeRequestCFRUserLogin(userName, userLevel, databaseName));
        }

        /// <summary>
        /// One capture message carries three flags, and the wrappers below choose the combinations.
        /// ReleaseCapture sets capture and release, RequestMonitor sets monitor only, and
        /// ReleaseMonitor sets monitor and release. OnCaptureReleaseConfirmation reads the same
        /// flags back from the confirmation.
        /// </summary>
        public void RequestCapture(bool isCapture, bool isMonitor, bool isRelease, string primedUsername, ushort primedUserLevel, string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.MSGID_INSTRUMENT_CAPTURE,
                m_encoderDecoder.EncodeCaptureReleaseMessage(isCapture, isMonitor, isRelease, primedUsername, primedUserLevel, serverIPAddress, connectionPort, serverMACAddress, processID));
        }

        public void ReleaseCapture(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID)
        {
            RequestCapture(true, false, true, string.Empty, 0, serverIPAddress, connectionPort, serverMACAddress, processID);
        }

        public void RequestMonitor(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID)
        {
            RequestCapture(false, true, false, string.Empty, 0, serverIPAddress, connectionPort, serverMACAddress, processID);
        }

        public void ReleaseMonitor(string serverIPAddress, ushort connectionPort, string serverMACAddress, ushort processID)
        {
            RequestCapture(false, true, true, string.Empty, 0, serverIPAddress, connectionPort, serverMACAddress, processID);
        }

        public void RequestFTPEnable(string serverIPAddress, ushort ftpRequestType, bool isEnableFTP, string userName)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.MSGID_FTP_ENABLED_REQUEST, m_encoderDecoder.EncodeRequestFTPEnableMessage(ftpRequestType, userName, isEnableFTP));
        }

        public void RequestTcpTransfer(string serverIPAddress, ushort connectionPort, ushort tcpRequestType, byte[] message)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.MSGID_TCP_REQUEST, m_encoderDecoder.EncodeTCPRequest(tcpRequestType, message));
        }

        public void NotifyCopyDeleteExperimentFile(string serverIPAddress, int userType, string filePath)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.MSGID_COPY_DELETE_FILE, m_encoderDecoder.EncodeNotifyCopyDeleteExperimentFile(userType, filePath));
        }

        public void RequestDeleteCompletedExperiment(string serverIPAddress)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.MSGID_DELETE_COMPLETED_EXPERIMENT, null);
        }

        public void RequestMissingData(string serverIPAddress, int segmentIndex, int segmentElementIndex, int cycleRampStepIndex)
        {
            Request(Find(serverIPAddress), CommunicatorConfiguration.MSGID_REQUEST_EXPERIMENT_DATA_PACKET, m_encoderDecoder.EncodeRequestExperimentDataPacket(segmentIndex, segmentElementIndex, cycleRampStepIndex));
        }

        /// <summary>
        /// The run requests carry no address: they go to the instrument this PC has captured.
        /// </summary>
        public void SendConfiguration(string experimentFilename, int estimatedRuntime)
        {
            Request(FindCaptured(), CommunicatorConfiguration.MSGID_SEND_CONFIGURATION, m_encoderDecoder.EncodeSendConfigurationMessage(experimentFilename, estimatedRuntime));
        }

        public void RequestEstimatedRunTime()
        {
            Request(FindCaptured(), CommunicatorConfiguration.REQUEST_ESTIMATED_RUN_TIME, null);
        }

        public void RequestStartRun()
        {
            Request(FindCaptured(), CommunicatorConfiguration.MSGID_COMMAND_RUN, null);
        }

        public void RequestAbortRun(bool discardData)
        {
            Request(FindCaptured(), CommunicatorConfiguration.MSGID_COMMAND_STOP, m_encoderDecoder.EncodeAbortRunMessage(discardData));
        }

        public void RequestPauseRun()
        {
            Request(FindCaptured(), CommunicatorConfiguration.MSGID_COMMAND_PAUSE, null);
        }

        /// <summary>
        /// There is no resume message: a paused run is run on.
        /// </summary>
        public void RequestResumeRun()
        {
            Request(FindCaptured(), CommunicatorConfiguration.MSGID_COMMAND_RUN, null);
        }

        /// <summary>
        /// Returns null for an address with no connection, and Request then drops the frame.
        /// </summary>
        private AriaMxSocket Find(string serverIPAddress)
        {
            AriaMxSocket ariaMxSocket;
            lock (m_sockets)
            {
                m_sockets.TryGetValue(serverIPAddress, out ariaMxSocket);
            }
            return ariaMxSocket;
        }

        private AriaMxSocket FindCaptured()
        {
            lock (m_sockets)
            {
                // With no captured connection this returns null and the run request is dropped. If
                // more than one connection is marked captured, which one is picked depends on
                // dictionary enumeration order, which is not defined.
                return m_sockets.Values.FirstOrDefault(s => s.Captured);
            }
        }

        /// <summary>
        /// Queues one frame; without a connection nothing is sent and the caller's wait for the
        /// answer runs out. The first frame of an empty queue starts the sending on a pool thread.
        /// </summary>
        private void Request(AriaMxSocket ariaMxSocket, byte id, byte[] message)
        {
            if (ariaMxSocket == null)
            {
                return;
            }
            lock (ariaMxSocket.m_requestQueue)
            {
                // The frame is encoded at queue time, so its payload is fixed when the request is
                // made.
                ariaMxSocket.m_requestQueue.Enqueue(m_encoderDecoder.EncodeMessagePacket(id, message));
                // A count above 1 means a sender is already working on this queue, because the
                // sender removes the head only after finishing it. That sender will pick up this
                // frame; a second sender would send frames without waiting for acknowledges. For
                // example, A enqueued on an empty queue gives count 1 and starts a sender, and B
                // enqueued while A waits gives count 2 and just returns.
                if (ariaMxSocket.m_requestQueue.Count > 1)
                {
                    return;
                }
            }
            ThreadPool.QueueUserWorkItem(SendQueued, ariaMxSocket);
        }

        /// <summary>
        /// Sends the queued frames one by one. The frame being sent stays at the head of the queue
        /// until it is acknowledged or TimeOut has passed, so a 0xBB answer can send it again.
        /// </summary>
        private void SendQueued(object state)
        {
            AriaMxSocket ariaMxSocket = (AriaMxSocket)state;
            AriaMxData data;
            lock (ariaMxSocket.m_requestQueue)
            {
                // The queue cannot be empty here, because a sender is started only when a frame
                // made the count 1, and only the sender dequeues.
                data = ariaMxSocket.m_requestQueue.Peek();
            }
            while (data != null)
            {
                // Resetting the counter gives each frame its own MaxRetry resends.
                ariaMxSocket.RetryCount = 0;
                // The handle is reset before the frame is sent. An acknowledge can arrive on the
                // receive thread right after the send, and resetting afterwards could erase it.
                ariaMxSocket.m_waitLastInstructionFinish.Reset();
                // A failed send skips the wait. Resends triggered by 0xBB share this single
                // TimeOut window, which is measured from the first send. On timeout the frame is
                // only logged and then dropped, not sent again.
                if (Send(ariaMxSocket, data.GetByte()) && !ariaMxSocket.m_waitLastInstructionFinish.WaitOne(TimeOut))
                {
                    Tracer.WriteLine("No acknowledge for message " + data.ID + " from " + ariaMxSocket.IpAddress, "SendQueued");
                }
                lock (ariaMxSocket.m_requestQueue)
                {
                    // The empty check and the dequeue happen under the same lock that Request
                    // uses. A frame queued right after the queue empties therefore sees count 1
                    // and starts a new sender, so no frame is left waiting.
                    ariaMxSocket.m_requestQueue.Dequeue();
                    data = ariaMxSocket.m_requestQueue.Count > 0 ? ariaMxSocket.m_requestQueue.Peek() : null;
                }
            }
        }

        /// <summary>
        /// Called on the receive thread when 0xBB arrives. RetryCount goes 0→1→2→3, so a fourth
        /// 0xBB for the same frame is ignored. With an empty queue nothing is sent.
        /// </summary>
        private void SendAgain(AriaMxSocket ariaMxSocket)
        {
            AriaMxData data = null;
            lock (ariaMxSocket.m_requestQueue)
            {
                if (ariaMxSocket.m_requestQueue.Count > 0 && ariaMxSocket.RetryCount < MaxRetry)
                {
                    ariaMxSocket.RetryCount++;
                    data = ariaMxSocket.m_requestQueue.Peek();
                }
            }
            if (data != null)
            {
                Send(ariaMxSocket, data.GetByte());
            }
        }

        /// <summary>
        /// Returns false and traces the error instead of throwing, for example when the socket has
        /// been closed. Only frames that were actually sent reach the log.
        /// </summary>
        private bool Send(AriaMxSocket ariaMxSocket, byte[] frame)
        {
            try
            {
                ariaMxSocket.TCPSocket.Send(frame);
                ariaMxSocket.LastSendTime = DateTime.Now;
                LogMessage(ariaMxSocket, "sent", frame, frame.Length);
                return true;
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.Message, "Send");
                return false;
            }
        }

        #endregion

        #region Receiving

        /// <summary>
        /// Runs until the connection ends. An end that was not asked for (the instrument closed it
        /// or the network failed) is reported as DisconnectResponse with Success 0.
        /// </summary>
        private void Receive(object state)
        {
            // Each read appends after any partial frame left from the previous read, and asks only
            // for the free space left in the buffer.
            AriaMxSocket ariaMxSocket = (AriaMxSocket)state;
            try
            {
                int count;
                // Receive returns 0 when the instrument closes the connection, which ends the
                // loop. If leftover bytes ever fill the whole buffer, the requested size is 0,
                // Receive returns 0, and the loop ends the same way.
                while ((count = ariaMxSocket.TCPSocket.Receive(ariaMxSocket.ReceivedDataBuffer, ariaMxSocket.StartReadIndex,
                    AriaMxSocket.BufferSize - ariaMxSocket.StartReadIndex, SocketFlags.None)) > 0)
                {
                    ariaMxSocket.LastReceiveTime = DateTime.Now;
                    // The whole buffer from index 0 is logged, so bytes left over from the
                    // previous read appear again in this entry.
                    LogMessage(ariaMxSocket, "received", ariaMxSocket.ReceivedDataBuffer, ariaMxSocket.StartReadIndex + count);
                    OnDataReceived(ariaMxSocket, ariaMxSocket.StartReadIndex + count);
                }
            }
            catch (Exception ex)
            {
                Tracer.WriteLine(ex.Message, "Receive");
            }
            bool lost;
            lock (m_sockets)
            {
                // The connection counts as lost only if this socket is still the one registered
                // for its address. If RequestDisconnect, Dispose or a newer Connect already
                // removed or replaced it, nothing is raised. Find takes the same lock again, which
                // is allowed because Monitor locks are reentrant.
                lost = Find(ariaMxSocket.IpAddress) == ariaMxSocket && m_sockets.Remove(ariaMxSocket.IpAddress);
            }
            if (lost)
            {
                ariaMxSocket.TCPSocket.Close();
                Raise(DisconnectResponse, new SocketDisconnectEventArgs(ariaMxSocket.IpAddress, ariaMxSocket.Port, 0));
            }
        }

        /// <summary>
        /// Splits the received bytes into messages with the decoder. 0xBB (checksum mismatch) is not
        /// one of the decoder's one-byte messages, so it is taken off here. An incomplete frame at
        /// the end stays at the start of the buffer for the next read.
        /// </summary>
        private void OnDataReceived(AriaMxSocket ariaMxSocket, int length)
        {
            // length covers both the leftover bytes at the start of the buffer and the bytes just
            // read.
            byte[] buffer = ariaMxSocket.ReceivedDataBuffer;
            int offset = 0;
            // decoded starts at 1 only so the loop is entered. Once the decoder consumes 0 bytes,
            // the rest is an incomplete frame and the loop stops.
            int decoded = 1;
            while (offset < length && decoded > 0)
            {
                // 0xBB is recognised only where a message would start, never inside a frame.
                if (buffer[offset] == CommunicatorConfiguration.MSGID_ACK_CHECKSUM_MISMATCH)
                {
                    SendAgain(ariaMxSocket);
                    offset++;
                    continue;
                }
                // The unread part is copied into a new array on every pass, so the decoder always
                // starts at index 0 of its input.
                byte[] rest = CommunicationUtility.GetPortionOfBytesArray(buffer, offset, length - offset);
                // decoded receives the number of bytes the decoder consumed from rest, which moves
                // offset forward past the messages returned.
                foreach (AriaMxData message in m_encoderDecoder.DecodeRawMessage(rest, rest.Length, out decoded))
                {
                    // An exception in one decoder or handler is traced and does not stop later
                    // messages or the receive loop.
                    try
                    {
                        Dispatch(ariaMxSocket, message);
                    }
                    catch (Exception ex)
                    {
                        Tracer.WriteLine(ex.Message, "Dispatch");
                    }
                }
                offset += decoded;
            }
            // For example, with length 100 and offset 92, the 8 leftover bytes move to indexes 0–7
            // and the next read writes from index 8. When everything was consumed, 0 bytes are
            // copied. BlockCopy handles the overlapping source and destination in the same array.
            ariaMxSocket.StartReadIndex = length - offset;
            Buffer.BlockCopy(buffer, offset, buffer, 0, ariaMxSocket.StartReadIndex);
        }

        private void Dispatch(AriaMxSocket ariaMxSocket, AriaMxData message)
        {
            string ip = ariaMxSocket.IpAddress;
            // The multipart state is passed by ref to the data-packet decoders, which may change
            // it, and OnDataPacket stores it back. All other messages leave it as it is.
            bool multipart = ariaMxSocket.Multipart;
            switch (message.ID)
            {
                case CommunicatorConfiguration.MSGID_ACK_CHECKSUM_MATCH:
                    // Releases SendQueued's wait, so the next queued frame can go out.
                    ariaMxSocket.m_waitLastInstructionFinish.Set();
                    break;
                case CommunicatorConfiguration.MSGID_MOP_EQUIPMENT_STATUS:
                // Unsolicited status messages and answers to RequestEquipmentStatus raise the same
                // event.
                case CommunicatorConfiguration.RESPONSE_EQUIPMENT_STATUS:
                    Raise(MOPEquipmentStatusMessage, m_encoderDecoder.DecodeEquipmentStatusData(message, ip));
                    break;
                case CommunicatorConfiguration.RESPONSE_FIRMWARE_STATUS:
                    Raise(FirmwareResponse, m_encoderDecoder.DecodeFirmwareData(message, ip));
                    break;
                case CommunicatorConfiguration.RESPONSE_DYE_CONFIGURATION_STATUS:
                    Raise(DyeConfigurationStatusResponse, new SocketDyeConfigStatusResponseEventArgs(m_encoderDecoder.DecodeDyeConfigurationStatus(message)));
                    break;
                case CommunicatorConfiguration.RESPONSE_INSTRUMENT_IDENTIFICATION:
                    Raise(InstrumentIdentificationResponse, m_encoderDecoder.DecodeInstrumentIdentification(message, ip));
                    break;
                case CommunicatorConfiguration.RESPONSE_ESTIMATED_RUN_TIME:
                    Raise(EstimatedRunTimeResponse, m_encoderDecoder.DecodeEstimatedRunTimeResponse(message));
                    break;
                case CommunicatorConfiguration.RESPONSE_WELLS_TYPE:
                    Raise(WellsTypeResponse, m_encoderDecoder.DecodeWellsType(message));
                    break;
                case CommunicatorConfiguration.RESPONSE_PRIMED_USER:
                    Raise(PrimeUserResponse, m_encoderDecoder.DecodePrimeUserResponse(message, ip));
                    break;
                case CommunicatorConfiguration.RESPONSE_MONITORED_USER:
                    Raise(MonitoredUserResponse, m_encoderDecoder.DecodeMonitoredUserResponse(message, ip));
                    break;
                case CommunicatorConfiguration.RESPONSE_FTP_FILE:
                    Raise(FTPFileStatusMessage, m_encoderDecoder.DecodeFTPFileStatus(message, ip));
                    break;
                case CommunicatorConfiguration.RESPONSE_RUNNING_FILENAME:
                    Raise(RunningFilenameMessage, m_encoderDecoder.DecodeRunningFileName(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_RUN_TIME_STATUS:
                // As with equipment status, pushed run-time status and the answer to a status
                // request share one event.
                case CommunicatorConfiguration.RESPONSE_RUN_TIME_STATUS:
                    Raise(RunTimeStatusMessage, m_encoderDecoder.DecodeRunTimeStatus(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_USER_LOGIN_RESPONSE:
                    Raise(UserLoginResponse, m_encoderDecoder.DecodeUserLoginResponse(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_RESPONSE:
                    // Both the plain and the CFR login answers raise UserLoginResponse, each
                    // through its own decoder.
                    Raise(UserLoginResponse, m_encoderDecoder.DecodeCFRUserLoginResponse(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_INSTRUMENT_CAPTURE_RELEASE_CONFIRMATION:
                    OnCaptureReleaseConfirmation(ariaMxSocket, m_encoderDecoder.DecodeCaptureReleaseConfirmation(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_COPY_DELETE_FILE_RESPONSE:
                    Raise(CopyDeleteExperimentFileResponse, m_encoderDecoder.DecodeCopyDeleteExperimentFileResposne(message));
                    break;
                case CommunicatorConfiguration.MSGID_DELETE_COMPLETED_EXPERIMENT_CONFIRMATION:
                    Raise(DeleteExperimentConfirmationResponse, m_encoderDecoder.DecodeDeleteCurrentExperimentConfirmation(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_FTP_ENABLED_RESPONSE:
                    Raise(FTPEnableResponse, m_encoderDecoder.DecodeFTPEnableResponse(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_TCP_RESPONSE:
                    Raise(TCPResponse, m_encoderDecoder.DecodeTCPResponse(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_EXPERIMENT_DATA_PACKET_NEW:
                    // The well and dye counts come from the last capture or monitor confirmation
                    // on this connection.
                    OnDataPacket(ariaMxSocket, m_encoderDecoder.DecodeExperimentDataPacket(message, ariaMxSocket.WellCount, ariaMxSocket.DyeCount, ref multipart), multipart);
                    break;
                case CommunicatorConfiguration.MSGID_RESPONSE_EXPERIMENT_DATA_PACKET:
                    OnDataPacket(ariaMxSocket, m_encoderDecoder.DecodeMissingDataPacket(message, ariaMxSocket.WellCount, ariaMxSocket.DyeCount, ref multipart), multipart);
                    break;
                case CommunicatorConfiguration.MSGID_INSTRUMENT_ERROR_NOTIFICATION:
                    Raise(InstrumentErrorNotification, m_encoderDecoder.DecodeIntrumentErrorNotification(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_EXPERIMENT_COMPLETE_ABORT_NOTIFICATION:
                    Raise(ExperimentAbortCompleteMessage, m_encoderDecoder.DecodeExperimentAbortCompleteResponse(message, ip));
                    break;
                case CommunicatorConfiguration.MSGID_INSTRUMENT_SETTINGS_CHANGED_NOTIFICATION:
                    Raise(InstrumentSettingsChangedMessage, m_encoderDecoder.DecodeInstrumentSettingsChanged(message, ip, ariaMxSocket.Port));
                    break;
                case CommunicatorConfiguration.MSGID_INSTRUMENT_SAVE_COMPLETED_NOTIFICATION:
                    Raise(InstrumentSaveCompletedMessage, m_encoderDecoder.DecodeInstrumentSaveCompleted(message, ip));
                    // Message IDs not listed here are dropped without trace.
                    break;
            }
        }

        /// <summary>
        /// One confirmation answers capture, monitor and release. The decoder hands the bank well
        /// count and dye count (bytes 13 and 14) over as CaptureStatus and MonitorStatus; the data
        /// packets of this connection are read with them.
        /// </summary>
        private void OnCaptureReleaseConfirmation(AriaMxSocket ariaMxSocket, SocketInstrumentCaptureMonitorReleaseResponseEventArgs e)
        {
            // Release or failure clears the flag, while a successful capture sets it. For example,
            // ReleaseCapture yields a confirmation with IsCapture and IsRelease, which leaves
            // Captured false even on success, so FindCaptured no longer returns this connection.
            if (e.IsCapture)
            {
                ariaMxSocket.Captured = e.CaptureSuccess && !e.IsRelease;
            }
            if (e.IsMonitor)
            {
                ariaMxSocket.Monitored = e.MonitorSuccess && !e.IsRelease;
            }
            // Counts are updated only while the connection is captured or monitored, so a release
            // keeps the last counts.
            if (ariaMxSocket.Captured || ariaMxSocket.Monitored)
            {
                ariaMxSocket.WellCount = e.CaptureStatus;
                ariaMxSocket.DyeCount = e.MonitorStatus;
            }
            // State is updated before the events are raised, so handlers already see the new
            // Captured and Monitored flags. Every confirmation raises CaptureReleaseResponse, and
            // monitor confirmations also raise MonitorReleaseResponse.
            Raise(CaptureReleaseResponse, e);
            if (e.IsMonitor)
            {
                Raise(MonitorReleaseResponse, new SocketInstrumentMonitorReleaseResponseEventArgs(ariaMxSocket.IpAddress, e.IsRelease, e.MonitorSuccess));
            }
        }

        /// <summary>
        /// A packet sent in parts is raised once its last part is in; a missing packet the
        /// instrument no longer has decodes to null.
        /// </summary>
        private void OnDataPacket(AriaMxSocket ariaMxSocket, SocketExperimentDataPacketEventArgs e, bool multipart)
        {
            // The multipart state is stored even when the decoder returned null, so the next part
            // is decoded with it.
            ariaMxSocket.Multipart = multipart;
            if (e != null && !multipart)
            {
                Raise(ExperimentDataPacketMessage, e);
            }
        }

        #endregion

        /// <summary>
        /// The event's delegate is read once when the argument is passed, so an unsubscribe on
        /// another thread cannot make it null between the check and the call.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Formatting runs only when logging is on. BitConverter.ToString writes each byte as two
        /// hex digits separated by hyphens.
        /// </summary>
        private void LogMessage(AriaMxSocket ariaMxSocket, string direction, byte[] data, int length)
        {
            if (IsEnableMessageLog)
            {
                Logger.LogTcpTrace("{0} {1} {2}", ariaMxSocket.IpAddress, direction, BitConverter.ToString(data, 0, length));
            }
        }
    }
}
