namespace Agilent.AriaMx.Infrastructure
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Process RDML file interface 
	/// </summary>
	public interface IRdml
	{
		/// <summary>
		/// Export the rdml data to a file
		/// </summary>
		/// <param name="rdmlData">The rdml data</param>
		/// <param name="fileName">The file name</param>
		void ExportToRdml(RdmlType rdmlData, string fileName);

		/// <summary>
		/// Validate the rdml data
		/// </summary>
		/// <param name="xmlFileStream">The rdml file stream</param>
		/// <returns>The validation result</returns>
		ValidationResult ValidateRdml(System.IO.Stream xmlFileStream);
	}
}
