using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Event informing the analysis setting screen to reset analysis setting once there is change in multi plate run data.
    /// </summary>
    public class ResetAnalysisSettingEvent : CompositePresentationEvent<string>
    { }
}
