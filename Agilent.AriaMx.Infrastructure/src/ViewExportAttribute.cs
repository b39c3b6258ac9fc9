namespace Agilent.AriaMx.Infrastructure
{
	using System;
	using System.ComponentModel.Composition;

	/// <summary>
	/// An attribute exported with a new view to add the underlying <see cref="ViewItem"/> to a <see cref="Region"/>.
	/// </summary>
	[MetadataAttribute]
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ViewExportAttribute : ExportAttribute, IViewRegionRegistration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ViewExportAttribute"/> class.
		/// </summary>
		public ViewExportAttribute() : base(typeof(object))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewExportAttribute"/> class.
		/// </summary>
		/// <param name="viewName">The contract name to export the view as.</param>
		public ViewExportAttribute(string viewName)
			: base(viewName, typeof(object))
		{
		}

		/// <summary>
		/// Gets or sets the name of the <see cref="Microsoft.Practices.Prism.Regions.IRegion"/> the view is to be put into.
		/// </summary>
		/// <value>The name of the region.</value>
		public string RegionName { get; set; }
	}
}
