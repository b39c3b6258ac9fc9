/*
 * Exposes get-only values that place a run in a thermal profile (segment, cycle, element type and
 * element number) alongside left, right and average temperatures and elapsed time.
 */
namespace Agilent.AriaMx.Communication
{
    using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

    /// <summary>
    /// Thermal Cycling Status on instrument.
    /// </summary>
    public interface IThermalCyclingStatus
    {
        int SegmentNumber { get;}

        int CycleNumber { get;}

        double RightTemperature { get;}

        double LeftTemperature { get;}

        int ElapsedTime { get;}
        SegmentElement SegmentElementType { get;}

        int SegmentElementNumber { get;}

        double AverageTemperature { get;}
    }

}
