/*
 * Plain data holders for the instrument communication layer. There are request objects whose
 * constructors preset an authentication code for either a discovery broadcast or a pending-files
 * query, and reply objects that extend each request with the instrument's network settings,
 * identity and version numbers. The rest are snapshots of equipment and run-time status, and an
 * audit record carried as event arguments. None of these types validates or converts anything:
 * every property is a plain auto-property, so unset strings and arrays stay null and numbers stay
 * zero until a caller fills them.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
	/// <summary>
	/// Outgoing discovery request; the constructor presets only the authentication ID, leaving
	/// EncoderDecoder and InstrumentIPAddress null until the caller assigns them.
	/// </summary>
	public class DiscoveryBroadcastData 
    {
        public IEncoderDecoder EncoderDecoder { get; set; }
        public byte[] InstrumentAuthenticationID { get; set; }
        public string InstrumentIPAddress { get; set; }

        public DiscoveryBroadcastData()
        {
            // Presets the discovery request code so a freshly built request already identifies
            // itself as a discovery query; the public setter still lets a caller overwrite it.
            InstrumentAuthenticationID = CommunicatorConfiguration.AUTHENTICATION_DISCOVERY_REQUEST_CODE;
        }
        
    }

    /// <summary>
    /// Reply to a discovery request. Inheriting the request keeps the IP address and authentication
    /// ID on the reply, and implementing IDiscoveryRepliedMessage lets SocketDiscoverEventArgs copy
    /// it into an event. The inherited constructor also runs here, so the reply holds the discovery
    /// request code until something overwrites it.
    /// </summary>
    public class DiscoveryBroadcastReplyData : DiscoveryBroadcastData,IDiscoveryRepliedMessage
    {
        public string InstrumentSubnetMask { get; set; }
        public string InstrumentGatewayMask { get; set; }
        public string InstrumentMACAddress { get; set; }
        public ushort InstrumentCommunicationPort { get; set; }
        public string InstrumentIdentificationString { get; set; }
        public string InstrumentSerialNumber { get; set; }
        public byte[] InstrumentStatus { get; set; }

        /// <summary>
        /// Defaults to false; nothing in these types sets it, so whatever fills in the reply
        /// decides when it becomes true.
        /// </summary>
        public bool IsValidInstrumentReplied { get; set; }

        /// <summary>
        /// Firmware version in four parts, copied one-to-one into the matching
        /// SocketDiscoverEventArgs properties.
        /// </summary>
        public int FWMajorVersion { get; set; }
        public int FWMinorVersion { get; set; }
        public int FWYearMonthRelease { get; set; }
        public int FWDateRevision { get; set; }

        /// <summary>
        /// Second four-part version reported alongside the firmware version, also copied one-to-one
        /// into SocketDiscoverEventArgs.
        /// </summary>
        public int MinPCMajorVersion { get; set; }
        public int MinPCMinorVersion { get; set; }
        public int MinPCYearMonthRelease { get; set; }
        public int MinPCDateRevision { get; set; }
        public string ApplicationVersion { get; set; }
    }

    /// <summary>
    /// Snapshot of equipment status. Each flag is independent and defaults to false, so a flag that
    /// was never set reads as false rather than as unknown.
    /// </summary>
    public class EquipmentStatusData 
    {
        public string ServerIPAddress { get; set; }

        public bool InstrumentAvailable { get; set; }
        public bool DataAvailable { get; set; }
        public bool AccessDoorClosed { get; set; }
        public bool HomePositionInSet { get; set; }
        public bool DetectorAccessPositionPresent { get; set; }
        public bool InitializeInProgress { get; set; }       
        public bool ExperimentInProgress { get; set; }
        public bool Captured { get; set; }
        public bool AssayDefinitionDefined { get; set; }
        public bool ReadyToRun { get; set; }
        public bool InstrumentInitFault { get; set; }
        public bool ThermalCoolingFanFault { get; set; }
        public bool TemperatureAlarmDetected { get; set; }
        public bool TemperatureSensingCircuitFault { get; set; }
        public bool HardwareTesting { get; set; }

        public double DataByte { get; set; }

        public bool MonitoredClient { get; set; }
        public bool MonitoredAvailable { get; set; }
        public bool PrimedClient { get; set; }

        public int CFRPendingFiles { get; set; }
        public int NonCFRPendingFiles { get; set; }
        public int UserLevel { get; set; }
        public int UserType { get; set; }
        public string UserName { get; set; }
        public string DatabaseName { get; set; }
        public bool MonitoredAllow { get; set; }
        public int DiagnosticType { get; set; }
        public bool LowDiskSpace { get; set; }
    }

    /// <summary>
    /// Pending-files request, shaped like DiscoveryBroadcastData but without an encoder and preset
    /// with the pending-files request code instead.
    /// </summary>
    public class PendingFilesData 
    {
        public byte[] InstrumentAuthenticationID { get; set; }
        public string InstrumentIPAddress { get; set; }

        public PendingFilesData()
        {
            InstrumentAuthenticationID = CommunicatorConfiguration.AUTHENTICATION_PENDINGFILES_REQUEST_CODE;
        }
        
    }

    /// <summary>
    /// Reply to a pending-files request. It carries the same network, identity and version fields
    /// as DiscoveryBroadcastReplyData plus pending file counts and user details, and through
    /// IDiscoveryRepliedMessage it can feed SocketDiscoverEventArgs in the same way.
    /// </summary>
    public class PendingFilesReplyData : PendingFilesData,IDiscoveryRepliedMessage
    {
        public string InstrumentSubnetMask { get; set; }
        public string InstrumentGatewayMask { get; set; }
        public string InstrumentMACAddress { get; set; }
        public ushort InstrumentCommunicationPort { get; set; }
        public string InstrumentIdentificationString { get; set; }
        public string InstrumentSerialNumber { get; set; }
        public byte[] InstrumentStatus { get; set; }

        public bool IsValidInstrumentReplied { get; set; }

        public int InstrumentPendingCFRFilesCount { get; set; }
        public int InstrumentPendingNonCFRFilesCount { get; set; }
        public int InstrumentRecentlyAddedFiletype { get; set; }
        public string InstrumentRecentlyAddedFilename { get; set; }
        public int UserLevel { get; set; }
        public string UserName { get; set; }
        public string DatabaseName { get; set; }
        public int UserType   { get; set; }

        public int FWMajorVersion { get; set; }
        public int FWMinorVersion { get; set; }
        public int FWYearMonthRelease { get; set; }
        public int FWDateRevision { get; set; }

        public int MinPCMajorVersion { get; set; }
        public int MinPCMinorVersion { get; set; }
        public int MinPCYearMonthRelease { get; set; }
        public int MinPCDateRevision { get; set; }
        public string ApplicationVersion { get; set; }
    }

    /// <summary>
    /// Snapshot of a running experiment: segment, cycle and plateau position plus left and right
    /// temperature readings. Nothing here checks that these values agree with each other.
    /// </summary>
    public class RuntimeStatusData 
    {
        public string ServerIPAddress { get; set; }

        public int RemainingRunTime { get; set; }
        public bool AcquiringData { get; set; }

        public bool DataAvailable { get; set; }       
        public bool AccessDoorClosed { get; set; }
        public bool PauseRunCommanded { get; set; }
        public bool PreRunWaiting { get; set; }
        public int RunPauseStatus { get; set; }
        public bool InstrumentFault { get; set; }       
        public int Segment { get; set; }
        public int Cycle { get; set; }
        public int Plateau { get; set; }
        public bool IsRamp { get; set; }        
        public double LeftTemperature { get; set; }
        public double LeftTemperature1 { get; set; }
        public double LeftTemperature2 { get; set; }
        public double RightTemperature { get; set; }
        public double RightTemperature1 { get; set; }
        public double RightTemperature2 { get; set; }

        public double DataByte { get; set; }

        public int CFRFiles { get; set; }
        public int NonCFRFiles { get; set; }
    }
    
    /// <summary>
    /// Audit record for an experiment, passed as event arguments. Every field is a string,
    /// including times and versions, so any formatting or parsing is left to the sender and the
    /// handler.
    /// </summary>
    public class SocketAuditInformationEventArgs : EventArgs
    {
        public string ExpStartTime {get;set;}
        public string ExpEndTime {get;set;}
        public string ExpPrimedBy {get;set;} 
        public string ExpStopBy {get;set;}
        public string ExpStatus {get;set;}
        public string InstrumentSerialNo {get;set;}
        public string InstrumentIPAddress {get;set;}
        public string ExpSavedBy {get;set;}
        public string FWVersion {get;set;}
        public string ThermalBlockSerialNo {get;set;}
        public string InstrumentName {get;set;}
    }
}
