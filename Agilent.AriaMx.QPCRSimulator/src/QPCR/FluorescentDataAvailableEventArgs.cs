using System;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    /// <summary>
    /// Class that contains the available flourescent data
    /// </summary>
    public class FluorescentDataAvailableEventArgs : EventArgs
    {
        /// <summary>
        /// The flag and the packet are stored separately, so DataAvailable can be true while
        /// FluorescentData is still null.
        /// </summary>
        private bool bDataAvailable;
        private ExperimentDataPacketReply _Data;

        public FluorescentDataAvailableEventArgs() { }

        public FluorescentDataAvailableEventArgs(bool FluorescentDataAvailable, ExperimentDataPacketReply FluorescentData) { bDataAvailable = FluorescentDataAvailable; _Data = FluorescentData; }

        /// <summary>
        /// Gets or sets whether fluorescent data is available
        /// </summary>
        public bool DataAvailable { get { return bDataAvailable; } set { bDataAvailable = value; } }

        /// <summary>
        /// Gets or sets the fluorescent data
        /// </summary>
        public ExperimentDataPacketReply FluorescentData
        {
            get { return _Data; }
            set { _Data = value; }
        }
    }
}
