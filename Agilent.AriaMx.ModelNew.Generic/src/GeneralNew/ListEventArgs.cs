/*
 * Collection-level change events: an abstract ListEventArgs base derived from
 * ElementChangedEventArgs, with one subclass describing an index range reported when adjusting
 * ends and another describing a change of list size. Both subclasses are immutable, with values
 * set once in their constructors, and both print those values in ToString.
 */
namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public abstract class ListEventArgs : ElementChangedEventArgs
    {
        /// <summary>
        /// Protected, so only subclasses such as the two below can be created.
        /// </summary>
        protected ListEventArgs()
        {
        }
    }



    /// <summary>
    /// Carries the minimum and maximum index supplied by the caller; the constructor stores them as
    /// given, without checking their order or range.
    /// </summary>
    public class ListEndAdjustingEventArgs : ListEventArgs
    {
        #region Attributes 

        private readonly int minIndex;
        private readonly int maxIndex;

        #endregion Attributes 


        #region Constructors 

        public ListEndAdjustingEventArgs(int minIndex, int maxIndex)
        {
            this.minIndex = minIndex;
            this.maxIndex = maxIndex;
        }


        #endregion Constructors 


        #region Properties 

        public int MinIndex
        {
            get { return this.minIndex; }
        }

        public int MaxIndex
        {
            get { return this.maxIndex; }
        }

        #endregion Properties 


        #region Methods 

        #region override object.ToString() 

        public override string ToString()
        {
            return "type=" + this.GetType().Name +
                            ", minIndex=" + this.minIndex +
                            ", maxIndex=" + this.maxIndex;
        }

        #endregion override object.ToString() 

        #endregion Methods 

    }

    /// <summary>
    /// Carries the list size before and after a change. For example, going from 96 to 48 gives a
    /// difference of 48 elements.
    /// </summary>
    public class ListSizeChangedEventArgs : ListEventArgs
    {
        #region Attributes 

        private readonly int oldSize;
        private readonly int newSize;

        #endregion Attributes 


        #region Constructors 

        public ListSizeChangedEventArgs(int oldSize, int newSize)
        {
            this.oldSize = oldSize;
            this.newSize = newSize;
        }


        #endregion Constructors 


        #region Properties 


        public int OldSize
        {
            get { return this.oldSize; }
        }

        public int NewSize
        {
            get { return this.newSize; }
        }

        #endregion Properties 


        #region Methods 

        #region override object.ToString() 

        public override string ToString()
        {
            return "type=" + this.GetType().Name +
                            ", oldSize=" + this.oldSize +
                            ", newSize=" + this.newSize;
        }

        #endregion override object.ToString() 

        #endregion Methods 
    }
}
