/*
 * A Prism aggregator event that carries one bool payload from publisher to subscribers.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class CreateQualificationTestEvent : CompositePresentationEvent<bool>
    {
    }
}
