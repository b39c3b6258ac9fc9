namespace Agilent.AriaMx.Module.ThermalProfile.DragDrop
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// The line that shows where a dragged item will be dropped: before or after the adorned
    /// item container. It adds itself to the layer when constructed, and Detach removes it.
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        #region Fields

        private bool m_isSeparatorHorizontal;
        private AdornerLayer m_adornerLayer;
        private Pen m_pen;

        #endregion Fields

        #region Constructors

        public InsertionAdorner(bool isSeparatorHorizontal, bool isInFirstHalf, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            this.m_isSeparatorHorizontal = isSeparatorHorizontal;
            this.IsInFirstHalf = isInFirstHalf;
            this.m_adornerLayer = adornerLayer;
            this.IsHitTestVisible = false;
            this.m_pen = new Pen(Brushes.Gray, 2);
            this.m_pen.Freeze();

            this.m_adornerLayer.Add(this);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// True draws the line before the item, false after it.
        /// </summary>
        public bool IsInFirstHalf { get; set; }

        #endregion Properties

        #region Methods

        public void Detach()
        {
            this.m_adornerLayer.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = this.AdornedElement.RenderSize;
            Point startPoint;
            Point endPoint;
            if (this.m_isSeparatorHorizontal)
            {
                double y = this.IsInFirstHalf ? 0 : size.Height;
                startPoint = new Point(0, y);
                endPoint = new Point(size.Width, y);
            }
            else
            {
                double x = this.IsInFirstHalf ? 0 : size.Width;
                startPoint = new Point(x, 0);
                endPoint = new Point(x, size.Height);
            }
            drawingContext.DrawLine(this.m_pen, startPoint, endPoint);
        }

        #endregion Methods
    }
}
