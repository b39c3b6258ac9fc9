using System.Collections.Generic;
using Agilent.AriaMx.Module.Analysis.Models;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload pairs the experiment key with the properties of the graph whose dialog is opened.
    /// </summary>
    public class OpenGraphPropertiesDialogEvent : CompositePresentationEvent<KeyValuePair<string, GraphProperties>>
    {
    }
}
