using System.Collections.Generic;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Adds settable database and user state to IExperimentService.
    /// </summary>
    public interface IExtendedExperimentService : IExperimentService
    {
        Dictionary<string, object> DatabaseTemplates { get; set; }
        ComplianceExperimentInfo SelectedExperimentInfo { get; set; }

        UserDetails CurrentUserDetails { get; set; }

        /// <summary>
        /// whether experiment is saved in local and database experiment file
        /// </summary>
        Dictionary<string, string> SavedExperimentId { get; set; }

        DatabaseInfo DatabaseInfo { get; set; }

        /// <summary>
        /// Settable flag beside SelectedExperimentInfo.
        /// </summary>
        bool SelectedExperimentDatabaseSave { get; set; }
    }

}
