/*
 * Builds outgoing AriaMx message frames and holds numeric constants for status indexes and message
 * codes. An AriaMxData is given an ID and an ASCII payload. GetByte then lays out the ID, a
 * two-byte size, the payload, a checksum byte and a 0xFF end marker, using CommunicationUtility to
 * encode the size and compute the checksum.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class AriaMxData
    {
        public byte ID; //ID of this message: your choice for how you want to count messages
        public int MessageSize;//Size of this message (bytes) = 1 + 2 + MessageString.Size()  + 1 + 1          
        public byte[] MessageString;  //ASCII string
        public UInt16 CheckSum; //2-byte value

        public bool VerifyCheckSum()
        {
            return true;
        }
        public override string ToString()
        {
            return String.Format("ID:{0}, MessageSize:{1},MessageString:{2},CheckSum={3}, VerifyCheckSum={4}",
            ID, MessageSize, MessageString, CheckSum, VerifyCheckSum());
        }
        /// <summary>
        /// MessageString must be non-null. The size is computed here and does not read the
        /// MessageSize field; a 3-byte payload gives 5 + 3 = 8, which is also the frame length.
        /// </summary>
        public byte[] GetByte()
        {
            System.Collections.Generic.List<byte> buffer = new System.Collections.Generic.List<byte>();
            int messageSize = 5+ MessageString.Length;
            buffer.Add(ID);
            buffer.AddRange(CommunicationUtility.ConvertIntToByteArray(messageSize, 2));
            buffer.AddRange(MessageString);
            // Holds the checksum's place: the checksum is computed over the whole frame, including
            // this zero and the 0xFF marker, then written over it.
            buffer.Add(0x00);  
            buffer.Add(0xFF);
            var bytes = buffer.ToArray();
            var check = CommunicationUtility.CalculateChecksum(bytes); 
            bytes[bytes.Length - 2] = check;  // calculate checksum
            return bytes;
        }
        /// <summary>
        /// Yields the same length that GetByte produces; a null payload counts as zero, giving 5.
        /// </summary>
        public void ComputeMessageSize()
        {
            int dataSize = 1;
            int messageSizeSize = 2;
            int messageStringSize = MessageString == null ? 0 : MessageString.Length;
            int checkSumSize = 1;
            int endOfMessageSize = 1;
            MessageSize = dataSize + messageSizeSize + messageStringSize + checkSumSize + endOfMessageSize;            
        }
    }
    public class AriaMxMessages{
        public const int DataAvailableIndex = 1;
        public const int AccessDoorClosedIndex = 2;
        public const int HomePositionInSetIndex = 3;
        public const int DetectorAccessPositionPresentIndex = 4;
        public const int InitializeInProgressIndex = 5;
        public const int HardwareTestingIndex = 6;
        public const int ExperimentInProgressIndex = 7;

        /// <summary>
        /// These message codes start at 0 and form a separate group from the status indexes above,
        /// which start at 1.
        /// </summary>
        public const int InstrumentAvailable = 0;
        public const int PrimedClient = 1;
        public const int MonitoredAvailable = 2;
        public const int MonitoredClient = 3;
        public const int MonitoredAllow = 4;
        public const int AssayDefinition = 6;
        public const int ReadyStatus = 7;

        public const int ErrorSummary = 7;
    }
}
