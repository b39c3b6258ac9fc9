/*
 * Declares two Prism pub-sub events: one carries a string-keyed HRMManualCallingData pair, the
 * other a plain string.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    using System.Collections.Generic;
    using Microsoft.Practices.Prism.Events;
    using System.Windows;

    public class UpdateHRMManualCallEvent
        : CompositePresentationEvent<KeyValuePair<string, HRMManualCallingData>>
    {
    }

    public class UpdateHRMManualCallPropertyChangedEvent
        : CompositePresentationEvent<string>
    {
    }

}
