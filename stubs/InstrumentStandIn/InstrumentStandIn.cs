// A stand-in for the instrument (the device), written for this project: it listens on 127.0.0.1 and answers
// identification, firmware, dye configuration, user and CFR login and equipment status, serves the TCP transfer of its
// user list and of the files of a folder that stands for its disk, takes an experiment file uploaded there, the
// capture, the well count and the configuration that set up a run, and sends a discovery reply, through the program's
// own message encoder/decoder, and answers the file status request from its disk. Set to a firmware release below 1703,
// it answers the FTP enable request instead, and instrument_ftp.py beside it serves the disk over FTP. Only what the
// program's instrument jobs ask.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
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

        /// <summary>
        /// The program's TCP transfer request types (TCPRequestType) served here, and the size of a transfer block.
        /// </summary>
        private const int UploadExperiment = 0, UserFolder = 2, UserList = 3, Delete = 7;
        private const int BlockSize = 4096;

        private readonly IEncoderDecoder m_encoderDecoder = new AriaMxMessageEncoderDecoder();
        private readonly TcpListener m_listener;
        private readonly List<Socket> m_clients = new List<Socket>();
        private readonly List<byte> m_received = new List<byte>();
        private string m_uploadPath;
        private int m_uploadBlockSize;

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
        /// The firmware release (YYMM) reported; below 1703 the program moves files over FTP.
        /// </summary>
        public int FirmwareRelease = 2401;

        /// <summary>
        /// The filter module number at each optical path (0: empty): the optic modules of the program's dye
        /// configuration (FAM, ROX, HEX-JOE, CY5, CY3 and ATTO425), in its order.
        /// </summary>
        public byte[] Dyes = { 95, 155, 115, 165, 135, 85 };

        /// <summary>
        /// The instrument's users and their levels (1 administrator, 2 general, 3 guest); a login of any
        /// other name is refused as an invalid user name.
        /// </summary>
        public Dictionary<string, byte> Users = new Dictionary<string, byte>();

        /// <summary>
        /// The folder that stands for the instrument's file system: it holds "Hard Disk" and what the instrument keeps
        /// there (user folders under "Hard Disk/Program File", templates under "Hard Disk/Template").
        /// </summary>
        public string Root { get; set; }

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
        /// The versions, with the firmware release set.
        /// </summary>
        private byte[] Versions
        {
            get
            {
                byte[] versions = (byte[])s_versions.Clone();
                versions[2] = (byte)(FirmwareRelease >> 8);
                versions[3] = (byte)FirmwareRelease;
                return versions;
            }
        }

        /// <summary>
        /// The user list as the instrument gives it: a "name@level" line for each user.
        /// </summary>
        private string UserListText
        {
            get { return string.Concat(Users.Select(u => u.Key + "@" + u.Value + Environment.NewLine)); }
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
            reply.AddRange(Versions.Concat(s_applicationVersion));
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
            byte[] transfer = null;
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
                        Answer(client, request, CommunicationUtility.GetPortionOfBytesArray(buffer, offset, size), ref transfer);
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

        private void Answer(Socket client, AriaMxData request, byte[] frame, ref byte[] transfer)
        {
            lock (m_received)
            {
                m_received.Add(request.ID);
            }
            if (Silent || request.MessageSize == 0)
            {
                return;
            }
            if (Mismatches > 0 || frame.Sum(b => b) % 256 != 0)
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
                        .Concat(s_loopback).Concat(s_subnetMask).Concat(s_loopback).Concat(s_applicationVersion).Concat(Versions).ToArray());
                    break;
                case CommunicatorConfiguration.REQUEST_FIRMWARE_STATUS:
                    Send(client, CommunicatorConfiguration.RESPONSE_FIRMWARE_STATUS, Versions.Take(6).ToArray());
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
                case CommunicatorConfiguration.MSGID_FTP_ENABLED_REQUEST:
                    // accepted (bit 8), with the request type and the FTP user name it was sent; the user list is kept
                    // for FTP in "Hard Disk/Ftp File"
                    if (Root != null)
                    {
                        string ftpFolder = Path.Combine(Root, "Hard Disk", "Ftp File");
                        Directory.CreateDirectory(ftpFolder);
                        File.WriteAllText(Path.Combine(ftpFolder, "UserList.txt"), UserListText);
                    }
                    Send(client, CommunicatorConfiguration.MSGID_FTP_ENABLED_RESPONSE, new[] { (byte)(request.MessageString[0] | 0x80) }.Concat(request.MessageString.Skip(1)).ToArray());
                    break;
                case CommunicatorConfiguration.REQUEST_FTP_FILE:
                    // the request type and the path it was sent, then the status: 0 the file is there, 4 it is not
                    bool exists = Root != null && File.Exists(Local(request.MessageString.Skip(1).ToArray()));
                    Send(client, CommunicatorConfiguration.RESPONSE_FTP_FILE, request.MessageString.Concat(new[] { (byte)(exists ? 0 : 4) }).ToArray());
                    break;
                case CommunicatorConfiguration.MSGID_TCP_REQUEST:
                    Send(client, CommunicatorConfiguration.MSGID_TCP_RESPONSE, Transfer(request.MessageString, ref transfer));
                    break;
                case CommunicatorConfiguration.REQUEST_EQUIPMENT_STATUS:
                    Send(client, CommunicatorConfiguration.MSGID_MOP_EQUIPMENT_STATUS, EquipmentStatus(false));
                    break;
                case CommunicatorConfiguration.REQUEST_WELLS_TYPE:
                    // a 96-well block, high byte first
                    Send(client, CommunicatorConfiguration.RESPONSE_WELLS_TYPE, new byte[] { 0, 96 });
                    break;
                case CommunicatorConfiguration.MSGID_INSTRUMENT_CAPTURE:
                    // the mode it was sent (bit 1 capture, 2 monitor, 3 release) with what it asked done (bit 7 capture,
                    // 8 monitor), the address, process id and MAC address it was sent, then the block's well count and
                    // the number of optical paths
                    byte mode = request.MessageString[0];
                    mode |= (byte)(((mode & 0x01) << 6) | ((mode & 0x02) << 6));
                    Send(client, CommunicatorConfiguration.MSGID_INSTRUMENT_CAPTURE_RELEASE_CONFIRMATION, new[] { mode }
                        .Concat(request.MessageString.Skip(1).Take(12)).Concat(new byte[] { 96, (byte)Dyes.Length }).ToArray());
                    break;
                case CommunicatorConfiguration.MSGID_SEND_CONFIGURATION:
                    // the estimated run time (4 bytes), then the name of the experiment file uploaded to "Hard Disk/Ftp
                    // File": the status then tells whether that file defines the run
                    string experiment = CommunicationUtility.RemoveStringTerminator(Encoding.ASCII.GetString(request.MessageString, 4, request.MessageString.Length - 4));
                    Send(client, CommunicatorConfiguration.MSGID_MOP_EQUIPMENT_STATUS, EquipmentStatus(Root != null && File.Exists(Path.Combine(Root, "Hard Disk", "Ftp File", experiment))));
                    break;
            }
        }

        /// <summary>
        /// The equipment status: access door closed, instrument available (and the run's assay defined, where asked),
        /// two CFR files pending.
        /// </summary>
        private static byte[] EquipmentStatus(bool assayDefined)
        {
            return new byte[] { 0x04, (byte)(assayDefined ? 0x41 : 0x01), 0, 0, 0, 0, 0, 0, 0, 2, 0, 0 };
        }

        /// <summary>
        /// Serves a TCP transfer request (its type in the low four bits of the first byte, then packed parameters) and
        /// gives the answer: the type, with bit 8 set on success, then packed parameters (on failure, the reason). A
        /// delete removes the file named. A download starts with code 0 and a path, which readies the user list
        /// ("name@level" lines), a folder's listing or (other types) a file, and is answered with this address, the
        /// path, the size and the block size; code 1 with a number gives that block (its data fourth), code 2 ends it. An
        /// upload starts with code 0, a path, the size and the block size, code 1 with a number, a size and data puts that
        /// block in, and code 2 writes the file there.
        /// </summary>
        private byte[] Transfer(byte[] message, ref byte[] transfer)
        {
            int type = message[0] & 0x0F;
            List<byte[]> parameters = Unpack(message);
            var answer = new List<byte[]> { Encoding.ASCII.GetBytes(new IPAddress(s_loopback).ToString()) };
            try
            {
                if (type == Delete)
                {
                    File.Delete(Local(parameters[0]));
                }
                else if (type == UploadExperiment && parameters[0][0] == 0)
                {
                    m_uploadPath = Local(parameters[1]);
                    m_uploadBlockSize = BitConverter.ToInt32(parameters[3], 0);
                    transfer = new byte[BitConverter.ToInt32(parameters[2], 0)];
                }
                else if (type == UploadExperiment && parameters[0][0] == 1)
                {
                    Buffer.BlockCopy(parameters[3], 0, transfer, BitConverter.ToInt32(parameters[1], 0) * m_uploadBlockSize, parameters[3].Length);
                }
                else if (type == UploadExperiment)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_uploadPath));
                    File.WriteAllBytes(m_uploadPath, transfer);
                }
                else if (parameters[0][0] == 0)
                {
                    transfer = type == UserList ? Encoding.ASCII.GetBytes(UserListText)
                        : type == UserFolder ? Listing(Local(parameters[1])) : File.ReadAllBytes(Local(parameters[1]));
                    answer.AddRange(new[] { parameters[1], BitConverter.GetBytes(transfer.Length), BitConverter.GetBytes(BlockSize) });
                }
                else if (parameters[0][0] == 1)
                {
                    int block = BitConverter.ToInt32(parameters[1], 0);
                    answer.AddRange(new[] { new byte[0], parameters[1], transfer.Skip(block * BlockSize).Take(BlockSize).ToArray() });
                }
                else
                {
                    transfer = null;
                }
            }
            catch (Exception e)
            {
                return new[] { (byte)type }.Concat(Pack(new List<byte[]> { Encoding.ASCII.GetBytes(e.Message) })).ToArray();
            }
            return new[] { (byte)(type | 0x80) }.Concat(Pack(answer)).ToArray();
        }

        /// <summary>
        /// The file or folder of the disk that an instrument path names ("/Hard Disk/Template/A.amxt", split at '/' or '\').
        /// </summary>
        private string Local(byte[] path)
        {
            return Path.Combine(new[] { Root }.Concat(Encoding.ASCII.GetString(path).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)).ToArray());
        }

        /// <summary>
        /// A folder's listing, a line for each entry: its date ("MM-dd-yy  HH:mm"), then "<DIR>" and the name for a folder,
        /// or the size and the name from column 37 for a file. A folder that is not there lists nothing.
        /// </summary>
        private static byte[] Listing(string folder)
        {
            var lines = new StringBuilder();
            if (Directory.Exists(folder))
            {
                foreach (string entry in Directory.GetDirectories(folder))
                {
                    lines.AppendFormat(CultureInfo.InvariantCulture, "{0:MM-dd-yy  HH:mm}       <DIR>          {1}{2}", Directory.GetLastWriteTime(entry), Path.GetFileName(entry), Environment.NewLine);
                }
                foreach (FileInfo file in new DirectoryInfo(folder).GetFiles())
                {
                    lines.AppendFormat(CultureInfo.InvariantCulture, "{0:MM-dd-yy  HH:mm}{1,21} {2}{3}", file.LastWriteTime, file.Length, file.Name, Environment.NewLine);
                }
            }
            return Encoding.ASCII.GetBytes(lines.ToString());
        }

        /// <summary>
        /// Packs parameters as the program does: their count, then each one's length and bytes (Int32 little-endian).
        /// </summary>
        private static byte[] Pack(List<byte[]> parameters)
        {
            return BitConverter.GetBytes(parameters.Count).Concat(parameters.SelectMany(p => BitConverter.GetBytes(p.Length).Concat(p))).ToArray();
        }

        /// <summary>
        /// The parameters packed after the first byte of a message.
        /// </summary>
        private static List<byte[]> Unpack(byte[] message)
        {
            var parameters = new List<byte[]>();
            for (int count = BitConverter.ToInt32(message, 1), offset = 5; count > 0; count--)
            {
                int size = BitConverter.ToInt32(message, offset);
                parameters.Add(CommunicationUtility.GetPortionOfBytesArray(message, offset + 4, size));
                offset += 4 + size;
            }
            return parameters;
        }

        private void Send(Socket client, byte id, byte[] message)
        {
            client.Send(m_encoderDecoder.EncodeMessagePacket(id, message).GetByte());
        }
    }
}
