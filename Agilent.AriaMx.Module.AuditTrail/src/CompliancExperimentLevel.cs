namespace Agilent.AriaMx.Module.AuditTrail
{
    /// <summary>
    /// Levels of a node in the compliance experiment tree: owners are level 0, experiments level 1,
    /// snapshots level 2.
    /// </summary>
    public enum CompliancExperimentLevel
    {
        /// <summary>An experiment node.</summary>
        OneLevel = 1,

        /// <summary>A snapshot node of an experiment.</summary>
        TwoLevel = 2
    }
}
