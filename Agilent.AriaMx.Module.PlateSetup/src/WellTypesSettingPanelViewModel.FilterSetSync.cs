/*
 * Keeps the plate protocol's default optical paths and per-path dye lists in step with a list of
 * instrument optic module numbers, manages the reference dye choice, and starts a background
 * import of well names. AutoSyncUncheckedDye finds which path indexes carry a dye in any typed
 * well, queues the other paths whose module is absent from the instrument or repeats a kept path's
 * module, and then rewrites each queued path through ChangeDefaultOpticalPathData before pushing
 * the list back with UpdateDefaultOpticalPathList. The DyeSettings helpers set and clear
 * IsInInstrumentFilterSet, IsNotInInstrumentFilterSet and ShowExclamationMark, so the order in
 * which they run decides what the panel flags. Reference dye changes are grouped into one undo
 * action and update every typed well.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public partial class WellTypesSettingPanelViewModel : PlateSetupViewModelBase, IDataErrorInfo, Agilent.AriaMx.UndoRedo.INotifyAction
    {
        #region Public Methods

        /// <summary>
        /// Picks a dye in three tiers: the first OpticSet dye that is not the preferred dye of any
        /// non-null default path's filter set; otherwise, if OpticSet holds two or more dyes
        /// sharing a module number, the first configured dye on such a module, provided more than
        /// one qualifies; otherwise OpticSet[0], which needs OpticSet to be non-empty.
        /// </summary>
        private DyeInfo GetDyeInfoToReplace()
        {
            // OpticSet is scanned in order, so the earliest unmatched dye wins.
            for (int i = 0; i < m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet.Count; i++)
            {
                //No dye found with preferred whose filterset has no matching optic path
                if (!m_plateProtocolModel.DefaultOpticalPathList.Any(n => n != null && n.FilterSet.PreferredDye.Equals(m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet[i])))
                {
                    return m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet[i];
                }
            }
            // Builds (module number, count) pairs. For example, modules 1, 2, 2 give (1,1) and
            // (2,2), and only module 2 is kept as duplicated.
            var duplicateCounts = m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet
                .GroupBy(n => n.FilterSet.ModuleNumber)
                .Select(group => Tuple.Create(group.Key, group.Count())).ToList();

            // Dyes is searched rather than OpticSet, so any configured dye on a duplicated module
            // can be returned, not only the optic-set entries.
            List<Tuple<decimal, int>> duplicateFilterSet = duplicateCounts.Where(n => n.Item2 > 1).ToList();
            if (duplicateFilterSet.Count > 0)
            {
                //multiple dyes with same filterset
                var dyes = m_plateProtocolModel.AriaMxDyeConfiguration.Dyes.Where(n => n.FilterSet != null && duplicateFilterSet.Any(m => m.Item1 == n.FilterSet.ModuleNumber)).ToList();
                // A single match falls through to OpticSet[0].
                if (dyes.Count > 1)
                {
                    return dyes[0];
                }
            }
            // Fallback when no tier above returned.
            return m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet[0];
        }

        /// <summary>
        /// Each entry of instrumentDyeConfiguration is an optic module number. Paths that already
        /// carry an assigned dye in any well are never changed. The function exits without changes
        /// once every path index is in use.
        /// </summary>
        private void AutoSyncUncheckedDye(List<int> instrumentDyeConfiguration)
        {
            List<int> lstCorrectFilterIndex = new List<int>();

            #region first we will find count of unique module numbers to find all unique module numbers
            // Collects every path index that holds an assigned dye name in at least one well with
            // a WellType. Wells without a type are ignored.
            foreach (IPlateProtocolWell well in m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol)
            {
                if (well.WellType != null && well.OpticalPathList.OpticalPathCount > 0)
                {
                    for (int i = 0; i < well.OpticalPathList.OpticalPathCount; i++)
                    {
                        if (!string.IsNullOrEmpty(well.OpticalPathList[i].AssignedDyeName))
                        {
                                if (!lstCorrectFilterIndex.Contains(i))
                                {
                                    lstCorrectFilterIndex.Add(i);
                                }
                        }
                    }
                    // The check runs after each typed well, so the scan stops as soon as the union
                    // of used indexes covers all OpticalPathCount paths.
                    if (lstCorrectFilterIndex.Count == m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.OpticalPathCount)
                    {
                        return;
                    }
                }
            }
            #endregion

            // Scratch state for the three passes below. The change flag decides whether
            // UpdateDefaultOpticalPathList is called at the end.
            int prevPathIndexToChange = 0;
            bool isFilterSetNotFound = false;
            bool isCommonDefaultOpticalPathDataHasToBeChanged = false;
            int instrumentModuleNumber = -1;
            decimal opticModuleNumber = -1;

            #region we have find for which filterset in instrument config, well filter set is not present             
            // The FIFO queue of paths to rewrite. Paths enqueued earlier receive the missing
            // instrument modules first.
            Queue<int> pathIndexToChangeList = new Queue<int>();
            for (int j = 0; j < m_plateProtocolModel.DefaultOpticalPathList.Count; j++)
            {
                isFilterSetNotFound = false;
                // Only paths without an assigned dye are candidates for change; empty slots (fewer
                // than six optic modules) are skipped here and below.
                if (!lstCorrectFilterIndex.Any(m => m == j) && m_plateProtocolModel.DefaultOpticalPathList[j] != null)
                {
                    opticModuleNumber = m_plateProtocolModel.DefaultOpticalPathList[j].FilterSet.ModuleNumber;
                    // The decimal module number is compared with the int entries by value.
                    bool hasFilterSetInInstrument = instrumentDyeConfiguration.Any(m => m == opticModuleNumber);
                    if (!hasFilterSetInInstrument)
                    {
                        if (!pathIndexToChangeList.Contains(j))
                        {
                            pathIndexToChangeList.Enqueue(j);
                        }
                    }
                    else
                    {
                        // lstCorrectFilterIndex grows during this outer loop, so a path is
                        // compared both with used paths and with earlier unused paths already
                        // kept. When two unused paths share a valid module, the first is kept and
                        // the second is queued.
                        for (int k = 0; k < lstCorrectFilterIndex.Count; k++)
                        {
                            if (m_plateProtocolModel.DefaultOpticalPathList[lstCorrectFilterIndex[k]] != null && opticModuleNumber == m_plateProtocolModel.DefaultOpticalPathList[lstCorrectFilterIndex[k]].FilterSet.ModuleNumber)
                            {
                                //filter set found as it is a duplicate and used by other paths, so we will remove this one from valid indexes
                                isFilterSetNotFound = true;
                                if (!pathIndexToChangeList.Contains(j))
                                {
                                    pathIndexToChangeList.Enqueue(j);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // A path whose module is in the instrument and not yet held by a kept path
                        // becomes kept, so later paths with the same module count as duplicates.
                        if (!isFilterSetNotFound && !lstCorrectFilterIndex.Contains(j))
                        {
                            lstCorrectFilterIndex.Add(j);
                        }
                    }
                }
            }

            // Worked case: instrument modules [1,2,3] and default paths with modules 1,4,1,2,
            // where only path 0 is used. Path 1 is queued for module 4, path 2 is queued as a
            // duplicate of 1, and path 3 is kept. Module 3 is then missing, so path 1 is given
            // module 3, and path 2 is blanked below.
            for (int j = 0; j < instrumentDyeConfiguration.Count; j++)
            {
                instrumentModuleNumber = instrumentDyeConfiguration[j];
                // The test reads the live default list, so it sees any path already rewritten in
                // this loop if that list reflects SetDefaultOpticalPath.
                bool hasFilterSetInDefaultPath = m_plateProtocolModel.DefaultOpticalPathList.Any(n => n != null && n.FilterSet.ModuleNumber == instrumentModuleNumber);
                if (!hasFilterSetInDefaultPath)
                {
                    if (pathIndexToChangeList.Count > 0)
                    {
                        isCommonDefaultOpticalPathDataHasToBeChanged = true;
                        prevPathIndexToChange = pathIndexToChangeList.Dequeue();
                        ChangeDefaultOpticalPathData(prevPathIndexToChange, instrumentModuleNumber);
                    }
                }
            }
            // Queued paths left over, after every missing module has been placed, are blanked with
            // module number 0.
            if (pathIndexToChangeList.Count > 0)
            {
                isCommonDefaultOpticalPathDataHasToBeChanged = true;
                while (pathIndexToChangeList.Count > 0)
                {
                    prevPathIndexToChange = pathIndexToChangeList.Dequeue();
                    ChangeDefaultOpticalPathData(prevPathIndexToChange, 0);
                }
            }
            #endregion

            //update common default list
            if (isCommonDefaultOpticalPathDataHasToBeChanged)
            {
                // The whole list is pushed back once, and only when at least one path was
                // rewritten.
                UpdateDefaultOpticalPathList(m_plateProtocolModel.DefaultOpticalPathList);
            }
        }

        /// <summary>
        /// Module number 0 means an empty path. Any other number installs a dye for that module
        /// only if the configuration has a filter set with it; otherwise the path is left as it is.
        /// </summary>
        private void ChangeDefaultOpticalPathData(int pathIndexToChange, int moduleNumber)
        {
            // The blank path has empty names, zero wavelengths and module 0, matching the values
            // used below when no free dye exists.
            if (moduleNumber == 0)
            {
                DyeInfo dye = new DyeInfo()
                {
                    DyeName = string.Empty,
                    FilterSet = new FilterSetInfo(m_plateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration)
                    {
                         FilterName = string.Empty,
                         EmissionWavelength = 0,
                         ExcitationWavelength = 0,
                         ModuleNumber = 0
                    }
                };
                m_plateSetupScreenModel.PlateProtocol.SetDefaultOpticalPath(pathIndexToChange, dye, false);
            }
            else
            {
                var opticsDyes = m_plateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.OpticSet.ToList();
                // Any guards against no match, while Single below still throws if two filter sets
                // share the module number.
                if (m_plateProtocolModel.AriaMxDyeConfiguration.Filtersets.Any(n => n.ModuleNumber == moduleNumber))
                {
                    var filterSet = m_plateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.Filtersets.Where(n => n.ModuleNumber == moduleNumber).Single();
                    if (filterSet != null)
                    {
                        DyeInfo preferredDye = filterSet.PreferredDye;
                        // If the filter set's preferred dye already sits on a default path, the
                        // first configured dye of the same module that is not on any default path
                        // is chosen instead.
                        if (m_plateProtocolModel.DefaultOpticalPathList.Any(n => n != null && n.DyeName == filterSet.PreferredDye.DyeName))
                        {
                            bool isDyeSelected = false;
                            // Unlike the lookups above, this filter reads FilterSet without a null
                            // check, so every configured dye is expected to have one.
                            var dyes = m_plateProtocolModel.AriaMxDyeConfiguration.Dyes.Where(n => n.FilterSet.ModuleNumber == moduleNumber).ToList();
                            foreach (var dye in dyes)
                            {
                                if (!m_plateProtocolModel.DefaultOpticalPathList.Any(n => n != null && n.DyeName == dye.DyeName))
                                {
                                    isDyeSelected = true;
                                    preferredDye = dye;
                                    break;
                                }
                            }
                            // When every dye of that module is already placed, the path is blanked
                            // rather than duplicated.
                            if (!isDyeSelected)
                            {
                                preferredDye = new DyeInfo()
                                {
                                    DyeName = string.Empty,
                                    FilterSet = new FilterSetInfo(m_plateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration)
                                    {
                                        FilterName = string.Empty,
                                        EmissionWavelength = 0,
                                        ExcitationWavelength = 0,
                                        ModuleNumber = 0
                                    }
                                };
                            }
                        }
                        // The third argument is false on both branches of this method.
                        m_plateSetupScreenModel.PlateProtocol.SetDefaultOpticalPath(pathIndexToChange, preferredDye, false);
                    }
                }
            }
        }

        /// <summary>
        /// Sets ShowExclamationMark when a dye of the instrument filter set
        /// lies beyond the initially displayed dyes
        /// </summary>
        private void CheckDyeIndex()
        {
            // Once the flag is true, the outer loop stops at the next setting, unless that setting
            // has an empty Dyes list, which clears it first. The flag is not reset before the
            // loop, so a true value from earlier stays true when the first setting is non-empty.
            foreach (var item in DyeSettings)
            {
                if (item.Dyes.Count == 0)
                {
                    ShowExclamationMark = false;
                }
                if (ShowExclamationMark)
                    break;
                foreach (var d in item.Dyes)
                {
                    if (d != null)
                    {
                        // The index test is strictly greater. With NumberOfInitialDisplayDyes = 5,
                        // a matching dye at index 6 sets the flag, but one at index 5 does not.
                        if (d.IsInInstrumentFilterSet && item.Dyes.IndexOf(d) > NumberOfInitialDisplayDyes)
                        {
                            if (!ShowExclamationMark)
                            {
                                ShowExclamationMark = true;
                                break;
                            }
                        }
                    }
                }

            }        
        }

        /// <summary>
        /// Returns true when dyeList contains the dye's module number. A dye with no FilterSet also
        /// counts as present, but only if dyeList has at least one entry; an empty list always
        /// gives false.
        /// </summary>
        private bool CheckDyeStatus(DyeInfo dye, List<int> dyeList)
        {
            bool isInInstrumentConfiguration = false;
            foreach (var moduleNumber in dyeList)
            {
                if (dye.FilterSet == null || dye.FilterSet.ModuleNumber == moduleNumber)
                {
                    isInInstrumentConfiguration = true;
                    break;
                }
            }
            return isInInstrumentConfiguration;
        }

        /// <summary>
        /// Undoes the instrument sync. Each setting gets its list from GetExplicitDyes for its
        /// index, and then the flags on those new lists are cleared.
        /// </summary>
        private void DisableDyeSynStatusWithInstrument()
        {
            // Lists are replaced before flags are cleared, so the cleared flags belong to the dyes
            // actually shown.
            for (int i = 0; i < DyeSettings.Count; i++)
            {
                DyeSettings[i].Dyes = GetExplicitDyes(i);
            }

            foreach (var dyeSetting in DyeSettings)
            {
                foreach (var dye in dyeSetting.Dyes)
                {
                    if (dye != null)
                    {
                        dye.IsInInstrumentFilterSet = false;
                    }
                }
                dyeSetting.IsNotInInstrumentFilterSet = false;
            }
            ShowExclamationMark = false;
        }

        /// <summary>
        /// Adds every configured dye whose module equals filterNumber to each setting that lacks a
        /// dye of that name. The same DyeInfo object is added to several settings, so its
        /// IsInInstrumentFilterSet flag is shared among them.
        /// </summary>
        private void AddDye(int filterNumber)
        {
            foreach (var dye in DyeConfiguration.AriaMxDyeConfiguration.Dyes)
            {
                if (dye.FilterSet.ModuleNumber == filterNumber)
                {
                    foreach (var item in DyeSettings)
                    {
                        // A setting that already holds the dye is skipped; later settings still
                        // receive it.
                        if (item.Dyes.Any(d => d.DyeName == dye.DyeName))
                        {
                            continue;
                        }
                        // Added dyes are flagged, and this drives ShowExclamationMark in
                        // CheckDyeIndex when they land beyond the initially displayed range.
                        dye.IsInInstrumentFilterSet = true;
                        item.Dyes.Add(dye);
                    }
                }
            }
        }

        /// <summary>
        /// Checks that each non-empty default path dye name exists in the current dye
        /// configuration. On the first missing name it shows the localized "FilterSetIsNotUpdated"
        /// message once. It returns silently when no run screen model is set.
        /// </summary>
        private void ValidateFilterSet()
        {
            bool isNotValid = false;

            if (m_plateRunScreenSetModel == null)
                return;

            var opticPathList = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;

            int pathLength = opticPathList.Count;
            for (int optIndex = 0; optIndex < pathLength; optIndex++)
            {
                // Empty slots (fewer than six optic modules) are skipped.
                if (opticPathList[optIndex] != null && !string.IsNullOrEmpty(opticPathList[optIndex].DyeName))
                {
                    // The match is by name only, so a dye kept under the same name but on another
                    // module passes.
                    if (DyeConfiguration.AriaMxDyeConfiguration.Dyes.Any(d => d.DyeName == opticPathList[optIndex].DyeName) == false)
                    {
                        isNotValid = true;
                        break;
                    }
                }
            }
            // Nothing is shown when the message action is not set.
            if (isNotValid)
            {
                if (ShowInformationMessageAction != null)
                    ShowInformationMessageAction(
                        string.Format(Localization.LocalizationManager.GetLocalizedString("FilterSetIsNotUpdated")));
            }
        }

        /// <summary>
        /// Recomputes each listed dye's instrument flag against the module list. It returns true if
        /// at least one dye in any active setting matched, and false when none did or when list is
        /// empty.
        /// </summary>
        private bool ValidateFilterSet(List<int> list)
        {
            bool isDirty = false;
            foreach (var dyeSetting in DyeSettings)
            {
                // The setting of an empty slot (fewer than six optic modules) has no dye to check.
                if (dyeSetting.Dye == null)
                {
                    continue;
                }
                foreach (var dye in dyeSetting.Dyes)
                {
                    if (dye != null)
                    {
                        if (dye.FilterSet != null)
                        {
                            // Dyes with no FilterSet are skipped here, so they keep their previous
                            // flag.
                            dye.IsInInstrumentFilterSet = CheckDyeStatus(dye, list);
                            if (dye.IsInInstrumentFilterSet)
                            {
                                isDirty = true;
                            }
                        }
                    }
                }
                // This reads the selected Dye's own flag, which the loop above refreshes only when
                // that same object is also in Dyes.
                dyeSetting.IsNotInInstrumentFilterSet = !dyeSetting.Dye.IsInInstrumentFilterSet;
            }
            // Set even when no dye matched, marking that a comparison was made.
            IsValidateWithInstrument = true;
            return isDirty;
        }

        /// <summary>
        /// Drops from each active setting every listed dye whose module differs from the selected
        /// dye's module. Dyes with no FilterSet are kept.
        /// </summary>
        private void MatchDyeSettingsWithFilterSet()
        {
            decimal defaultModuleNumber;
            foreach (var dyeSetting in DyeSettings)
            {
                if (dyeSetting.Dye == null)
                {
                    continue;
                }
                defaultModuleNumber = dyeSetting.Dye.FilterSet.ModuleNumber;
                // Iterating over a ToList copy lets Remove change the original collection without
                // breaking enumeration.
                foreach (var dye in dyeSetting.Dyes.ToList())
                {
                    if (dye != null)
                    {
                        if (dye.FilterSet != null)
                        {
                            // The selected Dye must have a FilterSet, because its module number is
                            // read above without a check.
                            if (dye.FilterSet.ModuleNumber != defaultModuleNumber)
                            {
                                dyeSetting.Dyes.Remove(dye);
                            }
                        }
                    }
                }
            }
            // After trimming, no off-module dye is listed, so the warning mark is cleared.
            ShowExclamationMark = false;
        }

        protected void SetAnalysisTerms()
        {
            // dRn is chosen when the protocol has a reference dye, and dR otherwise.
            MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.FluorescenceTerm = PlateSetupScreenModel.PlateProtocol.HaveReferenceDye ? AnalysisTerm.dRn : AnalysisTerm.dR;

            // Only during import, the protocol of the first plate is inspected for melt segments
            // and the result is published with this view model's Key.
            if(m_isImport)
            {
                var tempTotalSegs = MultiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementCount;
                bool isMeltingCurve = false;
                // Each segment's type overwrites the flag, so the published value comes from the
                // last segment. With no segments it stays false.
                for (int i = 0; i < tempTotalSegs; i++)
                {
                    var segment = MultiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol.GetSegment(i);
                    isMeltingCurve = segment.SegmentType.Equals(SegmentType.Melt);
                }

                m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Publish(new KeyValuePair<string, bool>(Key, isMeltingCurve));
            }
        }

        /// <summary>
        /// Rebuilds the reference dye choices as the localized "None" followed by each non-empty
        /// default path dye name, in path order, and then restores the selection.
        /// </summary>
        protected void UpdateReferenceDyes()
        {
            ReferenceDyes = new ObservableCollection<string>();
            ReferenceDyes.Add(Localization.LocalizationManager.GetLocalizedString("None"));
            for (int i = 0; i < PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Count; i++)
            {
                if (PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i] != null && !string.IsNullOrEmpty(PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeName))
                {
                    ReferenceDyes.Add(PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeName);
                }
            }

            // Select the back up referance dye in datagrid if it is present.
            var referanceDyeIndex = PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex;

            // The stored reference dye is selected only when the protocol reports an index of zero
            // or more and its name is still in the rebuilt list.
            if (referanceDyeIndex >= 0)
            {
                var index = ReferenceDyes.IndexOf(PlateSetupScreenModel.PlateProtocol.ReferenceDye);
                if (index >= 0)
                {
                    ReferenceDye = ReferenceDyes[index];
                    return;
                }
            }
            // Otherwise the selection falls back to "None", which is always first.
            ReferenceDye = ReferenceDyes.First();
        }

        /// <summary>
        /// Sets the reference dye
        /// Called from WellTypesSettingPanel selets a new dye as the ReferenceDye
        /// </summary>
        /// <param name="dyeName"></param>
        private bool SetReferenceDye(string dyeName, string prevRefDyeName)
        {
            // The finally block ends the undo action on every exit, including the early false
            // return and exceptions. Start and end both depend on m_isUpdatingUI, so that value
            // must not change within the call.
            try
            {
                if (!m_isUpdatingUI)
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction(); //For Undo Redo

                // Empty input, the localized "None", and names absent from the default paths all
                // become null, meaning no reference dye.
                if ((string.IsNullOrEmpty(dyeName) || (dyeName.Equals(Localization.LocalizationManager.GetLocalizedString("None")) || 
                    PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Where(p => p != null && p.DyeName == dyeName).Count() == 0)))
                {
                    dyeName = null;
                }

                // pathIndex and prevDyeIndex are tested against -1 or 0 below, so a name with no
                // path is expected to give a negative index.
                int pathIndex = PlateSetupScreenModel.PlateProtocol.GetDefaultDyeIndex(dyeName); ;
                int prevDyeIndex = PlateSetupScreenModel.PlateProtocol.GetDefaultDyeIndex(prevRefDyeName);

                // Every well is scanned for the new path holding a different assigned dye. The
                // first such well prompts once: confirming stops the scan, and declining returns
                // false before any well is changed. With no confirmation delegate, the scan simply
                // continues.
                if (!string.IsNullOrEmpty(dyeName))
                {
                    foreach (IPlateProtocolWell well in PlateSetupScreenModel.PlateProtocol)
                    {
                        if (!string.IsNullOrEmpty(well[pathIndex].AssignedDyeName) && well[pathIndex].AssignedDyeName != dyeName)
                        {
                            if (OverwriteTargetConfirmation != null)
                            {
                                if(OverwriteTargetConfirmation(string.Format(Localization.LocalizationManager.AssignDyeOverwriteName, dyeName,Environment.NewLine)))
                                    break;
                                else
                                    return false;
                            }
                        }
                    }
                }

                // For wells without a WellType, nothing is changed.
                PlateSetupScreenModel.PlateProtocol.ChangeAll(well =>
                {
                    if (well.WellType != null)
                    {
                        // The old reference slot is cleared unless it is a normalizing probe.
                        // Clearing comes before assigning, so when the old and new index match,
                        // the new name is the one that remains.
                        if (prevDyeIndex != -1 && !well.IsNormalizingProbe(prevDyeIndex))
                        {
                            well[prevDyeIndex].AssignedDyeName = null;
                        }
                        if (pathIndex >= 0)
                        {
                            well[pathIndex].AssignedDyeName = dyeName;
                            // The reference slot holds no quantity, so any previous value is
                            // replaced by NaN.
                            well[pathIndex].InitialQuantity = Double.NaN;
                            //NormalizerDyesIndexes[index] = -2 means for which well ref dye is not None, so we reset it to -1
                            if (well.IsNormalizingProbe(pathIndex))
                            {
                                well.NormalizerDyesIndexes[pathIndex] = -1;
                            }
                        }
                    }
                });

                // Fluorecens Term Dye Filter(combi box) Should be disabled 
                // when the user sets the ReferenceDye to None
                string oldRefDye = PlateSetupScreenModel.PlateProtocol.ReferenceDye;
                // The previous name is read just before this assignment so that it can be removed
                // from the analysis filter below.
                PlateSetupScreenModel.PlateProtocol.ReferenceDye = dyeName;

                // If the dye already exist in the fluerosense filter, unselect it from there.
                if (!string.IsNullOrEmpty(oldRefDye) && oldRefDye != dyeName && m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount != 0 && m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null 
                    && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(oldRefDye))
                {
                    // The old reference dye is removed from this plate's dye filter only when the
                    // name changed and every model along the chain exists.
                    m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.ToggleFilter(PlateIndex, false, oldRefDye, FilterType.Dye);
                }
                return true;
            }
            finally
            {
                // Pairs with the StartAction above under the same m_isUpdatingUI condition.
                if (!m_isUpdatingUI)
                    m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction(); // For Undo Redo
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// An empty or null name from the file picker leaves the state unchanged and shows no
        /// progress.
        /// </summary>
        private void ImportWellName()
        {
            m_fileName = OpenWellNameFileFunction();

            if (string.IsNullOrEmpty(m_fileName))
            {
                return;
            }

            ShowProgressBar(true);

            m_extension = Path.GetExtension(m_fileName);
            
            // Path.GetExtension keeps the dot, and the comparison is case-sensitive, so ".TXT" or
            // ".XLSX" goes to the error branch.
            if (m_extension == ".txt")
            {
                m_importWellNameWorker = new BackgroundWorker();
                m_importWellNameWorker.DoWork += ImportWellNameFromText;
            }
            else if (m_extension == ".xls" || m_extension == ".xlsx")
            {
                m_importWellNameWorker = new BackgroundWorker();
                m_importWellNameWorker.DoWork += ImportWellNameFromExcel;
            }
            else
            {
                // The progress bar shown above is hidden before the error is reported, so it does
                // not stay open.
                ShowProgressBar(false);
                ShowErrorMessageAction(Agilent.AriaMx.Localization.LocalizationManager.GetLocalizedString("FileTypeNotRecognized"));
                return;
            }

            // The completion handler is attached for both text and Excel imports.
            m_importWellNameWorker.RunWorkerCompleted += ImportWellNameWorker_RunWorkerCompleted;

            // A newly created worker is never busy, so the import always starts here.
            if (!m_importWellNameWorker.IsBusy)
            {
                m_importWellNameWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Publishes a progress event with the localized loading text and the percentage bar
        /// hidden.
        /// </summary>
        private void ShowProgressBar(bool isShow)
        {
            var eventData = new ProgressData(isShow);
            eventData.Text = Localization.LocalizationManager.Loading;
            eventData.HideProgressPercentageBar = true;
            if (!isShow)
            {
                // A hide request also reports 100 as the final value.
                eventData.Value = 100;
            }
            m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(eventData);
        } 
        #endregion
    }
}
