/*
 * Prism aggregator event whose payload pairs a string key with a TabularResultDisplayInformation
 * object.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.Module.Reports.Models;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class TabularResultDisplayInformationChangedEvent : CompositePresentationEvent<KeyValuePair<String, TabularResultDisplayInformation>> { }
}
