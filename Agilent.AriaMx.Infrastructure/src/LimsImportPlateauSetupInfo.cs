/*
 * Holds one plateau of a thermal-profile segment (number, temperature, duration and whether it has
 * a collection marker) as plain values that LimsImportThermalProfileSetupInfo keeps in its
 * PlateauSetupDataCollection; each setter only skips equal assignments and raises no change
 * notification.
 */
using System;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;


namespace Agilent.AriaMx.Infrastructure
{
    public class LimsImportPlateauSetupInfo
    {
        //Plateau data
        private Int32 m_plateauNumber;
        public Int32 Number
        {
            get
            {
                return m_plateauNumber;
            }
            set
            {
                if (m_plateauNumber == value) return;
                m_plateauNumber = value;
            }
        }

        private double m_temperature;
        public double Temperature
        {
            get
            {
                return m_temperature;
            }
            set
            {
                // Exact double comparison; because nothing else happens in the setter, the guard
                // only avoids rewriting an identical value.
                if (m_temperature == value) return;
                m_temperature = value;
            }
        }

        private Int32 m_duration;
        public Int32 Duration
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

        private bool m_hasCollectionMarker;
        public bool HasCollectionMarker
        {
            get
            {
                return m_hasCollectionMarker;
            }
            set
            {
                if (m_hasCollectionMarker == value) return;
                m_hasCollectionMarker = value;
            }
        }
    }
}
