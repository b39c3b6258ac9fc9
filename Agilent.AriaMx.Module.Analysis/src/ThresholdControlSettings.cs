/*
 * Keeps one plate's threshold settings in step with the plate setup, the threshold analysis
 * result, the dye filter and the user's edits. The settings are a collection of
 * ThresholdFluorescenceControlData entries, one per fluorescence term and target. The constructor
 * takes the plate's setup and analysis models, hooks their events, fills the collection kept on
 * the plate's analysis settings, and subscribes to the aggregator event that reports a changed
 * analysis result for the selected experiment. Data flows two ways: recalculated values from the
 * analysis result are copied into unlocked entries, and values or locks edited on entries are
 * written back to the result by the entries' PropertyChanged handler. Most changes end by raising
 * SettingsChanged, and CleanUp detaches every handler the constructor attached.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Model;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Class ThresholdControlSettings.
    /// This class is used for Threshold Software Management.
    /// </summary>
    public class ThresholdControlSettings : ICleanable
    {
        #region Delegate

        /// <summary>
        /// Represents threshold settings changed event handler
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">ThresholdControlSettingsChangedEventArgs type event args</param>
        public delegate void ThresholdControlSettingsEventHandler(object sender,
            ThresholdControlSettingsChangedEventArgs e);

        /// <summary>
        /// Represents the method that will handle event when fluorescence value is set
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">ThresholdFluorescenceValueSetEventArgs type event args</param>
        public delegate void ThresholdFluorescenceValueSetEventHandler(object sender,
            ThresholdFluorescenceValueSetEventArgs e);

        #endregion

        #region fileds

        /// <summary>
        /// PlateAnalysisSettingsChangedEvent from analysis manager, this event will be raised when user chooses another Experiment
        /// </summary>
        private SubscriptionToken m_plateAnalysisResultChangedEventToken;

        /// <summary>
        /// IEventAggregator
        /// </summary>
        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// IExperimentService
        /// </summary>
        private IExperimentService m_experimentService;

        /// <summary>
        /// model associated with the Threshold setting
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunModel;

        /// <summary>
        /// Audit trail for External or Graphic view Thresholdsetting change event
        /// </summary>
        public bool IsIgnoreAuditTrail = false;

        /// <summary>
        /// ObservableCollection for ThresholdFluorescenceControlData
        /// </summary>
        private ObservableCollection<ThresholdFluorescenceControlData>
            m_thresholdFluorescenceDataCollection = null;

        /// <summary>
        /// Plate setup screen model of the plate
        /// </summary>
        private PlateSetupScreenModel m_plateSetupScreenModel;

        /// <summary>
        /// Threshold analysis result of the plate analysis
        /// </summary>
        private ThresholdAnalysisResult m_thresholdAnalysisResult;

        /// <summary>
        /// Analysis settings of the plate
        /// </summary>
        private AnalysisSettings m_plateAnalysisSettings;

        /// <summary>
        /// Index of the plate
        /// </summary>
        private int m_plateIndex;

        /// <summary>
        /// Filter model of the analysis screen
        /// </summary>
        private FilterModel m_filterModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of ThresholdControlSettings
        /// </summary>
        /// <param name="multiPlateRunScreenSetModel">MultiPlateRunScreenSetModel object</param>
        public ThresholdControlSettings(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
            : this(0, multiPlateRunScreenSetModel)
        {
        }

        /// <summary>
        /// Initializes an instance of ThresholdControlSettings
        /// </summary>
        /// <param name="plateIndex">index of the plate</param>
        /// <param name="multiPlateRunScreenSetModel">MultiPlateRunScreenSetModel object</param>
        public ThresholdControlSettings(int plateIndex, MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            // The index and model are stored even when the index is out of range. In that case
            // only the aggregator subscription at the end of the constructor is made, and all
            // other model fields stay null.
            m_plateIndex = plateIndex;
            m_multiPlateRunModel = multiPlateRunScreenSetModel;
            // Only an existing plate is wired up. For example, with PlateCount 1, index 0 is
            // wired, while index 1 leaves the collection null, so ThresholdFluorescenceData
            // returns null and most methods return early.
            if (multiPlateRunScreenSetModel.PlateCount > plateIndex)
            {
                // A change of the selected wells only refreshes entry visibility. Changes to dye
                // assignments and grid size on the protocol (hooked below) queue a full rebuild
                // through UpdateTargetsChanged.
                m_plateSetupScreenModel = multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel;
                m_plateSetupScreenModel.ShallowPlateSelection.SelectionChanged +=
                    ShallowPlateSelection_SelectionChanged;

                m_plateSetupScreenModel.PlateProtocol.ElementCollectionChanged += PlateProtocol_ElementCollectionChanged;
                m_plateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
                m_plateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocol_PropertyChanged;

                // The plate's AnalysisScreenModel serves as its AnalysisSettings and owns the
                // threshold collection. The entries therefore belong to the plate's settings
                // rather than to this object, and rebuilding them here changes what the plate
                // keeps.
                m_plateAnalysisSettings = multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;
                // The filter model comes from the shared multi-plate analysis model, not from the
                // per-plate one. Its DyeFilter is a list of per-plate lists, indexed later by
                // m_plateIndex.
                AnalysisScreenModel analysisScreenSetModel =
                    multiPlateRunScreenSetModel.AnalysisModel;
                m_filterModel = analysisScreenSetModel.FilterModel;

                m_filterModel.FilterChanged += OnFilterChanged;

                // Without a threshold analysis result, the collection field stays null and the
                // result events are not hooked. The methods that check the collection then do
                // nothing.
                if ((analysisScreenSetModel.PlateAnalysis != null) &&
                    analysisScreenSetModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                {
                    m_thresholdAnalysisResult = (ThresholdAnalysisResult)analysisScreenSetModel.PlateAnalysis.
                        AnalysisResults[AnalysisResultType.ThresholdAnalysisResult];

                    // The collection is created on the settings when absent. The field below is
                    // then pointed at that same instance, so adds, removes and clears made through
                    // either reference are seen through both.
                    if (m_plateAnalysisSettings.ThresholdFluorescenceDataCollection == null)
                    {
                        m_plateAnalysisSettings.ThresholdFluorescenceDataCollection =
                            new ObservableCollection<ThresholdFluorescenceControlData>();
                    }

                    m_thresholdFluorescenceDataCollection =
                        m_plateAnalysisSettings.ThresholdFluorescenceDataCollection;
                    // Only an empty collection is seeded from the display targets. A collection
                    // that already holds entries keeps them, and the call below reconciles them
                    // with the targets now in the wells.
                    if (m_thresholdFluorescenceDataCollection.Count == 0)
                    {
                        InitializeThresholdFluorescenceData(plateIndex);
                    }

                    // The plate's IsThresholdUpdatedOnLoad becomes forceUpdate for this first
                    // sync. It is cleared right after, so a later construction for the same plate
                    // does not force the update again unless the flag is set anew.
                    UpdateThresholdFluorescenceData(true, null, multiPlateRunScreenSetModel[plateIndex].IsThresholdUpdatedOnLoad);
                    multiPlateRunScreenSetModel[plateIndex].IsThresholdUpdatedOnLoad = false;
                    // The result events are hooked only after the initial sync, so writes to the
                    // result that the sync itself makes are not handled by this object.
                    m_thresholdAnalysisResult.AnalysisResultChanged += ThresholdAnalysisResult_AnalysisResultChanged;
                    m_thresholdAnalysisResult.ThresholdFluorescenceValueSet +=
                        ThresholdAnalysisResult_ThresholdFluorescenceValueSet;
                }
            }

            // The aggregator is resolved whether or not the plate was wired, because
            // InitializeEventAggregator subscribes through it in both cases.
            m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            //the event from analysis manager to inform the Experiment's analysis setting has been changed            
            InitializeEventAggregator();
        }

        #endregion

        /// <summary>
        /// Gets or sets the internal flag to ignore inactive events, such as Cancel operation
        /// </summary>
        internal static bool IgnoreFilters { get; set; }

        #region events

        /// <summary>
        /// Event raised when threshold settings changed
        /// </summary>
        public event ThresholdControlSettingsEventHandler SettingsChanged;

        /// <summary>
        /// Event raised when fluorescence data in plate analysis change. 
        /// DataView/FluorescenceViewport subscribes this event to update display threshold value.
        /// </summary>
        public event ThresholdFluorescenceValueSetEventHandler ThresholdFluorescenceValueSet;

        /// <summary>
        /// Event raised when the selection of target status change
        /// AnalysisViewModel subscribe this event.
        /// </summary>
        public event EventHandler ThresholdFluorescenceSelectionChanged;

        #endregion events

        #region properties

        /// <summary>
        /// Gets the ThresholdFluorescenceData
        /// </summary>
        public ObservableCollection<ThresholdFluorescenceControlData> ThresholdFluorescenceData
        {
            // This is the same instance as the plate settings' collection, or null when the plate
            // was not wired or had no threshold analysis result.
            get { return m_thresholdFluorescenceDataCollection; }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Initialize the event aggregator that this object subscribe
        /// </summary>
        private void InitializeEventAggregator()
        {
            // The experiment service is resolved once and reused. UpdateUndoRedoIsChangeFlag
            // resolves it the same way if it is still null.
            if (m_experimentService == null)
            {
                m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            }

            // the event to inform that the analysis result of the Experiment has been changed
            m_plateAnalysisResultChangedEventToken = m_eventAggregator.GetEvent<PlateAnalysisResultChangedEvent>()
                .Subscribe((n) =>
                {
                    // The filter lambda passes only events whose payload equals the selected
                    // experiment key, read at publish time. Delivery happens on the UI thread, and
                    // the true argument keeps a strong reference to this subscriber until
                    // UnsubscribeEventAggregator removes it.
                    ReinitializeThresholdFluorescenceData();
                }, ThreadOption.UIThread, true, (n) => n == m_experimentService.SelectedExperimentKey);
        }

        /// <summary>
        /// Unsubscribe the event that this object subscribes from event aggregator
        /// </summary>
        private void UnsubscribeEventAggregator()
        {
            // The token is cleared after unsubscribing, so a second CleanUp call skips this block.
            if (m_plateAnalysisResultChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<PlateAnalysisResultChangedEvent>().
                    Unsubscribe(m_plateAnalysisResultChangedEventToken);
                m_plateAnalysisResultChangedEventToken = null;
            }
        }

        /// <summary>
        /// Handles a change reported by the threshold result. It first reconciles the collection
        /// with forced value updates and refreshes dR/dRn visibility. When recalculation was
        /// requested, it then copies the recalculated value into each unlocked entry of any term
        /// that has results, limited to targetName unless that is empty.
        /// </summary>
        private void OnThresholdResultChanged(bool recalculateThreshold, string targetName)
        {
            UpdateThresholdFluorescenceData(recalculateThreshold, targetName, true);
            UpdateThresholdDataVisibility();
            if (m_thresholdFluorescenceDataCollection == null)
            {
                return;
            }

            // The result lookups are keyed by term first and then indexed by plate index and
            // target, as in ThresholdFluorescenceResults[term][plate, target].
            if ((m_thresholdAnalysisResult == null) ||
                (m_thresholdAnalysisResult.ThresholdFluorescenceResults == null))
            {
                return;
            }

            foreach (var d in m_thresholdFluorescenceDataCollection)
            {
                if ((d != null) && (!d.IsLocked))
                {
                    if (recalculateThreshold)
                    {
                        if (string.IsNullOrEmpty(targetName) || d.Target == targetName)
                        {
                            if (m_thresholdAnalysisResult.ThresholdFluorescenceResults.
                                ContainsKey(d.RType))
                            {
                                double newThresholdVal = m_thresholdAnalysisResult.
                                    ThresholdFluorescenceResults[d.RType][m_plateIndex, d.Target];

                                // AllowThresholdChange decides whether the step from the old value
                                // to the new one counts. Assigning ThresholdValue also raises the
                                // entry's PropertyChanged, and
                                // ThresholdFluorescenceData_PropertyChanged passes the value to
                                // the result only when IsThresholdFluorescenceValueChange reports
                                // a difference.
                                if (ThresholdFluorescenceControlData.AllowThresholdChange(
                                    d.ThresholdValue, newThresholdVal))
                                {
                                    d.ThresholdValue = newThresholdVal;
                                    OnSettingsChanged(d);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Created on first use and reused afterwards. Only its RunWorkerCompleted event is hooked.
        /// </summary>
        BackgroundWorker m_targetsChangedUpdateWorker;
        /// <summary>
        /// The worker has no DoWork, so it only defers the rebuild to RunWorkerCompleted, which runs
        /// on the UI thread. A change that arrives while it is busy starts no new one.
        /// </summary>
        private void UpdateTargetsChanged()
        {
            if (m_targetsChangedUpdateWorker == null)
            {
                m_targetsChangedUpdateWorker = new BackgroundWorker();
                m_targetsChangedUpdateWorker.RunWorkerCompleted += TargetsChangedUpdateWorker_RunWorkerCompleted;
            }

            // For example, if a dye rename and a grid resize both arrive before the completion
            // runs, the second call finds IsBusy true. The single rebuild then reads the protocol
            // as it stands when it runs.
            if (!m_targetsChangedUpdateWorker.IsBusy)
            {
                m_targetsChangedUpdateWorker.RunWorkerAsync();
            }

        }

        /// <summary>
        /// Clears and rebuilds the shared collection. The rebuilt entries start unlocked, so the
        /// locks the user set are put back on the entries of the same term and target.
        /// </summary>
        private void ReinitializeThresholdFluorescenceData()
        {
            // Locks are captured by term and target before Clear, because the entries that hold
            // them are discarded. For example, a locked dR entry for target A becomes a new dR
            // entry for A that is locked again below.
            var lockedData = m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.Where(p => p != null && p.IsLocked).ToList();
            m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.Clear();
            // Re-adds entries for every current display target. AddThresholdFluorescenceData sets
            // each new entry unlocked and takes its value from the result.
            InitializeThresholdFluorescenceData(m_plateIndex);
            foreach (var data in m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.Where(p => lockedData.Any(l => l.RType == p.RType && l.Target == p.Target)))
            {
                // Setting IsLocked raises the entry's PropertyChanged. The handler then sends the
                // lock to the result with LockThresholdFluorescenceValue and raises
                // SettingsChanged for each restored entry.
                data.IsLocked = true;
            }

            if (ThresholdFluorescenceSelectionChanged != null)
            {
                // Listeners are told the entries were replaced, with null as the event args.
                this.ThresholdFluorescenceSelectionChanged(this, null);
            }
        }

        /// <summary>
        /// Updates the Visibility of the threshold data control depending on the
        /// dye filter being currently applied
        /// </summary>
        public void UpdateThresholdDataVisibility()
        {
            // Does nothing until both the filter model and the collection exist, which requires
            // the constructor to have found a threshold result.
            if ((m_filterModel != null) && (m_thresholdFluorescenceDataCollection != null))
            {
                ThresholdFluorescenceControlData thresholdData = null;

                for (int i = 0; i < m_thresholdFluorescenceDataCollection.Count; i++)
                {
                    thresholdData = m_thresholdFluorescenceDataCollection[i];
                    if (thresholdData != null)
                    {
                        // Only dR and dRn entries are touched. Entries of other terms keep their
                        // Enabled state.
                        if ((thresholdData.RType == AnalysisTerm.dR) ||
                            (thresholdData.RType == AnalysisTerm.dRn))
                        {
                            SetThresholdVisibility(thresholdData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IsIgnoreAuditTrail stays true while visibility is set, so the SettingsChanged raised
        /// here can be told apart from a user edit. The early returns below leave it unchanged.
        /// </summary>
        private void SetThresholdVisibility(ThresholdFluorescenceControlData thresholdData)
        {
            // A locked entry keeps its current Enabled state. This check and the term check also
            // matter for AddThresholdFluorescenceData, which calls this method for every term.
            if (thresholdData.IsLocked)
            {
                return;
            }

            if ((thresholdData.RType != AnalysisTerm.dR)
                && (thresholdData.RType != AnalysisTerm.dRn))
            {
                return;
            }

            IsIgnoreAuditTrail = true;
            // A target counts as in the plate when any selected well has an optical path whose
            // assigned dye name equals the target exactly. The search stops at the first match,
            // and with no selected wells the entry ends disabled.
            bool isInPlate = false;

            IntegerVector wellIndexArray = m_plateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

            foreach (var well in wellIndexArray.Data)
            {
                var opticPathCollection = m_plateSetupScreenModel.PlateProtocol[well].OpticalPathList;

                foreach (IPlateProtocolOpticalPath opticPathConfig in opticPathCollection)
                {
                    if ((!string.IsNullOrEmpty(opticPathConfig.AssignedDyeName)) &&
                        (opticPathConfig.AssignedDyeName.Equals(thresholdData.Target)))
                    {
                        isInPlate = true;
                        break;
                    }
                }
                if (isInPlate)
                {
                    break;
                }
            }
            bool isFiltered = false;
            if (!IgnoreFilters)
            {
                // The dye filter is a list per plate. The Count checks stop indexing past it: with
                // one plate list and m_plateIndex 1, Count > 1 is false, so nothing counts as
                // filtered.
                isFiltered = (m_filterModel.DyeFilter.Count != 0) && (m_filterModel.DyeFilter.Count > m_plateIndex) &&
                    (m_filterModel.DyeFilter[m_plateIndex].Contains(thresholdData.Target));

            }

            // Results: in the plate and not filtered gives enabled, in the plate and filtered
            // gives disabled, and not in the plate gives disabled. With IgnoreFilters set, the
            // filter result is not consulted.
            bool templateEnabled = false;
            if (IgnoreFilters)
            {
                templateEnabled = isInPlate;
            }
            else
            {
                templateEnabled = isInPlate && (!isFiltered);
            }

            // A NaN threshold disables the entry whatever its plate and filter state.
            if (Double.IsNaN(thresholdData.ThresholdValue))
            {
                templateEnabled = false;
            }

            if (thresholdData.Enabled != templateEnabled)
            {
                thresholdData.Enabled = templateEnabled;
            }

            // SettingsChanged is raised even when Enabled did not change, so each call from
            // UpdateThresholdDataVisibility raises one event per unlocked dR/dRn entry.
            OnSettingsChanged(thresholdData);
            IsIgnoreAuditTrail = false;
        }

        /// <summary>
        /// Update ThresholdFluorescenceData based on whether there exist record duplication and also
        /// whether need to update threshold value on data loading
        /// </summary>
        /// <param name="updateThreshold">whether need to update threshold value</param>
        /// <param name="targetName">target name of the lost record</param>
        /// <param name="forceUpdate">whether force to update regardless of user-defined value</param>
        public void UpdateThresholdFluorescenceData(bool updateThreshold, string targetName, bool forceUpdate)
        {
            // With no model or no plates there is nothing to reconcile. The per-plate models are
            // re-read below on each call, so the fields follow what the multi-plate model holds
            // for this index at call time.
            if (m_multiPlateRunModel == null || m_multiPlateRunModel.PlateCount == 0)
            {
                return;
            }

            m_plateSetupScreenModel = m_multiPlateRunModel[m_plateIndex].PlateSetupScreenModel;

            if (m_plateSetupScreenModel == null || m_plateSetupScreenModel.PlateProtocol == null)
            {
                return;
            }

            m_plateAnalysisSettings = m_multiPlateRunModel[m_plateIndex].AnalysisScreenModel;

            // These are the protocol's unique assigned dye names across the whole plate, not only
            // the selected wells. The result decides which targets keep entries.
            string[] allUniqueTargetsInWells = GetDisplayTargets();

            // An empty string stands for no reference dye, which matches no real target in the
            // comparisons below.
            string refDyeName = !string.IsNullOrEmpty(m_plateSetupScreenModel.PlateProtocol.ReferenceDye) ?
                                m_plateSetupScreenModel.PlateProtocol.ReferenceDye : string.Empty;

            string target = string.Empty;
            // The union of targets that already have entries and targets now in the wells, without
            // duplicates. For example, entries {A, B} with wells {B, C} give {A, B, C}: C gets new
            // entries, B is updated according to the flags, and A is removed at the end.
            var selectedExistingTargetsInWells = m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.
                Where(p => p != null).Select(p => p.Target).Union(allUniqueTargetsInWells);
            var selectedExistingTargetsInWellsArray = selectedExistingTargetsInWells.ToArray<string>();

            List<string> AssignedDyeNameList = GetUniqueAssignedDyeNamesInSelectedWells();

            // The loop runs over a snapshot array, so the adds and removes made on the collection
            // inside it do not disturb the iteration.
            for (int i = selectedExistingTargetsInWellsArray.Count() - 1; i >= 0; i--)
            {
                target = selectedExistingTargetsInWellsArray.ElementAt(i);

                // For a target with no entries, entries are created unless it is the reference
                // dye. For a target that has entries, the branches below pick the update mode.
                if (m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.Count(p => p != null && p.Target == target) == 0)
                {
                    if (refDyeName.Equals(target))
                    {
                        continue;
                    }
                    AddThresholdFluorescenceData(target);
                }
                else if (updateThreshold)
                {
                    // With no targetName, every target is updated with the caller's forceUpdate.
                    // With a targetName, only that target is updated, always with a forced value
                    // change.
                    if (string.IsNullOrEmpty(targetName))
                    {
                        UpdateThresholdFluorescenceData(target, forceUpdate);
                    }
                    else if (target == targetName)
                    {
                        UpdateThresholdFluorescenceData(target, true);
                    }
                }
                else if (string.IsNullOrEmpty(targetName))
                {
                    // Without updateThreshold and targetName, only targets assigned in the
                    // selected wells and not dye-filtered for this plate are considered. Each such
                    // target is refreshed when one of its entries holds NaN.
                    if ((AssignedDyeNameList != null) && AssignedDyeNameList.Contains(target) &&
                         !m_multiPlateRunModel.AnalysisModel.FilterModel.DyeFilter[m_plateIndex].Contains(target))
                    {
                        var assignDyeList = m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.Where(p => p != null && p.Target == target).ToList();
                        // The update runs once per NaN entry of the target, and each run covers
                        // all entries of that target.
                        for (int j = 0; j < assignDyeList.Count; j++)
                        {
                            if (Double.IsNaN(assignDyeList[j].ThresholdValue))
                            {
                                UpdateThresholdFluorescenceData(target, forceUpdate);
                            }
                        }
                    }
                }

                // Targets no longer assigned in any well, and the reference dye, lose every entry
                // of every term.
                if ((!allUniqueTargetsInWells.Contains(target)) || refDyeName.Equals(target))
                {
                    // The loop walks backward, so removing an element does not shift any element
                    // still to be checked.
                    for (int j = m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.Count - 1; j >= 0; j--)
                    {
                        if (m_plateAnalysisSettings.ThresholdFluorescenceDataCollection[j] != null &&
                            m_plateAnalysisSettings.ThresholdFluorescenceDataCollection[j].Target.Equals(target))
                        {
                            m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.Remove(m_plateAnalysisSettings.ThresholdFluorescenceDataCollection[j]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates one entry per term in FluorescenceTermsCollection for a target, except for the
        /// reference dye. The PropertyChanged handler is attached before the entry is added and its
        /// values are set, so those assignments also pass through
        /// ThresholdFluorescenceData_PropertyChanged.
        /// </summary>
        private void AddThresholdFluorescenceData(string target)
        {
            string refDyeName = !string.IsNullOrEmpty(m_plateSetupScreenModel.PlateProtocol.ReferenceDye) ?
                                    m_plateSetupScreenModel.PlateProtocol.ReferenceDye : string.Empty;
            if (refDyeName.Equals(target))
            {
                return;
            }

            foreach (AnalysisTerm thresholdType in AnalysisTermSettings.FluorescenceTermsCollection)
            {
                ThresholdFluorescenceControlData newData = new ThresholdFluorescenceControlData(thresholdType, target);
                newData.PropertyChanged += ThresholdFluorescenceData_PropertyChanged;
                m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.Add(newData);
                newData.IsLocked = false;
                // The value comes from the result only when that term has results. Otherwise it
                // keeps whatever ThresholdFluorescenceControlData's constructor gave it.
                if ((m_thresholdAnalysisResult != null) &&
                    (m_thresholdAnalysisResult.ThresholdFluorescenceResults != null) &&
                    m_thresholdAnalysisResult.ThresholdFluorescenceResults.ContainsKey(thresholdType))
                {
                    newData.ThresholdValue = m_thresholdAnalysisResult.
                         ThresholdFluorescenceResults[thresholdType][m_plateIndex, target];
                }
                SetThresholdVisibility(newData);
                // Enabled and IsSelected are set here from the value alone, replacing what
                // SetThresholdVisibility chose: NaN makes both false, and any other value makes
                // both true.
                if (Double.IsNaN(newData.ThresholdValue))
                {
                    newData.IsSelected = false;
                    newData.Enabled = false;
                }
                else
                {
                    newData.IsSelected = true;
                    newData.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Refreshes the entries of one target in one of two directions, chosen by isValueChange.
        /// Its own handler is detached during the edits, so value writes here do not loop back
        /// through the write-back handler. Detaching first also keeps an entry from being hooked
        /// twice, and an entry that was never hooked gains the handler at the end.
        /// </summary>
        private void UpdateThresholdFluorescenceData(string target, bool isValueChange)
        {
            if (m_thresholdFluorescenceDataCollection == null)
            {
                return;
            }


            var thresholdFluorescenceDataList =
                m_thresholdFluorescenceDataCollection.Where(p => (p != null) && (p.Target == target)).ToList();

            foreach (var data in thresholdFluorescenceDataList)
            {
                data.PropertyChanged -= ThresholdFluorescenceData_PropertyChanged;

                if ((data.RType == AnalysisTerm.dR) ||
                    (data.RType == AnalysisTerm.dRn))
                {
                    // Pull direction: the result's value replaces the entry's value when the entry
                    // is unlocked and AllowThresholdChange accepts the step. A resulting NaN then
                    // unselects and disables the entry, locked or not.
                    if (isValueChange)
                    {
                        if ((m_thresholdAnalysisResult != null) &&
                            (m_thresholdAnalysisResult.ThresholdFluorescenceResults != null) &&
                            m_thresholdAnalysisResult.ThresholdFluorescenceResults.ContainsKey(data.RType))
                        {
                            double newThresholdVal = m_thresholdAnalysisResult.
                            ThresholdFluorescenceResults[data.RType][m_plateIndex, target];

                            if (ThresholdFluorescenceControlData.AllowThresholdChange(data.ThresholdValue,
                                newThresholdVal) && !data.IsLocked)
                            {
                                data.ThresholdValue = newThresholdVal;

                                OnSettingsChanged(data);
                            }

                            if (Double.IsNaN(data.ThresholdValue))
                            {
                                data.IsSelected = false;
                                data.Enabled = false;
                            }
                        }

                        // With no reference dye, dRn has no meaning for the plate. Its entries are
                        // forced to NaN and disabled, whatever their lock state.
                        if ((data.RType == AnalysisTerm.dRn) &&
                           string.IsNullOrEmpty(m_plateSetupScreenModel.PlateProtocol.ReferenceDye))
                        {
                            data.ThresholdValue = double.NaN;
                            data.IsSelected = false;
                            data.Enabled = false;
                            OnSettingsChanged(data);
                        }
                    }
                    else
                    {
                        // Push direction: the entry's numeric value is compared with the analyzed
                        // one. For example, with an entry of 0.2 and a result of 0.15, the result
                        // is set to 0.2 if AllowThresholdChange accepts the step; otherwise the
                        // entry is reset to 0.15. NaN entries are left alone, and the lock state
                        // is not checked here.
                        if ((m_thresholdAnalysisResult != null) &&
                          (m_thresholdAnalysisResult.ThresholdFluorescenceResults != null) &&
                          m_thresholdAnalysisResult.ThresholdFluorescenceResults.ContainsKey(data.RType))
                        {
                            double analyzedResult = m_thresholdAnalysisResult.
                                ThresholdFluorescenceResults[data.RType][m_plateIndex, target];
                            if (!double.IsNaN(data.ThresholdValue) &&
                                data.ThresholdValue != analyzedResult)
                            {
                                if (
                           ThresholdFluorescenceControlData.AllowThresholdChange(
                             data.ThresholdValue, analyzedResult))
                                {
                                    m_thresholdAnalysisResult.SetThresholdFluorescenceValue(m_multiPlateRunModel[m_plateIndex],
                                       data.RType, target, data.ThresholdValue);
                                }
                                else
                                {
                                    data.UpdateThresholdValue(analyzedResult, false);
                                }

                            }
                        }
                    }
                }
                // The handler is reattached for every entry of the target, including the terms
                // skipped above.
                data.PropertyChanged += ThresholdFluorescenceData_PropertyChanged;
            }
        }

        /// <summary>
        /// Adds threshold data for every display target of the plate that has no threshold data yet
        /// </summary>
        /// <param name="plateIndex">index of the plate</param>
        private void InitializeThresholdFluorescenceData(int plateIndex)
        {
            // Reads targets from the setup model directly, without the null checks of this class's
            // GetDisplayTargets.
            if (m_plateSetupScreenModel == null)
            {
                return;
            }

            string[] wellTargetsArray = m_plateSetupScreenModel.GetDisplayTargets();

            // The snapshot is taken before any adds, and a target counts as present when an entry
            // of any term has a name that string.Compare finds equal.
            ThresholdFluorescenceControlData[] thresholdFluorescenceDataArray =
                m_plateAnalysisSettings.ThresholdFluorescenceDataCollection.ToArray<ThresholdFluorescenceControlData>();

            if ((wellTargetsArray != null) && (thresholdFluorescenceDataArray != null))
            {
                foreach (var target in wellTargetsArray)
                {
                    if (!thresholdFluorescenceDataArray.Any(t => (t != null) && string.Compare(t.Target, target) == 0))
                    {
                        AddThresholdFluorescenceData(target);
                    }
                }
            }
        }

        /// <summary>
        /// Collects dye names from the selected wells only, in first-seen order without duplicates.
        /// Null names are skipped, and with no selected wells the list is empty.
        /// </summary>
        public List<string> GetUniqueAssignedDyeNamesInSelectedWells()
        {
            if ((m_multiPlateRunModel != null && m_plateSetupScreenModel == null) || m_plateSetupScreenModel.PlateProtocol == null)
            {
                return null;
            }

            List<string> dyeNamesList = new List<string>();

            if ((m_plateSetupScreenModel != null) && (m_plateSetupScreenModel.ShallowPlateSelection != null) &&
                (m_plateSetupScreenModel.PlateProtocol != null))
            {
                var selectedWells = m_plateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

                for (int i = 0; i < selectedWells.Length; i++)
                {
                    if (m_plateSetupScreenModel.PlateProtocol[selectedWells[i]].OpticalPathList != null)
                    {
                        foreach (
                            IPlateProtocolOpticalPath opticPath in
                                m_plateSetupScreenModel.PlateProtocol[selectedWells[i]].OpticalPathList)
                        {
                            string dyeName = opticPath.AssignedDyeName;

                            if ((dyeName != null) && (!dyeNamesList.Contains(dyeName)))
                            {
                                {
                                    dyeNamesList.Add(dyeName);
                                }
                            }
                        }
                    }
                }

            }
            return dyeNamesList;
        }

        /// <summary>
        /// Gets all the targets assigned in the wells of the plate
        /// </summary>
        /// <returns>targets</returns>
        public string[] GetDisplayTargets()
        {
            // Covers every well of the protocol regardless of selection, and returns null when
            // there is no protocol.
            if ((m_multiPlateRunModel != null && m_plateSetupScreenModel == null) || m_plateSetupScreenModel.PlateProtocol == null)
            {
                return null;
            }
            var targetsInWells = m_plateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames();
            return targetsInWells.ToArray();
        }

        /// <summary>
        /// Retrieves the threshold settings for specified fluorescence type
        /// </summary>
        /// <param name="rType">analysis term</param>
        /// <returns>array of ThresholdFluorescenceControlData</returns>
        internal IEnumerable<ThresholdFluorescenceControlData> GetTermData(AnalysisTerm rType)
        {
            // Returns the entries of the given term whose target is still assigned in a well. When
            // the display targets are null, it returns every entry of the term. A new list is
            // built on each call, and null is returned when there is no collection.
            if (ThresholdFluorescenceData == null)
            {
                return null;
            }
            string[] displayTargets = GetDisplayTargets();
            List<ThresholdFluorescenceControlData> thresholdFluorescenceDataList
                = new List<ThresholdFluorescenceControlData>();

            for (int i = 0; i < ThresholdFluorescenceData.Count; i++)
            {
                if ((ThresholdFluorescenceData[i] != null) &&
                         (ThresholdFluorescenceData[i].RType == rType))
                {
                    if (displayTargets != null)
                    {
                        if (displayTargets.Contains(ThresholdFluorescenceData[i].Target))
                        {
                            thresholdFluorescenceDataList.Add(ThresholdFluorescenceData[i]);
                        }
                    }
                    else
                    {
                        thresholdFluorescenceDataList.Add(ThresholdFluorescenceData[i]);
                    }
                }
            }
            return thresholdFluorescenceDataList;
        }

        /// <summary>
        /// Update the IsSelected status for the controlData whose analysis type is ThresholdTerm
        /// and dye name is dyeName
        /// </summary>
        /// <param name="ThresholdTerm">threshold analysis term</param>
        /// <param name="dyeName">name of selected target</param>
        /// <param name="isSelected">selection status</param>
        internal void ChangeSelection(AnalysisTerm ThresholdTerm,
            string dyeName, bool isSelected)
        {
            // Sets IsSelected on the entries that match the term and target. Selecting a target
            // that this plate's dye filter hides also toggles the filter for that target, so it
            // shows again.
            if (m_thresholdFluorescenceDataCollection == null)
            {
                return;
            }

            IEnumerable<ThresholdFluorescenceControlData> thresholdFluorescenceDataList =
                m_thresholdFluorescenceDataCollection.Where(p => (p != null) && (p.RType == ThresholdTerm)
                 && (p.Target == dyeName));
            ThresholdFluorescenceControlData lastData = null;
            foreach (ThresholdFluorescenceControlData data in thresholdFluorescenceDataList)
            {
                data.IsSelected = isSelected;
                lastData = data;
            }

            // The flag is static, so while any instance is inside OnFilterChanged, no instance
            // toggles the filter from here. This keeps a filter change from being echoed back into
            // the filter.
            if (!m_isOnFilterChanged)
            {
                if (isSelected && m_filterModel.DyeFilter[m_plateIndex].Contains(dyeName))
                {
                    m_filterModel.ToggleFilter(m_plateIndex, false, dyeName,
                        FilterType.Dye, isSelected);
                }
            }

            // The event carries the last matching entry, which is null when nothing matched.
            OnSettingsChanged(lastData);

            if (this.ThresholdFluorescenceSelectionChanged != null)
            {
                this.ThresholdFluorescenceSelectionChanged(this, null);
            }
        }

        /// <summary>
        /// Update IsLocked status of thresholdFluorescenceData
        /// </summary>
        /// <param name="rType">analysisType</param>
        /// <param name="dyeName">name of target</param>
        /// <param name="lockState">locked or not</param>
        public void SetLockSate(AnalysisTerm rType, string dyeName, bool lockState)
        {
            IEnumerable<ThresholdFluorescenceControlData> thresholdFluorescenceDataList =
                    m_thresholdFluorescenceDataCollection.Where(p => p.RType == rType && p.Target == dyeName);

            // Each assignment raises the entry's PropertyChanged. The handler sends the lock to
            // the result and raises SettingsChanged once per entry.
            foreach (var data in thresholdFluorescenceDataList)
            {
                data.IsLocked = lockState;
            }
        }

        /// <summary>
        /// Raises the SettingsChanged event
        /// </summary>
        /// <param name="data">changed threshold data</param>
        private void OnSettingsChanged(ThresholdFluorescenceControlData data)
        {
            if (SettingsChanged != null)
            {
                // A new args object is built per call, and its data may be null, as from
                // ChangeSelection.
                this.SettingsChanged(this, new ThresholdControlSettingsChangedEventArgs(data));
            }
        }

        /// <summary>
        /// Update threshold fluorescence value with new value, raise related event
        /// </summary>
        /// <param name="FluorescenceTerm">fluorescence type</param>
        /// <param name="dyeName">dye name of target</param>
        /// <param name="newVal">new fluorescence value</param>
        internal void ChangeThresholdFluorescenceValue(AnalysisTerm FluorescenceTerm, string dyeName, double newVal)
        {
            // Any term other than dRn is written to the result as dR, while entries are still
            // matched on the given term. For example, dRn stays dRn and dR stays dR.
            AnalysisTerm thresholdTerm = (FluorescenceTerm == AnalysisTerm.dRn) ?
                AnalysisTerm.dRn : AnalysisTerm.dR;

            for (int i = 0; i < m_thresholdFluorescenceDataCollection.Count; i++)
            {
                if ((m_thresholdFluorescenceDataCollection[i].RType == FluorescenceTerm) &&
                (m_thresholdFluorescenceDataCollection[i].Target == dyeName) &&
                    !(m_thresholdFluorescenceDataCollection[i].IsLocked) &&
                (ThresholdFluorescenceControlData.AllowThresholdChange(
                m_thresholdFluorescenceDataCollection[i].ThresholdValue, newVal)))
                {
                    // Only the result and the undo flag change here; the entry's own
                    // ThresholdValue is not assigned. Locked entries, other targets and steps
                    // AllowThresholdChange rejects are skipped.
                    if (m_thresholdAnalysisResult != null)
                    {
                        m_thresholdAnalysisResult.SetThresholdFluorescenceValue(m_multiPlateRunModel[m_plateIndex],
                            thresholdTerm, dyeName, newVal);
                    }

                    // Marks the selected experiment's "PlateSetup" undo/redo manager as changed,
                    // once for each matching entry.
                    UpdateUndoRedoIsChangeFlag();
                }
            }
        }

        private void UpdateUndoRedoIsChangeFlag()
        {
            if (m_experimentService == null)
            {
                m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            }

            if (m_experimentService != null)
            {
                m_experimentService.GetUndoRedoManager(m_experimentService.SelectedExperimentKey,
                    "PlateSetup").IsChanged = true;
            }
        }
        #endregion methods

        #region ICleanable members

        /// <summary>
        /// Releases all resource used by this object
        /// </summary>
        public void CleanUp()
        {
            // Detaches the aggregator, the filter, the result, the protocol, the selection and the
            // entry handlers. The collection itself stays in place because it belongs to the
            // plate's settings.
            UnsubscribeEventAggregator();
            if (m_filterModel != null)
            {
                m_filterModel.FilterChanged -= OnFilterChanged;
            }
            if (m_thresholdAnalysisResult != null)
            {
                m_thresholdAnalysisResult.AnalysisResultChanged -= ThresholdAnalysisResult_AnalysisResultChanged;
                m_thresholdAnalysisResult.ThresholdFluorescenceValueSet -=
                    ThresholdAnalysisResult_ThresholdFluorescenceValueSet;
                // With the result cleared, ThresholdFluorescenceData_PropertyChanged returns early
                // for any entry change that still arrives.
                m_thresholdAnalysisResult = null;
            }

            if (m_plateSetupScreenModel != null)
            {
                if (m_plateSetupScreenModel.PlateProtocol != null)
                {
                    m_plateSetupScreenModel.PlateProtocol.ElementCollectionChanged -=
                        PlateProtocol_ElementCollectionChanged;
                    m_plateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
                    m_plateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocol_PropertyChanged;
                }
                if (m_plateSetupScreenModel.ShallowPlateSelection != null)
                {
                    m_plateSetupScreenModel.ShallowPlateSelection.SelectionChanged -= ShallowPlateSelection_SelectionChanged;
                }
                m_plateSetupScreenModel = null;
            }

            // The loop detaches handlers by index without changing the collection, so later users
            // of the plate settings still see the entries.
            if (m_thresholdFluorescenceDataCollection != null)
            {
                ThresholdFluorescenceControlData d = null;
                for (int i = 0; i < m_thresholdFluorescenceDataCollection.Count; i++)
                {
                    d = m_thresholdFluorescenceDataCollection[i];
                    if (d != null)
                    {
                        d.PropertyChanged -= ThresholdFluorescenceData_PropertyChanged;
                    }
                }
            }
        }

        #endregion ICleanable members

        #region eventhandlers

        void ShallowPlateSelection_SelectionChanged(object sender, EventArgs e)
        {
            // A new well selection can change which targets count as in the plate, so dR/dRn
            // visibility is recomputed.
            UpdateThresholdDataVisibility();
        }

        void PlateProtocol_ElementCollectionChanged(object sender, ItemEventArgs<IPlateProtocolWell> e)
        {
            ItemChangedEventArgs<IPlateProtocolWell> itemEvent = e as ItemChangedEventArgs<IPlateProtocolWell>;
            if (itemEvent == null)
            {
                return;
            }
            // Only a change whose cause has exactly the type ItemChangedEventArgs of
            // IPlateProtocolOpticalPath is followed. When that cause is itself an
            // AssignedDyeNameChangedEventArgs, a dye assignment on a well changed and the entries
            // are rebuilt.
            if (itemEvent.CauseEventArgs.GetType().Equals(typeof(ItemChangedEventArgs<IPlateProtocolOpticalPath>)))
            {
                AssignedDyeNameChangedEventArgs args = ((itemEvent.CauseEventArgs as
                    ItemChangedEventArgs<IPlateProtocolOpticalPath>).CauseEventArgs) as AssignedDyeNameChangedEventArgs;

                if (args != null)
                {
                    UpdateTargetsChanged();
                }
            }
        }

        void PlateProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            // A new grid size changes the set of wells, so the entries are rebuilt as well.
            if (e is GridSizeChangedEventArgs)
            {
                UpdateTargetsChanged();
            }
        }

        void PlateProtocol_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                bool isRefDyeChanged = e.PropertyName == "ReferenceDye";
            }
        }

        void ThresholdAnalysisResult_AnalysisResultChanged(object sender, Agilent.AriaMx.Model.Analysis.AnalysisResultEventArgs e)
        {
            var eventData = e as ThresholdAnalysisResultEventArgs;

            // The RecalculcateThreshold flag and the target name come from the result's args and
            // pass straight to OnThresholdResultChanged.
            OnThresholdResultChanged(eventData.RecalculcateThreshold, eventData.Target);
        }

        /// <summary>
        /// Responds ThresholdFluorescenceValueSet event from Plate analysis
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">ThresholdFluorescenceValueChangedEventArgs type event args</param>
        void ThresholdAnalysisResult_ThresholdFluorescenceValueSet(object sender,
            ThresholdFluorescenceValueChangedEventArgs e)
        {
            if (ThresholdFluorescenceValueSet != null)
            {
                // The value itself is not forwarded, only the plate index from the result's args,
                // so subscribers read the new value themselves.
                ThresholdFluorescenceValueSet(this, new ThresholdFluorescenceValueSetEventArgs(e.PlateIndex));
            }
        }

        // To update Dye based Targets
        void TargetsChangedUpdateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The rebuild runs on the thread that started the worker, where the collection and the
            // collection's observers are used.
            ReinitializeThresholdFluorescenceData();
        }

        private void OnFilterChanged(object sender, Model.Analysis.FilterChangedEventArgs e)
        {
            if (m_thresholdFluorescenceDataCollection == null)
            {
                return;
            }

            // Only dye filter changes matter, and e.Filter is then read as the target name.
            // Nothing happens while IgnoreFilters is set.
            if (e.FilterType == FilterType.Dye)
            {
                if (!IgnoreFilters)
                {
                    // The flag is held from here until the visibility loop ends, so
                    // ChangeSelection calls caused by these updates do not toggle the filter back.
                    m_isOnFilterChanged = true;

                    // Forces a value refresh for the filtered target only, then recomputes
                    // visibility for that target's entries.
                    UpdateThresholdFluorescenceData(true, e.Filter, true);

                    IEnumerable<ThresholdFluorescenceControlData> thresholdDataList = m_thresholdFluorescenceDataCollection.Select(p => p).Where(p => p != null && p.Target == e.Filter);
                    foreach (ThresholdFluorescenceControlData data in thresholdDataList)
                    {
                        SetThresholdVisibility(data);
                    }
                    m_isOnFilterChanged = false;
                }
            }

        }

        /// <summary>
        /// Static, so a single flag is shared by every instance rather than held per plate.
        /// </summary>
        private static bool m_isOnFilterChanged = false;


        /// <summary>
        /// Responds PropertyChanged event from ThresholdFluorescenceDataCollection
        /// item changes
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">property change event args</param>
        void ThresholdFluorescenceData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ThresholdFluorescenceControlData data = sender as ThresholdFluorescenceControlData;

            if ((data == null) || (m_thresholdAnalysisResult == null))
            {
                return;
            }

            // A new ThresholdValue reaches the result only when the result reports it as different
            // and the entry is unlocked. Once written, SettingsChanged is raised and the undo flag
            // is marked.
            if (e.PropertyName == "ThresholdValue")
            {
                // check if current value is different before update
                if (m_thresholdAnalysisResult.IsThresholdFluorescenceValueChange(m_multiPlateRunModel[m_plateIndex],
                    data.RType, data.Target, data.ThresholdValue) && !data.IsLocked)
                {
                    m_thresholdAnalysisResult.SetThresholdFluorescenceValue(m_multiPlateRunModel[m_plateIndex],
                        data.RType, data.Target, data.ThresholdValue);

                    // raise one event to inform active view
                    OnSettingsChanged(data);

                    UpdateUndoRedoIsChangeFlag();
                }
            }
            else if (e.PropertyName == "IsLocked")
            {
                // A lock change is always sent to the result and reported. Changes to other
                // properties, such as IsSelected or Enabled, are ignored here.
                m_thresholdAnalysisResult.LockThresholdFluorescenceValue(m_multiPlateRunModel[m_plateIndex],
                    data.RType, data.Target, data.IsLocked);

                OnSettingsChanged(data);
            }
        }

        #endregion eventhandlers
    }
}
