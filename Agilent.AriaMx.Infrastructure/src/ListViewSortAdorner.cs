namespace Agilent.AriaMx.Infrastructure
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Documents;

	/// <summary>
	/// ListView column header adorner for sorting.
	/// </summary>
	public class ListViewSortAdorner : Adorner
	{
		#region Members

		private readonly Geometry m_ascendingGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
		private readonly Geometry m_descendingGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");
		#endregion Members

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="element">
		/// reference to UIElement
		/// </param>
		/// <param name="sortDirection">
		/// sort order
		/// </param>
		public ListViewSortAdorner(UIElement element, ListSortDirection sortDirection) : base(element)
		{
			SortDirection = sortDirection;
		}
		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets SortDirection.
		/// </summary>
		public ListSortDirection SortDirection { get; private set; }

		#endregion Properties

		#region Overrides

		/// <summary>
		/// Render
		/// </summary>
		/// <param name="drawingContext">
		/// <see cref="DrawingContext"/>
		/// </param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			Size renderSize = AdornedElement.RenderSize;
			// Headers narrower than 20 units get no arrow, so it does not overlap the header text.
			if (renderSize.Width < 20)
			{
				return;
			}

			// Puts the 10 by 5 triangle 15 units in from the right edge, centred vertically:
			// height 25 gives a top of 10.
			drawingContext.PushTransform(new TranslateTransform(AdornedElement.RenderSize.Width - 15, (AdornedElement.RenderSize.Height - 5) / 2));
			// Ascending draws the upward-pointing geometry and descending the downward one.
			drawingContext.DrawGeometry(Brushes.LightGray, null, SortDirection == ListSortDirection.Ascending ? m_descendingGeometry : m_ascendingGeometry);
			drawingContext.Pop();
		}

		#endregion Overrides
	}
}
