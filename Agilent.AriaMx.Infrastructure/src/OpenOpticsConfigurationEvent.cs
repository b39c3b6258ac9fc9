/*
 * A Prism aggregator event that hands subscribers one bool on each publish.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class OpenOpticsConfigurationEvent : CompositePresentationEvent<bool>
    {
    }
}
