/*
 * Holds the lower and upper confidence point lists for one target's standard curve on one plate,
 * under a dR or dRn threshold type. The constructor checks its arguments with AssertOps and then
 * stores them. All properties have private setters, so they are fixed after construction.
 */
using System.Collections.Generic;
using System.Drawing;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class StandardCurveConfidenceLevelResults : ResultDataBase
    {
        public StandardCurveConfidenceLevelResults(
            AnalysisTerm thresholdType,
            int plateIndex,
            string targetName,
            List<PointF> lowerConfidence,
            List<PointF> upperConfidence)
            : base()
        {
            // Only the dR and dRn threshold types are accepted, and the plate index
            // must not be negative.
            AssertOps.IsTrue(thresholdType == AnalysisTerm.dR || thresholdType == AnalysisTerm.dRn);
            AssertOps.IsTrue(plateIndex >= 0);

            this.ThresholdType  = thresholdType;
            this.PlateIndex     = plateIndex;
            // The target name is stored as AssignedDyeName.
            this.AssignedDyeName = targetName;
            // The lists are stored by reference, not copied, so later changes the caller makes to
            // them show through these properties.
            this.UpperConfidencePoints = upperConfidence;
            this.LowerConfidencePoints = lowerConfidence;
        }

        public AnalysisTerm ThresholdType { get; private set; }
        public string AssignedDyeName { get; private set; }
        public List<PointF> UpperConfidencePoints { get; private set; }
        public List<PointF> LowerConfidencePoints { get; private set; }
    }
}
