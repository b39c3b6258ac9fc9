using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// Model that contains attributes for a scatter plot data point, such as PointNumber, PlateNumber, ReplicateNumber, WellName, 
    /// ScatterPointWellType, XValue, YValue and IsIncluded.
    /// </summary>
    public class ScatterPoint
    {
        public int PointNumber { get; set; }
        public int PlateNumber { get; set; }
        public int ReplicateNumber { get; set; }
        /// <summary>
        /// One point draws on two wells, one per allele, so both positions are kept beside the
        /// single WellName.
        /// </summary>
        public int AlleleAWellIndex { get; set; }
        public int AlleleBWellIndex { get; set; }
        public string WellName { get; set; }
        public IWellType ScatterPointWellType { get; set; }
        public AlleleGroup AlleleGroup {get;set;}
        public double XValue { get; set; }
        public double YValue { get; set; }
        /// <summary>
        /// Nothing in this class ties this flag to the allele group or the values, so callers set
        /// it themselves.
        /// </summary>
        public bool IsIncluded { get; set; }
    }
}
