using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload is the experiment key; asks for the list of the most recently used HRM calibration plate files.
    /// </summary>
    public class GetMostRecentUsedHCPFileListEvent : CompositePresentationEvent<string>
    {
    }
}
