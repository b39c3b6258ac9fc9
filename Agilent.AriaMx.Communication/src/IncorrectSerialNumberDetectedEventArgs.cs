/*
 * Packages a received serial number, a reference serial number and a location value into
 * EventArgs, with an enum listing the data messages and experiment-ending points the location can
 * name.
 */
using System;

namespace Agilent.AriaMx.Communication
{
    public enum IncorrectSerialNumberDetectedLocation
    {
        ExperimentComplete,
        ExperimentAbortByPC,
        ExperimentAbortByInstrument,
        ExperimentCancelByPC,
        ExperimentCancelByInstrument,
        ExperimentStopByError,
        ExperimentStopByForceCancel,
        ExperimentAbortFail,
        DataPacket,
        RunTimeStatus
    }

    public class IncorrectSerialNumberDetectedEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as passed, with no null or equality check, and the private setters
        /// leave this constructor as their only writer.
        /// </summary>
        public IncorrectSerialNumberDetectedEventArgs(string receivedSN, string refSN, IncorrectSerialNumberDetectedLocation location)
        {
            ReceivedSerialNumber = receivedSN;
            ReferenceSerialNumber = refSN;
            MismatchLocation = location;
        }

        public IncorrectSerialNumberDetectedLocation MismatchLocation { get; private set; }
        public string ReceivedSerialNumber { get; private set;}
        public string ReferenceSerialNumber { get; private set; }
    }
}
