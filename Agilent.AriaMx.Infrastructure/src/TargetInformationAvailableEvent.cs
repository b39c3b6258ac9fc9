using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Occurs when TargetInformation and Dye Info form Thermal Profile Setup are Available which is consumed by Plate Setup in GetCurrentTargetAssayInfo() method.
    /// </summary>
    /// <status>@UnReviewed</status>
    internal class TargetInformationAvailableEvent : CompositePresentationEvent<string>
    {
        
    }
}
