using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// Holds the plate position and quantity of one well.
    /// </summary>
    public class PopulationDistributionData
    {
        /// <summary>
        /// Property for well Row located on the plate
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Property for well col located on the plate
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Property for the quantity of the well
        /// </summary>
        public double Quantity { get; set; }
    }
}
