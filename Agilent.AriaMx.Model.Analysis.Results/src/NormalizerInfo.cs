/*
 * Holds a normalizer's dye name, Ct value and efficiency, starting with well and path indexes at
 * -1 and efficiency at 1.0.
 */
namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class NormalizerInfo : AnalysisResultData
    {
        public NormalizerInfo()
        {
            this.WellIndex = -1;
            this.PathIndex = -1;
            this.Efficiency = 1.0;
        }

        public string DyeName { get; set; }
        public double CtValue { get; set; }
        public double Efficiency { get; set; }
    }
}
