/*
 * Declares a Prism event that publishes PlotsSelectionData under a string key.
 */
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class PlotsSelectionChangedEvent : CompositePresentationEvent<System.Collections.Generic.KeyValuePair<string, PlotsSelectionData>>
	{
	}
}
