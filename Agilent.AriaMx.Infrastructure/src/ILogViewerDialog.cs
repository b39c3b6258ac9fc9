namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The window of the audit and system logs; the menu shows it through the service locator.
    /// Callers show it as the Window it is.
    /// </summary>
    public interface ILogViewerDialog
    {
    }
}
