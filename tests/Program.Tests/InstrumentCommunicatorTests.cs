/*
 * Runs the instrument client classes over real loopback sockets against an InstrumentStandIn
 * listening on a free TCP port. FreePort gets an unused port from the operating system. Wait
 * attaches a handler, fires a request, and blocks until the first event arrives or the time runs
 * out. Connected combines the two to hand back a communicator that is already connected. Each test
 * then sends a sequence of requests and checks two things: the event arguments the client raises,
 * and the command bytes the InstrumentStandIn records in Received, in the order they arrived.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.InstrumentCommunicator;
using Agilent.AriaMx.InstrumentStandIn;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The instrument client against the stand-in instrument on 127.0.0.1. The program passes the
    /// instrument's address and port as arguments (from the discovery reply or the user's list), so
    /// the tests pass 127.0.0.1 and the stand-in's port.
    /// </summary>
    public class InstrumentCommunicatorTests
    {
        /// <summary>
        /// Every connect and request uses this literal, and the tests compare the addresses the
        /// client reports against it as a string.
        /// </summary>
        private const string Loopback = "127.0.0.1";

        /// <summary>
        /// Binding to port 0 makes the operating system choose an unused port; the socket is closed
        /// on return, so the port is only likely, not certain, to be free when the caller binds it.
        /// </summary>
        private static ushort FreePort(SocketType type, ProtocolType protocol)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, type, protocol))
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                // An InterNetwork socket has an IPEndPoint as its local end point, and any port
                // number (0 to 65535) fits in a ushort.
                return (ushort)((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }

        private static ushort FreeTcpPort()
        {
            return FreePort(SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Subscribes, starts the request and waits (bounded) for the first event.
        /// </summary>
        private static T Wait<T>(Action<EventHandler<T>> subscribe, Action request, int milliseconds = 3000) where T : class
        {
            // Holds the result across threads; it is written by the handler and read after WaitOne
            // returns true.
            T received = null;
            var done = new ManualResetEvent(false);
            // The ?? keeps the first event only; later events on the same subscription set the
            // already-set event again but leave the result alone, and the handler stays attached
            // after Wait returns.
            subscribe((sender, e) => { received = received ?? e; done.Set(); });
            // The handler is attached before the request runs, so an event raised inside request
            // itself, or on another thread right after it, is not missed.
            request();
            // WaitOne returns false on timeout, failing the test with the event type's name; a
            // missing reply costs the timeout (3000 ms by default) instead of hanging the run.
            Assert.True(done.WaitOne(milliseconds), typeof(T).Name + " did not come");
            return received;
        }

        private static InstrumentCommunicatorObj Connected(InstrumentStandIn standIn, ushort timeOut)
        {
            // TimeOut is set before ConnectToSocket, so the value each test passes in is in place
            // for every request that follows the connect.
            var communicator = new InstrumentCommunicatorObj(96);
            communicator.TimeOut = timeOut;
            var connect = Wait<SocketConnectEventArgs>(h => communicator.SocketConnectStatusChanged += h,
                () => communicator.ConnectToSocket(Loopback, (ushort)standIn.TcpPort, string.Empty, 1, false));
            // Success is an int here: a working connect reports 1, and the refused connect in
            // ConnectWhereNothingListensIsReportedAsFailed reports 0.
            Assert.Equal(1, connect.Success);
            return communicator;
        }

        /// <summary>
        /// The program's broadcast goes to 255.255.255.255, which leaves this machine through its
        /// network card and does not reach a listener bound to 127.0.0.1; so the stand-in sends its
        /// reply to the discovery listener on loopback and the test reads what the client decodes.
        /// </summary>
        [Fact]
        public void DiscoveryReplyOfTheInstrumentGivesItsAddressAndTcpPort()
        {
            // The discovery listener is set up on this UDP port and the InstrumentStandIn's reply
            // is sent to it.
            ushort discoveryPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
            var discovery = new DiscoveryCommunicator();
            using (var standIn = new InstrumentStandIn(FreeTcpPort()))
            {
                // The port is registered and its UDP socket created before the handler is
                // attached; listening itself starts inside the request action, after the handler
                // is in place.
                discovery.InsertIntoDiscoveryDictionary(discoveryPort);
                discovery.InitializeUDPSocket(discoveryPort);
                var reply = Wait<InstrumentDiscoveryArgs>(h => discovery.OnInstrumentDiscovery += h, () =>
                {
                    discovery.ListenToInstrumentDiscoveryReply(discoveryPort);
                    // Gives the listener time to start before the InstrumentStandIn sends its
                    // reply datagram.
                    Thread.Sleep(200);
                    standIn.SendDiscoveryReply(discoveryPort);
                }).MessageReceived;

                // A second pause lets the listener finish with the reply before StopDiscovery
                // runs.
                Thread.Sleep(200);
                discovery.StopDiscovery();
                // The reply came from loopback, so the decoded address is the literal; port, name
                // and serial number must be the ones the InstrumentStandIn put into its reply.
                Assert.Equal(Loopback, reply.InstrumentIPAddress);
                Assert.Equal(standIn.TcpPort, reply.InstrumentCommunicationPort);
                Assert.Equal(InstrumentStandIn.Name, reply.InstrumentIdentificationString);
                Assert.Equal(InstrumentStandIn.SerialNumber, reply.InstrumentSerialNumber);
            }
        }

        /// <summary>
        /// A second discovery on the same port keeps the port's socket, so stopping the broadcast listening closes it
        /// and the port is free again; on a port that another socket holds there is no socket to close.
        /// </summary>
        [Fact]
        public void StoppingDiscoveryClosesThePortsSocketAfterASecondDiscoveryAndPassesOverAHeldPort()
        {
            ushort discoveryPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
            using (var communicator = new InstrumentCommunicatorObj(96))
            {
                // There are no assertions in this test: it passes as long as neither Discover call
                // nor StopListenBroadcast throws.
                communicator.Discover(discoveryPort);
                communicator.Discover(discoveryPort);
                communicator.StopListenBroadcast("255.255.255.255", discoveryPort);
            }
            // The socket is the outer using, so it is disposed after the communicator and keeps
            // the port held through StopListenBroadcast.
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            using (var communicator = new InstrumentCommunicatorObj(96))
            {
                // Binding with IPAddress.Any takes the port on every local address, so the
                // communicator's Discover finds it in use.
                socket.Bind(new IPEndPoint(IPAddress.Any, discoveryPort));
                communicator.Discover(discoveryPort);
                communicator.StopListenBroadcast("255.255.255.255", discoveryPort);
            }
        }

        /// <summary>
        /// Discovery on a port that another socket holds cannot set the port up: the broadcast sends nothing and starts
        /// no listener on the socket the port does not have, whose failure would end the program. The discovery runs
        /// through the instrument socket in tests/InstrumentJobs, a program of its own (the test host keeps running
        /// whatever a thread of its throws).
        /// </summary>
        [Fact]
        public void DiscoveryOnAPortHeldElsewhereLeavesTheProgramRunning()
        {
            using (var other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // A loopback UDP port held by this socket for the whole child run; its number is
                // passed to the child as the discovery port.
                other.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstrumentJobs.exe");
                string arguments = string.Format("/internal discover {0} {1}", ((IPEndPoint)other.LocalEndPoint).Port, FreeTcpPort());
                // Under Mono the child is started through the mono host with the quoted executable
                // path first; otherwise the executable is started directly with the arguments.
                bool mono = Type.GetType("Mono.Runtime") != null;
                var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                };
                // A Mono setting for path mapping; other runtimes ignore the variable.
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process process = Process.Start(start))
                {
                    // Standard output is read to the end before WaitForExit, because waiting first
                    // could deadlock once the child fills the redirected pipe.
                    string output = process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(0, process.ExitCode);
                    // A zero exit and this line show that the child kept running despite the held
                    // port and still listed the Simulator as found and compatible.
                    Assert.Contains("Simulator True", output);
                }
            }
        }

        /// <summary>
        /// One full session, each step waited for before the next is sent: identification, CFR
        /// login, equipment status, disconnect.
        /// </summary>
        [Fact]
        public void SessionConnectsIdentifiesLogsInReadsStatusAndDisconnects()
        {
            using (var standIn = new InstrumentStandIn(FreeTcpPort()))
            using (var communicator = Connected(standIn, 2000))
            {
                ushort port = (ushort)standIn.TcpPort;
                var id = Wait<SocketInstrumentIdentificationEventArgs>(h => communicator.SocketInstrumentIdentificationResponse += h,
                    () => communicator.RequestInstrumentIdentification(Loopback, port));
                var login = Wait<SocketUserLoginResponseEventArgs>(h => communicator.SocketUserLoginResponse += h,
                    () => communicator.RequestCFRUserLogin(Loopback, "analyst", 2, "ComplianceDb"));
                var status = Wait<SocketMOPEquipmentStatusEventArgs>(h => communicator.SocketMOPEquipmentStatusChanged += h,
                    () => communicator.RequestEquipmentStatus(Loopback, port, 1));
                var disconnect = Wait<SocketDisconnectEventArgs>(h => communicator.SocketDisconnectStatusChanged += h,
                    () => communicator.DisconnectFromSocket(Loopback, port, string.Empty, false));

                // Comparing arrays checks all three identification fields in one assertion and
                // shows every value when it fails.
                Assert.Equal(new[] { Loopback, InstrumentStandIn.Name, InstrumentStandIn.SerialNumber },
                    new[] { id.ServerIPAddress, id.InstrumentName, id.InstrumentSerialNumber });
                Assert.True(login.IsCFRUser);
                // An object array lets the string and int fields of the login reply be compared
                // together; name, database and level are the ones sent in the request.
                Assert.Equal(new object[] { Loopback, "analyst", "ComplianceDb", 2, 0 },
                    new object[] { login.InstrumentIPAddress, login.UserName, login.DatabaseName, login.UserLevel, login.LoginStatus });
                Assert.True(status.AccessDoorClosed && status.InstrumentAvailable && !status.ExperimentInProgress);
                Assert.Equal(2, status.CFRPendingFiles);
                Assert.Equal(1, disconnect.Success);
                // Received is polled because the InstrumentStandIn may record the disconnect
                // command after the client has already raised its disconnect event.
                Assert.True(SpinWait.SpinUntil(() => standIn.Received.Length == 4, 3000));
                // One command byte per request, in send order; a resend or a lost request would
                // change the length or the order.
                Assert.Equal(new byte[] { CommunicatorConfiguration.REQUEST_INSTRUMENT_IDENTIFICATION, CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_REQUEST,
                    CommunicatorConfiguration.REQUEST_EQUIPMENT_STATUS, CommunicatorConfiguration.MSGID_COMMAND_DISCONNECT }, standIn.Received);
            }
        }

        [Fact]
        public void ConnectWhereNothingListensIsReportedAsFailed()
        {
            // The port is released by FreeTcpPort before use, so nothing listens on it and the
            // connect is refused.
            ushort port = FreeTcpPort();
            using (var communicator = new InstrumentCommunicatorObj(96))
            {
                var connect = Wait<SocketConnectEventArgs>(h => communicator.SocketConnectStatusChanged += h,
                    () => communicator.ConnectToSocket(Loopback, port, string.Empty, 1, false));

                Assert.Equal(0, connect.Success);
                // The failure event still carries the port that was tried.
                Assert.Equal(port, connect.ConnectionPort);
            }
        }

        [Fact]
        public void UnacknowledgedRequestHoldsTheNextOneForTheTimeOutOnly()
        {
            // Silent stops the InstrumentStandIn from answering, so the identification request is
            // never acknowledged.
            using (var standIn = new InstrumentStandIn(FreeTcpPort()) { Silent = true })
            using (var communicator = Connected(standIn, 400))
            {
                bool answered = false;
                communicator.SocketInstrumentIdentificationResponse += (sender, e) => answered = true;
                // The clock starts before both requests. With TimeOut 400, the status request can
                // go out only once the first request has waited out its timeout; the 350 ms bound
                // leaves 50 ms of slack for timer resolution.
                var watch = Stopwatch.StartNew();
                communicator.RequestInstrumentIdentification(Loopback, (ushort)standIn.TcpPort);
                communicator.RequestEquipmentStatus(Loopback, (ushort)standIn.TcpPort, 1);

                Assert.True(SpinWait.SpinUntil(() => standIn.Received.Length == 2, 3000));
                Assert.True(watch.ElapsedMilliseconds >= 350, "the second request went out after " + watch.ElapsedMilliseconds + " ms");
                // The second recorded byte is the status request, so the held request is sent
                // after the timeout and not dropped.
                Assert.Equal(CommunicatorConfiguration.REQUEST_EQUIPMENT_STATUS, standIn.Received[1]);
                // A request that timed out raises no response event.
                Assert.False(answered);
            }
        }

        [Fact]
        public void ChecksumMismatchAnswerMakesTheClientSendTheRequestAgain()
        {
            // Mismatches = 1 makes the InstrumentStandIn answer the first request with a checksum
            // mismatch, so the client's resend gets the real answer.
            using (var standIn = new InstrumentStandIn(FreeTcpPort()) { Mismatches = 1 })
            using (var communicator = Connected(standIn, 2000))
            {
                var id = Wait<SocketInstrumentIdentificationEventArgs>(h => communicator.SocketInstrumentIdentificationResponse += h,
                    () => communicator.RequestInstrumentIdentification(Loopback, (ushort)standIn.TcpPort));

                Assert.Equal(InstrumentStandIn.SerialNumber, id.InstrumentSerialNumber);
                // Two identical bytes, the request and its one resend; a third would mean the
                // client retried beyond the single mismatch.
                Assert.Equal(new byte[] { CommunicatorConfiguration.REQUEST_INSTRUMENT_IDENTIFICATION, CommunicatorConfiguration.REQUEST_INSTRUMENT_IDENTIFICATION },
                    standIn.Received);
            }
        }

        [Fact]
        public void InstrumentClosingTheConnectionIsReportedAsLostDisconnect()
        {
            // Not in a using block, because the test disposes it itself as the action that closes
            // the connection from the instrument's side.
            var standIn = new InstrumentStandIn(FreeTcpPort());
            using (var communicator = Connected(standIn, 2000))
            {
                // Passing Dispose as the request makes the server-side close the only thing that
                // can produce the disconnect event.
                var disconnect = Wait<SocketDisconnectEventArgs>(h => communicator.SocketDisconnectStatusChanged += h, standIn.Dispose);

                // Success 0 marks a disconnect the client did not ask for, unlike the 1 reported
                // for DisconnectFromSocket in the session test.
                Assert.Equal(0, disconnect.Success);
                Assert.Equal(Loopback, disconnect.IPAddress);
            }
        }
    }
}
