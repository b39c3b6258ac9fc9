/*
 * Keyed store of experiment models; the extended contract adds matching calls for compliance
 * experiments.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public interface IExperimentsContainer
    {
        void AddNewExperiment(string key, object model);

        void RemoveExperiment(string key);

        /// <summary>
        /// Returns an untyped model, so callers cast it.
        /// </summary>
        object GetExperiment(string key);
    }

    public interface IExtendedExperimentContainer : IExperimentsContainer
    {
        void AddNewComplianceExperiment(string key, object model);

        void RemoveComplianceExperiment(string key);

        object GetComplianceExperiment(string key);
    }
}
