using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// One fluorescence reading of the instrument data export: where it was read (segment, ramp or
    /// plateau, well, dye, step) and what was read (cycle, fluorescence, temperature).
    /// </summary>
    public class ExportElement
    {
        /// <summary>
        /// Gets or sets the segment number (1-based).
        /// </summary>
        public int SegmentNumber { get; set; }

        /// <summary>
        /// Gets or sets the ramp or plateau number within the segment (1-based).
        /// </summary>
        public int SegmentElementNumber { get; set; }

        /// <summary>
        /// Gets or sets whether the reading was taken on a ramp or a plateau.
        /// </summary>
        public SegmentElement SegmentElementType { get; set; }

        /// <summary>
        /// Gets or sets the well number (1-based).
        /// </summary>
        public int WellIndex { get; set; }

        /// <summary>
        /// Gets or sets the dye (optical path) number (1-based).
        /// </summary>
        public int DyeIndex { get; set; }

        /// <summary>
        /// Gets or sets the step index.
        /// </summary>
        public int StepIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the dye assigned to the well.
        /// </summary>
        public string DyeName { get; set; }

        /// <summary>
        /// Gets or sets the cycle number (1-based).
        /// </summary>
        public int CycleNumber { get; set; }

        /// <summary>
        /// Gets or sets the fluorescence value.
        /// </summary>
        public int FluroscenceValue { get; set; }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        public double Temperature { get; set; }
    }
}
