/*
 * Declares a Prism aggregator event whose payload is a single string.
 */
using Microsoft.Practices.Prism.Events;
namespace Agilent.AriaMx.Infrastructure
{
    public class ApplyAnalysisSettingCompleteEvent : CompositePresentationEvent<string>
    {
    }
}
