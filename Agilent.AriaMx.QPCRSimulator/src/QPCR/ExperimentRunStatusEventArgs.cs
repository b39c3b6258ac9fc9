/*
 * Event data holding one RunStatus. The parameterless constructor leaves it at its type's default
 * until the setter assigns it, and the value can still change after the event is raised.
 */
using System;
using Agilent.AriaMx.QPCRSimulator.Communication;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    public class ExperimentRunStatusEventArgs : EventArgs
    {
        private RunStatus m_currentRunStatus;

        public ExperimentRunStatusEventArgs() { }

        public ExperimentRunStatusEventArgs(RunStatus currentRunStatus) { m_currentRunStatus = currentRunStatus; }

        public RunStatus CurrentRunStatus { get { return m_currentRunStatus; } set { m_currentRunStatus = value; } }
    }
}
