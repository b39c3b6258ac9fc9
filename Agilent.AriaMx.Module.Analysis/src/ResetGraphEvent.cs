/*
 * Declares a Prism event that carries a boolean flag under a string key.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class ResetGraphEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
	{
	}
}
