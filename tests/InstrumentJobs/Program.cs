// Test helper, written for this project: runs the instrument discovery through the program's instrument socket in
// a process started with /internal, and prints what it found, one instrument a line, for the tests to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.InstrumentStandIn;

namespace InstrumentJobs
{
    public static class Program
    {
        /// <summary>
        /// Arguments: /internal, "discover", then a UDP and a TCP port of 127.0.0.1.
        /// </summary>
        public static int Main(string[] args)
        {
            string config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TimeOut\" value=\"300\" /><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(config);
            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();

            Discover(socket, ushort.Parse(args[2]), int.Parse(args[3]));
            File.Delete(config);
            // The simulator's status loop runs on threads of its own.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// Prints "name compatible" for each instrument the discovery reports: the simulator, and the stand-in,
        /// whose reply goes to 127.0.0.1 (a broadcast does not come back over loopback).
        /// </summary>
        private static void Discover(InstrumentSocket socket, ushort discoveryPort, int tcpPort)
        {
            var found = new List<string>();
            socket.Discovery += (sender, e) => { lock (found) found.Add(e.InstrumentName + " " + e.IsCompatible); };
            using (var standIn = new InstrumentStandIn(tcpPort))
            {
                socket.Discover(discoveryPort);
                standIn.SendDiscoveryReply(discoveryPort);
                SpinWait.SpinUntil(() => { lock (found) return found.Count >= 2; }, 5000);
                socket.StopListenAllBroadcast();
            }
            lock (found)
            {
                found.ForEach(Console.WriteLine);
            }
        }
    }
}
