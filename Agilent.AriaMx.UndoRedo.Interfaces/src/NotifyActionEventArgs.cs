/*
 * Carries the old value of one change, described either by a property name or by a collection act
 * type and element index.
 */
using System;

namespace Agilent.AriaMx.UndoRedo
{
    public class NotifyActionEventArgs : EventArgs
    {
        /// <summary>
        /// CollectionActType keeps its default, Add, and ElementIndex stays zero, so neither means
        /// anything for a property change.
        /// </summary>
        public NotifyActionEventArgs(string propertyName, object oldValue)
        {
            this.OldValue = oldValue;
            this.PropertyName = propertyName;
        }

        /// <summary>
        /// PropertyName stays null for a collection change.
        /// </summary>
        public NotifyActionEventArgs(CollectionActType actType, object oldValue, int elementIndex)
        {
            this.OldValue = oldValue;
            this.CollectionActType = actType;
            this.ElementIndex = elementIndex;
        }

        public object OldValue { get; set; }

        public string PropertyName { get; set; }

        public CollectionActType CollectionActType { get; set; }

        public int ElementIndex { get; set; }
    }
}
