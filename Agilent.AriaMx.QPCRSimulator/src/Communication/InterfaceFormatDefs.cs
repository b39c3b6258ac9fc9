    using System;
using Agilent.AriaMx.QPCRSimulator;
using Agilent.AriaMx.QPCRSimulator.QPCR;

namespace Agilent.AriaMx.QPCRSimulator.Communication
{
   //*******************************************************************
   // Interface of IDiscoveryMessage. Defines format of instrument broadcast message.
   internal interface IDiscoveryMessage
   {
      string InstrumentName { get; }

      string InstrumentSerialNumber { get; }

      string InstrumentIPAddress { get; }

      string InstrumentSubnetMask { get; }

      string InstrumentGatewayMask { get; }

      string InstrumentMACAddress { get; }

      ushort InstrumentCommunicationPort { get; }

      // Firmware Version
      int FWMajorVersion { get; }
      int FwMinorVersion { get; }
      int FWYearMonthRelease { get; }
      int FWDateRevision { get; }

      // PC Application Minimum Require Version
      int MinPCMajorVersion { get; }
      int MinPCMinorVersion { get; }
      int MinPCYearMonthRelease { get; }
      int MinPCDateRevision { get; }
   }
   //*******************************************************************
   // Interface of IInstrumentConnectionStatus. Defines the format of message from instrument
   // to PC regarding Connection status (Capture, Monitor and release).
   internal interface IInstrumentConnectionStatus
   {
      int ConnectionNum { get; }

      bool Connected { get; }

      bool Active { get; }

      bool Captured { get; }

      string ClientIPAddress { get; }

      int ProcessID { get; }

      string ClientMacAddress { get; }
   }
   //*******************************************************************
   // Interface of IConnectStatusMsg. Defines the format of message from PC to Instrument
   // indicating success or fail attempt to Instrument Connection status (Capture, Monitor and release).
   internal interface IConnectStatusMsg
   {
      string ServerIPAddress { get; }

      ushort ServerPort { get; }

      bool Success { get; }
   }
   //*******************************************************************
   // Interface of IStatusConfirmationResponse. Defines the format of the generic message 
   // from Instrument to PC as a response of request to get status of the instrument.
   internal interface IStatusConfirmationResponse
   {
      string ServerIPAddress { get; }

      bool IsCapture { get; }

      bool IsMonitor { get; }

      bool IsRelease { get; }

      bool CaptureSuccess { get; }

      bool MonitorSuccess { get; }

      int CaptureStatus { get; }

      int MonitorStatus { get; }
   }
}
