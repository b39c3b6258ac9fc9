/*
 * Holds one row of thermal-profile values: segment, plateau, temperature, duration, cycle, data
 * marker, and time and temperature steps, mostly as text. It also records the plot, plate name and
 * path index the row belongs to. It derives from QPCRViewModelBase, but its setters only skip
 * equal assignments and raise no change notification. ThermalProfileDataCollection can hold
 * further rows of the same type, and GetDisplayValue reads any property by name as text.
 */
using System;
using System.Collections.ObjectModel;
using Agilent.AriaMx.ModelNew.Generic;

namespace Agilent.AriaMx.Infrastructure
{
    public class ThermalProfileExportData : QPCRViewModelBase
    {
        private string m_segment;
        public string Segment
        {
            get
            {
                return m_segment;
            }
            set
            {
                if (m_segment == value) return;
                m_segment = value;
            }
        }

        private Int32 m_plateau;
        public Int32 Plateau
        {
            get
            {
                return m_plateau;
            }
            set
            {
                if (m_plateau == value) return;
                m_plateau = value;
            }
        }

        private string m_temperature;
        public string Temperature
        {
            get
            {
                return m_temperature;
            }
            set
            {
                if (m_temperature == value) return;
                m_temperature = value;
            }
        }

        private string m_duration;
        public string Duration
        {
            get
            {
                return m_duration;
            }
            set
            {
                if (m_duration == value) return;
                m_duration = value;
            }
        }

        private Int32 m_cycle;
        public Int32 Cycle
        {
            get
            {
                return m_cycle;
            }
            set
            {
                if (m_cycle == value) return;
                m_cycle = value;
            }
        }

        private string m_dataMarker;
        public string DataMarker
        {
            get
            {
                return m_dataMarker;
            }
            set
            {
                if (m_dataMarker == value) return;
                m_dataMarker = value;
            }
        }

        private string m_timeStep;
        public string TimeStep
        {
            get
            {
                return m_timeStep;
            }
            set
            {
                if (m_timeStep == value) return;
                m_timeStep = value;
            }
        }

        private string m_temperatureStep;
        public string TemperatureStep
        {
            get
            {
                return m_temperatureStep;
            }
            set
            {
                if (m_temperatureStep == value) return;
                m_temperatureStep = value;
            }
        }

        /// <summary>
        /// Starts null until assigned; the setter replaces the whole collection reference.
        /// </summary>
        private ObservableCollection<ThermalProfileExportData> m_thermalProfileDataCollection;
        public ObservableCollection<ThermalProfileExportData> ThermalProfileDataCollection
        {
            get
            {
                return m_thermalProfileDataCollection;
            }
            set
            {
                if (m_thermalProfileDataCollection == value) return;
                m_thermalProfileDataCollection = value;
            }
        }

        /// <summary>
        /// The plot for this data.
        /// </summary>
        public ModelNew.Generic.ChartSetting.Plots Plot { get; set; }

        /// <summary>
        /// The name of the plate.
        /// </summary>
        public string PlateName { get; set; }

        /// <summary>
        /// The path index this data is stored in in the DoM.
        /// </summary>
        public int PathIndex { get; set; }

        /// <summary>
        /// Looks up fieldName, case-sensitively, as a public instance property on the runtime type
        /// via reflection, so fieldName must name such a property or the lookup yields null and the
        /// call fails. A non-null value is converted with ToString and has trailing whitespace
        /// trimmed: Plateau 3 gives "3", and Temperature "95.0  " gives "95.0".
        /// </summary>
        public bool GetDisplayValue(string fieldName, out string displayValue)
        {
            var type = GetType();
            var value = type.GetProperty(fieldName).GetValue(this, null);

            if (value != null)
            {
                displayValue = value.ToString().TrimEnd();
                return true;
            }

            // A null property value yields an empty string, and the method returns true here just
            // as it does above.
            displayValue = string.Empty;
            return true;
          }
    }
}
