/*
 * Defines a Prism event whose payload pairs a string with a bool, an int and a string list.
 */
using System;
using System.Collections.Generic;

using Agilent.AriaMx.Model.Analysis;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class StandardCurveSelectedTargetChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<bool, int, List<string>>>> { }
}
