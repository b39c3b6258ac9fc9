/*
 * Prism aggregator event whose payload is a single string.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class ScrollToCoverPageEvent : CompositePresentationEvent<string>
    {

    }
}
