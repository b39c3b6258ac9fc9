/*
 * Carries the result of one post-run file transfer: the file name, whether it succeeded, its
 * destination path and its path on the instrument. All values are fixed at construction except
 * FileInUsedState, which starts as No and can be set afterwards.
 */
using System;
using Agilent.AriaMx.ModelNew.Generic.Plate;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// EventArgs to handle transfer status events
    /// </summary>
    public class PostRunPendingFileTransferStatusEventArgs : EventArgs
    {
        public bool IsTransferSuccessfuly { get; private set; }
        public string ExperimentFileName { get; private set; }
        public string FileTransferDestinationPath { get; private set; }
        public InstrumentState FileInUsedState { get; set; }
        public string InstrumentIPAddress { get; private set; }
        public string ExperimentFilePathAtInstrument { get; private set; }
        public PostRunPendingFileTransferStatusEventArgs(string experimentFileName, bool isTransferSuccessfully, string fileTransferDestinationPath, string instrumentIPAddress, string experimentFilePathAtInstrument)
        {
            FileInUsedState = InstrumentState.No;
            IsTransferSuccessfuly = isTransferSuccessfully;
            ExperimentFileName = experimentFileName;
            FileTransferDestinationPath = fileTransferDestinationPath;
            InstrumentIPAddress = instrumentIPAddress;
            ExperimentFilePathAtInstrument = experimentFilePathAtInstrument;
        }
    }
}
