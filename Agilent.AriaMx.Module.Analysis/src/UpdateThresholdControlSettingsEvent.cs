/*
 * Declares a Prism event that carries an int and ThresholdControlSettings under a string key.
 */
using System;
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
	public class UpdateThresholdControlSettingsEvent : CompositePresentationEvent< KeyValuePair< string, Tuple<int,ThresholdControlSettings> > >
	{
	}
}
