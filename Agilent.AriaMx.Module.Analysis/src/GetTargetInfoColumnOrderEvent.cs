/*
 * Prism event whose payload pairs a string key with a list of strings.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;



namespace Agilent.AriaMx.Module.Analysis
{
    public class GetTargetInfoColumnOrderEvent : CompositePresentationEvent<KeyValuePair<string, List<string>>>
    {
        
    }
}
