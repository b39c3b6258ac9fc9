/*
 * Builds and refreshes the plate setup panel's optical-path state: six per-path dye settings, the
 * ordered dye choices offered for each path, the normalizer dye list and the well types allowed
 * for the protocol. InitializeNewPlateSetupModel is the entry point. It restores the well label
 * mode from the first protocol element and rebuilds the dye settings, registering each with the
 * "PlateSetup" undo manager. It then refreshes normalizer dyes, filter-set sync, reference dyes
 * and well types, in that order. GetExplicitDyes reorders the shared m_recentSelectedDyeList in
 * place on every call, so earlier calls shape later lists. Toggling a normalizer entry runs
 * DyeData_PropertyChanged, which keeps the "none" entry exclusive with real dyes and writes the
 * choice to the wells inside one undo action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Module.PlateSetup.Models;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.UndoRedo;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public partial class WellTypesSettingPanelViewModel : PlateSetupViewModelBase, IDataErrorInfo, INotifyAction
    {

        #region  Protected methods
        /// <summary>
        /// It will assign plate setup model.
        /// </summary>
        protected override void InitializeNewPlateSetupModel()
        {
            m_plateIndex = 0;

            // Target names are hidden only for single-experiment setups; for multiple-experiment
            // setups ShowTargetName keeps whatever value it already had.
            if (!IsMultipleExperimentsType)
            {
                ShowTargetName = false;
            }

            // Initialize m_contextMenuItemsClearWellSelection to MenuItems.None
            m_contextMenuItemsClearWellSelection = PlateSetupWellContextMenuItems.None;

            // Clear also default optic path before sync
            m_defaultOpticPathBeforeSync.Clear();

            // The label mode is read from the first protocol element only. Any state other than
            // "WellTypeState" or "WellNameState" falls through to sample-name mode, so exactly one
            // of the three selection flags ends up true.
            if (PlateProtocolModel[0].CurrentWellNameState.Equals("WellTypeState"))
            {
                IsSampleName = false;
                IsWellNamesToDisplay = false;

                m_isTypeSelected = true;
                m_isNameSelected = false;
                m_isSampleSelected = false;
            }
            else if (PlateProtocolModel[0].CurrentWellNameState.Equals("WellNameState"))
            {
                IsSampleName = false;
                IsWellNamesToDisplay = true;

                m_isTypeSelected = false;
                m_isNameSelected = true;
                m_isSampleSelected = false;
            }
            else
            {
                IsSampleName = true;
                IsWellNamesToDisplay = false;

                m_isTypeSelected = false;
                m_isNameSelected = false;
                m_isSampleSelected = true;
            }

            m_isSelectedTypeChanged = false;
            m_isSelectedNameChanged = false;
            m_isSelectedSampleChanged = false;


            // The selection flags were written to their fields rather than through the properties,
            // so change notifications for all three are raised explicitly here.
            RaisePropertyChanged(() => IsTypeSelected);
            RaisePropertyChanged(() => IsNameSelected);
            RaisePropertyChanged(() => IsSampleSelected);

            // The same undo manager, looked up by Key and "PlateSetup", is used both to unregister
            // the old dye settings and to register the new ones.
            var undoManager = m_experimentService.GetUndoRedoManager(Key, "PlateSetup");
            if (m_dyeSettings == null)
            {
                m_dyeSettings = new ObservableCollection<DyeSettingInfo>();
            }
            else if (m_dyeSettings != null && m_dyeSettings.Count > 0)
            {
                // Old settings are detached from the handler and unregistered before Clear, so
                // dropped objects no longer reach DyeSettingInfo_PropertyChanged or the undo
                // manager.
                foreach (var dyeSetting in m_dyeSettings)
                {
                    dyeSetting.PropertyChanged -= DyeSettingInfo_PropertyChanged;
                    undoManager.Unregister(dyeSetting);
                }

                m_dyeSettings.Clear();
            }

            // The recent list starts in the configuration's dye order; GetExplicitDyes then moves
            // the dyes that are assigned to paths to the front.
            m_recentSelectedDyeList = new ObservableCollection<DyeInfo>();  // last selected Dye is at top of list, empty ones are at the bottom
            for (int recentIndex = 0; recentIndex < PlateProtocolModel.AriaMxDyeConfiguration.Dyes.Count; recentIndex++)
            {
                m_recentSelectedDyeList.Add(PlateProtocolModel.AriaMxDyeConfiguration.Dyes[recentIndex]);
            }

            // The path count is fixed at six, so DefaultOpticalPathList must hold at least six
            // entries or the indexing below throws.
            for (int pathIndex = 0; pathIndex < 6; pathIndex++)
            {

                // Object initializer members are assigned in written order, so Dyes is computed by
                // GetExplicitDyes before Dye is set on the new setting.
                var dyeSetting = new DyeSettingInfo(PlateProtocolModel.AriaMxDyeConfiguration)
                {
                    ExperimentService = m_experimentService,
                    Key = Key,
                    PathIndex = pathIndex,
                    Dyes = GetExplicitDyes(pathIndex),
                    Dye = PlateProtocolModel.DefaultOpticalPathList[pathIndex]
                };
                if (dyeSetting != null)
                {
                    dyeSetting.PropertyChanged += DyeSettingInfo_PropertyChanged;
                    m_dyeSettings.Add(dyeSetting);
                    undoManager.Register(dyeSetting);
                }
            }

            ////normalizer logic check active well
            if (m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.AbsoluteQuantification || m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.UserDefinedCFXOptical)
            {
                UpdateNormalizerDyes();
            }
            RaisePropertyChanged(() => DyeSettings);
            UpdateActiveWellSelection();

            // The as cast leaves m_selectedWellType null when the active well type is not a
            // QpcrWellType.
            m_selectedWellType = ActiveWellType as QpcrWellType;


            // Both handlers are detached before being attached again, so repeated initialization
            // never subscribes them twice. This happens only when a multi-plate set model exists
            // with at least one plate.
            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.PlateCount > 0)
            {
                PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocolPropertyChanged;
                PlateProtocolModel.ElementChanged -= PlateProtocolModel_ElementChanged;

                PlateSetupScreenModel.PlateProtocol.PropertyChanged += PlateProtocolPropertyChanged;
                PlateProtocolModel.ElementChanged += PlateProtocolModel_ElementChanged;
            }

            IsValidateWithInstrument = false;
            CheckAndSyncFilterSet();


            // Any well count other than 96 is treated as a 384-well block.
            m_is96WellSelected = PlateProtocolModel.WellCount == 96;
            m_blockType = m_is96WellSelected ? PlateBlockType.Block_96Wells : PlateBlockType.Block_384Wells;
            // m_isUpdatingUI is true only while UpdateReferenceDyes runs, and it is false again
            // before the well types are rebuilt.
            m_isUpdatingUI = true;
            UpdateReferenceDyes();
            m_isUpdatingUI = false;
            UpdateWellTypeSelection();

        }
        /// <summary>
        /// Check and sync dye settings.
        /// </summary>
        public void CheckAndSyncFilterSet()
        {
            // Validation always runs. Matching the dye settings against the instrument's filter
            // set happens only when run instrument data is present.
            ValidateFilterSet();

            if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null && m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
            {
                MatchDyeSettingsWithFilterSet();
            }
        }

        /// <summary>
        /// get explicit dyes
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected ObservableCollection<DyeInfo> GetExplicitDyes(int index)
        {
            // Builds the choice list for one path in five steps. It moves assigned dyes to the
            // front of the shared recent list and pushes empty-name dyes to its end. It then
            // copies that list, puts this path's dye first and drops the dyes of other paths. With
            // instrument data, it keeps only dyes on the same optic module. Finally, it may insert
            // a null separator. Example: paths [A,B,C,null,null,null] with recent list [A,B,C,D,E]
            // give [C,B,A,D,E], and index 1 then yields [B,D,E].
            ObservableCollection<DyeInfo> explicitDyes;
            for (int i = 0; i < PlateProtocolModel.DefaultOpticalPathList.Count; i++)
            {
                // A configuration of fewer than six optic modules leaves empty slots, which are skipped.
                if (PlateProtocolModel.DefaultOpticalPathList[i] == null)
                {
                    continue;
                }
                // Each assigned dye is moved to position 0 in path order, so the dye of the
                // highest-numbered assigned path ends up first.
                m_recentSelectedDyeList.Remove(PlateProtocolModel.DefaultOpticalPathList[i]);
                m_recentSelectedDyeList.Insert(0, PlateProtocolModel.DefaultOpticalPathList[i]);
            }
            // All empty-name dyes are removed from the shared list, and only those still assigned
            // to a path are appended back at the end. Empty-name dyes that no path uses therefore
            // drop out of the shared list for good.
            var emptyNameDyesSelected = m_recentSelectedDyeList.Where(n => string.IsNullOrEmpty(n.DyeName)).ToList();
            for (int x = 0; x < emptyNameDyesSelected.Count; x++)
            {
                m_recentSelectedDyeList.Remove(emptyNameDyesSelected[x]);
            }
            emptyNameDyesSelected.Clear();
            emptyNameDyesSelected = PlateProtocolModel.DefaultOpticalPathList.Where(n => n != null && string.IsNullOrEmpty(n.DyeName)).ToList();
            for (int z = 0; z < emptyNameDyesSelected.Count; z++)
            {
                m_recentSelectedDyeList.Insert(m_recentSelectedDyeList.Count, emptyNameDyesSelected[z]);
            }
            explicitDyes = new ObservableCollection<DyeInfo>(m_recentSelectedDyeList);

            // Put the dye of this path at the top and drop the dyes assigned to the other paths
            for (int definedDyeOpticalIndex = 0; definedDyeOpticalIndex < PlateProtocolModel.DefaultOpticalPathList.Count; definedDyeOpticalIndex++)
            {
                if (PlateProtocolModel.DefaultOpticalPathList[definedDyeOpticalIndex] == null)
                {
                    continue;
                }
                // The loop below matches this path's dye by DyeName, but it moves the path's own
                // DyeInfo object to the top. If no entry has that name, the list is left
                // unchanged.
                if (definedDyeOpticalIndex == index)
                {
                    for (int explicitDyeOpticalIndex = 0; explicitDyeOpticalIndex < explicitDyes.Count; explicitDyeOpticalIndex++)
                    {
                        if (explicitDyes[explicitDyeOpticalIndex].DyeName == PlateProtocolModel.DefaultOpticalPathList[definedDyeOpticalIndex].DyeName)
                        {
                            explicitDyes.Remove(PlateProtocolModel.DefaultOpticalPathList[definedDyeOpticalIndex]);
                            explicitDyes.Insert(0, PlateProtocolModel.DefaultOpticalPathList[definedDyeOpticalIndex]);
                            break;
                        }
                    }
                }
                else
                {
                    // A dye assigned to another path is not offered here. Remove does nothing when
                    // the dye is not in the list.
                    explicitDyes.Remove(PlateProtocolModel.DefaultOpticalPathList[definedDyeOpticalIndex]);
                }
            }

            //Added below to filter dye which has same module number as selected dye
            if (DyeSettings != null && DyeSettings.Count > index && DyeSettings[index].Dye != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null && m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
            {
                
                // Only dyes whose filter set shares the module number of this path's current dye
                // stay. The ToList snapshot lets entries be removed while the loop runs.
                decimal moduleNumber = DyeSettings[index].Dye.FilterSet.ModuleNumber;
                foreach (DyeInfo dye in explicitDyes.ToList())
                {
                    if (dye.FilterSet.ModuleNumber != moduleNumber)
                    {
                        explicitDyes.Remove(dye);
                        
                    }
                }
            }

            // A null entry is placed after the first NumberOfInitialDisplayDyes dyes when more
            // dyes follow; zero turns this off. For example, 2 with [B,D,E] gives [B,D,null,E], so
            // consumers of Dyes must accept null items.
            if (NumberOfInitialDisplayDyes != 0 && NumberOfInitialDisplayDyes < explicitDyes.Count)
            {
                explicitDyes.Insert(NumberOfInitialDisplayDyes, null);
            }

            return explicitDyes;
        }
        /// <summary>
        /// Rebuilds the normalizer choices as one entry per default optical path. The reference-dye
        /// path is disabled, and its index is cleared from every well. A "none" entry is placed
        /// first, and entries are then marked from the active well's normalizer indexes.
        /// </summary>
        protected void UpdateNormalizerDyes()
        {
            if (PlateSetupScreenModel == null || PlateSetupScreenModel.PlateProtocol == null)
            {
                return;
            }
            string defaultNoneDye = m_noneDye;
            string currentReferenceDye = PlateSetupScreenModel.PlateProtocol.ReferenceDye;
            IPlateProtocolWell invisibleSelectedWell = null;
            invisibleSelectedWell = PlateSetupScreenModel.PlateProtocol.GetActiveWell();

            // Handlers are removed from the old entries so that discarded entries can no longer
            // run DyeData_PropertyChanged.
            if (m_normalizerDyes2 != null)
            {
                foreach (var dye in m_normalizerDyes2)
                {
                    dye.PropertyChanged -= DyeData_PropertyChanged;
                }
            }
            m_normalizerDyes2 = new ObservableCollection<NormalizerDyeData>(
                // An empty optical-path slot (fewer than six optic modules) keeps its place, disabled.
                PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Select(p =>
                    new NormalizerDyeData()
                    {
                        IsNormalizerDye = false,
                        Target = p == null ? null : p.DyeName,
                        Display = p == null ? null : p.DyeName,
                        IsEnabled = p != null && !string.IsNullOrEmpty(p.DyeName)
                    }
                ));
            // -1 means no reference dye. This index is a path position taken before the "none"
            // entry is inserted, so it addresses the path's own entry. Every well's normalizer
            // slot for that path is then set to -1, so a reference dye cannot also be a
            // normalizer.
            int referenceDyeIndex = PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex;
            if (referenceDyeIndex != -1)
            {
                m_normalizerDyes2[referenceDyeIndex].IsEnabled = false;
                for (int i = 0; i < PlateSetupScreenModel.PlateProtocol.ElementCount; i++)
                {
                    if (PlateSetupScreenModel.PlateProtocol[i].NormalizerDyesIndexes[referenceDyeIndex] != -1)
                    {
                        PlateSetupScreenModel.PlateProtocol[i].NormalizerDyesIndexes[referenceDyeIndex] = -1;
                    }
                }
            }

            var newItemDye = new NormalizerDyeData() { IsNormalizerDye = true, Target = defaultNoneDye, Display = defaultNoneDye, IsEditable = false };
            // Inserting at 0 shifts every path entry up by one, so path i is now at position i +
            // 1.
            m_normalizerDyes2.Insert(0, newItemDye);
            invisibleSelectedWell = PlateSetupScreenModel.PlateProtocol.GetActiveWell();
            if (invisibleSelectedWell != null && invisibleSelectedWell.WellType != null)
            {
                if (invisibleSelectedWell.HasNormalizingProbe)
                {

                    var indexes = invisibleSelectedWell.NormalizerDyesIndexes;
                    // Each index other than -1 is offset by one to skip the "none" entry; for
                    // example, a value of 2 marks m_normalizerDyes2[3]. The "none" entry keeps
                    // IsNormalizerDye true here, and UpdateSelectedNormalizerDye ignores it when
                    // counting marked dyes.
                    foreach (int index in indexes)
                    {
                        if (index != -1)
                        {
                            m_normalizerDyes2[index + 1].IsNormalizerDye = true;
                        }
                    }
                }
                else
                {
                    SelectedNormalizerDye2 = newItemDye;
                }
            }
            else
            {
                SelectedNormalizerDye2 = newItemDye;
            }

            RaisePropertyChanged(() => NormalizerDyes2);
            UpdateSelectedNormalizerDye();

            // Handlers are attached only after every flag above is set, so building the list does
            // not run DyeData_PropertyChanged or write to any well.
            foreach (var dye in m_normalizerDyes2)
            {

                dye.PropertyChanged += DyeData_PropertyChanged;
            }
        }

        /// <summary>
        /// Chooses the entry the selector shows, based on how many real dyes are marked. With none,
        /// it shows the "none" entry. With one, it shows that dye and removes any "..." suffix.
        /// With several, it keeps the current selection if it is marked, or otherwise takes the
        /// first marked dye, and adds "..." to show there are more. Example: A and B marked while
        /// "none" is selected gives A shown as "A...".
        /// </summary>
        internal void UpdateSelectedNormalizerDye()
        {
            IEnumerable<NormalizerDyeData> selected = m_normalizerDyes2.Where(dye => dye.Target != m_noneDye && dye.IsNormalizerDye);
            int count = selected.Count();
            if (count == 0)
            {
                SelectedNormalizerDye2 = m_normalizerDyes2[0];
                RaisePropertyChanged(() => SelectedNormalizerDye2);
            }
            else if (count == 1)
            {
                SelectedNormalizerDye2 = selected.First();
                if (SelectedNormalizerDye2.Display.EndsWith("..."))
                {
                    SelectedNormalizerDye2.Display = SelectedNormalizerDye2.Target;
                }
            }
            else
            {
                if (!selected.Contains(SelectedNormalizerDye2))
                {
                    SelectedNormalizerDye2 = selected.First();
                    if (!SelectedNormalizerDye2.Display.EndsWith("..."))
                    {
                        SelectedNormalizerDye2.Display = string.Format("{0}...", SelectedNormalizerDye2.Target);
                    }
                }
                else
                {
                    if (!SelectedNormalizerDye2.Display.EndsWith("..."))
                    {
                        SelectedNormalizerDye2.Display = string.Format("{0}...", SelectedNormalizerDye2.Target);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to IsNormalizerDye changes. While it changes other entries, it detaches
        /// itself from them, so those writes do not run this handler again or reach
        /// AssignNormalizerDye.
        /// </summary>
        private void DyeData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dye = sender as NormalizerDyeData;
            if (e.PropertyName == "IsNormalizerDye")
            {
                if (dye.Target == m_noneDye)
                {
                    // Checking "none" unchecks every real dye and locks the "none" entry so it
                    // cannot be unchecked directly.
                    if (dye.IsNormalizerDye)
                    {
                        foreach (var normalizerDye2 in m_normalizerDyes2)
                        {
                            if (normalizerDye2.Target != m_noneDye)
                            {
                                normalizerDye2.PropertyChanged -= DyeData_PropertyChanged;
                                normalizerDye2.IsNormalizerDye = false;
                                normalizerDye2.PropertyChanged += DyeData_PropertyChanged;
                            }
                        }
                        dye.IsEditable = false;
                    }
                }
                else
                {
                    // Checking a real dye unchecks "none" and makes it editable again, so several
                    // real dyes can be marked together.
                    if (dye.IsNormalizerDye)
                    {
                        m_normalizerDyes2[0].PropertyChanged -= DyeData_PropertyChanged;
                        m_normalizerDyes2[0].IsEditable = true;
                        m_normalizerDyes2[0].IsNormalizerDye = false;
                        m_normalizerDyes2[0].PropertyChanged += DyeData_PropertyChanged;
                    }
                    if (SelectedNormalizerDye2.Target != m_noneDye)
                    {
                        // The "..." suffix follows the count of marked real dyes. When the last
                        // one is unchecked (count 0), "none" is checked and locked again, so one
                        // entry always stays marked.
                        int count = m_normalizerDyes2.Where(n => n.Target != m_noneDye).Count(n => n.IsNormalizerDye);
                        if (count > 1)
                        {
                            if (!SelectedNormalizerDye2.Display.EndsWith("..."))
                            {
                                SelectedNormalizerDye2.Display = string.Format("{0}...", SelectedNormalizerDye2.Target);
                            }
                        }
                        else
                        {
                            if (SelectedNormalizerDye2.Display.EndsWith("..."))
                            {
                                SelectedNormalizerDye2.Display = SelectedNormalizerDye2.Target;
                            }
                            if (count == 0)
                            {
                                m_normalizerDyes2[0].PropertyChanged -= DyeData_PropertyChanged;
                                m_normalizerDyes2[0].IsNormalizerDye = true;
                                m_normalizerDyes2[0].IsEditable = false;
                                m_normalizerDyes2[0].PropertyChanged += DyeData_PropertyChanged;
                            }
                        }

                    }
                }
                // The well is written even for the none entry; AssignNormalizerDye then clears
                // the normalizer with index -1.
                AssignNormalizerDye(dye.Target, dye.IsNormalizerDye);
                // The active well's display is refreshed after the normalizer has been written to
                // the well.
                UpdateActiveWellSelection();
            }
        }
        /// <summary>
        /// Update HaveData status in dye settings.
        /// </summary>
        /// <param name="haveData">true if has data.</param>
        private void UpdateHaveDataStatusInDyeSettings(bool haveData)
        {
            // The same instrument-data flag is copied to every dye setting.
            foreach (DyeSettingInfo setting in DyeSettings)
            {
                setting.HaveInstrumentData = haveData;
            }
        }

        /// <summary>
        /// Update the wellTypes value when assay changed
        /// </summary>
        private void UpdateWellTypeSelection()
        {
            // Only can change the well type when protocol type changed to quantitative PCR
            bool isQuantitativePCR = m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.AbsoluteQuantification;
            // A user-defined CFX optical original protocol turns on the same panels as absolute
            // quantification, whatever the current protocol type is.
            ShowBioReplicate = isQuantitativePCR || m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.UserDefinedCFXOptical;
            ShowNormalizerDye = isQuantitativePCR || m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.UserDefinedCFXOptical;

            //Disable sample name for all others except Q PCR, Relative Quantitation,  and Allele Discrimination
            ShowSampleName = isQuantitativePCR ||
                             m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.AlleleDiscrimination ||
                             m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.UserDefinedCFXOptical ||
                             m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.RelativeQuantitationNone;

            ReadOnlyCollection<QpcrWellType> wellTypeList = null;
            // The original protocol takes precedence only for the user-defined CFX optical type.
            // For example, original UserDefinedCFXOptical with current AbsoluteQuantification
            // selects the UserDefined list.
            var protocolType = m_plateRunScreenSetModel.OriginalProtocolType == ProtocolType.UserDefinedCFXOptical ? ProtocolType.UserDefinedCFXOptical : m_plateRunScreenSetModel.CurrentProtocolType;
            switch (protocolType)
            {
                case ProtocolType.AbsoluteQuantification:
                    wellTypeList = QpcrWellType.QuantitativePCR;
                    break;
                case ProtocolType.AlleleDiscrimination:
                case ProtocolType.RelativeQuantitationNone:
                    wellTypeList = QpcrWellType.AlleleDiscrimination;
                    break;
                case ProtocolType.UserDefinedCFXOptical:
                    wellTypeList = QpcrWellType.UserDefined; // should allow usder to select sample and ntc only well type
                    break;
                case ProtocolType.HRMCalibrationPlate:
                    wellTypeList = QpcrWellType.HRMCalibrationPlate;
                    break;
                case ProtocolType.UserDefined:
                case ProtocolType.NULL:
                default:
                    wellTypeList = QpcrWellType.QuantitativePCR;
                    break;
            }
            // Well types listed in the protocol's WellTypeFilters are removed. NO_RT is appended
            // last only when the set model requests it and the filters do not exclude it.
            var wellType = wellTypeList.Where(well => !PlateProtocolModel.WellTypeFilters.Contains(well)).ToList();
            if (m_plateRunScreenSetModel.SpecificWellType == SpecificWellType.NO_RT &&
                !PlateProtocolModel.WellTypeFilters.Contains(QpcrWellType.NO_RT))
            {
                wellType.Add(QpcrWellType.NO_RT);
            }
            // m_updateSelectedWell is false only across the WellTypes assignment, so anything that
            // reacts to that assignment sees it cleared.
            m_updateSelectedWell = false;
            WellTypes = new ReadOnlyCollection<QpcrWellType>(wellType);
            m_updateSelectedWell = true;
        }

        /// <summary>
        /// set normalizer to well type
        /// </summary>
        /// <param name="dyeName">dye name</param>
        /// <param name="isNormalizerDye">normalizer</param>
        private void AssignNormalizerDye(string dyeName, bool isNormalizerDye)
        {
            // While m_isShowingActiveWellInfo is set, nothing is written to the wells and no undo
            // action is opened.
            if (m_isShowingActiveWellInfo)
            {
                return;
            }

            int index = -1;

            var undoManager = m_experimentService.GetUndoRedoManager(Key, "PlateSetup");
            // StartAction and EndAction bracket SetNormalizer, so the well change is grouped as
            // one undo action.
            undoManager.StartAction();

            // The path index from the dye name is passed to SetNormalizer when the dye is checked;
            // -1 is passed when it is unchecked.
            index = PlateSetupScreenModel.PlateProtocol.GetDefaultDyeIndex(dyeName);

            // GetPathTarget always returns null here, so normalizerDyeName is always the dye name.
            string targetpath = GetPathTarget(index);
            if (string.IsNullOrEmpty(targetpath) || targetpath == m_noneDye)
            {
                targetpath = string.Empty;
            }
            string normalizerDyeName = string.IsNullOrEmpty(targetpath) ? dyeName : targetpath;
            if (isNormalizerDye)
            {
                SetNormalizer(normalizerDyeName, index);
            }
            else
            {
                SetNormalizer(normalizerDyeName, -1);
            }

            undoManager.EndAction();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Reset default optical path list to default values.
        /// </summary>
        private void ResetDefaultOpticalPathListToDefaultValue()
        {
            // The reference dye is cleared first. Then each configured optic has its path
            // assignment cleared and its default optical path reset to the configuration's dye.
            SetReferenceDye(null, null);

            for (int index = 0; index < m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet.Count; index++)
            {
                SetPath(index, null, true);

                m_plateProtocolModel.SetDefaultOpticalPath(index, m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet[index], false);
            }

            //Code to flush empty dyes at the end of explicit dye list

            var emptyNameDyesSelected = m_recentSelectedDyeList.Where(n => string.IsNullOrEmpty(n.DyeName)).ToList();
            // Empty-name dyes are dropped from the shared recent list; GetExplicitDyes adds back
            // only those still assigned to a path.
            for (int x = 0; x < emptyNameDyesSelected.Count; x++)
            {
                m_recentSelectedDyeList.Remove(emptyNameDyesSelected[x]);
            }


            // All settings are rebuilt from the configuration's OpticSet, which needs at least six
            // entries for the loop below.
            UpdateNewDefaultOpticalPathList(m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet);
        }

        /// <summary>
        /// Replaces every dye setting with a new one. m_dyeSettings must already exist, because
        /// there is no null check. Each Dye is taken from the list passed in, while GetExplicitDyes
        /// still reads the protocol's DefaultOpticalPathList.
        /// </summary>
        private void UpdateNewDefaultOpticalPathList(IList<DyeInfo> defaultOpticalPathList)
        {
            var undoManager = m_experimentService.GetUndoRedoManager(Key, "PlateSetup");

            foreach (var dyeSetting in m_dyeSettings)
            {
                dyeSetting.PropertyChanged -= DyeSettingInfo_PropertyChanged;
                undoManager.Unregister(dyeSetting);
            }

            m_dyeSettings.Clear();

            for (int index = 0; index < 6; index++)
            {
                var dyeSetting = new DyeSettingInfo(PlateProtocolModel.AriaMxDyeConfiguration)
                {
                    ExperimentService = m_experimentService,
                    Key = Key,
                    PathIndex = index,
                    Dyes = GetExplicitDyes(index),
                    Dye = defaultOpticalPathList[index]
                };
                if (dyeSetting != null)
                {
                    dyeSetting.PropertyChanged += DyeSettingInfo_PropertyChanged;
                    m_dyeSettings.Add(dyeSetting);
                    undoManager.Register(dyeSetting);
                }
            }
        }
        /// <summary>
        /// Updates the settings in place. A setting is replaced only when the new path dye differs
        /// or is null. Matching settings keep their object and undo registration. Stopping at the
        /// shorter list leaves the remaining paths untouched; for example, four entries against six
        /// settings leave paths 4 and 5 as they are.
        /// </summary>
        private void UpdateDefaultOpticalPathList(IList<DyeInfo> defaultOpticalPathList)
        {
            var undoManager = m_experimentService.GetUndoRedoManager(Key, "PlateSetup");

            for (int index = 0; index < m_dyeSettings.Count; index++)
            {
                if (defaultOpticalPathList.Count <= index)
                {
                    return;
                }

                var dyeSetting = m_dyeSettings[index];
                // A null entry forces a replacement even when the setting's Dye is already null.
                if (defaultOpticalPathList[index] == null || dyeSetting.Dye != defaultOpticalPathList[index])
                {
                    dyeSetting.PropertyChanged -= DyeSettingInfo_PropertyChanged;
                    undoManager.Unregister(dyeSetting);

                    var dySetting = new DyeSettingInfo(PlateProtocolModel.AriaMxDyeConfiguration)
                    {
                        ExperimentService = m_experimentService,
                        Key = Key,
                        PathIndex = index,
                        Dyes = GetExplicitDyes(index),
                        Dye = defaultOpticalPathList[index]
                    };
                    if (dySetting != null)
                    {
                        dySetting.PropertyChanged += DyeSettingInfo_PropertyChanged;
                        // RemoveAt followed by Insert at the same index keeps path order, so
                        // observers of the collection see one removal and one addition.
                        m_dyeSettings.RemoveAt(index);
                        m_dyeSettings.Insert(index, dySetting);
                        undoManager.Register(dySetting);
                    }
                }
                else
                {
                    // Only the choice list is rebuilt, because dyes assigned to other paths may
                    // have changed what this path may offer.
                    dyeSetting.Dyes = GetExplicitDyes(index);
                }
            }
        }

        private string GetPathTarget(int pathIndex)
        {
            return null;
        }

        /// <summary>
        /// This overload always passes false as the third argument, while
        /// ResetDefaultOpticalPathListToDefaultValue passes true.
        /// </summary>
        internal virtual void SetPath(int pathIndex, string assignedDyeName)
        {
            SetPath(pathIndex, assignedDyeName, false);
        }
        #endregion
    }
}
