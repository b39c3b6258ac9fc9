/*
 * Contract for a service that can be asked to discover pending files.
 */
namespace Agilent.AriaMx.Module.Communication
{
    public interface IInstrumentBroadcastService
    {
        void DiscoverPendingFiles();
    }
}
