/*
 * Prism event type whose payload is one string value.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class GetPlotsViewMaxWidthChangeEvent : CompositePresentationEvent<string>
    {
    }
}
