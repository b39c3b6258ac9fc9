using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;
using System;
using System.Linq;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Class that specifies data packet received from instrument
    /// during thermal cycling
    /// </summary>
    public class ThermalCyclingStatus : IThermalCyclingStatus
    {
        #region Variable

        /// <summary>
        /// Thermal cycling status size in bytes
        /// </summary>
        private const int ThermalCyclingStatusSize = 9;

        /// <summary>
        /// Byte value if segment element is a Ramp element
        /// </summary>
        private const byte RampIndicator = 128;

        /// <summary>
        /// Byte value if segment element is a Plateau element
        /// </summary>
        private const byte PlateauIndicator = 0;

        /// <summary>
        /// Byte value if segment element is identified
        /// </summary>
        private const byte SegmentElementNumberIndicator = 3;

        /// <summary>
        /// These fields are set only by the first constructor; the byte-array constructor leaves
        /// them all at zero or false.
        /// </summary>
        private int segmentNumber;
        private int cycleNumber;
        private int plateauNumber;
        private bool isRamp;
        private double leftTemperature;
        private double rightTemperature;
        private double dataByte;

        #endregion

        /// <summary>
        /// Constructor for immutable class ThermalCyclingStatus
        /// </summary>
        /// <param name="segment">Segment number</param>
        /// <param name="cycle">Cycle number</param>
        /// <param name="plateau">plateau</param>
        /// <param name="ramp">Is ramp</param>
        /// <param name="left">Left temperature</param>
        /// <param name="right">Right temperature</param>
        /// <param name="data">Data byte</param>
        public ThermalCyclingStatus(int segment, int cycle, int plateau, bool ramp, double left, double right, double data)
        {
            segmentNumber = segment;
            cycleNumber = cycle;
            plateauNumber = plateau;
            isRamp = ramp;
            leftTemperature = left;
            rightTemperature = right;
            dataByte = data;
        }

        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="buf">Buffer to peek</param>
        public ThermalCyclingStatus(byte [] buf)
        {
        }

        #region IThermalCyclingStatus

        /// <summary>
        /// Gets the segment number.
        /// </summary>
        /// <value>
        /// The segment number.
        /// </value>
        public int SegmentNumber
        {
            get { return segmentNumber; }
        }

        /// <summary>
        /// Gets the cycle number.
        /// </summary>
        /// <value>
        /// The cycle number.
        /// </value>
        public int CycleNumber
        {
            get { return cycleNumber; }
        }

        /// <summary>
        /// Gets the right temperature.
        /// </summary>
        /// <value>
        /// The right temperature.
        /// </value>
        public double RightTemperature
        {
            get
            {
                return rightTemperature;
            }
        }

        /// <summary>
        /// Gets the left temperature.
        /// </summary>
        /// <value>
        /// The left temperature.
        /// </value>
        public double LeftTemperature
        {
            get
            {
                return leftTemperature;
            }
        }

        /// <summary>
        /// Gets the average temperature.
        /// </summary>
        /// <value>
        /// The average temperature.
        /// </value>
        public double AverageTemperature
        {
            get
            {
                // Averaged and rounded to one decimal place. Example: 95.04 and 95.13 give 95.1.
                return System.Math.Round((LeftTemperature + RightTemperature) / 2.0, 1);
            }
        }

        /// <summary>
        /// Gets the data byte.
        /// </summary>
        /// <value>
        /// The data byte.
        /// </value>
        public double DataByte
        {
            get { return dataByte; }
        }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        /// <value>
        /// The elapsed time.
        /// </value>
        public int ElapsedTime
        {
            // Always zero.
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the type of the segment element.
        /// </summary>
        /// <value>
        /// The type of the segment element.
        /// </value>
        public SegmentElement SegmentElementType
        {
            get
            {
                // A bool can only be true or false, so Unknown is never returned.
                if (isRamp == true)
                {
                    return SegmentElement.Ramp;
                }
                else if (isRamp == false)
                {
                    return SegmentElement.Plateau;
                }

                return SegmentElement.Unknown;
            }
        }

        /// <summary>
        /// Gets the segment element number.
        /// </summary>
        /// <value>
        /// The segment element number.
        /// </value>
        public int SegmentElementNumber
        {
            get
            {
                // The segment element number is the plateau number passed to the constructor.
                return plateauNumber;
            } 
        }

        #endregion IThermalCyclingStatus
    }
}
