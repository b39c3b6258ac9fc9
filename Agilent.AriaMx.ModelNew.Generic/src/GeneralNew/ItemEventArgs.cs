using System;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    /// <summary>
    /// Represents supplemental data for an item change of an <see cref="ElementCollection"/> object.
    /// </summary>
    public abstract class ItemEventArgs : ElementChangedEventArgs
    {
        /// <summary>
        /// All state is readonly and set once in the constructor, so instances are immutable.
        /// </summary>
        private readonly IElementCollection collection;
        private readonly int index;
        private readonly bool valueIsAdjusting;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemEventArgs"/> class.
        /// </summary>
        /// <param name="collection">The element collection containing the element that changed.</param>
        /// <param name="index">The index of the element that changed.</param>
        /// <param name="valueIsAdjusting"><see langword="true" /> if the element that 
        /// triggered the event was changed but is still being edited; otherwise,
        /// <see langword="false" />.
        /// </param>
        public ItemEventArgs(IElementCollection collection, int index, bool valueIsAdjusting)
        {
            // Arguments are stored as given. The index is not range-checked.
            this.collection = collection;
            this.index = index;
            this.valueIsAdjusting = valueIsAdjusting;
        }

        /// <summary>
        /// Gets the collection containing the element that is the cause of the event.
        /// </summary>
        /// <value>The element collection containing the element that is the cause of the event.</value>
        public virtual IElementCollection Collection
        {
            // The generic subclass hides this property with new rather than overriding it. Both
            // return the same object.
            get { return collection; }
        }

        /// <summary>
        /// Gets the index of the item that is the cause of the event.
        /// </summary>
        /// <value>The index of the element that is the cause of the event.</value>
        public int Index
        {
            get { return index; }
        }

        /// <summary>
        /// Gets a value indicating whether the item that triggered the event is being
        /// edited.
        /// </summary>
        /// <value><see langword="true" /> if the element that triggered the event was changed 
        /// but is still being edited; otherwise, <see langword="false" />.</value>
        public bool ValueIsAdjusting
        {
            get { return valueIsAdjusting; }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Any attempt to hash this object throws. Instances cannot be keys in a Dictionary or
            // members of a HashSet, and Equals is for direct comparison only.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the
        /// current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current
        /// <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            ItemEventArgs ieArgs = obj as ItemEventArgs;
            if (ieArgs == null) return false;
            // The collection is compared by reference. Any ItemEventArgs subtype with the same
            // collection, index and flag compares equal, because the runtime type is not compared.
            return (collection == ieArgs.collection) && index == ieArgs.index &&
                     valueIsAdjusting == ieArgs.valueIsAdjusting;
        }
    }

    /// <summary>
    /// Represents supplemental data for an item change of an <see cref="ElementCollection{TElement}"/> object.
    /// </summary>
    /// <typeparam name="TElement">The type of element in the collection that triggered the event.</typeparam>
    public abstract class ItemEventArgs<TElement> : ItemEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemEventArgs&lt;TElement&gt;"/> class.
        /// </summary>
        /// <param name="collection">The element collection containing the element that changed.</param>
        /// <param name="index">The index of the element that changed.</param>
        /// <param name="valueIsAdjusting"><see langword="true" /> if the element that 
        /// triggered the event was changed but is still being edited; otherwise,
        /// <see langword="false" />.
        /// </param>
        public ItemEventArgs(IElementCollection<TElement> collection, int index, bool valueIsAdjusting)
            : base(collection, index, valueIsAdjusting)
        {
        }

        /// <summary>
        /// Gets the element collection containing the object that is the cause of the
        /// event.
        /// </summary>
        /// <value>The element collection containing the object that is the cause of the
        /// event.</value>
        public new IElementCollection<TElement> Collection
        {
            // The cast always succeeds for instances built by this constructor, which only accepts
            // an IElementCollection<TElement>.
            get { return (IElementCollection<TElement>)base.Collection; }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the
        /// current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current
        /// <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            ItemEventArgs<TElement> ieArgs = obj as ItemEventArgs<TElement>;
            if (ieArgs == null) return false;
            // The Collection comparison is reference equality on the interface. Only another
            // ItemEventArgs<TElement> with the same element type can compare equal.
            return (Collection == ieArgs.Collection) && Index == ieArgs.Index &&
                     ValueIsAdjusting == ieArgs.ValueIsAdjusting;
        }

    }


    /// <summary>
    /// Carries a legend entry's series info, label and colour to handlers. All three can still be
    /// set after construction.
    /// </summary>
    public class LegendListItemProeprtyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The values are stored as passed, with no null checks.
        /// </summary>
        public LegendListItemProeprtyChangedEventArgs(ChartSetting.SeriesInfo seriesInfo,string label, string color)
        {
            this.SeriesInfo = seriesInfo;
            this.Label = label;
            this.DataSeriesColor = color;
        }

        public ChartSetting.SeriesInfo SeriesInfo { get; set; }
        public string Label { get; set; }
        public string DataSeriesColor { get; set; }
    }

}
