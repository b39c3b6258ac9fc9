using System.Collections.Generic;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Dyes reported in the instrument's dye configuration.
    /// </summary>
    public interface IDyeConfigurationStatus
    { 
        /// <summary>
        /// Gets the dyes.
        /// </summary>
        /// <value>
        /// The dyes.
        /// </value>
        List<int> Dyes { get;}
    }
}
