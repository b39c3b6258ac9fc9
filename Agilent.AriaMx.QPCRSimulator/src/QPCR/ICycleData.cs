/*
 * One reading that pairs a temperature with an unsigned 16-bit fluorescence value.
 */
using Agilent.AriaMx.QPCRSimulator.Communication;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    interface ICycleData
    {
        double Temperature { get; set; }

        ushort FluorescentValue { get; set; }
    }
}
