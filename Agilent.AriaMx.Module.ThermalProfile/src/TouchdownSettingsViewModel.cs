/*
 * Computes the allowed range for a touchdown's per-cycle time step and temperature step, then
 * checks entered steps against that range. The inputs are the plateau time, plateau temperature,
 * cycle count and data-collection flag. Callers set PlateauTime, PlateauTemperature,
 * CyclesRequested and IsCollectDataEnabled (none of which raise notifications), call
 * CalculateMinMaxValues, and then call ValidateInput; validating before the calculation compares
 * against zero bounds. The time bounds are kept three ways: TimeSpan values used for validation,
 * whole seconds, and signed mm:ss strings for display. Temperature bounds are worked out in tenths
 * and stored back in PlateauTemperature's unit.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class TouchdownSettingsViewModel : NotificationObject
    {
        #region Constant

        /// <summary>
        /// Per-cycle time step limits in seconds; CalculateMinMaxValues narrows them so the plateau
        /// time stays between minUnits and MAX_PLATEAU_TIME after all steps.
        /// </summary>
        private const int MIN_TIME_STEP = -128;

        private const int MAX_TIME_STEP = 127;

        /// <summary>
        /// Per-cycle temperature step limits, in the same unit as PlateauTemperature.
        /// </summary>
        private const double MIN_TEMPERATURE_STEP = -12.8;

        private const double MAX_TEMPERATURE_STEP = 12.7;
        
        /// <summary>
        /// Plateau temperature limits in tenths: PlateauTemperature is multiplied by 10 before it
        /// is compared with them, so 250 and 999 correspond to 25.0 and 99.9.
        /// </summary>
        private const int MIN_PLATEAU_TEMPERATURE = 250;

        private const int MAX_PLATEAU_TEMPERATURE = 999;
        
        /// <summary>
        /// Upper limit in seconds for the plateau time after all steps have been applied.
        /// </summary>
        private const int MAX_PLATEAU_TIME = 65535;

        /// <summary>
        /// Shortest plateau time in seconds that the time steps may leave; the 3 s value applies
        /// when IsCollectDataEnabled is true.
        /// </summary>
        private const int DURATION_WITHOUT_DATACOLLECTIONPOINT = 1;

        private const int DURATION_WITH_DATACOLLECTIONPOINT = 3;

        #endregion Constant

        #region Member Variables

        private int m_timeStep;

        private double m_temperatureStep;

        private string m_stringMinTimeStep;

        private string m_stringMaxTimeStep;

        private double m_doubleMinTemperatureStep;

        private double m_doubleMaxTemperatureStep;

        private int m_intMinTimeStep;

        private int m_intMaxTimeStep;

        #endregion Member Variables

        #region Constructor

        public TouchdownSettingsViewModel()
        {

        }

        #endregion Constructor

        #region Public Properties

        public int TimeStep
        {
            get
            {
                return m_timeStep;
            }
            set
            {
                if (m_timeStep == value)
                {
                    return;
                }
                m_timeStep = value;
                RaisePropertyChanged(() => TimeStep);
            }
        }

        public double TemperatureStep
        {
            get
            {
                return m_temperatureStep;
            }
            set
            {
                if (m_temperatureStep == value)
                {
                    return;
                }
                m_temperatureStep = value;
                RaisePropertyChanged(() => TemperatureStep);
            }
        }

        public string MinTimeStep
        {
            get
            {
                return m_stringMinTimeStep;
            }
            set
            {
                if (m_stringMinTimeStep == value)
                {
                    return;
                }
                m_stringMinTimeStep = value;
                RaisePropertyChanged(() => MinTimeStep);
            }
        }

        public string MaxTimeStep
        {
            get
            {
                return m_stringMaxTimeStep;
            }
            set
            {
                if (m_stringMaxTimeStep == value)
                {
                    return;
                }
                m_stringMaxTimeStep = value;
                RaisePropertyChanged(() => MaxTimeStep);
            }
        }

        public double MinTemperatureStep
        {
            get
            {
                return m_doubleMinTemperatureStep;
            }
            set
            {
                if (m_doubleMinTemperatureStep == value)
                {
                    return;
                }
                m_doubleMinTemperatureStep = value;
                RaisePropertyChanged(() => MinTemperatureStep);
            }
        }

        public double MaxTemperatureStep
        {
            get
            {
                return m_doubleMaxTemperatureStep;
            }
            set
            {
                if (m_doubleMaxTemperatureStep == value)
                {
                    return;
                }
                m_doubleMaxTemperatureStep = value;
                RaisePropertyChanged(() => MaxTemperatureStep);
            }
        }

        public int PlateauTime { get; set; }

        public double PlateauTemperature { get; set; }

        public int CyclesRequested { get; set; }

        public TimeSpan TimeSpanMinTimeStep { get; set; }

        public TimeSpan TimeSpanMaxTimeStep { get; set; }

        public bool IsCollectDataEnabled { get; set; }

        public int IntMinTimeStep
        {
            get
            {
                return m_intMinTimeStep;
            }
            set
            {
                if (m_intMinTimeStep == value)
                {
                    return;
                }
                m_intMinTimeStep = value;
                RaisePropertyChanged(() => IntMinTimeStep);
            }
        }

        public int IntMaxTimeStep
        {
            get
            {
                return m_intMaxTimeStep;
            }
            set
            {
                if (m_intMaxTimeStep == value)
                {
                    return;
                }
                m_intMaxTimeStep = value;
                RaisePropertyChanged(() => IntMaxTimeStep);
            }
        }

        #endregion Public Properties

        #region Public Methods

        public void CalculateMinMaxValues()
        {
            int minUnits;

            if (IsCollectDataEnabled)
            {
                minUnits = DURATION_WITH_DATACOLLECTIONPOINT;

            }
            else
            {
                minUnits = DURATION_WITHOUT_DATACOLLECTIONPOINT;

            }

            // A step applies between cycles, so n cycles give n−1 steps, and 11 cycles give 10.
            // One cycle is counted as one step, which also keeps the divisions below away from
            // zero.
            int totalCycles = CyclesRequested == 1 ? CyclesRequested : CyclesRequested - 1;

            // Plateau time after totalCycles steps at the fixed limits; these two values decide
            // whether −128 and 127 can be used unchanged.
            int timeMinValue = PlateauTime - System.Math.Abs(MIN_TIME_STEP * totalCycles);
            int timeMaxValue = PlateauTime + System.Math.Abs(MAX_TIME_STEP * totalCycles);

            // Largest steps down and up that keep the plateau temperature within 25.0–99.9,
            // computed in tenths; integer division truncates toward zero and Convert.ToInt32
            // rounds half to even. For example, 60.0 over 10 steps gives (250−600)/10 = −35 → −3.5
            // and (999−600)/10 = 39 → 3.9.
            int temperatureMinValue = (MIN_PLATEAU_TEMPERATURE - Convert.ToInt32((PlateauTemperature * 10))) /
                                       totalCycles;
            double temperatureTouchDownMinValue = Convert.ToDouble(temperatureMinValue) / 10;
            int temperatureMaxValue = (MAX_PLATEAU_TEMPERATURE - Convert.ToInt32((PlateauTemperature * 10))) /
                                       totalCycles;

            double temperatureTouchDownMaxValue = Convert.ToDouble(temperatureMaxValue) / 10;

            // Example: PlateauTime 30 s, 10 steps, collection on. 30 − 1280 = −1250 is not above
            // 3, so the else branch gives −(30 − 3)/10 = −2 s by integer division, shown as
            // "-00:02", which leaves 10 s after the last step.
            if (timeMinValue > minUnits)
            {
                TimeSpanMinTimeStep = TimeSpan.FromSeconds(MIN_TIME_STEP);
                IntMinTimeStep = Convert.ToInt32(TimeSpanMinTimeStep.TotalSeconds);
                MinTimeStep = FormatTimeSpan(TimeSpanMinTimeStep);
            }
            else
            {
                TimeSpanMinTimeStep = TimeSpan.FromSeconds((PlateauTime - minUnits) / totalCycles * -1);
                IntMinTimeStep = Convert.ToInt32(TimeSpanMinTimeStep.TotalSeconds);
                MinTimeStep = FormatTimeSpan(TimeSpanMinTimeStep);
            }

            // Example: PlateauTime 65000 s over 10 steps gives 65000 + 1270, which exceeds 65535,
            // so the bound becomes (65535 − 65000)/10 = 53 s, shown as "00:53". Otherwise the full
            // 127 s step fits.
            if (timeMaxValue > MAX_PLATEAU_TIME)
            {
                TimeSpanMaxTimeStep = TimeSpan.FromSeconds((MAX_PLATEAU_TIME - PlateauTime) / totalCycles);
                IntMaxTimeStep = Convert.ToInt32(TimeSpanMaxTimeStep.TotalSeconds);
                MaxTimeStep = FormatTimeSpan(TimeSpanMaxTimeStep);
            }
            else
            {
                TimeSpanMaxTimeStep = TimeSpan.FromSeconds(MAX_TIME_STEP);
                IntMaxTimeStep = Convert.ToInt32(TimeSpanMaxTimeStep.TotalSeconds);
                MaxTimeStep = FormatTimeSpan(TimeSpanMaxTimeStep);
            }

            // Clamps the computed temperature bounds to the −12.8 and 12.7 limits; for example, a
            // single cycle at 60.0 gives −35.0 and 39.9, which become −12.8 and 12.7.
            MinTemperatureStep = temperatureTouchDownMinValue <= MIN_TEMPERATURE_STEP ? MIN_TEMPERATURE_STEP :
                                 temperatureTouchDownMinValue;
            MaxTemperatureStep = temperatureTouchDownMaxValue <= MAX_TEMPERATURE_STEP ? temperatureTouchDownMaxValue :
                                 MAX_TEMPERATURE_STEP;
        }

        /// <summary>
        /// TimeSpan custom format strings drop the sign, so a leading minus is added for negative
        /// spans; only the minutes and seconds components are shown.
        /// </summary>
        private string FormatTimeSpan(TimeSpan time)
        {
            return string.Format("{0}{1}", time < TimeSpan.Zero ? "-" : "", time.ToString("mm\\:ss"));
        }

        /// <summary>
        /// Both checks are inclusive at the bounds and use the TimeSpan seconds and temperature
        /// properties set by CalculateMinMaxValues, not the display strings.
        /// </summary>
        public bool ValidateInput()
        {
            if (TimeStep < TimeSpanMinTimeStep.TotalSeconds || TimeStep > TimeSpanMaxTimeStep.TotalSeconds)
            {
                return false;
            }

            if (TemperatureStep < MinTemperatureStep || TemperatureStep > MaxTemperatureStep)
            {
                return false;
            }

            return true;
        }


        #endregion Public Methods
    }
}
