namespace Agilent.AriaMx.UndoRedo
{
    /// <summary>
    /// This class represents an undo / redo action that is 
    /// typical for non-collection values.
    /// </summary>
    public class Act : IAct
    {
        /// <inheritdoc />
        public string PropertyName
        {
            // Name of the property on Target; undo and redo look it up by reflection, so it must
            // name a public property that has a setter.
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
            get;
            set;
        }
    }
}
