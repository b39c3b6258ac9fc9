using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Encoding and Decoding operations.
    /// </summary>
    public interface IEncoderDecoder
    {
        /// <summary>
        /// Discovery broadcast data as byte structure to send to the CIL.
        /// </summary>
        /// <param name="discoveryBroadcastData">Discovery broadcast data to send to the CIL</param>
        /// <returns>Encoded DiscoveryBroadcastData byte structure</returns>
        byte[] EncodeDiscoveryBroadcastDataToByte(DiscoveryBroadcastData discoveryBroadcastData);

        /// <summary>
        /// Pending files broadcast data as byte structure to send to the CIL.
        /// </summary>
        /// <param name="pendingFilesBroadcastData">Pending files broadcast data to send to the CIL</param>
        /// <returns>Encoded PendingFilesData byte structure</returns>
        byte[] EncodePendingFilesBroadcastDataToByte(PendingFilesData pendingFilesBroadcastData);
        
        /// <summary>
        ///  Decodes the discovery  reply data structure.
        /// </summary>
        /// <param name="discoveryBroadcastReplyData">reply data structure to fill</param>
        /// <param name="repliedData">contains the data byte[]</param>
        /// <param name="count">size of the combined buffer</param>
        void DecodeDiscoveryBroadcastReplyData(DiscoveryBroadcastReplyData discoveryBroadcastReplyData, byte[] repliedData, int count);
        
        /// <summary>
        ///  Decodes the pending files reply data structure.
        /// </summary>
        /// <param name="discoveryBroadcastReplyData">reply data structure to fill</param>
        /// <param name="repliedData">contains the data byte[]</param>
        /// <param name="length">Length to read from the repliedData byte[] structure</param>
        void DecodePendingFilesBroadcastReplyData(PendingFilesReplyData discoveryBroadcastReplyData, byte[] repliedData, int length);
        
        /// <summary>
        /// Authenticates the incoming request against the sent instrument requests.
        /// </summary>
        /// <param name="authenticationID"> SequenceID of the message received as a response to one of the instrument requests.</param>
        /// <returns> True if authenticated or else false.</returns>
        bool AuthenticateInstrumentReply(byte[] authenticationID);

        /// <summary>
        /// Authenticates the incoming request against the sent pending files requests.
        /// </summary>
        /// <param name="authenticationID">SequenceID of the message received as a response to one of the pending files requests.</param>
        /// <returns> True if authenticated or else false.</returns>
        bool AuthenticatePendingFileReply(byte[] authenticationID);
        
        /// <summary>
        /// Encodes the message to forward to the CIL.
        /// </summary>
        /// <param name="id">id of the message to forward to the CIL.</param>
        /// <param name="message">Message to send to the CIL.</param>
        /// <returns>Returns the encoded AriaMxData structure to forward to the CIL</returns>
        AriaMxData EncodeMessagePacket(byte id, byte[] message);

        /// <summary>
        /// decodes the message send by the CIL and reorganizes it into the AriaMxMessagePacket structure.
        /// </summary>
        /// <param name="rawPacket">Raw packet received from the socket.</param>
        /// <param name="Length">Length to read from raw packet.</param>
        /// <returns>This method populates the decoded AriaMxMessage structure and returns</returns>
        List<AriaMxData> DecodeRawMessage(Byte[] rawPacket, int Length);

        /// <summary>
        /// decodes the message send by the CIL and reorganizes it into the AriaMxMessagePacket structure.
        /// </summary>
        /// <param name="rawPacket">Raw packet received from the socket.</param>
        /// <param name="Length">Length to read from raw packet.</param>
        /// <param name="bytesDecoded">Bytes Decoded</param>
        /// <returns>This method populates the decoded AriaMxMessage structure and returns</returns>
        List<AriaMxData> DecodeRawMessage(Byte[] rawPacket, int Length, out int bytesDecoded);

        /// <summary>
        /// Decodes the equipment status for mop, current_operation and error count
        /// </summary>
        /// <param name="ariaMxData">encoded values for mop and current_operation strings and error count.</param>
        /// <param name="ipAddress">ip address of the instrument experiencing the error.</param>
        /// <returns>This method populates the SocketMOPEquipmentStatusEventArgs structure and returns</returns>
        SocketMOPEquipmentStatusEventArgs DecodeEquipmentStatusData(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Decodes the equipment status for dye configuration
        /// </summary>
        /// <param name="ariaMxData">encoded values for dye configurations.</param>
        /// <returns>The list is filled with values decoded from the dye configuration data</returns>
        List<int> DecodeDyeConfigurationStatus(AriaMxData ariaMxData);

        /// <summary>
        /// Function to decode firmware response data
        /// </summary>
        /// <param name="ariaMxData">packet received from instrument</param>
        /// <param name="ipAddress">ip address of the instrument response received from</param>
        SocketFirmwareResponseEventArgs DecodeFirmwareData(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode IDN response
        /// </summary>
        /// <param name="ariaMxData">AriaMx Data received from instrument</param>
        /// <param name="ipAddress">ip address of the instrument</param>
        SocketInstrumentIdentificationEventArgs DecodeInstrumentIdentification(AriaMxData ariaMxData, string ipAddress);
                
        /// <summary>
        /// Decodes the instrument error notification data
        /// </summary>
        /// <param name="ariaMxData">packet received from instrument</param>
        /// <param name="ipAddress">ip address of the instrument error received from</param>
        SocketInstrumentErrorNotificationEventArgs DecodeIntrumentErrorNotification(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Decodes the wells type response
        /// </summary>
        /// <param name="ariaMxData">packet received from instrument</param>
        SocketWellsTypeResponseEventArgs DecodeWellsType(AriaMxData ariaMxData);

        /// <summary>
        /// Function to decode the capture, release, monitor reply
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">ip address of the instrument the response received from</param>
        SocketInstrumentCaptureMonitorReleaseResponseEventArgs DecodeCaptureReleaseConfirmation(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Decodes the Delete Current Experiment Confirmation
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">ip address of the instrument the response received from</param>
        SocketDeleteCurrentExperimentFileResponse DecodeDeleteCurrentExperimentConfirmation(AriaMxData ariaMxData, string ipAddress);
        
        /// <summary>
        /// Function to decode the ftp enable response from Atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">ip address of the instrument the response received from</param>
        SocketFTPEnableResponseEventArgs DecodeFTPEnableResponse(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode the SocketTCPRequest response from Atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">ip address of the instrument the response received from</param>
        SocketTCPResponseEventArgs DecodeTCPResponse(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode the estimated run time response from Atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        SocketEstimatedRunTimeResponseEventArgs DecodeEstimatedRunTimeResponse(AriaMxData ariaMxData);

        /// <summary>
        /// Function to decode the user login response from atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">IP Address</param>
        SocketUserLoginResponseEventArgs DecodeUserLoginResponse(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode CFR User primed response from Atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">Primed Client IP Address</param>
        SocketPrimedUserResponseEventArgs DecodePrimeUserResponse(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode the experiment abort complete response from Atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">IPAddress of the instrument</param>
        SocketExperimentAbortCompleteNotificationEventArgs DecodeExperimentAbortCompleteResponse(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode the run time status response from Atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">IPAddress of the instrument</param>
        SocketRuntimeStatusEventArgs DecodeRunTimeStatus(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode the experiment raw data packet response from the Atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="wellCount">wellCount</param>
        /// <param name="dyeCount">dyeCount</param>
        /// <param name="multipart"> multipart</param>
        SocketExperimentDataPacketEventArgs DecodeExperimentDataPacket(AriaMxData ariaMxData, int wellCount, int dyeCount,ref bool multipart);

        /// <summary>
        /// Function to decode the ftp file response from Atlantis
        /// </summary>
        /// <param name="receivedData">received structure to decode</param>
        /// <param name="processId">process id</param>
        SocketFTPFileResponseEventArgs DecodeFTPFileStatus(AriaMxData receivedData, string processId);

        /// <summary>
        /// Function to decode the Cfr user login response
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">IPAddress of the instrument</param>
        SocketUserLoginResponseEventArgs DecodeCFRUserLoginResponse(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode the copy or delete experiment file response
        /// </summary>
        /// <param name="ariaMxData">received structure to decode</param>
        SocketCopyDeleteExperimentFileResponseEventArgs DecodeCopyDeleteExperimentFileResposne(AriaMxData ariaMxData);

        /// <summary>
        /// Function to decode the Instrument Setting Change Request
        /// </summary>
        /// <param name="ariaMxData">received structure to decode</param>
        /// <param name="ipAddress">Client IP Address</param>
        /// <param name="port">Client Port Value</param>
        /// <returns>returns the SocketInstrumentSettingsChangedEventArgs instance</returns>
        SocketInstrumentSettingsChangedEventArgs DecodeInstrumentSettingsChanged(AriaMxData ariaMxData, string ipAddress, ushort port);

        /// <summary>
        /// Function for Decoding the Instrument Save Completed
        /// </summary>
        /// <param name="ariaMxData">received structure to decode</param>
        /// <param name="ipAddress">Client IP Address</param>
        /// <returns>SocketInstrumentSaveCompletedEventArgs Instance</returns>
        SocketInstrumentSaveCompletedEventArgs DecodeInstrumentSaveCompleted(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode the experiment raw data packet response from the Atlantis
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="wellCount">wellCount</param>
        /// <param name="dyeCount">dyeCount</param>
        /// <param name="multipart"> multipart</param>
        SocketExperimentDataPacketEventArgs DecodeMissingDataPacket(AriaMxData ariaMxData, int wellCount, int dyeCount, ref bool multipart);

        /// <summary>
        /// Function to assign values to SocketRunningFilenameEventArgs
        /// </summary>
        /// <param name="ariaMxData">AriMxData</param>
        /// <param name="ipAddress">IpAddress</param>
        /// <returns>SocketRunningFilenameEventArgs</returns>
        SocketRunningFilenameEventArgs DecodeRunningFileName(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// Function to decode the response of Monitored User response
        /// </summary>
        /// <param name="ariaMxData">instance of AriaMxData which is decoded here</param>
        /// <param name="ipAddress">IPAddress of the instrument</param>
        SocketMonitoredUserResponseEventArgs DecodeMonitoredUserResponse(AriaMxData ariaMxData, string ipAddress);

        /// <summary>
        /// encode the Request to enable or disable Ftp
        /// </summary>
        /// <param name="ftpRequestType">ftpRequestType</param>
        /// <param name="userName">userName</param>
        /// <param name="isEnableFtp">isEnableFtp</param>
        /// <returns>send the bytes to be sent to socket</returns>
        Byte[] EncodeRequestFTPEnableMessage(UInt16 ftpRequestType, string userName, bool isEnableFtp);

        /// <summary>
        /// Encode for Capture Monitor Release Message
        /// </summary>
        /// <param name="isCapture">isCapture</param>
        /// <param name="isMonitor">isMonitor</param>
        /// <param name="isRelease">isRelease</param>
        /// <param name="primedUsername">primedUsername</param>
        /// <param name="primedUserLevel">primedUserLevel</param>
        /// <param name="ipAddress">ipAddress</param>
        /// <param name="connectionPort">connectionPort</param>
        /// <param name="serverMACAddress">serverMACAddress</param>
        /// <param name="processID">processID</param>
        /// <returns>send the bytes to be sent to socket</returns>
        Byte[] EncodeCaptureReleaseMessage(bool isCapture, bool isMonitor, bool isRelease, string primedUsername, UInt16 primedUserLevel,
           String ipAddress, UInt16 connectionPort, String serverMACAddress, UInt16 processID);

        /// <summary>
        /// EncodeSendConfigurationMessage
        /// </summary>
        /// <param name="experimentFilename">experimentFilename</param>
        /// <param name="estimatedRuntime">estimatedRuntime</param>
        /// <returns>EncodedData</returns>
        Byte[] EncodeSendConfigurationMessage(String experimentFilename, int estimatedRuntime);

        /// <summary>
        /// User login request for Atlantis
        /// </summary>
        /// <param name="userName">userName</param>
        /// <param name="password">password</param>
        /// <returns>send the bytes to be sent to socket</returns>
        Byte[] EncodeRequestUserLogin(String userName, String password);

        /// <summary>
        /// Encoding for FTP files.
        /// </summary>
        /// <param name="filePath">filePath</param>
        /// <param name="requestType">requestType</param>
        /// <returns>send the bytes to be sent to the socket</returns>
        Byte[] EncodeFTPFile(String filePath, Int32 requestType);

        /// <summary>
        /// Encoding for CFR User login request.
        /// </summary>
        /// <param name="userName">userName</param>
        /// <param name="userLevel">userLevel</param>
        /// <param name="databaseName">databaseName</param>
        /// <returns>send the bytes to be sent to the socket</returns>
        Byte[] EncodeRequestCFRUserLogin(string userName, int userLevel, string databaseName);

        /// <summary>
        /// Encoding for copying / deleting the experiment file.
        /// </summary>
        /// <param name="userType">userType</param>
        /// <param name="experimentFileName">experimentFileName</param>
        /// <returns>send the bytes to be sent to the socket</returns>
        Byte[] EncodeNotifyCopyDeleteExperimentFile(int userType, string experimentFileName);

        /// <summary>
        /// Encoding for Abort run message
        /// </summary>
        /// <param name="discardData">discardData</param>
        /// <returns>send the bytes to be sent to the socket</returns>
        Byte[] EncodeAbortRunMessage(bool discardData);

        /// <summary>
        /// EncodeRequestExperimentDataPacket
        /// </summary>
        /// <param name="SegmentNumber">SegmentNumber</param>
        /// <param name="ElementNumber">ElementNumber</param>
        /// <param name="RampStepOrCycle">RampStepOrCycle</param>
        /// <returns>encoded data to pass to the client/device</returns>
        byte[] EncodeRequestExperimentDataPacket(Int32 SegmentNumber, Int32 ElementNumber, Int32 RampStepOrCycle);

        /// <summary>
        /// Function to Encode a TCP request
        /// </summary>
        /// <param name="tcpRequestType">TCP Request Type</param>
        /// <param name="message">The message.</param>
        /// <returns>send the bytes to be sent to the socket</returns>
        byte[] EncodeTCPRequest(UInt16 tcpRequestType, byte[] message);
    }
}
