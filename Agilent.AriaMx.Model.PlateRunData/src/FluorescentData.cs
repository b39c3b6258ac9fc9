using System.Runtime.Serialization;

namespace Agilent.AriaMx.Model.PlateRunData
{
    /// <summary>
    /// The fluorescence data
    /// </summary>
    [DataContract(Name = "FluorescentData")]
    public class FluorescentData : IFluorescentData
    {
        /// <summary>
        /// Kept as a double with no range check, so any value set here is serialized unchanged.
        /// </summary>
        private double temperature;
        /// <summary>
        /// Stored as an unsigned 16-bit count, so a reading ranges from 0 to 65535 and never holds
        /// a fraction or a negative value.
        /// </summary>
        private ushort fluorescence;

        /// <summary>
        /// Gets or sets the temperature value.
        /// </summary>
        /// <value>
        /// The temperature value.
        /// </value>
        [DataMember]
        public double Temperature
        {
            get
            {
                return this.temperature;
            }

            set
            {
                this.temperature = value;
            }
        }

        /// <summary>
        /// Gets or sets the fluorescent value.
        /// </summary>
        /// <value>
        /// The fluorescent value.
        /// </value>
        [DataMember]
        public ushort FluorescentValue
        {
            get
            {
                return this.fluorescence;
            }

            set
            {
                this.fluorescence = value;
            }
        }
    }
}
