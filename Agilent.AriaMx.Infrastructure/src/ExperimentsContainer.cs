namespace Agilent.AriaMx.Infrastructure
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// The container that hold all experiment information within one application session.
    /// </summary>
    [Export(typeof(IExperimentsContainer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExperimentsContainer : IExtendedExperimentContainer
    {
        /// <summary>
        /// A list of all the experiments within this instance.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> m_experimentModels;

        /// <summary>
        /// A list of all the compliance experiments within this instance.
        /// Compliance experiments are created as a separate list to prevent issues related to iterations in loops and event mechanism 
        /// which may result in throwing exception in that mechanism.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> m_complianceExperimentInfoModels;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentsContainer"/> class.
        /// </summary>
        public ExperimentsContainer()
        {
            m_experimentModels = new List<KeyValuePair<string, object>>();
            m_complianceExperimentInfoModels = new List<KeyValuePair<string, object>>();
        }

        /// <summary>
        /// Adds a new experiment to the experiment ext.
        /// </summary>
        /// <param name="key">The key that uniquely identifies this experiment.</param>
        /// <param name="model">The reference to the experiment.</param>
        public void AddNewExperiment(string key, object model)
        {
            // Keys are unique: adding an existing key is silently ignored, so the first model
            // stored under a key is kept and a later one is not stored. Keys are compared with the
            // default string equality, which is ordinal and case sensitive, and a null key can be
            // stored once.
            var keys = m_experimentModels.Select(n => n.Key);
            if (keys.Contains(key))
            {
                return;
            }


            // Entries are kept in insertion order, and every lookup is a linear scan, so the cost
            // grows with the number of open experiments.
            m_experimentModels.Add(new KeyValuePair<string, object>(key, model));
        }

        /// <summary>
        /// Remove an instance of experiment identified via a key
        /// </summary>
        /// <param name="key">The key that uniquely identifies this experiment.</param>
        public void RemoveExperiment(string key)
        {
            // Removing a key that is not present does nothing; no exception is raised.
            var keys = m_experimentModels.Select(n => n.Key);
            if (keys.Contains(key))
            {
                // Because adding enforces unique keys, at most one entry matches, so removing the
                // first match removes the experiment completely.
                m_experimentModels.Remove(m_experimentModels.Where(n => n.Key == key).First());
            }
        }

        /// <summary>
        /// Gets an instance of experiment identified by a key, and returns null if no corresponding experiment is not found
        /// </summary>
        /// <param name="key">The key used to uniquely identified this experiment.</param>
        /// <returns>The object corresponding to this experiment, and null if not found.</returns>
        public object GetExperiment(string key)
        {
            // The query is deferred, so the list is scanned again by Any and then by First; an
            // empty result gives null rather than an exception.
            var experiment = m_experimentModels.Where(n => n.Key == key);
            if (experiment.Any())
            {
                return experiment.First().Value;
            }

            // Null is also returned when the stored model itself is null, so callers cannot tell a
            // missing key from a null model.
            return null;
        }

        /// <summary>
        /// Adds a new experiment to the experiment ext.
        /// </summary>
        /// <param name="key">The key that uniquely identifies this experiment.</param>
        /// <param name="model">The reference to the experiment.</param>
        /// <remarks>Compliance experiments are created as a separate list to prevent issues related 
        /// to iterations in loops and event mechanism which may result in throwing exception in that mechanism.</remarks>
        public void AddNewComplianceExperiment(string key, object model)
        {
            // Compliance keys are checked only against the compliance list, so the same key may
            // exist in both lists and refer to different models.
            var keys = m_complianceExperimentInfoModels.Select(n => n.Key);
            if (keys.Contains(key))
            {
                return;
            }


            m_complianceExperimentInfoModels.Add(new KeyValuePair<string, object>(key, model));
        }

        /// <summary>
        /// Remove an instance of experiment identified via a key
        /// </summary>
        /// <param name="key">The key that uniquely identifies this experiment.</param>
        /// <remarks>Compliance experiments are created as a separate list to prevent issues related 
        /// to iterations in loops and event mechanism which may result in throwing exception in that mechanism.</remarks>
        public void RemoveComplianceExperiment(string key)
        {
            // Removing from this list never affects the main experiment list, and a missing key is
            // ignored.
            var keys = m_complianceExperimentInfoModels.Select(n => n.Key);
            if (keys.Contains(key))
            {
                m_complianceExperimentInfoModels.Remove(m_complianceExperimentInfoModels.Where(n => n.Key == key).First());
            }
        }

        /// <summary>
        /// Gets an instance of experiment identified by a key, and returns null if no corresponding experiment is not found
        /// </summary>
        /// <param name="key">The key used to uniquely identified this experiment.</param>
        /// <returns>The object corresponding to this experiment, and null if not found.</returns>
        /// <remarks>Compliance experiments are created as a separate list to prevent issues related 
        /// to iterations in loops and event mechanism which may result in throwing exception in that mechanism.</remarks>
        public object GetComplianceExperiment(string key)
        {
            // Same lookup rules as GetExperiment, including null for both a missing key and a null
            // model.
            var experiment = m_complianceExperimentInfoModels.Where(n => n.Key == key);
            if (experiment.Any())
            {
                return experiment.First().Value;
            }

            return null;
        }
    }
}
