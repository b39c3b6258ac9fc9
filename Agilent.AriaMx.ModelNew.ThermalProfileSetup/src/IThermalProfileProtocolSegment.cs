using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    /// <summary>
    /// The different types of segments supported by the thermal cycler module.
    /// </summary>
    public enum SegmentType
    {
        /// <summary>
        /// Melt is the only type whose collection counts are computed per temperature step rather
        /// than per cycle.
        /// </summary>
        HotStart,
        Amplification,
        Melt,
        RT,
        UDG,
        Gradient,
        TemperatureExchange,
        IntermittentRamp,
        OneStepRT,
        TwoStepRT,
        Dissociation,
        Plateau,
        Holding,
        Normal,
        PreAmplification
    }

    /// <summary>
    /// The interface for a segment in the thermal profile. User-defined
    /// segments and the HRM segment both implement this interface.
    /// </summary>
    public interface IThermalProfileProtocolSegment : IElementCollection<IThermalProfileProtocolInterval>, System.IDisposable
    {
        #region -- Properties --
        string Name { get; set; }

        /// <summary>
        /// The segment type.
        /// </summary>
        SegmentType SegmentType { get; set; }

        /// <summary>
        /// The number of times to repeat this segment. Called Cycle in the UI.
        /// </summary>
        int NumberOfCyclesRequested { get; set; }

        /// <summary>
        /// The number of intervals or subsegments that this segment has.
        /// </summary>
        int IntervalCount { get; }

        /// <summary>
        /// Direct reference to the underlying interval list.
        /// This should only be used by classes which need to
        /// manipulate the interval list directly, typically
        /// the IThermalProfileBuilder. Use IndexInto instead for 
        /// a read-only indexer.
        /// </summary>
        IntervalList<IThermalProfileProtocolInterval> IntervalList { get; }

        /// <summary>
        /// The data acquisition period
        /// </summary>
        double Resolution { get; set; }

        /// <summary>
        /// The amount of time in seconds to wait at the end of this segment.
        /// </summary>
        int SoakTime { get; set; }

        /// <summary>
        /// Specifies if this segment is the fast_ramping_hrm segment. Note that only
        /// segments which are Melt SegmentTypes can return true for this property.
        /// </summary>
        bool IsHRMMeltSegment { get; }

        #endregion

        #region -- Methods --
        /// <summary>
        /// These methods keep the ramp/plateau pairing; go through them rather than editing
        /// IntervalList directly, or the even interval count can break.
        /// </summary>
        void AddPlateauAndRamp(IThermalProfileProtocolPlateau plateau);
        void RemovePlateauAndRamp(IThermalProfileProtocolPlateau plateau, IThermalProfileProtocolRamp ramp);
        void InsertPlateauAndRamp(int index, IThermalProfileProtocolPlateau plateau);
        #endregion
    }
}
