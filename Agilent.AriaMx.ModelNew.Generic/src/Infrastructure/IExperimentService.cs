using System;
using System.Collections.Generic;
using Agilent.AriaMx.UndoRedo;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The state of the open experiments, each known by its key: the selected, running, closing and
    /// loading experiment, what each one supports and where it was saved, and its undo/redo managers.
    /// ExperimentService holds it; the model parts reach it through the service locator.
    /// </summary>
    public interface IExperimentService
    {
        int MaxExperiments { get; set; }

        int Count { get; set; }

        int Counter { get; set; }

        string DefaultName { get; }

        string SelectedExperimentName { get; set; }

        string SelectedExperimentKey { get; set; }

        bool IsSelectedExperimentSupportMEA { get; set; }

        bool? IsClosingExperimentSupportMEA { get; set; }

        string ClosingExperimentName { get; set; }

        string ClosingExperimentKey { get; set; }

        bool CloseApplicationAfterExperimentSaved { get; set; }

        string RunningExperimentKey { get; set; }

        string LoadComponentsExperimentKey { get; set; }

        bool IsLoadingExperiment { get; set; }

        bool IsOpeningExperiment { get; set; }

        bool IsExperimentSuccesfullySaved { get; set; }

        Dictionary<String, object> Templates { get; set; }

        Dictionary<String, bool> IsExperimentCreated { get; set; }

        Dictionary<String, bool> IsExperimentConnectedToInstument { get; set; }

        Dictionary<String, bool> IsExperimentSupportMEA { get; set; }

        Dictionary<String, bool> IsExperimentCanClose { get; set; }

        Dictionary<String, bool> IsInProgressSavingExperiment { get; set; }

        Dictionary<String, string> SavedFileName { get; set; }

        Dictionary<String, bool> IsExperimentPrimedByGuest { get; set; }

        Dictionary<String, string> ExperimentPlateRunState { get; set; }

        Dictionary<String, bool> IsExperimentShowPreviewSegment { get; set; }

        Dictionary<String, string> ExperimentName { get; set; }

        /// <summary>
        /// Gets the undo/redo manager of one area (plate setup, thermal profile...) of an experiment.
        /// </summary>
        IActionManager GetUndoRedoManager(string key, string area);

        /// <summary>
        /// Gets the undo/redo managers of every area of an experiment.
        /// </summary>
        Dictionary<String, IActionManager> GetUndoRedoManagers(string key);

        /// <summary>
        /// Counts the open experiments that have unsaved changes.
        /// </summary>
        int TotalUnsavedExperiments();

        /// <summary>
        /// Drops everything kept for an experiment that is closed, its undo/redo managers too.
        /// </summary>
        void ClearExperiment(string key);
    }
}
