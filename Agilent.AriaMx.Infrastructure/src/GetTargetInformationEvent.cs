using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Occurs when TargetInformation and Dye Info from Thermal Profile Setup is requested for Plate setup window.
    /// </summary>
    /// <status>@Reviewed</status>
    internal class GetTargetInformationEvent : CompositePresentationEvent<string>
    {
    }
}
