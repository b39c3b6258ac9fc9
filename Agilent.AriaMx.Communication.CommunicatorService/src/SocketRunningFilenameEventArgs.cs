/*
 * Event payload holding one running-file name. The constructor assigns it through the public
 * setter, and handlers can replace it later.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    public class SocketRunningFilenameEventArgs : EventArgs
    {
        private string m_filename;

        public SocketRunningFilenameEventArgs(string filename)
        {
            RunningFilename = filename;
        }

        public string RunningFilename
        {
            get { return m_filename; }
            set { m_filename = value; }
        }
    }
}
