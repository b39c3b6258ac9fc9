using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Agilent.AriaMx.Communication;
using AriaMxConfigurationManager = Agilent.AriaMx.Configuration.AriaMxConfigurationManager;
using Agilent.AriaMx.InstrumentStandIn;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The instrument explorer's jobs through the program's instrument socket, against the stand-in instrument on
    /// 127.0.0.1 and the in-process simulator.
    /// </summary>
    public class InstrumentJobsTests
    {
        private const string Loopback = "127.0.0.1";

        private static ushort FreePort(SocketType type, ProtocolType protocol)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, type, protocol))
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return (ushort)((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// The simulator joins the instrument socket only with /internal on the process command line, so its jobs run in
        /// a process of their own (tests/InstrumentJobs) started so, whose version has the program's form; gives the lines
        /// it prints.
        /// </summary>
        private static string[] RunJobs(string arguments)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(folder, "InstrumentJobs.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" /internal " + arguments : "/internal " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = folder
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// The discovery prints "name compatible" for each instrument found.
        /// </summary>
        [Fact]
        public void DiscoveryFindsTheStandInAndTheSimulatorAsCompatible()
        {
            string[] found = RunJobs(string.Format("discover {0} {1}", FreePort(SocketType.Dgram, ProtocolType.Udp), FreePort(SocketType.Stream, ProtocolType.Tcp)));

            Assert.Equal(new[] { "Simulator True", InstrumentStandIn.Name + " True" }, found.OrderBy(n => n));
        }

        /// <summary>
        /// A run of three collecting cycles started through the instrument socket on the simulator: the run data of the
        /// experiment keeps the reading of every cycle, the first included (the simulator's data file reads 1000 there).
        /// </summary>
        [Fact]
        public void ASimulatorRunKeepsEveryCycle()
        {
            string[] output = RunJobs("run " + FreePort(SocketType.Stream, ProtocolType.Tcp));

            Assert.Equal(new[] { "Yes", "0:1000", "1:1000", "2:1000" }, output);
        }

        /// <summary>
        /// What the instrument information dialog reads (dye configuration, firmware) and the user login the file
        /// jobs ask first, from the stand-in.
        /// </summary>
        [Fact]
        public void InstrumentInformationAndUserLoginAreReadFromTheStandIn()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TimeOut\" value=\"300\" /><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path);
            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();
            ushort port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            using (var standIn = new InstrumentStandIn(port))
            {
                standIn.Users.Add("analyst", 2);
                var connected = new ManualResetEventSlim();
                EventHandler<ConnectStatusEventArgs> onConnect = (sender, e) => connected.Set();
                FirmwareResponseEventArgs firmware = null;
                EventHandler<FirmwareResponseEventArgs> onFirmware = (sender, e) => firmware = e;
                socket.ConnectStatusChanged += onConnect;
                socket.FirmwareResponse += onFirmware;
                try
                {
                    socket.ConnectToSocket(Loopback, port, false);
                    Assert.True(connected.Wait(10000));

                    Assert.Equal(new[] { 1, 2, 3, 4, 0, 0 }, socket.RequestDyeConfigurationStatus(Loopback).Dyes);
                    Assert.Equal(InstrumentState.Yes, socket.RequestFirmware(Loopback, port));
                    Assert.Equal(new[] { "1", "10", "2401", "1501" }, new[] { firmware.MajorVersion, firmware.MinorVersion, firmware.YearMonth, firmware.DayRev });
                    Assert.Equal(InstrumentState.Yes, socket.RequestUserLogin(Loopback, "analyst", "secret"));
                    Assert.NotEqual(InstrumentState.Yes, socket.RequestUserLogin(Loopback, "nobody", "secret"));
                }
                finally
                {
                    socket.ConnectStatusChanged -= onConnect;
                    socket.FirmwareResponse -= onFirmware;
                    socket.DisconnectFromSocket(Loopback, port, false, true);
                }
            }
        }
    }
}
