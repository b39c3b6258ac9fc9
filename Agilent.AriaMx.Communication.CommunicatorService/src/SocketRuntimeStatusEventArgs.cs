/*
 * Event payload wrapping the RuntimeStatusData passed to its constructor. That value is exposed
 * through a getter-only property of the same name and is neither checked nor transformed.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{

    public class SocketRuntimeStatusEventArgs : EventArgs
    {
        private RuntimeStatusData m_runtimeStatusData;

        public SocketRuntimeStatusEventArgs(RuntimeStatusData runtimeStatusData)
        {
            m_runtimeStatusData = runtimeStatusData;
        }

        public RuntimeStatusData RuntimeStatusData
        {
            get { return m_runtimeStatusData; }
        }
    }
}
