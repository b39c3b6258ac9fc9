namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The login window; the main window and the menu show it through the service locator.
    /// Callers show it as the Window it is.
    /// </summary>
    public interface ILoginDialog
    {
    }
}
