namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    #region SegmentDefinition
    /// <summary>
    /// /This class encapsulates one of the QPCR thermal profile segment definitions.
    /// </summary>
    public class SegmentDefinition: ISegmentDefinition
    {
        private const int _maxAllowablePlateaus = 4;

        public int MAX_PLATEAUS
        {
            // Returns the constant, so the value cannot change at run time and always matches the
            // length of the PlateauDefinitions array built by the constructor.
            get { return _maxAllowablePlateaus; }
        }
        /// <summary>
        /// Is this segment assigned or unused in the current profile definition?
        /// </summary>
        public bool Assigned
        {
            get;
            set;
        }

        /// <summary>
        /// Number of cycles assigned to the segment
        /// </summary>
        public int NumOfCycles
        {
            get;
            set;
        }

        /// <summary>
        /// Number of plateaus assigned to the segment, 1 <= value <= 4
        /// </summary>
        public int TotalAssignedPlateaus
        {
            get;
            set;
        }

        /// <summary>
        /// Plateau definitions that make up the segment, Max of 4 if allowed by system definition
        /// </summary>
        public IPlateauDefinition[] PlateauDefinitions
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor. Initializes class variables
        /// </summary>
        public SegmentDefinition()
        {
            //  Set the segment assignment flag to false until one or more plateaus
            //  have been assigned to the segment
            Assigned = false;

            NumOfCycles = 0;
            // Zero plateaus means the segment is empty. The documented range of 1 to 4 only
            // applies once the segment has been assigned.
            TotalAssignedPlateaus = 0;

            //  Create and initialize the array of plateaus
            PlateauDefinitions = new PlateauDefinition[_maxAllowablePlateaus];
            // The array is always sized to the maximum of four, not to TotalAssignedPlateaus. Only
            // the first TotalAssignedPlateaus entries are meaningful; the rest keep their default
            // state.
            for (int indx = 0; indx < _maxAllowablePlateaus; indx++)
            {
                PlateauDefinition newPlateau = new PlateauDefinition();
                // Each slot gets its own instance, so editing one plateau never changes another,
                // and PlateauDefinitions never holds null after construction.
                PlateauDefinitions[indx] = newPlateau;
            }
        }
    }
    #endregion

    #region ThermalCyclingStatus
    /// <summary>
    /// This class encapsulates the information used and reported during an 
    /// active thermal cycling protocol
    /// </summary>
    public class ThermalCyclingStatus : IThermalCyclingStatus
    {
		#region properties
        /// <summary>
        /// The 0 based protocol segment number that the plateau belongs to
        /// </summary>
        public int SegmentNumber
        {
            get;
            set;
        }

        /// <summary>
        /// The current cycle number for the segment
        /// </summary>
        public int CycleNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Current right side temperature measured in Celsius
        /// </summary>
        public double RightTemperature
        {
            get;
            set;
        }

        /// <summary>
        /// Current left side temperature measured in Celsius
        /// </summary>
        public double LeftTemperature
        {
            get;
            set;
        }

        /// <summary>
        /// Estimated remaining run time in seconds.
        /// </summary>
        public long RemainingRunTime
        {
            get;
            set;
        }

        /// <summary>
        /// The 0 based plateau number
        /// </summary>
        public int PlateauNum
        {
            get;
            set;
        }

        /// <summary>
        /// Currently in a ramp transition?
        /// </summary>
        public bool Ramp
        {
            get;
            set;
        }
        #endregion
		#region constructor
        /// <summary>
        /// Constructor - initializes class properties
        /// </summary>
        public ThermalCyclingStatus()
        {
            // Segment and plateau numbers are 0 based, so zero here also names the first segment
            // and plateau, not "no position".
            SegmentNumber = 0;
            CycleNumber = 0;
            RightTemperature = 0.0;
            LeftTemperature = 0.0;
            RemainingRunTime = 0;
            PlateauNum = 0;
            Ramp = false;
        }
        #endregion
		#region methods
        /// <summary>
        /// Reset class variables
        /// </summary>
        public void ResetThermalCyclingStatus()
        {
            // These values match the constructor, so a reset status cannot be told apart from a
            // new one. Keep the two lists in step when adding properties.
            SegmentNumber = 0;
            CycleNumber = 0;
            RightTemperature = 0.0;
            LeftTemperature = 0.0;
            RemainingRunTime = 0;
            PlateauNum = 0;
            Ramp = false;
        }
		#endregion
    }
    #endregion

    #region ThermalProfileDefinition
    /// <summary>
    /// This class encapsulates the definition of the currently defined thermal profile.
    /// The entire thermal profile consists of a set of segments, each of which consists of a set of plateaus.
    /// </summary>
    public class ThermalProfileDefinition : IThermalProfileDefinition
    {
        private const int _maxAllowableSegments = 6;

		#region properties
        public int MAX_SEGMENTS
        {
            // Returns the constant, which always matches the length of the SegmentDefinitions
            // array built by the constructor.
            get { return _maxAllowableSegments; }
        }
        /// <summary>
        /// Total number of segments currently assigned to the protocol
        /// </summary>
        public int TotalAssignedSegments
        {
            get;
            set;
        }

        /// <summary>
        /// Unique identifier for the protocol
        /// </summary> 
        public byte[] AssayID
        {
            get;
            set;
        }

        /// <summary>
        /// Rate in degrees Celsius per second to heat the protocol blocks in between each plaeau segment
        /// </summary>
        public double RampRate
        {
            get;
            set;
        }

        /// <summary>
        /// Temperature increment per plateau during the melt curve segment. 
        /// This allows controlled increases in melt temperature between each plateau
        /// </summary>
        public double MeltStepIncrement
        {
            get;
            set;
        }

        /// <summary>
        /// Segment definitions that make up the protocol, Max = 6
        /// </summary>
        public ISegmentDefinition[] SegmentDefinitions //array
        {
            get;
            set;
        }

        /// <summary>
        /// Daq data required during the run
        /// </summary>
        public bool DAQRequired
        {
            get;
            set;
        }

        #endregion
		#region constructor
        /// <summary>
        /// Constructor - initializes class variables
        /// </summary>
        public ThermalProfileDefinition()
        {
            // A freshly built profile carries a 16-byte identifier with every byte zero until the
            // caller replaces it.
            AssayID = new byte[16];
            // Zero means no ramp rate has been set yet.
            RampRate = 0;
            MeltStepIncrement = 0.0;
            DAQRequired = false;

            //  Create and initialize the array of segments
            SegmentDefinitions = new SegmentDefinition[_maxAllowableSegments];
            // The array is always sized to six segments, whatever TotalAssignedSegments holds.
            // Only the first TotalAssignedSegments entries are meaningful.
            for (int indx = 0; indx < _maxAllowableSegments; indx++)
            {
                SegmentDefinition newSegment = new SegmentDefinition();
                // Every slot is filled, so SegmentDefinitions never holds null after construction.
                // Unused segments are told apart by TotalAssignedSegments and each segment's
                // Assigned flag, not by a missing entry.
                SegmentDefinitions[indx] = newSegment;
            }
        }
		#endregion
    }
    #endregion

    public class QPCRConnectionStatus
    {
        #region properties
        /// <summary>
        /// Plain backing fields with pass-through accessors: setting a property only records the
        /// value and has no other effect.
        /// </summary>
        private string m_clientIPAdd;
        public string ClientIPAdd { get { return m_clientIPAdd; } set { m_clientIPAdd = value; } }

        private string m_clientMacAdd;
        public string ClientMacAdd { get { return m_clientMacAdd; } set { m_clientMacAdd = value; } }

        private ushort m_clientProcessID;
        public ushort ClientProcessID { get { return m_clientProcessID; } set { m_clientProcessID = value; } }

        private bool m_isConnected;
        public bool IsConnected { get { return m_isConnected; } set { m_isConnected = value; } }

        private bool m_isActive;
        public bool IsActive { get { return m_isActive; } set { m_isActive = value; } }

        private bool m_isCapturedConnection;
        public bool IsCapturedConnection { get { return m_isCapturedConnection; } set { m_isCapturedConnection = value; } }

        private bool m_isMonitoredConnection;
        public bool IsMonitoredConnection { get { return m_isMonitoredConnection; } set { m_isMonitoredConnection = value; } }
        #endregion

        #region constructor
        public QPCRConnectionStatus()
        {
            // Empty strings rather than null, so callers can read the address fields without a
            // null check on a default-built status.
            m_clientIPAdd = "";
            m_clientMacAdd = "";
            m_clientProcessID = 0;
            m_isConnected = false;
            m_isActive = false;
            m_isCapturedConnection = false;
            m_isMonitoredConnection = false;
        }

        /// <summary>
        /// Stores every argument as given, including null strings; unlike the parameterless
        /// constructor, it does not substitute empty strings.
        /// </summary>
        public QPCRConnectionStatus(string IPAdd, string MacAdd, ushort ProcessID, bool Connected, bool Active, bool CapturedConnection)
        {
            m_clientIPAdd = IPAdd;
            m_clientMacAdd = MacAdd;
            m_clientProcessID = ProcessID;
            m_isConnected = Connected;
            m_isActive = Active;
            // IsMonitoredConnection is not assigned here, so it stays at the bool default of false
            // no matter what the caller passes.
            m_isCapturedConnection = CapturedConnection;
        }
        #endregion

    }
}
