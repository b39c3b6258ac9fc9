/*
 * Reports a change to the default optical path list as a PlateProtocolModelChangedEventArgs,
 * carrying one path index that is stored without any range check.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class DefaultOpticalPathListChangedEventArgs : PlateProtocolModelChangedEventArgs
    {
        private readonly int pathIndex;

        public DefaultOpticalPathListChangedEventArgs(int pathIndex)
        {
            this.pathIndex = pathIndex;
        }

        public int PathIndex
        {
            get { return pathIndex; }
        }
    }
}
