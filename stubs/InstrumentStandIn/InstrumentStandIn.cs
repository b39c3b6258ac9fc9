// A stand-in for the instrument (the device), written for this project: it listens on 127.0.0.1 and answers
// identification, firmware, dye configuration, user and CFR login and equipment status, and sends a discovery
// reply, through the program's own message encoder/decoder. Only what the program's instrument jobs ask.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Agilent.AriaMx.Communication.CommunicatorService;

namespace Agilent.AriaMx.InstrumentStandIn
{
    /// <summary>
    /// One instrument on 127.0.0.1: a TCP port that acknowledges every frame (0xAA, or 0xBB when its
    /// checksum is wrong) and answers some requests, and a discovery reply sent to a UDP port.
    /// </summary>
    public class InstrumentStandIn : IDisposable
    {
        public const string Name = "StandIn";
        public const string SerialNumber = "SI00000001";

        private static readonly byte[] s_loopback = { 127, 0, 0, 1 };
        private static readonly byte[] s_subnetMask = { 255, 0, 0, 0 };
        private static readonly byte[] s_macAddress = { 0x02, 0x00, 0x00, 0x00, 0x00, 0x01 };

        /// <summary>
        /// Firmware 1.10 of 2024-01-15, revision 1, then the minimum PC version, 1.0 of 2024-01-01, revision 1:
        /// major, minor, then YYMM and DDRR high byte first, as the program reads them.
        /// </summary>
        private static readonly byte[] s_versions = { 1, 10, 0x09, 0x61, 0x05, 0xDD, 1, 0, 0x09, 0x61, 0x00, 0x65 };
        private static readonly byte[] s_applicationVersion = CommunicationUtility.ConvertStringToByteArray("AriaMx", 6);

        private readonly IEncoderDecoder m_encoderDecoder = new AriaMxMessageEncoderDecoder();
        private readonly TcpListener m_listener;
        private readonly List<Socket> m_clients = new List<Socket>();
        private readonly List<byte> m_received = new List<byte>();

        /// <summary>
        /// Starts listening on 127.0.0.1 at the given TCP port.
        /// </summary>
        public InstrumentStandIn(int tcpPort)
        {
            TcpPort = tcpPort;
            m_listener = new TcpListener(IPAddress.Loopback, tcpPort);
            m_listener.Start();
            Start(Accept, null);
        }

        public int TcpPort { get; private set; }

        /// <summary>
        /// The filter module number at each optical path (0: empty).
        /// </summary>
        public byte[] Dyes = { 1, 2, 3, 4, 0, 0 };

        /// <summary>
        /// The instrument's users and their levels (1 administrator, 2 general, 3 guest); a login of any
        /// other name is refused as an invalid user name.
        /// </summary>
        public Dictionary<string, byte> Users = new Dictionary<string, byte>();

        /// <summary>
        /// When set, frames are read but neither acknowledged nor answered.
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// Number of frames still to be answered 0xBB as if their checksum were wrong.
        /// </summary>
        public int Mismatches { get; set; }

        /// <summary>
        /// IDs of the frames received so far, in order.
        /// </summary>
        public byte[] Received
        {
            get
            {
                lock (m_received)
                {
                    return m_received.ToArray();
                }
            }
        }

        /// <summary>
        /// Sends the discovery reply (66 bytes, with the firmware, minimum PC and application versions) to
        /// 127.0.0.1 at the given port: address 127.0.0.1 and the TCP port of this stand-in.
        /// </summary>
        public void SendDiscoveryReply(int discoveryPort)
        {
            List<byte> reply = new List<byte>(CommunicatorConfiguration.AUTHENTICATION_DISCOVERY_REPLY_CODE);
            reply.AddRange(s_loopback.Concat(s_subnetMask).Concat(s_loopback).Concat(s_macAddress));
            reply.AddRange(BitConverter.GetBytes((ushort)TcpPort));
            reply.AddRange(CommunicationUtility.ConvertStringToByteArray(Name, 15));
            reply.AddRange(CommunicationUtility.ConvertStringToByteArray(SerialNumber, 10));
            reply.AddRange(s_versions.Concat(s_applicationVersion));
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                udp.Send(reply.ToArray(), reply.Count, new IPEndPoint(IPAddress.Loopback, discoveryPort));
            }
        }

        public void Dispose()
        {
            m_listener.Stop();
            lock (m_clients)
            {
                m_clients.ForEach(c => c.Close());
            }
        }

