using System.Xml.Serialization;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// The port is a string and is not validated; Use marks whether discovery should use it.
    /// </summary>
    public class InstrumentPortPreference
    {
        /// <summary>
        /// Gets or sets the instrument name.
        /// </summary>
        /// <value>The name of the instrument.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the indication to use the instrument port.
        /// </summary>
        /// <value>
        /// <c>true</c> if use; otherwise, <c>false</c>.
        /// </value>
        public bool Use { get; set; }

        /// <summary>
        /// Gets or sets the discovery port.
        /// </summary>
        /// <value>The discovery port.</value>
        public string DiscoveryPort { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentPortPreference"/> class.
        /// </summary>
        public InstrumentPortPreference()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentPortPreference"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="discoveryport">The discoveryport.</param>
        /// <param name="use">if set to <c>true</c> [use].</param>
        public InstrumentPortPreference(string name, string discoveryport, bool use)
        {
            // The parameter order is name, port, use, while the assignments run in a different
            // order; nothing depends on that order.
            Use = use;
            Name = name;
            DiscoveryPort = discoveryport;
        }
    }
}
