using System;
using System.Linq;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Status response block 
    /// This event provides the status of the instrument, which is either gets from Response block or Notification block  
    /// </summary>

    public class SocketEquipmentStatusEventArgs : EventArgs
    {
        /// <summary>
        /// All fields are set only by the constructor and have no setters, so the flags a handler
        /// reads are the ones the sender built the event with.
        /// </summary>
        string sServerIPAdd = "";
        bool bInstrumentAvailable = false;
        bool bDataAvailable = false;
        bool bAccessDoorClosed = false;
        bool bHomePositionInSet = false;
        bool bDetectorAccessPositionPresent = false;
        bool bInitializeInProgress = false;
        bool bExperimentInProgress = false;
        bool bCaptured = false;
        bool bAssayDefinitionDefined = false;
        bool bReadyToRun = false;
        bool bInstrumentInitFault = false;
        bool bThermalCoolingFanFault = false;
        bool bTemperatureAlarmDetected = false;
        bool bTemperatureSensingCircuitFault = false;
        double bDatabyte = 0;

        /// <summary>
        /// The fifteen flags are positional bools, so swapping two neighbouring arguments still
        /// compiles. Every call site must keep this exact order.
        /// </summary>
        public SocketEquipmentStatusEventArgs(string ServerIPAddress, bool InstrumentAvailable,
            bool DataAvailable, bool AccessDoorClosed, bool HomePositionIsSet, bool DetectorAccessPositionPresent,
            bool InitializeInProgress, bool ExperimentInProgress, bool Captured, bool AssayDefinitionDefined,
            bool ReadyToRun, bool InstrumentInitFault, bool ThermalCoolingFanFault, bool TemperatureAlarmDetected,
            bool TemperatureSensingCircuitFault, double databyte)
        {
            sServerIPAdd = ServerIPAddress;
            bInstrumentAvailable = InstrumentAvailable;
            bDataAvailable = DataAvailable;
            bAccessDoorClosed = AccessDoorClosed;
            // The HomePositionIsSet argument is exposed through the property HomePositioInSet.
            // Handlers bind to that property name, so renaming it breaks them.
            bHomePositionInSet = HomePositionIsSet;
            bDetectorAccessPositionPresent = DetectorAccessPositionPresent;
            bInitializeInProgress = InitializeInProgress;
            bExperimentInProgress = ExperimentInProgress;
            bCaptured = Captured;
            bAssayDefinitionDefined = AssayDefinitionDefined;
            bReadyToRun = ReadyToRun;
            bInstrumentInitFault = InstrumentInitFault;
            bThermalCoolingFanFault = ThermalCoolingFanFault;
            bTemperatureAlarmDetected = TemperatureAlarmDetected;
            bTemperatureSensingCircuitFault = TemperatureSensingCircuitFault;
            // The value is stored as given, with no range check or conversion.
            bDatabyte = databyte;
        }

        /// <summary>
        /// Lets a handler tell which instrument these flags belong to when several report status.
        /// </summary>
        public string ServerIPAddress
        {
            get
            {
                return sServerIPAdd;
            }
        }

        /// <summary>
        /// Instrument availability flag (true for Idle, false Busy)
        /// </summary>

        public bool InstrumentAvailable
        {
            get
            {
                return bInstrumentAvailable;
            }
        }

        /// <summary>
        /// Data availability flag
        /// </summary>

        public bool DataAvailable
        {
            get
            {
                return bDataAvailable;
            }
        }

        /// <summary>
        /// true if the door is closed
        /// </summary>

        public bool AccessDoorClosed
        {
            get
            {
                return bAccessDoorClosed;
            }
        }

        /// <summary>
        /// true when home position has been set
        /// </summary>        

        public bool HomePositioInSet
        {
            // Returns the value passed as HomePositionIsSet.
            get
            {
                return bHomePositionInSet;
            }
        }

        /// <summary>
        /// if set, an Objective is loaded on the detector
        /// </summary>

        public bool DetectorAccessPositionPresent
        {
            get
            {
                return bDetectorAccessPositionPresent;
            }
        }

        /// <summary>
        /// Flag to represent the FW initialized
        /// </summary>

        public bool InitializeInProgress
        {
            get
            {
                return bInitializeInProgress;
            }
        }

        /// <summary>
        /// when set, experiment is in progress
        /// </summary>

        public bool ExperimentInProgress
        {
            get
            {
                return bExperimentInProgress;
            }
        }

        /// <summary>
        /// Flag to represent if the instrument is captured
        /// </summary>

        public bool Captured
        {
            get
            {
                return bCaptured;
            }
        }

        /// <summary>
        /// When set, assay has been created by the client.This flag should be set first before
        /// starting to run
        /// </summary>

        public bool AssayDefinitionDefined
        {
            get
            {
                return bAssayDefinitionDefined;
            }
        }

        /// <summary>
        /// Flag to represent that instrument is ready to run or not
        /// </summary>

        public bool ReadyToRun
        {
            get
            {
                return bReadyToRun;
            }
        }

        /// <summary>
        /// When set, there is an instrument Init fault
        /// </summary>

        public bool InstrumentInitFault
        {
            // The fault flags are independent, so more than one can be set at once. Nothing here
            // combines them into a single fault state.
            get
            {
                return bInstrumentInitFault;
            }
        }

        /// <summary>
        /// When set, there is a thermal fan fault
        /// </summary>

        public bool ThermalCoolingFanFault
        {
            get
            {
                return bThermalCoolingFanFault;
            }
        }

        /// <summary>
        /// When set, there is a thermal alarm detected
        /// </summary>

        public bool TemperatureAlarmDetected
        {
            get
            {
                return bTemperatureAlarmDetected;
            }
        }

        /// <summary>
        /// When set, there is a temperature sensing circuit fault
        /// </summary>

        public bool TemperatureSensingCircuitFault
        {
            get
            {
                return bTemperatureSensingCircuitFault;
            }
        }

        /// <summary>
        /// Data Byte
        /// </summary>
        public double DataByte
        {
            // Returns the databyte argument unchanged.
            get
            {
                return bDatabyte;
            }
        }
    }
}
