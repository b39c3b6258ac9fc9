/*
 * Contract for types that expose a single CleanUp call.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public interface ICleanable
    {
        void CleanUp();
    }
}
