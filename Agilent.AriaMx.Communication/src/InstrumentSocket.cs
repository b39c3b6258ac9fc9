using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Agilent.AriaMx.QPCRSimulator;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Communication.CommunicatorService;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Class for handling TCPIP communications with the instrument.
    /// Prerequisite--instrument is powered on
    /// </summary>
    public partial class InstrumentSocket : ISocketService, IInstrumentConnector, IDisposable
    {

        /// <summary>
        /// Changed event for Post Run File Transfer Status.
        /// </summary>
        public event EventHandler<PostRunPendingFileTransferStatusEventArgs> PostRunPendingFileTransferStatusChanged;

        /// <summary>
        /// Event for instrument pending files notification. Its argument type is separate from the
        /// post-run transfer status event above, so handlers for one do not receive the other.
        /// </summary>
        public event EventHandler<InstrumentPendingFilesArgs> InstrumentPendingFilesNotification;

        /// <summary>
        /// Event for Primed Broadcast changed
        /// </summary>
        public event EventHandler<PrimedUserResponseEventArgs> PrimedUserResponse;

        /// <summary>
        /// Event for monitoring request
        /// </summary>
        public event EventHandler<MonitoredUserResponseEventArgs> MonitoredUserResponse;

        /// <summary>
        /// Event for intrument identification request
        /// </summary>
        public event EventHandler<InstrumentIdentificationResponseEventArgs> InstrumentIdentificationResponse;

        /// <summary>
        /// Event for instrument error notification.
        /// </summary>
        public event EventHandler<InstrumentErrorNotificationEventArgs> InstrumentErrorNotification;

        /// <summary>
        /// Event for Runtime Status changed.
        /// </summary>
        public event EventHandler<RuntimeStatusEventArgs> RuntimeStatusChanged;

        /// <summary>
        /// Event for RunComplete Status changed.
        /// </summary>
        public event EventHandler<RunCompleteEventArgs> RunCompleteStatusChanged;

        /// <summary>
        /// Event for EquipmentStatus changed
        /// </summary>
        public event EventHandler<EquipmentStatusEventArgs> EquipmentStatusChanged;
        /// <summary>
        /// <para>Occurs when a new fluorescent data packet is sent by the instrument in response to a 
        /// request to read the instrument experiment data</para>
        /// </summary>
        public event EventHandler<FluorescentDataPacketEventArgs> ExperimentDataChanged;

        /// <summary>
        /// <para>Occurs when Instrument sent Discovery(response of Discovery Request).</para>
        /// </summary>
        public event EventHandler<DiscoveryEventArgs> Discovery;

        /// <summary>
        /// Event for DyeConfigurationStatus changed.
        /// </summary>
        public event EventHandler<DyeConfigurationEventArgs> DyeConfigurationStatusChanged;

        /// <summary>
        /// Event for InstrumentAvailabilityStatus changed.
        /// </summary>
        public event EventHandler<InstrumentAvailabilityEventArgs> InstrumentAvailabilityStatusChanged;

        /// <summary>
        /// Changed event for Connect Status.
        /// </summary>
        public event EventHandler<ConnectStatusEventArgs> ConnectStatusChanged;

        /// <summary>
        /// <para>Occurs when requested AssayOwner.</para>
        /// </summary>
        public event EventHandler<AssayOwnerResponseEventArgs> RequestAssayOwnerResponse;

        /// <summary>
        /// <para>Occurs when a new assayRecoveryChanged.</para>
        /// </summary>
        public event EventHandler<AssayRecoveryChangedEventArgs> AssayRecoveryChanged;

        /// <summary>
        /// <para>Occurs when a new assayRecovery Progress Changed.</para>
        /// </summary>
        public event EventHandler<AssayRecoveryProgressChangedEventArgs> AssayRecoveryProgressChanged;
       
        /// <summary>
        /// Event for StatusConfirmation changed.
        /// </summary>
        public event EventHandler<StatusConfirmationEventArgs> StatusConfirmationResponse;

        /// <summary>
        /// Event for FirmwareResponse changed.
        /// </summary>
        public event EventHandler<FirmwareResponseEventArgs> FirmwareResponse;

        /// <summary>
        /// Event to get thermal verification status.
        /// </summary>
        public event EventHandler<ThermalVerificationStatusEventArgs> ThermalVerificationStatus;

        /// <summary>
        /// Event for instrument connection response.
        /// </summary>
        public event EventHandler<InstrumentConnectionStatusEventArgs> InstrumentConnectionResponse;

        /// <summary>
        /// Event for the run experiment response.
        /// </summary>
        public event EventHandler<RunExperimentEventArgs> SendRunExperimentResponse;

        /// <summary>
        /// Event for FTP File Response Event
        /// </summary>
        public event EventHandler<FTPFileResponseEventArgs> FTPFileResponse;

        /// <summary>
        /// Event for Instrument Broadcast Event
        /// </summary>
        public event EventHandler<InstrumentBroadcastEventArgs> InstrumentBroadcast;

        /// <summary>
        /// <para>Occurs when the instrument settings is changed from menu.</para>
        /// </summary>
        public event EventHandler<InstrumentSettingsChangedEventArgs> InstrumentSettigsChanged;

        /// <summary>
        /// Event for Instrument Save Completed event
        /// </summary>
        public event EventHandler<InstrumentSaveCompletedEventArgs> InstrumentSaveCompleted;

        #region Objects

        /// <summary>
        /// TCP firmware version to check with the read firmware version during run
        /// </summary>
        private const int TCP_FIRMWARE_VERSION = 1703;
        /// <summary>
        /// Starts false, so the non-CFR behaviour applies until this flag is set.
        /// </summary>
        private bool m_isCFRComplianceMode = false;
        /// <summary>
        /// Initial value only. Any code that uses it must apply the same unit everywhere it is
        /// read.
        /// </summary>
        private int m_communicationResponseTimeOut = 3;
        /// <summary>
        /// Being readonly, this can only be assigned here or in a constructor. It stays null if no
        /// constructor supplies it, so callers must not assume it is set.
        /// </summary>
        private readonly IAriaMxConfigurationService m_ariaMxConfigurationService = null;
        private RuntimeMessage m_runtimeMessage = null;
        /// <summary>
        /// Fixed reply length of 4, kept as a compile-time constant. Changing it changes every
        /// place that sizes or checks a reply against it.
        /// </summary>
        const int TCP_REPLY_SIZE = 4;
        /// <summary>
        /// Static, so one reference is shared by every InstrumentSocket in the application domain
        /// rather than held per instance.
        /// </summary>
        private static InstrumentSocket m_socket = null;
        private DyeConfigurationStatus m_dyeConfigurationStatus = null;
        private AssayOwnerResponse m_assayownerresponse = null;
        private ThermalCyclingStatus m_thermalCyclingStatus = null;
        private ThermalProfileProtocolModel m_thermalProfileProtocolModel = null;
        private int m_estimatedRunTimeInSecs = 0;
        /// <summary>
        /// A ushort limits this value to 0 through 65535. It starts at zero until assigned.
        /// </summary>
        private ushort m_timeOut = 0;
        /// <summary>
        /// A ushort covers the full TCP port range of 0 to 65535. Zero means no port has been
        /// recorded yet.
        /// </summary>
        private ushort m_lastKnownGoodConnectionPort = 0;
        /// <summary>
        /// The capture and monitor states start as Started, while assay recovery below starts as
        /// Complete. Resetting these must keep the same starting values, or the first status checks
        /// will see a different state.
        /// </summary>
        private InstrumentState m_hasCapture = InstrumentState.Started;
        private InstrumentState m_hasMonitor = InstrumentState.Started;
        /// <summary>
        /// Starts as Complete, so no assay recovery is treated as pending until this is changed.
        /// </summary>
        private InstrumentState m_assayRecoveryInProgress = InstrumentState.Complete;
        private string m_reqEquipStatus_IPAddress = null;
        private string m_currentRunningExperimentName = string.Empty;
        private bool m_logEvent;
        private bool m_logCommunicationMessage;
        private bool m_simulationMode = false;
        private bool m_isFTPEnable = false;
        private bool m_isRunAbortedFromPC;
        private bool m_isCopyDeleteExperimentFile;
        private bool m_deleteSuccess;
        private bool m_isInProgressTransferringPostRunFile;
        private bool m_isTCPSuccess;
        /// <summary>
        /// Null until a response list is assigned. Readers must handle null as well as an empty
        /// list.
        /// </summary>
        private List<byte[]> m_tcpResponse = null;
        private SocketDisconnectEventArgs m_disConnectEvent = null;
        private SocketConnectEventArgs m_connentEvent = null;
        private SocketExperimentAbortCompleteNotificationEventArgs m_completeAbortEvent;
        private string m_firmwareVersion = string.Empty;
        /// <summary>
        /// Typed as the same ISocketService interface this class implements, and null until
        /// assigned.
        /// </summary>
        private ISocketService m_instrumentSocket = null;
        private string m_ipAddress = string.Empty;
        /// <summary>
        /// Null until a firmware version is parsed, so comparisons must check for null first.
        /// </summary>
        private Version m_fwVer = null;
        /// <summary>
        /// Null until a download populates it. Each entry is one byte array, so the order of
        /// entries is the order of the blocks.
        /// </summary>
        private List<byte[]> m_downloadedFileBytes = null;

        private byte[] packedParams;
        private int m_communicationTimeout;
        private int m_communicationRetry;
        private List<byte[]> m_fileBlockList;
        private bool m_retrySuccess;

        #endregion

    }
}
