using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Notify Event to update PlateNot row and column font size
    /// </summary>
    public class PlateButtonRowColumnChangedEvent : CompositePresentationEvent<KeyValuePair<string,double>>
    {
    }
}
