/*
 * Two enums: one picks which data series to smooth, the other picks a Savitsky-Golay window whose
 * number equals its point count.
 */
using System;

namespace Agilent.AriaMx.Math.Math
{
    public enum SmoothingDataType
    {
        Raw,
        Derivative,
        Fluorescence,
        SecondDerivative
    }

    public enum SavitskyGolayFilter
    {
        /// <summary>
        /// Zero makes None the enum's default value, so an unset field selects no filter.
        /// </summary>
        None = 0,
        FivePoints = 5,
        SevenPoints = 7,
        NinePoints = 9,
        ElevenPoints = 11
    }
}
