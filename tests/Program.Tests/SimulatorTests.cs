using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Agilent.AriaMx.Communication.CommunicatorService;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.QPCRSimulator;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The in-process instrument of part 047, built and driven as the instrument socket of part 021 drives it:
    /// replies and run data come back through the ICommunicatorService events.
    /// </summary>
    public class SimulatorTests : IDisposable
    {
        private const string DyeConfigName = "Agilent.AriaMx.QPCRSimulatorDyeConfig.xml";
        private const string PcAddress = "127.0.0.1";
        private const ushort Port = 52604;

        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "SimulatorTests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> m_madeDyeConfigs = new List<string>();

        /// <summary>
        /// The profile model registers with the undo/redo manager of the experiment service: one manager here.
        /// </summary>
        private class ExperimentServiceProxy : RealProxy
        {
            private readonly IActionManager m_manager = new ActionManager<INotifyActionModel>();

            public ExperimentServiceProxy() : base(typeof(IExperimentService))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                object result = returnType == typeof(IActionManager) ? m_manager
                    : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Locator : IServiceLocator
        {
            public readonly IExperimentService ExperimentService = (IExperimentService)new ExperimentServiceProxy().GetTransparentProxy();

            public TService GetInstance<TService>()
            {
                return (TService)(object)ExperimentService;
            }
        }

        /// <summary>
        /// What the simulator reported, gathered from the threads it reports on.
        /// </summary>
        private class Reports
        {
            public readonly List<SocketExperimentDataPacketEventArgs> Packets = new List<SocketExperimentDataPacketEventArgs>();
            public readonly List<RuntimeStatusData> RunStatus = new List<RuntimeStatusData>();
            public readonly List<SocketMOPEquipmentStatusEventArgs> EquipmentStatus = new List<SocketMOPEquipmentStatusEventArgs>();
            public readonly ManualResetEvent Connected = new ManualResetEvent(false);
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);
            public SocketInstrumentCaptureMonitorReleaseResponseEventArgs Capture;
            public SocketExperimentAbortCompleteNotificationEventArgs End;
            public bool? EndDeleteSuccess;
            public List<int> Dyes;
            public int EstimatedRunTime = -1;

            public Reports(ICommunicatorService simulator)
            {
                simulator.SocketConnectStatusChanged += (s, e) => Connected.Set();
                simulator.SocketInstrumentCaptureReleaseResponse += (s, e) => Capture = e;
                simulator.SocketDyeConfigStatusChanged += (s, e) => Dyes = e.Dyes;
                simulator.SocketEstimatedRunTimeResponse += (s, e) => EstimatedRunTime = e.RunTime;
                simulator.SocketExperimentDataPacketResponse += (s, e) => { lock (Packets) Packets.Add(e); };
                simulator.SocketRunTimeStatusChanged += (s, e) => { lock (RunStatus) RunStatus.Add(e.RuntimeStatusData); };
                simulator.SocketMOPEquipmentStatusChanged += (s, e) => { lock (EquipmentStatus) EquipmentStatus.Add(e); };
                simulator.SocketExperimentAbortCompleteNotification += (s, e) => End = e;
                simulator.DeleteExperimentConfirmationResponse += (s, e) => { EndDeleteSuccess = e.Success; Ended.Set(); };
            }

            /// <summary>
            /// Waits up to the given time until the list holds at least count items.
            /// </summary>
            public static bool WaitFor<T>(List<T> list, int count, int milliseconds)
            {
                DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
                while (DateTime.Now < end)
                {
                    lock (list)
                    {
                        if (list.Count >= count)
                        {
                            return true;
                        }
                    }
                    Thread.Sleep(20);
                }
                return false;
            }

            /// <summary>
            /// The first equipment status reported after this call, within the given time.
            /// </summary>
            public SocketMOPEquipmentStatusEventArgs NextEquipmentStatus(int milliseconds)
            {
                int seen;
                lock (EquipmentStatus)
                {
                    seen = EquipmentStatus.Count;
                }
                return WaitFor(EquipmentStatus, seen + 1, milliseconds) ? EquipmentStatus[seen] : null;
            }
        }

        public SimulatorTests()
        {
            var locator = new Locator();
            ServiceLocator.SetLocatorProvider(() => locator);

            // Init() checks "<assembly folder>\<name>" and loads it; on Windows that is the copy the build puts beside
            // the assembly. Mono without MONO_IOMAP checks a file whose name holds the backslash, while the XML
            // loader reads the path as a URI, the backslash as a slash; a shadow copy of the assembly has neither.
            string folder = Path.GetDirectoryName(typeof(QPCROfflineSimulator).Assembly.Location);
            foreach (string path in new[] { Path.Combine(folder, DyeConfigName), string.Format("{0}\\{1}", folder, DyeConfigName) })
            {
                if (!File.Exists(path))
                {
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DyeConfigName), path);
                    m_madeDyeConfigs.Add(path);
                }
            }
            Directory.CreateDirectory(m_dataFolder);
        }

        public void Dispose()
        {
            m_madeDyeConfigs.ForEach(File.Delete);
            Directory.Delete(m_dataFolder, true);
        }

        /// <summary>
        /// The simulator as SocketServiceManager (021) makes it: the default plate, six dyes, and data rows of
        /// segment, type, plateau, well, dye, cycle, value, temperature (1-based) after one header row.
        /// </summary>
        private QPCROfflineSimulator NewSimulator(params string[] rows)
        {
            string csv = Path.Combine(m_dataFolder, "simulatorData.csv");
            File.WriteAllLines(csv, new[] { "Segment,Type,Plateau,Well,Dye,Cycle,Value,Temperature" }.Concat(rows));
            int wells = Plate<object>.DefaultPlateWidth * Plate<object>.DefaultPlateHeight;
            return new QPCROfflineSimulator("Simulator", "MY12345678", wells, 6, csv);
        }

        /// <summary>
        /// A profile whose plateaus hold the simulator's start temperature (25 degrees), so it spends no time on ramps.
        /// </summary>
        private static ThermalProfileProtocolModel Profile(params ThermalProfileProtocolSegment[] segments)
        {
            var profile = new ThermalProfileProtocolModel();
            foreach (var segment in segments)
            {
                profile.Add(segment);
            }
            return profile;
        }

        private static ThermalProfileProtocolSegment Segment(string name, int cycles, SegmentType type, ThermalProfileProtocolPlateau plateau)
        {
            var segment = new ThermalProfileProtocolSegment(name, cycles) { SegmentType = type };
            segment.AddPlateauAndRamp(plateau);
            return segment;
        }

        /// <summary>
        /// Connect with capture, post the profile (fast ramp rate 25, melt increment 20: 021's defaults), ask the
        /// estimate and start, as InstrumentSocket.StartRun does in simulation mode.
        /// </summary>
        private static void Start(QPCROfflineSimulator simulator, Reports reports, ThermalProfileProtocolModel profile)
        {
            simulator.ConnectToSocket(PcAddress, Port, string.Empty, 1, true);
            Assert.True(reports.Connected.WaitOne(5000));
            Assert.True(SpinWait.SpinUntil(() => reports.Capture != null, 5000));
            Assert.True(reports.Capture.CaptureSuccess);

            Assert.Equal(1, simulator.PostThermalProfileDefinition(profile, 25, 20));
            simulator.RequestEstimatedRunTime();
            Assert.Equal(1, simulator.StartRun());
        }

        [Fact]
        public void RunReplaysTheFluorescenceDataAndReportsStatusUntilItCompletes()
        {
            // Wells 1 and 96 in two dyes, cycles 1 and 2 of segment 2, plateau 1; rows run well, dye, cycle.
            using (var simulator = NewSimulator(
                "2,P,1,1,FAM,1,1100,25", "2,P,1,1,FAM,2,1200,25", "2,P,1,1,HEX,1,2100,25", "2,P,1,1,HEX,2,2200,25",
                "2,P,1,96,FAM,1,1196,25", "2,P,1,96,FAM,2,1296,25"))
            {
                var reports = new Reports(simulator);
                var profile = Profile(
                    Segment("Hold", 1, SegmentType.HotStart, new ThermalProfileProtocolPlateau(1, 25.0, CollectionType.None)),
                    Segment("Amplification", 2, SegmentType.Amplification, new ThermalProfileProtocolPlateau(1, 25.0, CollectionType.End)));

                simulator.RequestDyeConfigurationStatus(PcAddress);
                Assert.Equal(new[] { 95, 155, 115, 165, 135, 85 }, reports.Dyes);

                Start(simulator, reports, profile);
                // The estimate counts the ramp from the 25-degree start to the set point with its fluid offset
                // (2.78 degrees at 2 degrees/s: 1 s), 1 s of hold and 2 cycles of 1 s.
                Assert.Equal(4, reports.EstimatedRunTime);

                Assert.True(reports.Ended.WaitOne(20000));
                Assert.Equal(AbortType.Completed, reports.End.AbortType);
                Assert.True(reports.EndDeleteSuccess);

                // One reading per cycle of the collecting plateau, each on its own worker thread.
                Assert.True(Reports.WaitFor(reports.Packets, 2, 5000));
                var packets = reports.Packets.OrderBy(p => p.CycleNumber).ToList();
                Assert.Equal(2, packets.Count);
                Assert.Equal(new[] { 0, 1 }, packets.Select(p => p.CycleNumber));
                Assert.All(packets, p => Assert.Equal(1, p.SegmentNumber));
                Assert.All(packets, p => Assert.False(p.IsRamp));
                ushort[,] first = packets[0].FluorescenceData;
                Assert.Equal(6 * 96, first.Length);
                Assert.Equal(new ushort[] { 1100, 2100, 1196, 0 }, new[] { first[0, 0], first[1, 0], first[0, 95], first[1, 95] });
                Assert.Equal(new ushort[] { 1200, 2200, 1296 }, new[] { packets[1].FluorescenceData[0, 0], packets[1].FluorescenceData[1, 0], packets[1].FluorescenceData[0, 95] });
                Assert.Equal(0, packets[1].FluorescenceData[0, 1]);

                // While the run went on, the status loop sent run-time status instead of equipment status.
                Assert.NotEmpty(reports.RunStatus);
                Assert.All(reports.RunStatus, s => Assert.InRange(s.RemainingRunTime, 0, 4));

                // The end of the run gave the capture back: the instrument is free again.
                var status = reports.NextEquipmentStatus(3000);
                Assert.NotNull(status);
                Assert.True(status.InstrumentAvailable);
                Assert.False(status.PrimedClient);
                Assert.False(status.ExperimentInProgress);

                simulator.DisconnectFromSocket(PcAddress, Port, string.Empty, false);
            }
        }

        [Fact]
        public void AbortDuringARunEndsItAsAbortedFromThePcAndReleasesTheInstrument()
        {
            using (var simulator = NewSimulator("1,P,1,1,FAM,1,500,25", "1,P,1,1,FAM,2,600,25"))
            {
                var reports = new Reports(simulator);
                // One plateau held for a minute: the run is still on it when it is aborted.
                Start(simulator, reports, Profile(
                    Segment("Amplification", 2, SegmentType.Amplification, new ThermalProfileProtocolPlateau(60, 25.0, CollectionType.End))));
                Assert.True(Reports.WaitFor(reports.Packets, 1, 5000));
                Assert.Equal(500, reports.Packets[0].FluorescenceData[0, 0]);

                Assert.Equal(1, simulator.AbortRun(false));

                Assert.True(reports.Ended.WaitOne(5000));
                Assert.Equal(AbortType.PCAborted, reports.End.AbortType);
                var status = reports.NextEquipmentStatus(3000);
                Assert.NotNull(status);
                Assert.True(status.InstrumentAvailable);
                Assert.False(status.ExperimentInProgress);

                simulator.DisconnectFromSocket(PcAddress, Port, string.Empty, false);
            }
        }

        [Fact]
        public void ReleaseIsRefusedToAClientThatHasNotCaptured()
        {
            using (var simulator = NewSimulator())
            {
                var reports = new Reports(simulator);
                simulator.ConnectToSocket(PcAddress, Port, string.Empty, 1, false);
                Assert.True(reports.Connected.WaitOne(5000));
                Assert.True(Reports.WaitFor(reports.EquipmentStatus, 1, 5000));
                Assert.True(reports.EquipmentStatus[0].InstrumentAvailable);
                Assert.False(reports.EquipmentStatus[0].PrimedClient);
                Assert.Null(reports.Capture);

                simulator.ReleaseCapture(PcAddress, Port, string.Empty, 1);

                Assert.True(reports.Capture.IsRelease);
                Assert.False(reports.Capture.CaptureSuccess);
                simulator.DisconnectFromSocket(PcAddress, Port, string.Empty, false);
            }
        }
    }
}
