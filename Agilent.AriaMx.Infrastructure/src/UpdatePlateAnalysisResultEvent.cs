using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This will event will be call after plate setup calaculating the analysis result.
    /// This event is to Update full profiles graph in analysis experiment, if exist.
    /// </summary>
    /// <status>@Registered</status>
    public class UpdatePlateAnalysisResultEvent : CompositePresentationEvent<string>
    {
    }
}
