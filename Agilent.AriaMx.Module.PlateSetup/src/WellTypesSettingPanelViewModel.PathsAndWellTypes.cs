namespace Agilent.AriaMx.Module.PlateSetup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Math;
    using Agilent.AriaMx.Model.Analysis.Results;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.Module.PlateSetup.Models;
    using Agilent.AriaMx.UndoRedo;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// WellTypesSettingPanelViewModel This class implements the ViewModel for the WellTypesSetting box .
    /// </summary>
    /// <seealso cref="PlateSetupViewModelBase" />
    /// <seealso cref="IDataErrorInfo" />
    public partial class WellTypesSettingPanelViewModel : PlateSetupViewModelBase, IDataErrorInfo, INotifyAction
    {
        #region Protected methods
        /// <summary>
        /// Sets the path.
        /// </summary>
        /// <param name="pathIndex">Index of the path.</param>
        /// <param name="assignedDyeName">The assigned dye.</param>
        /// <param name="changeAll">Flag indicating whether to set the path to all wells</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        protected void SetPath(int pathIndex, string assignedDyeName, bool changeAll)
        {
            try
            {
                // ValueIsAdjusting stays true for the whole batch and is reset in finally, even if
                // a well update throws.
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                if (changeAll)
                {
                    PlateSetupScreenModel.PlateProtocol.ChangeAll((well) =>
                        {
                            SetPathForWell(well, pathIndex, assignedDyeName);
                        });
                }
                else
                {
                    var wellsToSet = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                    PlateSetupScreenModel.PlateProtocol.SetWells(wellsToSet, (well) =>
                        {
                            SetPathForWell(well, pathIndex, assignedDyeName);
                        });

                }
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        /// <summary>
        /// Set the dye for a well.
        /// </summary>
        /// <param name="well">Well.</param>
        /// <param name="pathIndex">PathIndex.</param>
        /// <param name="assignedDyeName">Dye to set.</param>
        protected virtual void SetPathForWell(IPlateProtocolWell well, int pathIndex, string assignedDyeName)
        {
            // Wells with no well type are skipped; a dye is only stored for typed wells.
            if (well.WellType != null)
            {
                well[pathIndex].AssignedDyeName = assignedDyeName;
                // A well that loses its dye on a normalizing path also loses that path's
                // normalizer mark, so the mark never points at an empty path.
                if (assignedDyeName == null && well.IsNormalizingProbe(pathIndex))
                {
                    // Setting normalizer dyes to default
                    // if the well is normalizing probe then it is marked as normalizer dye.
                    well.NormalizerDyesIndexes[pathIndex] = -1;
                }

                // Without a dye the path has no quantity, so any earlier value is replaced by NaN.
                if (string.IsNullOrEmpty(assignedDyeName))
                {
                    well[pathIndex].InitialQuantity = Double.NaN;
                }
            }
        }

        /// <summary>
        /// Set the dye for a well.
        /// </summary>
        /// <param name="wellIndex">Well Index.</param>
        /// <param name="pathIndex">PathIndex.</param>
        /// <param name="assignedDyeName">Dye to set.</param>
        protected void SetPathForWell(int wellIndex, int pathIndex, string assignedDyeName)
        {
            IPlateProtocolWell well = PlateSetupScreenModel.PlateProtocol[wellIndex];
            SetPathForWell(well, pathIndex, assignedDyeName);
        }

        /// <summary>
        /// Sets the normalizer for the selected wells.
        /// </summary>
        /// <param name="assignedDyeName">Name of the assigned dye.</param>
        /// <param name="pathIndex">Index of the path.</param>
        internal virtual void SetNormalizer(string assignedDyeName, int pathIndex)
        {
            SetNormalizer(assignedDyeName, pathIndex, false);
        }

        /// <summary>
        /// Sets the normalizer for the selected wells.
        /// </summary>
        /// <param name="assignedDyeName">Name of the assigned dye.</param>
        /// <param name="pathIndex">Index of the path.</param>
        /// <param name="changeAll">if set to <c>true</c> [change all].</param>
        protected void SetNormalizer(string assignedDyeName, int pathIndex, bool changeAll)
        {
            try
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                if (changeAll)
                {
                    PlateSetupScreenModel.PlateProtocol.ChangeAll((well) =>
                        {
                            SetNormalizerForWell(assignedDyeName, pathIndex, well);
                        });
                }
                else
                {
                    var wellsToSet = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                    PlateSetupScreenModel.PlateProtocol.SetWells(wellsToSet, (well) =>
                        {
                            SetNormalizerForWell(assignedDyeName, pathIndex, well);
                        });
                }
                
                // Both events are published after all wells are updated, so listeners see the
                // finished normalizer state.
                m_eventAggregator.GetEvent<UpdateReferenceListEvent>().Publish(new KeyValuePair<string, string>(Key, null));

                m_eventAggregator.GetEvent<NormalizerDyeChangedEvent>().Publish(new KeyValuePair<string, bool>(Key, true));
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        /// <summary>
        /// Sets the normalizer to the well.
        /// </summary>
        /// <param name="assignedDyeName">Name of the assigned dye.</param>
        /// <param name="pathIndex">Index of the path.</param>
        /// <param name="well">The well.</param>
        protected virtual void SetNormalizerForWell(string assignedDyeName, int pathIndex, IPlateProtocolWell well)
        {
            if (well.WellType == null)
            {
                return;
            }

            // pathIndex -1 together with the None dye clears every normalizer mark in the well.
            if ((assignedDyeName == m_noneDye) && (pathIndex == -1))
            {
                // Clearing all normalizer dyes in each well.
                for (int i = 0; i < well.NormalizerDyesIndexes.Count; i++)
                {
                    well.NormalizerDyesIndexes[i] = -1;
                }
            }
            else if (pathIndex == -1)
            {
                // This triggers when Well type gets changed and the well is normalized probe.
                // The first dye with same dyename is set as normalizer
                int defaultDyeIndex = PlateSetupScreenModel.PlateProtocol.GetDefaultDyeIndex(assignedDyeName);
                // A normalizer mark holds its own path index; -1 means the path is not a
                // normalizer.
                well.NormalizerDyesIndexes[defaultDyeIndex] = defaultDyeIndex;
            }
            else
            {
                well.NormalizerDyesIndexes[pathIndex] = pathIndex;
            }

            // The dye is stored only if the path has none, so an existing dye on a normalizer path
            // is kept.
            if (pathIndex >= 0 && string.IsNullOrEmpty(well[pathIndex].AssignedDyeName))
            {
                well[pathIndex].AssignedDyeName = assignedDyeName;
            }
        }

        #endregion

        #region Internal Methods
        
        /// <summary>
        /// Validates the dye selection.
        /// </summary>
        /// <param name="dye">The dye.</param>
        /// <param name="pathIndex">Index of the path.</param>
        /// <returns>
        /// return true if selection is valid otherwise return false
        /// </returns>
        internal bool ValidateDyeSelection(DyeInfo dye, int pathIndex)
        {
            // A dye is valid for a path when it is not a default optical path dye at all, or when
            // its default position is this same path.
            return (!this.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Contains(dye) ||
                    this.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.IndexOf(dye) == pathIndex) ? true : false;
        }

        #endregion

        #region private methods

        /// <summary>
        /// validate the selected target for
        ///   whether target name already exist for other optical path/dye.
        /// </summary>
        /// <param name="targetName">The target name.</param>
        /// <param name="pathIndex">Index of the path.</param>
        /// <returns>return true if selection is valid otherwise return false
        /// </returns>
        private bool ValidateTargetSelection(string targetName, int pathIndex)
        {
            int existingPathIndex = this.PlateSetupScreenModel.PlateProtocol.GetPathForAssignedDye(targetName);
            // A target name is valid when no path uses it yet (-1) or only the same path does.
            return (existingPathIndex == -1 || existingPathIndex == pathIndex) ? true : false;
        }

        /// <summary>
        /// Targets the exist dye configuration.
        /// </summary>
        /// <param name="targetName">Name of the target.</param>
        /// <returns>True if the dye with the targetName is present in the dye configuration list. otherwise returns false.</returns>
        private bool TargetExistDyeConfiguration(string targetName)
        {
            // Any missing link in the chain means no configuration to search, so the name is
            // treated as not found.
            if (this.PlateSetupScreenModel == null ||
                this.PlateSetupScreenModel.PlateProtocol == null ||
                this.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration == null ||
                this.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.Dyes == null)
            {
                return false;
            }

            return this.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.Dyes.Any(n => n.DyeName == targetName);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the type of the active well.
        /// </summary>
        /// <value>
        /// The type of the active well.
        /// </value>
        public virtual IWellType ActiveWellType
        {
            get
            {
                if ((this.PlateSetupScreenModel != null)
                    && (this.PlateSetupScreenModel.PlateProtocol != null)
                    && this.PlateSetupScreenModel.PlateProtocol.ActiveWellIndex >= 0
                    && this.PlateSetupScreenModel.PlateProtocol[this.PlateSetupScreenModel.PlateProtocol.ActiveWellIndex].WellType != null)
                {
                    return this.PlateSetupScreenModel.PlateProtocol[this.PlateSetupScreenModel.PlateProtocol.ActiveWellIndex].WellType;
                }
                else
                {
                    // Without an active typed well, BLANK is reported, never null.
                    return QpcrWellType.BLANK;
                }
            }
        }
        #endregion

        /// <summary>
        /// Updates the target name visibility status.
        /// </summary>
        private void UpdateTargetNameVisibilityStatus()
        {
            for (int i = 0; i < PlateProtocolModel.DefaultOpticalPathList.Count; i++)
            {
                // Update the Name of the target if it is changed
                if (DyeSettings != null)
                {
                    DyeSettings[i].IsTargetNameShowed = this.ShowTargetName;
                }
            }
        }

        /// <summary>
        /// Updates the active well selection.
        /// </summary>
        private void UpdateActiveWellSelection()
        {
            if (this.PlateSetupScreenModel == null || this.PlateSetupScreenModel.PlateProtocol == null)
            {
                return;
            }

            try
            {
                IPlateProtocolWell activeWell = this.PlateSetupScreenModel.PlateProtocol.GetActiveWell();
                // While this flag is set, UpdateSelectedWell returns at once, so filling the panel
                // from the active well does not write back to the plate.
                this.m_isShowingActiveWellInfo = true;

                for (int i = 0; i < PlateProtocolModel.DefaultOpticalPathList.Count; i++)
                {
                    // Removing before adding keeps exactly one subscription per dye setting even
                    // if this method runs again; the finally block removes it.
                    this.DyeSettings[i].PropertyChanged -= this.DyeSettingInfo_PropertyChangedForUndoRedo;
                    this.DyeSettings[i].PropertyChanged += this.DyeSettingInfo_PropertyChangedForUndoRedo;
                }
                
                this.m_biologicalReplicateId = string.Empty;
                this.m_sampleName = string.Empty;
                this.m_wellNamesToDisplay = string.Empty;

            if (activeWell != null)
            {
                if (activeWell.WellType != null)
                {
                    if (m_normalizerDyes2 != null &&
                        m_normalizerDyes2.Count > 0)
                    {
                        // Slot 0 of m_normalizerDyes2 is the None entry, so path i maps to slot i
                        // + 1; the list must hold at least one more entry than
                        // NormalizerDyesIndexes.
                        for (int i = 0; i < activeWell.NormalizerDyesIndexes.Count; i++)
                        {
                            bool value = activeWell.NormalizerDyesIndexes[i] == -1 ? false : true;
                            // The handler is detached around each assignment so refreshing the
                            // display does not feed back into DyeData_PropertyChanged as a user
                            // edit.
                            m_normalizerDyes2[i + 1].PropertyChanged -= this.DyeData_PropertyChanged;
                            m_normalizerDyes2[i + 1].IsNormalizerDye = value;
                            m_normalizerDyes2[i + 1].PropertyChanged += this.DyeData_PropertyChanged;
                        }

                        if (activeWell.HasNormalizingProbe)
                        {
                            // Setting the IsNormalizerDyen and IsEditable properties to know
                            // which all dyes are normalizing probes.
                            // Updating first - assume None dye is added as the first item of NormalizerDye list
                            for (int i = 0; i < activeWell.NormalizerDyesIndexes.Count; i++)
                            {
                                bool value = activeWell.NormalizerDyesIndexes[i] == -1 ? false : true;
                                m_normalizerDyes2[i + 1].PropertyChanged -= this.DyeData_PropertyChanged;
                                m_normalizerDyes2[i + 1].IsNormalizerDye = value;
                                m_normalizerDyes2[i + 1].PropertyChanged += this.DyeData_PropertyChanged;
                            }

                            m_normalizerDyes2[0].PropertyChanged -= this.DyeData_PropertyChanged;
                            m_normalizerDyes2[0].IsEditable = true;
                            m_normalizerDyes2[0].IsNormalizerDye = false;
                            m_normalizerDyes2[0].PropertyChanged += this.DyeData_PropertyChanged;
                        }
                        else
                        {
                            for (int i = 0; i < activeWell.NormalizerDyesIndexes.Count; i++)
                            {
                                m_normalizerDyes2[i + 1].PropertyChanged -= this.DyeData_PropertyChanged;
                                m_normalizerDyes2[i + 1].IsNormalizerDye = false;
                                m_normalizerDyes2[i + 1].PropertyChanged += this.DyeData_PropertyChanged;
                            }

                            // IsEditable is raised, the flag set, then lowered again, so the None
                            // entry shows as chosen but cannot be changed while the well has no
                            // normalizing probe.
                            m_normalizerDyes2[0].PropertyChanged -= this.DyeData_PropertyChanged;
                            m_normalizerDyes2[0].IsEditable = true;
                            m_normalizerDyes2[0].IsNormalizerDye = true;
                            m_normalizerDyes2[0].IsEditable = false;
                            m_normalizerDyes2[0].PropertyChanged += this.DyeData_PropertyChanged;

                            this.SelectedNormalizerDye2 = m_normalizerDyes2[0];
                        }
                        this.RaisePropertyChanged(() => this.NormalizerDyes2);
                        UpdateSelectedNormalizerDye();
                    }

                        this.m_selectedWellType = this.ActiveWellType as QpcrWellType;
                        this.m_wellNamesToDisplay =  activeWell.WellNamesToDisplay;

                        //Gets the the Biological replicate and SampleName from wellnames.
                        //Well name is  SampleName-BiologicalReplicateId
                        //For SYBR-MELT we cannot add BiologicalReplicateId, so to show it as blank in UI, making it as empty.
                        if (activeWell.WellName != activeWell.WellType.Abbreviation)
                        {
                            if ((this.PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.QPCRdsDNABindingDye) ||
                                (this.PlateRunScreenSetModel.OriginalProtocolType == ProtocolType.QPCRdsDNABindingDye))
                            {
                                // In a SYBR Green melt protocol the well name is split at the
                                // first dash: "S1-2" gives sample "S1" and replicate "2"; with no
                                // dash the whole name is the sample and the replicate stays empty.
                                int dashIndex = -1;
                                dashIndex = activeWell.WellName.IndexOf("-");
                                if (dashIndex < 0)
                                {
                                    m_sampleName = activeWell.WellName;
                                }
                                else
                                {
                                    m_sampleName = activeWell.WellName.Substring(0, dashIndex);
                                    m_biologicalReplicateId = activeWell.WellName.Substring(dashIndex + 1);
                                }
                            }
                            else
                            {
                                m_sampleName = activeWell.WellName;
                            }
                        }

                        for (int pathIndex = 0; pathIndex < PlateProtocolModel.DefaultOpticalPathList.Count; pathIndex++)
                        {
                            // An empty optical-path slot (fewer than six optic modules) shows nothing.
                            if (PlateProtocolModel.DefaultOpticalPathList[pathIndex] == null)
                            {
                                continue;
                            }
                            DyeSettings[pathIndex].PropertyChanged -= this.DyeSettingInfo_PropertyChanged;
                            bool IsUsed = !string.IsNullOrEmpty(activeWell[pathIndex].AssignedDyeName);
                            DyeSettings[pathIndex].IsUsed = IsUsed;
                            string dyeName = PlateProtocolModel.DefaultOpticalPathList[pathIndex].DyeName;
                            DyeSettings[pathIndex].AssignedDyeName = dyeName;

                            // A count of exactly 2 means this dye name already appears twice in
                            // the configuration, taken as already used as a target, so no new
                            // target is added for it.
                            int duplicateTargetCount = PlateProtocolModel.AriaMxDyeConfiguration.Dyes.Where(n => n.DyeName == dyeName).Count();
                            if (IsUsed &&
                                dyeName != activeWell[pathIndex].AssignedDyeName &&
                                duplicateTargetCount != 2)  //Set as a target only if the dyeName is not set as target name already.
                            {
                                // A target is shown only when the well's assigned name differs
                                // from the path's default dye name, meaning the user renamed the
                                // path to a target.
                                DyeSettings[pathIndex].TargetName = PlateProtocolModel.AriaMxDyeConfiguration.AddTarget(activeWell[pathIndex].AssignedDyeName).ToString();
                            }
                            else
                            {
                                DyeSettings[pathIndex].TargetName = string.Empty;
                            }

                            // The reference dye path is always shown as used, with no target name,
                            // and is disabled for editing on the next line.
                            if (PlateProtocolModel.ReferenceDyeIndex == pathIndex)
                            {
                                //// reset to index dye in the case when user has mark any targets other than index dye 
                                DyeSettings[pathIndex].IsUsed = true;
                                DyeSettings[pathIndex].TargetName = string.Empty;
                            }

                            DyeSettings[pathIndex].IsEnabled = !(PlateProtocolModel.ReferenceDyeIndex == pathIndex);
                            if (DyeSettings[pathIndex].IsUsed && DyeSettings[pathIndex].IsEnabled)
                            {
                                DyeSettings[pathIndex].IsTargetNameEnabled = true;
                            }
                            else
                            {
                                DyeSettings[pathIndex].IsTargetNameEnabled = false;
                            }

                            DyeSettings[pathIndex].IsTargetNameShowed = ShowTargetName;
                            DyeSettings[pathIndex].PropertyChanged += this.DyeSettingInfo_PropertyChanged;
                        }
                    }
                    else
                    {
                        // First well does not have welltype
                        SetEmptyActiveWell();
                    }
                }
                else
                {
                    // No well is selected
                    SetEmptyActiveWell();
                }

                this.m_errorMessage = null;
                this.RaisePropertyChanged(() => SampleName);
                this.RaisePropertyChanged(() => WellNamesToDisplay);
                this.RaisePropertyChanged(() => BiologicalReplicateId);
                // Configuration is enabled only for a real well type; BLANK and NULL both disable
                // it.
                this.IsConfigurationEnabled = m_selectedWellType != QpcrWellType.BLANK && m_selectedWellType != QpcrWellType.NULL ? true : false;
                this.RaisePropertyChanged(() => SelectedWellType);
            }
            finally
            {
                // The flag is cleared and the undo/redo handlers are detached even if an exception
                // is thrown, so later user edits are handled normally.
                this.m_isShowingActiveWellInfo = false;
                //unregister hadnlers
                for (int i = 0; i < PlateProtocolModel.DefaultOpticalPathList.Count; i++)
                {
                    this.DyeSettings[i].PropertyChanged -= this.DyeSettingInfo_PropertyChangedForUndoRedo;
                }
            }
        }

        /// <summary>
        /// Sets the empty active well
        /// </summary>
        private void SetEmptyActiveWell()
        {
            m_selectedWellType = QpcrWellType.BLANK;

            for (int i = 0; i < PlateProtocolModel.DefaultOpticalPathList.Count; i++)
            {
                // An empty optical-path slot (fewer than six optic modules) has no setting to reset.
                if (DyeSettings != null && DyeSettings[i].Dye != null)
                {
                    // With no active well, only the reference dye path is shown as used.
                    DyeSettings[i].IsUsed = PlateProtocolModel.ReferenceDyeIndex == i;
                    DyeSettings[i].AssignedDyeName = null;
                    // The flag is held only around the target name reset, so clearing it does not
                    // raise a target colour update.
                    m_suppressUpdateTargetColorEvent = true;
                    DyeSettings[i].TargetName = string.Empty;
                    m_suppressUpdateTargetColorEvent = false;
                    DyeSettings[i].IsEnabled = !(PlateProtocolModel.ReferenceDyeIndex == i);
                    DyeSettings[i].IsTargetNameEnabled = false;
                }
            }

            if (m_normalizerDyes2 != null &&
                m_normalizerDyes2.Count > 0)
            {
                m_normalizerDyes2[0].PropertyChanged -= this.DyeData_PropertyChanged;
                m_normalizerDyes2[0].IsEditable = true;
                m_normalizerDyes2[0].IsNormalizerDye = true;
                m_normalizerDyes2[0].IsEditable = false;
                m_normalizerDyes2[0].PropertyChanged += this.DyeData_PropertyChanged;

                this.SelectedNormalizerDye2 = m_normalizerDyes2[0];
            }
        }

        /// <summary>
        /// Updates the selected well.
        /// </summary>
        private void UpdateSelectedWell()
        {
            if (m_isShowingActiveWellInfo)
            {
                return;
            }

            try
            {
                if (this.PlateRunScreenSetModel == null)
                {
                    return;
                }
                // StartAction and EndAction bracket the clear or set below so it is undone and
                // redone as one step; EndAction is in finally so an exception never leaves the
                // action open.
                m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").StartAction();

                // Choosing BLANK clears the selected wells and switches the selection to NULL
                // rather than storing BLANK as a well type.
                if (m_selectedWellType != null &&
                    m_selectedWellType.Equals(QpcrWellType.BLANK))
                {
                    m_selectedWellType = QpcrWellType.NULL;
                    this.ClearSelectedWells();
                    this.SelectedWellType = m_selectedWellType;
                }
                else if (this.PlateProtocolModel != null)
                {
                    this.SetWellType(m_selectedWellType, (string)null);
                    UpdateActiveWellSelection();
                }
            }
            finally
            {
                m_experimentService.GetUndoRedoManager(this.Key, "PlateSetup").EndAction();
            }
        }

        /// <summary>
        /// Sets the type of the well.
        /// </summary>
        /// <param name="wellType">Type of the well.</param>
        /// <param name="wells">The selected wells to set the well type.</param>
        private void SetWellType(IWellType wellType, IntegerVector wells)
        {
            try
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                PlateSetupScreenModel.PlateProtocol.SetWells(wells, (well) =>
                    {
                        well.WellType = wellType;
                        // Setting a type from this overload always drops the custom well name.
                        well.CustomWellName = null;

                        // Each typed well always gets the reference dye on the reference path,
                        // when there is one (index 0 or more).
                        if (PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex >= 0 && well.WellType != null)
                        {
                            well[PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex].AssignedDyeName = PlateSetupScreenModel.PlateProtocol.ReferenceDye;
                        }
                    });
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        /// <summary>
        /// Sets the type of the well.
        /// </summary>
        /// <param name="wellType">Type of the well.</param>
        /// <param name="wellName">Name of the well.</param>
        protected virtual void SetWellType(IWellType wellType, string wellName)
        {
            try
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                var selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

                PlateSetupScreenModel.PlateProtocol.SetWells(selectedWells, (well) =>
                    {
                        well.WellType = wellType;
                        // The custom name given here replaces the old one; a null name clears it.
                        well.CustomWellName = wellName;

                        if (PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex >= 0 && well.WellType != null)
                        {
                            well[PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex].AssignedDyeName = PlateSetupScreenModel.PlateProtocol.ReferenceDye;
                        }
                    });
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        /// <summary>
        /// Validates the well type and it's custom name
        /// </summary>
        /// <param name="wellType">Type of the well.</param>
        /// <returns>
        /// True if well type is set otherwise false
        /// </returns>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals")]
        public bool ValidateWellType(IWellType wellType)
        {
            // With no screen model there is nothing to compare, so any type is accepted.
            if (PlateSetupScreenModel == null)
            {
                return true;
            }

            int defaultWellCount = PlateSetupScreenModel.PlateProtocol.WellCount;
            var selectedWells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();

            foreach (int wellNumber in selectedWells)
            {
                string wellName = PlateSetupScreenModel.PlateProtocol[wellNumber].CustomWellName;
                for (int j = 0; j < defaultWellCount; j++)
                {
                    var wellProtocol = PlateSetupScreenModel.PlateProtocol[j];

                    // A conflict is a custom name used by an unselected well of a different type;
                    // wells of the same type may share a name, and empty names never conflict.
                    if (!selectedWells.Contains(j) && wellProtocol.WellType != wellType
                        && !string.IsNullOrEmpty(wellName) && wellProtocol.CustomWellName == wellName)
                    {
                        // The error message is only shown when a handler is set, but false is
                        // returned either way.
                        if (ShowErrorMessageAction != null)
                        {
                            ShowErrorMessageAction(string.Format(LocalizationManager.GetLocalizedString("InvalidWellName"), wellName));
                        }

                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the selected wells.
        /// </summary>
        internal void ClearSelectedWells()
        {
            try
            {
                IntegerVector wells = PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                // Clearing plate setup well types using index.
                foreach (int wellIndex in wells.Data)
                {
                    PlateSetupScreenModel.PlateProtocol[wellIndex].Clear();
                }
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }

        /// <summary>
        /// Clears the wells.
        /// </summary>
        /// <param name="clearWellRegion">The clear well region.</param>
        internal void ClearWells(PlateSetupWellContextMenuItems clearWellRegion)
        {
            try
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = true;

                // Set the start and end well index for the entire plate setup wells
                int start = 0;
                int end = 0;
                int rowStart = 0;
                int rowEnd = 0;

                switch (clearWellRegion)
                {
                    // Quadrant ranges cover 24 columns by 16 rows: A and B are rows 0 to 7, C and
                    // D rows 8 to 15; A and C take columns 0 to 11, B and D columns 12 to 23.
                    case PlateSetupWellContextMenuItems.ClearQuadrantA:
                        start = 0;
                        end = 11;
                        rowStart = 0;
                        rowEnd = 7;
                        break;
                    case PlateSetupWellContextMenuItems.ClearQuadrantB:
                        start = 12;
                        end = 23;
                        rowStart = 0;
                        rowEnd = 7;
                        break;
                    case PlateSetupWellContextMenuItems.ClearQuadrantC:
                        start = 0;
                        end = 11;
                        rowStart = 8;
                        rowEnd = 15;
                        break;
                    case PlateSetupWellContextMenuItems.ClearQuadrantD:
                        start = 12;
                        end = 23;
                        rowStart = 8;
                        rowEnd = 15;
                        break;
                    case PlateSetupWellContextMenuItems.ClearSelectedWell:
                        this.ClearSelectedWells();
                        break;
                }

                // Every value other than ClearSelectedWell clears a quadrant; an unlisted value
                // keeps all bounds at 0.
                if (clearWellRegion != PlateSetupWellContextMenuItems.ClearSelectedWell)
                {
                    this.ClearQuadrantWells(start, end, rowStart, rowEnd);
                }
            }
            finally
            {
                PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting = false;
            }
        }
    }
}
