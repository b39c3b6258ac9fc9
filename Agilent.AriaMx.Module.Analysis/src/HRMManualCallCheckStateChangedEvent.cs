using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Published when the checked HRM manual-call rows of the result table change; the payload pairs
    /// the screen key with the checked rows.
    /// </summary>
    public class HRMManualCallCheckStateChangedEvent : CompositePresentationEvent<KeyValuePair<string, List<SelectedResultData>>>
    {
    }
}
