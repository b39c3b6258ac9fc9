using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure.Model;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Class that holds the new experiment options saved in the new experiment prefs.
    /// </summary>
    public class NewExperimentOptions
    {
        /// <summary>
        /// The name of the experiment selected.
        /// </summary>
        public string ExperimentName { get; set; }

        /// <summary>
        /// The protocol type of the experiment.
        /// </summary>
        public ProtocolType ExperimentType { get; set; }

        /// <summary>
        /// Indication if multiple open was selected.
        /// </summary>
        public bool IsMultipleExperiments { get; set; }

        /// <summary>
        /// Used for logging; it leaves out IsMultipleExperiments.
        /// </summary>
        public override string ToString()
        {
            return $"ExperimentName:{ExperimentName}, ProtocolType:{ExperimentType}";
        }
    }
}
