/*
 * Imports experiment setup data from a LIMS into a newly generated experiment, and handles the
 * events that concern that experiment. The import takes only the first setup entry and, in this
 * order, sets names, protocol type, notes, reference and allele dyes, quantity unit and default
 * optical paths. It then sets each listed well, selects those wells, and merges threshold
 * fluorescence values before replacing the thermal profile. Each event handler has a predicate
 * that passes only events whose key equals this experiment's Key. Handlers run after plate runs
 * and analysis complete, and on display, compliance and error events. The handlers share the
 * multi-plate model, the analysis term setting manager and ExperimentService.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Collections;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public partial class ExperimentViewModel : NotificationObject
    {

        #region Load Experiment data from LIMS


        /// <summary>
        /// Creates a new experiment and feeds its plate setup, threshold fluorescence and
        /// thermal profile with the LIMS import data.
        /// </summary>
        /// <param name="importSetupCollection">A list of LimsImportExperimentSetupInfo</param>
        public void LoadExperimentFromLimsDataImporting(List<LimsImportExperimentSetupInfo> importSetupCollection)
        {
            // Any exception escapes to the caller. Steps already applied before the failure, such
            // as the generated experiment and its names, are not undone here.
            try
            {
                // A null or empty list returns at once and leaves the current experiment as it is.
                if (importSetupCollection == null || importSetupCollection.Count <= 0)
                {
                    return;
                }

                // !!! Note: It is only support to import 1st LimsSetup DOM. We can always do just one DOM import at a time
                LimsImportExperimentSetupInfo limsImportSetup = importSetupCollection[0];

                // Update the display Name
                this.DisplayName = limsImportSetup.ExperimentName;
                this.ExperimentName = limsImportSetup.ExperimentName;

                // Get Experiment type
                this.Protocol = limsImportSetup.ExperimentType;
                // The experiment is generated before any plate setting below is written, so all
                // later writes to MultiPlateRunScreenModel[0] apply to the experiment created for
                // the imported type.
                GenerateNewExperiment(limsImportSetup.ExperimentType);
                this.IsNewExperiment = true;

                this.HideBody = false;

                // Add Experiment Property - > Notes
                if (!string.IsNullOrEmpty(limsImportSetup.ExperimentNotes))
                {
                    // Set Experiment Notes + Auto Time Stamp
                    StringBuilder sb = new StringBuilder();
                    // Each part ends with a carriage return, so notes "abc" give the timestamp,
                    // then "\r", then "abc\r". Without notes, the generated note is left
                    // unchanged.
                    sb.Append(string.Format("{0}{1}", DateTime.Now.ToString(), "\r"));
                    sb.Append(string.Format("{0}{1}", limsImportSetup.ExperimentNotes, "\r"));
                    this.MultiPlateRunScreenModel[0].Note = sb.ToString();
                }

                // Update Reference Dye.
                this.MultiPlateRunScreenModel[0].PlateSetupScreenModel.PlateProtocol.ReferenceDye = limsImportSetup.PlateReferenceDyeName;

                // The type is read back from the generated plate model rather than from the import
                // data. The allele dyes are written only for these three types, and PlateAlleleA
                // and PlateAlleleB are ignored for every other type.
                ProtocolType generatedType = this.MultiPlateRunScreenModel[0].CurrentProtocolType;
                if (generatedType == ProtocolType.AlleleDiscrimination ||
                    generatedType == ProtocolType.MeltCurveHRM ||
                    generatedType == ProtocolType.MeltCurveAlleleDiscrimination)
                {
                    // Each allele dye is written both to the plate protocol and to the allele
                    // discrimination analysis settings, so that plate setup and analysis name the
                    // same dye.
                    this.MultiPlateRunScreenModel[0].PlateSetupScreenModel.PlateProtocol.AlleleA = limsImportSetup.PlateAlleleA;
                    this.MultiPlateRunScreenModel[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = limsImportSetup.PlateAlleleA;

                    this.MultiPlateRunScreenModel[0].PlateSetupScreenModel.PlateProtocol.AlleleB = limsImportSetup.PlateAlleleB;
                    this.MultiPlateRunScreenModel[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = limsImportSetup.PlateAlleleB;
                }

                // Update Dye Quantity Unit
                if (!string.IsNullOrEmpty(limsImportSetup.PlateDyeQuantityUnit))
                {
                    // Enum.Parse matches names case-sensitively and throws ArgumentException for a
                    // name that DyeQuantityUnits lacks, which ends the import through the outer
                    // catch.
                    DyeQuantityUnits qUnit = (DyeQuantityUnits)Enum.Parse(typeof(DyeQuantityUnits), limsImportSetup.PlateDyeQuantityUnit);

                    this.MultiPlateRunScreenModel[0].PlateSetupScreenModel.PlateProtocol.Unit = qUnit;
                }

                // Deselect all wells - Here for PlateIndex 0
                this.MultiPlateRunScreenModel[0].PlateSetupScreenModel.ShallowPlateSelection.Deselect(0, 95);

                // The protocol reference is also captured by the well lambda below, so every well
                // reads the default optical paths as earlier wells have changed them.
                IPlateProtocolModel protocol = this.MultiPlateRunScreenModel[0].PlateSetupScreenModel.PlateProtocol;

                // Set 6 DomDye'
                if (limsImportSetup.DOMPathDyeInfo != null && limsImportSetup.DOMPathDyeInfo.Count > 0)
                {
                    // Only the first six entries are applied as default optical paths; further
                    // entries are ignored, and a path that is empty on the plate (no optic module) stays empty.
                    for (int d = 0; d < limsImportSetup.DOMPathDyeInfo.Count; d++)
                    {
                        if (d < 6 && protocol.DefaultOpticalPathList.ElementAtOrDefault(d) != null)
                        {
                            // An unknown dye name is replaced by a dye with empty name and zero
                            // wavelengths, so the slot is still set rather than left at its
                            // generated value.
                            DyeInfo domDye = protocol.AriaMxDyeConfiguration.GetDyeInfo(limsImportSetup.DOMPathDyeInfo[d]);
                            if (domDye == null)
                            {
                                // Dye info is not resolvable, we will set a fake dye .
                                domDye = new DyeInfo() { DyeName = "", FilterSet = new FilterSetInfo(protocol.AriaMxDyeConfiguration) { FilterName = "", EmissionWavelength = 0, ExcitationWavelength = 0, ModuleNumber = 0 } };
                            }

                            protocol.SetDefaultOpticalPath(d, domDye, false);
                        }
                    } // For
                }

                // Select Wells
                IntegerVector selectedWellIndexs = new IntegerVector();

                // collection dyes needed to be imported
                List<string> dyesNeedImport = new List<string>();
                // A first pass collects each distinct dye name used by any imported well. The
                // per-well pass relies on this list so it never overwrites a default path holding
                // a dye that some other well still needs. For example, wells using dyes A and B
                // make both paths protected.
                foreach (LimsImportWellSetupInfo wellSetup in limsImportSetup.PlateSetupInfoCollection)
                {
                    IEnumerable<string> dyes = wellSetup.DyeTargetSettingCollection.Keys;
                    foreach (string dye in dyes)
                    {
                        if (!dyesNeedImport.Contains(dye))
                        {
                            dyesNeedImport.Add(dye);
                        }
                    }
                }

                // A single builder is shared by all well lambdas and is cleared at the start of
                // each one.
                StringBuilder customWellNameSb = new StringBuilder();

                foreach (LimsImportWellSetupInfo wellSetup in limsImportSetup.PlateSetupInfoCollection)
                {
                    SetAction act1 = null;
                    selectedWellIndexs.Add(wellSetup.WellIndex);
                    // Each imported well is added to the later selection and gets its settings
                    // through the action passed to SetWells with its index and a count of 1.
                    protocol.SetWells(wellSetup.WellIndex, 1, act1 = well =>
                    {
                        // set types and fluorescence
                        well.WellType = QpcrWellType.GetWellType(wellSetup.WellType);
                        customWellNameSb.Clear();
                        if (!string.IsNullOrEmpty(wellSetup.SampleName))
                        {
                            customWellNameSb.Append(wellSetup.SampleName);
                        }

                        well.CustomWellName = wellSetup.SampleName;

                        // Only when BioReplicateID is greater than 0, combine SampleName with BioReplicateID
                        if (wellSetup.BioReplicateID > 0)
                        {
                            // For example, sample "S1" with BioReplicateID 2 becomes "S1-2", and
                            // with ID 0 stays "S1". An empty sample name with ID 2 gives "-2".
                            customWellNameSb.Append(string.Format("-{0}", wellSetup.BioReplicateID));
                        }
                        // Set Sample Name Plus BioReplicateID -> CustomWellName will be used in users view
                        well.CustomWellName = customWellNameSb.ToString();
                        // The import's WellName is kept separately from the custom name, so the
                        // display label switch can show either one.
                        well.WellNamesToDisplay = wellSetup.WellName;

                        // Dye info
                        var keyCollections = wellSetup.DyeTargetSettingCollection.Keys.ToList();
                        // Each dye of the well is placed on a path in up to two searches. A dye
                        // that the configuration cannot resolve is skipped, so the well gets no
                        // target or quantity for it.
                        for (int x = 0; x < keyCollections.Count; x++)
                        {
                            string key = keyCollections[x];
                            int opticalPathIndex = -1;
                            DyeInfo dye = protocol.AriaMxDyeConfiguration.GetDyeInfo(key);
                            if (dye != null)
                            {
                                // The first search looks for a path with the same filter module. A
                                // path already holding this dye is reused. A path holding another
                                // dye the import needs is passed over, and the search goes on to
                                // later paths. Otherwise the path's dye is replaced by this one.
                                for (int index = 0; index < protocol.DefaultOpticalPathList.Count; index++)
                                {
                                    if (protocol.DefaultOpticalPathList[index] != null && dye.FilterSet.ModuleNumber == protocol.DefaultOpticalPathList[index].FilterSet.ModuleNumber)
                                    {
                                        if (protocol.DefaultOpticalPathList[index].DyeName != key)
                                        {
                                            if (dyesNeedImport.Contains(protocol.DefaultOpticalPathList[index].DyeName))
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                protocol.SetDefaultOpticalPath(index, dye, false);
                                            }
                                        }
                                        opticalPathIndex = index;
                                        break;
                                    }
                                }

                                // If no module match was usable, the first non-null path whose dye
                                // no imported well needs is taken, whatever its module. If there
                                // is none, the index stays -1 and this dye is not assigned in the
                                // well.
                                if (opticalPathIndex < 0)
                                {
                                    for (int index = 0; index < protocol.DefaultOpticalPathList.Count; index++)
                                    {
                                        if (protocol.DefaultOpticalPathList[index] != null && !dyesNeedImport.Contains(protocol.DefaultOpticalPathList[index].DyeName)) // The dye will be set only when it doesn't exist in collection existed default dyes in instance.
                                        {
                                            protocol.SetDefaultOpticalPath(index, dye, false);
                                            opticalPathIndex = index;

                                            break;
                                        }

                                    }
                                }

                                if (opticalPathIndex >= 0)
                                {
                                    // The target name is used as the assigned name, and the dye
                                    // key is used when the target name is empty.
                                    string dyeInstanceName = wellSetup.DyeTargetSettingCollection[key].TargetName;
                                    well.OpticalPathList[opticalPathIndex].AssignedDyeName = string.IsNullOrEmpty(dyeInstanceName) ? key : dyeInstanceName;

                                    // If not - 1, PlateSetupModel constructor creates a default with it.
                                    if (wellSetup.DyeTargetSettingCollection[key].InitQuantity > 0)
                                    {
                                        well.OpticalPathList[opticalPathIndex].InitialQuantity = wellSetup.DyeTargetSettingCollection[key].InitQuantity;
                                    }
                                }

                            }
                        }

                        // Only a positive replicate number is copied. Zero or less keeps the
                        // well's existing replicate index.
                        if (wellSetup.ReplicateNumber > 0)
                        {
                            well.ReplicateIndex = wellSetup.ReplicateNumber;
                        }

                        // Normalizer dyes are applied only when there are no more of them than
                        // default paths, and otherwise are all ignored. Each name marks the first
                        // path carrying that dye at the same slot index. A name that is on no path
                        // is skipped.
                        if (wellSetup.NormalizerDyes.Count <= protocol.DefaultOpticalPathList.Count)
                        {
                            foreach (var nDye in wellSetup.NormalizerDyes)
                            {
                                for (int ix = 0; ix < protocol.DefaultOpticalPathList.Count; ix++)
                                {
                                    if (protocol.DefaultOpticalPathList[ix] != null && protocol.DefaultOpticalPathList[ix].DyeName == nDye)
                                    {
                                        well.NormalizerDyesIndexes[ix] = ix;
                                        break;
                                    }
                                };
                            }
                        }
                    }); // IPlateProtocolWell act
                }// For

                // Select Wells
                this.MultiPlateRunScreenModel[0].PlateSetupScreenModel.ShallowPlateSelection.Select(selectedWellIndexs);


                // Thershold Fluorescence
                if (limsImportSetup.TFSetupInfoCollection != null && limsImportSetup.TFSetupInfoCollection.Keys.Count > 0 && this.MultiPlateRunScreenModel[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection != null)
                {
                    // One Target
                    foreach (string target in limsImportSetup.TFSetupInfoCollection.Keys)
                    {
                        // Per Target Reference Dye does not need to set on TF.
                        if (target == limsImportSetup.PlateReferenceDyeName)
                            continue;

                        // A target may carry several settings, one per analysis term. They are
                        // applied in list order, so a later value for the same term overwrites an
                        // earlier one.
                        foreach (ThresholdFluorescenceSettingInfo newTF in limsImportSetup.TFSetupInfoCollection[target])
                        {
                            // Only these four analysis terms are imported. Settings with any other
                            // term are dropped without notice.
                            switch (newTF.TermType)
                            {
                                case AnalysisTerm.Regulatory:
                                case AnalysisTerm.RegulatoryNormalized:
                                case AnalysisTerm.ComparativeCT:
                                case AnalysisTerm.ChangePoint:


                                    // A control matches when its target equals the imported one
                                    // under string.Compare, which is case-sensitive and
                                    // culture-sensitive, and its term type matches too. Only the
                                    // first match is updated.
                                    ThresholdFluorescenceControlData targetTF = this.MultiPlateRunScreenModel[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Where(t => t != null && string.Compare(t.Target, target) == 0 && t.RType == newTF.TermType).FirstOrDefault();
                                    if (targetTF != null)
                                    {
                                        // Set as manually selected
                                        targetTF.UpdateThresholdValue(newTF.Value, true);

                                    }
                                    else
                                    {
                                        // Add new TF
                                        ThresholdFluorescenceControlData addTF = new ThresholdFluorescenceControlData(newTF.TermType, target);
                                        // A new control is created enabled, selected and locked,
                                        // whereas an existing one only has its value updated.
                                        addTF.ThresholdValue = newTF.Value;
                                        addTF.Enabled = true;
                                        addTF.IsSelected = true;

                                        addTF.IsLocked = true;

                                        this.MultiPlateRunScreenModel[0].AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(addTF);
                                    }

                                    break;
                                default:
                                    // Currently we won't import TF for CQ and CQMean or any other
                                    break;
                            } // switch
                        } // Foreach -TF

                    }// For each - Target
                }

                // Thermal profile setup
                if (limsImportSetup.ThermalProfileSetupInfoCollection != null && limsImportSetup.ThermalProfileSetupInfoCollection.Count > 0)
                {
                    var tfm = this.MultiPlateRunScreenModel[0].ThermalProfileSetupScreenModel;

                    // All existing segments are removed first so the imported profile replaces the
                    // default one instead of being appended to it; the removal is unregistered under
                    // this experiment's key.
                    ExperimentService.ClosingExperimentKey = Key;
                    // Removing index 0 until the count reaches zero empties a profile of any
                    // length. The closing key is cleared again at the next step after the loop.
                    while (tfm.ThermalProfileProtocol.SegmentCount > 0)
                    {
                        tfm.RemoveSegment(0); // Remove All
                    }
                    ExperimentService.ClosingExperimentKey = null;

                    LimsImportThermalProfileSetupInfo tpSetupInfo = null;
                    
                    // Segments are inserted at their import position x. Because the profile was
                    // emptied first, x equals the segment's final position.
                    for (int x = 0; x < limsImportSetup.ThermalProfileSetupInfoCollection.Count; x++)
                    {
                        tpSetupInfo = limsImportSetup.ThermalProfileSetupInfoCollection[x];

                        // Create Segment 
                        ThermalProfileProtocolSegment tfNew = new ThermalProfileProtocolSegment();
                        // Cycles are copied for every segment type. Resolution and soak time are
                        // copied only for melt segments.
                        tfNew.SegmentType = tpSetupInfo.SegmentType;
                        tfNew.NumberOfCyclesRequested = tpSetupInfo.Cycles;
                        // If Melt
                        if (tpSetupInfo.SegmentType == SegmentType.Melt)
                        {
                            tfNew.Resolution = tpSetupInfo.Resolution;
                            tfNew.SoakTime = tpSetupInfo.SoakTime;
                        }

                        // Create Plateau
                        LimsImportPlateauSetupInfo tpPpSetupInfo = null;
                        for (int p = 0; p < tpSetupInfo.PlateauSetupDataCollection.Count; p++)
                        {
                            tpPpSetupInfo = tpSetupInfo.PlateauSetupDataCollection[p];
                            // Each plateau is created collecting nothing; a collection marker then
                            // sets the collection below.
                            ThermalProfileProtocolPlateau tpPpNew = new ThermalProfileProtocolPlateau(tpPpSetupInfo.Duration, tpPpSetupInfo.Temperature, CollectionType.None);
                            tfNew.AddPlateauAndRamp(tpPpNew);
                            if (tpPpSetupInfo.HasCollectionMarker)
                            {
                                // THe Collection Marker is derfined as an End Colloetcion
                                if (tpSetupInfo.SegmentType == SegmentType.Melt)
                                {
                                    // PreviousRamp is read only after AddPlateauAndRamp has added
                                    // the plateau to the segment.
                                    tpPpNew.PreviousRamp.CollectionType = CollectionType.End;
                                }
                                else
                                {
                                    tpPpNew.CollectionType = CollectionType.Acquisition;
                                }
                            }
                        }

                        // Add segment
                        tfm.AddSegment(x, tfNew);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion  Load Experiment data from LIMS

        #region Event handlers

        /// <summary>
        /// Event handler for SelectedPlateChanged event.
        /// </summary>
        /// <param name="selectedPlateIndex"></param>
        private void OnSelectedPlateChanged(KeyValuePair<string, int> selectedPlateIndex)
        {
            // Only the index is stored here. The predicate already restricts the event to this
            // experiment's key.
            m_selectedPlateIndex = selectedPlateIndex.Value;
        }

        /// <summary>
        /// predicate for selected plate changed event
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool OnSelectedPlateChangedPredicate(KeyValuePair<string, int> result)
        {
            // Events published with another experiment's key never reach the handler.
            return result.Key == this.Key;
        }


        private void OnWellNameDisplayLabelChanged(KeyValuePair<string, WellNameDisplayLabel> wellName)
        {
            // The chosen label is applied to every well of every plate. SampleName maps to
            // "WellTypeState", WellName maps to "WellNameState", and any other value maps to
            // "SampleNameState".
            for (int index = 0; index < this.m_multiPlateRunSreenSetModel.PlateCount; index++)
            {
                for (int well = 0; well < this.m_multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol.WellCount; well++)
                {
                    if (wellName.Value == WellNameDisplayLabel.SampleName)
                    {
                        this.m_multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol[well].CurrentWellNameState = "WellTypeState";
                    }
                    else if (wellName.Value == WellNameDisplayLabel.WellName)
                    {
                        this.m_multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol[well].CurrentWellNameState = "WellNameState";
                    }
                    else
                    {
                        this.m_multiPlateRunSreenSetModel[index].PlateSetupScreenModel.PlateProtocol[well].CurrentWellNameState = "SampleNameState";
                    }
                }
            }
        }

        private bool OnWellNameDisplayLabelChangedPredicate(KeyValuePair<string, WellNameDisplayLabel> wellName)
        {
            return wellName.Key == this.Key;
        }

        /// <summary>
        /// Handles the ApplyAnalysisSettingsPlateRunCompleteEvent and applies the analysis settings to the opened experiment.
        /// </summary>
        /// <param name="property"></param>
        private void OnApplyAnalysisSettingsPlateRunCompleteEvent(KeyValuePair<string, PlateRunState> property)
        {
            try
            {
                // If either the model set or its first plate is null, the exception thrown below
                // is caught at once. It is then logged, and the localized error message is shown.
                if (this.m_multiPlateRunSreenSetModel != null && this.m_multiPlateRunSreenSetModel[0] != null)
                {
                    // Absolute quantitation experiments are skipped. For other types the preset is
                    // applied only when a template exists and is marked for new experiments, and
                    // only then is ApplyAnalysisSettingCompleteEvent published with this Key.
                    if (this.m_multiPlateRunSreenSetModel[0].CurrentProtocolType != ProtocolType.AbsoluteQuantitation)
                    {
                        PreSetAnalysisTermSettings preSetCriteria = this.m_analysisTermSettingManager.GetAnalysisCriteriaTemplate();
                        if (preSetCriteria != null && preSetCriteria.ApplySetOnNewExperiments)
                        {
                            m_analysisTermSettingManager.LoadPreSetAnalysisTermSettingOnCreate(ref this.m_multiPlateRunSreenSetModel);
                            m_eventAggregator.GetEvent<ApplyAnalysisSettingCompleteEvent>().Publish(this.Key);
                        }
                    }
                }
                else
                {
                    throw new Exception("m_multiPlateRunSreenSetModel and/or m_multiPlateRunSreenSetModel[0] is null");
                }
            }
            catch (Exception ex)
            {
                // The log entry holds the message and stack trace, while the user sees only the
                // localized text. No exception leaves this handler.
                Logger.Log(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                this.ShowErrorMessageAction(LocalizationManager.ExceptionMessageDuringApplyAnalysisSetting);
            }
        }


        /// <summary>
        /// Predicate for handling the ApplyAnalysisSettingsPlateRunCompleteEvent.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private bool OnApplyAnalysisSettingsPlateRunCompleteEventPredicate(KeyValuePair<string, PlateRunState> property)
        {
            // Aborted runs, and every other state but Completed, never trigger the preset analysis
            // settings.
            return (property.Key == this.Key && property.Value == PlateRunState.Completed);
        }


        /// <summary>
        /// Handles the PlateRunCompleteEvent event.
        /// </summary>
        /// <param name="property"></param>
        private void OnPlateRunCompletePlateRunCompleteEvent(KeyValuePair<string, PlateRunState> property)
        {
            // if the run has aborted or completed, decide whether the experiment may be saved to the database
            if (property.Value == PlateRunState.Aborted || property.Value == PlateRunState.Completed)
            {
                // Saving is allowed only for a single-experiment type whose post-run check passes
                // and whose first plate has SaveData set. The experiment also must not be marked
                // as primed by a guest, and a missing dictionary or key counts as not primed. For
                // example, a map holding this key as true gives false. Run states other than
                // Aborted and Completed leave the flag unchanged.
                this.AllowSaveToDatabase = !IsMultipleExperimentsType
                                               && this.CheckIfPostRunExperiment(this.m_multiPlateRunSreenSetModel) 
                                               && this.m_multiPlateRunSreenSetModel[0].PlateRunInstrumentData.SaveData
                                               && (this.ExperimentService.IsExperimentPrimedByGuest == null
                                               || !this.ExperimentService.IsExperimentPrimedByGuest.ContainsKey(property.Key)
                                               || !this.ExperimentService.IsExperimentPrimedByGuest[property.Key]);
                // The result is copied into ExperimentService, so the service holds the same save
                // decision as this view model.
                this.ExperimentService.SelectedExperimentDatabaseSave = this.AllowSaveToDatabase;
            }
        }


        /// <summary>
        /// Predicate for handling the PlateRunCompleteEvent.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private bool OnPlateRunCompletePlateRunCompleteEventPredicate(KeyValuePair<string, PlateRunState> property)
        {
            return (property.Key == this.Key);
        }

        private void OnComplianceExperimentModified(bool complianceExperimentModified)
        {
            // The experiment is looked up by this Key. If no compliance entry is returned, or it
            // is read-only, the stored status is not touched.
            ComplianceExperimentInfo complianceExperimentInfo = (ComplianceExperimentInfo)this.ExperimentsContainers.GetComplianceExperiment(this.Key);

            if (complianceExperimentInfo != null && !complianceExperimentInfo.IsExperimentReadonly)
            {
                if (complianceExperimentModified)
                {
                    // A modified experiment is marked Ongoing, and an unmodified one is reset to
                    // Default, each recorded with the current user's details.
                    this.StorageManager.UpdateExperimentStatus(complianceExperimentInfo.ExperimentId, ExperimentStatus.Ongoing, this.ExperimentService.CurrentUserDetails);
                }
                else
                {
                    this.StorageManager.UpdateExperimentStatus(complianceExperimentInfo.ExperimentId, ExperimentStatus.Default, this.ExperimentService.CurrentUserDetails);
                }
            }
        }

        /// <summary>
        /// Open the experiment in read only mode if any audit trail is completed
        /// </summary>
        /// <param name="auditTrailMode"></param>
        private void OnUpdateAuditTrailStatus(int auditTrailMode)
        {
            // The status becomes Completed only for a stored compliance entry that is not
            // read-only. A lost database connection and any other failure each show their own
            // message box, and the exception goes no further.
            if (this.m_complianceExperimentInfo != null && !this.m_complianceExperimentInfo.IsExperimentReadonly)
            {
                try
                {
                    this.StorageManager.UpdateExperimentStatus(this.m_complianceExperimentInfo.ExperimentId, ExperimentStatus.Completed, this.ExperimentService.CurrentUserDetails);
                }
                catch (DatabaseStorageException)
                {
                    this.ShowMessageBoxFunc(LocalizationManager.DatabaseConnectionLostMessage, LocalizationManager.DatabaseConnectionLostCaption, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                }
                catch (Exception)
                {
                    this.ShowMessageBoxFunc(LocalizationManager.UnableToUpdateExperimentStatus, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                }
            }
        }

        /// <summary>
        /// Raised when the analysis module has finished.
        /// Decides whether the experiment may be saved to the database.
        /// </summary>
        /// <param name="experimentKey"></param>
        private void OnAnalysisModuleFinished(string experimentKey)
        {
            // The same rule as in the run-complete handler applies, but the guest lookup uses the
            // key passed with the event. The flag is recomputed on every call, with no run state
            // check.
            this.AllowSaveToDatabase = !IsMultipleExperimentsType && this.CheckIfPostRunExperiment(this.m_multiPlateRunSreenSetModel) 
                                           && this.m_multiPlateRunSreenSetModel[0].PlateRunInstrumentData.SaveData
                                           && (this.ExperimentService.IsExperimentPrimedByGuest == null
                                               || !this.ExperimentService.IsExperimentPrimedByGuest.ContainsKey(experimentKey)
                                               || !this.ExperimentService.IsExperimentPrimedByGuest[experimentKey]);
            this.ExperimentService.SelectedExperimentDatabaseSave = this.AllowSaveToDatabase;
        }

        /// <summary>
        /// Requests the event handlers of this experiment to be unsubscribed.
        /// To be called after the closing of the experiment
        /// </summary>
        private void OnUnsubscribeEvents()
        {
            // Only this experiment's Key is published, so the unsubscribing itself happens in
            // whatever handles UnsubscribeEventHandlersEvent.
            this.m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Publish(this.Key);
        }

        /// <summary>
        /// Rebuilds the dye brushes of all plates from their colour strings.
        /// </summary>
        private void OnDyesColorsPredefinedEventState()
        {
            // Null paths and paths with an empty colour string are skipped.
            // ColorConverter.ConvertFromString accepts forms such as "#FF00FF00" or a named
            // colour. A string it cannot parse throws, and the exception is not caught in this
            // handler.
            int plateCount = this.m_multiPlateRunSreenSetModel.PlateCount;
            for (int i = 0; i < plateCount; i++)
            {
                int opticalCount = this.m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList.Count;
                for (int j = 0; j < opticalCount; j++)
                {
                    if (this.m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[j] == null || string.IsNullOrEmpty(this.m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[j].DyeBrushString)) continue;
                    string dyeBrushString = this.m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[j].DyeBrushString;
                    this.m_multiPlateRunSreenSetModel[i].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[j].DyeBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(dyeBrushString));
                }
            }
        }

        /// <summary>
        /// This event is added to show message when User whant to switch/change exist HRM loaded experiment type.
        /// </summary>
        private void OnShowNoMeltMessageOnLoadingTfdAndWliSegments()
        {
            StringBuilder sb = new StringBuilder();
            // The message names the experiment type derived from plate 0's original protocol type.
            // The two AppendLine calls end that line and leave one blank line before the
            // conversion hint.
            sb.AppendFormat(LocalizationManager.NoMeltAnalysisOnHRMSegmentsInNoneHRMExperimentType, CurrentExperimentType(this.m_multiPlateRunSreenSetModel[0].OriginalProtocolType, true));
            sb.AppendLine();
            sb.AppendLine();
            sb.Append(LocalizationManager.ConvertExperimentForHRMAnalysis);
            this.ShowMessageBoxFunc(sb.ToString(), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
        }

        /// <summary>
        /// This event being called when the system failed to load the Termination parameters.
        /// </summary>
        private void OnAnalysisTerminationParameterExceptionThrownEvent()
        {
            //Shows the system failed to load the terminate parameters Or PreSet AnalysisTerm Failure message.
            this.ShowErrorMessageAction(this.m_analysisTermSettingManager.ExceptionString[0]);
            // The first stored text is shown, so the list must hold at least one entry when this
            // event is raised. It is then cleared and set to null, and the manager needs a new
            // list before it can record another failure.
            this.m_analysisTermSettingManager.ExceptionString.Clear();
            this.m_analysisTermSettingManager.ExceptionString = null;
        }


        /// <summary>
        /// This event being called when the system failed to load or apply the Pre-Set Analysis Term.
        /// </summary>
        private void OnAnalysisTermSettingManagerSaveOrApplyFailureEvent()
        {
            // Only the general localized message is shown. The failure's details are not included.
            this.ShowErrorMessageAction(LocalizationManager.ExceptionMessageDuringApplyAnalysisSetting);
        }
        #endregion Event handlers
    }
}
