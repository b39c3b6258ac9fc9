/*
 * Declares two keyed Prism events for melt curves: one carries an int and a
 * MeltCurveSettingsProperty, the other a value-label flag.
 */
using System;
using System.Collections.Generic;

using Agilent.AriaMx.Model.Analysis.Results.Model;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class MeltCurveSettingsChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<int, MeltCurveSettingsProperty>>>
	{
	}

	public class MeltCurveShowValueLabelStateChangedEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
	{
	}
}
