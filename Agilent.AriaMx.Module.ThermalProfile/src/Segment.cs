namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Holds one step of the run as drawn on the graph. Temperatures are whole setup-page values,
    /// and the InGraph properties flip them so a hotter step sits higher on the graph.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Duration of the segment
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Left Temperature - in setup page temperature
        /// </summary>
        public int LeftTemperature { get; set; }

        /// <summary>
        /// Right Temperature - in setup page temperature
        /// </summary>
        public int RightTemperature { get; set; }

        /// <summary>
        /// Vertical line left Temperature 
        /// </summary>
        public double LeftTemperatureInGraph
        {
            get
            {
                // Graph Y grows downward, so the value is inverted against 100: a left temperature
                // of 95 gives 5 and one of 60 gives 40.
                return (100 - LeftTemperature);
            }
        }

        /// <summary>
        /// Vertical Line right temperature
        /// </summary>
        public double RightTemperatureInGraph
        {
            get
            {
                // Same inversion as the left edge, so both ends of a ramp share one scale; a right
                // temperature of 72 gives 28.
                return (100 - RightTemperature);
            }
        }

        /// <summary>
        /// End point count node text
        /// </summary>
        public string EndpointCountNode { get; set; }

        /// <summary>
        /// Mark this segment as data collection end for the step collection or not.
        /// </summary>
        public bool IsDataColleted { get; set; }

        /// <summary>
        /// Mark whether this segment is a plateau or a ramp
        /// </summary>
        public bool IsPlateau { get; set; }
    }
}
