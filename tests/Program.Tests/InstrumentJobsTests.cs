using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Communication;
using AriaMxConfigurationManager = Agilent.AriaMx.Configuration.AriaMxConfigurationManager;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.InstrumentStandIn;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.PlateRun;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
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

        internal static ushort FreePort(SocketType type, ProtocolType protocol)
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
        /// A run started through the instrument socket on the simulator: the run data of the experiment keeps every
        /// reading, the hold's, taken as the run starts, and each of the three cycles' (the simulator's data file reads
        /// 1000 there, and has no data for the hold).
        /// </summary>
        [Fact]
        public void ASimulatorRunKeepsEveryCycle()
        {
            string[] output = RunJobs("run " + FreePort(SocketType.Stream, ProtocolType.Tcp));

            Assert.Equal(new[] { "Yes", "0.0:0", "1.0:1000", "1.1:1000", "1.2:1000" }, output);
        }

        /// <summary>
        /// A run started from the run screen on the simulator, which reports the run in progress from its first status, is
        /// Started after it, so the run screen's Pause reaches the simulator: no reading is kept while paused, and readings
        /// come again once resumed.
        /// </summary>
        [Fact]
        public void ASimulatorRunFromTheRunScreenIsStartedAndPauses()
        {
            string[] output = RunJobs("pause " + FreePort(SocketType.Stream, ProtocolType.Tcp));

            Assert.Equal(new[] { "Yes Started", "0", "True" }, output);
        }

        /// <summary>
        /// The dye configuration that the start hands the configuration manager (part 001's ComSettings): its filter
        /// modules and optic modules, colourless (dye colours are WPF brushes).
        /// </summary>
        private class ProgramDyes : ApplicationSettingsBase
        {
            private readonly XmlDocument m_dyes = new XmlDocument();

            public ProgramDyes()
            {
                var modules = new[] { "FAM 95", "ROX 155", "HEX-JOE 115", "CY5 165", "CY3 135", "ATTO425 85" }.Select(m => m.Split(' '));
                m_dyes.LoadXml("<DyeConfiguration><Filtersets>"
                    + string.Concat(modules.Select(m => string.Format("<Filterset name=\"{0} Module\" ID=\"{1}\" PreferredDye=\"{0}\" />", m[0], m[1])))
                    + "</Filtersets><Targets /><Dyes>"
                    + string.Concat(modules.Select(m => string.Format("<Dye name=\"{0}\" CustomDye=\"false\" filterset=\"{0} Module\" />", m[0])))
                    + "</Dyes><OpticModules>"
                    + string.Concat(modules.Select(m => string.Format("<OpticModule name=\"{0}\" />", m[0])))
                    + "</OpticModules></DyeConfiguration>");
            }

            public override object this[string propertyName]
            {
                get { return m_dyes; }
                set { }
            }
        }

        /// <summary>
        /// Run on the run screen of a new experiment (general purpose: a hold and cycles), saved, on the stand-in: the
        /// screen takes the state of its display info (the instrument runs nothing), and Run, with the plate set up as
        /// offered, asks for the instrument to send the configuration to. Then, as PlateRunViewModel.RunExperiment and its
        /// worker do (they reach the views), the instrument's filter modules are found in the program's dye
        /// configuration, the experiment's name is checked on the instrument's disk (a name there asks for another), the
        /// run is set up, and the experiment goes to the instrument with the configuration that defines its run.
        /// </summary>
        [Fact]
        public void RunOnANewExperimentSendsItsConfigurationToTheStandIn()
        {
            // The configuration, services and entry assembly that a new experiment is made with.
            var experiments = new ExperimentJobsTests();
            var service = (ExperimentService)ServiceLocator.Current.GetInstance<IExperimentService>();
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            File.WriteAllText(path + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"TimeOut\" value=\"300\" />" +
                "<add key=\"ApplicationVersion\" value=\"AriaMx\" /><add key=\"DataCollectionPointLimit\" value=\"1000\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path + ".config") { ComSettings = new ProgramDyes() };
            var model = ExperimentJobsTests.NewExperiment(Agilent.AriaMx.Configuration.ProtocolType.GeneralPurpose);
            byte[] saved = { 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(path, "Run.amxd"), saved);
            service.SavedFileName[service.SelectedExperimentKey] = path + "\\Run.amxd";
            var events = TestSetup.PublisherThreadEvents();
            var asked = new List<InstrumentExplorerMode>();
            events.GetEvent<OpenInstrumentConnectionEvent>().Subscribe(asked.Add, ThreadOption.PublisherThread, true);

            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();
            ushort port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            PlateRunDisplayInfo display = null;
            using (var standIn = new InstrumentStandIn(port) { Root = path })
            {
                var connected = new ManualResetEventSlim();
                EventHandler<ConnectStatusEventArgs> onConnect = (sender, e) => connected.Set();
                socket.ConnectStatusChanged += onConnect;
                try
                {
                    socket.ConnectToSocket(Loopback, port, false);
                    Assert.True(connected.Wait(10000));
                    display = new PlateRunDisplayInfo(model[0], service.SelectedExperimentKey, null, events, service);
                    // The run screen (its constructor reaches the views): its state and plate from the display info.
                    PlateRunViewModel screen = PlateRunModelTests.RunScreen(new Dictionary<string, object> { { "m_key", service.SelectedExperimentKey },
                        { "m_eventAggregator", events }, { "m_experimentService", service }, { "m_plateRunScreenSetModel", model[0] },
                        { "m_plateRunState", display.CurrentPlateRunState }, { "m_plateRunDisplayInfo", display }, { "m_currentRunInstrumentIPAddress", Loopback } });
                    screen.ShowMessageBox = (text, title, buttons, icon) => MessageBoxCustomResult.Yes;
                    typeof(PlateRunViewModel).GetMethod("StartStopExperiment", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, null);
                    Assert.Equal(InstrumentExplorerMode.SendConfiguration, Assert.Single(asked));

                    Assert.Equal(InstrumentState.Yes, display.SyncDyeConfiguration(Loopback));
                    var messages = new List<string>();
                    screen.ShowMessageBoxFunc = (text, title, buttons, icon) => { messages.Add(text); return MessageBoxCustomResult.Yes; };
                    screen.SaveAsExperimentFunction = () => null;
                    service.GetUndoRedoManager(service.SelectedExperimentKey, "PlateSetup");
                    MethodInfo saveBeforeRun = typeof(PlateRunViewModel).GetMethod("SaveExperimentBeforeRun", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The name is looked for in the logged-in instrument user's folder.
                    standIn.Users.Add("analyst", 2);
                    Assert.Equal(InstrumentState.Yes, socket.RequestUserLogin(Loopback, "analyst", "secret"));
                    string folder = Path.Combine(path, "Hard Disk", "Program File", "analyst");
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(Path.Combine(folder, "Run.amxd"), saved);
                    Assert.False((bool)saveBeforeRun.Invoke(screen, null));
                    Assert.Equal("ExperimentFileExistsAtInstrument", messages.Last());
                    File.Delete(Path.Combine(folder, "Run.amxd"));
                    Assert.True((bool)saveBeforeRun.Invoke(screen, null));
                    Assert.True(display.InitializeRun());
                    Assert.Equal(InstrumentState.Loading, display.StartRun(Loopback, false));
                    Assert.Equal(saved, File.ReadAllBytes(Path.Combine(path, "Hard Disk", "Ftp File", "Run.amxd")));
                    Assert.Equal(PlateRunState.QueuedForRun, display.CurrentPlateRunState);
                }
                finally
                {
                    if (display != null)
                    {
                        display.ReleaseCaptureAndMonitor(Loopback, false);
                        display.CleanUp();
                    }
                    socket.ConnectStatusChanged -= onConnect;
                    socket.DisconnectFromSocket(Loopback, port, false, true);
                    experiments.Dispose();
                    Directory.Delete(path, true);
                    File.Delete(path + ".config");
                }
            }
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

                    Assert.Equal(new[] { 95, 155, 115, 165, 135, 85 }, socket.RequestDyeConfigurationStatus(Loopback).Dyes);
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

        /// <summary>
        /// The login dialog and the file explorer against the stand-in (firmware of the TCP transfer): the user list is
        /// read, the explorer's refresh lists, by that list, each user's experiments, the templates and the calibration plates from the stand-in's disk; a
        /// pending post-run file comes to the download folder; a copy brings a file over in blocks and leaves it on the
        /// instrument, a copy and delete removes it there.
        /// </summary>
        [Fact]
        public void TheFileExplorerListsAndCopiesTheInstrumentsFiles()
        {
            ListAndCopyInstrumentFiles(null, path => null);
        }

        /// <summary>
        /// The same jobs against an instrument of a firmware release below 1703, whose files the program moves over FTP:
        /// the stand-in set to such a release, and its disk served by instrument_ftp.py (pyftpdlib) on 127.0.0.1:21. The
        /// program logs in over FTP as Guest1 for the login dialog's user list, as the logged-in user for the explorer.
        /// </summary>
        [Fact]
        public void TheFileExplorerListsAndCopiesTheInstrumentsFilesOverFtp()
        {
            ListAndCopyInstrumentFiles(1611, ServeDiskOverFtp);
        }

        /// <summary>
        /// Serves the folder as the instrument's disk over FTP (stopped by the caller).
        /// </summary>
        private static Process ServeDiskOverFtp(string path)
        {
            // The FTP server logs its start once it listens; its log is read to the end so that it never blocks.
            var start = new ProcessStartInfo("/usr/bin/python3", string.Format("\"{0}\" \"{1}\" Guest1 analyst",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instrument_ftp.py"), path))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            var listening = new ManualResetEventSlim();
            Process ftp = Process.Start(start);
            ftp.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data != null && e.Data.Contains("starting FTP server"))
                {
                    listening.Set();
                }
            };
            ftp.BeginErrorReadLine();
            Assert.True(listening.Wait(10000));
            return ftp;
        }

        /// <summary>
        /// The file explorer's template upload to an instrument of a firmware release below 1703 (over FTP) whose disk
        /// has no template folder: the file is not stored, and the upload is not reported as done.
        /// </summary>
        [Fact]
        public void ATemplateUploadOverFtpThatFailsIsNotReportedAsDone()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(path, "Hard Disk"));
            string template = Path.Combine(path, "Plate.amxt");
            File.WriteAllText(template, "template");
            File.WriteAllText(path + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TimeOut\" value=\"300\" /><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path + ".config");
            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();
            ushort port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            using (var standIn = new InstrumentStandIn(port) { Root = path, FirmwareRelease = 1611 })
            using (Process server = ServeDiskOverFtp(path))
            {
                standIn.Users.Add("analyst", 2);
                var connected = new ManualResetEventSlim();
                EventHandler<ConnectStatusEventArgs> onConnect = (sender, e) => connected.Set();
                socket.ConnectStatusChanged += onConnect;
                try
                {
                    socket.ConnectToSocket(Loopback, port, false);
                    Assert.True(connected.Wait(10000));
                    List<UserInfo> users;
                    Assert.Equal(InstrumentState.Yes, socket.RequestInstrumentUserList(Loopback, out users));
                    Assert.Equal(InstrumentState.Yes, socket.RequestUserLogin(Loopback, "analyst", "secret"));

                    Assert.Equal(InstrumentState.FTPFileError, socket.UploadTemplateFileToInstrument(Loopback, template, "Plate.amxt"));
                }
                finally
                {
                    socket.ConnectStatusChanged -= onConnect;
                    socket.DisconnectFromSocket(Loopback, port, false, true);
                    server.Kill();
                    server.WaitForExit();
                    Directory.Delete(path, true);
                    File.Delete(path + ".config");
                }
            }
        }

        /// <summary>
        /// Runs the file jobs against the stand-in, of the given firmware release or else its own, whose disk is served,
        /// where that release needs it, by the process that serveDisk starts for the folder (stopped at the end).
        /// </summary>
        private static void ListAndCopyInstrumentFiles(int? firmwareRelease, Func<string, Process> serveDisk)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string disk = Path.Combine(path, "Hard Disk");
            Directory.CreateDirectory(Path.Combine(disk, "Program File", "analyst"));
            Directory.CreateDirectory(Path.Combine(disk, "Template"));
            byte[] run = Enumerable.Range(0, 10000).Select(n => (byte)n).ToArray();
            File.WriteAllBytes(Path.Combine(disk, "Program File", "analyst", "Run 1.amxd"), run);
            File.WriteAllText(Path.Combine(disk, "Program File", "analyst", "notes.txt"), "not listed");
            File.WriteAllText(Path.Combine(disk, "Template", "Plate.amxt"), "template");
            File.WriteAllText(path + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TimeOut\" value=\"300\" /><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path + ".config");
            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();
            ushort port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            Process server = null;
            using (var standIn = new InstrumentStandIn(port) { Root = path })
            {
                standIn.FirmwareRelease = firmwareRelease ?? standIn.FirmwareRelease;
                standIn.Users.Add("analyst", 2);
                standIn.Users.Add("boss", 1);
                var connected = new ManualResetEventSlim();
                EventHandler<ConnectStatusEventArgs> onConnect = (sender, e) => connected.Set();
                socket.ConnectStatusChanged += onConnect;
                try
                {
                    server = serveDisk(path);
                    socket.ConnectToSocket(Loopback, port, false);
                    Assert.True(connected.Wait(10000));
                    // The login dialog offers the instrument's users, then logs in.
                    List<UserInfo> users;
                    Assert.Equal(InstrumentState.Yes, socket.RequestInstrumentUserList(Loopback, out users));
                    Assert.Equal(new[] { "analyst User", "boss Administrator" }, users.Select(u => u.UserName + " " + u.UserLevel));
                    Assert.Equal(InstrumentState.Yes, socket.RequestUserLogin(Loopback, "analyst", "secret"));

                    List<FileData> files;
                    Assert.Equal(InstrumentState.Yes, socket.GetInstrumentExperimentAndTemplateFiles(Loopback, out files));
                    // A general user sees their own folder and the guest's, not the administrator's.
                    Assert.Equal(new[] { "analyst", "Guest", "Template", "Calibration Plate" }, files.Single().SubFiles.Select(f => f.Name));
                    FileData runFile = files[0].SubFiles[0].SubFiles.Single();
                    FileData template = files[0].SubFiles[2].SubFiles.Single();
                    Assert.Equal(new[] { "Run 1.amxd", "Plate.amxt" }, new[] { runFile.Name, template.Name });
                    Assert.Empty(files[0].SubFiles[1].SubFiles);

                    // A pending post-run file (compliance mode) comes to the download folder under its own name.
                    string pending = Path.Combine(path, "pending");
                    Directory.CreateDirectory(pending);
                    socket.TransferSinglePostRunPendingFile(Loopback, pending, "Hard Disk\\Program File\\analyst\\" + runFile.Name, new UserInfo());
                    Assert.Equal(run, File.ReadAllBytes(Path.Combine(pending, runFile.Name)));

                    string name = template.Name;
                    Assert.Equal(InstrumentState.Yes, socket.CopyDeleteFile(Loopback, template.FullName, path, template.Name, ref name, false));
                    Assert.Equal("template", File.ReadAllText(Path.Combine(path, "Plate.amxt")));
                    Assert.True(File.Exists(Path.Combine(disk, "Template", "Plate.amxt")));
                    name = runFile.Name;
                    Assert.Equal(InstrumentState.Yes, socket.CopyDeleteFile(Loopback, runFile.FullName, path, runFile.Name, ref name, true));
                    Assert.Equal(run, File.ReadAllBytes(Path.Combine(path, "Run 1.amxd")));
                    Assert.False(File.Exists(Path.Combine(disk, "Program File", "analyst", "Run 1.amxd")));
                }
                finally
                {
                    socket.ConnectStatusChanged -= onConnect;
                    socket.DisconnectFromSocket(Loopback, port, false, true);
                    if (server != null)
                    {
                        if (!server.HasExited)
                        {
                            server.Kill();
                        }
                        server.WaitForExit();
                        server.Dispose();
                    }
                    Directory.Delete(path, true);
                    File.Delete(path + ".config");
                }
            }
        }

        /// <summary>
        /// A pending post-run file of the stand-in (firmware of the TCP transfer) whose name a file in the download folder
        /// already has comes under a numbered name, and the file that was there stays as it was.
        /// </summary>
        [Fact]
        public void APendingPostRunFileLeavesAFileOfTheSameNameAsItWas()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string disk = Path.Combine(path, "Hard Disk");
            Directory.CreateDirectory(Path.Combine(disk, "Program File", "analyst"));
            Directory.CreateDirectory(Path.Combine(disk, "Ftp File"));
            byte[] run = Enumerable.Range(0, 10000).Select(n => (byte)n).ToArray();
            File.WriteAllBytes(Path.Combine(disk, "Program File", "analyst", "Run 1.amxd"), run);
            File.WriteAllText(Path.Combine(disk, "Ftp File", "PendingPostRun.txt"), "analyst,User,Hard Disk\\Program File\\analyst\\Run 1.amxd\r\n");
            string pending = Path.Combine(path, "pending");
            Directory.CreateDirectory(pending);
            File.WriteAllText(Path.Combine(pending, "Run 1.amxd"), "mine");
            File.WriteAllText(path + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TimeOut\" value=\"300\" /><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path + ".config");
            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();
            ushort port = FreePort(SocketType.Stream, ProtocolType.Tcp);
            using (var standIn = new InstrumentStandIn(port) { Root = path })
            {
                standIn.Users.Add("analyst", 2);
                var connected = new ManualResetEventSlim();
                EventHandler<ConnectStatusEventArgs> onConnect = (sender, e) => connected.Set();
                socket.ConnectStatusChanged += onConnect;
                try
                {
                    socket.ConnectToSocket(Loopback, port, false);
                    Assert.True(connected.Wait(10000));
                    // The login dialog reads the user list (and so the firmware, which chooses the TCP transfer), then logs in.
                    List<UserInfo> users;
                    Assert.Equal(InstrumentState.Yes, socket.RequestInstrumentUserList(Loopback, out users));
                    Assert.Equal(InstrumentState.Yes, socket.RequestUserLogin(Loopback, "analyst", "secret"));
                    Assert.Equal(InstrumentState.Yes, socket.RequestPostRunFile(Loopback));

                    // The transfer runs on a thread of its own; the file it brings is waited for in the folder (the
                    // program's own subscribers to its status event may be joined by other tests).
                    socket.TransferPostRunPendingFile(Loopback, pending);
                    string brought = null;
                    for (int wait = 0; wait < 100 && brought == null; wait++)
                    {
                        Thread.Sleep(100);
                        brought = Directory.GetFiles(pending).FirstOrDefault(f => Path.GetFileName(f) != "Run 1.amxd" && new FileInfo(f).Length == run.Length);
                    }
                    Assert.NotNull(brought);
                    Assert.Equal(run, File.ReadAllBytes(brought));
                    Assert.Equal("mine", File.ReadAllText(Path.Combine(pending, "Run 1.amxd")));
                }
                finally
                {
                    socket.ConnectStatusChanged -= onConnect;
                    socket.DisconnectFromSocket(Loopback, port, false, true);
                    Directory.Delete(path, true);
                    File.Delete(path + ".config");
                }
            }
        }
    }
}
