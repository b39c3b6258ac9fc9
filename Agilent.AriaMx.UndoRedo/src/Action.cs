using System.Collections.Generic;

namespace Agilent.AriaMx.UndoRedo
{
    /// <summary>
    /// This class represents an undo / redo action that is
    /// the basic unit of change in the model. Each change
    /// caused by the user can be accommodated in an 
    /// instance of this class.
    /// </summary>
    public class Action
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Action"/> class.
        /// </summary>
        public Action()
        {
            // Starts empty so recording can append without a null check; an action with no acts is
            // never put on the undo list.
            this.Acts = new List<IAct>();
        }

        /// <summary>
        /// Gets or sets the list of single changes that belong
        /// to a full action.
        /// </summary>
        /// <value>
        /// The acts.
        /// </value>
        public List<IAct> Acts
        {
            get;
            set;
        }
    }
}
