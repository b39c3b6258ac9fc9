/*
 * Collects fluorescence packets streamed by the instrument socket into a nested store keyed by
 * segment, segment element, well, dye, step and cycle, and raises events as data arrives, as the
 * run completes, and when data is cleared or re-laid out. Each packet is checked first against the
 * configured collection points, then against the position of the last accepted packet. When a gap
 * appears, the missing points are requested, later live packets are queued, and the queue is
 * replayed in order once every recovered packet has arrived. A one-shot timer flags requests that
 * go unanswered, and the flag is raised as an exception on the next runtime status event. Only the
 * stored data, run times and temperature lists are serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.Serialization;
using System.Collections;
using BK.Util;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.Model.PlateRunData
{
    /// <summary>
    /// The contract name is fixed here and does not depend on the class name; only members marked
    /// [DataMember] are written or read.
    /// </summary>
    [DataContract(Name = "PlateRunInstrumentData")]
    public class PlateRunInstrumentData : IPlateRunInstrumentData, IDisposable, ICloneable
    {
        public const string InstrumentDataFileName = "InstrumentData.xml";

        /// <summary>
        /// Raised once for each stored packet with InProgress and that packet's indexes, and once
        /// on run completion with Completed; both happen only for packets and runs that pass the
        /// ExperimentKey filter.
        /// </summary>
        public event EventHandler<InstrumentDataEventArgs> InstrumentDataChanged;
        /// <summary>
        /// Raised by ResetRunData after the store has been cleared, and carries the ExperimentKey.
        /// </summary>
        public event EventHandler<InstrumentDataClearNotification> InstrumentDataClearNotification;
        /// <summary>
        /// Raised once by ResetPlateRunInstrumentDataStructure when at least one segment element
        /// had its wells re-keyed.
        /// </summary>
        public event EventHandler<InstrumentDataStructureChangedEventArgs> InstrumentDataStructureChanged;
        
        /// <summary>
        /// Five minutes, 5 × 60 × 1000 = 300,000 ms. ResetForMonitorRun uses it when the caller
        /// passes zero or a negative number of seconds.
        /// </summary>
        private const int DEFAULT_REQUEST_MISSING_DATA_TIMEOUT_IN_MILLISECONDS = 5 * 60 * 1000;

        /// <summary>
        /// Obtained from InstrumentSocket.GetInstrumentSocket. Its three events drive this class,
        /// its RequestMissingData calls ask for lost points, and each handler reads
        /// CurrentRunningExperimentKey from it. It stays null if that call returned null.
        /// </summary>
        private ISocketService instrumentSocket;

        /// <summary>
        /// Plate width and height last applied by ResetPlateRunInstrumentDataStructure. Both start
        /// at zero, so the first call with nonzero sizes always goes ahead.
        /// </summary>
        private int m_currentPlateProtocolWidth;
        private int m_currentPlateProtocolHeight;

        /// <summary>
        /// Position of the last accepted packet: segment, element, element type, cycle and ramp
        /// step. IsNextExpectedData and its helpers compare each new packet with these, and only
        /// UpdateLastDataPacketInfo writes them.
        /// </summary>
        private int m_segmentNumber;
        private int m_segmentElementNumber;
        private SegmentElement m_segmentElementType;
        private int m_cycleIndex;
        private int m_rampStepIndex;
        /// <summary>
        /// Number of missing-data requests not yet answered. It is set from the count returned by
        /// the RequestMissingData helpers and drops by one for each recovered packet. While it is
        /// above zero, live packets are queued and replay is held back.
        /// </summary>
        private int m_missingCount;
        
        /// <summary>
        /// True until the first valid packet of a run arrives. That packet is accepted without
        /// sequence checks and becomes the baseline. ResetForMonitorRun sets this back to true.
        /// </summary>
        private bool m_waitingForFirstDataPacket = true;
        /// <summary>
        /// One-shot timer that runs while requests are outstanding. Only the constructor creates
        /// it, so it is null after deserialization, and starting or stopping it then does nothing.
        /// </summary>
        private Timer m_requestMissingDataTimeoutTimer = null;
        private int m_requestMissingDataTimeoutInMilliseconds;
        /// <summary>
        /// Set on the timer thread when the timeout elapses while requests are still outstanding;
        /// instrumentSocket_RuntimeStatusChanged reads it and clears it.
        /// </summary>
        private bool m_requestMissingDataTimeoutFlag = false;
        /// <summary>
        /// Packets held back while a gap is open, in arrival order. The head is the packet being
        /// replayed. instrumentSocket_ExperimentDataChanged dequeues it once it is stored or
        /// dropped, and leaves it at the head if it reveals a new gap.
        /// </summary>
        private Queue<FluorescentDataPacketEventArgs> m_bufferPacketData = new Queue<FluorescentDataPacketEventArgs>();

        /// <summary>
        /// Cycle count for each segment number. Cycle indexes 0 to count − 1 are valid, and a count
        /// of -1 makes IsDataCollectionPointFound reject the segment.
        /// </summary>
        [IgnoreDataMember]
        public IDictionary<int, int> NumberOfCyclesRequested { get; private set; }
        /// <summary>
        /// For each segment, the plateau element numbers that collect data, in run order. The first
        /// and last entries mark where a cycle starts and ends, and the SkipWhile and TakeWhile
        /// lookups depend on the numbers being ascending.
        /// </summary>
        [IgnoreDataMember]
        public IDictionary<int, List<int>> PlateausThatCollectData { get; private set; }
        /// <summary>
        /// For each melt segment, the single ramp element number that collects data. Packets from
        /// any other ramp in that segment are rejected.
        /// </summary>
        [IgnoreDataMember]
        public IDictionary<int, int> RampsThatCollectData { get; private set; }
        /// <summary>
        /// Segment numbers that collect data, in run order. IsSegmentMissingInBetween uses
        /// positions in this list to find skipped segments.
        /// </summary>
        [IgnoreDataMember]
        public List<int> SegmentsThatCollectData { get; private set; }
        /// <summary>
        /// For each segment, three temperatures read by CalculateRampStep. Item1 is the ramp start,
        /// Item2 is the value used when -1 is passed to get the last step, and Item3 is the step
        /// increment.
        /// </summary>
        [IgnoreDataMember]
        public IDictionary<int, Tuple<double, double, double>> RampTemperatureRange { get; private set; }

        /// <summary>
        /// The store itself, mapping segment number to SegmentData. It is serialized, and any clone
        /// shares it by reference.
        /// </summary>
        [DataMember]
        private Dictionary<int, SegmentData> segmentDataList;

        [DataMember]
        public DateTime ExperimentRunTime { get; set; }

        [DataMember]
        public int ExperimentElapsedTime { get; set; }

        /// <summary>
        /// DataContractSerializer creates instances without running the constructor. Socket
        /// subscriptions, the packet queue and the [IgnoreDataMember] collections are therefore
        /// set up here. The timeout timer is left null after deserialization.
        /// </summary>
        [OnDeserialized]
        public void Deserialized(StreamingContext context)
        {
            m_bufferPacketData = new Queue<FluorescentDataPacketEventArgs>();
            NumberOfCyclesRequested = new Dictionary<int, int>();
            PlateausThatCollectData = new Dictionary<int, List<Int32>>();
            RampsThatCollectData = new Dictionary<int, int>();
            SegmentsThatCollectData = new List<Int32>();
            RampTemperatureRange = new Dictionary<int, Tuple<double, double, double>>();

            InitializeInstrumentSocket();
        }

        public PlateRunInstrumentData()
        {
            // SaveData is not a [DataMember] and is set only here, so a deserialized instance
            // starts with false.
            SaveData = true;
            segmentDataList = new Dictionary<int, SegmentData>();

            NumberOfCyclesRequested = new Dictionary<int, int>();
            PlateausThatCollectData = new Dictionary<int, List<Int32>>();
            RampsThatCollectData = new Dictionary<int, int>();
            SegmentsThatCollectData = new List<Int32>();
            RampTemperatureRange = new Dictionary<int, Tuple<double, double, double>>();

            InitializeInstrumentSocket();

            // Created disarmed, with due time and period both Infinite.
            // StartRequestMissingDataTimeoutTimer arms it for a single firing.
            m_requestMissingDataTimeoutTimer = new Timer(RequestMissingDataTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }
        
        private void InitializeInstrumentSocket()
        {
            // Does its work only while no socket is held, so a second call keeps the existing
            // socket and adds no duplicate handlers.
            if (instrumentSocket == null)
            {
                instrumentSocket = InstrumentSocket.GetInstrumentSocket();
                if (instrumentSocket != null)
                {
                    bool lockTaken = false;
                    try
                    {
                        // Handlers are attached while holding the socket object's monitor.
                        // lockTaken makes sure Exit runs only if Enter succeeded.
                        Monitor.Enter(instrumentSocket, ref lockTaken);
                        if (instrumentSocket != null)
                        {
                            instrumentSocket.ExperimentDataChanged += new EventHandler<FluorescentDataPacketEventArgs>(instrumentSocket_ExperimentDataChanged);
                            instrumentSocket.RunCompleteStatusChanged += new EventHandler<RunCompleteEventArgs>(instrumentSocket_RunCompleteStatusChanged);
                            instrumentSocket.RuntimeStatusChanged += new EventHandler<RuntimeStatusEventArgs>(instrumentSocket_RuntimeStatusChanged);
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(instrumentSocket);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the live store, not a copy, so callers that add or clear entries change this
        /// instance's data. It returns null after Dispose.
        /// </summary>
        public IDictionary<int, SegmentData> SegmentDataList
        {
            get
            {
                return segmentDataList;
            }
        }

        /// <summary>
        /// Zone temperature lists. They are serialized and exposed read-only as TempZone1 to
        /// TempZone6, but nothing in this class adds to them.
        /// </summary>
        [DataMember]
        public List<int> tempZone1 = new List<int>();
        [DataMember]
        public List<int> tempZone2 = new List<int>();
        [DataMember]
        public List<int> tempZone3 = new List<int>();
        [DataMember]
        public List<int> tempZone4 = new List<int>();
        [DataMember]
        public List<int> tempZone5 = new List<int>();
        [DataMember]
        public List<int> tempZone6 = new List<int>();

        [DataMember]
        public List<double> leftTemp1 = new List<double>();

        /// <summary>
        /// Forty per-cycle values. The array is serialized and returned by LeftTemp1; that property
        /// reads this array, not the leftTemp1 list.
        /// </summary>
        [DataMember]
        public double[] leftAverage1 = new double[40];

        public List<int> TempZone1 { get { return tempZone1; } }
        public List<int> TempZone2 { get { return tempZone2; } }
        public List<int> TempZone3 { get { return tempZone3; } }
        public List<int> TempZone4 { get { return tempZone4; } }
        public List<int> TempZone5 { get { return tempZone5; } }
        public List<int> TempZone6 { get { return tempZone6; } }

        public double[] LeftTemp1
        {
            get { return leftAverage1; }
        }

        public bool HaveData
        {
            // False when the store is empty, and also after Dispose, when the store is null.
            get { return segmentDataList != null && segmentDataList.Count > 0; }
        }

        public bool SaveData { get; set; }

        public string ExperimentKey { get; set; }

        /// <summary>
        /// Running range of stored readings. ResetRunData sets both bounds to NaN so the next value
        /// seeds them, and SetMinMaxFluorescenceValue is called for every well and dye stored.
        /// </summary>
        public double MinFluorescenceValue { get; set; }

        public double MaxFluorescenceValue { get; set; }

        public const string INSTRUMENT_DATA_KEY = "InstrumentData";

        public const double MIN_FLUORESCENCE_VALUE = 0;
        public const double MAX_FLUORESCENCE_VALUE = 65565;

        /// <summary>
        /// Handlers run synchronously inside this call, so listeners see each packet before the
        /// next one is processed.
        /// </summary>
        protected virtual void OnInstrumentDataChanged(InstrumentDataEventArgs e)
        {
            if (InstrumentDataChanged != null)
            {
                InstrumentDataChanged(this, e);
            }
        }

        protected virtual void OnClearInstrumentDataNotification(InstrumentDataClearNotification e)
        {
            if (InstrumentDataClearNotification != null)
            {
                InstrumentDataClearNotification(this, e);
            }
        }

        protected virtual void OnInstrumentDataStructureChanged(InstrumentDataStructureChangedEventArgs e)
        {
            if (InstrumentDataStructureChanged != null)
            {
                InstrumentDataStructureChanged(this, e);
            }
        }

        private void instrumentSocket_RunCompleteStatusChanged(object sender, RunCompleteEventArgs e)
        {
            // An empty ExperimentKey accepts any run. Any other value must equal the socket's
            // running key, so a null key matches only a null running key.
            if (ExperimentKey != string.Empty && ExperimentKey != instrumentSocket.CurrentRunningExperimentKey)
            {
                return;
            }

            InstrumentDataEventArgs eventArgs = new InstrumentDataEventArgs();
            eventArgs.CurrentExperimentName = instrumentSocket.CurrentRunningExperimentKey;
            eventArgs.DataCollectionIndicator = InstrumentDataCollectionProgress.Completed;
            OnInstrumentDataChanged(eventArgs);
        }

        private void instrumentSocket_RunTimeStatus(object sender, RuntimeStatusEventArgs e)
        {
            if (ExperimentKey != string.Empty && ExperimentKey != instrumentSocket.CurrentRunningExperimentKey)
            {
                return;
            }

            StandardDeviation mStdDev = new StandardDeviation();
            MultimapBK<int, double> rampLeftTemp = new MultimapBK<int, double>();
            MultimapBK<int, double> platLeftTemp = new MultimapBK<int, double>();

            if ((e.ThermalProfileStatus.SegmentElementType == SegmentElement.Ramp) &&
                (e.ThermalProfileStatus.SegmentNumber == 0))
            {
                rampLeftTemp.Add(e.ThermalProfileStatus.CycleNumber, e.ThermalProfileStatus.LeftTemperature);
                platLeftTemp.Add(e.ThermalProfileStatus.CycleNumber, e.ThermalProfileStatus.LeftTemperature);
            }

            double sum = 0;
            List<double> leftTemp = new List<double>();
            for (int cycleNumber = 0; cycleNumber < 40; cycleNumber++)
            {
                double curTemp = rampLeftTemp.GetFirstItem(cycleNumber);
                while (curTemp != 0)
                {
                    leftTemp.Add(curTemp);

                    curTemp = rampLeftTemp.GetNextItem(cycleNumber);
                }

                double[] tempArray = new double[leftTemp.Count];
                tempArray = leftTemp.ToArray();

                sum = mStdDev.Average(tempArray);
                leftAverage1[cycleNumber] = sum;

                ClearList(tempArray);
                leftTemp.Clear();
            }

            //  after 40 cycles....
            rampLeftTemp.Clear();
            rampLeftTemp.Dispose();
            rampLeftTemp = null;
            platLeftTemp.Clear();
            platLeftTemp.Dispose();
            platLeftTemp = null;
        }
        
        /// <summary>
        /// Once the timer has flagged an unanswered request, the next runtime status event throws.
        /// The flag is cleared first, so each timeout throws only once, and the exception
        /// propagates to the code raising the socket event.
        /// </summary>
        private void instrumentSocket_RuntimeStatusChanged(object sender, RuntimeStatusEventArgs e)
        {
            if (m_requestMissingDataTimeoutFlag)
            {
                m_requestMissingDataTimeoutFlag = false;
                throw new InvalidOperationException("Timeout occurred while requesting missing data");
            }
        }

        /// <summary>
        /// Clears any non-generic IList. For an array, this resets elements to their default value
        /// instead of shrinking it.
        /// </summary>
        public static void ClearList(IList iList)
        {
            iList.Clear();
        }

        /// <summary>
        /// Main data path for each fluorescence packet, whether it arrives live, is recovered by
        /// request, or is replayed from the queue. It filters by experiment, holds live packets
        /// back while a gap is open, validates the collection point, checks order against the last
        /// accepted packet, and stores six dyes across all wells. Each path either stores, drops or
        /// queues the packet. Replayed packets are dequeued when stored or dropped, while live and
        /// recovered packets then start a replay of the queue.
        /// </summary>
        private void instrumentSocket_ExperimentDataChanged(object sender, FluorescentDataPacketEventArgs e)
        {
            // Same experiment filter as for run completion: an empty key accepts all runs.
            if (ExperimentKey != string.Empty && ExperimentKey != instrumentSocket.CurrentRunningExperimentKey)
            {
                return;
            }

            int rowCount = 0;
            int segmentNumber = e.SegmentNumber;
            int segmentElementNumber = e.PlateauNumber;
            SegmentElement segmentElementType = e.IsRamp ? SegmentElement.Ramp : SegmentElement.Plateau;
            int cycleIndex = e.CycleNumber;
            double temperature = e.LeftTemperature;
            // For a ramp, this index is computed from the temperature and is used only for
            // ordering and gap checks. GetRampStepIndex works out the storage key later.
            int rampStepIndex = 0;

            if (segmentElementType == SegmentElement.Ramp)
            {
                rampStepIndex = CalculateRampStep(segmentNumber, temperature);
            }

            bool isDataRecovered = e.IsRecoveredData;
            // A packet counts as a replay when it equals the head of the queue, which
            // ReplayBufferedPackets peeks at before calling this method.
            bool isBufferedData = m_bufferPacketData.Count > 0 && e == m_bufferPacketData.Peek();
            bool isDataReceivedInNormalOrder = !isDataRecovered && !isBufferedData;

            if (isDataReceivedInNormalOrder)
            {
                // A live packet must wait while requests are outstanding or older packets are
                // still queued, so that values are stored in run order.
                if (m_missingCount > 0 || m_bufferPacketData.Count > 0)
                {
                    m_bufferPacketData.Enqueue(e);
                    return;
                }
            }            
            else if (isDataRecovered)
            {
                // Each recovered packet answers one request. The timer restarts for the remaining
                // requests, so the timeout counts from the most recent answer.
                StopRequestMissingDataTimeoutTimer();
                --m_missingCount;
                if (m_missingCount > 0)
                {
                    StartRequestMissingDataTimeoutTimer();
                }

                Logger.LogToTemp(string.Format("instrumentSocket_ExperimentDataChanged() - Recovered ({0},{1},{2},{3},{4}({5})) >> remaining missing data:{6}",
                    segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex, temperature, m_missingCount));
            }

            // Packets outside the configured collection points are dropped. A replayed packet
            // leaves the queue; a live or recovered one instead gives queued packets a chance to
            // replay.
            if (!IsDataCollectionPointFound(segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex))
            {
                if (isBufferedData)
                {
                    m_bufferPacketData.Dequeue();
                }
                else
                {
                    ReplayBufferedPackets();
                }
                return;
            }

            // The first valid packet of the run becomes the baseline without gap checks, so points
            // that came before it are never requested.
            if (m_waitingForFirstDataPacket)
            {
                m_waitingForFirstDataPacket = false;

                Logger.LogToTemp(string.Format("instrumentSocket_ExperimentDataChanged() - First data packet received has segmentNumber:{0}, segmentElementNumber:{1}, segmentElementType:{2}, cycleIndex:{3}, rampStepIndex:{4}",
                    segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex));

                UpdateLastDataPacketInfo(segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex);
            }
            else
            {
                // Only live and replayed packets may issue new requests. A recovered packet that
                // reveals a gap is not stored and issues no further requests.
                CurrentDataPacketStatus currentDataPacketStatus = IsNextExpectedData(segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex, !isDataRecovered);
                
                if (currentDataPacketStatus == CurrentDataPacketStatus.IsInvalidOrReceivedPreviously)
                {
                    if (isBufferedData)
                    {
                        m_bufferPacketData.Dequeue();
                    }
                    else
                    {
                        ReplayBufferedPackets();
                    }
                    return;
                }
                else if (currentDataPacketStatus == CurrentDataPacketStatus.MissingDataDetected)
                {
                    // A live packet that lands beyond a gap is queued. A replayed packet is
                    // already at the head and stays there, which holds the replay loop while the
                    // new requests are outstanding.
                    if (isDataReceivedInNormalOrder)
                    {
                        m_bufferPacketData.Enqueue(e);
                    }

                    // The timer is armed only when this packet issued requests.
                    if (!isDataRecovered)
                    {
                        StartRequestMissingDataTimeoutTimer();
                    }

                    string strLogMessage;
                    if (isDataRecovered)
                    {
                        strLogMessage = "Detected missing data between previous data packet ({1},{2},{3},{4},{5}) and recovered data packet ({6},{7},{8},{9},{10}({11})). Waiting for remaining {0} requests for missing data to be resolved.";
                    }
                    else
                    {
                        strLogMessage = "Detected {0} data missing between previous data packet ({1},{2},{3},{4},{5}) and current data packet ({6},{7},{8},{9},{10}({11})).";
                    }

                    Logger.LogToTemp(string.Format(strLogMessage, m_missingCount, m_segmentNumber, m_segmentElementNumber, m_segmentElementType, m_cycleIndex, m_rampStepIndex, segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex, temperature));

                    // A recovered packet that does not fit still counts as an answer. If it was
                    // the last outstanding one, the queue is replayed now.
                    if (isDataRecovered)
                    {
                        ReplayBufferedPackets();
                    }
                    return;
                }
                else if (currentDataPacketStatus == CurrentDataPacketStatus.IsNextExpected)
                {
                    // Invalid, duplicate and gap packets have already returned above, so only
                    // in-order packets reach the store and move the baseline.
                    UpdateLastDataPacketInfo(segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex);
                }
            }

            // The store is built on demand one level at a time: segment, segment element, well,
            // dye path, then plateau or ramp step, with the cycle as the innermost key.
            SegmentData segmentData = null;
            try
            {
                if(SegmentDataList.ContainsKey(segmentNumber))
                {
                    segmentData = SegmentDataList[segmentNumber];
                }
                else
                {
                    segmentData = new SegmentData();
                    SegmentDataList.Add(segmentNumber, segmentData);
                }
            }
            catch (KeyNotFoundException)
            {
                segmentData = new SegmentData();
                SegmentDataList.Add(segmentNumber, segmentData);
            }

            SegmentElementData segmentElementData = null;
            try
            {
                if (segmentData.SegmentElementData.ContainsKey(segmentElementNumber))
                {
                    segmentElementData = segmentData.SegmentElementData[segmentElementNumber];
                }
                else
                {
                    segmentElementData = new SegmentElementData();
                    segmentData.SegmentElementData.Add(segmentElementNumber, segmentElementData);
                }
            }
            catch (KeyNotFoundException)
            {
                segmentElementData = new SegmentElementData();
                segmentData.SegmentElementData.Add(segmentElementNumber, segmentElementData);
            }

            // Reads dye matrices 0 to 5 from PlateData. Within each matrix, wells are numbered 0
            // to Columns × Rows − 1.
            for (int dyeNumber = 0; dyeNumber < 6; dyeNumber++)
            {
                FluorescentDataMatrix fdm = e.PlateData[dyeNumber];

                rowCount = fdm.Columns * fdm.Rows;
                for (int wellNumber = 0; wellNumber < rowCount; wellNumber++)
                {
                    ushort fluorescence = fdm.GetAt(wellNumber);
                    // Traces one value per packet, dye 0 at well 0, to follow cycle progress.
                    if (dyeNumber == 0 && wellNumber == 0)
                    {
                        System.Diagnostics.Trace.WriteLine("CycleNumber: " + cycleIndex.ToString() + " Well:" + wellNumber.ToString() +
                            ", Dye: " + dyeNumber.ToString() + ", Fluorescence: " + fluorescence.ToString());
                    }

                    WellData wellData = null;
                    try
                    {
                        if (segmentElementData.WellData.ContainsKey(wellNumber))
                        {
                            wellData = segmentElementData.WellData[wellNumber];
                        }
                        else
                        {
                            wellData = new WellData();
                            segmentElementData.WellData.Add(wellNumber, wellData);
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        wellData = new WellData();
                        segmentElementData.WellData.Add(wellNumber, wellData);
                    }

                    OpticPathData opticPathData = null;
                    try
                    {
                        if (wellData.PathData.ContainsKey(dyeNumber))
                        {
                            opticPathData = wellData.PathData[dyeNumber];
                        }
                        else
                        {
                            opticPathData = new OpticPathData();
                            wellData.PathData.Add(dyeNumber, opticPathData);
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        opticPathData = new OpticPathData();
                        wellData.PathData.Add(dyeNumber, opticPathData);
                    }

                    // A new FluorescentData is created for each well and dye, holding this
                    // packet's temperature and reading.
                    FluorescentData fluorescentData = new FluorescentData();

                    fluorescentData.Temperature = temperature;
                    fluorescentData.FluorescentValue = fluorescence;

                    SetMinMaxFluorescenceValue(fluorescence);

                    StepData stepData = null;
                    StepData rampMeltStepData = null;

                    // Plateau readings are keyed by the packet's PlateauEndPoint and then by
                    // cycle. If the cycle already holds a value, the new one is discarded.
                    if (segmentElementType == SegmentElement.Plateau)
                    {
                        int plateauEndPointIndex = e.PlateauEndPoint;
                        try
                        {
                            if (opticPathData.PlateauStepData.ContainsKey(plateauEndPointIndex))
                            {
                                stepData = opticPathData.PlateauStepData[plateauEndPointIndex];
                            }
                            else
                            {
                                stepData = new StepData();
                                opticPathData.PlateauStepData.Add(plateauEndPointIndex, stepData);
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            stepData = new StepData();
                            opticPathData.PlateauStepData.Add(plateauEndPointIndex, stepData);
                        }

                        if (!stepData.FluorescentStepData.ContainsKey(cycleIndex))
                        {
                            stepData.FluorescentStepData.Add(cycleIndex, fluorescentData);
                        }
                    }
                    else if (segmentElementType == SegmentElement.Ramp)
                    {
                        // Ramp readings are keyed by GetRampStepIndex, which overwrites the
                        // ordering index computed earlier. The event below therefore reports the
                        // key chosen for the last well and dye stored.
                        rampStepIndex = GetRampStepIndex(opticPathData, e.RampStepIndex, temperature, cycleIndex);

                        try
                        {
                            if (opticPathData.RampMeltStepData.ContainsKey(rampStepIndex))
                            {
                                rampMeltStepData = opticPathData.RampMeltStepData[rampStepIndex];
                            }
                            else
                            {
                                rampMeltStepData = new StepData();
                                opticPathData.RampMeltStepData.Add(rampStepIndex, rampMeltStepData);
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            rampMeltStepData = new StepData();
                            opticPathData.RampMeltStepData.Add(rampStepIndex, rampMeltStepData);
                        }

                        if (!rampMeltStepData.FluorescentStepData.ContainsKey(cycleIndex))
                        {
                            rampMeltStepData.FluorescentStepData.Add(cycleIndex, fluorescentData);
                        }
                    }
                }
            }

            // One InProgress event is raised per stored packet, after all of its wells and dyes
            // have been written.
            InstrumentDataEventArgs instumentDataEventArgs = new InstrumentDataEventArgs();

            instumentDataEventArgs.DataCollectionIndicator = InstrumentDataCollectionProgress.InProgress;
            instumentDataEventArgs.SegmentIndex = segmentNumber;
            instumentDataEventArgs.SegmentElementIndex = segmentElementNumber;
            instumentDataEventArgs.SegmentElementType = segmentElementType;
            instumentDataEventArgs.CycleIndex = cycleIndex;
            instumentDataEventArgs.PlateauEndPointIndex = e.PlateauEndPoint;
            instumentDataEventArgs.RampStepIndex = rampStepIndex;
            instumentDataEventArgs.CurrentExperimentName = instrumentSocket.CurrentRunningExperimentKey;

            OnInstrumentDataChanged(instumentDataEventArgs);

            // A replayed packet leaves the queue here, and control goes back to the
            // ReplayBufferedPackets loop. A live or recovered packet instead starts a replay of
            // anything queued behind it.
            if (isBufferedData)
            {
                m_bufferPacketData.Dequeue();
                return;
            }

            ReplayBufferedPackets();
        }

        /// <summary>
        /// Replays queued packets in arrival order, also after a recovered packet that settles the
        /// last request is itself rejected. Each recursive call dequeues its own packet, so the
        /// queue shrinks. The loop stops as soon as a replayed packet opens a new gap
        /// (m_missingCount above zero); the rest stay queued until that gap is recovered.
        /// </summary>
        private void ReplayBufferedPackets()
        {
            while (m_missingCount == 0 && m_bufferPacketData.Count > 0)
            {
                // Peek, not Dequeue: the handler recognises the replay by the queue head and
                // removes the packet itself.
                FluorescentDataPacketEventArgs bufferedDataPacket = m_bufferPacketData.Peek();
                instrumentSocket_ExperimentDataChanged(this, bufferedDataPacket);
            }
        }

        /// <summary>
        /// Turns a temperature into a ramp step number. Temperatures are scaled to whole tenths of
        /// a degree, the distance from the start is divided by the increment, and any remainder
        /// rounds the step up. Passing -1 uses Item2 instead and so gives the last step. Example:
        /// start 60.0, increment 0.5 and temperature 61.2 give (612 − 600) / 5 = 2 remainder 2, so
        /// step 3; an end of 95.0 gives 350 / 5 = 70. A segment without a range gives 0. An
        /// increment below 0.1 truncates to 0, and DivRem then throws DivideByZeroException.
        /// </summary>
        private int CalculateRampStep(int segmentNumber, double currentTemperature)
        {
            if (!RampTemperatureRange.ContainsKey(segmentNumber))
            {
                return 0;
            }

            // tolerate thermocycler temp for at most 0.1 degree fluctuation
            Tuple<double, double, double> tupleTempRange = RampTemperatureRange[segmentNumber];
            int startTemp = (int)(tupleTempRange.Item1 * 10);
            int currTemp;
            if(currentTemperature == -1)
            {
                currTemp = (int)(tupleTempRange.Item2 * 10);
            }
            else
            {
                currTemp = (int)(currentTemperature * 10);
            }            
            int increment = (int)(tupleTempRange.Item3 * 10);

            int remainder;
            int rampStepIndex = 0;
            rampStepIndex = System.Math.DivRem(currTemp - startTemp, increment, out remainder);
            if (remainder != 0)
            {
                rampStepIndex++;
            }

            return rampStepIndex;
        }

        /// <summary>
        /// Records the position that later checks compare against. It is called only for the first
        /// packet and for packets judged next expected.
        /// </summary>
        private void UpdateLastDataPacketInfo(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType, int cycleIndex, int rampStepIndex)
        {
            m_segmentNumber = segmentNumber;
            m_segmentElementNumber = segmentElementNumber;
            m_segmentElementType = segmentElementType;
            m_cycleIndex = cycleIndex;
            m_rampStepIndex = rampStepIndex;
        }

        /// <summary>
        /// Dispatches on the segment. An earlier segment, or a change of element type within the
        /// same segment, is invalid. The same segment goes to the ramp or plateau check, and a
        /// later segment goes to IsNextExpectedDataFromDifferentSegment. Helpers make any
        /// missing-data requests and store their count in m_missingCount.
        /// </summary>
        private CurrentDataPacketStatus IsNextExpectedData(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType, int cycleIndex, int rampStepIndex, bool requestMissingData)
        {
            string logMessage = string.Empty;

            if (segmentNumber == m_segmentNumber)
            {
                if (segmentElementType == m_segmentElementType)
                {
                    if (segmentElementType == SegmentElement.Ramp)
                    {
                        return IsNextExpectedRampDataOfSameSegment(segmentNumber, segmentElementNumber, cycleIndex, rampStepIndex, requestMissingData);
                    }
                    else if (segmentElementType == SegmentElement.Plateau)
                    {
                        return IsNextExpectedPlateauDataOfSameSegment(segmentNumber, segmentElementNumber, cycleIndex, requestMissingData);
                    }
                    else
                    {
                        logMessage = string.Format("Got unsupported {0} type data from segment at index {1}.", segmentElementType, segmentNumber);
                    }
                }
                else
                {
                    logMessage = string.Format("Got {0} type data from segment at index {1}. Last received data from this segment is {2} type.", segmentElementType, segmentNumber, m_segmentElementType);
                }
            }
            else if (segmentNumber < m_segmentNumber)
            {
                logMessage = string.Format("Got data from segment at index {0}. Last received data is from segment at index {1}.", segmentNumber, m_segmentNumber);
            }
            else
            {
                return IsNextExpectedDataFromDifferentSegment(segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex, requestMissingData);
            }

            Logger.LogToTemp(string.Format("IsNextExpectedData() - {0}", logMessage));
            return CurrentDataPacketStatus.IsInvalidOrReceivedPreviously;
        }

        /// <summary>
        /// A melt segment has one ramp and one cycle, so only the step number advances. Example: if
        /// the last step was 4, step 5 is next expected; step 7 requests steps 5 and 6 and sets
        /// m_missingCount to 2; a step of 4 or lower is a duplicate or stale.
        /// </summary>
        private CurrentDataPacketStatus IsNextExpectedRampDataOfSameSegment(int segmentNumber, int segmentElementNumber, int cycleIndex, int rampStepIndex, bool requestMissingData)
        {
            string logMessage = string.Empty;

            if (segmentElementNumber == m_segmentElementNumber)
            {
                if (cycleIndex == 0)
                {
                    if (rampStepIndex < m_rampStepIndex)
                    {
                        logMessage = string.Format("Got data from ramp step index {0} in segment at index {1}. Last received data from this segment is from ramp step index {2}.", rampStepIndex, segmentNumber, m_rampStepIndex);
                    }
                    else if (rampStepIndex == m_rampStepIndex)
                    {
                        logMessage = string.Format("Got the same data packet in melt segment (segmentNumber:{0}, segmentElementNumber:{1}, cycleIndex:{2}, rampStepIndex:{3}).", segmentNumber, segmentElementNumber, cycleIndex, rampStepIndex);
                    }
                    else
                    {
                        int expectedRampStepIndex = m_rampStepIndex + 1;
                        if (rampStepIndex == expectedRampStepIndex)
                        {
                            return CurrentDataPacketStatus.IsNextExpected;
                        }
                        else
                        {
                            if (requestMissingData)
                            {
                                m_missingCount = RequestMissingDataForMeltSegment(expectedRampStepIndex, rampStepIndex - 1, segmentElementNumber, segmentNumber);
                            }

                            return CurrentDataPacketStatus.MissingDataDetected;
                        }
                    }
                }
                else
                {
                    logMessage = string.Format("Got invalid cycle index {0} in segment at index {1}. Last received data from this segment is from cycle index {2}.", cycleIndex, segmentNumber, m_cycleIndex);
                }
            }
            else
            {
                logMessage = string.Format("Got invalid ramp at index {0} in segment at index {1}. Last received data from this segment is from ramp at index {2}.", segmentElementNumber, segmentNumber, m_segmentElementNumber);
            }

            Logger.LogToTemp(string.Format("IsNextExpectedRampDataOfSameSegment() - {0}", logMessage));
            return CurrentDataPacketStatus.IsInvalidOrReceivedPreviously;
        }

        /// <summary>
        /// Within a cycle, plateaus follow the order of PlateausThatCollectData, and after the last
        /// one the next cycle starts at the first. Example with plateaus [1, 3]: after (cycle 2,
        /// plateau 1), plateau 3 is next. After (cycle 2, plateau 3), (cycle 3, plateau 1) is next,
        /// while (cycle 4, plateau 3) requests (3,1), (3,3) and (4,1), a count of 3.
        /// </summary>
        private CurrentDataPacketStatus IsNextExpectedPlateauDataOfSameSegment(int segmentNumber, int segmentElementNumber, int cycleIndex, bool requestMissingData)
        {
            string logMessage = string.Empty;

            List<int> plateauElementNumberList = PlateausThatCollectData[segmentNumber];

            if (cycleIndex < m_cycleIndex)
            {
                logMessage = string.Format("Got data from cycle index {0} in segment at index {1}. Last received data from this segment is from cycle index {2}.", cycleIndex, segmentNumber, m_cycleIndex);
            }
            else if (cycleIndex == m_cycleIndex)
            {
                // Raw element numbers are compared first and list positions after that; the two
                // orders agree only when the list is ascending.
                if (segmentElementNumber < m_segmentElementNumber)
                {
                    logMessage = string.Format("Got data from plateau at index {0} during cycle index {1} in segment at index {2}. Last received data from same cycle of this segment is from plateau at index {3}.",
                        segmentElementNumber, cycleIndex, segmentNumber, m_segmentElementNumber);
                }
                else if (segmentElementNumber == m_segmentElementNumber)
                {
                    logMessage = string.Format("Got the same data packet in non melt segment (segmentNumber:{0}, segmentElementNumber:{1}, cycleIndex:{2}).",
                        segmentNumber, segmentElementNumber, cycleIndex);
                }
                else
                {
                    
                    int indexOfSegmentElementNumber = plateauElementNumberList.IndexOf(segmentElementNumber);
                    int expectedIndexOfSegmentElementNumber = plateauElementNumberList.IndexOf(m_segmentElementNumber) + 1;
                    if (indexOfSegmentElementNumber < expectedIndexOfSegmentElementNumber)
                    {
                        logMessage = string.Format("Got data from plateau at index {0} during cycle index {1} in segment at index {2}. Last received data from same cycle of this segment is from plateau at index {3}.",
                        segmentElementNumber, cycleIndex, segmentNumber, m_segmentElementNumber);
                    }
                    else if (indexOfSegmentElementNumber == expectedIndexOfSegmentElementNumber)
                    {
                        return CurrentDataPacketStatus.IsNextExpected;
                    }
                    else
                    {
                        if (requestMissingData)
                        {
                            m_missingCount = RequestMissingDataForSameNonMeltSegment(m_segmentElementNumber, m_cycleIndex, segmentElementNumber, cycleIndex, segmentNumber);
                        }

                        return CurrentDataPacketStatus.MissingDataDetected;
                    }
                }
            }
            else
            {
                if (cycleIndex == m_cycleIndex + 1 && segmentElementNumber == plateauElementNumberList.First() && m_segmentElementNumber == plateauElementNumberList.Last())
                {
                    return CurrentDataPacketStatus.IsNextExpected;
                }
                else
                {
                    if (requestMissingData)
                    {
                        m_missingCount = RequestMissingDataForSameNonMeltSegment(m_segmentElementNumber, m_cycleIndex, segmentElementNumber, cycleIndex, segmentNumber);
                    }
                    
                    return CurrentDataPacketStatus.MissingDataDetected;
                }
            }

            Logger.LogToTemp(string.Format("IsNextExpectedPlateauDataOfSameSegment() - {0}", logMessage));
            return CurrentDataPacketStatus.IsInvalidOrReceivedPreviously;
        }

        /// <summary>
        /// Checks, in this order, that the previous segment was finished, that no collecting
        /// segment was skipped, and that the packet starts its own segment. Only the first gap
        /// found is requested. Once recovered, the held packet is replayed, checked again, and any
        /// further gap is found then.
        /// </summary>
        private CurrentDataPacketStatus IsNextExpectedDataFromDifferentSegment(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType, int cycleIndex, int rampStepIndex, bool requestMissingData)
        {
            if(IsDataMissingFromSegmentOfPreviousDataPacket(requestMissingData))
            {
                return CurrentDataPacketStatus.MissingDataDetected;
            }
            else if (IsSegmentMissingInBetween(m_segmentNumber, segmentNumber, requestMissingData))
            {
                return CurrentDataPacketStatus.MissingDataDetected;
            }
            else
            {
                return IsNextExpectedDataFromSegmentOfCurrentDataPacket(segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex, requestMissingData);
            }
        }

        /// <summary>
        /// The previous segment is finished when its last packet was the last plateau of the last
        /// cycle or, for a ramp, the last step. Otherwise everything from the point after it to the
        /// end of the segment is requested. Example: with 40 cycles and plateaus [2], a last packet
        /// at cycle 37, plateau 2 requests cycles 38 and 39.
        /// </summary>
        private bool IsDataMissingFromSegmentOfPreviousDataPacket(bool requestMissingData)
        {
            if (m_segmentElementType == SegmentElement.Plateau)
            {
                bool isLastPlateauOfSegment = m_segmentElementNumber == PlateausThatCollectData[m_segmentNumber].Last();
                bool isLastCycleOfSegment = m_cycleIndex == NumberOfCyclesRequested[m_segmentNumber] - 1;

                if (!isLastCycleOfSegment || !isLastPlateauOfSegment)
                {
                    if (requestMissingData)
                    {
                        List<int> plateauElementNumberList = PlateausThatCollectData[m_segmentNumber];

                        int firstMissingPlateauElementNumber;
                        int firstMissingCycleIndex;
                        if (isLastPlateauOfSegment)
                        {
                            firstMissingPlateauElementNumber = plateauElementNumberList.First();
                            firstMissingCycleIndex = m_cycleIndex + 1;
                        }
                        else
                        {
                            firstMissingPlateauElementNumber = plateauElementNumberList.SkipWhile(n => n <= m_segmentElementNumber).First();
                            firstMissingCycleIndex = m_cycleIndex;
                        }

                        m_missingCount = RequestMissingDataForNonMeltSegment(firstMissingCycleIndex, firstMissingPlateauElementNumber, NumberOfCyclesRequested[m_segmentNumber] - 1, plateauElementNumberList.Last(), m_segmentNumber);
                    }

                    return true;
                }
            }
            else if (m_segmentElementType == SegmentElement.Ramp)
            {
                int rampStepIndexOfLastCycle = CalculateRampStep(m_segmentNumber, -1);
                if (m_rampStepIndex != rampStepIndexOfLastCycle)
                {
                    if (requestMissingData)
                    {
                        m_missingCount = RequestMissingDataForMeltSegment(m_rampStepIndex + 1, rampStepIndexOfLastCycle, m_segmentElementNumber, m_segmentNumber);
                    }

                    return true; 
                }
            }

            return false;
        }

        /// <summary>
        /// If the current segment is not the one listed right after the previous one, the first
        /// listed segment above the previous one is requested in full: every plateau of every
        /// cycle, or ramp steps 0 to the last. Further skipped segments are found on later replays.
        /// A skipped segment that appears in neither the plateau map nor the ramp map is not
        /// reported.
        /// </summary>
        private bool IsSegmentMissingInBetween(int segmentNumberOfPreviousDataPacket, int segmentNumberOfCurrentDataPacket, bool requestMissingData)
        {
            int missingSegmentIndex;
            // Positions are compared rather than numbers, so segment numbers need not be
            // consecutive, only listed in run order.
            if (SegmentsThatCollectData.IndexOf(segmentNumberOfCurrentDataPacket) != SegmentsThatCollectData.IndexOf(segmentNumberOfPreviousDataPacket) + 1)
            {
                missingSegmentIndex = SegmentsThatCollectData.SkipWhile(n => n <= segmentNumberOfPreviousDataPacket).First();
                if (PlateausThatCollectData.ContainsKey(missingSegmentIndex))
                {
                    if (requestMissingData)
                    {
                        List<int> plateauElementNumberList = PlateausThatCollectData[missingSegmentIndex];
                        m_missingCount = RequestMissingDataForNonMeltSegment(0, plateauElementNumberList.First(), NumberOfCyclesRequested[missingSegmentIndex] - 1, plateauElementNumberList.Last(), missingSegmentIndex);
                    }

                    return true;
                }
                else if (RampsThatCollectData.ContainsKey(missingSegmentIndex))
                {
                    if (requestMissingData)
                    {
                        int rampElementNumber = RampsThatCollectData[missingSegmentIndex];
                        m_missingCount = RequestMissingDataForMeltSegment(0, CalculateRampStep(missingSegmentIndex, -1), rampElementNumber, missingSegmentIndex);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A new segment must begin at cycle 0 with its first plateau, or at ramp step 0. Otherwise
        /// everything from that start up to just before this packet is requested. Example with
        /// plateaus [1, 3]: (cycle 0, plateau 3) requests only (0, 1), while (cycle 2, plateau 1)
        /// requests cycles 0 and 1 in full, four points.
        /// </summary>
        private CurrentDataPacketStatus IsNextExpectedDataFromSegmentOfCurrentDataPacket(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType, int cycleIndex, int rampStepIndex, bool requestMissingData)
        {
            if (segmentElementType == SegmentElement.Plateau)
            {
                bool isFirstPlateauOfSegment = segmentElementNumber == PlateausThatCollectData[segmentNumber].First();
                bool isFirstCycleOfSegment = cycleIndex == 0;

                if (isFirstCycleOfSegment)
                {
                    if (isFirstPlateauOfSegment)
                    {
                        return CurrentDataPacketStatus.IsNextExpected;
                    }
                }

                if (requestMissingData)
                {
                    List<int> plateauElementNumberList = PlateausThatCollectData[segmentNumber];

                    int lastMissingPlateauElementNumber;
                    int lastMissingCycleIndex;
                    if (isFirstPlateauOfSegment)
                    {
                        lastMissingPlateauElementNumber = plateauElementNumberList.Last();
                        lastMissingCycleIndex = cycleIndex - 1;
                    }
                    else
                    {
                        lastMissingPlateauElementNumber = plateauElementNumberList.TakeWhile(n => n < segmentElementNumber).Last();
                        lastMissingCycleIndex = cycleIndex;
                    }

                    m_missingCount = RequestMissingDataForNonMeltSegment(0, plateauElementNumberList.First(), lastMissingCycleIndex, lastMissingPlateauElementNumber, segmentNumber);
                }

                return CurrentDataPacketStatus.MissingDataDetected;
            }            
            else if (segmentElementType == SegmentElement.Ramp)
            {
                if (rampStepIndex == 0)
                {
                    return CurrentDataPacketStatus.IsNextExpected;
                }
                else
                {
                    if (requestMissingData)
                    {
                        m_missingCount = RequestMissingDataForMeltSegment(0, rampStepIndex - 1, segmentElementNumber, segmentNumber);
                    }

                    return CurrentDataPacketStatus.MissingDataDetected;
                }
            }
            else
            {
                string previousDataPacket = string.Format("Previous: (segmentNumber:{0}, segmentElementNumber:{1}, segmentElementType:{2}, cycleIndex:{3}, rampStepIndex:{4})",
                    m_segmentNumber, m_segmentElementNumber, m_segmentElementType, m_cycleIndex, m_rampStepIndex);
                string currentDataPacket = string.Format("Current: (segmentNumber:{0}, segmentElementNumber:{1}, segmentElementType:{2}, cycleIndex:{3}, rampStepIndex:{4})",
                    segmentNumber, segmentElementNumber, segmentElementType, cycleIndex, rampStepIndex);

                Logger.LogToTemp(string.Format("IsNextExpectedDataFromSegmentOfCurrentDataPacket() - Unexpectedly got invalid or previously received data packet. {0} {1}", previousDataPacket, currentDataPacket));
            }

            return CurrentDataPacketStatus.IsInvalidOrReceivedPreviously;
        }

        /// <summary>
        /// Checks run in order, and the first failure is logged; an empty message means the point
        /// is valid. Rejected are: segment-typed packets, negative indexes, unlisted segments,
        /// missing or -1 cycle counts, and cycle indexes at or beyond the count. A ramp must be the
        /// segment's configured ramp, at cycle 0, with a step no later than the last. A plateau
        /// must be listed. With the configuration collections empty, as after ResetForMonitorRun,
        /// every packet is rejected.
        /// </summary>
        private bool IsDataCollectionPointFound(int segmentNumber, int segmentElementNumber, SegmentElement segmentElementType, int cycleIndex, int rampStepIndex)
        {
            string logMessage = string.Empty;
            if (segmentElementType == SegmentElement.Segment)
            {
                logMessage = "Got SegmentElement.Segment.";
            }
            else if (segmentNumber < 0 || segmentElementNumber < 0 || cycleIndex < 0 || rampStepIndex < 0)
            {
                logMessage = string.Format("Got at least one negative number - segmentNumber:{0}, segmentElementNumber:{1}, cycleIndex:{2}, rampStepIndex:{3}.",
                    segmentNumber, segmentElementNumber, cycleIndex, rampStepIndex);
            }
            else if (!SegmentsThatCollectData.Contains(segmentNumber))
            {
                logMessage = string.Format("Segment at index {0} does not collect data.", segmentNumber);
            }
            else if (!NumberOfCyclesRequested.ContainsKey(segmentNumber))
            {
                logMessage = string.Format("Segment at index {0} does not have number of cycles requested.", segmentNumber);
            }
            else if (NumberOfCyclesRequested[segmentNumber] == -1)
            {
                logMessage = string.Format("Segment at index {0} requests for -1 cycles.", segmentNumber);
            }
            else if (cycleIndex >= NumberOfCyclesRequested[segmentNumber])
            {
                logMessage = string.Format("Got invalid cycle index {0}. Segment at index {1} requested {2} cycles.", cycleIndex, segmentNumber, NumberOfCyclesRequested[segmentNumber]);
            }
            else if (segmentElementType == SegmentElement.Ramp)
            {
                if (!RampsThatCollectData.ContainsKey(segmentNumber))
                {
                    logMessage = string.Format("Segment at index {0} has no ramp that collects data.", segmentNumber);
                }
                else if (RampsThatCollectData[segmentNumber] != segmentElementNumber)
                {
                    logMessage = string.Format("Data collection not enabled at ramp at index {0} in segment at index {1}. Expected {2}.", segmentElementNumber, segmentNumber, RampsThatCollectData[segmentNumber]);
                }
                else if (cycleIndex != 0)
                {
                    logMessage = string.Format("Got invalid cycle index {0}. Only support one cycle if segment at index {1} is melt segment.", cycleIndex, segmentNumber);
                }
                else
                {
                    // The last valid step is computed from Item2 of the segment's range by passing
                    // -1 to CalculateRampStep.
                    int rampStepIndexLimit = CalculateRampStep(segmentNumber, -1);
                    if (rampStepIndex > rampStepIndexLimit)
                    {
                        logMessage = string.Format("Got invalid ramp step index {0}. Max ramp step index is {1} for segment at index {2}.", rampStepIndex, rampStepIndexLimit, segmentNumber);
                    }
                }
            }
            else if (segmentElementType == SegmentElement.Plateau)
            {
                if (!PlateausThatCollectData.ContainsKey(segmentNumber))
                {
                    logMessage = string.Format("Segment at index {0} has no plateau that collects data.", segmentNumber);
                }
                else if (!PlateausThatCollectData[segmentNumber].Contains(segmentElementNumber))
                {
                    logMessage = string.Format("Data collection not enabled at plateau at index {0} in segment at index {1}.", segmentElementNumber, segmentNumber);
                }
            }

            if (string.IsNullOrEmpty(logMessage))
            {
                return true;
            }

            Logger.LogToTemp(string.Format("IsDataCollectionPointFound() - {0}", logMessage));
            return false;
        }

        /// <summary>
        /// Requests steps from first to last inclusive, all at cycle 0, and returns how many there
        /// were; for example, 5 to 6 gives 2. When first is above last, nothing is requested.
        /// </summary>
        private int RequestMissingDataForMeltSegment(int firstMissingRampStepIndex, int lastMissingRampStepIndex, int rampElementNumber, int meltSegmentNumber)
        {
            for (int currentRampStepIndex = firstMissingRampStepIndex; currentRampStepIndex <= lastMissingRampStepIndex; ++currentRampStepIndex)
            {
                instrumentSocket.RequestMissingData(instrumentSocket.ActiveInstrumentConnection, meltSegmentNumber, rampElementNumber, SegmentElement.Ramp, 0, currentRampStepIndex);
            }

            return lastMissingRampStepIndex - firstMissingRampStepIndex + 1;
        }

        /// <summary>
        /// Converts a span given as (cycle, plateau element) pairs into list positions and requests
        /// every point in it, inclusive, one cycle at a time. The first cycle runs from its first
        /// missing plateau to the end, cycles in between are requested in full, and the last cycle
        /// runs up to its last missing plateau. Returns the total number of requests.
        /// </summary>
        private int RequestMissingDataForNonMeltSegment(int firstMissingCycleIndex, int firstMissingPlateauElementNumber, int lastMissingCycleIndex, int lastMissingPlateauElementNumber, int nonMeltSegmentNumber)
        {
            List<int> plateauElementNumberList = PlateausThatCollectData[nonMeltSegmentNumber];
            int firstMissingDataMarker = plateauElementNumberList.IndexOf(firstMissingPlateauElementNumber);
            int lastMissingDataMarker = plateauElementNumberList.IndexOf(lastMissingPlateauElementNumber);

            int missingCount = 0;

            // Within a single cycle this is one span; for example, plateaus [1, 3, 5] from 3 to 5
            // in cycle 2 give two requests.
            if (firstMissingCycleIndex == lastMissingCycleIndex)
            {
                missingCount += RequestMissingDataForCycleOfNonMeltSegment(firstMissingDataMarker, lastMissingDataMarker, plateauElementNumberList, lastMissingCycleIndex, nonMeltSegmentNumber);
            }
            else
            {
                int lastPlateauElementIndex = plateauElementNumberList.Count - 1;
                missingCount += RequestMissingDataForCycleOfNonMeltSegment(firstMissingDataMarker, lastPlateauElementIndex, plateauElementNumberList, firstMissingCycleIndex, nonMeltSegmentNumber);

                int missingCycleCountInBetween = lastMissingCycleIndex - firstMissingCycleIndex - 1;

                if (missingCycleCountInBetween > 0)
                {
                    for (int missingCycleIndex = firstMissingCycleIndex + 1; missingCycleIndex <= lastMissingCycleIndex - 1; ++missingCycleIndex)
                    {
                        missingCount += RequestMissingDataForCycleOfNonMeltSegment(0, lastPlateauElementIndex, plateauElementNumberList, missingCycleIndex, nonMeltSegmentNumber);
                    }
                }

                missingCount += RequestMissingDataForCycleOfNonMeltSegment(0, lastMissingDataMarker, plateauElementNumberList, lastMissingCycleIndex, nonMeltSegmentNumber);
            }

            return missingCount;
        }

        /// <summary>
        /// Requests list positions from first to last inclusive for one cycle, with ramp step 0,
        /// and returns how many there were.
        /// </summary>
        private int RequestMissingDataForCycleOfNonMeltSegment(int firstMissingDataMarker, int lastMissingDataMarker, List<int> segmentElementNumbers, int cycleIndex, int nonMeltSegmentNumber)
        {
            for (int currentMissingDataMarker = firstMissingDataMarker; currentMissingDataMarker <= lastMissingDataMarker; ++currentMissingDataMarker)
            {
                instrumentSocket.RequestMissingData(instrumentSocket.ActiveInstrumentConnection, nonMeltSegmentNumber, segmentElementNumbers[currentMissingDataMarker], SegmentElement.Plateau, cycleIndex, 0);
            }

            return lastMissingDataMarker - firstMissingDataMarker + 1;
        }

        /// <summary>
        /// Works out the span strictly between the previous and current packets. After a last
        /// plateau it wraps forward to the first plateau of the next cycle, and before a first
        /// plateau it wraps back to the last plateau of the previous cycle.
        /// </summary>
        private int RequestMissingDataForSameNonMeltSegment(int segmentElementNumberOfPreviousDataPacket, int cycleIndexOfPreviousDataPacket, int segmentElementNumberOfCurrentDataPacket, int cycleIndexOfCurrentDataPacket, int nonMeltSegmentNumber)
        {
            List<int> plateauElementNumberList = PlateausThatCollectData[nonMeltSegmentNumber];

            int firstMissingSegmentElementNumber;
            int firstMissingCycleIndex;
            if (segmentElementNumberOfPreviousDataPacket == plateauElementNumberList.Last())
            {
                firstMissingSegmentElementNumber = plateauElementNumberList.First();
                firstMissingCycleIndex = cycleIndexOfPreviousDataPacket + 1;
            }
            else
            {
                firstMissingSegmentElementNumber = plateauElementNumberList.SkipWhile(n => n <= segmentElementNumberOfPreviousDataPacket).First();
                firstMissingCycleIndex = cycleIndexOfPreviousDataPacket;
            }

            int lastMissingSegmentElementNumber;
            int lastMissingCycleIndex;
            if (segmentElementNumberOfCurrentDataPacket == plateauElementNumberList.First())
            {
                lastMissingSegmentElementNumber = plateauElementNumberList.Last();
                lastMissingCycleIndex = cycleIndexOfCurrentDataPacket - 1;
            }
            else
            {
                lastMissingSegmentElementNumber = plateauElementNumberList.TakeWhile(n => n < segmentElementNumberOfCurrentDataPacket).Last();
                lastMissingCycleIndex = cycleIndexOfCurrentDataPacket;
            }

            return RequestMissingDataForNonMeltSegment(firstMissingCycleIndex, firstMissingSegmentElementNumber, lastMissingCycleIndex, lastMissingSegmentElementNumber, nonMeltSegmentNumber);
        }

        /// <summary>
        /// Prepares for a new monitored run. It clears the collection-point configuration, waits
        /// again for a baseline packet, disarms the timer and sets the timeout; for example, 30
        /// seconds gives 30,000 ms. Stored data is left as it is, since ResetRunData clears it. The
        /// collections must be refilled before packets arrive, or every packet is rejected.
        /// </summary>
        public void ResetForMonitorRun(int requestMissingDataTimeoutInSeconds)
        {
            NumberOfCyclesRequested.Clear();
            RampTemperatureRange.Clear();
            PlateausThatCollectData.Clear();
            RampsThatCollectData.Clear();
            SegmentsThatCollectData.Clear();
            m_waitingForFirstDataPacket = true;
            StopRequestMissingDataTimeoutTimer();
            if (requestMissingDataTimeoutInSeconds <= 0)
            {
                m_requestMissingDataTimeoutInMilliseconds = DEFAULT_REQUEST_MISSING_DATA_TIMEOUT_IN_MILLISECONDS;
            }
            else
            {
                m_requestMissingDataTimeoutInMilliseconds = requestMissingDataTimeoutInSeconds * 1000;
            }
            m_requestMissingDataTimeoutFlag = false;
        }

        private void StopRequestMissingDataTimeoutTimer()
        {
            if (m_requestMissingDataTimeoutTimer != null)
            {
                m_requestMissingDataTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Each call replaces any pending due time, so the timeout counts from the latest call.
        /// </summary>
        private void StartRequestMissingDataTimeoutTimer()
        {
            if (m_requestMissingDataTimeoutTimer != null)
            {
                m_requestMissingDataTimeoutTimer.Change(m_requestMissingDataTimeoutInMilliseconds, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It only sets the flag, and only if requests are still
        /// outstanding when it fires.
        /// </summary>
        private void RequestMissingDataTimerCallback(object sender)
        {
            if (m_missingCount > 0)
            {
                m_requestMissingDataTimeoutFlag = true;
                // The timeout is raised by the next runtime status event rather than on this timer thread
            }
        }

        /// <summary>
        /// Chooses the storage key for a ramp reading in one optic path. With no ramp data yet, the
        /// key is 0. If the instrument's step already holds this cycle at exactly the same
        /// temperature, that step is reused, and the caller keeps the value already stored.
        /// Otherwise the reading is appended after the highest key. Example: with keys 0 to 2 and
        /// step 1 stored at 60.4, a reading of 60.5 for step 1 goes to key 3.
        /// </summary>
        private int GetRampStepIndex(IOpticPathData opticPathData, int instrumentRampStep, double temperature, int cycleIndex)
        {
            int curRampStep = 0;
            bool isDataForStepExist = false;

            if (opticPathData.RampMeltStepData.Count > 0)
            {
                if (opticPathData.RampMeltStepData.ContainsKey(instrumentRampStep) && opticPathData.RampMeltStepData[instrumentRampStep].FluorescentStepData.ContainsKey(cycleIndex))
                {
                    isDataForStepExist = (opticPathData.RampMeltStepData[instrumentRampStep].FluorescentStepData[cycleIndex].Temperature == temperature);
                }

                if (isDataForStepExist)
                {
                    return instrumentRampStep;
                }
                else
                {
                    curRampStep = opticPathData.RampMeltStepData.Keys.Max() + 1;
                    return curRampStep;
                }

            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Clears stored data for a new run and notifies listeners. The NaN bounds mark the range
        /// as unset, so the next stored value seeds it.
        /// </summary>
        public void ResetRunData()
        {
            MinFluorescenceValue = Double.NaN;
            MaxFluorescenceValue = Double.NaN;
            SegmentDataList.Clear();
            InstrumentDataClearNotification instrumentDataClearNotification = new InstrumentDataClearNotification();
            instrumentDataClearNotification.CurrentExperimenKey = ExperimentKey;
            OnClearInstrumentDataNotification(instrumentDataClearNotification);
        }

        /// <summary>
        /// Clears the store without resetting the fluorescence range and without raising any event.
        /// </summary>
        public void ClearSegmentDataList()
        {
            SegmentDataList.Clear();
        }

        private void SetMinMaxFluorescenceValue(double fluorescenceValue)
        {
            // NaN counts as unset for either bound.
            if (Double.IsNaN(MinFluorescenceValue) || MinFluorescenceValue > fluorescenceValue)
            {
                MinFluorescenceValue = fluorescenceValue;
            }
            else if (Double.IsNaN(MaxFluorescenceValue) || fluorescenceValue > MaxFluorescenceValue)
            {
                MaxFluorescenceValue = fluorescenceValue;
            }
        }

        /// <summary>
        /// Re-keys the well data of every segment element to a new plate layout and raises
        /// InstrumentDataStructureChanged once if any element changed. Nothing happens when the new
        /// size equals the last one applied. The boundary comes from
        /// Plate&lt;object&gt;.GetNewSelectedPlateBoundary, using the start indexes.
        /// </summary>
        public void ResetPlateRunInstrumentDataStructure(int currentWidth, int currentHeight, int newWidth, int newHeight, int startWidthIndex, int startHeightIndex)
        {
            int wellNumberRow = 0;
            int wellNumberColumn = 0;
            bool wellDataChanged = false;

            int currentWellCount = currentWidth * currentHeight;
            int numberOfWellsToSave = newWidth * newHeight;

            if (m_currentPlateProtocolHeight == newHeight && m_currentPlateProtocolWidth == newWidth)
            {
                return;
            }

            m_currentPlateProtocolWidth = newWidth;
            m_currentPlateProtocolHeight = newHeight;

            // Dictionaries are walked by position with ElementAt. Each element's well dictionary
            // is replaced rather than the outer collections being changed, so the outer counts
            // stay fixed during the walk.
            for (int segmentDataListIndex = 0; segmentDataListIndex < segmentDataList.Count; segmentDataListIndex++)
            {
                for (int currentSegmentElementIndex = 0; currentSegmentElementIndex < segmentDataList.ElementAt(segmentDataListIndex).Value.SegmentElementData.Count; currentSegmentElementIndex++)
                {
                    KeyValuePair<int, SegmentData> kvPair = segmentDataList.ElementAt(segmentDataListIndex);

                    SegmentElementData curSegmentElement = kvPair.Value.SegmentElementData.ElementAt(currentSegmentElementIndex).Value;

                    if (curSegmentElement.WellData.Count > 0)
                    {
                        int newWellNumber = 0;
                        Dictionary<int, WellData> tmpWellData = new Dictionary<int, WellData>();
                        ShallowPlateBoundary newPlateBoundary = Plate<object>.GetNewSelectedPlateBoundary(startWidthIndex, startHeightIndex, 12, 8);
                        // Shrinking case: old wells are scanned in order, and those whose column
                        // and row fall inside the boundary are numbered consecutively from 0. The
                        // counter advances even for wells without data, so positions inside the
                        // boundary are preserved.
                        if (numberOfWellsToSave < currentWellCount)
                        {

                            for (int i = 0; i < currentWellCount; i++)
                            {
                                wellNumberColumn = ElementGrid<object>.GetColumnIndex(i, currentWidth);
                                wellNumberRow = ElementGrid<object>.GetRowIndex(i, currentWidth);

                                if ((wellNumberColumn >= newPlateBoundary.StartColumnBoundIndex) && (wellNumberColumn <= newPlateBoundary.EndColumnBoundIndex)
                                    && (wellNumberRow >= newPlateBoundary.StartRowBoundIndex) && (wellNumberRow <= newPlateBoundary.EndRowBoundIndex))
                                {
                                    if (curSegmentElement.WellData.ContainsKey(i))
                                    {
                                        tmpWellData.Add(newWellNumber, curSegmentElement.WellData[i]);
                                    }

                                    newWellNumber++;
                                    
                                }
                            }
                        }
                        else
                        {
                            // Growing or equal case: old wells are walked in order while a column
                            // and row cursor moves across the boundary. The cursor wraps to the
                            // start column after the end column and stops advancing at the end
                            // row. Each old well with data takes row × newWidth + column as its
                            // new number.
                            wellNumberColumn = 0;
                            wellNumberRow = 0;
                            for (int i = 0; i < currentWellCount; i++)
                            {
                                newWellNumber = (wellNumberRow * newWidth) + wellNumberColumn;
                                if (curSegmentElement.WellData.ContainsKey(i))
                                {
                                    tmpWellData.Add(newWellNumber, curSegmentElement.WellData[i]);
                                }
                                //  still loop for the excess wells.... but check 
                                if (wellNumberColumn == newPlateBoundary.EndColumnBoundIndex)
                                {
                                    wellNumberColumn = newPlateBoundary.StartColumnBoundIndex;
                                    if (wellNumberRow != newPlateBoundary.EndRowBoundIndex)
                                    {
                                        wellNumberRow++;
                                    }
                                }
                                else
                                {
                                    wellNumberColumn++;
                                }


                            }

                        }

                        // The rebuilt dictionary replaces the element's wells; in the shrinking
                        // case, wells outside the boundary are not carried over.
                        curSegmentElement.SetWellData(tmpWellData);
                        wellDataChanged = true;
                    }
                }
            }

            if (wellDataChanged)
            {
                OnInstrumentDataStructureChanged(new InstrumentDataStructureChangedEventArgs());
            }
        }

        #region IDisposable implementation

        /// <summary>
        /// Detaches from the socket; removal matches a new delegate with the same method and
        /// target. It also disarms the timer and drops the reference to it, and clears the store
        /// and sets it to null. After that, HaveData is false and SegmentDataList returns null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (instrumentSocket != null)
                {
                    instrumentSocket.ExperimentDataChanged -= new EventHandler<FluorescentDataPacketEventArgs>(instrumentSocket_ExperimentDataChanged);
                    instrumentSocket.RunCompleteStatusChanged -= new EventHandler<RunCompleteEventArgs>(instrumentSocket_RunCompleteStatusChanged);
                    instrumentSocket.RuntimeStatusChanged -= new EventHandler<RuntimeStatusEventArgs>(instrumentSocket_RuntimeStatusChanged);
                }

                if (m_requestMissingDataTimeoutTimer != null)
                {
                    StopRequestMissingDataTimeoutTimer();
                    m_requestMissingDataTimeoutTimer = null;
                }

                if (segmentDataList != null)
                {
                    segmentDataList.Clear();
                    segmentDataList = null;
                }
            }
        }

        /// <summary>
        /// Each field is null-checked, and removing an absent handler has no effect, so calling
        /// this a second time changes nothing further.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns a new instance whose constructor attaches it to the socket and creates its own
        /// timer. The store, run times, zone lists and temperature collections are shared by
        /// reference with this instance. ExperimentKey, the fluorescence range and the
        /// collection-point configuration are not carried over, and SaveData takes the
        /// constructor's value.
        /// </summary>
        public object Clone()
        {
            PlateRunInstrumentData rd = new PlateRunInstrumentData
            {
                segmentDataList = this.segmentDataList, //this means new one gets a reference to the same data.
                ExperimentRunTime = this.ExperimentRunTime,
                ExperimentElapsedTime = this.ExperimentElapsedTime,                
                tempZone1 = this.tempZone1,
                tempZone2 = this.tempZone2,
                tempZone3 = this.tempZone3,
                tempZone4 = this.tempZone4,
                tempZone5 = this.tempZone5,
                tempZone6 = this.tempZone6,

                leftTemp1 = this.leftTemp1,
                leftAverage1 = this.leftAverage1
            };

            return rd;
        }

        #endregion
    }
}
