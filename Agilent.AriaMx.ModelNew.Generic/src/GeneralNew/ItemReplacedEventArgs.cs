/*
 * Event data for one item replaced by another at the same index of an element collection, holding
 * both the outgoing and the incoming item.
 */
namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public class ItemReplacedEventArgs<TElement> : ItemEventArgs<TElement>
    {
        #region Attributes 

        private readonly TElement itemRemoved;
        private readonly TElement itemAdded;

        #endregion Attributes 


        #region Constructors 

        /// <summary>
        /// The removed item comes before the added item in the argument list; swapping them
        /// reverses the meaning of ItemRemoved and ItemAdded.
        /// </summary>
        public ItemReplacedEventArgs(IElementCollection<TElement> collection, int index, TElement itemRemoved, TElement itemAdded, bool valueIsAdjusting)
            : base(collection, index, valueIsAdjusting)
        {
            this.itemRemoved = itemRemoved;
            this.itemAdded = itemAdded;
        }

        #endregion Constructors 


        #region Properties 

        public TElement ItemRemoved
        {
            get { return this.itemRemoved; }
        }

        public TElement ItemAdded
        {
            get { return this.itemAdded; }
        }

        #endregion Properties 


        #region Methods 

        #region override object.ToString() 

        /// <summary>
        /// Reports the type, the index and the base's adjusting flag only; neither item appears in
        /// the text.
        /// </summary>
        public override string ToString()
        {
            return "type=" + this.GetType().Name +
                            ", Index=" + Index +
                            ", valueIsAdjusting=" + ValueIsAdjusting;
        }

        #endregion override object.ToString() 

        #endregion Methods 
    }
}
