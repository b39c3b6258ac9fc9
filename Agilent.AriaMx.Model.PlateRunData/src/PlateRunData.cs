/*
 * Holds plate-run fluorescence readings as nested dictionaries: a segment maps keys to
 * SegmentElementData, an element maps keys to WellData, and a well maps keys to OpticPathData.
 * Each optic path holds StepData, and each StepData maps keys to FluorescentData readings. Each
 * data class creates its dictionary empty in its constructor and serializes it as a private
 * DataContract member. IPlateRunInstrumentData describes the run-level store, with integer-keyed
 * lookups, change events and reset operations. Two enums classify incoming packets and collection
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.Model.PlateRunData
{
    /// <summary>
    /// Run-level contract that is both disposable and cloneable, so callers that copy or release
    /// the store go through these two interfaces as well as the members below.
    /// </summary>
    public interface IPlateRunInstrumentData : IDisposable, ICloneable
    {
        IDictionary<int, SegmentData> SegmentDataList { get; }
        IDictionary<int, int> NumberOfCyclesRequested { get; }
        IDictionary<int, List<int>> PlateausThatCollectData { get; }
        IDictionary<int, int> RampsThatCollectData { get; }
        List<int> SegmentsThatCollectData { get; }
        void ResetForMonitorRun(int requestMissingDataTimeoutInSeconds);
        IDictionary<int, Tuple<double, double, double>> RampTemperatureRange { get; }
        List<int> TempZone1 { get; }
        List<int> TempZone2 { get; }
        List<int> TempZone3 { get; }
        List<int> TempZone4 { get; }
        List<int> TempZone5 { get; }
        List<int> TempZone6 { get; }
        double[] LeftTemp1 { get; }
        event EventHandler<InstrumentDataEventArgs> InstrumentDataChanged;
        event EventHandler<InstrumentDataClearNotification> InstrumentDataClearNotification;
        event EventHandler<InstrumentDataStructureChangedEventArgs> InstrumentDataStructureChanged;
        bool HaveData { get; }
        bool SaveData { get; set; }
        DateTime ExperimentRunTime { get; set; }
        int ExperimentElapsedTime { get; set; }
        void ResetRunData();
        string ExperimentKey { get; set; }
        double MinFluorescenceValue { get; set; }
        double MaxFluorescenceValue { get; set; }
        void ResetPlateRunInstrumentDataStructure(int currentWidth, int currentHeight, int newWidth, int newHeight, int startWidthIndex, int startHeightIndex);
        void ClearSegmentDataList();
    }
    [DataContract(Name = "SegmentData")]
    public class SegmentData : ISegmentData
    {
        /// <summary>
        /// The private dictionary is the serialized member, and the getter hands out this same
        /// instance, so edits made through SegmentElementData are serialized too.
        /// </summary>
        [DataMember]
        private Dictionary<int, SegmentElementData> segmentElementData;

        public SegmentData()
        {
            segmentElementData = new Dictionary<int, SegmentElementData>();
        }
        public IDictionary<int, SegmentElementData> SegmentElementData { get { return segmentElementData; } }
    }
    [DataContract(Name = "SegmentElementData")]
    public class SegmentElementData : ISegmentElementData
    {
        [DataMember]
        private Dictionary<int, WellData> wellData;
        public SegmentElementData()
        {
            wellData = new Dictionary<int, WellData>();
        }
        public int LastCycleNumber { get { return GetLastCycleNumber(); } }

        /// <summary>
        /// Walks wells, then optic paths, then plateau steps in dictionary enumeration order, and
        /// returns the Count of the first non-null FluorescentStepData it meets. Only that one step
        /// counts: if it holds 40 entries the result is 40, whatever the other wells hold. An empty
        /// but non-null dictionary met first still stops the search and gives 0. The result is also
        /// 0 when wellData is null or empty, or when no step has a dictionary.
        /// </summary>
        private int GetLastCycleNumber()
        {
            int cycleNumber = 0;
            bool foundIt = false;

            if (wellData != null && wellData.Count > 0)
            {
                foreach (WellData wellData in this.wellData.Values)
                {
                    foreach (OpticPathData PathData in wellData.PathData.Values)
                    {
                        foreach (StepData Data in PathData.PlateauStepData.Values)
                        {
                            if (Data.FluorescentStepData != null)
                            {
                                cycleNumber = Data.FluorescentStepData.Count;
                                foundIt = true;
                            }
                            // Breaks out of the innermost loop once a step is found; the checks
                            // below then stop the outer loops in turn.
                            if (foundIt)
                            {
                                break;
                            }
                        }
                        if (foundIt)
                        {
                            break;
                        }

                    }
                    if (foundIt)
                    {
                        break;
                    }
                }

            }
            return cycleNumber;
        }

        public IDictionary<int, WellData> WellData { get { return wellData; } }
        /// <summary>
        /// Stores the caller's dictionary by reference, so later changes the caller makes show up
        /// here. Null is accepted, and LastCycleNumber then returns 0.
        /// </summary>
        public void SetWellData(Dictionary<int, WellData> wellData)
        {
            this.wellData = wellData;
        }
    }
    [DataContract(Name = "WellData")]
    public class WellData : IWellData
    {
        [DataMember]
        private Dictionary<int, OpticPathData> pathData;
        public WellData()
        {
            pathData = new Dictionary<Int32, OpticPathData>();
        }
        public IDictionary<int, OpticPathData> PathData { get { return pathData; } }
        /// <summary>
        /// Index assignment adds the entry when the key is new and overwrites it when the key
        /// already exists, so no duplicate-key exception occurs.
        /// </summary>
        public void SetPathDataByIndex(Int32 index, OpticPathData data)
        {
            pathData[index] = data;
        }
    }
    public interface IWellData
    {
        IDictionary<int, OpticPathData> PathData { get; }
        void SetPathDataByIndex(Int32 index, OpticPathData data);
    }
    public interface ISegmentElementData
    {
        IDictionary<int, WellData> WellData { get; }
        int LastCycleNumber { get; }
        void SetWellData(Dictionary<int, WellData> wellData);

    }
    public interface ISegmentData
    {
        IDictionary<int, SegmentElementData> SegmentElementData { get; }

    }
    [DataContract(Name = "StepData")]
    public class StepData : IStepData
    {
        [DataMember]
        private Dictionary<int, FluorescentData> fluorescentStepData;

        public StepData()
        {
            fluorescentStepData = new Dictionary<int, FluorescentData>();
        }
        public IDictionary<int, FluorescentData> FluorescentStepData { get { return fluorescentStepData; } }
    }
    public interface IStepData
    {
        IDictionary<int, FluorescentData> FluorescentStepData { get; }

    }
    public interface IOpticPathData
    {
        IDictionary<int, StepData> PlateauStepData { get; }
        IDictionary<int, StepData> RampMeltStepData { get; }
        IDoubleVector GetPlateauCycleValues();
        IDoubleVector GetRampCycleValues();
    }
    public interface IFluorescentData
    {
        double Temperature { get; set; }
        ushort FluorescentValue { get; set; }

    }    
    /// <summary>
    /// Members have no explicit values, so they are numbered 0 to 2 in declaration order;
    /// reordering them changes any stored or compared numeric value.
    /// </summary>
    public enum CurrentDataPacketStatus
    {
        IsInvalidOrReceivedPreviously,
        MissingDataDetected,
        IsNextExpected
    }
    /// <summary>
    /// Numbered 0 to 5 implicitly in declaration order, so new members belong at the end to keep
    /// existing values.
    /// </summary>
    public enum InstrumentDataCollectionProgress
    {
        NotStarted,
        InProgress,
        Completed,
        DataStructureChanged,
        MeltCollectionComplete,
        MeltCollectionUpdate
    }
}
