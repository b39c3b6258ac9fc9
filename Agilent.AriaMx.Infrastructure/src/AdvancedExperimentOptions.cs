/*
 * Holds the options of NewExperimentOptions plus three mode values, five well-type flags and a
 * specific-well-type mode for setting up an experiment.
 */
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Infrastructure
{
    public class AdvancedExperimentOptions : NewExperimentOptions
    {
        public PreAmplificationMode PreAmplificationMode { get; set; }
        public AmplificationStepMode AmplificationStepMode { get; set; }
        public MeltCurveMode MeltCurveMode { get; set; }

        public bool IsUnknownWellTypeSelected { get; set; }
        public bool IsBufferWellTypeSelected { get; set; }
        public bool IsNACWellTypeSelected { get; set; }
        public bool IsNTCWellTypeSelected { get; set; }
        public bool IsNoRTWellTypeSelected { get; set; }

        public SpecificWellType SpecificWellTypeMode { get; set; }
    }

}
