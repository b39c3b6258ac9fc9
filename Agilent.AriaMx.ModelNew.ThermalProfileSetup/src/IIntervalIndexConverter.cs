/*
 * Maps between an absolute interval index and segment-relative indices, and reports the total
 * interval count.
 */
namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    public interface IIntervalIndexConverter
    {
        int GetAbsoluteIntervalIndex(int segmentNumber, int relativeIntervalNumber);
        int GetSegmentIndex(int absoluteIntervalIndex);
        int GetIntervalIndex(int absoluteIntervalIndex);
        int TotalIntervalCount { get; }
    }

}
