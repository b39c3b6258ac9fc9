using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    /// <summary>
    /// This class implements <c>IElementList</c>, and is primarily responsible for
    /// change tracking at the general collection level, including element change tracking
    /// (events for changes on the elements themselves), collection change tracking
    /// (inserts, removes, and resizes), and overall change tracking (new elements, new
    /// collections, and active element changes).
    /// <para>
    /// This class is serializable.
    /// </para>
    /// </summary>
    /// <typeparam name="TElement">The element type.</typeparam>
    [Serializable]
    public class ElementList<TElement>
        : ElementCollection<TElement>,
          IElementList<TElement>, INotifyAction
    {
        #region Member Variables

        // The min and max indices changed when change tracking is on.
        private int minIndexChanged;
        private int maxIndexChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an empty collection.
        /// </summary>
        public ElementList()
            : base()
        {
            // The sentinel pair int.MaxValue/int.MinValue means no element change has been
            // recorded. The first RecordElementChange then sets both bounds to that index, because
            // it takes the Min and Max against these values.
            this.minIndexChanged = int.MaxValue;
            this.maxIndexChanged = int.MinValue;
        }

        /// <summary>
        /// Constructs an empty collection.
        /// </summary>
        /// <param name="capacity">The capacity of the collection.</param>
        public ElementList(int capacity)
            : base(capacity)
        {
            this.minIndexChanged = int.MaxValue;
            this.maxIndexChanged = int.MinValue;
        }

        /// <summary>
        /// Constructs an empty collection.
        /// </summary>
        /// <param name="generateElementAction">The generate element action.</param>
        public ElementList(GenerateAction<TElement> generateElementAction)
            : base(generateElementAction)
        {
            this.minIndexChanged = int.MaxValue;
            this.maxIndexChanged = int.MinValue;
        }

        #endregion

        #region Queries

        /// <summary>
        /// The element count.
        /// </summary>
        new public int ElementCount
        {
            get
            {
                return base.ElementCount;
            }
            set
            {
                this.SetElementCount(value);
            }
        }

        #endregion

        #region Element Change Tracking

        // Returns true if this instance has collected any element changes (field values).
        protected override bool HaveChangeTrackedChanges()
        {
            // Testing the lower bound is enough because RecordElementChange always moves both
            // bounds together, and the reset always restores both.
            return this.minIndexChanged != int.MaxValue;
        }

        // This gets fired after each ChangeHelper action (both HeadsDown and HeadsUp),
        // before heads up subscribers are notified.
        // This only gets called if we've determined that the field value passed to ChangeHelper
        // has truely changed, we havent been set to ValueIsAdjusting, and we havent been set to
        // "Heads Down" with ChangeHelperTrackingSuppressed - see ChangeHelper for more information.
        protected override void ResetElementChangeTracking()
        {
            // This restores the empty-range sentinels used by the constructors, so the next batch
            // of changes starts a fresh range.
            this.minIndexChanged = int.MaxValue;
            this.maxIndexChanged = int.MinValue;
        }

        // Records a heads up change for a particular index.
        protected override void RecordElementChange(int index)
        {
            // The range grows to cover every recorded index plus any untouched indices between
            // them. For example, changes at 5, then 2, then 9 give a range of 2..9.
            this.minIndexChanged = System.Math.Min(this.minIndexChanged, index);
            this.maxIndexChanged = System.Math.Max(this.maxIndexChanged, index);
        }

        // Only used by the Unreference method.
        protected override ElementChangedEventArgs createEndAdjustingEventArgs()
        {
            // When nothing was recorded, min is int.MaxValue and max is int.MinValue, so the range
            // passed on has min greater than max.
            int minIndex = this.minIndexChanged;
            int maxIndex = this.maxIndexChanged;
            return new ListEndAdjustingEventArgs(minIndex, maxIndex);
        }

        #endregion
        
        #region Add, Insert, Remove, Clear

        /// <summary>
        /// Sets the size of the collection.
        /// </summary>
        /// <param name="newCount">The new size.</param>
        public void SetElementCount(int newCount)
        {
            int oldCount = this.ElementCount;
            int sizeDiff = newCount - oldCount;
            // An unchanged count returns before ValueIsAdjusting is set, so no item events and no
            // size-changed event fire.
            if (newCount == oldCount)
            {
                return;
            }
            // ValueIsAdjusting stays true for the whole resize. Every item event built below
            // carries true, and the flag is cleared only after the size-changed event.
            this.ValueIsAdjusting = true;
            int sizeDiffAbs = System.Math.Abs(sizeDiff);
            List<ItemEventArgs<TElement>> collectionEvents = new List<ItemEventArgs<TElement>>(sizeDiffAbs);
            if (sizeDiff > 0)
            {
                // Growth appends at the current end, so added indices ascend. Each new element
                // comes from generateElementAction.
                for (int c = 0; c < sizeDiff; c++)
                {
                    int index = this.ElementCount;
                    TElement newElement = this.generateElementAction.Invoke();
                    this.InsertAtHelper(index, newElement);
                    collectionEvents.Add(new ItemAddedEventArgs<TElement>(this, index, newElement,
                       this.ValueIsAdjusting));
                }
            }
            if (sizeDiff < 0) // Downsize
            {
                // Shrinking removes from the end, so removed indices descend. For example, going
                // from 5 to 2 removes index 4, then 3, then 2.
                int n = -sizeDiff;
                for (int c = 0; c < n; c++)
                {
                    int index = this.ElementCount - 1;
                    TElement existingElement = this[index];
                    this.RemoveAtHelper(index);
                    collectionEvents.Add(new ItemRemovedEventArgs<TElement>(this, index, existingElement, 
                        this.ValueIsAdjusting));
                }
            }
            // Exactly one event is collected per element added or removed, and the final count
            // must equal the requested one.
            AssertOps.AssertEqualEa(newCount, this.ElementCount);
            AssertOps.AssertEqualEa(sizeDiffAbs, collectionEvents.Count);
            // Item events fire only after the list already has its final size. A single
            // size-changed event follows them.
            this.FireAccumulatedCollectionEvents(collectionEvents);

            this.OnElementChanged(new ListSizeChangedEventArgs(oldCount, newCount), elementCountChangedEventArgs);
            this.ValueIsAdjusting = false;
        }

        /// <summary>
        /// Insert helper.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="element">The element to insert.</param>
        private void InsertAtHelper(int index, TElement element)
        {
            this.StartListeningToElement(element, index);
            this.list.Insert(index, element);
        }

        /// <summary>
        /// Inserts the specified element into the collection at position <c>index</c>.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="element">The element to insert.</param>
        public void Insert(int index, TElement element)
        {
            int oldSize = this.ElementCount;
            // The notify action is raised before the list changes, with the element and its target
            // index.
            this.OnNotifyAction(CollectionActType.Insert, element, index);

            this.InsertAtHelper(index, element);
            int newSize = this.ElementCount;
            this.OnElementCollectionChanged(new ItemAddedEventArgs<TElement>(this, index, element,
                this.ValueIsAdjusting));
            this.OnElementChanged(new ListSizeChangedEventArgs(oldSize, newSize), elementCountChangedEventArgs);
        }

        // Removes an element from the collection.
        private void RemoveAtHelper(int index)
        {
            this.StopListeningToElement(index);
            this.list.RemoveAt(index);
        }

        // Removes an element from the collection at the specified index.
        public void RemoveAt(int index)
        {
            int oldSize = this.ElementCount;
            // The element is captured before removal so both the notify action and the removed
            // event can carry it.
            TElement existingElement = this[index];
            this.OnNotifyAction(CollectionActType.RemoveAt, existingElement, index);
            this.RemoveAtHelper(index);
            int newSize = this.ElementCount;
            this.OnElementCollectionChanged(new ItemRemovedEventArgs<TElement>(this, index, existingElement,
                this.ValueIsAdjusting));
            this.OnElementChanged(new ListSizeChangedEventArgs(oldSize, newSize), elementCountChangedEventArgs);
        }

        /// <summary>
        /// Adds the specified element to the collection.
        /// </summary>
        /// <param name="element">The element.</param>
        public void Add(TElement element)
        {
            int index = this.ElementCount;
            this.Insert(index, element);
        }

        /// <summary>
        /// Remove last element from the list.
        /// </summary>
        public void Remove()
        {
            // This targets the last element and goes through RemoveAt, so the same notifications
            // fire.
            int index = this.ElementCount - 1;
            this.RemoveAt(index);
        }

        // Clears the collection.
        public void Clear()
        {
            this.SetElementCount(0);
        }

        #endregion

        #region INotifyAction

        /// <summary>
        /// Triggered when action happen
        /// </summary>
        public event EventHandler<NotifyActionEventArgs> NotifyAction;
        /// <summary>
        /// The event is raised only when there are subscribers, carrying the collection action, the
        /// element and its index.
        /// </summary>
        private void OnNotifyAction(CollectionActType actType, Object oldValue, int elementIndex)
        {
            if (this.NotifyAction != null)
                this.NotifyAction(this, new NotifyActionEventArgs(actType, oldValue, elementIndex));
        }

        /// <summary>
        /// This is the property-level variant, reporting a property name and its previous value.
        /// </summary>
        protected void OnNotifyAction(string propertyName, Object oldValue)
        {
            if (this.NotifyAction != null)
                this.NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
        }

        /// <summary>
        /// Register and Unregister are empty hooks for subclasses to override.
        /// </summary>
        public virtual void Register()
        {
        }

        public virtual void Unregister()
        {
        }
        #endregion
    }
}
