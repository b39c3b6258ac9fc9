/*
 * Treats two ThresholdFluorescenceControlData objects as equal when RType and Target match,
 * ignoring the threshold value and all flags, so a set or Distinct keeps one entry per term and
 * target. The hash XORs the Target and RType hashes, which agrees with Equals, and a null Target
 * hashes as 0.
 */
using System.Collections.Generic;

namespace Agilent.AriaMx.Model.Analysis
{
    public class ThresholdFluorescenceControlDataComparer : IEqualityComparer<ThresholdFluorescenceControlData>
    {
        #region IEqualityComparer<ThresholdFluorescenceControlData> Members

        public bool Equals(ThresholdFluorescenceControlData data1, ThresholdFluorescenceControlData data2)
        {
            if (object.ReferenceEquals(data1, data2))
            {
                return true;
            }

            if (object.ReferenceEquals(data1, null) || object.ReferenceEquals(data2, null))
            {
                return false;
            }

            return data1.RType == data2.RType && data1.Target == data2.Target;
        }

        public int GetHashCode(ThresholdFluorescenceControlData data)
        {
            if (object.ReferenceEquals(data, null))
            {
                return 0;
            }

            int targetHashCode = data.Target == null ? 0 : data.Target.GetHashCode();
            var termHashCode = data.RType.GetHashCode();

            return targetHashCode ^ termHashCode;
        }

        #endregion
    }
}
