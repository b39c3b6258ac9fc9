/*
 * Presentation source that hosts a visual tree in a VisualTarget tied to a HostVisual, so that
 * tree renders into the host. Setting RootVisual lays the root out at its unconstrained size and
 * records that in DesiredSize. The constructor registers the source, and Dispose unregisters it
 * and marks it disposed.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Agilent.AriaMx.CommonControls
{
    public class VisualTargetPresentationSource : PresentationSource
    {
        private VisualTarget _visualTarget;
        private bool _isDisposed;

        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            this._visualTarget = new VisualTarget(hostVisual);
            this.AddSource();
        }

        public Size DesiredSize { get; private set; }

        public override Visual RootVisual
        {
            get
            {
                return _visualTarget.RootVisual;
            }
            set
            {
                var oldRoot = _visualTarget.RootVisual;

                _visualTarget.RootVisual = value;

                // Tells the PresentationSource base about the swap so elements in the old and new
                // trees see their source change.
                this.RootChanged(oldRoot, value);

                var rootElement = value as UIElement;

                if (rootElement != null)
                {
                    // Infinite space lets the root take its natural size, so a 120x40 element
                    // reports 120x40 and is arranged at the origin.
                    rootElement.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));
                    this.DesiredSize = rootElement.DesiredSize;
                }
                else
                {
                    // A null root or one that is not a UIElement cannot be measured, so the size
                    // is zero.
                    this.DesiredSize = new Size(0, 0);
                }
            }
        }

        protected override CompositionTarget GetCompositionTargetCore()
        {
            return _visualTarget;
        }

        public override bool IsDisposed
        {
            get { return _isDisposed; }
        }

        internal void Dispose()
        {
            RemoveSource();
            _isDisposed = true;
        }
    }
}
