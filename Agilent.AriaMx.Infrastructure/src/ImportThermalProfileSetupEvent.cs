/*
 * Prism event type with a string payload that subscribers receive when it is published.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class ImportThermalProfileSetupEvent : CompositePresentationEvent<string>
    {
        public ImportThermalProfileSetupEvent(): base()
        {
        }
    }
}
