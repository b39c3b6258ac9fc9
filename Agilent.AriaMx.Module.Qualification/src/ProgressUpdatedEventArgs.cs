/*
 * Event data pairing a progress percentage with a message, both set at construction; the
 * percentage is stored with no range check.
 */
using System;

namespace Agilent.AriaMx.Module.Qualification
{
    public class ProgressUpdatedEventArgs : EventArgs
    {
        public double PercentCompleted { get; private set; }
        public string Message { get; private set; }

        public ProgressUpdatedEventArgs(double percentCompleted, string message)
        {
            PercentCompleted = percentCompleted;
            Message = message;
        }
    }
}
