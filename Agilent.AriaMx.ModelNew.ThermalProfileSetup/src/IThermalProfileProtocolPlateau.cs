using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    /// <summary>
    /// The interface for a generic plateau.
    /// </summary>
    public interface IThermalProfileProtocolPlateau : IThermalProfileProtocolInterval
    {
        #region -- Properties --

        /// <summary>
        /// The duration of this plateau in seconds.
        /// </summary>
        int DurationInSeconds { get; set; }

        /// <summary>
        /// The temperature of the left end of this plateau.
        /// </summary>
        double LeftTemperature { get; set; }

        /// <summary>
        /// The temperature of the right end of this plateau. 
        /// </summary>
        double RightTemperature { get; set; }

        /// <summary>
        /// Plateaus only a refernce to the ramp which transitions to themselves from a previous plateau. This may be null if this 
        /// plateau is the first plateau in an segment.
        /// </summary>
        IThermalProfileProtocolRamp PreviousRamp { get; set; }

        /// <summary>
        /// TimeStep and TemperatureStep are the per-step time and temperature settings of this
        /// plateau.
        /// </summary>
        int TimeStep { get; set; } 
        double TemperatureStep { get; set; }
        #endregion
    }
}
