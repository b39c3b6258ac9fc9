/*
 * Tests the instrument socket singleton end to end over loopback. Each test writes a new temp
 * config, installs it as the current configuration, gets the socket, and drives it against a
 * TcpListener that a background thread serves as the instrument. Connect subscribes to
 * ConnectStatusChanged and calls ConnectToSocket, which returns Pending, then waits for the event.
 * Capture, release and disconnect are then checked through the socket's state properties.
 * SettingsStore acts as both storage and service locator, so port settings save into memory.
 * PromptInstrument is a RealProxy communicator that calls the socket's private TCP response
 * handler inside RequestTcpTransfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Xml.Serialization;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The program's instrument socket (a singleton) over its default transport, the TCP communicator, talking to a
    /// stand-in instrument on 127.0.0.1. The simulator joins it only with /internal on the process command line,
    /// which a test host cannot pass.
    /// </summary>
    public class InstrumentSocketTests
    {
        private const string Loopback = "127.0.0.1";

        /// <summary>
        /// Writes TimeOut and ApplicationVersion settings to a uniquely named temp file and makes a
        /// manager over it the current one before asking for the socket. Because the socket is a
        /// singleton, tests may receive the same instance.
        /// </summary>
        private static InstrumentSocket Socket()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TimeOut\" value=\"300\" /><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path);
            return InstrumentSocket.GetInstrumentSocket();
        }

        /// <summary>
        /// Accepts one connection, acknowledges every frame and answers a capture request with a confirmation
        /// whose mode byte and status code are given.
        /// </summary>
        private static Thread Instrument(TcpListener listener, byte confirmationMode, byte captureStatus)
        {
            var thread = new Thread(() =>
            {
                // Only one connection is accepted, so the thread ends once that client closes or
                // stays silent past the 10 second read timeout; tests Join it to confirm the
                // disconnect reached the instrument.
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    var codec = new AriaMxMessageEncoderDecoder();
                    var buffer = new byte[4096];
                    int count;
                    try
                    {
                        // Each read is passed to the codec with its byte count, and every message
                        // it yields is handled in turn; a read of 0 means the client closed its
                        // end.
                        while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            foreach (AriaMxData message in codec.DecodeRawMessage(buffer, count))
                            {
                                // Every decoded frame, including the capture request itself, is
                                // acknowledged first, so the acknowledgement always precedes the
                                // confirmation frame.
                                stream.WriteByte(CommunicatorConfiguration.MSGID_ACK_CHECKSUM_MATCH);
                                if (message.ID == CommunicatorConfiguration.MSGID_INSTRUMENT_CAPTURE)
                                {
                                    // The 15-byte confirmation is all zero except the mode byte at
                                    // index 0 and the status code at index 13, which the tests
                                    // vary to get a success or a refusal.
                                    var confirmation = new byte[15];
                                    confirmation[0] = confirmationMode;
                                    confirmation[13] = captureStatus;
                                    byte[] frame = codec.EncodeMessagePacket(CommunicatorConfiguration.MSGID_INSTRUMENT_CAPTURE_RELEASE_CONFIRMATION, confirmation).GetByte();
                                    stream.Write(frame, 0, frame.Length);
                                }
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // the client closed the connection or the read timed out
                    }
                }
            });
            // A background thread cannot keep the test process alive if a test fails before
            // joining it.
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        private static ConnectStatusEventArgs Connect(InstrumentSocket socket, ushort port)
        {
            // The handler keeps the event arguments and signals; it is subscribed before
            // ConnectToSocket so an event raised during that call is not missed.
            ConnectStatusEventArgs status = null;
            var done = new ManualResetEventSlim();
            EventHandler<ConnectStatusEventArgs> handler = (sender, e) => { status = e; done.Set(); };
            socket.ConnectStatusChanged += handler;
            try
            {
                // The outcome arrives only through the event, and the test fails if none comes
                // within 10 seconds.
                Assert.Equal(InstrumentState.Pending, socket.ConnectToSocket(Loopback, port, false));
                Assert.True(done.Wait(10000));
            }
            finally
            {
                // Unsubscribing in finally stops later events on the shared socket from writing
                // into this call's locals.
                socket.ConnectStatusChanged -= handler;
            }
            return status;
        }

        [Fact]
        public void InstrumentIsConnectedAndCapturedOverLoopback()
        {
            InstrumentSocket socket = Socket();
            // Binding port 0 lets the system pick a free port, which is read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // capture bit (1) and capture success bit (7), status 0
                Thread instrument = Instrument(listener, 0x41, 0);
                ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;

                ConnectStatusEventArgs status = Connect(socket, port);
                Assert.True(status.Connected);
                Assert.Equal(InstrumentState.Yes, socket.IsConnected(Loopback));

                // Passing true as the first flag requests capture. With mode 0x41 and status 0,
                // the socket reports Yes, holds the capture and records the address as the active
                // connection.
                Assert.Equal(InstrumentState.Yes, socket.CaptureMonitorRelease(true, false, false, Loopback));
                Assert.Equal(InstrumentState.Yes, socket.HasCapture);
                Assert.Equal(Loopback, socket.ActiveInstrumentConnection);

                // Disconnecting must clear the capture too, and closing the connection ends the
                // instrument thread's read loop so Join succeeds.
                socket.DisconnectFromSocket(Loopback, port, false, true);
                Assert.Equal(InstrumentState.No, socket.IsConnected(Loopback));
                Assert.Equal(InstrumentState.No, socket.HasCapture);
                Assert.True(instrument.Join(10000));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void RefusedCaptureGivesTheInstrumentStatusAndNoCapture()
        {
            InstrumentSocket socket = Socket();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // capture bit only, status 4: the instrument is not available to be captured
                Thread instrument = Instrument(listener, 0x01, 4);
                ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
                Assert.True(Connect(socket, port).Connected);

                // The refusal's status comes back as the call's result, while the socket records
                // neither a capture nor an active connection.
                Assert.Equal(InstrumentState.Capture_Unavailable, socket.CaptureMonitorRelease(true, false, false, Loopback));
                Assert.NotEqual(InstrumentState.Yes, socket.HasCapture);
                Assert.NotEqual(Loopback, socket.ActiveInstrumentConnection);

                socket.DisconnectFromSocket(Loopback, port, false, true);
                Assert.True(instrument.Join(10000));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectionRefusedDropsTheInstrument()
        {
            InstrumentSocket socket = Socket();
            // Starting and then stopping a listener yields a loopback port with nothing listening,
            // so the connect attempt is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            ConnectStatusEventArgs status = Connect(socket, port);

            Assert.False(status.Connected);
            // A refused connection is reported through the event with Connected false and Error 0,
            // not by an exception.
            Assert.Equal(0, status.Error);
            Assert.Equal(InstrumentState.No, socket.IsConnected(Loopback));
        }

        /// <summary>
        /// Keeps saved settings as the program's store does: each load reads a new copy of what was saved.
        /// </summary>
        private class SettingsStore : IUserConfigStorage, IServiceLocator
        {
            /// <summary>
            /// Holds one serialized XML text per requested type; saving the same type again
            /// replaces it.
            /// </summary>
            private readonly Dictionary<Type, string> m_saved = new Dictionary<Type, string>();

            public void SaveConfig<T>(T config)
            {
                var text = new StringWriter();
                new XmlSerializer(typeof(T)).Serialize(text, config);
                m_saved[typeof(T)] = text.ToString();
            }

            /// <summary>
            /// Deserializing on every load returns a new object each time, so changing a loaded
            /// object leaves the saved text as it was. A type never saved loads as default, which
            /// is null for classes.
            /// </summary>
            public T LoadConfig<T>()
            {
                string text;
                return m_saved.TryGetValue(typeof(T), out text) ? (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(text)) : default(T);
            }

            /// <summary>
            /// Returns itself for any requested service; the cast throws InvalidCastException for a
            /// type this class does not implement.
            /// </summary>
            public TService GetInstance<TService>()
            {
                return (TService)(object)this;
            }
        }

        /// <summary>
        /// While an instrument is connected, port settings that drop the saved discovery port are saved only after a
        /// warning; answering No keeps the saved port.
        /// </summary>
        [Fact]
        public void DroppingTheSavedDiscoveryPortWhileConnectedWarnsAndNoKeepsIt()
        {
            InstrumentSocket socket = Socket();
            var store = new SettingsStore();
            // The first view model saves its defaults, so the store holds a discovery port list
            // before connecting; the final assert expects its single entry to read 60710.
            ServiceLocator.SetLocatorProvider(() => store);
            new DiscoveryPortViewModel().SavePortNumbers();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var warnings = new List<string>();
            try
            {
                Thread instrument = Instrument(listener, 0x41, 0);
                ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
                Assert.True(Connect(socket, port).Connected);
                Assert.Equal(InstrumentState.Yes, socket.CaptureMonitorRelease(true, false, false, Loopback));

                var ports = new DiscoveryPortViewModel();
                // The prompt is replaced by a function that records the text and answers No, so no
                // dialog is shown.
                ports.ShowMessageBoxFunc = (text, title, buttons, icon) => { warnings.Add(text); return MessageBoxCustomResult.No; };
                // Changing the only entry drops the saved port while an instrument is connected
                // and captured, which is the case that calls for the warning.
                ports.List[0].DiscoveryPort = "60711";
                ports.SavePortNumbers();

                socket.DisconnectFromSocket(Loopback, port, false, true);
                Assert.True(instrument.Join(10000));
            }
            finally
            {
                listener.Stop();
            }

            // Exactly one warning is expected, and the store still holds 60710 because answering
            // No kept the saved port.
            Assert.Equal(new[] { "UsedPortWarning" }, warnings);
            Assert.Equal("60710", store.LoadConfig<DiscoveryPortConfiguration>().DiscoveryPortList.Single().DiscoveryPort);
        }

        /// <summary>
        /// An instrument whose answer to a transfer request is in before the request call returns.
        /// </summary>
        private class PromptInstrument : RealProxy
        {
            /// <summary>
            /// The socket whose private response handler is called during the transfer request.
            /// </summary>
            private readonly InstrumentSocket m_socket;
            /// <summary>
            /// Counts RequestTcpTransfer calls so the test can check how many requests SendAndWait
            /// made.
            /// </summary>
            public int Requests;

            public PromptInstrument(InstrumentSocket socket) : base(typeof(ICommunicatorService))
            {
                m_socket = socket;
            }

            /// <summary>
            /// Every call made through the transparent proxy arrives here as a message.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "RequestTcpTransfer")
                {
                    Requests++;
                    // Calls the socket's private response handler synchronously, with a successful
                    // loopback response carrying one byte, before RequestTcpTransfer returns.
                    typeof(InstrumentSocket).GetMethod("instCommunicatorService_SocketTCPResponse", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(m_socket, new object[] { this, new SocketTCPResponseEventArgs(Loopback, 0, true, new List<byte[]> { new byte[] { 1 } }) });
                }
                // Every call returns 1 with no out arguments and the caller's call context.
                return new ReturnMessage(1, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void TransferAnswerInBeforeTheWaitIsTakenAtTheFirstTry()
        {
            InstrumentSocket socket = Socket();
            var instrument = new PromptInstrument(socket);

            // Sends a UserList request with an empty body through the proxy, whose answer is
            // already in before any waiting starts.
            socket.SendAndWait((ICommunicatorService)instrument.GetTransparentProxy(), Loopback, TCPRequestType.UserList, new byte[0]);

            // A count of 1 shows the answer received during the request was used without sending
            // the request again.
            Assert.Equal(1, instrument.Requests);
        }
    }
}
