/*
 * Event payload carrying a single PendingFilesReplyData. The XmlRoot attribute and the public
 * parameterless constructor let XmlSerializer create the object and fill MessageReceived.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    [XmlRoot("InstrumentPendingFilesArgs")]
    public class InstrumentPendingFilesArgs : EventArgs
    {
        public InstrumentPendingFilesArgs()
        {
        }

        public InstrumentPendingFilesArgs(PendingFilesReplyData messageReceived)
        {
            MessageReceived = messageReceived;
        }

        public PendingFilesReplyData MessageReceived { get; set; }
    }
}
