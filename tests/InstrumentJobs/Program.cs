// Test helper, written for this project: runs the instrument discovery, or a run on the simulator, through the program's
// instrument socket in a process started with /internal, and prints what it found, for the tests to read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.InstrumentStandIn;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.ServiceLocation;

namespace InstrumentJobs
{
    public static class Program
    {
        /// <summary>
        /// Arguments: /internal, then "discover" with a UDP and a TCP port of 127.0.0.1, or "run" with a port.
        /// </summary>
        public static int Main(string[] args)
        {
            // Under Mono the program's event-log writes (Logger of part 031) go to a folder of files, whose source is
            // made here as the installer makes it on Windows (Mono refuses the overflow policy Logger sets on its own).
            if (Type.GetType("Mono.Runtime") != null && Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "AriaMxEventLog"));
                if (!EventLog.SourceExists("AriaMx"))
                {
                    EventLog.CreateEventSource("AriaMx", "AriaMx Logs");
                }
            }
            string config = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"TimeOut\" value=\"300\" /><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(config);
            InstrumentSocket socket = InstrumentSocket.GetInstrumentSocket();

            if (args[1] == "run")
            {
                Run(socket, ushort.Parse(args[2]));
            }
            else
            {
                Discover(socket, ushort.Parse(args[2]), int.Parse(args[3]));
            }
            File.Delete(config);
            // The simulator's status loop runs on threads of its own.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// Serves each interface asked (the experiment service the profile model reaches, its undo/redo managers)
        /// as an object whose members do nothing and read as defaults or as such objects.
        /// </summary>
        private class Inert : RealProxy, IServiceLocator
        {
            public Inert(Type type) : base(type)
            {
            }

            public TService GetInstance<TService>()
            {
                return (TService)new Inert(typeof(TService)).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = type.IsInterface ? new Inert(type).GetTransparentProxy()
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Runs a hold that collects at once, then three cycles of two plateaus that collect at the second, on the
        /// simulator as the run screen does: the run data's collection plan and key first, then Initialize and StartRun.
        /// Prints the start's answer, then "segment.cycle:value" for each reading the run data kept (well 1, first dye).
        /// </summary>
        private static void Run(InstrumentSocket socket, ushort port)
        {
            var services = new Inert(typeof(IServiceLocator));
            ServiceLocator.SetLocatorProvider(() => services);
            var profile = new ThermalProfileProtocolModel();
            var hold = new ThermalProfileProtocolSegment("Hold", 1) { SegmentType = SegmentType.HotStart };
            hold.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(1, 25.0, CollectionType.End));
            var cycles = new ThermalProfileProtocolSegment("Amplification", 3) { SegmentType = SegmentType.Amplification };
            cycles.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(1, 26.0, CollectionType.None));
            cycles.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(1, 25.0, CollectionType.End));
            profile.Add(hold);
            profile.Add(cycles);

            var data = new PlateRunInstrumentData { ExperimentKey = "Run" };
            data.ResetForMonitorRun(0);
            data.NumberOfCyclesRequested.Add(0, 1);
            data.NumberOfCyclesRequested.Add(1, 3);
            data.SegmentsThatCollectData.AddRange(new[] { 0, 1 });
            data.PlateausThatCollectData.Add(0, new List<int> { 0 });
            data.PlateausThatCollectData.Add(1, new List<int> { 1 });

            var ended = new ManualResetEvent(false);
            var status = new ManualResetEvent(false);
            socket.RunCompleteStatusChanged += (sender, e) => ended.Set();
            socket.EquipmentStatusChanged += (sender, e) => status.Set();
            socket.ConnectToSocket(socket.PC_IPAddress, port, true);
            // The start reads the door and block positions of the status the instrument reports once connected.
            status.WaitOne(10000);
            socket.Initialize(profile, false);
            Console.WriteLine(socket.StartRun("Run", PlateBlockType.Block_96Wells));
            ended.WaitOne(30000);
            // Each packet is handed on by a worker of its own.
            Thread.Sleep(500);
            foreach (var segment in data.SegmentDataList)
            {
                foreach (var reading in segment.Value.SegmentElementData[segment.Key].WellData[0].PathData[0].PlateauStepData[0].FluorescentStepData)
                {
                    Console.WriteLine(segment.Key + "." + reading.Key + ":" + reading.Value.FluorescentValue);
                }
            }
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
