namespace Agilent.AriaMx.Infrastructure
{
	using System;
	using System.Windows.Markup;

	/// <summary>
	/// Markup extension that can used to return unique name.
	/// </summary>
	public class UniqueNameExtension : MarkupExtension
	{
		#region Members
		private string m_name;
		#endregion Members

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="UniqueNameExtension"/> class.
		/// </summary>
		public UniqueNameExtension()
		{
			// Created once per markup use, so each place the extension appears in XAML gets its
			// own 32-character hex name.
			m_name = Guid.NewGuid().ToString("N");
		}
		#endregion Constructors

		#region Overrides

		/// <summary>
		/// Returns unique name.
		/// </summary>
		/// <param name="serviceProvider">
		/// The service provider, which is not used.
		/// </param>
		/// <returns>
		/// Unique name.
		/// </returns>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return m_name;
		}
		#endregion
	}
}
