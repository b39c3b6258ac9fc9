/*
 * Declares a Prism event that publishes MinProductNumberData for a melt-curve chart under a string
 * key.
 */
using System.Collections.Generic;

using Agilent.AriaMx.Model.Analysis.Results.Model;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class UpdateMeltCurveChartMinProductNumberChangedEvent : CompositePresentationEvent<KeyValuePair<string, MinProductNumberData>>
	{
	}
}
