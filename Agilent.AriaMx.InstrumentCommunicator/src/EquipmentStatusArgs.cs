/*
 * Event-argument wrapper that carries a received equipment-status socket message to event
 * subscribers.
 */
using System;
using Agilent.AriaMx.Communication.CommunicatorService;

namespace Agilent.AriaMx.InstrumentCommunicator
{
    public class EquipmentStatusArgs : EventArgs
    {
       
        public EquipmentStatusArgs(SocketEquipmentStatusEventArgs messageReceived)
        {
            this.MessageReceived = messageReceived;
        }
        public SocketEquipmentStatusEventArgs MessageReceived { get; set; }
    }
}
