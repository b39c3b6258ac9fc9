/*
 * Carries an instrument error report as read-only values, built in one of two shapes: either an
 * error type with an InstrumentError code, or four separate fault flags. Nothing links the two
 * shapes, and each constructor fills only its own fields.
 */
namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Put all the equipment error information 
    /// </summary>
    public class EquipmentErrorStatus : IEquipmentErrorStatus
    {
        #region private member variables
        
        /// <summary>
        /// Fields are assigned only in the constructors, so each object's values stay fixed once it
        /// is built.
        /// </summary>
        private int m_errorType;
        private InstrumentError m_errorCode;
        private bool bInstrumentInitFault;
        private bool bThermalCoolingFanFault;
        private bool bTemperatureAlarmDetected;
        private bool bTemperatureSensingCircuitFault;

        #endregion

        #region public properties

        /// <summary>
        /// Leaves m_errorType at 0 and m_errorCode at the enum's zero value, so ErrorType and
        /// ErrorCode read those defaults for objects built here.
        /// </summary>
        public EquipmentErrorStatus(
            bool instrumentInitFault,
            bool thermalCoolingFanFault,
            bool temperatureAlarmDetected,
            bool temperatureSensingCircuitFault
            )
        {
            bInstrumentInitFault = instrumentInitFault;
            bThermalCoolingFanFault = thermalCoolingFanFault;
            bTemperatureAlarmDetected = temperatureAlarmDetected;
            bTemperatureSensingCircuitFault = temperatureSensingCircuitFault;
        }


        /// <summary>
        /// constructor
        /// </summary>
        public EquipmentErrorStatus(
            int errorType,
            InstrumentError errorCode
            )
        {
            // Leaves all four fault flags false, so an object built this way reports no fault
            // through those properties whatever errorCode holds.
            m_errorType = errorType;
            m_errorCode = errorCode;
        }

        /// <summary>
        /// Error type
        /// </summary>
        public int ErrorType
        {
            get {return m_errorType;}
        } 

       /// <summary>
       /// Status in InstrumentError
       /// </summary>
        public InstrumentError ErrorCode
        {
            get { return m_errorCode; }
        }


        public bool InstrumentInitFault
        {
            get { return bInstrumentInitFault; }
        }

        public bool ThermalCoolingFanFault
        {
            get { return bThermalCoolingFanFault; }
        }

        public bool TemperatureAlarmDetected
        {
            get { return bTemperatureAlarmDetected; }
        }

        public bool TemperatureSensingCircuitFault
        { 
            get { return bTemperatureSensingCircuitFault; }
        }
        #endregion
    }
}
