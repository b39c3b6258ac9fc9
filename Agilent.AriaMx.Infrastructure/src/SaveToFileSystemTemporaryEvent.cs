namespace Agilent.AriaMx.Infrastructure
{
	using System.Collections.Generic;

	using Microsoft.Practices.Prism.Events;

	/// <summary>
	/// Event to save an experiment temporarily to the file system.
	/// </summary>
	public class SaveToFileSystemTemporaryEvent : CompositePresentationEvent<KeyValuePair<string, ExperimentFileInfo>>
	{
	}
}
