namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    /// <summary>
    /// The interface for a ramp, the interval that moves the temperature from the previous
    /// plateau to the next one. Its collection type, parent segment and disposal come from the
    /// interval interface.
    /// </summary>
    public interface IThermalProfileProtocolRamp : IThermalProfileProtocolInterval
    {
    }
}
