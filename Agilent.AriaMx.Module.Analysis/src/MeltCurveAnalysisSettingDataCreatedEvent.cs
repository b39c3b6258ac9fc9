/*
 * Declares a Prism event that publishes a MeltCurveAnalysisSettingData instance under a string
 * key.
 */
using System.Collections.Generic;

using Agilent.AriaMx.Model.Analysis.Results.Model;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class MeltCurveAnalysisSettingDataCreatedEvent : CompositePresentationEvent< KeyValuePair<string, MeltCurveAnalysisSettingData> >
	{
	}
}
