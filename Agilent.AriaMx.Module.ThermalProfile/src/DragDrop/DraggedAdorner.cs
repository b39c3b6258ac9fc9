/*
 * Draws a semi-transparent copy of the dragged data over the adorned item, using the given
 * template, and moves it by a translation that SetPosition updates. The adorner adds itself to the
 * supplied layer when constructed and leaves it only through Detach.
 */
namespace Agilent.AriaMx.Module.ThermalProfile.DragDrop
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    public class DraggedAdorner : Adorner
    {
        #region Fields

        private ContentPresenter m_contentPresenter;
        private double m_left;
        private double m_top;
        private AdornerLayer m_adornerLayer;
       
        #endregion Fields

        #region Constructors

        public DraggedAdorner(object dragDropData, DataTemplate dragDropTemplate, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            this.m_adornerLayer = adornerLayer;

            this.m_contentPresenter = new ContentPresenter();
            this.m_contentPresenter.Content = dragDropData;
            this.m_contentPresenter.ContentTemplate = dragDropTemplate;
            this.m_contentPresenter.Opacity = 0.7;

            this.m_adornerLayer.Add(this);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The single visual child is the content presenter, which GetVisualChild returns for any
        /// index.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Calling Update makes the layer query the transform again, so GetDesiredTransform picks
        /// up the new offsets. The update is skipped when there is no content.
        /// </summary>
        public void SetPosition(double left, double top)
        {
            this.m_left = left - 1; //due to the positioning of the drag adorner this hack adjust the adorner to have the same position as the source item
            this.m_top = top + 13; //due to the positioning of the drag adorner this hack adjust the adorner to have the same position as the source item
            if (this.m_adornerLayer != null && this.m_contentPresenter.Content != null)
            {
                this.m_adornerLayer.Update(this.AdornedElement);
            }
        }

        /// <summary>
        /// The adorner is sized by the template content rather than by the adorned element.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            this.m_contentPresenter.Measure(constraint);
            return this.m_contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.m_contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.m_contentPresenter;
        }

        /// <summary>
        /// The translation is appended after the layer's own transform, so m_left and m_top shift
        /// the copy relative to the adorned element.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(this.m_left, this.m_top));

            return result;
        }

        /// <summary>
        /// Removes the adorner from the same layer the constructor added it to.
        /// </summary>
        public void Detach()
        {
            this.m_adornerLayer.Remove(this);
        }

        #endregion Methods
    }
}
