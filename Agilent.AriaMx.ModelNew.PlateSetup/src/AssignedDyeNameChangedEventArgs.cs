/*
 * Pairs the previous and new assigned dye name as an OpticalPathEventArgs; the constructor stores
 * both in readonly fields, and the getters return them unchanged.
 */
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public class AssignedDyeNameChangedEventArgs : OpticalPathEventArgs
    {
        private readonly string oldAssignedDyeName;
        private readonly string newAssignedDyeName;

        /// <summary>
        /// No check is made, so null or identical names are kept exactly as given.
        /// </summary>
        public AssignedDyeNameChangedEventArgs(string oldAssignedDyeName, string newAssignedDyeName)
        {
            this.oldAssignedDyeName = oldAssignedDyeName;
            this.newAssignedDyeName = newAssignedDyeName;
        }

        public string OldAssignedDyeName
        {
            get { return oldAssignedDyeName; }
        }

        public string NewAssignedDyeName
        {
            get { return newAssignedDyeName; }
        }
    }
}
