/*
 * Contract for objects that can detach their event subscriptions on request.
 */
namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// IUnsubscribable
    /// </summary>
    public interface IUnsubscribable
    {
        void UnsubscribeEvents();
    }
}
