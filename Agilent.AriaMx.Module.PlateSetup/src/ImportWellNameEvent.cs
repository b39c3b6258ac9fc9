using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    #region Import Well Event

    /// <summary>
    /// Import Well Name Event
    /// </summary>
    public class ImportWellNameEvent : CompositePresentationEvent<string>
    {
    }

    #endregion Import Well Event
}
