/*
 * Prism aggregator event whose payload pairs a string key with a Boolean flag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class ModifyTabularResultPagesEvent : CompositePresentationEvent<KeyValuePair<String, Boolean>> { }
}
