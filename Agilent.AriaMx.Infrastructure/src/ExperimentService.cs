/*
 * Keeps the application-wide state for open experiments: which one is selected, running, closing
 * or loading, plus per-experiment flags, names, file names and excluded plots in dictionaries
 * keyed by the experiment key string. The constructor reads the experiment count limits from app
 * settings and creates every dictionary, so they are never null except SavedExperimentId outside
 * compliance mode. Undo-redo managers are created lazily per key and area by GetUndoRedoManager,
 * read back by GetUndoRedoManagers and TotalUnsavedExperiments, and released with the rest of that
 * key's entries by ClearExperiment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Shared creation policy makes the composition container hand the same instance to every
    /// importer of IExperimentService, which is what lets these dictionaries act as common state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IExperimentService))]
    public class ExperimentService : IExtendedExperimentService, IExperimentService
    {
        #region member data

        /// <summary>
        /// Backing field for SelectedExperimentKey.
        /// </summary>
        private string m_key;
        /// <summary>
        /// Base text for DefaultName, replaced through the DefaultName setter.
        /// </summary>
        private String m_experimentName = LocalizationManager.Experiment;
        /// <summary>
        /// Outer key is the experiment key and inner key is an area name; each pair owns one
        /// undo-redo manager.
        /// </summary>
        private Dictionary<string, Dictionary<string, IActionManager>> m_undoRedoManagers;
        #endregion

        public ExperimentService()
        {
            int max;
            // A missing setting falls back to "5"; a value that is not an integer makes TryParse
            // leave max at 0.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxExperiment") ?? "5", out max);
            MaxExperiments = max;

            int min;
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MinExperiment") ?? "1", out min);
            MinExperiments = min;

            Templates = new Dictionary<string, object>();
            DatabaseTemplates = new Dictionary<string, object>();
            IsExperimentCanClose = new Dictionary<string, bool>();
            IsExperimentConnectedToInstument = new Dictionary<string, bool>();
            IsExperimentCreated = new Dictionary<string, bool>();
            IsInProgressSavingExperiment = new Dictionary<string, bool>();
            SavedFileName = new Dictionary<string, string>();

            m_undoRedoManagers = new Dictionary<string, Dictionary<string, IActionManager>>();

            IsExperimentPrimedByGuest = new Dictionary<string, bool>();

            ExperimentPlateRunState = new Dictionary<string, string>();

            ExperimentName = new Dictionary<string, string>();

            IsExperimentSupportMEA = new Dictionary<string, bool>();

            IsExperimentShowPreviewSegment = new Dictionary<string, bool>();

            // Collection of plots excluded in each experiment
            ExcludedPlots = new Dictionary<string, List<string>>();
            // SavedExperimentId exists only in compliance mode and stays null otherwise, so code
            // touching it must check the mode first, as ClearExperiment does.
            if (ApplicationConfigurations.InComplianceMode)
            {
                SavedExperimentId = new Dictionary<string, string>();
            }
        }

        #region ExperimentService Members
        public int Index { get; set; }

        public int MaxExperiments { get; set; }

        public int MinExperiments { get; set; }

        public int Count { get; set; }

        public string DefaultName
        {
            // Appends Counter to the base name, e.g. base "Run" with Counter 3 gives "Run 3"; the
            // setter changes only the base, not the number.
            get { return string.Format("{0} {1}", m_experimentName, Counter.ToString()); }
            set { m_experimentName = value; }
        }

        public int SelectedExperimentIndex { get; set; }

        public string SelectedExperimentName { get; set; }

        public string SelectedExperimentId { get; set; }

        public bool IsSelectedExperimentSupportMEA { get; set; }

        public bool? IsClosingExperimentSupportMEA { get; set; }

        public string ClosingExperimentName { get; set; }

        public bool CloseApplicationAfterExperimentSaved { get; set; }

        public string RunningExperimentKey { get; set; }

        public string SelectedExperimentKey
        {
            get
            {
                return this.m_key;
            }
            set
            {
                this.m_key = value;
            }
        }

        public string ClosingExperimentKey { get; set; }

        public string LoadComponentsExperimentKey { get; set; }

        public int Counter { get; set; }

        public Dictionary<String, object> Templates { get; set; }

        public Dictionary<String, bool> IsExperimentCreated { get; set; }

        public Dictionary<String, bool> IsExperimentConnectedToInstument { get; set; }

        public Dictionary<String, bool> IsExperimentSupportMEA { get; set; }

        public Dictionary<String, bool> IsExperimentCanClose { get; set; }

        public Dictionary<String, bool> IsInProgressSavingExperiment { get; set; }

        public Dictionary<String, string> SavedFileName { get; set; }

        public Dictionary<String, string> SavedExperimentId { get; set; }

        public bool IsExperimentSuccesfullySaved { get; set; }

        public Dictionary<String, bool> IsExperimentPrimedByGuest { get; set; }

        public Dictionary<String, string> ExperimentPlateRunState { get; set; }

        public Dictionary<String, bool> IsExperimentShowPreviewSegment { get; set; }

        public Dictionary<String, string> ExperimentName { get; set; }

        public Dictionary<String, List<string>> ExcludedPlots { get; set; }

        #region IExperimentService Members
        public bool IsLoadingExperiment { get; set; }

        public bool IsOpeningExperiment { get; set; }
        #endregion

        #endregion

        /// <summary>
        /// Drops every per-key entry for one experiment; Remove on an absent key does nothing, so
        /// calling this twice or for an unknown key is harmless. Templates is not touched here.
        /// </summary>
        public void ClearExperiment(string key)
        {
            //Clear the linked dictionaries
            IsExperimentSupportMEA.Remove(key);
            IsExperimentCreated.Remove(key);
            IsExperimentCanClose.Remove(key);
            IsInProgressSavingExperiment.Remove(key);
            IsExperimentConnectedToInstument.Remove(key);
            IsExperimentPrimedByGuest.Remove(key);
            ExperimentPlateRunState.Remove(key);
            ExperimentName.Remove(key);

            ExcludedPlots.Remove(key);

            if (ApplicationConfigurations.InComplianceMode)
            {
                SavedExperimentId.Remove(key);

                if (DatabaseTemplates != null)
                {
                    // This empties the database templates of all experiments, not only the one for
                    // this key.
                    DatabaseTemplates.Clear();
                }
            }
            else
            {
                SavedFileName.Remove(key);
            }

            // Each manager is cleared before the dictionary is removed, so any holder of a manager
            // reference sees it emptied.
            if (m_undoRedoManagers.ContainsKey(key))
            {
                foreach (var item in m_undoRedoManagers[key])
                {
                    item.Value.Clear();
                }
                m_undoRedoManagers[key].Clear();
                m_undoRedoManagers.Remove(key);
            }

            if (IsExperimentShowPreviewSegment.ContainsKey(key))
            {
                IsExperimentShowPreviewSegment.Remove(key);
            }
        }

        #region IExtendedExperimentService Members

        /// <summary>
        /// Creates the key's area dictionary and the area's manager on first request, then returns
        /// the same manager on later calls; e.g. two calls with ("A","plate") return one instance,
        /// while ("A","run") adds a second entry under "A".
        /// </summary>
        public IActionManager GetUndoRedoManager(string key, string area)
        {
            if (m_undoRedoManagers.ContainsKey(key))
            {
                if (!m_undoRedoManagers[key].ContainsKey(area))
                {
                    m_undoRedoManagers[key].Add(area, new ActionManager<INotifyActionModel>());
                }
            }
            else
            {
                m_undoRedoManagers.Add(key, new Dictionary<string, IActionManager>());
                m_undoRedoManagers[key].Add(area, new ActionManager<INotifyActionModel>());
            }

            return m_undoRedoManagers[key][area];
        }

        /// <summary>
        /// Get all undo-redo managers for the experiment.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Dictionary<String, IActionManager> GetUndoRedoManagers(string key)
        {
            if (m_undoRedoManagers.ContainsKey(key))
            {
                // Returns the live inner dictionary, so changes made by the caller affect this
                // service; an unknown key gives null rather than an empty dictionary.
                return m_undoRedoManagers[key];
            }
            return null;
        }

        /// <summary>
        /// Calculate total number of unsaved experiments.
        /// An experiment might not be created due to below reasons:
        /// a) user never saved (there are changes).
        /// b) user never changed items(no changes).
        /// </summary>
        /// <returns></returns>
        public int TotalUnsavedExperiments()
        {
            // An experiment counts once if any of its areas reports changes; e.g. key A with two
            // changed areas and key B with none gives 1, because the break stops after A's first
            // changed manager. Keys with no managers never count.
            int count = 0;
            foreach (KeyValuePair<String, Dictionary<String, IActionManager>> item in this.m_undoRedoManagers)
            {
                foreach (KeyValuePair<String, IActionManager> manager in this.m_undoRedoManagers[item.Key])
                {
                    if (manager.Value.IsChanged)
                    {
                        count++;
                        break;
                    }
                }
            }
            return count;
        }

        #endregion

        #region IComplianceExperimentService Members
        public ComplianceExperimentInfo SelectedExperimentInfo { get; set; }

        public UserDetails CurrentUserDetails { get; set; }

        public DatabaseInfo DatabaseInfo { get; set; }

        public Dictionary<String, object> DatabaseTemplates { get; set; }

        public bool SelectedExperimentDatabaseSave { get; set; }

        #endregion
    }
}
