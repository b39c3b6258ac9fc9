/*
 * Event data for an element inserted into an element collection, holding the new element next to
 * the index and adjusting flag kept by ItemEventArgs. ElementGrid emits one per generated or
 * reinserted cell.
 */
using System;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public class ItemAddedEventArgs<TElement> : ItemEventArgs<TElement>
    {
        #region Private data members

        private readonly TElement itemAdded;

        #endregion

        #region Constructors

        public ItemAddedEventArgs(
                IElementCollection<TElement> collection,
                int index, TElement itemAdded, bool valueIsAdjusting) :
            base(collection, index, valueIsAdjusting)
        {
            this.itemAdded = itemAdded;
        }

        #endregion

        #region Public methods

        public TElement ItemAdded { get { return itemAdded; } }

        public override int GetHashCode()
        {
            // Hashing is not supported, so these objects cannot serve as keys in hash-based
            // collections.
            throw new NotSupportedException();
        }

        public override Boolean Equals(Object obj)
        {
            if (obj == null)
                return false;

            // The as cast also accepts subclasses; any other type compares unequal.
            ItemAddedEventArgs<TElement> objCast = obj as ItemAddedEventArgs<TElement>;
            if (objCast == null)
                return false;

            // Equals is called on this instance's item, so a null item throws
            // NullReferenceException instead of comparing.
            return base.Equals(objCast) &&
                              itemAdded.Equals(objCast.itemAdded);
        }

        public override String ToString()
        {
            return "type=" + this.GetType().Name +
                ", Index=" + Index +
                ", ItemAdded=" + ItemAdded;
        }

        #endregion
    }
}
