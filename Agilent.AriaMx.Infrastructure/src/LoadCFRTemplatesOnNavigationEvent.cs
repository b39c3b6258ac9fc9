using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published with the experiment key when the templates of the database are to be loaded.
    /// </summary>
    public class LoadCFRTemplatesOnNavigationEvent : CompositePresentationEvent<string>
    {
    }
}
