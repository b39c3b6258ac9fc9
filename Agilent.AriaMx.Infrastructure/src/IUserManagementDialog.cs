namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The window that manages users; the menu shows it through the service locator.
    /// Callers show it as the Window it is.
    /// </summary>
    public interface IUserManagementDialog
    {
    }
}
