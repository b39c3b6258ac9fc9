using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when the data of its run on the instrument is to be discarded.
    /// </summary>
    public class DiscardInstrumentDataEvent : CompositePresentationEvent<string>
    {
    }
}
