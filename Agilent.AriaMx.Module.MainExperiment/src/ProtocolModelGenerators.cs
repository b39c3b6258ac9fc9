using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Builds a new DNA-binding-dye experiment the classic way.
    /// </summary>
    internal class DsDnaBindingDyeModelGenerator : ClassicModelGenerator
    {
        public DsDnaBindingDyeModelGenerator()
            : base(ProtocolType.QPCRdsDNABindingDye)
        {
        }
    }

    /// <summary>
    /// Builds a new fluorescent-probe experiment the classic way.
    /// </summary>
    internal class FluorescentProbeModelGenerator : ClassicModelGenerator
    {
        public FluorescentProbeModelGenerator()
            : base(ProtocolType.QPCRFluorescentProbe)
        {
        }
    }

    /// <summary>
    /// Builds a new allele-discrimination (fluorescent probe) experiment the classic way.
    /// </summary>
    internal class AlleleFluorescentProbeModelGenerator : ClassicModelGenerator
    {
        public AlleleFluorescentProbeModelGenerator(ProtocolType protocolType)
            : base(protocolType)
        {
        }
    }
}
