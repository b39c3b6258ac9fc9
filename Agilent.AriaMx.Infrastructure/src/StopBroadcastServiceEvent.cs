using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is fired during dispose of the application, to stop the started instrument connection distributor communications
    /// </summary>
    public class StopBroadcastServiceEvent: CompositePresentationEvent<int>
    {

    }
}
