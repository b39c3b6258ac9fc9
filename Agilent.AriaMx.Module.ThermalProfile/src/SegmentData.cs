/*
 * Wraps one protocol segment as a bindable object. The cycle count and segment type read straight
 * from the wrapped segment, and their setters write through and raise change notification only
 * when the value differs.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class SegmentData : NotificationObject
    {
        #region Member Variables

        private readonly ThermalProfileProtocolSegment m_thermalProfileProtocolSegment;

        #endregion

        public SegmentData(ThermalProfileProtocolSegment thermalProfileProtocolSegment)
        {
            // Every property reads through this segment, so it must not be null.
            m_thermalProfileProtocolSegment = thermalProfileProtocolSegment;
        }

        public int NumberOfCyclesRequested
        {
            get
            {
                return m_thermalProfileProtocolSegment.NumberOfCyclesRequested;
            }

            set
            {
                if (m_thermalProfileProtocolSegment.NumberOfCyclesRequested != value)
                {
                    m_thermalProfileProtocolSegment.NumberOfCyclesRequested = value;
                    RaisePropertyChanged(() => NumberOfCyclesRequested);
                }
            }
        }

        public SegmentType SegmentType
        {
            get
            {
                return m_thermalProfileProtocolSegment.SegmentType;
            }

            set
            {
                if (m_thermalProfileProtocolSegment.SegmentType != value)
                {
                    m_thermalProfileProtocolSegment.SegmentType = value;
                    RaisePropertyChanged(() => SegmentType);
                }
            }
        }

        public int TotalPlateaus
        {
            get
            {
                // Reports the wrapped segment's IntervalCount as is. Being read-only, it never
                // raises change notification, so a binding is not told when that count changes.
                return m_thermalProfileProtocolSegment.IntervalCount;
            }
        }
    }
}
