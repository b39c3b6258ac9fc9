namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    /// <summary>
    /// Class holding dye/detector position and value
    /// </summary>
    public class DyeDetector
    {
        /// <summary>
        /// Gets or sets the detector position
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// Gets or sets the dye detector value
        /// </summary>
        public int Value { get; set; }
    }
}
