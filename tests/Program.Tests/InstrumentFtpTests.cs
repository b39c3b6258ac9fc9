using System;
using System.Collections.Generic;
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
    /// The file explorer's jobs against an instrument of a firmware release below 1703, whose files the program moves
    /// over FTP: the stand-in set to such a release, and its disk served by instrument_ftp.py (pyftpdlib) on 127.0.0.1:21.
    /// </summary>
    public class InstrumentFtpTests
    {
        private const string Loopback = "127.0.0.1";

        /// <summary>
        /// The login dialog reads the user list, the explorer's refresh lists the user's experiments and the templates,
        /// and a copy and delete brings a file over and removes it on the instrument, all over FTP.
        /// </summary>
        [Fact]
        public void TheFileExplorerListsAndCopiesTheInstrumentsFilesOverFtp()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string disk = Path.Combine(path, "Hard Disk");
            Directory.CreateDirectory(Path.Combine(disk, "Program File", "analyst"));
            Directory.CreateDirectory(Path.Combine(disk, "Template"));
            byte[] run = Enumerable.Range(0, 10000).Select(n => (byte)n).ToArray();
            File.WriteAllBytes(Path.Combine(disk, "Program File", "analyst", "Run 1.amxd"), run);
            File.WriteAllText(Path.Combine(disk, "Template", "Plate.amxt"), "template");
            File.WriteAllText(path + ".config", "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TimeOut\" value=\"300\" /><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(path + ".config");
            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            ushort port = (ushort)((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The program logs in over FTP as Guest1 for the login dialog's user list, as the logged-in user for the
            // explorer. The FTP server logs its start once it listens; its log is read to the end so that it never blocks.
            var start = new ProcessStartInfo("/usr/bin/python3", string.Format("\"{0}\" \"{1}\" Guest1 analyst",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instrument_ftp.py"), path))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            var listening = new ManualResetEventSlim();
            using (var standIn = new InstrumentStandIn(port) { Root = path, FirmwareRelease = 1611 })
            using (Process ftp = Process.Start(start))
            {
                ftp.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null && e.Data.Contains("starting FTP server"))
                    {
                        listening.Set();
                    }
                };
                ftp.BeginErrorReadLine();
                standIn.Users.Add("analyst", 2);
                standIn.Users.Add("boss", 1);
                var connected = new ManualResetEventSlim();
                EventHandler<ConnectStatusEventArgs> onConnect = (sender, e) => connected.Set();
                socket.ConnectStatusChanged += onConnect;
                try
                {
                    Assert.True(listening.Wait(10000));
                    socket.ConnectToSocket(Loopback, port, false);
                    Assert.True(connected.Wait(10000));
                    List<UserInfo> users;
                    Assert.Equal(InstrumentState.Yes, socket.RequestInstrumentUserList(Loopback, out users));
                    Assert.Equal(new[] { "analyst User", "boss Administrator" }, users.Select(u => u.UserName + " " + u.UserLevel));
                    Assert.Equal(InstrumentState.Yes, socket.RequestUserLogin(Loopback, "analyst", "secret"));

                    List<FileData> files;
                    Assert.Equal(InstrumentState.Yes, socket.GetInstrumentExperimentAndTemplateFiles(Loopback, out files));
                    Assert.Equal(new[] { "analyst", "Guest", "Template", "Calibration Plate" }, files.Single().SubFiles.Select(f => f.Name));
                    FileData runFile = files[0].SubFiles[0].SubFiles.Single();
                    Assert.Equal(new[] { "Run 1.amxd", "Plate.amxt" }, new[] { runFile.Name, files[0].SubFiles[2].SubFiles.Single().Name });

                    string name = runFile.Name;
                    Assert.Equal(InstrumentState.Yes, socket.CopyDeleteFile(Loopback, runFile.FullName, path, runFile.Name, ref name, true));
                    Assert.Equal(run, File.ReadAllBytes(Path.Combine(path, "Run 1.amxd")));
                    Assert.False(File.Exists(Path.Combine(disk, "Program File", "analyst", "Run 1.amxd")));
                }
                finally
                {
                    socket.ConnectStatusChanged -= onConnect;
                    socket.DisconnectFromSocket(Loopback, port, false, true);
                    if (!ftp.HasExited)
                    {
                        ftp.Kill();
                    }
                    ftp.WaitForExit();
                    Directory.Delete(path, true);
                    File.Delete(path + ".config");
                }
            }
        }
    }
}
