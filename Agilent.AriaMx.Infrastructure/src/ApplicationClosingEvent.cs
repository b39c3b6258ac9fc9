using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the application closes.
    /// </summary>
    public class ApplicationClosingEvent : CompositePresentationEvent<int>
    {
    }
}
