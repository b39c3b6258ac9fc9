
/*
 * Event arguments for grids: GridEventArgs is an abstract base with no fields under
 * ElementChangedEventArgs, and GridEndAdjustingEventArgs carries the rectangle of cells that
 * changed while a grid was adjusting. ElementGrid builds the latter from its tracked minimum and
 * maximum row and column when adjusting ends.
 */
namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public abstract class GridEventArgs : ElementChangedEventArgs
    {
        #region Constructors

        protected GridEventArgs() { }

        #endregion
    }

    public class GridEndAdjustingEventArgs : GridEventArgs
    {
        #region Private data members

        /// <summary>
        /// The four bounds are inclusive row and column indexes, fixed at construction.
        /// </summary>
        private readonly int minRowIndex;
        private readonly int minColumnIndex;
        private readonly int maxRowIndex;
        private readonly int maxColumnIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Describes a single changed cell: the maximum bounds are set equal to the minimum ones.
        /// </summary>
        public GridEndAdjustingEventArgs(int minRowIndex, int minColumnIndex)
        {
            this.minRowIndex = minRowIndex;
            this.minColumnIndex = minColumnIndex;
            maxRowIndex = minRowIndex;
            maxColumnIndex = minColumnIndex;
        }

        /// <summary>
        /// Takes the bounds as given, without checking that each minimum is at most its maximum.
        /// </summary>
        public GridEndAdjustingEventArgs(int minRowIndex, int minColumnIndex, int maxRowIndex, int maxColumnIndex)
        {
            this.minRowIndex = minRowIndex;
            this.minColumnIndex = minColumnIndex;
            this.maxRowIndex = maxRowIndex;
            this.maxColumnIndex = maxColumnIndex;
        }

        #endregion

        #region Public methods

        public int MinRowIndex { get { return minRowIndex; } }
        public int MinColumnIndex { get { return minColumnIndex; } }
        public int MaxRowIndex { get { return maxRowIndex; } }
        public int MaxColumnIndex { get { return maxColumnIndex; } }

        public override string ToString()
        {
            return "type=" + this.GetType().Name +
                ", minRowIndex=" + minRowIndex +
                ", minColumnIndex=" + minColumnIndex +
                ", maxRowIndex=" + maxRowIndex +
                ", maxColumnIndex=" + maxColumnIndex;
        }

        #endregion

    }
}
