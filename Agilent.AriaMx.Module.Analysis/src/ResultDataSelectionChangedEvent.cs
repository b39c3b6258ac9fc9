/*
 * Declares two Prism events, each under a string key: one publishes a
 * SelectedResultDataCollection, the other a HighlightedResultData.
 */
using System.Collections.Generic;

using Agilent.AriaMx.Infrastructure;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class ResultDataSelectionChangedEvent : CompositePresentationEvent<KeyValuePair<string, SelectedResultDataCollection>>
	{
	}

	public class HighlightedResultDataChangeEvent : CompositePresentationEvent<KeyValuePair<string, HighlightedResultData>>
    {
    }
}
