/*
 * Converts between typed application data and the byte payloads exchanged with the instrument.
 * Encode methods build outgoing payloads from fields with fixed widths, masked codes and flag
 * bits. Decode methods read received payloads at fixed offsets into reply objects or event
 * arguments. Stream input first goes through DecodeRawMessage, which splits a buffer into
 * AriaMxData frames that each hold an ID and a payload; each payload is then passed to the
 * matching Decode method. Discovery and pending-files broadcasts are parsed straight from the
 * datagram, and their first three bytes are compared with configured authentication codes. The two
 * experiment-data decoders keep a partly filled packet in a field between calls, so each
 * multi-part packet must start with a part whose offset is zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    #region Message Encoding/Decoding
    /// <summary>
    /// Implements IEncoderDecoder. Instances are not stateless: the experiment-data and
    /// missing-data decoders keep packets under construction in fields, so parts from two
    /// interleaved data streams decoded on one instance would land in the same object.
    /// </summary>
    public class AriaMxMessageEncoderDecoder : IEncoderDecoder
    {
        //Each data packet sent by the instrument contains a reserved byte for each dye segment.
        //When multiple reads are chosen, additional reserved bytes are sent for each read.
        //Thus, to decode an experiment data packet, decoders first need to know how many dyes and wells are included within it.
        //See Section 8.2.5.3 Experiment Data in the SW - Instrument ICD for more detail.
        private const int DATAPACKET_DATASIZE_PER_DYE = 2;
        /// <summary>
        /// With two bytes per well, each dye block in a data packet takes wellCount * 2 + 1 bytes.
        /// GetDataSizePerDye computes this, and the packet decoders use it as the size of one
        /// complete block.
        /// </summary>
        private const int DATAPACKET_RESERVE_BYTE = 1;

        // Masks used to isolate bit fields within the Message Type bytes: the last 2 bits, last 3 bits, and last 4 bits (binary values of 3, 7, and 15, respectively).
        private const byte MASK_LAST2BIT = 3;
        /// <summary>
        /// Keeps bits 0 to 2 only. For example, 0x8B &amp; 7 is 3. It is used for the CFR user
        /// level, the stop type and the run pause status.
        /// </summary>
        private const byte MASK_LAST3BIT = 7;
        /// <summary>
        /// Keeps bits 0 to 3 only. For example, 0x8B &amp; 15 is 11. It separates request and
        /// transaction codes from the flag bits in the same byte, and it extracts the runtime
        /// plateau number.
        /// </summary>
        private const byte MASK_LAST4BIT = 15;

        // Flags used to set/read bits within the Message Type bytes.
        private const int FLAG_ENABLEFTP = 7;
        /// <summary>
        /// These values are bit positions passed to CommunicationUtility.SetBit and IsBitSet, so
        /// their numbering follows those helpers. EncodeCaptureReleaseMessage writes capture,
        /// monitor and release into one byte. The confirmation's first byte is read back with the
        /// same three positions plus the two success positions.
        /// </summary>
        private const int FLAG_CAPTURE = 1;
        private const int FLAG_MONITOR = 2;
        private const int FLAG_RELEASE = 3;
        private const int FLAG_CAPTURE_SUCCESS = 7;
        private const int FLAG_MONITOR_SUCCESS = 8;
        private const int FLAG_RELEASECONFIRMATION_RELEASE = 1;
        private const int FLAG_RELEASECONFIRMATION_SUCCESS = 2;
        /// <summary>
        /// Tested on the first payload byte of both FTP-enable and TCP responses, where the low
        /// four bits of that same byte carry the request or transaction code.
        /// </summary>
        private const int FLAG_FTP_SUCCESS = 8;
        
        // Constant sizes (in Bytes) of various message fields.
        // Most constants indicate encoded byte lengths, but constants that apply to incoming messages will have a "decoded" in the constant name to indicate they relate to decoded message lengths.
        // Note that the MESSAGE_END_LENGTH constant is only relevant for outgoing messages (sent from PC to Instrument).
        // The decoder will need message length constants for incoming messages (sent from Instrument to PC).
        private const int MESSAGE_START_LENGTH = 3;
        /// <summary>
        /// DecodeRawMessage also subtracts this from each incoming frame's size before copying the
        /// payload. As a result, the last two bytes of every multi-byte frame are skipped and never
        /// reach the Decode methods.
        /// </summary>
        private const int MESSAGE_END_LENGTH = 2;
        /// <summary>
        /// Width of every user-name field. It pads or cuts names in the login encoders and sets the
        /// slice length when user names are read from status, login, prime and monitor replies.
        /// </summary>
        private const int MESSAGE_USERNAME_LENGTH = 15;

        /// <summary>
        /// Together with the 15-byte user-name field, this makes every login request payload
        /// exactly 39 bytes, whatever the lengths of the strings passed in.
        /// </summary>
        private const int MESSAGE_PASSWORD_LENGTH = 24;
        /// <summary>
        /// Also used as the width of the remaining-time field in runtime status. That is why the
        /// control-bits byte sits at index 4 of that payload.
        /// </summary>
        private const int MESSAGE_ESTIMATED_RUNTIME_LENGTH = 4;

        /// <summary>
        /// EncodeSendConfigurationMessage places this 36-byte filename after the 4-byte runtime, so
        /// that payload is always 40 bytes.
        /// </summary>
        private const int MESSAGE_EXPERIMENT_FILENAME_LENGTH = 36;
        /// <summary>
        /// Width of the instrument name field in the discovery, pending-files and identification
        /// layouts. The 43-byte discovery layout is the exception and reads only 10 bytes.
        /// </summary>
        private const int MESSAGE_INSTRUMENTNAME_LENGTH = 15;
        private const int MESSAGE_SERIAL_LENGTH = 10;

        /// <summary>
        /// Four bytes per IPv4-style address, subnet mask and gateway in the discovery and
        /// identification layouts.
        /// </summary>
        private const int MESSAGE_IP_LENGTH = 4;
        private const int MESSAGE_MACADDRESS_LENGTH = 6;

        private const int MESSAGE_USER_LEVEL_LENGTH = 1;
        /// <summary>
        /// Width of the length prefix written before the database name in
        /// EncodeRequestCFRUserLogin.
        /// </summary>
        private const int MESSAGE_DATABASE_SIZE_LENGTH = 2;
        /// <summary>
        /// Accumulates a live experiment data packet across its parts. A new object is created only
        /// when a part with offset 0 arrives; later parts update it in place, so every part of one
        /// packet returns the same instance.
        /// </summary>
        private SocketExperimentDataPacketEventArgs m_experimentDataPacket;
        /// <summary>
        /// Plays the same role for recovered packets from DecodeMissingDataPacket. Because it is a
        /// separate field, a recovered packet being rebuilt never receives parts of a live packet,
        /// and the reverse also holds.
        /// </summary>
        private SocketExperimentDataPacketEventArgs m_missingDataPacket;

        #region Private Member
        /// <summary>
        /// Total bytes of all dye blocks in one data packet. For example, 96 wells and 4 dyes give
        /// 193 * 4 = 772 bytes.
        /// </summary>
        private int GetDataBlockLength(int wellCount, int dyeCount)
        {
            int dataSizePerDye = GetDataSizePerDye(wellCount);

            return dataSizePerDye * dyeCount;
        }

        /// <summary>
        /// One dye block is an index byte followed by two bytes per well. For 96 wells that is 96 *
        /// 2 + 1 = 193 bytes; for 16 wells it is 33.
        /// </summary>
        private int GetDataSizePerDye(int wellCount)
        {
            return wellCount * DATAPACKET_DATASIZE_PER_DYE + DATAPACKET_RESERVE_BYTE;
        }

        /// <summary>
        /// Returns the slice of data from startIndex for length bytes; the caller supplies both
        /// bounds.
        /// </summary>
        private byte[] GetInstrumentStatus(byte[] data, int startIndex, int length)
        {
            return CommunicationUtility.GetPortionOfBytesArray(data, startIndex, length);
        }
        #endregion

        #region Public Functions

        #region Encode Message and Check Instrument Response

        // Throughout this class, "exchange ID" is used when it would be ambiguous to just say "instrument ID" (as the instruction set does).
        // This is because "instrument ID" also refers to an identification string that can be queried from the Instrument.
        // Exchange IDs are used to confirm that the correct message is being responded to by the Instrument.
        // Unless otherwise noted, exchange IDs are expected to be sent by the PC and returned by the instrument, unaltered.
        // There is no need to decode exchange IDs for outgoing messages from the PC, as the exchange IDs themselves dictate how the message is encoded.
        // However, Exchange IDs do need to be decoded for incoming messages from the instrument, as the exchange ID is necessary to properly interpret the returned message(and identify the instrument that sent it).

        /// <summary>
        /// Confirm that a DiscoverBroadcastReply message was received and that its exchange ID matches the expected ID
        /// </summary>
        /// <param name="authenticationID"> The identifier of the instrument broadcast message.</param>
        /// <returns>Confirmation that response was received and has the expected exchange id.</returns>
        public bool AuthenticateInstrumentReply(byte[] authenticationID)
        {
            // SequenceEqual needs the same length and the same bytes in the same order. A reply ID
            // that is longer or shorter than the configured code fails, and a null argument throws
            // ArgumentNullException.
            return authenticationID.SequenceEqual(CommunicatorConfiguration.AUTHENTICATION_DISCOVERY_REPLY_CODE);
        }

        /// <summary>
        /// Confirm that a PendingFilesData message was received and that its exchange ID matches the expected ID
        /// </summary>
        /// <param name="authenticationID"> The identifier of the pending file broadcast message.</param>
        /// <returns>Confirmation that response was received and has the expected exchange id.</returns>
        public bool AuthenticatePendingFileReply(byte[] authenticationID)
        {
            // Same comparison as the discovery check, against the pending-files reply code.
            // DecodePendingFilesBroadcastReplyData uses its result to ignore foreign datagrams.
            return authenticationID.SequenceEqual(CommunicatorConfiguration.AUTHENTICATION_PENDINGFILES_REPLY_CODE);
        }

        /// <summary>
        /// Confirm that a DiscoverBroadcast message includes the expected exchange ID
        /// </summary>
        /// <param name="authenticationID">The exchange id to be used by the instrument broadcast message.</param>
        /// <returns>Confirmation that message has the expected exchange id.</returns>
        public bool AuthenticateDiscoveryRequest(byte[] authenticationID)
        {
            // Same element-by-element comparison, against the discovery request code.
            return authenticationID.SequenceEqual(CommunicatorConfiguration.AUTHENTICATION_DISCOVERY_REQUEST_CODE);
        }

        /// <summary>
        /// Confirm that a PendingFilesData message includes the expected exchange ID
        /// </summary>
        /// <param name="authenticationID">The exchange id to be used by the instrument broadcast message.</param>
        /// <returns>Confirmation that message has the expected exchange id.</returns>
        public bool AuthenticatePendingFileRequest(byte[] authenticationID)
        {
            // Same element-by-element comparison, against the pending-files request code.
            return authenticationID.SequenceEqual(CommunicatorConfiguration.AUTHENTICATION_PENDINGFILES_REQUEST_CODE);
        }
        #endregion

        /// <summary>
        /// The broadcast decoders call this with start 0 and MESSAGE_START_LENGTH to take the
        /// three-byte authentication ID at the front of a datagram.
        /// </summary>
        private byte[] GetRepliedAuthenticationID(byte[] data, int startIndex, int length)
        {
            return CommunicationUtility.GetPortionOfBytesArray(data, startIndex, length);
        }

        /// <summary>
        /// The payload is the authentication ID bytes followed by the parsed address bytes. An IPv4
        /// string adds 4 bytes and an IPv6 string adds 16. A string that IPAddress.Parse cannot
        /// read throws FormatException.
        /// </summary>
        public byte[] EncodeDiscoveryBroadcastDataToByte(DiscoveryBroadcastData discoveryBroadcastData)
        {
            List<byte> dataInBytes = new List<byte>();

            dataInBytes.AddRange(discoveryBroadcastData.InstrumentAuthenticationID);
            IPAddress ip = IPAddress.Parse(discoveryBroadcastData.InstrumentIPAddress);
            dataInBytes.AddRange(ip.GetAddressBytes());

            return dataInBytes.ToArray();
        }

        /// <summary>
        /// Same layout as the discovery broadcast: the authentication ID, then the raw address
        /// bytes parsed from InstrumentIPAddress.
        /// </summary>
        public byte[] EncodePendingFilesBroadcastDataToByte(PendingFilesData pendingFilesBroadcastData)
        {
            List<byte> dataInBytes = new List<byte>();

            dataInBytes.AddRange(pendingFilesBroadcastData.InstrumentAuthenticationID);
            IPAddress ip = IPAddress.Parse(pendingFilesBroadcastData.InstrumentIPAddress);
            dataInBytes.AddRange(ip.GetAddressBytes());

            return dataInBytes.ToArray();
        }

        public AriaMxData EncodeMessagePacket(byte id, byte[] message)
        {
            // A null message is replaced with an empty array, so frames built here never carry a
            // null MessageString.
            if (message == null)
                message = new byte[0];

            return new AriaMxData { ID = id, MessageString = message };
        }

        /// <summary>
        /// Create a byte array containing the FTP transaction code, parameter setting, and user name in the format indicated in the Instrument ICD
        /// </summary>
        /// <param name="ftpRequestType">File to upload or download during this transaction.  Can include Experiment (0x1), Results (0x2), AssayDefinition (0x4), and Setup (0x8).</param>
        /// <param name="userName">The name of the user the PC application has currently logged in as.</param>
        /// <param name="isEnableFTP">True to enable FTP functionality or false to disable FTP functionality.</param>
        /// <returns>The encoded FTP transaction code parameter and user name.</returns>
        public byte[] EncodeRequestFTPEnableMessage(ushort ftpRequestType, string userName, bool isEnableFTP)
        {
            // A capacity of 21 covers the one code byte plus the 20-byte name field that follows
            // it.
            List<byte> dataInBytes = new List<byte>(21);
            // Only the low four bits of the request type survive; for example, 0x12 becomes 0x02.
            // The enable flag is then set or cleared in the same byte, so the request code and the
            // flag share it.
            byte transactionCodeAndParameter = (byte)(ftpRequestType & MASK_LAST4BIT);
            transactionCodeAndParameter = CommunicationUtility.SetBit(transactionCodeAndParameter, FLAG_ENABLEFTP, isEnableFTP);
            dataInBytes.Add(transactionCodeAndParameter);

            // Create process ID string so the client can be uniquely identified in the client list
            string processID = Process.GetCurrentProcess().Id.ToString();

            // The user name and the process ID string are joined and share the single 20-byte
            // field. For example, a name followed by the process ID 4321 is converted as one
            // string.
            dataInBytes.AddRange(CommunicationUtility.ConvertStringToByteArray(userName + processID, 20));

            return dataInBytes.ToArray();
        }

        /// <summary>
        /// Create a byte array using the capture and monitor parameters, IP address, and MAC address in the format indicated in the Instrument ICD.
        /// </summary>
        public byte[] EncodeCaptureReleaseMessage(bool isCapture, bool isMonitor, bool isRelease, string primedUsername, ushort primedUserLevel, string ipAddress, ushort connectionPort, string serverMACAddress, ushort processID)
        {
            List<byte> dataInBytes = new List<byte>();
            // Starting from zero means only the requested mode bits end up set. Several modes can
            // be set together when more than one flag is true.
            byte bitSet = 0;

            bitSet = CommunicationUtility.SetBit(bitSet, FLAG_CAPTURE, isCapture);
            bitSet = CommunicationUtility.SetBit(bitSet, FLAG_MONITOR, isMonitor);
            bitSet = CommunicationUtility.SetBit(bitSet, FLAG_RELEASE, isRelease);

            dataInBytes.Add(bitSet);

            //The server IP address is always needed to capture an Instrument
            //so that the Instrument can send data and status back to that IP address.
            //A non-exclusive server is required to be in either Capture or Monitor mode to
            //receive experiment data.  When the MODE of the server is “Release Control”,
            //the Instrument will ignore the IP Address and all other message contents.
            //If released, the server program can always capture control by
            //sending MODE “CAPTURE CONTROL” or “MONITOR INSTRUMENT” message.

            IPAddress localIP = CommunicationUtility.LocalIPAddress();
            if (localIP == null)
            {
                // When no local address is found, the method returns null instead of a payload, so
                // callers need to check before sending.
                return null;
            }
            // After the mode byte come the local address bytes, then the process ID high byte and
            // low byte, then the MAC address bytes. An IPv4 address contributes 4 bytes.
            byte[] ipBytes = localIP.GetAddressBytes();
            dataInBytes.AddRange(ipBytes);
            // A ushort fits exactly in two bytes, sent high byte first. For example, 0x1234 goes
            // out as 0x12 then 0x34.
            dataInBytes.Add(CommunicationUtility.HiByte(processID));
            dataInBytes.Add(CommunicationUtility.LoByte(processID));

            byte[] byteArrayMACAddress = CommunicationUtility.GetMACAddress();
            // The MAC bytes are appended exactly as GetMACAddress returns them, at the end of the
            // payload.
            dataInBytes.AddRange(byteArrayMACAddress);

            return dataInBytes.ToArray();
        }

        public byte[] EncodeSendConfigurationMessage(string experimentFilename, int estimatedRuntime)
        {
            List<byte> dataInBytes = new List<byte>();

            // The runtime goes first as a 4-byte integer, then the filename in its fixed 36-byte
            // field.
            dataInBytes.AddRange(CommunicationUtility.ConvertIntToByteArray(estimatedRuntime, MESSAGE_ESTIMATED_RUNTIME_LENGTH));
            dataInBytes.AddRange(CommunicationUtility.ConvertStringToByteArray(experimentFilename, MESSAGE_EXPERIMENT_FILENAME_LENGTH));

            return dataInBytes.ToArray();
        }

        /// <summary>
        /// Create a byte array containing the username and password in the format indicated in the Instrument ICD.
        /// </summary>
        /// <param name="userName">The name of the user the PC application will try to log in as.</param>
        /// <param name="password">The encrypted password for the user being logged into.</param>
        /// <returns>The byte array containing an encoded request message to the server.</returns>
        public byte[] EncodeRequestUserLogin(string userName, string password)
        {
            // Both fields have fixed widths, so the payload is always 39 bytes and the capacity
            // matches it.
            List<byte> dataInBytes = new List<byte>(MESSAGE_USERNAME_LENGTH + MESSAGE_PASSWORD_LENGTH);
            dataInBytes.AddRange(CommunicationUtility.ConvertStringToByteArray(userName, MESSAGE_USERNAME_LENGTH));
            dataInBytes.AddRange(CommunicationUtility.ConvertStringToByteArray(password, MESSAGE_PASSWORD_LENGTH));

            return dataInBytes.ToArray();
        }


        /// <summary>
        /// Create a byte array containing the FTP transaction code and fiename in the format indicated in the Instrument ICD.
        /// </summary>
        /// <param name="filePath">File that will be uploaded or downloaded.</param>
        /// <param name="requestType">0x02 to download, 0x03 to upload, or 0x04 to get file list.</param>
        /// <returns>The encoded FTP request byte array.</returns>
        public byte[] EncodeFTPFile(string filePath, int requestType)
        {
            // Only the low two bits of requestType are kept, so 0x02 stays 2 and 0x03 stays 3.
            byte transactionCodeOnly = (byte)(requestType & MASK_LAST2BIT);
            // Forward slashes become backslashes before encoding, so callers may pass either
            // separator.
            filePath = filePath.Replace('/', '\\');
            var utf8 = new UTF8Encoding();
            List<byte> dataInBytes = new List<byte>();
            dataInBytes.Add(transactionCodeOnly);
            // The path is appended as raw UTF-8 after the code byte. No length prefix or
            // terminator is added here.
            dataInBytes.AddRange(utf8.GetBytes(filePath));

            return dataInBytes.ToArray();
        }

        /// <summary>
        /// Create a byte array containing the username, user level, and database name in the format indicated in the Instrument ICD.
        /// </summary>
        /// <param name="userName">The CFR user name to log into the database with.</param>
        /// <param name="userLevel">The level associated with the user being logged in.</param>
        /// <param name="databaseName">The name of the database the user would like to log into.</param>
        /// <returns>The encoded user name, level, and database name.</returns>
        public byte[] EncodeRequestCFRUserLogin(string userName, int userLevel, string databaseName)
        {
            var utf8 = new UTF8Encoding();
            List<byte> dataInBytes = new List<byte>();
            dataInBytes.AddRange(CommunicationUtility.ConvertStringToByteArray(userName, MESSAGE_USERNAME_LENGTH));
            // The user level is cut to its low three bits: 0 through 7 pass unchanged, and 9
            // becomes 1.
            dataInBytes.Add((byte)(userLevel & MASK_LAST3BIT));
            // The two-byte length field holds databaseName.Length, the count of UTF-16 characters.
            // It comes before the UTF-8 bytes of the name.
            dataInBytes.AddRange(CommunicationUtility.ConvertIntToByteArray(databaseName.Length, MESSAGE_DATABASE_SIZE_LENGTH));
            dataInBytes.AddRange(utf8.GetBytes(databaseName));

            return dataInBytes.ToArray();
        }

        /// <summary>
        /// Create a byte array containing the user type and file name for a copy or delete operation in the format indicated in the Instrument ICD.
        /// </summary>
        /// <param name="userType">The type of user doing the operation.</param>
        /// <param name="experimentFileName">The file path and file name of the file beinging operated on.</param>
        /// <returns>The encoded user type and file name for a copy or delete operation.</returns>
        public byte[] EncodeNotifyCopyDeleteExperimentFile(int userType, string experimentFileName)
        {
            var utf8 = new UTF8Encoding();
            // Names longer than 255 characters are cut to their first 255 before encoding. Shorter
            // names are used as given.
            string fileSpec = experimentFileName.Length > 255 ? experimentFileName.Substring(0, 255) : experimentFileName;
            List<byte> dataInBytes = new List<byte>();
            // The user type keeps only its low two bits, so values 0 to 3 pass and 5 becomes 1.
            // The UTF-8 file spec follows with no length field.
            dataInBytes.Add((byte)(userType & MASK_LAST2BIT));
            dataInBytes.AddRange(utf8.GetBytes(fileSpec));

            return dataInBytes.ToArray();
        }

        /// <summary>
        /// Create a byte array containings the abort run parameter in the format indicated in the Instrument ICD.
        /// </summary>
        /// <param name="discardData">Whether or not to discard data from the currently running experiment. True to discard acquired data(abort run), false to save acquired data(stop run).</param>
        /// <returns>The encoded abort run type byte array.</returns>
        public byte[] EncodeAbortRunMessage(bool discardData)
        {
            // The payload is one byte: 1 discards the acquired data, and 0 keeps it.
            if (discardData) // stop with discard data(abort run)
                return new byte[] { 1 };
            else
            {
                var data = new byte[1];
                data[0] = 0x00;
                return data;
            }
        }

        /// <summary>
        /// Builds four bytes. Segment and element are each cast to byte, so only their low eight
        /// bits are sent; for example, 260 becomes 4. RampStepOrCycle follows as a two-byte
        /// integer.
        /// </summary>
        public byte[] EncodeRequestExperimentDataPacket(int SegmentNumber, int ElementNumber, int RampStepOrCycle)
        {
            List<byte> dataInBytes = new List<byte>(5);
            dataInBytes.Add((byte)SegmentNumber);
            dataInBytes.Add((byte)ElementNumber);
            dataInBytes.AddRange(CommunicationUtility.ConvertIntToByteArray(RampStepOrCycle,2));

            return dataInBytes.ToArray();
        }

        /// <summary>
        /// Create a byte array containing the FTP requst code and parameter in the format indicated in the Instrument ICD.
        /// </summary>
        /// <param name="tcpRequestType">Can include Runtime Status and Configuration/Verification File Request.</param>
        /// <param name="message">The message to include in addition to code and parameter setting.  For example,
        /// in the EstimatedRuntime TCP request, only the setting is included as this is all that is required.</param>
        /// <returns>The encoded TCP request type and message byte array.</returns>
        public byte[] EncodeTCPRequest(ushort tcpRequestType, byte[] message)
        {
            List<byte> dataInBytes = new List<byte>();
            // Only the low four bits of the request type are sent in the leading byte.
            byte requestOnly = (byte)(tcpRequestType & MASK_LAST4BIT);
            
            dataInBytes.Add(requestOnly);
            // The message is appended unchanged after the code byte. List.AddRange throws
            // ArgumentNullException if it is null; EncodeMessagePacket, by contrast, substitutes
            // an empty array.
            dataInBytes.AddRange(message);

            return dataInBytes.ToArray();
        }
        #endregion

        #region Decoding Raw Data

        /// <summary>
        /// Fills the given reply object from a discovery reply datagram, choosing the layout by
        /// byte count: 66, 49 or 43. Any other count leaves the object unchanged. All layouts share
        /// these offsets: 0-2 authentication ID, 3-6 address, 7-10 subnet mask, 11-14 gateway,
        /// 15-20 MAC, 21-22 port.
        /// </summary>
        public void DecodeDiscoveryBroadcastReplyData(DiscoveryBroadcastReplyData discoveryBroadcastReplyData, byte[] data, int count)
        {
            byte[] authenID = GetRepliedAuthenticationID(data, 0, MESSAGE_START_LENGTH);

            AuthenticateInstrumentReply(authenID);

            if (count == 66)
            {
                // The 66-byte layout adds firmware versions at 48-53, minimum PC versions at 54-59
                // and an application version from byte 60 to the end.
                discoveryBroadcastReplyData.InstrumentAuthenticationID = authenID;
                discoveryBroadcastReplyData.InstrumentIPAddress = CommunicationUtility.GetIPAddressFormat(data, 3, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentSubnetMask = CommunicationUtility.GetIPAddressFormat(data, 7, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentGatewayMask = CommunicationUtility.GetIPAddressFormat(data, 11, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentMACAddress = CommunicationUtility.GetPhysicalAddressFormat(data, 15, MESSAGE_MACADDRESS_LENGTH).ToString();
                // BitConverter reads the two port bytes in host byte order, not through MakeWord
                // like the other two-byte fields.
                discoveryBroadcastReplyData.InstrumentCommunicationPort = (ushort)BitConverter.ToInt16(data, 21);
                // In the 66- and 49-byte layouts the name takes bytes 23-37 and the serial number
                // bytes 38-47. Both decoded strings pass through RemoveStringTerminator.
                discoveryBroadcastReplyData.InstrumentIdentificationString = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(data, 23, MESSAGE_INSTRUMENTNAME_LENGTH));
                discoveryBroadcastReplyData.InstrumentSerialNumber = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(data, 38, MESSAGE_SERIAL_LENGTH));
                // Major and minor version numbers are single bytes. The year-month and revision
                // values each combine two bytes through MakeDword.
                discoveryBroadcastReplyData.FWMajorVersion = data[48];
                discoveryBroadcastReplyData.FWMinorVersion = data[49];
                discoveryBroadcastReplyData.FWYearMonthRelease = CommunicationUtility.MakeDword(data[50], data[51]);
                discoveryBroadcastReplyData.FWDateRevision = CommunicationUtility.MakeDword(data[52], data[53]);
                discoveryBroadcastReplyData.MinPCMajorVersion = data[54];
                discoveryBroadcastReplyData.MinPCMinorVersion = data[55];
                discoveryBroadcastReplyData.MinPCYearMonthRelease = CommunicationUtility.MakeDword(data[56], data[57]);
                discoveryBroadcastReplyData.MinPCDateRevision = CommunicationUtility.MakeDword(data[58], data[59]);
                // For a count of 66 this reads the six bytes 60-65 as ASCII.
                discoveryBroadcastReplyData.ApplicationVersion = CommunicationUtility.RemoveStringTerminator(Encoding.ASCII.GetString(data, 60, count - 60));//remove all null character
            }
            else if (count == 49)
            {
                // Uses the same offsets as the first 48 bytes of the 66-byte layout, without any
                // version fields.
                discoveryBroadcastReplyData.InstrumentAuthenticationID = authenID;
                discoveryBroadcastReplyData.InstrumentIPAddress = CommunicationUtility.GetIPAddressFormat(data, 3, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentSubnetMask = CommunicationUtility.GetIPAddressFormat(data, 7, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentGatewayMask = CommunicationUtility.GetIPAddressFormat(data, 11, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentMACAddress = CommunicationUtility.GetPhysicalAddressFormat(data, 15, MESSAGE_MACADDRESS_LENGTH).ToString();
                discoveryBroadcastReplyData.InstrumentCommunicationPort = (ushort)BitConverter.ToInt16(data, 21);
                discoveryBroadcastReplyData.InstrumentIdentificationString = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(data, 23, MESSAGE_INSTRUMENTNAME_LENGTH));
                discoveryBroadcastReplyData.InstrumentSerialNumber = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(data, 38, MESSAGE_SERIAL_LENGTH));
            }
            else if (count == 43)
            {
                // In the 43-byte layout the name field is only 10 bytes (23-32), so the serial
                // number starts at 33 and ends at 42.
                discoveryBroadcastReplyData.InstrumentAuthenticationID = authenID;
                discoveryBroadcastReplyData.InstrumentIPAddress = CommunicationUtility.GetIPAddressFormat(data, 3, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentSubnetMask = CommunicationUtility.GetIPAddressFormat(data, 7, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentGatewayMask = CommunicationUtility.GetIPAddressFormat(data, 11, MESSAGE_IP_LENGTH);
                discoveryBroadcastReplyData.InstrumentMACAddress = CommunicationUtility.GetPhysicalAddressFormat(data, 15, MESSAGE_MACADDRESS_LENGTH).ToString();
                discoveryBroadcastReplyData.InstrumentCommunicationPort = (ushort)BitConverter.ToInt16(data, 21);
                discoveryBroadcastReplyData.InstrumentIdentificationString = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(data, 23, 10));
                discoveryBroadcastReplyData.InstrumentSerialNumber = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(data, 33, MESSAGE_SERIAL_LENGTH));
            }
        }

        /// <summary>
        /// Reads a status payload of at least 12 bytes, plus an optional user and database tail.
        /// Bytes 0-2 hold bit flags read through ToBitArray, bytes 4-7 form a 32-bit time value,
        /// and bytes 8-11 carry the CFR and non-CFR pending-file counts.
        /// </summary>
        public SocketMOPEquipmentStatusEventArgs DecodeEquipmentStatusData(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            EquipmentStatusData equipmentStatusData = new EquipmentStatusData();
            equipmentStatusData.ServerIPAddress = ipAddress;

            // Bit indexes are those of the BitArray returned by ToBitArray; bit 0 of byte 0 is not
            // read.
            BitArray BitArrayData0 = CommunicationUtility.ToBitArray(rawData[0]);
            equipmentStatusData.DataAvailable = BitArrayData0[1];
            equipmentStatusData.AccessDoorClosed = BitArrayData0[2];
            equipmentStatusData.HomePositionInSet = BitArrayData0[3];
            equipmentStatusData.DetectorAccessPositionPresent = BitArrayData0[4];
            equipmentStatusData.InitializeInProgress = BitArrayData0[5];
            equipmentStatusData.HardwareTesting = BitArrayData0[6];
            equipmentStatusData.ExperimentInProgress = BitArrayData0[7];

            BitArray BitArrayData1 = CommunicationUtility.ToBitArray(rawData[1]);
            // Byte 1 supplies the availability and client flags from bits 0-4 and the assay flag
            // from bit 6.
            equipmentStatusData.InstrumentAvailable = BitArrayData1[0];
            equipmentStatusData.PrimedClient = BitArrayData1[1];
            equipmentStatusData.MonitoredAvailable = BitArrayData1[2];
            equipmentStatusData.MonitoredClient = BitArrayData1[3];
            equipmentStatusData.AssayDefinitionDefined = BitArrayData1[6];
            equipmentStatusData.MonitoredAllow = BitArrayData1[4];

            BitArray BitArrayData2 = CommunicationUtility.ToBitArray(rawData[2]);
            // Byte 2 holds two flags in bits 6 and 7 and, lower down, the diagnostic type read
            // below.
            equipmentStatusData.InstrumentInitFault = BitArrayData2[7];
            equipmentStatusData.LowDiskSpace = BitArrayData2[6];

            int Byte4 = rawData[4];
            int Byte5 = rawData[5];
            int Byte6 = rawData[6];
            int Byte7 = rawData[7];

            // Bytes 4-7 are joined most significant first. For example, 00 01 00 02 gives a high
            // part of 1, a low part of 2 and a time of 65538.
            int ComputerTimeHigh = (Byte4 << 8) + Byte5;
            int ComputerTimeLow = (Byte6 << 8) + Byte7;
            int ComputerTime = (ComputerTimeHigh << 16) + ComputerTimeLow;


            //Give more context on why request it should be triggered as status is run or diagnostic
            byte typeOfRun = rawData[2];
            // Takes the low three bits of byte 2. For example, 0xC5 gives a diagnostic type of 5
            // and also has the two flags above set.
            equipmentStatusData.DiagnosticType = typeOfRun & 0x7;

            // Each pending count is one word built from two bytes through MakeWord.
            equipmentStatusData.CFRPendingFiles = CommunicationUtility.MakeWord(rawData[8], rawData[9]);
            equipmentStatusData.NonCFRPendingFiles = CommunicationUtility.MakeWord(rawData[10], rawData[11]);

            // The user tail starts at byte 12: type at 12, level at 13, a 15-byte user name at
            // 14-28 and a two-byte database name size at 29-30.
            if (rawData.Length > 12)
            {
                equipmentStatusData.UserType = rawData[12];
                equipmentStatusData.UserLevel = rawData[13];
                equipmentStatusData.UserName = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(rawData, 14, MESSAGE_USERNAME_LENGTH));

                int nameSize = CommunicationUtility.MakeWord(rawData[29], rawData[30]);
                // The database name is read only when its size is positive and fits in the bytes
                // after offset 31; otherwise it is empty. A 40-byte payload allows up to 9.
                if (nameSize > 0 && nameSize <= rawData.Length - 31)
                    equipmentStatusData.DatabaseName = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(rawData, 31, nameSize));
                else
                    equipmentStatusData.DatabaseName = string.Empty;
            }

            // Many of these arguments are booleans of the same type, so their order must follow
            // the constructor's parameter order exactly.
            SocketMOPEquipmentStatusEventArgs ret = new SocketMOPEquipmentStatusEventArgs(equipmentStatusData.ServerIPAddress,
                equipmentStatusData.AccessDoorClosed,
                equipmentStatusData.HomePositionInSet,
                equipmentStatusData.DetectorAccessPositionPresent,
                equipmentStatusData.InitializeInProgress,
                equipmentStatusData.HardwareTesting,
                equipmentStatusData.ExperimentInProgress,
                equipmentStatusData.InstrumentAvailable,
                equipmentStatusData.PrimedClient,
                equipmentStatusData.MonitoredAvailable,
                equipmentStatusData.MonitoredClient,
                equipmentStatusData.MonitoredAllow,
                equipmentStatusData.DataAvailable,
                equipmentStatusData.AssayDefinitionDefined,
                equipmentStatusData.ReadyToRun,
                equipmentStatusData.InstrumentInitFault,
                equipmentStatusData.DataByte,
                ComputerTime,
                equipmentStatusData.CFRPendingFiles,
                equipmentStatusData.NonCFRPendingFiles,
                equipmentStatusData.UserType,
                equipmentStatusData.UserLevel,
                equipmentStatusData.UserName,
                equipmentStatusData.DatabaseName,
                equipmentStatusData.DiagnosticType,
                equipmentStatusData.LowDiskSpace
                );

            return ret;
        }

        /// <summary>
        /// Splits a received buffer into frames. IDs 0xF1, 0xF0, 0xAA and 0xFF stand alone as
        /// one-byte frames with no payload. Any other first byte starts a frame of at least 5 bytes
        /// whose bytes 1-2 give its total size.
        /// </summary>
        public List<AriaMxData> DecodeRawMessage(byte[] rawMessage, int length)
        {
            List<AriaMxData> result = new List<AriaMxData>();
            // Only the first length bytes are copied, into a working list consumed from the front
            // as frames are taken off.
            List<byte> messages = new List<byte>(CommunicationUtility.GetPortionOfBytesArray(rawMessage, 0, length));
            while (messages.Count > 0)
            {
                AriaMxData data = new AriaMxData();
                if ((messages[0] == 0xf1) ||
                    (messages[0] == 0xf0) ||
                    (messages[0] == 0xaa) ||
                    (messages[0] == 0xff))
                {
                    // A one-byte frame has only its ID set; MessageSize and MessageString are left
                    // unassigned.
                    data.ID = messages[0];
                    messages.RemoveAt(0);                   
                    result.Add(data);
                }
                else if (messages.Count >= 5)
                {                    
                    data.ID = messages[0];
                    // MessageSize counts the 3-byte start and the 2-byte end. A size of 10 gives a
                    // 5-byte payload at indexes 3-7 and removes all 10 bytes.
                    data.MessageSize = CommunicationUtility.MakeWord(messages[1], messages[2]);
           
                    // A size under 5, or larger than the bytes left, stops parsing. The remainder
                    // is logged and dropped, and the frames already decoded are still returned.
                    if (data.MessageSize >= MESSAGE_START_LENGTH + MESSAGE_END_LENGTH && messages.Count >= data.MessageSize)
                    {
                        data.MessageString = messages.GetRange(MESSAGE_START_LENGTH, data.MessageSize - MESSAGE_START_LENGTH - MESSAGE_END_LENGTH).ToArray();
                        messages.RemoveRange(0, data.MessageSize);
                        result.Add(data);
                    }
                    else
                    {
                        Logger.LogToTemp(string.Format("msg.Count({0}) does not contain at least <data.MessageSize>({1}) bytes", messages.Count, data.MessageSize));
                        messages.Clear();
                    }
                }
                else
                {
                    // Fewer than five bytes that do not begin with a one-byte ID cannot hold a
                    // frame header, so they are dropped.
                    Logger.LogToTemp(string.Format("msg.Count({0}) is less than minimum size of AriaMx data", messages.Count));
                    messages.Clear();
                }
            }

            return result;
        }

        /// <summary>
        /// Parses exactly like the other overload and also reports, in bytesDecoded, how many
        /// leading bytes formed complete frames. Dropped bytes are not counted. A caller can
        /// therefore keep the bytes from bytesDecoded to length, such as a frame cut off at the end
        /// of a read, and parse them again with more data.
        /// </summary>
        public List<AriaMxData> DecodeRawMessage(byte[] rawMessage, int length, out int bytesDecoded)
        {
            List<AriaMxData> result = new List<AriaMxData>();

            List<byte> messages = new List<byte>(CommunicationUtility.GetPortionOfBytesArray(rawMessage, 0, length));
            bytesDecoded = 0;
            while (messages.Count > 0)
            {
                AriaMxData data = new AriaMxData();
                if ((messages[0] == 0xf1) ||
                    (messages[0] == 0xf0) ||
                    (messages[0] == 0xaa) ||
                    (messages[0] == 0xff))
                {
                    data.ID = messages[0];
                    messages.RemoveAt(0);
                    result.Add(data);
                    // A one-byte frame adds one to the consumed count.
                    bytesDecoded += 1;
                }
                else if (messages.Count >= 5)
                {
                    data.ID = messages[0];
                    data.MessageSize = CommunicationUtility.MakeWord(messages[1], messages[2]);

                    if (data.MessageSize >= MESSAGE_START_LENGTH + MESSAGE_END_LENGTH && messages.Count >= data.MessageSize)
                    {
                        data.MessageString = messages.GetRange(MESSAGE_START_LENGTH, data.MessageSize - MESSAGE_START_LENGTH - MESSAGE_END_LENGTH).ToArray();
                        messages.RemoveRange(0, data.MessageSize);
                        result.Add(data);
                        // A full frame adds its whole MessageSize, including the two end bytes
                        // skipped in the payload.
                        bytesDecoded += data.MessageSize;
                    }
                    else
                    {
                        Logger.LogToTemp(string.Format("msg.Count({0}) does not contain at least <data.MessageSize>({1}) bytes", messages.Count, data.MessageSize));
                        messages.Clear();
                    }
                }
                else
                {
                    Logger.LogToTemp(string.Format("msg.Count({0}) is less than minimum size of AriaMx data", messages.Count));
                    messages.Clear();
                }
            }

            return result;
        }

        /// <summary>
        /// Each payload byte becomes one list entry, in the same order; an empty payload gives an
        /// empty list.
        /// </summary>
        public List<int> DecodeDyeConfigurationStatus(AriaMxData ariaMxData)
        {
            List<int> resultList = new List<int>();
            foreach (byte singleByte in ariaMxData.MessageString)
            {
                resultList.Add(singleByte);
            }

            return resultList;
        }

        /// <summary>
        /// Receive the Instrument’s Firmware Version number.  Major and minor numbers are returned as single digit.
        /// Year/Month and Revision numbers are returned as four digit number with leadings 0's.
        /// </summary>
        /// <param name="ariaMxData">the message data from instrument of type AriMxData</param>
        /// <param name="IpAddress">ip of the instrument</param>
        /// <returns>SocketFirmwareResponseEventArgs with the response of the instrument</returns>
        public SocketFirmwareResponseEventArgs DecodeFirmwareData(AriaMxData ariaMxData, string IpAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            // Major and minor versions are the decimal text of single bytes; for example, 3 gives
            // "3".
            string majorVersion = Convert.ToString(rawData[0]);
            string minorVersion = Convert.ToString(rawData[1]);

            // "{0,4:D4}" zero-pads to four digits, so a word of 305 gives "0305". Values above
            // 9999 keep all their digits.
            string yearMonthRelease = string.Format("{0,4:D4}", CommunicationUtility.MakeWord(rawData[2], rawData[3]));
            string dateRevision = string.Format("{0,4:D4}", CommunicationUtility.MakeWord(rawData[4], rawData[5]));

            return new SocketFirmwareResponseEventArgs(IpAddress, majorVersion, minorVersion, yearMonthRelease, dateRevision);
        }

        /// <summary>
        /// Get instrument identification
        /// </summary>
        /// <param name="ariaMxData">the message data from instrument of type AriMxData</param>
        /// <param name="IpAddress">ip of the instrument</param>
        /// <returns>SocketInstrumentIndentificationEventArgs with the informations of the instrument</returns>
        public SocketInstrumentIdentificationEventArgs DecodeInstrumentIdentification(AriaMxData ariaMxData, string IpAddress)
        {
            SocketInstrumentIdentificationEventArgs ret = null;

            List<byte> msgArray = new List<byte>(ariaMxData.MessageString);

            // Payloads shorter than 43 bytes give a placeholder: the address serves as both
            // address and name, the other strings are empty and all eight version numbers are
            // zero.
            if (ariaMxData.MessageString.Count() < 43)
            {
                return ret = new SocketInstrumentIdentificationEventArgs(IpAddress, IpAddress.ToString(),
                     string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0, 0, 0);
            }
            // The Cut calls run in the payload's field order: name, serial, MAC, address, subnet
            // mask, gateway, then a six-byte ASCII application version.
            string insName = CommunicationUtility.CutHexByteToString(msgArray, MESSAGE_INSTRUMENTNAME_LENGTH);
            string serial = CommunicationUtility.CutHexByteToString(msgArray, MESSAGE_SERIAL_LENGTH);
            string mac = CommunicationUtility.CutHexByteToMACAddress(msgArray, MESSAGE_MACADDRESS_LENGTH);
            string ip = CommunicationUtility.CutHexByteToIPAddress(msgArray, MESSAGE_IP_LENGTH);
            string submask = CommunicationUtility.CutHexByteToIPAddress(msgArray, MESSAGE_IP_LENGTH);
            string gwmask = CommunicationUtility.CutHexByteToIPAddress(msgArray, MESSAGE_IP_LENGTH);
            string appVersion = CommunicationUtility.CutHexByteToAsciiString(msgArray, 6);

            // The first firmware version shipped with an invalid InstrumentName string. After this first version, the log will contain only the serial number.
            // For reporting purposes, this will be recovered with the last quad of the corresponding instrument IP address. So if serial number isn't received, need to get the last quad of the IP address. 
            if (string.IsNullOrEmpty(insName))
            {
                // Takes the text after the last dot of the address, so an address ending in .27
                // yields the name "27".
                insName = ip.Substring(ip.LastIndexOf('.') + 1);
            }

            // This is to prevent an exception by trying to access buffer that doesn't have enough data.
            string applicationVersion = Agilent.AriaMx.Configuration.AriaMxConfigurationManager.Current.GetAppSetting("ApplicationVersion");
            // Firmware and required versions are read only when msgArray still holds bytes and the
            // decoded application version equals the configured "ApplicationVersion" setting.
            // Otherwise all eight numbers are zero.
            if ((msgArray.Count > 0) && (appVersion.Equals(applicationVersion))) 
            {
                // Indexes 0-11 come from msgArray as it stands after the Cut calls: firmware
                // major, minor and two words, then the same four fields for the required version.
                int fwMajorVersion = msgArray[0];
                int fwMinorVersion = msgArray[1];
                int fwYearMonthRelease = CommunicationUtility.MakeDword(msgArray[2], msgArray[3]);
                int fwDateRevision = CommunicationUtility.MakeDword(msgArray[4], msgArray[5]);

                int requiredMajorVersion = msgArray[6];
                int requiredMinorVersion = msgArray[7];
                int requiredYearMonthRelease = CommunicationUtility.MakeDword(msgArray[8], msgArray[9]);
                int requiredDateRevision = CommunicationUtility.MakeDword(msgArray[10], msgArray[11]);

                ret = new SocketInstrumentIdentificationEventArgs(ip, insName, serial, submask, gwmask, mac, fwMajorVersion,
                    fwMinorVersion, fwYearMonthRelease, fwDateRevision, requiredMajorVersion, requiredMinorVersion,
                    requiredYearMonthRelease, requiredDateRevision);
            }
            else
            {
                // Keeps the decoded identity strings but reports every version number as zero.
                ret = new SocketInstrumentIdentificationEventArgs(ip, insName, serial, submask, gwmask, mac, 0,
                    0, 0, 0, 0, 0,
                    0, 0);
            }

            return ret;
        }

        /// <summary>
        /// Decode a message that is sent from the instrument in the middle of a run where an error was encountered during the run.
        /// </summary>
        /// <param name="ariaMxData">Data portion contains Error Count and Error Code and Plateau indexs.</param>
        /// <param name="ipAddress">Instrument's IP address.</param>
        /// <returns>SocketInstrumentErrorNotificationEventArgs contains error code and plateau number.</returns>
        public SocketInstrumentErrorNotificationEventArgs DecodeIntrumentErrorNotification(AriaMxData ariaMxData, string ipAddress)
        {
            List<byte> messageAsList = new List<byte>(ariaMxData.MessageString);
            // The payload starts with a two-byte error count, followed by one three-byte record
            // per error: a plateau byte, then a two-byte error code.
            int errorCount = CommunicationUtility.MakeDword(messageAsList[0], messageAsList[1]);
            // Removing the count bytes makes record i start at index i * 3. For example, the
            // second record's code is read from indexes 4 and 5.
            messageAsList.RemoveRange(0, 2);
            Dictionary<int, int> errorInfo = new Dictionary<int, int>();
            for (int i = 0; i < errorCount; i++)
            {
                int plateauNumber = messageAsList[i * 3];
                int errorCode = CommunicationUtility.MakeDword(messageAsList[(i * 3) + 1], messageAsList[(i * 3) + 2]);                
                // The dictionary is keyed by error code, so a code repeated across records keeps
                // the plateau of its first record. For example, records (5, 0x0102) and (7,
                // 0x0102) give one entry mapping 0x0102 to 5.
                if (!errorInfo.ContainsKey(errorCode))
                {
                    errorInfo.Add(errorCode, plateauNumber);
                }
            }
            return new SocketInstrumentErrorNotificationEventArgs(ipAddress, errorInfo);
        }

        /// <summary>
        /// Decode a WellsTypeResponse object from an AladdinMessage object.
        /// </summary>
        /// <param name="ariaMxData">AladdinMessage object containing the byte-data to be decoded.</param>
        /// <returns>SocketWellsTypeResponseEventArgs object containing the decoded content.</returns>
        public SocketWellsTypeResponseEventArgs DecodeWellsType(AriaMxData ariaMxData)
        {
            byte[] rawData = ariaMxData.MessageString;

            // The well type is one word built from payload bytes 0 and 1.
            int wellType = CommunicationUtility.MakeWord(rawData[0], rawData[1]);

            return new SocketWellsTypeResponseEventArgs(wellType);
        }

        /// <summary>
        /// Decode a capture/monitor/release confirmation message from the instrument.
        /// </summary>
        /// <param name="ariaMxData">Raw message from instrument.  Must include the Capture/Monitor/Release confirmation parameters and Bank Well Count.</param>
        /// <returns>Decoded confirmation message byte array from instrument.</returns>
        public SocketInstrumentCaptureMonitorReleaseResponseEventArgs DecodeCaptureReleaseConfirmation(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            //All Operation Mode Capture <Bit0 = 1>   = bit set, <Bit0 = 0>   = bit cleared
            //Capture Control <Bit1 = 1>   = Bit set, <Bit1 = 0>   = bit cleared
            //Monitor Control <Bit2 = 1>   = Bit set, <Bit2 = 0>   = bit cleared
            //Release Control <Bit3 = 1>   = Bit set, <Bit3 = 0>   = bit cleared

            byte mode = rawData[0];
            // Both the mode flags and the success flags come from payload byte 0, tested with the
            // FLAG_ constants through IsBitSet.
            bool capture = CommunicationUtility.IsBitSet(mode, FLAG_CAPTURE);
            bool monitor = CommunicationUtility.IsBitSet(mode, FLAG_MONITOR);
            bool release = CommunicationUtility.IsBitSet(mode, FLAG_RELEASE);

            bool captureOk = CommunicationUtility.IsBitSet(mode, FLAG_CAPTURE_SUCCESS);
            bool monitorOk = CommunicationUtility.IsBitSet(mode, FLAG_MONITOR_SUCCESS);

            // Bytes 1-12 are not read. Byte 13 gives the bank well count and byte 14 the dye
            // count, the two sizes that the note on the packet constants says a decoder must know.
            int bankWellCount = rawData[13];

            int dyeCount = rawData[14];

            SocketInstrumentCaptureMonitorReleaseResponseEventArgs ret = new SocketInstrumentCaptureMonitorReleaseResponseEventArgs(
                ipAddress, capture, monitor, release, captureOk, monitorOk, bankWellCount, dyeCount);

            return ret;
        }

        /// <summary>
        /// Decode a CurrentExperimentDeleteResponse object from an AladdinMessage object.
        /// </summary>
        /// <param name="ariaMxData">AladdinMessage object containing the byte-data to be decoded.</param>
        /// <returns>SocketDeleteCurrentExperimentFileResponse object containing the decoded content.</returns>
        public SocketDeleteCurrentExperimentFileResponse DecodeDeleteCurrentExperimentConfirmation(AriaMxData ariaMxData, string ipAddress)
        {
            var rawData = ariaMxData.MessageString;

            // A zero first byte means success; any other value means failure. The ipAddress
            // argument is not stored in the result.
            var success = rawData[0] == 0 ? true : false;
            return new SocketDeleteCurrentExperimentFileResponse() { Success = success };
        }

        /// <summary>
        /// Decode EnableFTP response message.
        /// <para>Check the 2nd bit to confirm success or failure.</para>
        /// <para>The FTP request code is also returned.</para>
        /// </summary>
        /// <param name="ariaMxData">EnableFTP message.</param>
        /// <returns>Decoded response object.</returns>
        public SocketFTPEnableResponseEventArgs DecodeFTPEnableResponse(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            byte mode = rawData[0];
            // The low four bits are the transaction code; for example, 0x83 gives 3. The success
            // flag is tested on the same byte.
            int transactionCode = rawData[0] & MASK_LAST4BIT;
            bool ftpSuccess = CommunicationUtility.IsBitSet(mode, FLAG_FTP_SUCCESS);

            // Bytes 1-15 are converted to a string and returned as the process ID.
            string processID = CommunicationUtility.GetHexByteToString(CommunicationUtility.GetPortionOfBytesArray(rawData, 1, MESSAGE_USERNAME_LENGTH));
            return new SocketFTPEnableResponseEventArgs(ipAddress, transactionCode, processID, ftpSuccess);
        }

        /// <summary>
        /// Decode TCP response message.
        /// <para>Check the 2nd bit to confirm success or failure.</para>
        /// <para>The FTP request code is also returned.</para> 
        /// </summary>
        /// <param name="ariaMxData">TCP message.</param>
        /// <returns>Faile Transfer Protocol FTP response event data.</returns>
        public SocketTCPResponseEventArgs DecodeTCPResponse(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            // The key is the low four bits of byte 0 and is also cast to TCPMessageKey to choose
            // whether parameters follow.
            byte key = (byte) (rawData[0] & MASK_LAST4BIT);
            List<byte[]> parameters = new List<byte[]>();
            // Only the listed keys carry a parameter block. For any other key, parameters stays an
            // empty list.
            switch ((TCPMessageKey)key)
            {
                case TCPMessageKey.GetDyeConfiguration:
                case TCPMessageKey.UploadResultsSuccessful:
                case TCPMessageKey.UploadConfigurationSuccessful:
                case TCPMessageKey.DownloadAssayDefinitionSuccessful:
                case TCPMessageKey.UploadRunSummarySuccessful:
                case TCPMessageKey.UploadExpDataSegmentSuccessful:
                case TCPMessageKey.UploadMeltCurveSuccessful:
                case TCPMessageKey.GetFileListSuccessful:
                case TCPMessageKey.GetFileListDone:
                    parameters = UnpackParameters(rawData);
                    break;
            }
            // Success is read from the same first byte whose low bits gave the key.
            var checkSuccess = CommunicationUtility.IsBitSet(rawData[0], FLAG_FTP_SUCCESS);

            return new SocketTCPResponseEventArgs(ipAddress, key, checkSuccess, parameters);
        }

        /// <summary>
        /// Decode TCP request for Estimated Run Time message.  The return value will be in seconds.
        /// Note: This TCP request can only be initiated when the instrument is OpMode.Idle or OpMode.RunEditScanData or OpMode.WaitingForPCResponse.
        /// </summary>
        /// <param name="ariaMxData">TCP message.</param>
        /// <returns>SocketTCPResponseEventArgs contains estimated run time in seconds.</returns>
        public SocketEstimatedRunTimeResponseEventArgs DecodeEstimatedRunTimeResponse(AriaMxData ariaMxData)
        {
            byte[] rawData = ariaMxData.MessageString;

            // Bytes 0-3 are converted by FromBigBendianBytesToLong. If the long it returns lies
            // outside the int range, Convert.ToInt32 throws OverflowException.
            int responsedEstimatedTime = Convert.ToInt32(CommunicationUtility.FromBigBendianBytesToLong(rawData, 0, MESSAGE_ESTIMATED_RUNTIME_LENGTH));

            return new SocketEstimatedRunTimeResponseEventArgs(responsedEstimatedTime);
        }

        public SocketUserLoginResponseEventArgs DecodeUserLoginResponse(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            // The login reply holds the level at 0, the type at 1 and a 15-byte user name at 2-16.
            int userLevel = rawData[0];
            int userType = rawData[1];
            string userName = CommunicationUtility.GetHexByteToString(CommunicationUtility.GetPortionOfBytesArray(rawData, 2, MESSAGE_USERNAME_LENGTH));

            return new SocketUserLoginResponseEventArgs(ipAddress, userName, userType, userLevel);
        }

        public SocketUserLoginResponseEventArgs DecodeCFRUserLoginResponse(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            // The CFR reply holds the type at 0, a 15-byte name at 1-15, the level at 16, a
            // two-byte database name length at 17-18 and the name from 19.
            int userType = rawData[0];
            int userLevel = rawData[16];
            string userName = CommunicationUtility.GetHexByteToString(CommunicationUtility.GetPortionOfBytesArray(rawData, 1, MESSAGE_USERNAME_LENGTH));
            int databaseNameLength = CommunicationUtility.MakeWord(rawData[17], rawData[18]);
            string databaseName = CommunicationUtility.GetHexByteToString(CommunicationUtility.GetPortionOfBytesArray(rawData, 19, databaseNameLength));

            return new SocketUserLoginResponseEventArgs(true, ipAddress, userName, databaseName, userLevel, userType);
        }

        public SocketPrimedUserResponseEventArgs DecodePrimeUserResponse(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            int userType = rawData[0];
            // Prime and monitor replies share the CFR order: type at 0, then the 15-byte user name
            // at 1-15.
            string userName = CommunicationUtility.GetHexByteToString(CommunicationUtility.GetPortionOfBytesArray(rawData, 1, MESSAGE_USERNAME_LENGTH));

            int userLevel;
            int databaseNameLength;
            string databaseName;
            // Payloads of 16 bytes or fewer carry only the type and name, so the level defaults to
            // 1 and the database name to empty.
            if (rawData.Length > 16)
            {
                userLevel = rawData[16];
                databaseNameLength = CommunicationUtility.MakeWord(rawData[17], rawData[18]);
                databaseName = CommunicationUtility.GetHexByteToString(CommunicationUtility.GetPortionOfBytesArray(rawData, 19, databaseNameLength));
            }
            else
            {
                userLevel = 1;
                databaseNameLength = 0;
                databaseName = string.Empty;
            }
            return new SocketPrimedUserResponseEventArgs(ipAddress, userName, userType, userLevel, databaseName);
        }


        /// <summary>
        /// Uses the same layout and defaults as DecodePrimeUserResponse, returned as a
        /// monitored-user event.
        /// </summary>
        public SocketMonitoredUserResponseEventArgs DecodeMonitoredUserResponse(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            int userType = rawData[0];

            string userName = CommunicationUtility.GetHexByteToString(CommunicationUtility.GetPortionOfBytesArray(rawData, 1, MESSAGE_USERNAME_LENGTH));
            
            int userLevel;
            int databaseNameLength;
            string databaseName;
            if (rawData.Length > 16)
            {
                userLevel = rawData[16];
                databaseNameLength = CommunicationUtility.MakeWord(rawData[17], rawData[18]);
                databaseName = CommunicationUtility.GetHexByteToString(CommunicationUtility.GetPortionOfBytesArray(rawData, 19, databaseNameLength));
            }
            else
            {
                userLevel = 1;
                databaseNameLength = 0;
                databaseName = string.Empty;
            }
            return new SocketMonitoredUserResponseEventArgs(ipAddress, userName, userType, userLevel, databaseName);
        }

        public SocketExperimentAbortCompleteNotificationEventArgs DecodeExperimentAbortCompleteResponse(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            // stop run type will be accomplished.
            // 0	Aborted.	Stop run with discard data.
            // 1	Stopped hold 50C.	Stop Run data saved - Heated lid and block set to hold at 50C
            // 3	Stopped No Hold.	Stop Run data saved - Heated lid and block are OFF
            int stopType = rawData[0] & MASK_LAST3BIT;
            // Bit 7 (0x80) reports the heating block. The low three bits are cast to AbortType;
            // for example, 0x83 gives stop type 3 with heating on. A value with no AbortType
            // member is still cast, as C# allows.
            bool isHeatingBlockON = (rawData[0] & 0x80) == 0x80;
            return new SocketExperimentAbortCompleteNotificationEventArgs(ipAddress, (AbortType)stopType, isHeatingBlockON);
        }

        /// <summary>
        /// The runtime layout is: 0-3 remaining time, 4 control bits, 5 pause bits, 6 fault bits, 7
        /// data byte, 8-11 pending counts, 12 segment, 13 cycle, 14 ramp and plateau, 15-18 raw
        /// left and right temperatures.
        /// </summary>
        public SocketRuntimeStatusEventArgs DecodeRunTimeStatus(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;
            RuntimeStatusData runtimeStatusData = new RuntimeStatusData();
            int remainingRunTime = Convert.ToInt32(
                CommunicationUtility.FromBigBendianBytesToLong(rawData, 0, MESSAGE_ESTIMATED_RUNTIME_LENGTH));
            runtimeStatusData.RemainingRunTime = remainingRunTime;

            // The control bits follow the 4-byte runtime field, so they sit at index 4.
            byte controlBits = rawData[MESSAGE_ESTIMATED_RUNTIME_LENGTH];
            runtimeStatusData.AcquiringData = CommunicationUtility.IsBitSet(controlBits, 1);
            runtimeStatusData.DataAvailable = CommunicationUtility.IsBitSet(controlBits, 2);
            runtimeStatusData.AccessDoorClosed = CommunicationUtility.IsBitSet(controlBits, 3);
            runtimeStatusData.PauseRunCommanded = CommunicationUtility.IsBitSet(controlBits, 4);

            byte plateBits = rawData[5];
            // The pause status is the low three bits of byte 5. PreRunWaiting is flag position 8
            // of the same byte.
            runtimeStatusData.RunPauseStatus = plateBits & MASK_LAST3BIT;
            runtimeStatusData.PreRunWaiting = CommunicationUtility.IsBitSet(plateBits, 8);

            byte instrumentFaultBits = rawData[6];
            // The fault flag is set only when all three bits of 112 (0x70) are set. For example,
            // 0x70 or 0xF0 sets it, but 0x30 does not.
            runtimeStatusData.InstrumentFault = (instrumentFaultBits & 112) == 112;

            // The data byte is carried as a double without any scaling.
            runtimeStatusData.DataByte = Convert.ToDouble(rawData[7]);

            runtimeStatusData.Segment = rawData[12];
            runtimeStatusData.Cycle = rawData[13];

            byte rampPlateauBits = rawData[14];
            // Bit 7 marks a ramp, and the plateau is the low four bits, so 0x85 gives a ramp at
            // plateau 5.
            runtimeStatusData.IsRamp = (rampPlateauBits & 128) == 128;
            runtimeStatusData.Plateau = rampPlateauBits & MASK_LAST4BIT;

            int cfrFiles = CommunicationUtility.MakeWord(rawData[8], rawData[9]);
            int nonCFRFiles = CommunicationUtility.MakeWord(rawData[10], rawData[11]);

            runtimeStatusData.CFRFiles = cfrFiles;
            runtimeStatusData.NonCFRFiles = nonCFRFiles;

            double leftTemperature = CommunicationUtility.MakeWord(rawData[15], rawData[16]);
            double rightTemperature = CommunicationUtility.MakeWord(rawData[17], rawData[18]);

            // Raw temperatures are divided by 10, and the span between them is split into six
            // equal steps. For example, left 950 and right 1010 give a step of (1010 - 950) / 6 /
            // 10 = 1.0.
            double intervalTemperature = (rightTemperature - leftTemperature) / 6 / 10;

            double leftTemperatureBase = leftTemperature / 10d;
            // The intermediate values climb one step each from the left reading. With left 95.0
            // and a step of 1.0, leftTemperature2 is 96.0, leftTemperature1 97.0,
            // rightTemperature1 98.0 and rightTemperature2 99.0, one step short of the right
            // reading of 101.0.
            double leftTemperature2 = leftTemperatureBase + intervalTemperature;
            double leftTemperature1 = leftTemperature2 + intervalTemperature;
            double rightTemperature1 = leftTemperature1 + intervalTemperature;
            double rightTemperature2 = rightTemperature1 + intervalTemperature;

            runtimeStatusData.LeftTemperature = leftTemperatureBase;
            // The right temperature is scaled by 10 like the left; the interpolation above never
            // uses the scaled value.
            runtimeStatusData.RightTemperature = rightTemperature/ 10d;
            runtimeStatusData.LeftTemperature1 = leftTemperature1;
            runtimeStatusData.RightTemperature1= rightTemperature1;
            runtimeStatusData.LeftTemperature2 = leftTemperature2;
            runtimeStatusData.RightTemperature2= rightTemperature2;
            runtimeStatusData.ServerIPAddress = ipAddress;

            return new SocketRuntimeStatusEventArgs(runtimeStatusData);
        }


        /// <summary>
        /// Decode ExperimentDataPacket message received after User has request the data via a button press
        /// </summary>
        /// <param name="ariaMxData">Experiment data packet from instrument.</param>
        /// <param name="wellCount">Well count retreived from Edit Assay Process, used to determined number of data per packet.</param>
        /// <returns>Experiment data packet.</returns>
        public SocketExperimentDataPacketEventArgs DecodeExperimentDataPacket(AriaMxData ariaMxData, int wellCount, int dyeCount, ref bool multipart)
        {
            // The header is: bytes 0-1 packet number, 2 part offset, 3 part count, 4 segment, 5
            // cycle, 6-7 and 8-9 raw left and right temperatures, 10 control bits. Dye blocks
            // follow from byte 11.
            List<byte> rawData = new List<byte>(ariaMxData.MessageString);
            int packetNumber = CommunicationUtility.MakeWord(rawData[0], rawData[1]);

            // The Length of this group is multi - Read Modes.This includes a
            //list of dye packets Length = 2x(number of dyes x number of wells).
            //For instance, a standard 96 well will Length = 2x96 = 192 bytes.
            //This size varies with the number of dyes for that mode.
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 1 Data Lo Byte+ 256 Data Hi Byte + Reserved = 0000 0000
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 2 Data Lo Byte + 256 Data Hi Byte + Reserved = 0000 0000
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 3 Data Lo Byte + 256 Data Hi Byte + Reserved = 0000 0000
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 4 Data Lo Byte + 256 Data Hi Byte + Reserved = 0000 0000
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 5 Data Lo Byte + 256 Data Hi Byte + Reserved = 0000 0000

            int packetOffset = rawData[2];
            int dataStepsInPacket = rawData[3];
            int wellDataSize = GetDataSizePerDye(wellCount);

            // A part with offset 0 starts a new accumulator built from wellCount and dyeCount, and
            // later parts fill that same object. The first part decoded for a packet must
            // therefore have offset 0, or the field is still null or left over from an earlier
            // packet.
            if (packetOffset == 0)
            {
                m_experimentDataPacket = new SocketExperimentDataPacketEventArgs(wellCount, dyeCount);
            }
            // multipart tells the caller whether more parts follow. With a part count of 3,
            // offsets 0 and 1 set it true and offset 2 sets it false.
            if (packetOffset == (dataStepsInPacket - 1))
            {
                multipart = false;
            }
            else
            {
                multipart = true;
            }

            int segment = rawData[4];
            int cycle = rawData[5];
            int leftTemp = CommunicationUtility.MakeWord(rawData[6], rawData[7]);
            int rightTemp = CommunicationUtility.MakeWord(rawData[8], rawData[9]);
            byte controlBits = rawData[10];
            // Bit 7 marks a ramp, and the plateau takes the low five bits, so 0x83 gives a ramp at
            // plateau 3.
            bool isRamp = (controlBits & 0x80) == 0x80;
            int plateauNumber = controlBits & 0x1f;

            // Uses the same six-step interpolation as DecodeRunTimeStatus. Dividing by 6d makes
            // the integer difference a double before the division.
            double intervalTemperature = (rightTemp - leftTemp) / 6d / 10d;

            double leftTemperature = leftTemp / 10d;
            double leftTemperature2 = leftTemperature + intervalTemperature;
            double leftTemperature1 = leftTemperature2 + intervalTemperature;
            double rightTemperature1 = leftTemperature1 + intervalTemperature;
            double rightTemperature2 = rightTemperature1 + intervalTemperature;
            double rightTemperature = rightTemp / 10d;

            // Every part overwrites the header fields, so after the final part they hold that
            // part's header values.
            m_experimentDataPacket.SegmentNumber = segment;
            m_experimentDataPacket.CycleNumber = cycle;
            m_experimentDataPacket.PacketNumber = packetNumber;
            m_experimentDataPacket.IsRamp = isRamp;
            m_experimentDataPacket.LeftTemperature = leftTemperature;
            m_experimentDataPacket.RightTemperature = rightTemperature;
            m_experimentDataPacket.LeftTemperature1 = leftTemperature1;
            m_experimentDataPacket.RightTemperature1 = rightTemperature1;
            m_experimentDataPacket.LeftTemperature2 = leftTemperature2;
            m_experimentDataPacket.RightTemperature2 = rightTemperature2;
            m_experimentDataPacket.PlateauNumber = plateauNumber;

            // Dropping the 11 header bytes puts the first dye block at index 0.
            rawData.RemoveRange(0, 11);

            // Each pass needs a complete dye block of wellCount * 2 + 1 bytes (193 for 96 wells);
            // a shorter remainder is ignored. The block's first byte is used directly as the dye
            // index, and one word per well follows in well order.
            while (rawData.Count >= wellDataSize)
            {
                int currentDye = rawData[0];
                rawData.RemoveAt(0);

                for (int well = 0; well < wellCount; well++)
                {
                    m_experimentDataPacket.FluorescenceData[currentDye, well] = CommunicationUtility.MakeWord(rawData[0], rawData[1]);
                    rawData.RemoveRange(0, 2);
                }
            }
            
            m_experimentDataPacket.IsRecoveredData = false;

            // Returns the shared accumulator; the caller receives the same object again for later
            // parts of this packet.
            return m_experimentDataPacket;
        }

        /// <summary>
        /// Decode the file status used in FTP transactions to xfer files between instrument and host.  Status can be Sucess,
        /// InsufficientSpace, or CannotFindDirectory.
        /// </summary>
        /// <param name="ariaMxData">The response received from the instrument</param>
        /// <param name="ipAddress">IP address of instrument sending response.</param>
        /// <returns>Decoded FileStatus event information.</returns>
        public SocketFTPFileResponseEventArgs DecodeFTPFileStatus(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;

            // Byte 0 is the file type, bytes 1 to length-2 are the filename and the last byte is
            // the status. A 10-byte payload gives an 8-byte filename.
            byte[] filenameBytes = CommunicationUtility.GetPortionOfBytesArray(rawData, 1, rawData.Length - 1 - 1);
            string filename = CommunicationUtility.ConvertByteArrayToString(filenameBytes);

            int fileType = rawData[0];
            return new SocketFTPFileResponseEventArgs(ipAddress, filename, rawData[rawData.Length - 1], fileType);
        }

        public void DecodePendingFilesBroadcastReplyData(PendingFilesReplyData pendingFilesReplyData, byte[] repliedData, int length)
        {
            byte[] authenID = GetRepliedAuthenticationID(repliedData, 0, MESSAGE_START_LENGTH);

            // A reply whose first three bytes differ from the configured pending-files code leaves
            // the object untouched.
            if (!AuthenticatePendingFileReply(authenID))
            {
                // if not the right broadcast reply, ignore.
                return;
            }

            pendingFilesReplyData.InstrumentAuthenticationID = authenID;
            // Bytes 3-6 hold the address and 7-21 a 15-byte name. The CFR and non-CFR pending
            // counts are at 22-23 and 24-25.
            pendingFilesReplyData.InstrumentIPAddress = CommunicationUtility.GetIPAddressFormat(repliedData, 3, MESSAGE_IP_LENGTH);
            pendingFilesReplyData.InstrumentIdentificationString = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(repliedData, 7, MESSAGE_INSTRUMENTNAME_LENGTH));

            pendingFilesReplyData.InstrumentPendingCFRFilesCount = CommunicationUtility.MakeDword(repliedData[22], repliedData[23]);
            pendingFilesReplyData.InstrumentPendingNonCFRFilesCount = CommunicationUtility.MakeDword(repliedData[24], repliedData[25]);

            // Longer replies add the type at 26, the level at 27, a 15-byte user name at 28-42, a
            // two-byte database name length at 43-44 and the name from 45. All remaining bytes
            // form the recently added filename.
            if (length > 26)
            {
                pendingFilesReplyData.UserType = repliedData[26];
                pendingFilesReplyData.UserLevel = repliedData[27];
                pendingFilesReplyData.UserName = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(repliedData, 28, MESSAGE_USERNAME_LENGTH));

                int dbNameLength = CommunicationUtility.MakeDword(repliedData[43], repliedData[44]);
                int startIndex = 45;
                // If the length is negative or runs past the received length, the method returns
                // with the user fields set and the database name and filename left unassigned.
                if (dbNameLength < 0 || dbNameLength > length - startIndex)
                {
                    return;
                }
                if (dbNameLength > 0)
                {
                    pendingFilesReplyData.DatabaseName = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(repliedData, startIndex, dbNameLength));
                    startIndex += dbNameLength;
                }

                // The filename starts right after the database name and runs to the end. With a
                // length of 60 and a name length of 5, the name is bytes 45-49 and the filename
                // bytes 50-59.
                int fileNameStartIndex = 45 + dbNameLength;
                int fileNameLength = length - fileNameStartIndex;
                pendingFilesReplyData.InstrumentRecentlyAddedFilename = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(repliedData, fileNameStartIndex, fileNameLength));
            }

        }

        public SocketCopyDeleteExperimentFileResponseEventArgs DecodeCopyDeleteExperimentFileResposne(AriaMxData ariaMxData)
        {
            byte[] rawData = ariaMxData.MessageString;

            // Byte 1 is the file type and the path runs from byte 2 to the end; success means byte
            // 0 equals 1.
            int FileType = rawData[1];
            string FilePath = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(rawData, 2, rawData.Length - 2));
            bool success = rawData[0] == 0x01;

            return new SocketCopyDeleteExperimentFileResponseEventArgs(FileType, FilePath, success);
        }

        /// <summary>
        /// Decode an instrument settings message which notifies us when a user changes the collection settings from the
        /// start screen.
        /// </summary>
        /// <param name="ariaMxData">Instrument Settings Modified message from instrument.</param>
        /// <returns>Instrument's new collection settings.</returns>        
        public SocketInstrumentSettingsChangedEventArgs DecodeInstrumentSettingsChanged(AriaMxData ariaMxData, string ipAddress, ushort port)
        {
            byte[] rawData = ariaMxData.MessageString;

            // Only the first payload byte is read, as the new setting value.
            int settingValue = rawData[0];

            return new SocketInstrumentSettingsChangedEventArgs(settingValue, ipAddress, port);
        }


        /// <summary>
        /// Decodific when file finish being written to disk and it is ready to be transfer.
        /// </summary>
        /// <param name="ariaMxData">Instrument Save Completed</param>
        /// <param name="ipAddress"> IP Address of the instrument</param>
        /// <returns>SocketInstrumentSaveCompletedEventArgs</returns>
        public SocketInstrumentSaveCompletedEventArgs DecodeInstrumentSaveCompleted(AriaMxData ariaMxData, string ipAddress)
        {

            // The payload is not read; save completion is always reported as true.
            return new SocketInstrumentSaveCompletedEventArgs(ipAddress, true);
        }

        /// <summary>
        /// Decode an ExperimentDataPacket event args which includes a packet number, segment, cycle, left and right temperatures,
        /// and fluorescent data for all dyes.  NOTE: If missing, only the first byte indicating no more data will be there.
        /// </summary>
        /// <param name="ariaMxData">Experiment data packet from instrument.</param>
        /// <param name="wellCount">Well count from Edit Assay Process, used to determine number of data per packet.</param>
        /// <returns>Experiment data packet.</returns>
        public SocketExperimentDataPacketEventArgs DecodeMissingDataPacket(AriaMxData ariaMxData, int wellCount, int dyeCount, ref bool multipart)
        {
            List<byte> rawData = new List<byte>(ariaMxData.MessageString);
            // The first byte says whether a packet follows. A value of 0x01 means none, and the
            // method returns null, which callers must handle. After this byte is removed, the rest
            // matches the DecodeExperimentDataPacket layout.
            byte dataPacketAvailable = rawData[0];
            rawData.RemoveAt(0);

            if(dataPacketAvailable==0x01)
                return null;

            int packetNumber = CommunicationUtility.MakeWord(rawData[0], rawData[1]);

            // The Length of this group is multi - Read Modes.This includes a
            //list of dye packets Length = 2x(number of dyes x number of wells).
            //For instance, a standard 96 well will Length = 2x96 = 192 bytes.
            //This size varies with the number of dyes for that mode.
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 1 Data Lo Byte+ 256 Data Hi Byte + Reserved = 0000 0000
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 2 Data Lo Byte + 256 Data Hi Byte + Reserved = 0000 0000
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 3 Data Lo Byte + 256 Data Hi Byte + Reserved = 0000 0000
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 4 Data Lo Byte + 256 Data Hi Byte + Reserved = 0000 0000
            //All Wells in <0 to TOTAL_WELLS - 1> Dye 5 Data Lo Byte + 256 Data Hi Byte + Reserved = 0000 0000

            int packetOffset = rawData[2];
            int dataStepsInPacket = rawData[3];
            int wellDataSize = GetDataSizePerDye(wellCount);

            // Uses its own accumulator: an offset-0 part resets only m_missingDataPacket and
            // leaves a live packet in progress intact.
            if (packetOffset == 0)
            {
                m_missingDataPacket = new SocketExperimentDataPacketEventArgs(wellCount, dyeCount);
            }
            if (packetOffset == dataStepsInPacket - 1)
            {
                multipart = false;
            }
            else
            {
                multipart = true;
            }

            int segment = rawData[4];
            int cycle = rawData[5];
            int leftTemp = CommunicationUtility.MakeWord(rawData[6], rawData[7]);
            int rightTemp = CommunicationUtility.MakeWord(rawData[8], rawData[9]);
            byte controlBits = rawData[10];
            bool isRamp = (controlBits & 0x80) == 0x80;
            int plateauNumber = controlBits & 0x1f;

            double intervalTemperature =  (rightTemp - leftTemp) / 6d / 10d;
                        
            double leftTemperature = leftTemp / 10d;
            double leftTemperature2 = leftTemperature + intervalTemperature;
            double leftTemperature1 = leftTemperature2 + intervalTemperature;
            double rightTemperature1 = leftTemperature1 + intervalTemperature;
            double rightTemperature2 = rightTemperature1 + intervalTemperature;
            double rightTemperature = rightTemp / 10d;

            m_missingDataPacket.SegmentNumber = segment;
            m_missingDataPacket.CycleNumber = cycle;
            m_missingDataPacket.PacketNumber = packetNumber;
            m_missingDataPacket.IsRamp = isRamp;
            m_missingDataPacket.LeftTemperature = leftTemperature;
            m_missingDataPacket.RightTemperature =rightTemperature;
            m_missingDataPacket.LeftTemperature1 = leftTemperature1;
            m_missingDataPacket.RightTemperature1 = rightTemperature1;
            m_missingDataPacket.LeftTemperature2 = leftTemperature2;
            m_missingDataPacket.RightTemperature2 = rightTemperature2;
            m_missingDataPacket.PlateauNumber = plateauNumber;

            // Drops the 11 header bytes that remain after the availability byte was removed, so
            // dye blocks start at index 0.
            rawData.RemoveRange(0, 11);

            while (rawData.Count >= wellDataSize)
            {
                int currentDye = rawData[0];
                rawData.RemoveAt(0);

                for (int well = 0; well < wellCount; well++)
                {
                    // Fills the recovered packet's fluorescence array with the same dye-index and
                    // per-well word layout as live packets.
                    m_missingDataPacket.FluorescenceData[currentDye, well] = CommunicationUtility.MakeWord(rawData[0], rawData[1]);
                    rawData.RemoveRange(0, 2);
                }
            }
            
            // The recovered flag is the only field that distinguishes this result from a live
            // packet.
            m_missingDataPacket.IsRecoveredData = true;

            return m_missingDataPacket;

        }

        /// <summary>
        /// Decode the filename of the experimental datafile currently being collected.  It will also include level and path to file.
        /// </summary>
        /// <param name="ariaMxData">Message holding the filename length followed by the filename.</param>
        /// <param name="ipAddress">IP address of the instrument.</param>
        /// <returns>The running filename of the experimental datafile currently being collected.</returns>
        public SocketRunningFilenameEventArgs DecodeRunningFileName(AriaMxData ariaMxData, string ipAddress)
        {
            byte[] rawData = ariaMxData.MessageString;
            SocketRunningFilenameEventArgs ret = new SocketRunningFilenameEventArgs(string.Empty);

            // A two-byte size precedes the name. The name is read only when the size is positive
            // and fits after those 2 bytes; otherwise the filename stays empty.
            int size = CommunicationUtility.MakeDword(rawData[0], rawData[1]);
            if (size > 0 && size <= rawData.Length - 2)
                ret.RunningFilename = CommunicationUtility.RemoveStringTerminator(Encoding.UTF8.GetString(rawData, 2, size));

            return ret;
        }

        private List<byte[]> UnpackParameters(byte[] rxMessageData)
        {
            // The parameter block follows the key byte: a four-byte count at 1-4, then for each
            // parameter a four-byte length and that many bytes. BitConverter reads the count and
            // lengths in host byte order.
            int parameterCount = BitConverter.ToInt32(rxMessageData, 1);
            List<byte[]> subParameters = new List<byte[]>();
            IEnumerable<byte> monitorParameters = rxMessageData.Skip(5);
            while (parameterCount > 0)
            {
                byte[] remaining = monitorParameters.ToArray();
                // Stops early when fewer than four bytes remain or a length is negative, returning
                // the parameters read so far.
                if (remaining.Length < 4)
                    break;
                int dataLen = BitConverter.ToInt32(remaining, 0);
                if (dataLen < 0)
                    break;
                monitorParameters = monitorParameters.Skip(4);
                // Take yields fewer bytes when the data runs short, so the last parameter can be
                // shorter than its stated length. For example, a count of 2 with lengths 3 then 1
                // over 12 bytes gives arrays of 3 and 1 bytes.
                subParameters.Add(monitorParameters.Take(dataLen).ToArray());
                monitorParameters = monitorParameters.Skip(dataLen);
                parameterCount--;
            }
            return subParameters;
        }
        #endregion
    }
    #endregion
}
