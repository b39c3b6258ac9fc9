/*
 * Prism event whose payload pairs a string key with an integer and an AlleleGroup value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.Analysis
{
    public class AlleleGroupChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<int, AlleleGroup>>>
    {
    }
}
