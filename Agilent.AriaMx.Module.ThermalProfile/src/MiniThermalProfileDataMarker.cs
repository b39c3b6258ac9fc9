using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Index of a slot in the selected data markers: the amplification marker and the melt marker.
    /// </summary>
    public enum DataMarkerDataType
    {
        AmpData,
        MeltData
    }

    /// <summary>
    /// A data marker of the mini thermal profile: the segment, the element (ramp or plateau) and
    /// its index in the segment where data is collected, and whether it is selected.
    /// </summary>
    public class MiniThermalProfileDataMarker : NotificationObject
    {
        #region Member Variables

        private int m_segmentNumber;
        private SegmentElement m_segmentElementType;
        private int m_segmentElementIndex;
        private bool m_isSelected;
        private string m_title;
        private ThermalProfileProtocolSegment m_thermalProfileProtocolSegment;

        #endregion

        #region Properties

        /// <summary>
        /// Index of the segment in the protocol.
        /// </summary>
        public int SegmentNumber
        {
            get { return m_segmentNumber; }
            set
            {
                m_segmentNumber = value;
                RaisePropertyChanged("SegmentNumber");
            }
        }

        /// <summary>
        /// Ramp or plateau.
        /// </summary>
        public SegmentElement SegmentElementType
        {
            get { return m_segmentElementType; }
            set
            {
                m_segmentElementType = value;
                RaisePropertyChanged("SegmentElementType");
            }
        }

        /// <summary>
        /// Index of the ramp or plateau in the segment.
        /// </summary>
        public int SegmentElementIndex
        {
            get { return m_segmentElementIndex; }
            set
            {
                m_segmentElementIndex = value;
                RaisePropertyChanged("SegmentElementIndex");
            }
        }

        /// <summary>
        /// True when the marker is the selected one.
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                m_isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Text shown for the marker.
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// The segment model the marker lies in.
        /// </summary>
        public ThermalProfileProtocolSegment ThermalProfileProtocolSegment
        {
            get { return m_thermalProfileProtocolSegment; }
            set
            {
                m_thermalProfileProtocolSegment = value;
                RaisePropertyChanged("ThermalProfileProtocolSegment");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Drops the reference to the segment model.
        /// </summary>
        public void CleanUp()
        {
            m_thermalProfileProtocolSegment = null;
        }

        #endregion
    }
}
