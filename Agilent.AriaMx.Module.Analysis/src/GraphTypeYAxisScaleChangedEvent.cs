/*
 * Declares two Prism events: one carries a column-option string, the other a key with an int and a
 * YAxisScaleType.
 */
using System;
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class ColumnOptionChangedEvent : CompositePresentationEvent<string>
	{
	}

	public class GraphTypeYAxisScaleChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<int, YAxisScaleType>>>
	{
	}

}
