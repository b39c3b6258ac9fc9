/*
 * Holds a target protocol type and whether the main menu raised the request.
 */
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Infrastructure
{
    public class ConvertExperimentTypeData
    {
        public ProtocolType NewProtocolType { get; set; }

        public bool IsTriggerFromMainMenu { get; set; }
    }
}
