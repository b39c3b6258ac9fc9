/*
 * A Prism event whose payload pairs a string key with a PageData.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;
using Agilent.AriaMx.Module.Reports.Models;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class ItemsPanelSelectionEvent: CompositePresentationEvent<KeyValuePair<string,PageData>>
    {
    }
}
