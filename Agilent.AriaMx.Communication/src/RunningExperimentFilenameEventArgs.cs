/*
 * Event arguments carrying the running experiment's file name. Unlike the other args here,
 * RunningFilename has a public setter, so a handler can replace it.
 */
using Agilent.AriaMx.InstrumentCommunicator;
using System;

namespace Agilent.AriaMx.Communication
{
    public class RunningExperimentFilenameEventArgs : EventArgs
    {
        private string m_filename;
        public RunningExperimentFilenameEventArgs(string filename)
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
