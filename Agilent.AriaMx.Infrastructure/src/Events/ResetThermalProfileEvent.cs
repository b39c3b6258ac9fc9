using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure.Events
{
    /// <summary>
    /// This event is to be used to call Reset TP button  
    /// </summary>
    /// <status>@Reviewed</status>
    public class ResetThermalProfileEvent : CompositePresentationEvent<string>
    {
    }
}
