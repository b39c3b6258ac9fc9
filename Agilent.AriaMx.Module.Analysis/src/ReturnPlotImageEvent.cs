/*
 * Prism aggregator event through which an ImageData is delivered alongside a string key.
 */
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class ReturnPlotImageEvent : CompositePresentationEvent<KeyValuePair<string, ImageData>> {  }
}
