
/*
 * Holds an immutable record of one grid resize: old and new dimensions plus the top-left origin of
 * the kept window, all set once by the constructor and exposed through read-only properties.
 * ElementGrid raises one of these after firing its accumulated item events, so listeners get the
 * final size last.
 */
namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    /// <summary>
    /// Describes a resize. The start indexes are the top-left origin of a crop and are zero for
    /// plain resizes, which keep the top-left corner.
    /// </summary>
    public class GridSizeChangedEventArgs : GridEventArgs
    {
        #region Private data members

        private readonly int oldWidth;
        private readonly int oldHeight;
        private readonly int newWidth;
        private readonly int newHeight;
        private readonly int startWidthIndex;
        private readonly int startHeightIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Each pair is given width before height. A width-only change passes the old height as
        /// both heights, so equal heights mean only the width changed.
        /// </summary>
        public GridSizeChangedEventArgs(int oldWidth, int oldHeight, int newWidth, int newHeight, int startWidthIndex, int startHeightIndex)
        {
            this.oldWidth = oldWidth;
            this.oldHeight = oldHeight;
            this.newWidth = newWidth;
            this.newHeight = newHeight;
            this.startWidthIndex = startWidthIndex;
            this.startHeightIndex = startHeightIndex;
        }

        #endregion

        #region Public methods

        public int OldWidth { get { return oldWidth; } }
        public int OldHeight { get { return oldHeight; } }
        public int NewWidth { get { return newWidth; } }
        public int NewHeight { get { return newHeight; } }
        public int StartWidthIndex { get { return startWidthIndex; } }
        public int StartHeightIndex { get { return startHeightIndex; } }

        /// <summary>
        /// Uses the runtime type name, so a subclass reports its own name.
        /// </summary>
        public override string ToString()
        {
            return "type=" + this.GetType().Name +
                ", oldWidth=" + oldWidth +
                ", oldHeight=" + oldHeight +
                ", newWidth=" + newWidth +
                ", newHeight=" + newHeight +
                ", startWidthIndex=" + startWidthIndex +
                ", startHeightIndex=" + startHeightIndex;
        }

        #endregion

    }
}
