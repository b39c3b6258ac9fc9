/*
 * Gives target temperature, temperature and control value for each zone by index, and the same
 * three values for the tube cover.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IThermalVerificationStatus
    {
        int GetTargetTemp(int nZone);
        float GetTemp(int nZone);
        int GetThermalControl(int nZone);
        int TubeCoverTargetTemp { get;}

        float TubeCoverTemp { get;}

        int TubeCoverThermalControl { get;}
    }

}
