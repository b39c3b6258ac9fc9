/*
 * Holds one thermal verification reading: per-zone target temperature, measured temperature and
 * thermal control value, plus the same three values for the tube cover. The arrays are stored by
 * reference as passed in, so later changes by the caller show through.
 */
namespace Agilent.AriaMx.Communication
{
    public class ThermalVerificationStatus : IThermalVerificationStatus
    {
        private int[] _targetTemp;
        private float[] _temp;
        private int[] _thermalcontrol;

        private int _tubeCoverTargetTemp;
        private float _tubeCoverTemp;
        private int _tubeCoverThermalControl;

        public ThermalVerificationStatus(int[] targetTemp, float[] temp, int[] thermalcontrol,
            int tubeCoverTargetTemp, float tubeCoverTemp, int tubeCoverThermalControl)
        {
            _targetTemp = targetTemp;
            _temp = temp;
            _thermalcontrol = thermalcontrol;

            _tubeCoverTargetTemp = tubeCoverTargetTemp;
            _tubeCoverTemp = tubeCoverTemp;
            _tubeCoverThermalControl = tubeCoverThermalControl;
        }

        /// <summary>
        /// Each zone getter indexes its array directly, so nZone must be a valid zero-based index
        /// for that array or IndexOutOfRangeException is thrown. The three arrays are not checked
        /// to have the same length.
        /// </summary>
        public int GetTargetTemp(int nZone)
        {
            return _targetTemp[nZone];
        }

        public float GetTemp(int nZone)
        {
            return _temp[nZone];
        }

        public int GetThermalControl(int nZone)
        {
            return _thermalcontrol[nZone];
        }


        public int TubeCoverTargetTemp
        {
            get { return _tubeCoverTargetTemp; }
        }

        public float TubeCoverTemp
        {
            get { return _tubeCoverTemp; }
        }

        public int TubeCoverThermalControl
        {
            get { return _tubeCoverThermalControl; }
        }
    }
}
