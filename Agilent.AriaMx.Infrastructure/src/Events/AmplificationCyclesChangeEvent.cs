/*
 * Declares a Prism aggregator event carrying a single string payload.
 */
using Microsoft.Practices.Prism.Events;
namespace Agilent.AriaMx.Infrastructure.Events
{
    public class AmplificationCyclesChangeEvent : CompositePresentationEvent<string>
    {
    }
}
