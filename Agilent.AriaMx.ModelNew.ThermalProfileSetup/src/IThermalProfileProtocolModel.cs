using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    /// <summary>
    /// The kinds of elements within a segment.
    /// </summary>
    public enum SegmentElement
    {
        Ramp,
        Plateau,
        Segment,
        Unknown,
        PlateauOnly,
        RampOnly,
        Both,
        MAIN_READ,
        SegmentType
    }

    /// <summary>
    /// IThermalProfileModel for the ThermalProfile class. Represents the data for
    /// the ThermalProfile screen in the UI.
    /// </summary>
    public interface IThermalProfileProtocolModel : ISegmentList<IThermalProfileProtocolSegment>, System.IDisposable
    {
        #region -- Properties --
        /// <summary>
        /// Specifies if the thermal profile is fast ramping.
        /// </summary>
        bool IsFastRamping { get; set; }

        /// <summary>
        /// Maps absolute interval indices across the whole profile to segment and local positions.
        /// </summary>
        IIntervalIndexConverter IntervalIndexConverter { get; }
        /// <summary>
        /// The count across all segments; validation limits it to 300.
        /// </summary>
        int TotalIntervalCount { get; }

        /// <summary>
        /// Unique ID for tracking a ThermalProfile Setup on an experiment.
        /// If ThermalProfileSetup is changed midway through an experimisnt
        /// a new autogenrated ID must be created
        /// </summary>
        string ThermalProfileSetupID { get; }
        /// <summary>
        /// This is to identify that ThermalProfileSetup is created by ProtocolSetupImporter
        /// or through ThermalProfileUI or through Default.
        /// True => Creation is from ProtocolSetupImporter
        /// False => Creation is from ThermalProfileUI or through Default.
        /// Null => Can not be identified.
        /// </summary>
        bool? IsPreReadSetup { get; set; }

        #endregion

        #region -- Methods --

        /// <summary>
        /// Retrieves the segment element at the specified index.
        /// </summary>
        /// <param name="index">The index of the the requested element.</param>
        /// <returns>The element at the given index.</returns>
        new IThermalProfileProtocolSegment GetSegment(int index);



        /// <summary>
        /// Returns an IntegerVector of all of the absolute interval indices that correspond to on data collecting plateaus.
        /// </summary>
        /// <returns>An IntegerVector of all of the absolute interval indices that correspond to on data collecting plateaus.</returns>
        /// <remarks>If no data-collecting plateaus are found, the vector will have a length of zero, NOT null.</remarks>
        IntegerVector GetDataCollectionIntervals();

        /// <summary>
        /// Gets the ThermalProfile's segments and plateaus in a column format
        /// </summary>
        /// <returns></returns>
        string ToStringColumnar();

        /// <summary>
        /// Should retrieve the amplification segment and amplification segment element IDs for the
        /// element closest to the beginning of the core amplification segments (always non inclusivie
        /// of the beginning and ending ramps). This can be used to drive run store events which are used
        /// to create data markers that indicate the last point of a ramp.
        /// </summary>
        /// <param name="segmentID">segment ID</param>
        /// <param name="segmentElementID">segment element ID</param>
        void GetDefaultAmplificationSegmentElement(out int segmentID, out int segmentElementID);

        /// <summary>
        /// Should retrieve the melt segment and melt segment element IDs for the
        /// element closest to the beginning of the core melt segments (always non inclusivie
        /// of the beginning and ending ramps). This can be used to drive run store events which are used
        /// to create data markers that indicate the last point of a ramp.
        /// </summary>
        /// <param name="segmentID">segment ID</param>
        /// <param name="segmentElementID">segment element ID</param>
        void GetDefaultMeltSegmentElement(out int segmentID, out int segmentElementID);

        /// <summary>
        /// The flag says whether the given ramp, plateau or segment position carries a data marker.
        /// </summary>
        bool HasDataMarker(int segmentNumber, int segmentElementNumber, SegmentElement elementType);
        #endregion
    }
}
