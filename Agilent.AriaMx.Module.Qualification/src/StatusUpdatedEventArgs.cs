/*
 * Event data holding one status message, set only through the constructor.
 */
using System;

namespace Agilent.AriaMx.Module.Qualification
{
    public class StatusUpdatedEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public StatusUpdatedEventArgs(string message)
        {
            Message = message;
        }
    }
}
