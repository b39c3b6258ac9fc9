/*
 * Carries the outcome of a test or test batch to completion handlers: a nullable pass flag, a
 * message and reports, each set only at construction.
 */
using System;
using System.Collections.Generic;
using Telerik.Reporting;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Execution completed event args.
    /// </summary>
    public class ExecutionCompletedEventArgs : EventArgs
    {
        public bool? IsPassed { get; private set; }
        public string Message { get; private set; }
        public List<Report> Reports { get; private set; }
        public ExecutionCompletedEventArgs(bool? isPassed, string message, List<Report> reports)
        {
            IsPassed = isPassed;
            Message = message;
            // The list reference is stored as given, so the caller and handlers share one
            // instance.
            Reports = reports;
        }
    }
}
