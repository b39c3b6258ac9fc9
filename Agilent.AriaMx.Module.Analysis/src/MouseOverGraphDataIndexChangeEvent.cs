/*
 * Declares a Prism event that carries a HighlightedResultData under a string key.
 */
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class MouseOverGraphDataIndexChangeEvent : CompositePresentationEvent<KeyValuePair<string, HighlightedResultData>>
    {
    }
}
