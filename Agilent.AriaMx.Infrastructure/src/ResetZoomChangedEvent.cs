namespace Agilent.AriaMx.Infrastructure
{
	using System.Collections.Generic;

	using Microsoft.Practices.Prism.Events;

	/// <summary>
	/// Event raised when the zoom of a plot is reset.
	/// </summary>
	public class ResetZoomChangedEvent : CompositePresentationEvent<KeyValuePair<string, Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots>>
	{
	}
}
