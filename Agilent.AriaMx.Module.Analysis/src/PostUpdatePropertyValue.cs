/*
 * Prism aggregator event carrying a string key paired with a boolean flag.
 */
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class PostUpdatePropertyValue : CompositePresentationEvent<KeyValuePair<string, bool>> { }
}
