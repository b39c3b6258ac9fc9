using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This will event will be call to update qPCR analysis setting changes.
    /// Need to update the ui and set wells color in plate setup.
    /// Need to update the ui and set wells color in plate setup.
    /// </summary>
    /// <status>@Reviewed</status>
    public class UpdateAnalysisSettingStatusEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
