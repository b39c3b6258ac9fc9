/*
 * Pairs the previous and new well name as a PlateProtocolWellEventArgs; the constructor fixes both
 * strings in readonly fields, and the getters read them back.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class WellNameChangedEventArgs : PlateProtocolWellEventArgs
    {
        private readonly string oldWellName;
        private readonly string newWellName;

        /// <summary>
        /// Null or equal names are stored without checks.
        /// </summary>
        public WellNameChangedEventArgs(string oldWellName, string newWellName)
        {
            this.oldWellName = oldWellName;
            this.newWellName = newWellName;
        }

        public string OldWellName
        {
            get { return oldWellName; }
        }

        public string NewWellName
        {
            get { return newWellName; }
        }
    }
}
