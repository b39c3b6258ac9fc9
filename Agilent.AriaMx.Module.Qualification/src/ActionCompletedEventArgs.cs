/*
 * Event data for a finished action: its type, a message, a nullable result and a list of Telerik
 * reports, all set only through the constructor.
 */
using System;
using System.Collections.Generic;
using Telerik.Reporting;

namespace Agilent.AriaMx.Module.Qualification
{
    public class ActionCompletedEventArgs : EventArgs
    {
        public ActionType ActionType { get; private set; }
        public string Message { get; private set; }
        public bool? Result { get; private set; }
        public List<Report> Reports { get; private set; }

        public ActionCompletedEventArgs(ActionType actionType, string message, bool? result, List<Report> reports)
        {
            ActionType = actionType;
            Message = message;
            Result = result;
            // The caller's list is kept as passed, not copied.
            Reports = reports;
        }
    }
}
