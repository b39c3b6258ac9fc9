using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when the connection to the database breaks or comes back.
    /// </summary>
    public class DatabaseConnectionBrokenEvent : CompositePresentationEvent<bool>
    {
    }
}
