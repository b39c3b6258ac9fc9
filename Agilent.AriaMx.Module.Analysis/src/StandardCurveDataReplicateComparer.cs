/*
 * Treats two StandardCurveData items as equal when their Replicate values are equal, ignoring
 * every other member.
 */
using System.Collections.Generic;
using Agilent.AriaMx.Model.Analysis.Results;

namespace Agilent.AriaMx.Module.Analysis
{
    public class StandardCurveDataReplicateComparer : IEqualityComparer<StandardCurveData>
    {
        public bool Equals(StandardCurveData data1, StandardCurveData data2)
        {
            return data1.Replicate == data2.Replicate;
        }

        public int GetHashCode(StandardCurveData data)
        {
            // Hashes only Replicate, matching Equals, so hashed collections group items by
            // replicate.
            return data.Replicate.GetHashCode();
        }
    }
}
