/*
 * Prism event whose payload pairs a string key with integer-tagged SelectedResultData entries and
 * a boolean flag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;


namespace Agilent.AriaMx.Module.Analysis
{
    public class HighlightedResultTableRowDataChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<List<Tuple<int, SelectedResultData>>,bool>>>
    {
        
    }
}