        private static void Start(ParameterizedThreadStart work, object state)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start(state);
        }

        private void Accept(object state)
        {
            try
            {
                while (true)
                {
                    Socket client = m_listener.AcceptSocket();
                    lock (m_clients)
                    {
                        m_clients.Add(client);
                    }
                    Start(Serve, client);
                }
            }
            catch (SocketException)
            {
                // the listener was stopped
            }
        }

        /// <summary>
        /// Reads frames with the program's decoder until the client goes away.
        /// </summary>
        private void Serve(object state)
        {
            Socket client = (Socket)state;
            byte[] buffer = new byte[5120];
            int length = 0;
            try
            {
                int count;
                while ((count = client.Receive(buffer, length, buffer.Length - length, SocketFlags.None)) > 0)
                {
                    length += count;
                    int decoded;
                    int offset = 0;
                    foreach (AriaMxData request in m_encoderDecoder.DecodeRawMessage(buffer, length, out decoded))
                    {
                        int size = request.MessageSize > 0 ? request.MessageSize : 1;
                        Answer(client, request, CommunicationUtility.GetPortionOfBytesArray(buffer, offset, size));
                        offset += size;
                    }
                    length -= decoded;
                    Buffer.BlockCopy(buffer, decoded, buffer, 0, length);
                }
            }
            catch (Exception)
            {
                // the client or Dispose closed the connection
            }
            client.Close();
        }

        private void Answer(Socket client, AriaMxData request, byte[] frame)
        {
            lock (m_received)
            {
                m_received.Add(request.ID);
            }
            if (Silent || request.MessageSize == 0)
            {
                return;
            }
            if (Mismatches > 0 || frame.Sum(b => (int)b) % 256 != 0)
            {
                Mismatches = System.Math.Max(0, Mismatches - 1);
                client.Send(new byte[] { CommunicatorConfiguration.MSGID_ACK_CHECKSUM_MISMATCH });
                return;
            }
            client.Send(new byte[] { CommunicatorConfiguration.MSGID_ACK_CHECKSUM_MATCH });
            switch (request.ID)
            {
                case CommunicatorConfiguration.REQUEST_INSTRUMENT_IDENTIFICATION:
                    Send(client, CommunicatorConfiguration.RESPONSE_INSTRUMENT_IDENTIFICATION, CommunicationUtility.ConvertStringToByteArray(Name, 15)
                        .Concat(CommunicationUtility.ConvertStringToByteArray(SerialNumber, 10)).Concat(s_macAddress)
                        .Concat(s_loopback).Concat(s_subnetMask).Concat(s_loopback).Concat(s_applicationVersion).Concat(s_versions).ToArray());
                    break;
                case CommunicatorConfiguration.REQUEST_FIRMWARE_STATUS:
                    Send(client, CommunicatorConfiguration.RESPONSE_FIRMWARE_STATUS, s_versions.Take(6).ToArray());
                    break;
                case CommunicatorConfiguration.REQUEST_DYE_CONFIGURATION_STATUS:
                    Send(client, CommunicatorConfiguration.RESPONSE_DYE_CONFIGURATION_STATUS, Dyes);
                    break;
                case CommunicatorConfiguration.MSGID_USER_LOGIN_REQUEST:
                    // login status (0 accepted, 1 invalid user name), level, then the user name it was sent
                    byte[] userName = CommunicationUtility.GetPortionOfBytesArray(request.MessageString, 0, 15);
                    byte level;
                    bool known = Users.TryGetValue(CommunicationUtility.RemoveStringTerminator(System.Text.Encoding.ASCII.GetString(userName)), out level);
                    Send(client, CommunicatorConfiguration.MSGID_USER_LOGIN_RESPONSE, new byte[] { (byte)(known ? 0 : 1), level }.Concat(userName).ToArray());
                    break;
                case CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_REQUEST:
                    // login status 0 (accepted), then the user, level and database it was sent
                    Send(client, CommunicatorConfiguration.MSGID_CFR_USER_LOGIN_RESPONSE, new byte[] { 0 }.Concat(request.MessageString).ToArray());
                    break;
                case CommunicatorConfiguration.REQUEST_EQUIPMENT_STATUS:
                    // access door closed, instrument available, two CFR files pending
                    Send(client, CommunicatorConfiguration.MSGID_MOP_EQUIPMENT_STATUS, new byte[] { 0x04, 0x01, 0, 0, 0, 0, 0, 0, 0, 2, 0, 0 });
                    break;
            }
        }

        private void Send(Socket client, byte id, byte[] message)
        {
            client.Send(m_encoderDecoder.EncodeMessagePacket(id, message).GetByte());
        }
    }
}
