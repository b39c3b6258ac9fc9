// Test helper, written for this project: runs the instrument discovery, a run on the simulator, or one started, paused and
// resumed from the run screen, through the program's instrument socket in a process started with /internal, and prints
// what it found, for the tests to read.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Threading;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.InstrumentStandIn;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.PlateRun;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;

namespace InstrumentJobs
{
    public static class Program
    {
        /// <summary>
        /// Arguments: /internal, then "discover" with a UDP and a TCP port of 127.0.0.1, or "run" or "pause" with a port.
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
            else if (args[1] == "pause")
            {
                Pause(socket, ushort.Parse(args[2]));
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
        /// Sets up a hold that collects at once, then cycles of two plateaus that collect at the second, and the run
        /// data's collection plan and key for it, as the run screen does.
        /// </summary>
        private static void SetUpRun(IThermalProfileProtocolModel profile, IPlateRunInstrumentData data, int cycleCount)
        {
            var hold = new ThermalProfileProtocolSegment("Hold", 1) { SegmentType = SegmentType.HotStart };
            hold.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(1, 25.0, CollectionType.End));
            var cycles = new ThermalProfileProtocolSegment("Amplification", cycleCount) { SegmentType = SegmentType.Amplification };
            cycles.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(1, 26.0, CollectionType.None));
            cycles.AddPlateauAndRamp(new ThermalProfileProtocolPlateau(1, 25.0, CollectionType.End));
            profile.SetSegmentCount(0);
            profile.Add(hold);
            profile.Add(cycles);

            data.ExperimentKey = "Run";
            data.ResetForMonitorRun(0);
            data.NumberOfCyclesRequested.Add(0, 1);
            data.NumberOfCyclesRequested.Add(1, cycleCount);
            data.SegmentsThatCollectData.AddRange(new[] { 0, 1 });
            data.PlateausThatCollectData.Add(0, new List<int> { 0 });
            data.PlateausThatCollectData.Add(1, new List<int> { 1 });
        }

        /// <summary>
        /// Connects to the simulator and waits for the status it reports once connected, which the start reads (door
        /// and block positions).
        /// </summary>
        private static void Connect(InstrumentSocket socket, ushort port)
        {
            var status = new ManualResetEvent(false);
            socket.EquipmentStatusChanged += (sender, e) => status.Set();
            socket.ConnectToSocket(socket.PC_IPAddress, port, true);
            status.WaitOne(10000);
        }

        /// <summary>
        /// "segment.cycle:value" for each reading the run data kept (well 1, first dye).
        /// </summary>
        private static List<string> Readings(IPlateRunInstrumentData data)
        {
            var readings = new List<string>();
            foreach (var segment in data.SegmentDataList.ToList())
            {
                foreach (var reading in segment.Value.SegmentElementData[segment.Key].WellData[0].PathData[0].PlateauStepData[0].FluorescentStepData.ToList())
                {
                    readings.Add(segment.Key + "." + reading.Key + ":" + reading.Value.FluorescentValue);
                }
            }
            return readings;
        }

        /// <summary>
        /// Runs the hold and three cycles on the simulator as the run screen does: the run data's collection plan and key
        /// first, then Initialize and StartRun. Prints the start's answer, then each reading the run data kept.
        /// </summary>
        private static void Run(InstrumentSocket socket, ushort port)
        {
            var services = new Inert(typeof(IServiceLocator));
            ServiceLocator.SetLocatorProvider(() => services);
            var profile = new ThermalProfileProtocolModel();
            var data = new PlateRunInstrumentData();
            SetUpRun(profile, data, 3);

            var ended = new ManualResetEvent(false);
            socket.RunCompleteStatusChanged += (sender, e) => ended.Set();
            Connect(socket, port);
            socket.Initialize(profile, false);
            Console.WriteLine(socket.StartRun("Run", PlateBlockType.Block_96Wells));
            ended.WaitOne(30000);
            // Each packet is handed on by a worker of its own.
            Thread.Sleep(500);
            Readings(data).ForEach(Console.WriteLine);
        }

        /// <summary>
        /// Starts the hold and twenty cycles on the simulator from the run screen (its display info, with the steps of
        /// PlateRunViewModel's worker and of its StartRun, which hands the display info the start), then pauses and
        /// resumes it with the run screen's Pause and Resume. Prints the start's answer with the state after the first
        /// status, the readings kept while paused, and whether readings come again once resumed.
        /// </summary>
        private static void Pause(InstrumentSocket socket, ushort port)
        {
            // The run screen's types reach WPF and its plate the program's dye configuration: the test set-up of
            // Program.Tests, beside this program, serves the first, its run test the second.
            Assembly tests = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.Tests.dll"));
            RuntimeHelpers.RunModuleConstructor(tests.ManifestModule.ModuleHandle);
            AriaMxConfigurationManager.Current.ComSettings = (ApplicationSettingsBase)Activator.CreateInstance(tests.GetType("Program.Tests.InstrumentJobsTests+ProgramDyes"), true);
            var services = new Inert(typeof(IServiceLocator));
            ServiceLocator.SetLocatorProvider(() => services);
            var model = new SinglePlateRunScreenSetModel();
            var display = new PlateRunDisplayInfo(model, "Run", null, new EventAggregator(), services.GetInstance<IExperimentService>());
            var screen = (PlateRunViewModel)FormatterServices.GetUninitializedObject(typeof(PlateRunViewModel));
            foreach (var field in new Dictionary<string, object> { { "m_plateRunDisplayInfo", display }, { "m_plateRunScreenSetModel", model },
                { "m_currentRunInstrumentIPAddress", socket.PC_IPAddress } })
            {
                typeof(PlateRunViewModel).GetField(field.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(screen, field.Value);
            }
            var status = new ManualResetEvent(false);
            display.CurrentRunStatusChanged += (sender, e) => status.Set();
            Connect(socket, port);

            display.InitializeRun();
            SetUpRun(model.ThermalProfileSetupScreenModel.ThermalProfileProtocol, model.PlateRunInstrumentData, 20);
            InstrumentState started = display.StartRun(socket.PC_IPAddress, false);
            display.PlateRunStarted(PlateRunState.Started);
            status.WaitOne(10000);
            Console.WriteLine(started + " " + display.CurrentPlateRunState);
            screen.PauseRun();
            // A reading already taken may still be handed on.
            Thread.Sleep(1000);
            int kept = Readings(model.PlateRunInstrumentData).Count;
            Thread.Sleep(3000);
            Console.WriteLine(Readings(model.PlateRunInstrumentData).Count - kept);
            screen.ResumeRun();
            Console.WriteLine(SpinWait.SpinUntil(() => Readings(model.PlateRunInstrumentData).Count > kept, 10000));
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
