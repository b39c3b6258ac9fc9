using System.Collections.Generic;

namespace Agilent.AriaMx.Infrastructure.Model
{
    /// <summary>
    /// Class that holds the new multiple experiments options.
    /// </summary>
    public class NewMultipleExperimentsOptions : NewExperimentOptions
    {
        /// <summary>
        /// Marks the options as multiple-experiment and starts with an empty file list, so
        /// ExperimentFiles is not null unless a caller sets it so.
        /// </summary>
        public NewMultipleExperimentsOptions()
        {
            IsMultipleExperiments = true;
            ExperimentFiles = new List<ProjectItemData>();
        }

        /// <summary>
        /// Gets or sets the list of experiment files selected to be opened.
        /// </summary>
        public List<ProjectItemData> ExperimentFiles { get; set; }
    }
}
