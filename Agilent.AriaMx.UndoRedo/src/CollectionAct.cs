namespace Agilent.AriaMx.UndoRedo
{
    /// <summary>
    /// This class represents an undo / redo action that is 
    /// typical for collection values.
    /// </summary>
    public class CollectionAct : IAct
    {
        /// <inheritdoc />
        public int ElementIndex
        {
            // Position used for Insert and RemoveAt; for the other operations it is copied but not
            // used.
            get;
            set;
        }

        /// <inheritdoc />
        public CollectionActType ActType
        {
            // The operation that was recorded; undo and redo call the inverse method.
            get;
            set;
        }

        /// <inheritdoc />
        public INotifyAction Target
        {
            get;
            set;
        }

        /// <inheritdoc />
        public object Value
        {
            // The element, or the argument needed to restore the collection.
            get;
            set;
        }
    }
}
