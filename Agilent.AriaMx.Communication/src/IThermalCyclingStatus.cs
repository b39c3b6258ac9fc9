using System.Linq;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// A class that used to access Thermal Cycling information from instrument
    /// 
    /// An occurrence of this class is updated when the instrument send Thermal Cycling 
    /// information during execution of Experiment.
    /// </summary>
    public interface IThermalCyclingStatus
    {
        /// <summary>
        /// Gets the segment number.
        /// </summary>
        /// <value>
        /// The segment number.
        /// </value>
        int SegmentNumber { get; }

        /// <summary>
        /// Gets the cycle number.
        /// </summary>
        /// <value>
        /// The cycle number.
        /// </value>
        int CycleNumber { get; }

        /// <summary>
        /// Gets the right temperature.
        /// </summary>
        /// <value>
        /// The right temperature.
        /// </value>
        double RightTemperature { get; }

        /// <summary>
        /// Gets the left temperature.
        /// </summary>
        /// <value>
        /// The left temperature.
        /// </value>
        double LeftTemperature { get; }

        /// <summary>
        /// Gets the average temperature.
        /// </summary>
        /// <value>
        /// The average temperature.
        /// </value>
        double AverageTemperature { get; }

        /// <summary>
        /// Gets the data byte.
        /// </summary>
        /// <value>
        /// The data byte.
        /// </value>
        double DataByte { get; }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        /// <value>
        /// The elapsed time.
        /// </value>
        int ElapsedTime { get; }

        /// <summary>
        /// Gets the type of the segment element currently running
        /// </summary>
        /// <value>
        /// The type of the segment element.
        /// </value>
        SegmentElement SegmentElementType { get; }

        /// <summary>
        /// Number of the current segment element; the implementation here returns the plateau
        /// number.
        /// </summary>
        int SegmentElementNumber 
        {
            get;
        }
    }
}
