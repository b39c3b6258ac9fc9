/*
 * Declares a settable analysis mode and a settable flag for showing MEA options.
 */
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.Analysis
{
    public interface IMultipleExperiments
    {
        AnalysisMode AnalysisMode { get; set; }

        bool ShowMEAOptions { get; set; }
    }
}
