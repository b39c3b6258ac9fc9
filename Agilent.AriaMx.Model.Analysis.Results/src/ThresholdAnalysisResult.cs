/*
 * Derives threshold fluorescence values for each plate, analysis term and target in a set of qPCR
 * plate runs, and from them the threshold cycle (Ct) of each selected well and optical path. Work
 * is driven by events. A change in the well-level analysis results, or in any plate's threshold
 * analysis settings, recomputes the thresholds of every unfiltered plate, or clears them when
 * there is no well data. Each ThresholdFluorescenceData object's change event then recomputes the
 * cycles for its plate and target. Thresholds can be pinned in a lock table keyed by plate index,
 * term and dye name; a pinned threshold is read back from the plate's saved control data instead
 * of being derived from control-well curves. For comparative quantitation, each plate's dye
 * efficiency table is kept in step with the dyes assigned in its protocol, and OnErrorOccured
 * files threshold errors into the plate set's analysis error lists.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.ExceptionHandling;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Math.Qpcr;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Agilent.AriaMx.Model.Analysis.Results
{
    /// <summary>
    /// Holds the threshold results for one plate run set. It subscribes to the well analysis
    /// result, the plate set and each plate's settings and protocol, so Dispose must be called to
    /// release those subscriptions.
    /// </summary>
    public class ThresholdAnalysisResult : IAnalysisResult, IDisposable, IAnalysisErrorHandler
    {
        /// <summary>
        /// Source of the dR and dRn curves, indexed as [plate, well, path]. Its
        /// IgnoreThresholdUpdate flag decides whether thresholds are recalculated or first taken
        /// from saved control data.
        /// </summary>
        private WellAnalysisResult m_wellResult;
        /// <summary>
        /// The plate set whose index order defines the plate indexes used by the result sets and
        /// the lock table; Dispose sets it to null.
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        /// <summary>
        /// Lock table keyed by plate index, then analysis term, then a list of dye names. It is
        /// created on the first lock, and a listed dye has its threshold read first from the
        /// plate's control data rather than recalculated.
        /// </summary>
        private Dictionary<int, Dictionary<AnalysisTerm, List<string>>> m_lockedThresholdList;
        /// <summary>
        /// Subscribes to the plate set and the well result, and builds an empty cycle set for each
        /// threshold term. It then applies the saved locks before computing any threshold, so
        /// locked targets pick up their stored values on the first pass. The threshold fluorescence
        /// sets are not built here; ComputeThresholdFluorescenceValue creates them on demand.
        /// </summary>
        public ThresholdAnalysisResult(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel, WellAnalysisResult wellResult)
        {
            m_wellResult = wellResult;
            m_multiPlateRunScreenSetModel = multiPlateRunScreenSetModel;
            AnalysisType = AnalysisResultType.ThresholdAnalysisResult;

            // The add and remove handlers only manage the protocol-change subscription of the
            // plate passed as sender.
            m_multiPlateRunScreenSetModel.PlateAdded += new EventHandler(multiPlateRunScreenSetModel_PlateAdded);
            m_multiPlateRunScreenSetModel.PlateRemoved += new EventHandler(multiPlateRunScreenSetModel_PlateRemoved);

            // Every change in the well results reruns ComputeAnalysisResult over all unfiltered
            // plates.
            m_wellResult.AnalysisResultChanged += new EventHandler<AnalysisResultEventArgs>(WellResult_AnalysisResultChanged);

            // Starts empty. The first time a threshold is computed for a term, one
            // ThresholdFluorescenceData is added for that term together with its change handler.
            ThresholdFluorescenceResults = new Dictionary<AnalysisTerm, ThresholdFluorescenceData>();
            ThresholdCycleResults = new Dictionary<AnalysisTerm, PlateDataSet<double>>(); 

            // Cycle sets exist for each threshold term from the start, so
            // ComputeThresholdCyclesValues indexes them by term without checking; a term outside
            // ThresholdTermsCollection would throw KeyNotFoundException there.
            foreach (AnalysisTerm term in AnalysisTermSettings.ThresholdTermsCollection)
                ThresholdCycleResults.Add(term, new PlateDataSet<double>());

            // Ct values computed from the individual curves, written only when the plate's
            // criteria set UseReplicates.
            ThresholdCycleIndividualResults = new Dictionary<AnalysisTerm,PlateDataSet<double>>();
            foreach (AnalysisTerm term in AnalysisTermSettings.ThresholdTermsCollection)
                ThresholdCycleIndividualResults.Add(term, new PlateDataSet<double>());

            // Saved lock flags are applied first because IsLocked must already reflect them when
            // the next loop computes thresholds; otherwise locked targets would get freshly
            // calculated values instead of their stored ones.
            foreach (SinglePlateRunScreenSetModel plateRun in multiPlateRunScreenSetModel)
            {
                foreach (ThresholdFluorescenceControlData data in plateRun.AnalysisScreenModel.ThresholdFluorescenceDataCollection)
                {
                    // A false flag removes any existing entry, so this pass also clears locks left
                    // over for the same plate index.
                    LockThresholdFluorescenceValue(plateRun, data.RType, data.Target, data.IsLocked);
                }
            }

            foreach (SinglePlateRunScreenSetModel plateRun in multiPlateRunScreenSetModel)
            {
                // A threshold setting change on any plate recomputes all unfiltered plates, not
                // only the plate that raised it.
                plateRun.AnalysisScreenModel.AnalysisCriteria.ThresholdAnalysisSettingChanged += AnalysisCriteria_ThresholdAnalysisSettingChanged;
                foreach (ThresholdFluorescenceControlData  controlData in plateRun.AnalysisScreenModel.ThresholdFluorescenceDataCollection)
                {
                        // Computes the initial threshold for each saved control entry (term and
                        // target), with the locks applied above already in effect.
                        ComputeThresholdFluorescenceValue(plateRun, controlData.RType, controlData.Target);
                }
            }

            // Dye efficiencies are tracked only for comparative quantitation, whose relative
            // quantities use them, judged by the first plate; this assumes the set holds at least
            // one plate.
            if (m_multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.ComparativeQuantitation)
            {
                // Prunes and seeds each plate's efficiency table once, then follows later dye
                // assignment changes through the protocol event subscribed below.
                ComputeDyeEfficiency();
                foreach (SinglePlateRunScreenSetModel plateRun in multiPlateRunScreenSetModel)
                {
                    // Only dye-name changes on an optical path lead to recomputation; see
                    // PlateProtocol_ElementCollectionChanged.
                    plateRun.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged += new EventHandler<ItemEventArgs<IPlateProtocolWell>>(PlateProtocol_ElementCollectionChanged);


              }
            }
        }

        /// <summary>
        /// Threshold fluorescence per analysis term, each indexed by [plate index, target name].
        /// Entries are only created for dR, and for dRn once a plate with a reference dye is
        /// computed.
        /// </summary>
        public Dictionary<AnalysisTerm, ThresholdFluorescenceData> ThresholdFluorescenceResults
        {
            get;
            private set;
        }

        /// <summary>
        /// Ct values per term, indexed [plate, well, optical path]. NaN marks wells that are
        /// deselected, lack curve data or have no usable threshold.
        /// </summary>
        public Dictionary<AnalysisTerm, PlateDataSet<double>> ThresholdCycleResults
        {
            get;
            private set;
        }

        /// <summary>
        /// Same layout as ThresholdCycleResults, holding the Ct values computed from the individual
        /// curves.
        /// </summary>
        public Dictionary<AnalysisTerm, PlateDataSet<double>> ThresholdCycleIndividualResults
        {
            get;
            private set;
        }

        /// <summary>
        /// True after a computation run with well data and false after a run without it, so it
        /// reflects only the last ComputeAnalysisResult call.
        /// </summary>
        public bool HasData
        {
            get;
            private set;
        }

        /// <summary>
        /// Always ThresholdAnalysisResult, because it is only set in the constructor.
        /// </summary>
        public AnalysisResultType AnalysisType
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised here after a full recomputation, an applied manual threshold or a single-target
        /// recalculation. The args carry RecalculcateThreshold and, for single-target changes, the
        /// target name.
        /// </summary>
        public event EventHandler<AnalysisResultEventArgs> AnalysisResultChanged;
        /// <summary>
        /// Raised at most once per ComputeDyeEfficiency call, and only when some plate's efficiency
        /// table changed.
        /// </summary>
        public event EventHandler<EventArgs> DyeEfficienciesChanged;
        /// <summary>
        /// Raised by the public SetThresholdFluorescenceValue with the plate index, whether or not
        /// the value was actually applied.
        /// </summary>
        public event EventHandler<ThresholdFluorescenceValueChangedEventArgs> ThresholdFluorescenceValueSet;


        /// <summary>
        /// Synchronizes the dye efficiencies of each plate with its assigned dyes, leaving out the reference dye.
        /// Raises DyeEfficienciesChanged if anything changed.
        /// </summary>
        public void ComputeDyeEfficiency()
        {
            // One flag covers all plates, so listeners get a single notification however many
            // tables change.
            bool changed = false;
            foreach (SinglePlateRunScreenSetModel plateRunModel in m_multiPlateRunScreenSetModel)
            {
                AnalysisSettings settings = plateRunModel.AnalysisScreenModel;
                string refDye = plateRunModel.PlateSetupScreenModel.PlateProtocol.ReferenceDye;
                // The reference dye never keeps an efficiency entry, so an existing one is dropped
                // before the other checks.
                if (!string.IsNullOrEmpty(refDye) && settings.AnalysisCriteria.DyeEfficiencies.ContainsKey(refDye))
                {
                    settings.AnalysisCriteria.DyeEfficiencies.Remove(refDye);
                    changed = true;
                }

                var dyeNames = plateRunModel.PlateSetupScreenModel.PlateProtocol.GetUniqueAssignedDyeNames();

                // Removals are collected first because removing from the dictionary while
                // enumerating its Keys throws InvalidOperationException. Example: with assigned
                // dyes A, B and R, reference dye R, and existing entries A and X, entry X is
                // removed, B is added, A is kept and R is not added.
                List<string> lstToRemove = new List<string>();
                foreach (string strRemDyeName in settings.AnalysisCriteria.DyeEfficiencies.Keys)
                {
                    if (!dyeNames.Contains(strRemDyeName))
                        lstToRemove.Add(strRemDyeName);
                }

                foreach (string removeDyeName in lstToRemove)
                {
                    settings.AnalysisCriteria.DyeEfficiencies.Remove(removeDyeName);
                    changed = true;
                }

                // A new dye gets a DyeAmplificationEfficiency constructed from its name, while
                // entries already present keep their values.
                foreach (string dyeName in dyeNames)
                {   //if existing contains dyeName, don't add it again, otherwise add
                    if (!(settings.AnalysisCriteria.DyeEfficiencies.ContainsKey(dyeName))
                        && dyeName != refDye)
                    {
                        settings.AnalysisCriteria.DyeEfficiencies.Add(dyeName, new DyeAmplificationEfficiency(dyeName));
                        changed = true;
                    }
                }

            }

            //if there is any change, notify listeners
            if (changed) OnDyeEfficienciesChanged();
        }

        public void ResetAnalysisResultData()
        {

        }

        /// <summary>
        /// With well data, recomputes the threshold fluorescence of each display target and
        /// threshold term on every unfiltered plate; without well data, it sets those thresholds to
        /// NaN. AnalysisResultChanged is raised in both cases, and recalculateThreshold is only
        /// passed through in the event args.
        /// </summary>
        private void ComputeAnalysisResult(bool recalculateThreshold)
        {
            WellAnalysisResult wellResult = m_wellResult;
            // Cycle values are not computed in this method; they follow from the data objects'
            // change events, which are routed to ComputeThresholdCyclesValues.
            if (wellResult.HasData)
            {
                for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                {
                    // Filtered plates are skipped and keep whatever thresholds and cycles they
                    // already hold.
                    if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex)) continue;
                    string[] targets = m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.GetDisplayTargets();
                    for (int targetIndex = 0; targetIndex < targets.Count(); targetIndex++)
                    {
                        foreach (AnalysisTerm term in AnalysisTermSettings.ThresholdTermsCollection)
                        {
                            // Terms with no computable threshold (anything other than dR, or dRn
                            // without a reference dye) are set to NaN inside this call.
                            ComputeThresholdFluorescenceValue(m_multiPlateRunScreenSetModel[plateIndex], term, targets[targetIndex]);
                        }
                    }
                }
                HasData = true;
                // The event is raised even when no plate was processed, for example when every
                // plate is filtered.
                AnalysisResultEventArgs eventArgs = new ThresholdAnalysisResultEventArgs(AnalysisResultType.ThresholdAnalysisResult){RecalculcateThreshold = recalculateThreshold};
                OnAnalysisResultChanged(eventArgs);
            }
            else
            {
                // Each threshold is set to NaN here. If the data object then raises its change
                // event, ComputeThresholdCyclesValues receives NaN and clears the matching wells.
                for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
                {
                    if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex)) continue;
                    string[] targets = m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.GetDisplayTargets();
                    for (int targetIndex = 0; targetIndex < targets.Count(); targetIndex++)
                    {
                        foreach (AnalysisTerm term in AnalysisTermSettings.ThresholdTermsCollection)
                        {
                            ResetThresholdFluoresceData(m_multiPlateRunScreenSetModel[plateIndex], term, targets[targetIndex]);
                        }
                    }
                }
                HasData = false;
                AnalysisResultEventArgs eventArgs = new ThresholdAnalysisResultEventArgs(AnalysisResultType.ThresholdAnalysisResult) { RecalculcateThreshold = recalculateThreshold };
                OnAnalysisResultChanged(eventArgs);
            }
        }

        /// <summary>
        /// Sets one target's threshold to NaN. It ignores plates that are not in the set and terms
        /// whose data object was never created.
        /// </summary>
        private void ResetThresholdFluoresceData(SinglePlateRunScreenSetModel plateRunScreenSetModel, AnalysisTerm rType, string target)
        {
            int plateIndex = GetPlateIndex(plateRunScreenSetModel);
            if (plateIndex < 0) return;
            if (ThresholdFluorescenceResults.ContainsKey(rType))
                ThresholdFluorescenceResults[rType][plateIndex, target] = double.NaN;
        }

        /// <summary>
        /// Public entry point that always asks listeners to recalculate thresholds.
        /// </summary>
        public void ComputeAnalysisResult()
        {
            ComputeAnalysisResult(true);
        }

        /// <summary>
        /// Applies a user-entered threshold without locking it, then notifies
        /// ThresholdFluorescenceValueSet listeners with the plate's index.
        /// </summary>
        public void SetThresholdFluorescenceValue(SinglePlateRunScreenSetModel singlePlateRun, AnalysisTerm rType, string dyeName, double thresholdFluorescence)
        {
            SetThresholdFluorescenceValue(singlePlateRun, rType, dyeName, thresholdFluorescence, false);
            if (ThresholdFluorescenceValueSet != null)
                ThresholdFluorescenceValueSet(this, new ThresholdFluorescenceValueChangedEventArgs(GetPlateIndex(singlePlateRun)));
        }

        /// <summary>
        /// Stores a threshold only if it differs from the current one and
        /// ThresholdFluorescenceControlData.AllowThresholdChange accepts the pair. When
        /// addToLockedList is set, the dye is also entered in the lock table, so later
        /// recomputations first read the plate's control data value.
        /// </summary>
        private void SetThresholdFluorescenceValue(SinglePlateRunScreenSetModel singlePlateRun, AnalysisTerm rType, string dyeName, double thresholdFluorescence, bool addToLockedList)
        {
            // Does nothing for a term whose data object has not been created yet.
            if (ThresholdFluorescenceResults.ContainsKey(rType))
            {
                int plateIndex = GetPlateIndex(singlePlateRun);

                // NaN never equals anything, so a NaN current value always passes the first test
                // and the decision is left to AllowThresholdChange.
                if (ThresholdFluorescenceResults[rType][plateIndex, dyeName] != thresholdFluorescence
                    && ThresholdFluorescenceControlData.AllowThresholdChange(ThresholdFluorescenceResults[rType][plateIndex, dyeName], thresholdFluorescence))
                {
                    if (addToLockedList)
                    {
                        // Builds the plate and term levels of the lock table on demand, and adds
                        // the dye only once.
                        if (m_lockedThresholdList == null) 
                            m_lockedThresholdList = new Dictionary<int, Dictionary<AnalysisTerm, List<string>>>();
                        if (!m_lockedThresholdList.ContainsKey(plateIndex))
                            m_lockedThresholdList.Add(plateIndex, new Dictionary<AnalysisTerm, List<string>>());
                        if (m_lockedThresholdList.ContainsKey(plateIndex) && !m_lockedThresholdList[plateIndex].ContainsKey(rType))
                            m_lockedThresholdList[plateIndex].Add(rType, new List<string>());
                        if (m_lockedThresholdList.ContainsKey(plateIndex) && !m_lockedThresholdList[plateIndex][rType].Contains(dyeName))
                            m_lockedThresholdList[plateIndex][rType].Add(dyeName);
                    }

                    // The value is stored before the event is raised, so listeners read the new
                    // value.
                    ThresholdFluorescenceResults[rType][plateIndex, dyeName] = thresholdFluorescence;

                    // Target carries the changed dye name along with the recalculation request.
                    AnalysisResultEventArgs eventArgs = new ThresholdAnalysisResultEventArgs(AnalysisResultType.ThresholdAnalysisResult) { RecalculcateThreshold = true, Target = dyeName };
                    OnAnalysisResultChanged(eventArgs);
                }
            }
        }

        /// <summary>
        /// Adds the dye to the plate's lock table or removes it. It never changes the stored
        /// threshold or the control data's IsLocked flag.
        /// </summary>
        public void LockThresholdFluorescenceValue(SinglePlateRunScreenSetModel singlePlateRun, AnalysisTerm rType, string dyeName, bool addToLockedList)
        {
            int plateIndex = GetPlateIndex(singlePlateRun);
            if (addToLockedList)
            {
                if (m_lockedThresholdList == null)
                    m_lockedThresholdList = new Dictionary<int, Dictionary<AnalysisTerm, List<string>>>();
                if (!m_lockedThresholdList.ContainsKey(plateIndex))
                    m_lockedThresholdList.Add(plateIndex, new Dictionary<AnalysisTerm, List<string>>());
                if (m_lockedThresholdList.ContainsKey(plateIndex) && !m_lockedThresholdList[plateIndex].ContainsKey(rType))
                    m_lockedThresholdList[plateIndex].Add(rType, new List<string>());
                if (m_lockedThresholdList.ContainsKey(plateIndex) && !m_lockedThresholdList[plateIndex][rType].Contains(dyeName))
                    m_lockedThresholdList[plateIndex][rType].Add(dyeName);
            }
            else
            {
                // Removal leaves the plate and term entries in place, possibly empty; IsLocked
                // treats an empty list as unlocked.
                if (m_lockedThresholdList != null && m_lockedThresholdList.ContainsKey(plateIndex) &&
                     m_lockedThresholdList[plateIndex].ContainsKey(rType) && m_lockedThresholdList[plateIndex][rType].Contains(dyeName))
                {
                    m_lockedThresholdList[plateIndex][rType].Remove(dyeName);
                }
            }
        }

        /// <summary>
        /// Reports whether a candidate threshold differs from the stored one at three-decimal
        /// precision. Example: a stored 0.12341 and a candidate 0.12339 both round to 0.123, so the
        /// result is false; a stored NaN and a candidate 0.5 give true.
        /// </summary>
        public bool IsThresholdFluorescenceValueChange(SinglePlateRunScreenSetModel singlePlateRun, AnalysisTerm rType, string dyeName, double thresholdFluorescence)
        {
            // Returns false when no data object exists for the term.
            if (ThresholdCycleResults != null && ThresholdFluorescenceResults.ContainsKey(rType))
            {                
                int plateIndex = GetPlateIndex(singlePlateRun);
                
                if (ThresholdFluorescenceResults[rType][plateIndex, dyeName] != thresholdFluorescence)
                {
                    // Needed because NaN != NaN is true; without it two NaN values would count as
                    // a change.
                    if (!(double.IsNaN(ThresholdFluorescenceResults[rType][plateIndex, dyeName])) || !(double.IsNaN(thresholdFluorescence)))
                    {
                        if ((System.Math.Round(ThresholdFluorescenceResults[rType][plateIndex, dyeName],3) != System.Math.Round(thresholdFluorescence,3)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Drops any lock on the dye and recomputes its threshold. The result comes from the
        /// control-well curves unless the well result has IgnoreThresholdUpdate set, in which case
        /// the saved control value is tried first. It then raises AnalysisResultChanged for the
        /// target and returns the new value.
        /// </summary>
        public double RecalculateThresholdFluorescence(SinglePlateRunScreenSetModel singlePlateRun, AnalysisTerm rType, string dyeName)
        {
            int plateIndex = GetPlateIndex(singlePlateRun);
            // The lock is removed first; otherwise ComputeThresholdFluorescenceValue would just
            // return the saved control value again.
            if(IsLocked(plateIndex, rType, dyeName))
            {
                m_lockedThresholdList[plateIndex][rType].Remove(dyeName);
            }
            double fluorescence = ComputeThresholdFluorescenceValue(singlePlateRun, rType, dyeName);

            AnalysisResultEventArgs eventArgs = new ThresholdAnalysisResultEventArgs(AnalysisResultType.ThresholdAnalysisResult) { RecalculcateThreshold = true, Target = dyeName };
            OnAnalysisResultChanged(eventArgs);
            return fluorescence;
        }

        //remove all locked value for a plate
        public void ClearLockedThresholdList(int plateIndex)
        {
            // Acts only when the plate has an entry in the lock table. It then empties every term
            // for that plate and clears IsLocked on each of the plate's control entries.
            if (m_lockedThresholdList != null && m_lockedThresholdList.ContainsKey(plateIndex))
            {
                m_lockedThresholdList[plateIndex].Clear();
                foreach (ThresholdFluorescenceControlData data in m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.ThresholdFluorescenceDataCollection)
                {
                    data.IsLocked = false;
                }
            }
        }

        /// <summary>
        /// True only when every level of the lock table exists and the dye is listed under this
        /// plate and term.
        /// </summary>
        private bool IsLocked(int plateIndex, AnalysisTerm rType, string dyeName)
        {
            return (m_lockedThresholdList != null && m_lockedThresholdList.ContainsKey(plateIndex)
                 && m_lockedThresholdList[plateIndex] != null && m_lockedThresholdList[plateIndex].ContainsKey(rType)
                 && m_lockedThresholdList[plateIndex][rType] != null && m_lockedThresholdList[plateIndex][rType].Contains(dyeName));
        }

        /// <summary>
        /// Returns the ThresholdValue of the first control entry on the plate that matches the term
        /// and target. It returns NaN when nothing matches, when the plate index is past the end,
        /// or after Dispose has cleared the plate set.
        /// </summary>
        private double GetLockedThresholdFluorescenceValue(int plateIndex, AnalysisTerm rType, string dyeName)
        {
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > plateIndex)
            {
                var controlDataSet = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.ThresholdFluorescenceDataCollection.
                                         Where(item => item.RType == rType && item.Target == dyeName);
                if (controlDataSet != null && controlDataSet.Count() > 0)
                    return controlDataSet.First().ThresholdValue;
            }
            return double.NaN;
        }

        /// <summary>
        /// Virtual, so a subclass can override how notifications are raised.
        /// </summary>
        protected virtual void OnAnalysisResultChanged( AnalysisResultEventArgs e)
        {
            if (AnalysisResultChanged != null)
                AnalysisResultChanged(this, e);
        }

        private void OnDyeEfficienciesChanged()
        {
            if (DyeEfficienciesChanged != null)
                DyeEfficienciesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fills the cycle sets for one term, plate and target from a threshold value. Each
        /// selected well whose path carries the dye gets a Ct, deselected wells get NaN on all
        /// paths, and a NaN threshold clears the matching wells instead.
        /// </summary>
        private void ComputeThresholdCyclesValues(AnalysisTerm rType, int plateIndex, string dyeName, double thresholdFluorescence)
        {
            try
            {
                // Logging is bracketed by try/finally, so StopLogging runs even if a Ct
                // calculation throws.
                ErrorManager.StartLogging(this);
                SinglePlateRunScreenSetModel runModel = m_multiPlateRunScreenSetModel[plateIndex];
                PlateSetupScreenModel setup = runModel.PlateSetupScreenModel;
                AnalysisSettings settings = runModel.AnalysisScreenModel;
                // A NaN threshold or a missing well result takes the clearing branch further down.
                if (m_wellResult != null && !double.IsNaN(thresholdFluorescence))
                {



                    for (int opticalPathIndex = 0; opticalPathIndex < setup.PlateProtocol.OpticalPathCount; opticalPathIndex++)
                    {
                        for (int wellIndex = 0; wellIndex < setup.PlateProtocol.WellCount; wellIndex++)
                        {
                            // Deselected wells go to the else branch below, which clears them.
                            if (setup.ShallowPlateSelection[wellIndex])
                            {
                                if (setup.PlateProtocol[wellIndex][opticalPathIndex].AssignedDyeName == dyeName)
                                {
                                    // Tags any error raised by the following calculation with this
                                    // plate, well and path.
                                    ErrorManager.SetErrorParameters(ErrorType.THRESHOLD_CYCLE,
                                                                    new WellPathErrorParam(plateIndex, wellIndex,
                                                                                           opticalPathIndex));
                                    // dR is computed with or without a reference dye, dRn needs
                                    // one, and any other term just stores NaN.
                                    if (rType == AnalysisTerm.dR)
                                    {
                                        double threshold = double.NaN;
                                        if (m_wellResult.DRValues[plateIndex, wellIndex, opticalPathIndex] != null &&
                                            m_wellResult.DRValues[plateIndex, wellIndex, opticalPathIndex].Data != null &&
                                            m_wellResult.DRValues[plateIndex, wellIndex, opticalPathIndex].Data.ElementCount > 0)
                                        {
                                            // The merged curve uses GetEndCycle, which can take
                                            // the smallest end cycle across the replicate group
                                            // and is capped by the curve length.
                                            int endCycle = GetEndCycle(plateIndex, wellIndex, opticalPathIndex,
                                                                       m_wellResult.DRValues[plateIndex, wellIndex,
                                                                                             opticalPathIndex].Data.
                                                                           ElementCount);
                                            threshold =
                                                ThresholdCycleCalculator.ComputeCt(thresholdFluorescence,
                                                                                   m_wellResult.DRValues[plateIndex,
                                                                                                         wellIndex,
                                                                                                         opticalPathIndex]
                                                                                       .Data, endCycle);
                                        }
                                        // NaN is stored when the curve is missing or empty.
                                        ThresholdCycleResults[rType][plateIndex, wellIndex, opticalPathIndex] =
                                            threshold;
                                        // Individual curves are only used when replicates are on.
                                        if (settings.AnalysisCriteria.UseReplicates)
                                        {
                                            if (m_wellResult.DRIndividualValues[plateIndex, wellIndex, opticalPathIndex]
                                                != null &&
                                                m_wellResult.DRIndividualValues[plateIndex, wellIndex, opticalPathIndex]
                                                    .Data != null &&
                                                m_wellResult.DRIndividualValues[plateIndex, wellIndex,
                                                                                opticalPathIndex].Data.ElementCount > 0)
                                            {
                                                // Unlike the merged value above, this uses only the
                                                // well's own baseline end cycle, with no replicate
                                                // minimum and no length cap.
                                                int endCycle =
                                                    settings.AnalysisCriteria.BaselineCorrectionData[wellIndex][
                                                        opticalPathIndex].EndCycle;
                                                threshold =
                                                    ThresholdCycleCalculator.ComputeCt(thresholdFluorescence,
                                                                                       m_wellResult.
                                                                                           DRIndividualValues[
                                                                                           plateIndex, wellIndex,
                                                                                           opticalPathIndex].Data,
                                                                                       endCycle);
                                            }
                                            // At this point threshold still holds the merged Ct,
                                            // so a well with no individual curve gets the merged
                                            // value in the individual set.
                                            ThresholdCycleIndividualResults[rType][plateIndex, wellIndex,
                                                                                   opticalPathIndex] =
                                                threshold;
                                        }
                                    }
                                    else if (rType == AnalysisTerm.dRn && setup.PlateProtocol.ReferenceDyeIndex != -1)
                                    {
                                        // Mirrors the dR branch but reads the dRn curves;
                                        // thresholdCycle likewise carries over the merged value
                                        // when the individual curve is missing.
                                        double thresholdCycle = double.NaN;
                                        if (m_wellResult.DRnValues[plateIndex, wellIndex, opticalPathIndex] != null &&
                                            m_wellResult.DRnValues[plateIndex, wellIndex, opticalPathIndex].Data !=
                                            null &&
                                            m_wellResult.DRnValues[plateIndex, wellIndex, opticalPathIndex].Data.
                                                ElementCount > 0)
                                        {
                                            int endCycle = GetEndCycle(plateIndex, wellIndex, opticalPathIndex,
                                                                       m_wellResult.DRnValues[plateIndex, wellIndex,
                                                                                              opticalPathIndex].Data.
                                                                           ElementCount);
                                            thresholdCycle =
                                                ThresholdCycleCalculator.ComputeCt(thresholdFluorescence,
                                                                                   m_wellResult.DRnValues[plateIndex,
                                                                                                          wellIndex,
                                                                                                          opticalPathIndex
                                                                                       ].Data, endCycle);
                                        }
                                        ThresholdCycleResults[rType][plateIndex, wellIndex, opticalPathIndex] =
                                            thresholdCycle;
                                        if (settings.AnalysisCriteria.UseReplicates)
                                        {
                                            if (m_wellResult.DRnIndividualValues[plateIndex, wellIndex, opticalPathIndex]
                                                != null &&
                                                m_wellResult.DRnIndividualValues[plateIndex, wellIndex, opticalPathIndex
                                                    ].Data != null &&
                                                m_wellResult.DRnIndividualValues[plateIndex, wellIndex,
                                                                                 opticalPathIndex].Data.ElementCount >
                                                0)
                                            {
                                                int endCycle =
                                                    settings.AnalysisCriteria.BaselineCorrectionData[wellIndex][
                                                        opticalPathIndex].EndCycle;
                                                thresholdCycle =
                                                    ThresholdCycleCalculator.ComputeCt(thresholdFluorescence,
                                                                                       m_wellResult.
                                                                                           DRnIndividualValues[
                                                                                           plateIndex, wellIndex,
                                                                                           opticalPathIndex].Data,
                                                                                       endCycle);
                                            }
                                            ThresholdCycleIndividualResults[rType][plateIndex, wellIndex,
                                                                                   opticalPathIndex] =
                                                thresholdCycle;
                                        }
                                    }
                                    else
                                    {
                                        // This term has no Ct here: it is either not dR, or dRn on
                                        // a protocol with no reference dye.
                                        ThresholdCycleResults[rType][plateIndex, wellIndex, opticalPathIndex] =
                                            double.NaN;
                                        if (settings.AnalysisCriteria.UseReplicates)
                                        {
                                            ThresholdCycleIndividualResults[rType][plateIndex, wellIndex,
                                                                                   opticalPathIndex] =
                                                double.NaN;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A deselected well loses its Ct on every path for this term, not
                                // only on the paths that carry dyeName.
                                ThresholdCycleResults[rType][plateIndex, wellIndex, opticalPathIndex] = double.NaN;
                                if (settings.AnalysisCriteria.UseReplicates)
                                {
                                    ThresholdCycleIndividualResults[rType][plateIndex, wellIndex, opticalPathIndex] =
                                        double.NaN;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only selected wells whose path carries the dye are cleared; in this branch,
                    // deselected wells keep their previous values.
                    for (int wellIndex = 0; wellIndex < setup.PlateProtocol.WellCount; wellIndex++)
                    {
                        for (int opticalPathIndex = 0; opticalPathIndex < setup.PlateProtocol.OpticalPathCount;
                             opticalPathIndex++)
                        {
                            if (setup.ShallowPlateSelection[wellIndex] && setup.PlateProtocol[wellIndex][
                                opticalPathIndex].AssignedDyeName == dyeName)
                            {
                                ThresholdCycleResults[rType][plateIndex, wellIndex, opticalPathIndex] = double.NaN;
                                if (settings.AnalysisCriteria.UseReplicates)
                                {
                                    ThresholdCycleIndividualResults[rType][plateIndex, wellIndex, opticalPathIndex] =
                                        double.NaN;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                ErrorManager.StopLogging(this);
            }
        }

        /// <summary>
        /// Picks the last cycle the Ct search may use for one well and path. Example with
        /// replicates: group end cycles of 35, 30 and 32 give 30, which stays 30 on a 40-cycle
        /// curve, while an end cycle of 45 on that curve would become 39.
        /// </summary>
        private int GetEndCycle(int plateIndex, int wellIndex, int opticalPathIndex, int cycleCount)
        {
            AnalysisSettings settings = m_multiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel;
            int endCycle = -1;
            // Without replicates, or for a well outside any replicate group (index -1), the well's
            // own baseline end cycle is used.
            if (settings.AnalysisCriteria.UseReplicates)
            {
                int replicateIndex = m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol[wellIndex].ReplicateIndex;
                if(replicateIndex == -1)
                {
                    endCycle = settings.AnalysisCriteria.BaselineCorrectionData[wellIndex][opticalPathIndex].EndCycle;
                }
                else
                {
                    // The smallest end cycle across the group's wells on this path wins. The value
                    // -1 only marks "not set yet" and is returned unchanged if the group is empty.
                    ReplicateInfo replicateInfo = m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.PlateProtocol.GetReplicateInfo();
                    IntegerVector vecWells = replicateInfo[replicateIndex];
                    foreach (int index in vecWells)
                    {
                        endCycle = endCycle == -1 ? settings.AnalysisCriteria.BaselineCorrectionData[index][opticalPathIndex].EndCycle :
                            System.Math.Min(endCycle, settings.AnalysisCriteria.BaselineCorrectionData[index][opticalPathIndex].EndCycle);
                    }
                }
            }
            else
            {
                endCycle = settings.AnalysisCriteria.BaselineCorrectionData[wellIndex][opticalPathIndex].EndCycle;
            }
            // An end cycle equal to cycleCount is not capped; only larger values are pulled down
            // to cycleCount - 1.
            if(endCycle > cycleCount)
            {
                endCycle = cycleCount - 1;
            }
            return endCycle;
        }

        //Based on threshold type, selects dyeName(match with target in load control table) single wells with any path.
        //It returns threshold fluorescence of selected DyeName 
        private double ComputeThresholdFluorescenceValue(SinglePlateRunScreenSetModel singlePlateRun, AnalysisTerm rType, string dyeName)
        {
            // Returns NaN for a plate that is not in this set, without touching the stored
            // results.
            int plateIndex = GetPlateIndex(singlePlateRun);
            if (plateIndex < 0) return double.NaN;

            WellAnalysisResult wellResult = m_wellResult;
            AnalysisSettings settings = singlePlateRun.AnalysisScreenModel;
            PlateSetupScreenModel setup = singlePlateRun.PlateSetupScreenModel;
            int referenceDyeIndex = setup.PlateProtocol.ReferenceDyeIndex;

            // Only dR and dRn thresholds are computed, and dRn only when the protocol
            // has a reference dye (index not -1); every other case stores NaN for this target.
            if (rType == AnalysisTerm.dR || (rType == AnalysisTerm.dRn && referenceDyeIndex != -1))
            {
                // The first computation for a term creates its data object and hooks its change
                // event to the cycle recomputation.
                if (!ThresholdFluorescenceResults.ContainsKey(rType))
                {
                    ThresholdFluorescenceData data = new ThresholdFluorescenceData(rType);
                    data.ThresholdFluorescenceChanged += new EventHandler<ThresholdFluorescenceEventArgs>(OnThresholdFluorescenceChanged);
                    ThresholdFluorescenceResults.Add(rType, data);
                }
                // The background window start and end cycles and the sigma multiplier, all passed
                // to ThresholdFluorescenceCalculator.
                int startOffset = settings.AnalysisCriteria.BackgroundThresholdStartCycle;
                int endOffset = settings.AnalysisCriteria.BackgroundThresholdEndCycle;
                double multiplier = settings.AnalysisCriteria.SigmaMultiplier;
                // Control wells for this target come from AnalysisResultsHelper, and their count
                // fixes the array size. A slot stays null when its well is deselected, no path
                // carries the dye, or the curve is missing.
                List<int> controlWells = AnalysisResultsHelper.GetControlWellsForPath(m_multiPlateRunScreenSetModel,
                                                                                      plateIndex, dyeName, rType);
                int controlWellsCount = controlWells.Count;
                IDoubleVector[] inputFluorescence = new DataDoubleVector[controlWellsCount];
                for (int i = 0; i < controlWellsCount; i++)
                {
                    for (int j = 0; j < setup.PlateProtocol.OpticalPathCount; j++)
                    {
                        // On a selected control well, the first path carrying the dye supplies the
                        // curve, and the break stops at that path.
                        if (setup.PlateProtocol[controlWells[i]][j].AssignedDyeName == dyeName && (setup.ShallowPlateSelection[controlWells[i]]))
                        {
                            if (rType == AnalysisTerm.dR)
                            {
                                // With replicates, the individual curves are used instead of the
                                // merged ones.
                                if (settings.AnalysisCriteria.UseReplicates)
                                {
                                    if (wellResult.DRIndividualValues[plateIndex, controlWells[i], j] != null)
                                        inputFluorescence[i] =
                                            wellResult.DRIndividualValues[plateIndex, controlWells[i], j].Data;
                                }
                                else
                                {
                                    if (wellResult.DRValues[plateIndex, controlWells[i], j] != null)
                                        inputFluorescence[i] =
                                            wellResult.DRValues[plateIndex, controlWells[i], j].Data;
                                }
                            }
                            else if (rType == AnalysisTerm.dRn)
                            {
                                if (settings.AnalysisCriteria.UseReplicates)
                                {
                                    if (wellResult.DRnIndividualValues[plateIndex, controlWells[i], j] != null)
                                        inputFluorescence[i] =
                                            wellResult.DRnIndividualValues[plateIndex, controlWells[i], j].Data;
                                }
                                else
                                {
                                    if (wellResult.DRnValues[plateIndex, controlWells[i], j] != null)
                                        inputFluorescence[i] =
                                            wellResult.DRnValues[plateIndex, controlWells[i], j].Data;
                                }
                            }
                            break;
                        }
                    }
                }

                // NaN is kept when there are no control wells and no usable stored value.
                double fluorescence = double.NaN;
                try
                {
                    ErrorManager.StartLogging(this);
                    ErrorManager.SetErrorParameters(ErrorType.THRESHOLD_CALCULATION,
                                                    new ThersholdFluroscenceErrorParam(plateIndex, rType, dyeName));
                    // A locked target, or any target while the well result asks to ignore
                    // threshold updates, takes the saved control value. It is recalculated only
                    // when that value is NaN.
                    if(IsLocked(plateIndex, rType, dyeName) || m_wellResult.IgnoreThresholdUpdate)
                    {
                        fluorescence = GetLockedThresholdFluorescenceValue(plateIndex, rType, dyeName);
                        // A length above zero means control wells were found, not that any of
                        // their slots were filled in.
                        if(double.IsNaN(fluorescence) && inputFluorescence.Length > 0)
                            fluorescence = ThresholdFluorescenceCalculator.CalculateThresholdFluorescence(inputFluorescence, startOffset,
                                                                                                   endOffset, multiplier);
                    }
                    else if(inputFluorescence.Length > 0)
                    {
                        fluorescence = ThresholdFluorescenceCalculator.CalculateThresholdFluorescence(inputFluorescence, startOffset,
                                                                                                   endOffset,
                                                                                                   multiplier);
                    }
                }
                finally
                {
                    ErrorManager.StopLogging(this);
                }
                // Stored even when NaN, so a calculation that yields nothing clears the previous
                // threshold.
                ThresholdFluorescenceResults[rType][plateIndex, dyeName] = fluorescence;
                return fluorescence;
            }
            else
            {
                // For an unsupported term, clears the stored value if the term's data object
                // exists and returns NaN.
                if (ThresholdFluorescenceResults.ContainsKey(rType))
                    ThresholdFluorescenceResults[rType][plateIndex, dyeName] = double.NaN;
                return double.NaN;
            }
        }

        private double AdjustThresholdFluorescences(SinglePlateRunScreenSetModel singlePlateRun, AnalysisTerm rType, string dyeName)
        {
            int plateIndex = GetPlateIndex(singlePlateRun);
            List<int> controlWells = AnalysisResultsHelper.GetControlWellsForPath(m_multiPlateRunScreenSetModel,
                                                                                  plateIndex, dyeName, rType);
            int controlWellsCount = controlWells.Count;
            IDoubleVector[] inputFluorescence = new DataDoubleVector[controlWellsCount];
            PlateSetupScreenModel setup = singlePlateRun.PlateSetupScreenModel;
            AnalysisSettings settings = singlePlateRun.AnalysisScreenModel;
            string strAlleleADyeName =
                singlePlateRun.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.
                    AlleleADye;
            string strAlleleBDyeName =
                singlePlateRun.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.
                    AlleleBDye;
            bool isAlleleA = false;
            int iLoopIndex = 0;
            if (dyeName == strAlleleADyeName)
                isAlleleA = true;

            //if dyename is alleleA get values from wells which are have dye as alleleB 
            // else if dye name is allleleB  get aminplitude values from wells which have dye as alleleA
            double aminplitude = double.NaN;
            List<double> thresholdList = new List<double>();
            for (int i = 0; i < controlWellsCount; i++)
            {
                if (setup.ShallowPlateSelection[controlWells[i]])
                {
                    if (isAlleleA && setup.PlateProtocol[controlWells[i]].WellType != QpcrWellType.ALLELE_B_POSITIVE_CONTROL)
                        continue;
                    else if (!isAlleleA && setup.PlateProtocol[controlWells[i]].WellType != QpcrWellType.ALLELE_A_POSITIVE_CONTROL)
                        continue;
                    for (int j = 0; j < setup.PlateProtocol[i].OpticalPathList.ElementCount; j++)
                    {
                        if (setup.PlateProtocol[controlWells[i]][j].AssignedDyeName != dyeName) continue; //to find allelA wells with target allele B 
                        if (rType == AnalysisTerm.dR)
                        {
                            if (settings.AnalysisCriteria.UseReplicates)
                            {
                                if (m_wellResult.DRIndividualValues[plateIndex, controlWells[i], j] == null)
                                    continue;
                                inputFluorescence[iLoopIndex] =
                                    m_wellResult.DRIndividualValues[plateIndex, controlWells[i], j].Data;
                                iLoopIndex++;
                                break;
                            }
                            else
                            {
                                if (m_wellResult.DRValues[plateIndex, controlWells[i], j] == null)
                                    continue;
                                inputFluorescence[iLoopIndex] =
                                    m_wellResult.DRValues[plateIndex, controlWells[i], j].Data;
                                iLoopIndex++;
                                break;
                            }
                        }
                        else if (rType == AnalysisTerm.dRn)
                        {
                            if (settings.AnalysisCriteria.UseReplicates)
                            {
                                if (m_wellResult.DRnIndividualValues[plateIndex, controlWells[i], j] == null)
                                    continue;
                                inputFluorescence[iLoopIndex] =
                                    m_wellResult.DRnIndividualValues[plateIndex, controlWells[i], j].Data;
                                iLoopIndex++;
                                break;
                            }
                            if (m_wellResult.DRnValues[plateIndex, controlWells[i], j] != null)
                            {
                                inputFluorescence[iLoopIndex] = m_wellResult.DRnValues[plateIndex, controlWells[i], j].Data;
                                iLoopIndex++;
                                break;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < inputFluorescence.Length; i++)
            {
                if (inputFluorescence[i] != null && inputFluorescence[i].Data != null)
                {
                    double maxValue = inputFluorescence[i].Data.Max();
                    if (maxValue > aminplitude || double.IsNaN(aminplitude))
                        aminplitude = maxValue;
                }
            }
            if (!double.IsNaN(aminplitude))
            {
                if (aminplitude != 0.0d)
                    return aminplitude + aminplitude*0.01;
                return 0.01;
            }
            return double.NaN;
        }

        /// <summary>
        /// Linear search by reference. It returns -1 when the plate is not in the set, or after
        /// Dispose has cleared the plate set.
        /// </summary>
        private int GetPlateIndex(SinglePlateRunScreenSetModel singlePlate)
        {
            int plateIndex = -1;
            if(m_multiPlateRunScreenSetModel != null)
            {
                for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                {
                    if (m_multiPlateRunScreenSetModel[i] == singlePlate)
                    {
                        plateIndex = i;
                        break;
                    }
                }
            }
            return plateIndex;
        }

        #region IDisposable Members

        /// <summary>
        /// Runs the release logic through Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is true, unsubscribes from the well result, the plate set and each plate
        /// still in it, and detaches from the threshold data objects. It also empties and nulls the
        /// result collections and clears the AnalysisResultChanged and DyeEfficienciesChanged
        /// subscribers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_wellResult != null)
                {
                    m_wellResult.AnalysisResultChanged -= WellResult_AnalysisResultChanged;
                }

                if (m_multiPlateRunScreenSetModel != null)
                {
                    m_multiPlateRunScreenSetModel.PlateAdded -= multiPlateRunScreenSetModel_PlateAdded;
                    m_multiPlateRunScreenSetModel.PlateRemoved -= multiPlateRunScreenSetModel_PlateRemoved;
                    // Only plates currently in the set are detached here; PlateRemoved already
                    // removed the protocol handler from plates taken out earlier.
                    foreach (SinglePlateRunScreenSetModel plateRunScreensSetModel in m_multiPlateRunScreenSetModel)
                    {
                        plateRunScreensSetModel.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged -= PlateProtocol_ElementCollectionChanged;
                        plateRunScreensSetModel.AnalysisScreenModel.AnalysisCriteria.ThresholdAnalysisSettingChanged -= AnalysisCriteria_ThresholdAnalysisSettingChanged;
                    }
                    // After this, GetPlateIndex returns -1 for any plate.
                    m_multiPlateRunScreenSetModel = null;
                }

                ThresholdFluorescenceData data;
                // The handlers are detached before the dictionary is cleared, because the data
                // objects cannot be reached from here afterwards.
                foreach (AnalysisTerm rtype in AnalysisTermSettings.ThresholdTermsCollection)
                {
                    if (ThresholdFluorescenceResults.ContainsKey(rtype))
                    {
                        data = ThresholdFluorescenceResults[rtype];
                        if (data != null)
                            data.ThresholdFluorescenceChanged -= OnThresholdFluorescenceChanged;

                    }
                }
                ThresholdCycleIndividualResults.Clear();
                ThresholdCycleIndividualResults = null;

                ThresholdCycleResults.Clear();
                ThresholdCycleResults = null;        
                ThresholdFluorescenceResults.Clear();
                ThresholdFluorescenceResults = null;

                m_wellResult = null;
                AnalysisResultChanged = null;
                DyeEfficienciesChanged = null;
            }

        }
        

        #endregion

        #region IAnalysisErrorHandler Members
        /// <summary>
        /// Files threshold-calculation and threshold-cycle errors into the plate set's
        /// AnalysisErrors, creating each type's list on first use; any other error type is ignored.
        /// </summary>
        public void OnErrorOccured(object sender, AnalysisErrorEventArgs e)
        {
            var analysisError = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisErrors;
            switch (e.ErrorType)
            {
                case ErrorType.THRESHOLD_CALCULATION:
                    if (!analysisError.ContainsKey(ErrorType.THRESHOLD_CALCULATION))
                        analysisError.Add(ErrorType.THRESHOLD_CALCULATION, new ThresholdFluroscenceErrorList());

                    break;
                case ErrorType.THRESHOLD_CYCLE:
                    if (!analysisError.ContainsKey(ErrorType.THRESHOLD_CYCLE))
                        analysisError.Add(ErrorType.THRESHOLD_CYCLE, new WellPathErrorList());
                    break;
                default:
                    return;
            }

            // Both cases above guarantee that the list exists here.
            var errorList = analysisError[e.ErrorType];
            errorList.Add(e.Parameters, e.Error);
        }

        /// <summary>
        /// Setting changes always request threshold recalculation, across all unfiltered plates.
        /// </summary>
        private void AnalysisCriteria_ThresholdAnalysisSettingChanged(object sender, EventArgs e)
        {
            ComputeAnalysisResult(true);
        }

        private void multiPlateRunScreenSetModel_PlateAdded(object sender, EventArgs e)
        {
            // The sender is taken to be the added plate itself.
            SinglePlateRunScreenSetModel plate = (SinglePlateRunScreenSetModel)sender;
            plate.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged += new EventHandler<ItemEventArgs<IPlateProtocolWell>>(PlateProtocol_ElementCollectionChanged);
        }

        private void multiPlateRunScreenSetModel_PlateRemoved(object sender, EventArgs e)
        {
            SinglePlateRunScreenSetModel plate = (SinglePlateRunScreenSetModel)sender;
            plate.PlateSetupScreenModel.PlateProtocol.ElementCollectionChanged -= PlateProtocol_ElementCollectionChanged;
        }

        /// <summary>
        /// Reacts only to a well change whose cause is exactly an optical-path change carrying
        /// AssignedDyeNameChangedEventArgs. The match uses GetType, so subclasses of the path args
        /// do not count. When it matches, every plate's efficiency table is rebuilt.
        /// </summary>
        private void PlateProtocol_ElementCollectionChanged(object sender, ItemEventArgs<IPlateProtocolWell> eventArgs)
        {
            // Args that are not ItemChangedEventArgs are ignored.
            ItemChangedEventArgs<IPlateProtocolWell> args = eventArgs as ItemChangedEventArgs<IPlateProtocolWell>;
            if (args == null) return;

            if (args.CauseEventArgs.GetType().Equals(typeof(ItemChangedEventArgs<IPlateProtocolOpticalPath>)))
            {
                // The as cast yields null for any other inner cause, which ends the handler
                // without changes.
                AssignedDyeNameChangedEventArgs arg = ((ItemChangedEventArgs<IPlateProtocolOpticalPath>)args.CauseEventArgs).CauseEventArgs as AssignedDyeNameChangedEventArgs;

                if (arg != null)
                {
                    ComputeDyeEfficiency();
                }

            }
        }

        private void WellResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            // When the well result is set to ignore threshold updates, listeners are told not to
            // recalculate, and ComputeThresholdFluorescenceValue reads saved control values first.
            ComputeAnalysisResult(!m_wellResult.IgnoreThresholdUpdate);
        }

        /// <summary>
        /// Links a data object's value change to the Ct recomputation for that term, plate and
        /// target.
        /// </summary>
        private void OnThresholdFluorescenceChanged(object sender, ThresholdFluorescenceEventArgs e)
        {
            ComputeThresholdCyclesValues(e.RType, e.PlateIndex, e.TargetName, e.Value);
        }

        #endregion
    }
}
