namespace Agilent.AriaMx.Module.Reports.Enum
{
    using System;

    /// <summary>
    /// RDML section
    /// </summary>
    public enum RdmlSection
    {       
        /// <summary>
        /// Default or error occurrance
        /// </summary>
        None = 0,

        /// <summary>
        /// General Details
        /// </summary>
        GeneralDetails,

        /// <summary>
        /// Experimenter
        /// </summary>
        Experimenter,

        /// <summary>
        /// Documentation
        /// </summary>
        Documentation,

        /// <summary>
        /// Reagent/Dye
        /// </summary>
        Dye,

        /// <summary>
        /// Run
        /// </summary>
        Run,

        /// <summary>
        /// Sample
        /// </summary>
        Sample,

        /// <summary>
        /// Target
        /// </summary>
        Target
    }
}
