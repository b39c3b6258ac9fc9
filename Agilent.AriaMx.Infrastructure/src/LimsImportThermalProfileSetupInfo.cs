/*
 * Describes one thermal-profile segment: its SegmentType, number, cycle count, resolution, soak
 * time and the plateaus it contains, held in PlateauSetupDataCollection as
 * LimsImportPlateauSetupInfo items added in place. SegmentTypeLabel is not stored; each read maps
 * the current SegmentType and Resolution through SegmentTypeToLabel to a localized label from
 * LocalizationManager. Setters store values only, skipping equal assignments and raising no change
 * notification.
 */
using System;
using System.Collections.ObjectModel;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;


namespace Agilent.AriaMx.Infrastructure
{
    public class LimsImportThermalProfileSetupInfo
    {
        private SegmentType m_segmentType;
        public SegmentType SegmentType
        {
            get
            {
                return m_segmentType;
            }
            set
            {
                if (m_segmentType == value) return;
                m_segmentType = value;
            }
        }

        /// <summary>
        /// Because the label depends on Resolution as well as SegmentType, changing Resolution on a
        /// Melt segment can switch this between the HRM and Melt labels; no notification announces
        /// that change.
        /// </summary>
        public string SegmentTypeLabel
        {
            get
            {
                return SegmentTypeToLabel(m_segmentType, m_resolution);
            }
        }

        private Int32 m_segmentNumber;
        public Int32 SegmentNumber
        {
            get
            {
                return m_segmentNumber;
            }
            set
            {
                if (m_segmentNumber == value) return;
                m_segmentNumber = value;
            }
        }

        private Int32 m_cycles;
        public Int32 Cycles
        {
            get
            {
                return m_cycles;
            }
            set
            {
                if (m_cycles == value) return;
                m_cycles = value;
            }
        }

        private double m_resolution;
        public double Resolution
        {
            get
            {
                return m_resolution;
            }
            set
            {
                if (m_resolution == value) return;
                m_resolution = value;
            }
        }

        private Int32 m_soakTime;
        public Int32 SoakTime
        {
            get
            {
                return m_soakTime;
            }
            set
            {
                if (m_soakTime == value) return;
                m_soakTime = value;
            }
        }

        private ObservableCollection<LimsImportPlateauSetupInfo> m_plateauSetupDataCollection = new ObservableCollection<LimsImportPlateauSetupInfo>();
        public ObservableCollection<LimsImportPlateauSetupInfo> PlateauSetupDataCollection
        {
            get
            {
                return m_plateauSetupDataCollection;
            }
        }

        /// <summary>
        /// Maps a segment type to its localized label; for Melt the resultion value decides between
        /// HRM and Melt. The match is exact double equality: 0.2 gives HRM, while 0.5, or any value
        /// not exactly equal to 0.2, gives Melt.
        /// </summary>
        public string SegmentTypeToLabel(SegmentType type, double resultion)
        {
            string label = LocalizationManager.Undefined;
            switch (type)
            {
                case SegmentType.Amplification:
                    label = LocalizationManager.Amplification;
                    break;
                case SegmentType.Melt:
                    if (resultion == 0.2)
                    {
                        label = LocalizationManager.HRM;
                    }
                    else
                    {
                        label = LocalizationManager.Melt;
                    }
                    break;
                case SegmentType.RT:
                    label = LocalizationManager.RT;
                    break;
                case SegmentType.UDG:
                    label = LocalizationManager.UDG;
                    break;
                // Any SegmentType without its own case falls through here and gets the HotStart
                // label.
                default:
                    label = LocalizationManager.HotStart;
                    break;
            }
            return label;
        }
    }
}
