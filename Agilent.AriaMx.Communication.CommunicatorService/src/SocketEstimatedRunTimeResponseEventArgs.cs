using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// Estimated time response notification
    /// Response received to compute the experiment run time based on the assay paramater set to the low level code 
    /// </summary>

    public class SocketEstimatedRunTimeResponseEventArgs : EventArgs
    {
        /// <summary>
        /// The value is kept as given, with no unit conversion or range check. Callers must know
        /// the unit the instrument sent.
        /// </summary>
        int iRunTime = 0;

        public SocketEstimatedRunTimeResponseEventArgs(int RunTime)
        {
            iRunTime = RunTime;
        }

        /// <summary>
        /// Estimated run time for the assay
        /// </summary>
        public int RunTime
        {
            get
            {
                return iRunTime;
            }
        }
    }
}
