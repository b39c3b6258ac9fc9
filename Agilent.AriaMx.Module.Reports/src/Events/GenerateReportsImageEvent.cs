/*
 * Prism aggregator event whose payload pairs a string key with a MajorScreen value.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class GenerateReportsImageEvent : CompositePresentationEvent<KeyValuePair<String, MajorScreen>> { }
}
