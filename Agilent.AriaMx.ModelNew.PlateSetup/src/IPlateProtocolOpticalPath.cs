/*
 * Declares one optical path of a well, with its assigned dye, initial quantity, manual HRM call
 * and checked state, plus the units for dye quantities.
 */
using System;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.PlateSetup
{
    public interface IPlateProtocolOpticalPath : IElement
    {
        String AssignedDyeName { get; set; }

        double InitialQuantity { get; set; }

        String HRMManualCall { get; set; }

        Boolean IsChecked { get; set; }
        void Copy(IPlateProtocolOpticalPath sourceWell);
    }

    public enum DyeQuantityUnits
    {
        /// <summary>
        /// These values are explicit and not contiguous, so they cannot be used as array indexes.
        /// </summary>
        copies =-1,
        relative = 0,
        micrograms = 102,
        nanograms = 103,
        picograms = 104,
        femtograms = 105
    }
}
