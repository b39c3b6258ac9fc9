/*
 * Nested containers that MockOptics fills from a fluorescence file and reads back by index. The
 * chain runs from FluorescenceMockData by segment to SegmentData by plateau, PlateauData by well
 * and WellData by dye path. OpticPathData then holds separate plateau and ramp maps by step,
 * StepData maps by cycle, and CycleData holds the temperature and fluorescence reading. Each
 * container creates its dictionary in its constructor and exposes it without a setter, so callers
 * can add and remove entries but cannot replace or null the map.
 */
using System.Collections.Generic;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    class CycleData : ICycleData
    {
        private double temperature;
        /// <summary>
        /// Unsigned 16-bit, so readings are limited to 0 through 65535; MockOptics converts file
        /// values with Convert.ToUInt16, which throws for values outside that range.
        /// </summary>
        private ushort fluorescence;

        public double Temperature
        {
            get { return temperature;  }
            set { temperature = value; }
        }
        public ushort FluorescentValue
        {
            get { return fluorescence; }
            set { fluorescence = value; }
        }
    }

    class FluorescenceMockData : IFluorescenceData
    {
        private Dictionary<int, SegmentData> _SegmentDataList;

        public FluorescenceMockData()
        {
            _SegmentDataList = new Dictionary<int, SegmentData>();
        }
        public IDictionary<int, SegmentData> SegmentDataList { get { return _SegmentDataList; } }

    }

    class OpticPathData : IOpticPathData
    {
        /// <summary>
        /// Plateau and ramp readings for one well and path are kept apart, each keyed first by step
        /// index and then by cycle.
        /// </summary>
        private Dictionary<int, StepData> _PlateauCycleDataList;
        private Dictionary<int, StepData> _RampCycleDataList;

        public OpticPathData()
        {
            _PlateauCycleDataList = new Dictionary<int, StepData>();
            _RampCycleDataList = new Dictionary<int, StepData>();
        }
        public IDictionary<int, StepData> PlateauCycleDataList { get { return _PlateauCycleDataList; } }
        public IDictionary<int, StepData> RampCycleDataList { get { return _RampCycleDataList; } }
    }

    class PlateauData : IPlateauData
    {
        private Dictionary<int, WellData> _wellDataList;
        /// <summary>
        /// Set false in the constructor with no setter here, so IsRamp always reads false; ramp
        /// readings are told apart by OpticPathData.RampCycleDataList instead.
        /// </summary>
        private bool _bIsRamp;

        public PlateauData()
        {
            _wellDataList = new Dictionary<int, WellData>();
            _bIsRamp = false;
        }

        public IDictionary<int, WellData> WellDataList { get { return _wellDataList; } }
        public bool IsRamp { get { return _bIsRamp; } }
    }

    class SegmentData : ISegmentData
    {
        private Dictionary<int, PlateauData> _plateauDataList;

        public SegmentData()
        {
            _plateauDataList = new Dictionary<int, PlateauData>();
        }

        public IDictionary<int, PlateauData> PlateauDataList { get { return _plateauDataList; } }
    }

    class StepData : IStepData
    {
        private IDictionary<int, CycleData> _FluorescentStepData;

        public StepData()
        {
            _FluorescentStepData = new Dictionary<int, CycleData>();
        }
        public IDictionary<int, CycleData> FluorescentStepData { get { return _FluorescentStepData; } }
    }

    class WellData : IWellData
    {
        private Dictionary<int, OpticPathData> _DyeDataList;

        public WellData()
        {
            _DyeDataList = new Dictionary<int, OpticPathData>();
        }

        public IDictionary<int, OpticPathData> DyeDataList { get { return _DyeDataList; } }
    }
}
