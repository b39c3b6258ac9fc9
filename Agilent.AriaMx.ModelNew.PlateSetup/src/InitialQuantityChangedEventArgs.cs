/*
 * Pairs the previous and new initial quantity, as doubles, for an OpticalPathEventArgs; the
 * constructor stores both values in readonly fields, and the getters return them unchanged.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class InitialQuantityChangedEventArgs : OpticalPathEventArgs
    {
        private readonly double oldInitialQuantity;
        private readonly double newInitialQuantity;

        /// <summary>
        /// NaN or infinite quantities are accepted as given.
        /// </summary>
        public InitialQuantityChangedEventArgs(double oldInitialQuantity, double newInitialQuantity)
        {
            this.oldInitialQuantity = oldInitialQuantity;
            this.newInitialQuantity = newInitialQuantity;
        }

        public double OldInitialQuantity
        {
            get { return oldInitialQuantity; }
        }

        public double NewInitialQuantity
        {
            get { return newInitialQuantity; }
        }
    }
}
