/*
 * Declares a sink that takes audit text and can be emptied.
 */
namespace Agilent.AriaMx.Infrastructure.AuditTrailServices
{
    public interface IAuditLog
    {
        void AddLog(string text);

        void ClearLog();
    }
}
