namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The window of the qualification tests; it is shown through the service locator.
    /// Callers show it as the Window it is.
    /// </summary>
    public interface IQualificationDialog
    {
    }
}
