/*
 * Finds instruments by UDP broadcast. Each registered port gets a broadcast-enabled socket bound
 * on all local interfaces, and discovery or pending-files requests are broadcast on that port.
 * Replies arriving there are decoded and raised as OnInstrumentDiscovery or
 * OnInstrumentPendingFiles. Calls go in the order InsertIntoDiscoveryDictionary,
 * InitializeUDPSocket, then broadcasting and listening, because per-port data is looked up in the
 * dictionary and only ports in the active list count as online. Listening is a chain of threads:
 * each does one blocking receive, handles the datagram, then starts the next thread for the same
 * port.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Linq;
using System.Net.NetworkInformation;
using System.Diagnostics;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.InstrumentCommunicator
{
    public class DiscoveryCommunicator
    {
        // Private fields
        private DiscoveryThreadData m_discoveryThreadData;
        /// <summary>
        /// Per-port state (socket, receive buffer, running flag). GetDiscoveryThreadData indexes
        /// this directly, so any port never passed to InsertIntoDiscoveryDictionary throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<ushort,DiscoveryThreadData> m_discoveryDictionary;
        private IEncoderDecoder m_encoderDecoder;
        /// <summary>
        /// Set to true only by an unexpected failure while handling a received datagram; nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool m_canClose;
        EndPoint incomingEndPoint;
        private AutoResetEvent m_waitRequestFileFree = new AutoResetEvent(false);
        /// <summary>
        /// The set of "online" ports. A port is added after a successful bind, and removed whenever
        /// its socket is closed by StopDiscovery or a failure path. Broadcasting and listening do
        /// nothing useful for ports missing from it.
        /// </summary>
        private List<ushort> m_activePorts = new List<ushort>();

        // Public events
        public event EventHandler<InstrumentDiscoveryArgs> OnInstrumentDiscovery;
        public event EventHandler<InstrumentPendingFilesArgs> OnInstrumentPendingFiles;

        // Public properties
        public int TimeOut
        {
            get { return CommunicatorConfiguration.DISCOVERY_TIMEOUT; }        
        }

        public IPAddress LocalIPAddress
        {
            // Re-reads and parses the host address on every access; IPAddress.Parse throws
            // FormatException if the returned string is not an address.
            get { return IPAddress.Parse(CommunicationUtility.GetHostIPAdd()); }
        }

        public bool CanClose
        {
            get { return m_canClose; }
            private set { m_canClose = value; }
        }

        

        public DiscoveryCommunicator()
        {
            m_encoderDecoder = new AriaMxMessageEncoderDecoder();
            m_discoveryDictionary = new Dictionary<ushort, DiscoveryThreadData>();
        }

        /// <summary>
        /// Makes the port's thread data the current one, the registered one when the port is
        /// already registered, so StopDiscovery acts on the last port passed here.
        /// </summary>
        public void InsertIntoDiscoveryDictionary(ushort discoveryPort)
        {
            // The new object, with its fresh 1024-byte buffer, is kept only for a port seen for
            // the first time. Repeat calls leave the registered socket and IsRunning untouched.
            m_discoveryThreadData = new DiscoveryThreadData();
            m_discoveryThreadData.DiscoveryPort = discoveryPort;

            if (m_discoveryDictionary.ContainsKey(discoveryPort))
            {
                m_discoveryThreadData = m_discoveryDictionary[discoveryPort];
                return;
            }

            m_discoveryDictionary.Add(discoveryPort, m_discoveryThreadData);
        }

        public void InitializeUDPSocket(ushort discoveryPort)
        {
            // Returns early when a UDP listener already exists on the port, including this
            // communicator's own socket, so calling again does not try to bind a second time.
            if (IsInUsed(discoveryPort))
                return;

            Socket discoverySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            try
            {
                // The Broadcast option is what permits SendTo with IPAddress.Broadcast; without it
                // those sends fail with a SocketException.
                discoverySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                incomingEndPoint = new IPEndPoint(IPAddress.Any, discoveryPort);
                // Binding to IPAddress.Any lets the same socket both send broadcasts and receive
                // replies on this port from any interface.
                discoverySocket.Bind(incomingEndPoint);
                GetDiscoveryThreadData(discoveryPort).DiscoverySocket = discoverySocket;
                m_activePorts.Add(discoveryPort);
            }
            catch
            {
                // Any failure here closes the new socket and swallows the exception, leaving the
                // port offline. Failures include setting the option, binding, or looking up an
                // unregistered port.
                discoverySocket.Close();
            }
        }

        public int BroadcastDiscoveryMessage(ushort discoveryPort)
        {
            // Returns 1 when the port is offline, after starting a listener instead of sending
            // where the port has a socket, and otherwise the bytes sent.
            int length = 1;
            if (IsOnline(discoveryPort))
            {
                // Exceptions from the send are not caught here and reach the caller.
                length = SendDiscoveryMessage(discoveryPort);
                return length;
            }
            if (GetDiscoveryThreadData(discoveryPort).DiscoverySocket != null)
                ListenToInstrument(discoveryPort, null);
            return length;
        }

        /// <summary>
        /// Returns bytes sent when online, 1 when offline, and 0 after a failure that also closes
        /// the socket and takes the port offline.
        /// </summary>
        public int BroadcastPendingFilesMessage(ushort discoveryPort)
        {
            int length = 1;
            Socket socket = null;
            try
            {
                if (IsOnline(discoveryPort))
                {
                    socket = GetDiscoveryThreadData(discoveryPort).DiscoverySocket;
                    byte[] pendingFilesDiscoveryMessage = GetPendingFilesDiscoveryMessage();
                    // The request goes to the limited broadcast address on the same port the
                    // socket is bound to.
                    IPEndPoint loGroup = new IPEndPoint(IPAddress.Broadcast, discoveryPort);
                    return socket.SendTo(pendingFilesDiscoveryMessage, loGroup);
                }
            }
            catch (Exception ex)
            {
                if (socket != null)
                {
                    socket.Close();
                    m_activePorts.Remove(discoveryPort);
                }
                Logger.Log(ex);
                // Returning 0 lets callers tell a failed send apart from the offline result of 1.
                length = 0;
            }
            return length;
        }

        private SocketDiscoverEventArgs GetDiscoveredInstrumentInfo(DiscoveryBroadcastReplyData messageReceived)
        {
            return new SocketDiscoverEventArgs(messageReceived);
        }

        private SocketPendingFilesEventArgs GetPendingFilesInfo(PendingFilesReplyData messageReceived)
        {
            return new SocketPendingFilesEventArgs(messageReceived);
        }

        public void StopDiscovery()
        {
            // Acts on whichever port InsertIntoDiscoveryDictionary handled last, so that method
            // must have been called first. IsRunning is not cleared here.
            if (m_discoveryThreadData.DiscoverySocket != null)
                m_discoveryThreadData.DiscoverySocket.Close();
            m_activePorts.Remove(m_discoveryThreadData.DiscoveryPort);
        }

        /// <summary>
        /// Closes every socket but leaves the ports marked as online, except where a listener
        /// ends on its closed socket.
        /// </summary>
        public void StopListenBroadcastNotification()
        {
            // Dictionary entries are kept, so later calls can still look these ports up.
            foreach (var item in m_discoveryDictionary)
            {
                if (item.Value != null)
                {
                    if (item.Value.DiscoverySocket != null)
                    {
                        item.Value.DiscoverySocket.Close();
                       
                    }
                }
            }
        }

        /// <summary>
        /// Takes an object so it can be used as a ParameterizedThreadStart; the argument must be a
        /// boxed ushort or the cast throws. One receive loop serves both kinds of reply on a port,
        /// so none is started while the port already has one.
        /// </summary>
        public void ListenToInstrumentDiscoveryReply(object portNumber)
        {
            ushort discoveryPort = (ushort)portNumber;
            // Does nothing unless the port is online. IsRunning stays true along the whole chain
            // of listener threads, because OnDataReceived restarts listening without clearing it;
            // only the failure paths reset it.
            if (IsOnline(discoveryPort) && !GetDiscoveryThreadData(discoveryPort).IsRunning)
            {
                GetDiscoveryThreadData(discoveryPort).IsRunning = true;
                ListenToInstrument(discoveryPort, null);
            }
        }

        public void ListenToPendingFilesReply(object portNumber)
        {
            ListenToInstrumentDiscoveryReply(portNumber);
        }

        private byte[] GetComposedDiscoveryMessage()
        {
            DiscoveryBroadcastData msg = new DiscoveryBroadcastData();
            // The encoded message carries this host's address string.
            msg.InstrumentIPAddress = this.LocalIPAddress.ToString();

            return m_encoderDecoder.EncodeDiscoveryBroadcastDataToByte(msg);
        }

        private byte[] GetPendingFilesDiscoveryMessage()
        {
            PendingFilesData msg = new PendingFilesData();
            msg.InstrumentIPAddress = this.LocalIPAddress.ToString();

            return m_encoderDecoder.EncodePendingFilesBroadcastDataToByte(msg);
        }

        private void OnDataReceived(byte[] receivedData , int count, ushort discoveryPort, EndPoint endpoint)
        {
            bool isException = false;               
            
            try
            {
                AriaMxMessageEncoderDecoder encoderDecoder = new AriaMxMessageEncoderDecoder();
                // The first three bytes of the datagram are the command ID. A pending-files reply
                // is tested first, then a discovery reply. A datagram matching neither raises no
                // event, but listening still resumes.
                byte[] commandID = CommunicationUtility.GetPortionOfBytesArray(receivedData, 0, 3);
                if(encoderDecoder.AuthenticatePendingFileReply(commandID))
                {
                    PendingFilesReplyData pendingFilesReply = GetPendingFilesRepliedData(receivedData, count);
                    // The pending-files event is raised only when the decoded reply has an IP
                    // address and someone has subscribed.
                    if (pendingFilesReply.InstrumentIPAddress != null && OnInstrumentPendingFiles != null)
                    {
                        InstrumentPendingFilesArgs args = new InstrumentPendingFilesArgs(pendingFilesReply);
                        OnInstrumentPendingFiles(this, args);
                    }
                }
                else if(encoderDecoder.AuthenticateInstrumentReply(commandID))
                {
                    DiscoveryBroadcastReplyData msgReceived = GetBroadcastRepliedData(receivedData, count);
                    InstrumentDiscoveryArgs args = new InstrumentDiscoveryArgs(msgReceived);
                    OnInstrumentDiscovery(this, args);
                }
                // Listening resumes only after the handlers return, so events run on the listener
                // thread. The next receive is started on a new thread with the endpoint filled in
                // by this receive.
                ListenToInstrument(discoveryPort, endpoint);
            }
            catch (InvalidInstrumentException invalidHostEx)
            {
                // The socket stays open here, but the restart call in the try block is skipped, so
                // no further receive is started for this port.
                Tracer.WriteLine(invalidHostEx.Message, new StackFrame().GetMethod().Name);
            }
            catch (Exception ex)
            {
                // Any other failure marks the communicator closable, closes this port's socket and
                // takes the port offline.
                isException = true;
                CanClose = true;
                Tracer.WriteLine(ex.Message, new StackFrame().GetMethod().Name);
            }

            if (isException)
            {
                // This cleanup runs outside the try, after the trace, so the port's state is reset
                // whichever step failed.
                DiscoveryThreadData threadData = GetDiscoveryThreadData(discoveryPort);
                threadData.IsRunning = false;
                threadData.DiscoverySocket.Close();
                m_activePorts.Remove(discoveryPort);
            }
        }

        private void CheckForTimeout(IAsyncResult result)
        {           
            bool success = false;
            success = result.AsyncWaitHandle.WaitOne(TimeOut);
        }

        private DiscoveryBroadcastReplyData GetBroadcastRepliedData(byte[] receivedData, int count)
        {
            DiscoveryBroadcastReplyData msgReceived = new DiscoveryBroadcastReplyData();
            m_encoderDecoder.DecodeDiscoveryBroadcastReplyData(msgReceived, receivedData, count);
            
            return msgReceived;
        }

        private PendingFilesReplyData GetPendingFilesRepliedData(DiscoveryThreadData discoveryThreadData, int length)
        {
            byte[] receivedData = discoveryThreadData.ReceivedDataBuffer;
            PendingFilesReplyData msgReceived = new PendingFilesReplyData();
            m_encoderDecoder.DecodePendingFilesBroadcastReplyData(msgReceived, receivedData, length);

            return msgReceived;
        }

        private PendingFilesReplyData GetPendingFilesRepliedData(byte[] receivedData, int length)
        {
            PendingFilesReplyData msgReceived = new PendingFilesReplyData();
            m_encoderDecoder.DecodePendingFilesBroadcastReplyData(msgReceived, receivedData, length);

            return msgReceived;
        }

        private void CloseDiscoverySocket(IAsyncResult result)
        {            
            DiscoveryThreadData asnycState = result.AsyncState as DiscoveryThreadData;
            Socket socket = asnycState.DiscoverySocket;
            socket.Close();
            m_activePorts.Remove(asnycState.DiscoveryPort);
            socket = null;
            
        }     

        private DiscoveryThreadData GetDiscoveryThreadData(ushort discoveryPort)
        {
            return m_discoveryDictionary[discoveryPort];            
        }

        private void ListenToInstrument(ushort discoveryPort, EndPoint endpoint)
        {
            // Each call creates a new Thread, which is a foreground thread by default. A listener
            // blocked in ReceiveFrom therefore keeps the process alive until its socket is closed.
            ThreadStart detectionThread =
                    new ThreadStart(() =>
                    {
                        DoListen(discoveryPort, endpoint);
                    });
            var th = new Thread(detectionThread);
            // The port number in the thread name tells listener threads apart while debugging.
            th.Name = "DiscoveryCommunicator listen to:" + discoveryPort;
            th.Start();
        }

        private void DoListen(ushort discoveryPort, EndPoint endpoint)
        {
            DiscoveryThreadData threadData = GetDiscoveryThreadData(discoveryPort);
            // The same per-port 1024-byte buffer is reused by every receive on this port.
            // OnDataReceived decodes it in place before the next receive is started.
            byte[] receivedData = threadData.ReceivedDataBuffer;
            threadData.DiscoveryPort = discoveryPort;
            Socket discoverySocket = threadData.DiscoverySocket;
            try
            {
                if (endpoint == null)
                {
                    // ReceiveFrom overwrites this endpoint with the sender's address and port.
                    endpoint = new IPEndPoint(IPAddress.Any, threadData.DiscoveryPort);
                }
                
                // Blocking call until data is received
                int length = discoverySocket.ReceiveFrom(receivedData, ref endpoint);

                // Only the first length bytes belong to this datagram; the rest of the buffer may
                // hold older data, which is why the count is passed on to the decoders.
                OnDataReceived(receivedData, length, discoveryPort, endpoint);
            }            
            catch (SocketException ex)
            {
                Tracer.WriteLine(ex.Message, new StackFrame().GetMethod().Name);
                // Closing the socket ends listening on this port and takes it offline.
                threadData.IsRunning = false;
                threadData.DiscoverySocket.Close();
                m_activePorts.Remove(discoveryPort);
            }
            catch (ObjectDisposedException)
            {
                // The socket was closed before the receive began: listening on this port has ended.
                threadData.IsRunning = false;
            }
        } 

        private int SendDiscoveryMessage(ushort discoveryPort)
        {
            int length = 1;

            Socket socket = GetDiscoveryThreadData(discoveryPort).DiscoverySocket;

            byte[] msgToBeSent = GetComposedDiscoveryMessage();
            IPEndPoint loGroup = new IPEndPoint(IPAddress.Broadcast, discoveryPort);
            length = socket.SendTo(msgToBeSent, loGroup);

            return length;
        }

        private void m_checkPortTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            foreach(var item in m_discoveryDictionary)
            {
                // Re-runs the socket setup for every registered port. Ports still bound are
                // skipped by the IsInUsed check inside InitializeUDPSocket.
                InitializeUDPSocket(Convert.ToUInt16(item.Value.DiscoveryPort));
            }
        }

        private bool IsInUsed(ushort port)
        {
            var ips = from p in IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners()
                      where p.Port == port
                      select p;
            // True only when exactly one active UDP listener uses the port. With none, the result
            // is false and binding proceeds.
            return ips.Count() == 1;
        }

        private bool IsOnline(ushort port)
        {
            return m_activePorts.Contains(port);
        }
    }

    /// <summary>
    /// Per-port listening state, shared by every listener thread started for that port.
    /// </summary>
    public class DiscoveryThreadData
    {
        public ushort DiscoveryPort { get; set; }
        public Socket DiscoverySocket { get; set; }
        public bool IsRunning { get; set; }
        public byte[] ReceivedDataBuffer { get; set; }

        public DiscoveryThreadData()
        {
            DiscoveryPort = 0;
            IsRunning = false;
            ReceivedDataBuffer = new byte[1024];
        }

        /// <summary>
        /// Copies only the port and the running flag, so the socket and buffer remain null.
        /// </summary>
        public DiscoveryThreadData(DiscoveryThreadData discoveryThreadData)
        {
            DiscoveryPort = discoveryThreadData.DiscoveryPort;
            IsRunning = discoveryThreadData.IsRunning;
        }
    }
}
