namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The window that adds a database connection; the menu shows it through the service locator.
    /// Callers show it as the Window it is.
    /// </summary>
    public interface IAddDatabaseDialog
    {
    }
}
