namespace Agilent.AriaMx.Infrastructure
{
	using Microsoft.Practices.Prism.Events;

	/// <summary>
	/// Event to start launch experiment
	/// </summary>
	public class StartRunExperimentEvent : CompositePresentationEvent<string>
	{
	}
}
