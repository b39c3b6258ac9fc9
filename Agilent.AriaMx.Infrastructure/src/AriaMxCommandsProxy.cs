namespace Agilent.AriaMx.Infrastructure
{
	using System.ComponentModel.Composition;

	using Microsoft.Practices.Prism.Commands;

	/// <summary>
	/// ExportAttribute wrapper class for exporting Commands provided by Prism.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class AriaMxCommandsProxy
	{
		#region File CompositeCommands
		/// <summary>
		/// Save a single dictionaries analysis
		/// </summary>
		public virtual CompositeCommand SaveCommand
		{
			// Every proxy getter returns the shared static command from AriaMxCommands, so each
			// NonShared proxy instance exposes the same CompositeCommand objects and registrations
			// made through any proxy reach all of them.
			get { return AriaMxCommands.SaveCommand; }
		}

		/// <summary>
		/// Close a single dictionaries analysis
		/// </summary>
		public virtual CompositeCommand CloseCommand
		{
			get { return AriaMxCommands.CloseCommand; }
		}

		/// <summary>
		/// Saves all open dictionaries analysis(s)
		/// </summary>
		public virtual CompositeCommand SaveAllCommand
		{
			// Virtual so a test or derived proxy can substitute a different command.
			get { return AriaMxCommands.SaveAllCommand; }
		}


		/// <summary>
		/// Closes all open dictionaries analysis(s)
		/// </summary>
		public virtual CompositeCommand CloseAllCommand
		{
			get { return AriaMxCommands.CloseAllCommand; }
		}
		#endregion
	}
}
