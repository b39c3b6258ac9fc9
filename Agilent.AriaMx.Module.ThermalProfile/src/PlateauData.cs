/*
 * Wraps one protocol plateau as a bindable object for the view. Each property reads straight from
 * the wrapped plateau, and each setter writes through and raises change notification only when the
 * new value differs, so unchanged values cause no binding refresh. The temperature setters also
 * notify the matching graph property, which is computed from that temperature.
 */
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class PlateauData : NotificationObject
    {
        #region Member Variables

        private readonly IThermalProfileProtocolPlateau m_thermalProfileProtocolPlateau;

        #endregion

        /// <summary>
        /// Every property reads through this plateau, so it must not be null.
        /// </summary>
        public PlateauData(IThermalProfileProtocolPlateau thermalProfileProtocolPlateau)
        {
            m_thermalProfileProtocolPlateau = thermalProfileProtocolPlateau;
        }

        public double LeftTemperature
        {
            get
            {
                return m_thermalProfileProtocolPlateau.LeftTemperature;
            }

            set
            {
                // The comparison is an exact double comparison, so any change, however small, is
                // written and notified.
                if (m_thermalProfileProtocolPlateau.LeftTemperature != value)
                {
                    m_thermalProfileProtocolPlateau.LeftTemperature = value;
                    RaisePropertyChanged(() => LeftTemperature);
                    RaisePropertyChanged(() => LeftTemperatureInGraph);
                }
            }
        }

        public double RightTemperature
        {
            get
            {
                return m_thermalProfileProtocolPlateau.RightTemperature;
            }

            set
            {
                if (m_thermalProfileProtocolPlateau.RightTemperature != value)
                {
                    m_thermalProfileProtocolPlateau.RightTemperature = value;
                    RaisePropertyChanged(() => RightTemperature);
                    RaisePropertyChanged(() => RightTemperatureInGraph);
                }
            }
        }

        public int DurationInSeconds
        {
            get
            {
                return m_thermalProfileProtocolPlateau.DurationInSeconds;
            }

            set
            {
                if (m_thermalProfileProtocolPlateau.DurationInSeconds != value)
                {
                    m_thermalProfileProtocolPlateau.DurationInSeconds = value;
                    RaisePropertyChanged(() => DurationInSeconds);
                }
            }
        }

        /// <summary>
        /// Graph value is 100 minus the temperature, so 95°C gives 5. It has no setter; the
        /// temperature setters raise its notification.
        /// </summary>
        public double LeftTemperatureInGraph
        {
            get { return 100 - m_thermalProfileProtocolPlateau.LeftTemperature; }
        }

        /// <summary>
        /// Uses the same mapping as the left side: 100 minus the right temperature.
        /// </summary>
        public double RightTemperatureInGraph
        {
            get { return 100 - m_thermalProfileProtocolPlateau.RightTemperature; }
        }
    }
}
