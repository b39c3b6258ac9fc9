/*
 * Event data for an item removed from an element collection, holding the removed item next to the
 * base's collection, index and adjusting flag; equality compares the base data and the removed
 * item.
 */
namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public class ItemRemovedEventArgs<TElement> : ItemEventArgs<TElement>
    {
        #region Attributes 

        private readonly TElement itemRemoved;

        #endregion Attributes 


        #region Constructors 

        public ItemRemovedEventArgs(IElementCollection<TElement> collection, int index, TElement itemRemoved, bool valueIsAdjusting) : base(collection, index, valueIsAdjusting)
        {
            this.itemRemoved = itemRemoved;
        }

        #endregion Constructors 


        #region Properties 

        public TElement ItemRemoved
        {
            get { return this.itemRemoved; }
        }

        #endregion Properties 


        #region Methods 

        #region override object.GetHashCode() 

        /// <summary>
        /// Always throws NotSupportedException, so instances cannot serve as keys in a Dictionary
        /// or as members of a HashSet, even though Equals is overridden.
        /// </summary>
        public override int GetHashCode()
        {
            throw new System.NotSupportedException();
        }

        #endregion override object.GetHashCode() 


        #region override object.Equals(object obj) 

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The as cast yields null for any object that is not an ItemRemovedEventArgs of the
            // same element type, and such objects compare unequal.
            ItemRemovedEventArgs<TElement> castObj = obj as ItemRemovedEventArgs<TElement>;
            if ((object) castObj == null)
            {
                return false;
            }

            return (base.Equals(castObj) && this.itemRemoved.Equals(castObj.itemRemoved));
        }

        #endregion override object.Equals(object obj) 


        #region class ItemRemovedEventArgs<TElement> 


        #region override object.ToString() 

        /// <summary>
        /// Shows the removed item through its own ToString; the collection and the adjusting flag
        /// are left out.
        /// </summary>
        public override string ToString()
        {
            return "type=" + this.GetType().Name +
                            ", Index=" + Index +
                            ", ItemRemoved=" + this.ItemRemoved;
        }

        #endregion override object.ToString() 

        #endregion class ItemRemovedEventArgs<TElement> 

        #endregion Methods 

    }

}
