/*
 * Maps a protocol type to a display name for the experiment type by joining localized resource
 * strings with single spaces. The same namespace also holds three internal structs for plateaus,
 * ramp boundaries and segments, which only hold data and have no behaviour here. The mapping
 * method is static and keeps no state, so calls may come in any order.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;


namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Plateau settings as plain auto-properties: separate left and right set temperatures, a hold
    /// time, flags for data acquisition and melt ramp, and time and temperature step sizes.
    /// </summary>
    internal struct PlateauType
    {
        public bool Assigned { get; set; }
        public double LeftSetTemp { get; set; }
        public double RightSetTemp { get; set; }
        public double HoldTime { get; set; }
        public bool DaqFlag { get; set; }
        public bool MeltRamp { get; set; }
        public int TimeStep { get; set; }
        public double TemperatureStep { get; set; }
    }
    internal struct RampBoundryType
    {
        public double StartTemp { get; set; }
        public double EndTemp { get; set; }
        public double DeltaT { get; set; }
    }

    /// <summary>
    /// NumPlateaus is stored separately from the PlateauTypes array, and that array is null in a
    /// default instance until it is assigned.
    /// </summary>
    internal struct SegmentTypes
    {
        public bool Assigned { get; set; }
        public int Cycles { get; set; }
        public int NumPlateaus { get; set; }
        public PlateauType[] PlateauTypes { get; set; }
        public double MeltResolution { get; set; }
        public double MeltSoakTime { get; set; }
    }
    public static class ExperimentInfoUtil
    {
        /// <summary>
        /// Gets experiment type string from given procol type.
        /// </summary>
        /// <param name="protocol">The given protol type</param>
        /// <returns>A string indicatimg experiment type</returns>
        public static string GetExperimentType(ProtocolType protocol)
        {
            // Stays empty for any protocol type not listed below, so callers get an empty string
            // rather than an exception.
            string expType = string.Empty;
            switch (protocol)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                    // Joins three localized parts with single spaces, in the order
                    // QuantitativePCR, DNABindingDye, IncludingMelt.
                    expType = string.Format("{0} {1} {2}", LocalizationManager.GetLocalizedString("QuantitativePCR"), LocalizationManager.GetLocalizedString("DNABindingDye"), LocalizationManager.GetLocalizedString("IncludingMelt"));
                    break;
                case ProtocolType.QPCRFluorescentProbe:
                    expType = string.Format("{0} {1}", LocalizationManager.GetLocalizedString("QuantitativePCR"), LocalizationManager.GetLocalizedString("FluorescenceProbe"));
                    break;
                case ProtocolType.ComparativeQuantitation:
                    // The only case that returns a single resource string unchanged.
                    expType = LocalizationManager.GetLocalizedString("ComparativeQuantitation");
                    break;
                case ProtocolType.AlleleDiscrimination:
                    expType = string.Format("{0} {1}", LocalizationManager.GetLocalizedString("AlleleDiscrimination"), LocalizationManager.GetLocalizedString("RealTimeWithHRM"));
                    break;
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                    expType = string.Format("{0} {1}", LocalizationManager.GetLocalizedString("AlleleDiscrimination"), LocalizationManager.GetLocalizedString("FluorescenceProbe"));
                    break;
            }
            return expType;
        }
    }
}
