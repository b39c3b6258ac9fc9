/*
 * Declares two direction values, Left and Right, as a plain enum.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    public enum AddSegmentDirection
    {
        Left,
        Right
    }
}
