/*
 * A Prism aggregator event whose subscribers each receive one bool payload.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class UserLockedEvent : CompositePresentationEvent<bool>
    {
    }
}
