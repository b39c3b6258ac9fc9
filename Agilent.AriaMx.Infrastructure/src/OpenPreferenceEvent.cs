/*
 * A Prism aggregator event that hands subscribers one string on each publish.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class OpenPreferenceEvent : CompositePresentationEvent<string>
    {
    }
}
