// A stand-in for the SciChart 1.x WPF chart library, written for this project: chart modifiers.
// The surface draws nothing and passes no mouse input on, so the mouse handlers are only called
// by derived modifiers.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Abt.Controls.SciChart
{
    /// <summary>
    /// The base of the modifiers (mouse tools) of a surface.
    /// </summary>
    public class ChartModifierBase : FrameworkElement
    {
        private readonly Canvas m_modifierSurface = new Canvas();

        /// <summary>
        /// Makes a detached, enabled modifier.
        /// </summary>
        public ChartModifierBase()
        {
            IsEnabledChanged += ChartModifierBase_IsEnabledChanged;
        }

        /// <summary>
        /// The surface the modifier is attached to, or null.
        /// </summary>
        public SciChartSurface ParentSurface { get; private set; }

        /// <summary>
        /// The canvas the modifier puts its elements on.
        /// </summary>
        public Canvas ModifierSurface
        {
            get { return m_modifierSurface; }
        }

        /// <summary>
        /// The X axis of the parent surface.
        /// </summary>
        public NumericAxis XAxis
        {
            get { return ParentSurface != null ? ParentSurface.XAxis : null; }
        }

        /// <summary>
        /// The Y axis of the parent surface.
        /// </summary>
        public NumericAxis YAxis
        {
            get { return ParentSurface != null ? ParentSurface.YAxis : null; }
        }

        /// <summary>
        /// The outer element of the parent surface.
        /// </summary>
        public SciChartSurface RootGrid
        {
            get { return ParentSurface; }
        }

        /// <summary>
        /// A point of the surface relative to an element of it; nothing is laid out, so the
        /// point is returned as it is.
        /// </summary>
        public Point GetPointRelativeTo(Point point, UIElement element)
        {
            return point;
        }

        /// <summary>
        /// Called after the modifier is attached to a surface.
        /// </summary>
        public virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the modifier is detached from its surface.
        /// </summary>
        public virtual void OnDetached()
        {
        }

        /// <summary>
        /// Called when a mouse button is pressed over the surface.
        /// </summary>
        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        /// <summary>
        /// Called when the mouse moves over the surface.
        /// </summary>
        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }

        /// <summary>
        /// Called when a mouse button is released over the surface.
        /// </summary>
        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        /// <summary>
        /// Called when the mouse wheel turns over the surface.
        /// </summary>
        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }

        /// <summary>
        /// Called after the parent surface has drawn itself.
        /// </summary>
        public virtual void OnParentSurfaceRendered(SciChartRenderedMessage e)
        {
        }

        /// <summary>
        /// Called when IsEnabled changes.
        /// </summary>
        protected virtual void OnIsEnabledChanged()
        {
        }

        /// <summary>
        /// Attaches the modifier to a surface; the modifier takes the surface's DataContext.
        /// </summary>
        internal virtual void Attach(SciChartSurface surface)
        {
            ParentSurface = surface;
            SetBinding(DataContextProperty, new Binding("DataContext") { Source = surface });
            OnAttached();
        }

        /// <summary>
        /// Detaches the modifier from its surface.
        /// </summary>
        internal virtual void Detach()
        {
            OnDetached();
            BindingOperations.ClearBinding(this, DataContextProperty);
            ParentSurface = null;
        }

        private void ChartModifierBase_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnIsEnabledChanged();
        }
    }

    /// <summary>
    /// Several modifiers attached to a surface together.
    /// </summary>
    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        private readonly ObservableCollection<ChartModifierBase> m_childModifiers = new ObservableCollection<ChartModifierBase>();

        /// <summary>
        /// Makes an empty group.
        /// </summary>
        public ModifierGroup()
        {
            m_childModifiers.CollectionChanged += ChildModifiers_CollectionChanged;
        }

        /// <summary>
        /// The modifiers of the group.
        /// </summary>
        public ObservableCollection<ChartModifierBase> ChildModifiers
        {
            get { return m_childModifiers; }
        }

        /// <summary>
        /// Attaches the group and then each of its modifiers.
        /// </summary>
        internal override void Attach(SciChartSurface surface)
        {
            base.Attach(surface);
            foreach (ChartModifierBase modifier in ChildModifiers)
            {
                modifier.Attach(surface);
            }
        }

        /// <summary>
        /// Detaches each of its modifiers and then the group.
        /// </summary>
        internal override void Detach()
        {
            foreach (ChartModifierBase modifier in ChildModifiers)
            {
                modifier.Detach();
            }
            base.Detach();
        }

        /// <summary>
        /// Attaches modifiers added to a group that is attached already (XAML sets the group on
        /// its surface before it fills the group), and detaches removed ones.
        /// </summary>
        private void ChildModifiers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ParentSurface == null)
            {
                return;
            }
            if (e.OldItems != null)
            {
                foreach (ChartModifierBase modifier in e.OldItems)
                {
                    modifier.Detach();
                }
            }
            if (e.NewItems != null)
            {
                foreach (ChartModifierBase modifier in e.NewItems)
                {
                    modifier.Attach(ParentSurface);
                }
            }
        }
    }

    /// <summary>
    /// Zooms to a rectangle dragged with the mouse.
    /// </summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
    }

    /// <summary>
    /// Zooms with the mouse wheel.
    /// </summary>
    public class MouseWheelZoomModifier : ChartModifierBase
    {
    }

    /// <summary>
    /// The mouse input handed to a modifier.
    /// </summary>
    public class ModifierMouseArgs : EventArgs
    {
        /// <summary>
        /// The mouse position on the surface.
        /// </summary>
        public Point MousePoint { get; set; }

        /// <summary>
        /// Whether a modifier has dealt with the input.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Tells modifiers that their surface has drawn itself.
    /// </summary>
    public class SciChartRenderedMessage
    {
    }
}
