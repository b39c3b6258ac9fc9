using System;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    #region PlateProtocolOpticalPath Changed EventArgs

    /// <summary>
    /// EventArgs for a Dye change that holds the old and the new dye
    /// </summary>
    public class DyeChangedEventArgs : PlateProtocolModelChangedEventArgs
    {
        #region Fields
        private readonly string oldDye;
        private readonly string newDye;
        #endregion
        #region Constructor
        public DyeChangedEventArgs(string oldDye, string newDye)
        {
            this.oldDye = oldDye;
            this.newDye = newDye;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Old dye assigned to the optical path
        /// </summary>
        public string OldDye
        {
            get { return this.oldDye; }
        }
        /// <summary>
        /// New dye assigned to the optical path
        /// </summary>
        public string NewDye
        {
            get { return this.newDye; }
        }
        #endregion

    }

    /// <summary>
    /// EventArgs for a Dye Quantity unit change that holds the old and the new unit
    /// </summary>
    public class UnitQuantityChangedEventArgs : OpticalPathEventArgs
    {
        #region Fields
        /// <summary>
        /// The old and new units are kept unchanged, so handlers can compare them or undo the
        /// change.
        /// </summary>
        private readonly DyeQuantityUnits oldUnit;
        private readonly DyeQuantityUnits newUnit;
        #endregion
        #region Constructor
        public UnitQuantityChangedEventArgs(DyeQuantityUnits oldUnit, DyeQuantityUnits newUnit)
        {
            this.oldUnit = oldUnit;
            this.newUnit = newUnit;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Old quantity unit assigned to the optical path
        /// </summary>
        public DyeQuantityUnits OldUnit
        {
            get { return this.oldUnit; }
        }
        /// <summary>
        /// New quantity unit assigned to the optical path
        /// </summary>
        public DyeQuantityUnits NewUnit
        {
            get { return this.newUnit; }
        }
        #endregion
        
    }

    #endregion

    #region PlateProtocolWell Changed EventArgs

    /// <summary>
    /// EventArgs for a Well Type change that holds the old and the new well type
    /// </summary>
    public class WellTypeChangedEventArgs : PlateProtocolWellEventArgs
    {
        #region Fields
        /// <summary>
        /// Either well type may be null, as a well can be unassigned.
        /// </summary>
        private readonly IWellType oldWellType;
        private readonly IWellType newWellType;
        #endregion
        #region Constructor
        public WellTypeChangedEventArgs(IWellType oldWellType, IWellType newWellType)
        {
            this.oldWellType = oldWellType;
            this.newWellType = newWellType;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Old well type assigned to the plate protocol well
        /// </summary>
        public IWellType OldWellType
        {
            get { return this.oldWellType; }
        }
        /// <summary>
        /// New well type assigned to the plate protocol well
        /// </summary>
        public IWellType NewWellType
        {
            get { return this.newWellType; }
        }
        #endregion

    }
    /// <summary>
    /// A replicate group event argument for a plate protocol well
    /// </summary>
    public class ReplicateIndexChangedEventArgs : PlateProtocolWellEventArgs
    {
        #region Fields
        /// <summary>
        /// The old and new indexes are stored as given. No range is checked.
        /// </summary>
        private readonly int oldReplicateIndex;
        private readonly int newReplicateIndex;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oldReplicateIndex">The old replicate group index ofthe plate protocol well</param>
        /// <param name="newReplicateIndex">The new replicate group index ofthe plate protocol well</param>
        public ReplicateIndexChangedEventArgs(int oldReplicateIndex, int newReplicateIndex)
        {
            this.oldReplicateIndex = oldReplicateIndex;
            this.newReplicateIndex = newReplicateIndex;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Old replicate Index assigned to the plate protocol well
        /// </summary>
        public int OldReplicateIndex
        {
            get { return this.oldReplicateIndex; }
        }
        /// <summary>
        /// New replicate Index assigned to the plate protocol well
        /// </summary>
        public int NewReplicateIndex
        {
            get { return this.newReplicateIndex; }
        }
        #endregion
    }
    #endregion
}
