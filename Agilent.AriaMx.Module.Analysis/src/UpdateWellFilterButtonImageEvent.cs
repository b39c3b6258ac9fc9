/*
 * Declares a Prism event that carries a TargetStatus under a string key, subscribed to separately
 * from UpdateTargetFilterButtonImageEvent.
 */
using System.Collections.Generic;

using Agilent.AriaMx.Infrastructure;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class UpdateWellFilterButtonImageEvent : CompositePresentationEvent<KeyValuePair<string, TargetStatus>>
	{
	}
}
