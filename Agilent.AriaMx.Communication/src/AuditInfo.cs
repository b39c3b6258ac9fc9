/*
 * Mutable bag of audit strings about an experiment and the instrument it ran on. Every property
 * has a public setter, so callers fill it field by field.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Communication;

namespace Agilent.AriaMx.Communication
{
    public class AuditInfo
    {
        /// <summary>
        /// Start and end times are plain strings, so their format is whatever the setter supplies;
        /// no parsing or range check happens here.
        /// </summary>
        public string ExpStartTime { get; set; }
        public string ExpEndTime { get; set; }
        public string ExpPrimedBy { get; set; }
        public string ExpStopBy { get; set; }
        public string ExpStatus { get; set; }
        public string InstrumentSerialNo { get; set; }
        public string InstrumentIPAddress { get; set; }
        public string ExpSavedBy { get; set; }
        public string FWVersion { get; set; }
        public string ThermalBlockSerialNo { get; set; }
        public string InstrumentName { get; set; }


    }
}
