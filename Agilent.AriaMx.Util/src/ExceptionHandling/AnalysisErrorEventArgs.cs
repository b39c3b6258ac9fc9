/*
 * Event data raised by ErrorManager.ReportError, pairing the error type and parameters stored by
 * SetErrorParameters with the reported error.
 */
using System;

namespace Agilent.AriaMx.ExceptionHandling
{
    public class AnalysisErrorEventArgs : EventArgs
    {
        public ErrorType ErrorType { get; set; }
        public ErrorParam Parameters { get; set; }
        public IApplicationError Error { get; set; }

        public AnalysisErrorEventArgs(ErrorType errorType, ErrorParam parameters, IApplicationError error)
        {
            ErrorType = errorType;
            // Null if no parameters were set or StopLogging cleared them.
            Parameters = parameters;
            Error = error;
        }
    }
}
