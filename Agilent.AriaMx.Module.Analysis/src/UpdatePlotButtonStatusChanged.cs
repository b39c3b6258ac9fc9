/*
 * Prism aggregator event; subscribers receive a string key paired with a PlotsSelectionData.
 */
using Agilent.AriaMx.Module.Analysis.Models;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class UpdatePlotButtonStatusChanged : CompositePresentationEvent<KeyValuePair<string, PlotsSelectionData>> { }
}
