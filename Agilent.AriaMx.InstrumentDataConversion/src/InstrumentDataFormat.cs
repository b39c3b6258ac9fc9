using System.Linq;

namespace Agilent.AriaMx.InstrumentDataConversion
{
    /// <summary>
    /// Enumeration for which instrument data format to convert to/from
    /// </summary>
    public enum InstrumentDataFormat
    {
        /// <summary>
        /// Data format optimized for .Net
        /// </summary>
        PC,
        /// <summary>
        /// Data format from instrument, must conform to provided Schema
        /// </summary>
        Instrument
    }
}
