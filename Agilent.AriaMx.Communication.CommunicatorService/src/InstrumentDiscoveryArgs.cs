using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Event Args class that stores information related to instrument discovery process
    /// </summary>
    public class InstrumentDiscoveryArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InstrumentDiscoveryArgs() : base()
        {
        }

        /// <summary>
        /// Class Constructor that accepts the messageReceived property
        /// </summary>
        /// <param name="messageReceived">DiscoveryBroadcastReplyData object representing the instrument that is available.</param>
        public InstrumentDiscoveryArgs(DiscoveryBroadcastReplyData messageReceived)
            : this()
        {
            // Chaining through this() keeps any setup added to the default constructor. Null is
            // accepted and stored as given.
            this.MessageReceived = messageReceived;
        }


        /// <summary>
        /// The setter is public, so a handler can replace the reply that later handlers of the same
        /// event see.
        /// </summary>
        public DiscoveryBroadcastReplyData MessageReceived { get; set; }
    }

    /// <summary>
    /// Exception that is thrown when an instrument is invalid. 
    /// </summary>
    public class InvalidInstrumentException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">message shown when this exception is thrown</param>
        public InvalidInstrumentException(string message)
            : base(message)
        {
        }
    }
}
