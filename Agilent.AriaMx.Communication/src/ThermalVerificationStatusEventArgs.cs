/*
 * Event data for thermal verification: per-zone target temperature, measured temperature and
 * thermal control value, plus the same three for the tube cover. Every call forwards to the
 * wrapped IThermalVerificationStatus, so nothing is copied when the event data is created.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class ThermalVerificationStatusEventArgs : EventArgs {
        private IThermalVerificationStatus _thermalverificationstatusEventArgs;

        public ThermalVerificationStatusEventArgs(IThermalVerificationStatus thermalstatus) {
            _thermalverificationstatusEventArgs = thermalstatus;
        }

        /// <summary>
        /// nZone is passed through unchanged with no range check in this class; targets come back
        /// as int while measured temperatures are float.
        /// </summary>
        public int GetTargetTemp(int nZone)
        {
            return _thermalverificationstatusEventArgs.GetTargetTemp(nZone);
        }

        public float GetTemp(int nZone)
        {
            return _thermalverificationstatusEventArgs.GetTemp(nZone);
        }

        public int GetThermalControl(int nZone)
        {
            return _thermalverificationstatusEventArgs.GetThermalControl(nZone);
        }

        public int TubeCoverTargetTemp {
            get {
                return _thermalverificationstatusEventArgs.TubeCoverTargetTemp;
            }
        }

        public float TubeCoverTemp {
            get {
                return _thermalverificationstatusEventArgs.TubeCoverTemp;
            }
        }

        public int TubeCoverThermalControl {
            get {
                return _thermalverificationstatusEventArgs.TubeCoverThermalControl;
            }
        }
    }
}
