/*
 * A Prism event that carries a string payload and adds no members.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.ThermalProfile.Event
{
    public class UpdateDataCollectionEvent : CompositePresentationEvent<string>
    {
    }
}
