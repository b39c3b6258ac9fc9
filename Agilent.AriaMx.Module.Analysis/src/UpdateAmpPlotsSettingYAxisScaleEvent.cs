/*
 * Declares a Prism event that carries a YAxisScaleType under a string key.
 */
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class UpdateAmpPlotsSettingYAxisScaleEvent : CompositePresentationEvent<KeyValuePair<string, YAxisScaleType>>
	{
	}
}
