namespace Agilent.AriaMx.Infrastructure
{
	using Microsoft.Practices.Prism.Events;

	/// <summary>
	/// Represents a change in standard unit.
	/// </summary>
	public class StandardUnitChangedEvent : CompositePresentationEvent<string>
	{
	}
}
