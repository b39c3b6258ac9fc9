/*
 * Manages well names and targets in the plate-setup well-type panel: it composes and validates
 * custom well names, applies dye and target edits on an optic path to the selected wells, keeps
 * target colours in sync, and undoes an instrument filter-set sync. DyeSettingInfo_PropertyChanged
 * is the central dispatcher; it routes each property change of a path's DyeSettingInfo to SetPath,
 * SetWellType, AssignTarget or UpdateAssignTarget and then publishes event-aggregator events keyed
 * by Key. Most plate edits are wrapped in a StartAction/EndAction pair on the "PlateSetup"
 * undo/redo manager, and bulk well edits are wrapped in ValueIsAdjusting true/false.
 * UpdateDyeSynStatusWithInstrument snapshots the default optical paths into
 * m_defaultOpticPathBeforeSync, and UndoSyncInstrumentFilterSet later compares against that
 * snapshot and clears it.
 */
namespace Agilent.AriaMx.Module.PlateSetup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;   

    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Prism.Events;
    
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Math;
    using Agilent.AriaMx.Module.PlateSetup.Events;
    using Agilent.AriaMx.Module.PlateSetup.Models;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.Util;
    using Agilent.AriaMx.UndoRedo;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.AuditTrailServices;


    /// <summary>
    /// Class WellTypesSettingPanelViewModel.
    /// </summary>
    public partial class WellTypesSettingPanelViewModel : PlateSetupViewModelBase, IDataErrorInfo, INotifyAction
    {
        /// <summary>
        /// Clears the wells in a specific quadrant.
        /// </summary>
        /// <param name="StartColumnBoundIndex">The start column bound index.</param>
        /// <param name="EndColumnBoundIndex">The end column bound index.</param>
        /// <param name="StartRowBoundIndex">The start row bound index.</param>
        /// <param name="EndRowBoundIndex">The end row bound index.</param>
        private void ClearQuadrantWells(int StartColumnBoundIndex, int EndColumnBoundIndex, int StartRowBoundIndex, int EndRowBoundIndex)
        {
            // A start and end column of zero both are read as "the whole plate": every well up to
            // WellCount is cleared, the row bounds are ignored, and the method returns early.
            if (StartColumnBoundIndex == 0 && EndColumnBoundIndex == 0)
            {
                for (int i = 0; i < PlateProtocolModel.WellCount; i++)
                {
                    PlateSetupScreenModel.PlateProtocol[i].Clear();
                }
                return;
            }

            // The quadrant width in columns. The row stride used below is twice this width, so a
            // full plate row is taken to be two quadrant widths wide. For example, columns 6..11
            // give a width of 6 and a stride of 12.
            int columnExpansionFactor = EndColumnBoundIndex - StartColumnBoundIndex + 1;
            // Row-major index of the quadrant's top-left well. For example, StartRow 4,
            // StartColumn 6 and width 6 give 4*2*6+6 = 54.
            int startIndex = StartRowBoundIndex * 2 * columnExpansionFactor + StartColumnBoundIndex;

            for (int loop = StartRowBoundIndex; loop <= EndRowBoundIndex; loop++)
            {
                // Clears the width-many consecutive wells of the current quadrant row.
                for (int index = startIndex; index < (startIndex + columnExpansionFactor); index++)
                {
                    PlateSetupScreenModel.PlateProtocol[index].Clear();
                }

                // Jumps to the start of the next quadrant row. Continuing the example, after row 4
                // this gives 2*6*5+6 = 66, which is one stride (12) past 54.
                startIndex = (2 * columnExpansionFactor * (loop + 1)) + StartColumnBoundIndex;
            }
        }

        /// <summary>
        /// Updates the name of the well.
        /// </summary>
        private void UpdateWellName()
        {
            // Without a protocol model there are no wells to rename.
            if (PlateProtocolModel == null)
            {
                return;
            }

            // The name is the sample name alone, or "sample-replicate" when a biological replicate
            // id is set. For example, "S1" with "2" becomes "S1-2". ValidateWellName(sampleName,
            // id) builds the same string.
            var wellName = m_sampleName;

            try
            {
                // All renames form one undo step. The finally block ensures EndAction is called
                // even when SetWellName throws.
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                
                if (!string.IsNullOrEmpty(m_biologicalReplicateId))
                {                    
                    wellName = string.Format("{0}-{1}", m_sampleName, m_biologicalReplicateId);                    
                }

                SetWellName(wellName);
            }
            finally
            {
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }
        }

        /// <summary>
        /// Sets the name of the well.
        /// </summary>
        /// <param name="wellName">Name of the well.</param>
        internal void SetWellName(string wellName)
        {
            try
            {
                // Raised for the whole loop and lowered in finally, so it is cleared even if a
                // well setter throws.
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                var selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                foreach (var index in selectedWells.Data)
                {
                    // In sample-name batch input mode only the active well is renamed, even if
                    // more wells are selected.
                    if (IsInSampleNameBatchInputMode && index != PlateSetupScreenModel.PlateProtocol.ActiveWellIndex)
                    {
                        continue;
                    }

                    PlateSetupScreenModel.PlateProtocol[index].CustomWellName = wellName;
                }
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        internal void SetWellNamesToDisplay(string wellNamesToDisplay)
        {
            try
            {
                // Same bracketing as SetWellName: raised for the loop and always lowered in
                // finally.
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                var selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                foreach (var index in selectedWells.Data)
                {
                    // Wells with no well type are skipped, so display names are written only to
                    // typed wells.
                    if (PlateSetupScreenModel.PlateProtocol[index].WellType == null)
                    {
                        continue;
                    }

                    PlateSetupScreenModel.PlateProtocol[index].WellNamesToDisplay = wellNamesToDisplay;
                }
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        /// <summary>
        /// Validates the name of the well.
        /// </summary>
        /// <param name="sampleName">Name of the sample.</param>
        /// <param name="biologicalReplicateId">The biological replicate identifier.</param>
        /// <returns>returns True if the well name is valid else return False</returns>
        public bool ValidateWellName(string sampleName, string biologicalReplicateId)
        {
            // Builds the same composite name that UpdateWellName would write, so validation checks
            // the exact string that would be stored.
            string proposedWellName = sampleName;

            if (!string.IsNullOrEmpty(biologicalReplicateId))
            {
                proposedWellName = string.Format("{0}-{1}", sampleName, biologicalReplicateId);
            }

            return ValidateWellName(proposedWellName);
        }
        /// <summary>
        /// Validates the name of the well.
        /// </summary>
        /// <param name="wellName">Name of the well.</param>
        /// <returns>returns True if the well name is valid else return False</returns>
        public bool ValidateWellName(string wellName)
        {
            // A missing model or selection, or an empty name, counts as valid because there is
            // nothing to compare against.
            if (PlateSetupScreenModel == null ||
                 PlateSetupScreenModel.ShallowPlateSelection == null ||
                 string.IsNullOrEmpty(wellName))
            {
                return true;
            }

            var selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

            // With no selected wells nothing can conflict, so the name is valid.
            if (selectedWells.Length <= 0)
            {
                return true;
            }

            // The first selected well's type is only a default. The loop below replaces it with
            // the first considered well of a type other than blank; in batch input mode, with the
            // active well's type.
            IWellType selectedWellType = PlateSetupScreenModel.PlateProtocol[selectedWells[0]].WellType;

            foreach (int index in selectedWells)
            {
                // In batch input mode only the active well takes part in the type check.
                if (IsInSampleNameBatchInputMode && index != PlateSetupScreenModel.PlateProtocol.ActiveWellIndex)
                {
                    continue;
                }

                // The duplicate-name scan below compares other wells against selectedWellType.
                if (selectedWellType == null || selectedWellType == QpcrWellType.BLANK || IsInSampleNameBatchInputMode)
                {
                    selectedWellType = PlateSetupScreenModel.PlateProtocol[index].WellType;
                }
                var protocolWellType = PlateSetupScreenModel.PlateProtocol[index].WellType;
                // Untyped wells are ignored in the type check.
                if (protocolWellType == null)
                {
                    continue;
                }

                // Every other selected well of a type other than blank must have that same type.
                if (protocolWellType != QpcrWellType.BLANK && protocolWellType != selectedWellType)
                {
                    // The message is stored and shown only when a display action is attached. The
                    // result is false either way.
                    if (ShowErrorMessageAction != null)
                    {
                        m_errorMessage = LocalizationManager.GetLocalizedString("WellSampleNameComment");
                        ShowErrorMessageAction(m_errorMessage);
                    }

                    return false;
                }
            }

            // Scans the whole plate for an unselected, typed well that already carries this custom
            // name but has a different type from selectedWellType. The same name on wells of the
            // same type is allowed. For example, an unselected Unknown well named "S1" does not
            // block naming the selected Unknown wells "S1", but it does block the name if they are
            // Standards.
            for (int index = 0; index < PlateSetupScreenModel.PlateProtocol.WellCount; index++)
            {
                IPlateProtocolWell well = PlateSetupScreenModel.PlateProtocol[index];
                if (well.WellType != null &&
                    well.WellType != selectedWellType &&
                    well.CustomWellName == wellName &&
                    !selectedWells.Contains(index))
                {
                    if (ShowErrorMessageAction != null)
                    {
                        m_errorMessage = string.Format(
                            LocalizationManager.GetLocalizedString("SampleNameAlreadyExistMessage"), wellName);
                        ShowErrorMessageAction(m_errorMessage);
                    }

                    return false;
                }
            }

            // A successful check clears any earlier error text.
            m_errorMessage = null;
            return true;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the DyeSettingInfo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void DyeSettingInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender must be a DyeSettingInfo, or the cast throws. Its PathIndex selects the
            // matching entry in m_dyeSettings.
            DyeSettingInfo dyeSettingInfo = (DyeSettingInfo)sender;
            int pathIndex = dyeSettingInfo.PathIndex;
            switch (e.PropertyName)
            {
                case "IsUsed":
                    // Changes raised while m_isShowingActiveWellInfo is set are not applied to the
                    // plate.
                    if (!m_isShowingActiveWellInfo)
                    {
                        try
                        {

                            m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();

                            // Turning a path on converts every selected well typed BLANK or NULL
                            // to UNKNOWN, because a used dye path needs a non-blank well.
                            if (dyeSettingInfo.IsUsed)
                            {
                                IntegerVector selectedWells = m_shallowPlateSelectionModel.GetSelectedWells();

                                IntegerVector wells = new IntegerVector();
                                foreach (int index in selectedWells)
                                {
                                    if (m_plateProtocolModel[index].WellType == QpcrWellType.BLANK || m_plateProtocolModel[index].WellType == QpcrWellType.NULL)
                                    {
                                        wells.Add(index);
                                    }
                                }

                                if (wells.Length > 0)
                                {
                                    SetWellType(QpcrWellType.UNKNOWN, wells);
                                    // M0036024: Update the associated well in min-map by calling the bound event
                                    m_eventAggregator.GetEvent<UpdateMinimapWellsEvent>().Publish(Key);
                                }

                                // If the panel's well type was blank, it becomes Unknown and
                                // configuration is enabled. IsNormalizerDye is then cleared on
                                // every normalizer entry from index 1 on, with
                                // DyeData_PropertyChanged unhooked around each assignment so the
                                // handler does not react to these resets.
                                if (m_selectedWellType == QpcrWellType.BLANK)
                                {
                                    m_selectedWellType = QpcrWellType.UNKNOWN;
                                    RaisePropertyChanged(() => SelectedWellType);
                                    IsConfigurationEnabled = true;

                                    if (m_normalizerDyes2 != null)
                                    {
                                        for (int i = 1; i < m_normalizerDyes2.Count; i++)
                                        {
                                            m_normalizerDyes2[i].PropertyChanged -= DyeData_PropertyChanged;
                                            m_normalizerDyes2[i].IsNormalizerDye = false;
                                            m_normalizerDyes2[i].PropertyChanged += DyeData_PropertyChanged;
                                        }
                                    }
                                }
                            }

                            string dyeName = string.Empty;
                            // When the path is used, its label is the target name if one is set,
                            // otherwise the dye's name. A target name that fails
                            // ValidateTargetSelection switches the path off instead of labelling
                            // it.
                            if (m_dyeSettings[pathIndex].IsUsed)
                            {
                                string targetName = m_dyeSettings[pathIndex].TargetName;

                                // Make sure the target name is valid given the other target names
                                if (targetName != null && !ValidateTargetSelection(targetName, pathIndex))
                                {
                                    m_dyeSettings[pathIndex].IsUsed = false;
                                }
                                else
                                {
                                    if(string.IsNullOrEmpty(targetName) && m_dyeSettings[pathIndex].Dye != null)
                                    {
                                        dyeName = m_dyeSettings[pathIndex].Dye.DyeName;
                                    }
                                    else if (!string.IsNullOrEmpty(targetName))
                                    {
                                        dyeName = targetName;
                                    }
                                    SetPath(pathIndex, dyeName);
                                }

                                // Target-name editing is enabled only on a used path that is also
                                // enabled.
                                if (m_dyeSettings[pathIndex].IsEnabled)
                                {
                                    m_dyeSettings[pathIndex].IsTargetNameEnabled = true;
                                }
                            }
                            else
                            {
                                // An unused path has its label cleared by passing null to SetPath.
                                dyeName = null;
                                SetPath(pathIndex, dyeName);
                            }

                        }
                        finally
                        {
                            // We need to send this message because SetWellType only raises
                            // the ActiveWellChanged event if the the active well was affected.
                            UpdateActiveWellSelection();
                            // Runs in finally, so listeners hear about the path even if the update
                            // above failed part-way.
                            m_eventAggregator.GetEvent<SelectedWellDyeChangedEvent>().Publish(new KeyValuePair<string, DyeSettingInfo>(Key, m_dyeSettings[pathIndex]));
                            // An audit entry is written only in compliance mode with an audit
                            // service present. It records the dye name and the new IsUsed state.
                            if (ApplicationConfigurations.InComplianceMode)
                                if (AuditTrailService != null)
                                {
                                    AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.DYE, AuditPropertyType.AddDye, m_dyeSettings[pathIndex].Dye.DyeName.ToString(), m_dyeSettings[pathIndex].IsUsed, TwoStateMode.NONE));
                                }
                            // Closes the undo step last, after all events and audit entries, so
                            // they stay inside the same action.
                            m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                        }
                    }
                    break;
                case "Dye":
                    if (!m_isShowingActiveWellInfo)
                    {
                        if (ValidateDyeSelection(m_dyeSettings[pathIndex].Dye, pathIndex))
                        {
                            // Read before AssignTarget, so the comparison below uses the reference
                            // index from before the reassignment.
                            int currentReferenceIndex = PlateProtocolModel.ReferenceDyeIndex;
                            // updateDefaultPath is true here, so the new dye is also written into
                            // the optic module or default optical path.
                            AssignTarget(true, m_selectPath, pathIndex);
                            if (pathIndex == currentReferenceIndex)
                            {
                                m_eventAggregator.GetEvent<UpdateReferenceListEvent>().Publish(new KeyValuePair<string, string>(Key, m_dyeSettings[pathIndex].Dye.DyeName));
                            }
                            // Refreshes every path's dye list through GetExplicitDyes. When
                            // validating against the instrument, it also flags each named dye that
                            // lies outside the instrument filter set.
                            for (int i = 0; i < m_dyeSettings.Count; i++)
                            {
                                m_dyeSettings[i].Dyes = GetExplicitDyes(i);
                                if (IsValidateWithInstrument && !string.IsNullOrEmpty(m_dyeSettings[i].Dye.DyeName))
                                {
                                    m_dyeSettings[i].IsNotInInstrumentFilterSet = !m_dyeSettings[i].Dye.IsInInstrumentFilterSet;
                                }
                            }
                            if (IsValidateWithInstrument)
                            {
                                CheckDyeIndex();
                                MatchDyeSettingsWithFilterSet();
                            }

                            // When run data from an instrument is present, dye settings are
                            // matched again. If both conditions hold,
                            // MatchDyeSettingsWithFilterSet runs twice.
                            if (m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                            {
                                MatchDyeSettingsWithFilterSet();
                            }
                            m_eventAggregator.GetEvent<SelectedWellDyeChangedEvent>().Publish(new KeyValuePair<string, DyeSettingInfo>(Key, m_dyeSettings[pathIndex]));
                        }
                        else
                        {
                            // A rejected dye only produces a message; this code does not revert
                            // the selection.
                            if (ShowErrorMessageAction != null)
                                ShowErrorMessageAction(string.Format(LocalizationManager.GetLocalizedString("AssignTargetErrorDyeSelected"), m_dyeSettings[pathIndex].Dye.DyeName));
                        }
                    }
                    break;
                case "TargetName":
                    // Target-name edits are handled in UpdateAssignTarget, which registers and
                    // validates the new target.
                    UpdateAssignTarget(pathIndex);
                    break;
                case "TargetColor":
                    try
                    {
                        m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();

                        // The colour event is skipped while m_suppressUpdateTargetColorEvent is
                        // set.
                        if (!m_suppressUpdateTargetColorEvent)
                        {
                            // The name sent with the colour event is the target name, otherwise
                            // the assigned dye name, otherwise the dye's ToString().
                            string targetName = string.Empty;
                            if (string.IsNullOrEmpty(dyeSettingInfo.TargetName))
                            {
                                targetName = string.IsNullOrEmpty(dyeSettingInfo.AssignedDyeName) ? dyeSettingInfo.Dye.ToString() : dyeSettingInfo.AssignedDyeName;
                            }
                            else
                            {
                                targetName = dyeSettingInfo.TargetName;
                            }
                            // Published with the selected plate index so listeners can locate the
                            // target on that plate.
                            m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Publish(new KeyValuePair<string, Tuple<int, string>>(Key,
                                                                                                                                      new Tuple<int, string>(m_selectedPlateIndex, targetName)));

                        }
                    }
                    finally
                    {
                        m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Assigns the target.
        /// </summary>
        /// <param name="updateDefaultPath">if set to <c>true</c> [update default path].</param>
        /// <param name="selectPath">if set to <c>true</c> the optic path is selected.</param>
        /// <param name="pathIndex">Index of the path.</param>
        private void AssignTarget(bool updateDefaultPath, bool selectPath, int pathIndex)
        {
            // Outside undo/redo, selectPath marks the path as used. During undo/redo the path is
            // left alone and only the active-well selection is refreshed.
            if (!m_isPerformingUndoRedo)
            {
                if (selectPath)
                {
                    m_dyeSettings[pathIndex].IsUsed = true;
                }
            }
            if (m_isPerformingUndoRedo)
            {
                UpdateActiveWellSelection();
            }


            string targetName;
            // Despite its name, this holds the path's target name. When it is empty, the
            // TargetName is reset to string.Empty and the dye's own name becomes the label.
            string dye = m_dyeSettings[pathIndex].TargetName;
            DyeInfo dyeInfo = m_dyeSettings[pathIndex].Dye;
            if (string.IsNullOrEmpty(dye))
            {
                targetName = null;
                dye = string.Empty;
                m_dyeSettings[pathIndex].TargetName = string.Empty;
            }
            targetName = string.IsNullOrEmpty(dye) ? m_dyeSettings[pathIndex].Dye.DyeName : dye;

            // With updateDefaultPath, a protocol synchronous with the optic set gets the dye as
            // the optic module for this path and as the filter set's preferred dye. Otherwise the
            // protocol's default optical path is set directly.
            if (updateDefaultPath && PlateProtocolModel.IsSynchronousWithOpticSet)
            {
                PlateProtocolModel.AriaMxDyeConfiguration.SetOpticModule(pathIndex, dyeInfo);
                dyeInfo.FilterSet.PreferredDye = dyeInfo;
            }
            else if (updateDefaultPath && !PlateProtocolModel.IsSynchronousWithOpticSet)
            {
                PlateProtocolModel.SetDefaultOpticalPath(pathIndex, dyeInfo, true);
            }

            // Only used paths get a label; unused paths get null.
            if (m_dyeSettings[pathIndex].IsUsed)
            {
                SetPath(pathIndex, targetName);
            }
            else
            {
                SetPath(pathIndex, null);
            }
        }

        /// <summary>
        /// Updates the assign target.
        /// </summary>
        /// <param name="pathIndex">Index of the path.</param>
        private void UpdateAssignTarget(int pathIndex)
        {
            try
            {
                if (!m_isShowingActiveWellInfo)
                {
                    // The text just typed into the target box, with null read as empty.
                    String previousText = m_dyeSettings[pathIndex].TargetName ?? String.Empty;

                    IPlateProtocolWell activeWell = PlateProtocolModel.GetActiveWell();
                    if (activeWell != null)
                    {
                        // If the active well's path has no assigned dye name, or the text equals
                        // that name, the box is cleared and the method returns without creating a
                        // target and without opening an undo step.
                        if (String.IsNullOrEmpty(activeWell[pathIndex].AssignedDyeName) || (previousText.Equals(activeWell[pathIndex].AssignedDyeName)))
                        { 
                            m_dyeSettings[pathIndex].TargetName = string.Empty;
                            return;
                        }
                    }

                    // Registers the text as a target in the dye configuration. A null result ends
                    // the method with no further change.
                    TargetInfo targetInfo = PlateProtocolModel.AriaMxDyeConfiguration.AddTarget(previousText);
                
                    if (targetInfo != null)
                    {
                        string message = null;
                        String targetName = targetInfo.ToString();
                        // A target already used by another path gives
                        // AssignTargetErrorDyeSelected. A name that TargetExistDyeConfiguration
                        // reports gives AssignTargetErrorDyeExist.
                        if (ValidateTargetSelection(targetName, pathIndex))
                        {
                            if (TargetExistDyeConfiguration(targetName))
                            {
                                message = string.Format(LocalizationManager.GetLocalizedString("AssignTargetErrorDyeExist"), targetName);
                            }
                        }
                        else
                        {
                            message = string.Format(LocalizationManager.GetLocalizedString("AssignTargetErrorDyeSelected"), targetName);
                        }

                        // When the target is accepted, the path takes the target name and the
                        // target takes the path's colour string. When it is rejected, the target
                        // just added is removed again, the message is shown, and the box is
                        // cleared.
                        if (message == null)
                        {
                            m_dyeSettings[pathIndex].TargetName = targetName;
                            targetInfo.TargetBrushString = m_dyeSettings[pathIndex].TargetColor.ToString();
                            m_eventAggregator.GetEvent<SelectedWellDyeChangedEvent>().Publish(new KeyValuePair<string, DyeSettingInfo>(Key, m_dyeSettings[pathIndex]));
                        }
                        else
                        {
                            PlateProtocolModel.AriaMxDyeConfiguration.RemoveTarget(targetInfo);
                            if (ShowErrorMessageAction != null)
                            {
                                ShowErrorMessageAction(message);
                            }
                            m_dyeSettings[pathIndex].TargetName = string.Empty;
                        }

                        // In both cases the path is reassigned in its own undo step.
                        // updateDefaultPath is false, so the default optic path is left untouched.
                        m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                        AssignTarget(false, true, pathIndex);
                        m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
                    }
                }
            }
            catch { }
        }
        
        /// <summary>
        /// To notify the wellTypesPanel of target color changes
        /// </summary>
        /// <param name="dyeName">dye name</param>
        public void UpdateDyeColor(string dyeName)
        {
            // Optic dye color sync f/w target color
            var nameSame = DyeSettings.Where(d => d.Dye.DyeName == dyeName);
            // The name is first matched against dye names. If it is found both on a panel path and
            // in the configuration's dyes, that path takes the configured dye brush colour and the
            // method ends.
            var dyeSame = PlateProtocolModel.AriaMxDyeConfiguration.Dyes.Where(p => p.DyeName == dyeName);
            if (nameSame.Count() > 0 && dyeSame.Count() > 0)
            {
                nameSame.First().TargetColor = ShareResources.GetColor(dyeSame.First().DyeBrush.ToString());
                return;
            }
            // Otherwise the name is treated as a target name. A matching panel path takes the
            // target's brush colour. A target with no panel path triggers the event below, and a
            // name found nowhere changes nothing.
            var targetSame = DyeSettings.Where(d => d.TargetName == dyeName);
            var targetInfo = PlateProtocolModel.AriaMxDyeConfiguration.Targets.Where(p => p.TargetName == dyeName);
            if (targetSame.Count() > 0 && targetInfo.Count() > 0)
            {
                targetSame.First().TargetColor = ShareResources.GetColor(targetInfo.First().TargetBrushString);
            }            
            else if (targetSame.Count() == 0 && targetInfo.Count() > 0)
            {
                // The selected target name exists in PredefinedWarehouse but not in wellTypesPanel -> new added target and it's unselected
                // set the updated target name color to "transparent"
                m_eventAggregator.GetEvent<UpdateTargetColorEvent>().Publish(new KeyValuePair<string, Tuple<int, string>>(Key,
                                                                                                                                new Tuple<int, string>(m_selectedPlateIndex, dyeName)));
            }
        }

        /// <summary>
        /// This function invokes all required methods to check the wells mapping against the instrument set. 
        /// </summary>
        /// <param name="dyeList">dye manager list</param>
        /// <param name="autoSyncFilterSetWithInstrument">if set to <c>true</c> unchecked dyes are synchronized automatically.</param>
        private void UpdateDyeSynStatusWithInstrument(List<int> dyeList, bool autoSyncFilterSetWithInstrument)
        {
            // With an invalid filter set only the dye index is checked. No snapshot is taken and
            // no dyes are added.
            if (!ValidateFilterSet(dyeList))
            {
                CheckDyeIndex();
                return;
            }

            // Snapshot of the default optical paths before any dye is added.
            // UndoSyncInstrumentFilterSet compares against it and then clears it.
            m_defaultOpticPathBeforeSync.Clear();
            for (int index = 0; index < m_plateProtocolModel.DefaultOpticalPathList.Count; index++)
            {
                m_defaultOpticPathBeforeSync.Add(m_plateProtocolModel.DefaultOpticalPathList[index]);
            }

            // For each instrument module number, zero and numbers unknown to the configuration's
            // filter sets are skipped. Modules that some path's dye list already offers are
            // skipped too, and only the remaining modules are added via AddDye.
            foreach (int filterNumber in dyeList)
            {
                // To remove 00000 fliterset
                if (filterNumber != 0 && DyeConfiguration.AriaMxDyeConfiguration.Filtersets.Any(f => f.ModuleNumber == filterNumber))
                {
                    if (DyeSettings.Any(d => d.Dyes.Any(f => f != null && f.FilterSet.ModuleNumber == filterNumber)))
                    {
                        continue;
                    }
                    else
                    {
                        AddDye(filterNumber);
                    }
                }
            }

            // Unchecked dyes are synchronised only on request. CheckDyeIndex then runs last on
            // this path, as it does on the early-return path.
            if(autoSyncFilterSetWithInstrument)
            {
                AutoSyncUncheckedDye(dyeList);                
            }

            CheckDyeIndex();
        }

        #region Undo Redo

        /// <summary>
        /// Undoes the synchronize instrument filter set.
        /// </summary>
        private void UndoSyncInstrumentFilterSet()
        {
            // The flag blocks re-entry while paths are being changed below. It is set here and
            // cleared at the end.
            if (m_isUndoSyncOpticModule)
                return;

            m_isUndoSyncOpticModule = true;

            DyeInfo dyeInfo;
            int counter = 0;

            {
                // beforeEmptyDyes counts unnamed entries in the optic set. Unnamed default-path
                // slots beyond that count were emptied by the sync and are refilled with
                // GetDyeInfoToReplace.
                int beforeEmptyDyes = m_plateProtocolModel.AriaMxDyeConfiguration.OpticSet.Where(n => string.IsNullOrEmpty(n.DyeName)).Count();

                // Empty optical-path slots (fewer than six optic modules) are skipped here and below.
                int afterEmptyDyes = m_plateProtocolModel.DefaultOpticalPathList.Where(n => n != null && string.IsNullOrEmpty(n.DyeName)).Count();

                // With fewer than six snapshot entries, only the surplus empty slots are refilled,
                // and only when empties grew. The loop walks from the end, and counter skips the
                // first beforeEmptyDyes empties it meets. For example, with 1 before and 3 after,
                // the empty slot nearest the end is kept and the other two are refilled.
                if (m_defaultOpticPathBeforeSync.Count < 6)
                {
                    if (afterEmptyDyes > beforeEmptyDyes)
                    {
                        for (int index = m_plateProtocolModel.DefaultOpticalPathList.Count - 1; index >= 0; index--)
                        {
                            dyeInfo = m_plateProtocolModel.DefaultOpticalPathList[index];
                            if (dyeInfo != null && string.IsNullOrEmpty(dyeInfo.DyeName))
                            {
                                counter++;

                                if (counter > beforeEmptyDyes)
                                {
                                    DyeInfo dye = GetDyeInfoToReplace();
                                    ChangeDefaultOpticalPathData(index, (int)dye.FilterSet.ModuleNumber);
                                }
                            }
                        }
                    }                    
                }                
                else
                {
                        // With a full snapshot, the forward pass also restores each slot whose dye
                        // name differs from the snapshot. It uses the snapshot's module number, or
                        // a replacement dye when the snapshot slot was empty.
                        for (int index = 0; index < m_plateProtocolModel.DefaultOpticalPathList.Count; index++)
                        {
                            dyeInfo = m_plateProtocolModel.DefaultOpticalPathList[index];
                            if (dyeInfo != null && string.IsNullOrEmpty(dyeInfo.DyeName))
                            {
                                counter++;

                                if (counter > beforeEmptyDyes)
                                {
                                    DyeInfo dye = GetDyeInfoToReplace();
                                    ChangeDefaultOpticalPathData(index, (int)dye.FilterSet.ModuleNumber);
                                }
                            }
                            else if (dyeInfo != null && m_defaultOpticPathBeforeSync.Count >= index 
                                && m_plateProtocolModel.DefaultOpticalPathList[index].DyeName != m_defaultOpticPathBeforeSync[index].DyeName)
                            {
                                if (string.IsNullOrEmpty(m_defaultOpticPathBeforeSync[index].DyeName))
                                {
                                    DyeInfo dye = GetDyeInfoToReplace();
                                    ChangeDefaultOpticalPathData(index, (int)dye.FilterSet.ModuleNumber);
                                }
                                else
                                {
                                    ChangeDefaultOpticalPathData(index, (int)m_defaultOpticPathBeforeSync[index].FilterSet.ModuleNumber);
                                }
                            }
                        }
                }
          

                
            }            

            // Pushes the corrected list back, then clears the snapshot so a later undo cannot
            // reuse it.
            UpdateDefaultOpticalPathList(m_plateProtocolModel.DefaultOpticalPathList);
            m_defaultOpticPathBeforeSync.Clear();

            // Releases the re-entry guard set at the start.
            m_isUndoSyncOpticModule = false;

        }
        #endregion
    }
}
