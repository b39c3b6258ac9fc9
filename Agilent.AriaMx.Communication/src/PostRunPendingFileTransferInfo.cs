/*
 * Holds the post-run files still to be fetched and the thread that transfers them. The constructor
 * starts with an empty list, but both the list and the thread can be replaced from outside through
 * their setters.
 */
using System.Collections.Generic;
using System.Threading;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Configuration;
using System.Net.Sockets;
using Agilent.AriaMx.Communication.CommunicatorService;
using System.Windows;

namespace Agilent.AriaMx.Communication
{
    public class PostRunPendingFileTransferInfo
    {
        #region Public Members
        public PostRunPendingFileTransferInfo()
        {
            PostRunPendingFileList = new List<PostRunFileInfo>();
        }
        public List<PostRunFileInfo> PostRunPendingFileList { get; set; }
        public Thread TransferThread { get; set; }
        public bool IsTransferingPostRunFile
        {
            get
            {
                // A thread that was never assigned counts as not transferring; otherwise the
                // result follows the thread's IsAlive.
                if (TransferThread == null)
                {
                    return false;
                }
                return TransferThread.IsAlive;
            }
        }
        /// <summary>
        /// The thread is aborted whenever it is alive, including when it is sleeping or
        /// waiting. The pending list is always cleared.
        /// </summary>
        public void CancelPostRunFileTransfer()
        {
            if (TransferThread != null && TransferThread.IsAlive)
            {
                TransferThread.Abort();
            }
            PostRunPendingFileList.Clear();
        }
        #endregion Public Members
    }
}
