using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when general settings are saved; the payload lists the names of the appSettings keys that changed.
    /// </summary>
    public class GeneralSettingChangedEvent : CompositePresentationEvent<List<string>>
    {
    }
}
