/*
 * Holds the plate, analysis term, dye name and replicate index that identify one error-bar
 * computation. ErrorBarsAnalysisResult registers an instance before each replicate so that errors
 * raised there are filed against that replicate.
 */
using Agilent.AriaMx.ExceptionHandling;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class ErrorBarErrorParam : ErrorParam
    {
        public ErrorBarErrorParam(int plateIndex, AnalysisTerm analysisTerm, string dyeName, int replicateIndex) :base(plateIndex)
        {
            PlateIndex = plateIndex;
            AnalysisTerm = analysisTerm;
            DyeName = dyeName;
            ReplicateIndex = replicateIndex;
        }

        public AnalysisTerm AnalysisTerm { get; private set; }
        public string DyeName { get; private set; }
        public int ReplicateIndex { get; private set; }
    }
}
