/*
 * Holds the state of one TCP connection to an instrument: the socket and its address, a fixed
 * 5120-byte receive buffer with a read offset, a queue of pending requests, flags and counters,
 * and send and receive timestamps.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Agilent.AriaMx.Communication.CommunicatorService;
using System.Collections;

namespace Agilent.AriaMx.InstrumentCommunicator
{
    public class AriaMxSocket
    {     
        public const int BufferSize = 5120;    
        public Socket TCPSocket { get; set; }
        public string IpAddress;
        public ushort Port;
        public ushort ProcessId;
        public byte[] ReceivedDataBuffer { get; set; }
        public bool Captured;
        public bool Monitored;
        public int WellCount;
        public int DyeCount;
        public bool Multipart;
        public int RetryCount;
        public DateTime LastSendTime;
        public DateTime LastReceiveTime;
        public Queue<AriaMxData> m_requestQueue = new Queue<AriaMxData>();
        public int StartReadIndex{ get; set;}

        /// <summary>
        /// Starts unsignaled. As an AutoResetEvent, each Set releases one waiting thread and then
        /// resets itself.
        /// </summary>
        public System.Threading.AutoResetEvent m_waitLastInstructionFinish = new System.Threading.AutoResetEvent(false);
        public AriaMxSocket(Socket socket, string ipAddress, ushort port)
        {
            this.TCPSocket = socket;
            this.IpAddress = ipAddress;
            this.Port = port;
            this.ReceivedDataBuffer = new byte[BufferSize];
            this.ProcessId = 0;
            // Both timestamps start at construction time, in local time rather than UTC.
            this.LastSendTime = DateTime.Now;
            this.LastReceiveTime = DateTime.Now;
        }
    }
}
