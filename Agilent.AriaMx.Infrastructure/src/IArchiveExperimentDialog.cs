namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The window that archives experiments; the menu shows it through the service locator.
    /// Callers show it as the Window it is.
    /// </summary>
    public interface IArchiveExperimentDialog
    {
    }
}
