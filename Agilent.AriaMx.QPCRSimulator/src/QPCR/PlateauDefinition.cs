namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    /// <summary>
    /// PlateauDefinition class holds the definition of a plateau
    /// </summary>
    public class PlateauDefinition : IPlateauDefinition
    {
        /// <summary>
        /// Gets or sets initial plateau temperature
        /// </summary>
        public double LeftTemperature { get; set; }
        /// <summary>
        /// Gets or sets final plateau temperature
        /// </summary>
        public double RightTemperature { get; set; }
        /// <summary>
        /// Gets or sets hold time at plateau
        /// </summary>
        public int HoldTime { get; set; }
        /// <summary>
        /// Gets or sets whether data should be acquired during the plateau
        /// </summary>
        public bool PlateauDAQ { get; set; }
        /// <summary>
        /// Gets or sets whether data should be acquired during ramp to the plateau
        /// </summary>
        public bool RampDAQ { get; set; }
        /// <summary>
        /// Gets or sets whether the plateau has been assigned to the builder
        /// </summary>
        public bool Assigned { get; set; }

        /// <summary>
        /// Constructor that initializes plateau member variables to default values
        /// </summary>
        public PlateauDefinition()
        {
            LeftTemperature = 0.0;
            RightTemperature = 0.0;
            HoldTime = 0;
            PlateauDAQ = false;
            RampDAQ = false;
            Assigned = false;
        }
    }
}
