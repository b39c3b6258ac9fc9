/*
 * Start and end temperatures of a ramp, plus a DeltaT value.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    internal struct RampBoundryType
    {
        public double StartTemp;
        public double EndTemp;
        public double DeltaT;
    }
}
