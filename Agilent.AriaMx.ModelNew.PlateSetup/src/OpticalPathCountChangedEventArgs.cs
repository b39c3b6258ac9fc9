/*
 * Pairs the optical path count before and after a change as a PlateProtocolModelChangedEventArgs,
 * with both integers fixed at construction.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class OpticalPathCountChangedEventArgs : PlateProtocolModelChangedEventArgs
    {
        private readonly int oldCount;
        private readonly int newCount;

        /// <summary>
        /// Counts are neither compared nor range-checked, so equal or negative values pass through.
        /// </summary>
        public OpticalPathCountChangedEventArgs(int oldCount, int newCount)
        {
            this.oldCount = oldCount;
            this.newCount = newCount;
        }

        public int OldCount
        {
            get { return oldCount; }
        }

        public int NewCount
        {
            get { return newCount; }
        }
    }
}
