/*
 * Dialog contract exposing a bindable list of compliance experiment infos and the chosen one.
 */
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Infrastructure
{
    public interface IFileOpenDialog
    {
        ObservableCollection<ComplianceExperimentInfo> ExperimentInfoCollection { get; set; }
        ComplianceExperimentInfo SelectedExperimentInfo { get; }
    }
}
