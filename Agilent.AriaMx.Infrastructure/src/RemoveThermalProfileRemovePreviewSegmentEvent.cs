using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when the preview segment of its thermal profile is to be removed.
    /// </summary>
    public class RemoveThermalProfileRemovePreviewSegmentEvent : CompositePresentationEvent<string>
    {
    }
}
