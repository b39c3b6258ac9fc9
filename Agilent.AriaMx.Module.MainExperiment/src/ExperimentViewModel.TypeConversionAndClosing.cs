/*
 * Converts an open experiment from one protocol type to another and closes experiments, with or
 * without asking to save. ConvertExperimentType rewrites the protocol fields of the first plate's
 * model and, when triggered from the main menu, also converts wells, adjusts melt analysis and
 * renames the experiment. It then rebuilds the analysis through ConvertAnalysisObjects, publishes
 * the conversion and, in compliance mode, gives the experiment a new compliance identity.
 * OnRequestClose runs the instrument-release and save prompts before calling CloseExperiment,
 * while CloseWithoutSaving calls CloseExperiment directly. CloseExperiment drops event
 * subscriptions, disposes the model, raises RequestClose, and removes the Key from the containers
 * and the experiment service.
 */
using Agilent.AriaMx.CommonControls;

using System;
using System.ComponentModel;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Events;

using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.NewExperiment;
using Agilent.AriaMx.Infrastructure.ReportServices;

using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using System.Xml.Linq;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;

using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;


namespace Agilent.AriaMx.Module.MainExperiment
{
    public partial class ExperimentViewModel : NotificationObject
    {
        /// <summary>
        /// Swaps the compliance record for this Key with a new one after a conversion: the old
        /// record is set back to Draft and removed, then a record with fresh ids and the given
        /// protocol replaces it.
        /// </summary>
        void UpdateComplainceValuesAfterConversion(ProtocolType type)
        {
            ComplianceExperimentInfo experimentInfo = null;
            if (ExperimentsContainers.GetComplianceExperiment(Key) != null)
            {
                experimentInfo = (ExperimentsContainers.GetComplianceExperiment(Key) as ComplianceExperimentInfo);
                // Marks the old record as Draft only when StorageManager exists, the record cast
                // to ComplianceExperimentInfo, and it is not read-only; if any of these fails, the
                // removal and replacement below still happen.
                if (StorageManager != null && experimentInfo != null && !experimentInfo.IsExperimentReadonly)
                    StorageManager.UpdateExperimentStatus(experimentInfo.ExperimentId, ExperimentStatus.Draft, ExperimentService.CurrentUserDetails);
            }

            // Once this entry is gone the Key looks never saved, so the save request that
            // OnRequestClose publishes in compliance mode carries false for this Key.
            if (ExperimentService.SavedExperimentId.ContainsKey(Key))
            {
                ExperimentService.SavedExperimentId.Remove(Key);
            }
            if (experimentInfo != null)
            {
                // Removed only when the earlier lookup produced a ComplianceExperimentInfo; the
                // replacement is added under the same Key at the end of the method.
                ExperimentsContainers.RemoveComplianceExperiment(Key);
            }
            // Both the experiment id and the data id are newly generated, so none of the old
            // record's identity carries over. The name is the current ExperimentName, which
            // ConvertExperimentType may already have prefixed with the converted label.
            var newExperimentId = ApplicationConfigurations.GenerateNewUniqueId();
            var complianceExperimentInfo = new ComplianceExperimentInfo()
            {
                ExperimentId = newExperimentId,
                ExperimentName = ExperimentName,
                ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId(),
                Protocol = type
            };

            //Update Compliance variables
            ExperimentId = newExperimentId;
            ExperimentService.SelectedExperimentInfo = complianceExperimentInfo;

            //For new ID to be saved in new file in close
            ExperimentsContainers.AddNewComplianceExperiment(Key, complianceExperimentInfo);
        }

        /// <summary>
        /// Rewrites the protocol type of plate 0 in the container's model. A main-menu trigger also
        /// updates the original protocol type, wells, melt settings and name, and ends with a
        /// message. Other triggers with the type already current do nothing.
        /// </summary>
        public void ConvertExperimentType(ProtocolType destinationProtocolType, bool isTriggerFromMainMenu)
        {
            // The no-melt flag is reset only here; the changed-wells flag is also reset after the
            // message is shown.
            m_displayChangedWellsMessage = false;
            m_displayNoMeltAnalysisMessage = false;

            bool isComputeResult = true;
            // A non-menu request for the type already current returns before anything changes. A
            // main-menu request always goes on, even to the same type.
            if (destinationProtocolType == m_multiPlateRunSreenSetModel[0].CurrentProtocolType && !isTriggerFromMainMenu)
            {
                return;
            }

            // Captured before any protocol field is rewritten, so the final message names the type
            // the experiment had before this call.
            var originalProtocolType = m_multiPlateRunSreenSetModel[0].OriginalProtocolType;

            // All changes go to the container's model for Key; it is stored back into
            // m_multiPlateRunSreenSetModel only after the analysis is rebuilt and the name
            // updated.
            var multiplateRunSreenSetModel = ExperimentsContainers.GetExperiment(Key) as MultiPlateRunScreenSetModel;

            #region Allele

            // Only a main-menu conversion to one of the three allele types asks for allele dyes.
            // The chosen items go to both the analysis settings and the plate protocol, so the two
            // stay in step.
            if (isTriggerFromMainMenu
                && (destinationProtocolType == ProtocolType.AlleleDiscriminationNoProbe
                    || destinationProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbeUserDef
                    || destinationProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe))
            {
                var dialog = OpenAssignAllelesDialog.Invoke();
                multiplateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = dialog.AlleleADyeSelectedItem;
                multiplateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = dialog.AlleleBDyeSelectedItem;
                multiplateRunSreenSetModel[0].PlateSetupScreenModel.PlateProtocol.AlleleA = dialog.AlleleADyeSelectedItem;
                multiplateRunSreenSetModel[0].PlateSetupScreenModel.PlateProtocol.AlleleB = dialog.AlleleBDyeSelectedItem;
            }
            else
            {

                // Any other conversion clears all four allele dye fields, including a non-menu
                // conversion to an allele type.
                multiplateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = null;
                multiplateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = null;
                multiplateRunSreenSetModel[0].PlateSetupScreenModel.PlateProtocol.AlleleA = null;
                multiplateRunSreenSetModel[0].PlateSetupScreenModel.PlateProtocol.AlleleB = null;
            }

            #endregion

            if ((multiplateRunSreenSetModel != null) && (multiplateRunSreenSetModel.PlateCount > 0) && (multiplateRunSreenSetModel[0] != null))
            {
                // An edit session on plate setup is ended by switching to View mode before the
                // protocol changes.
                if (multiplateRunSreenSetModel[0].PlateSetupScreenModel.CurrentScreenMode == ScreenMode.Edit)
                {
                    multiplateRunSreenSetModel[0].PlateSetupScreenModel.CurrentScreenMode = ScreenMode.View;
                }
            }

            // Example: destination AlleleDiscriminationNoProbe sets CurrentProtocolType to
            // AlleleDiscriminationFluorescenceProbe and the protocol info to
            // AlleleDiscriminationGenotyping with the fluorescence-probe flag set. From the main
            // menu, OriginalProtocolType also becomes AlleleDiscriminationGenotyping.
            if (destinationProtocolType == ProtocolType.AlleleDiscriminationNoProbe)
            {
                multiplateRunSreenSetModel[0].CurrentProtocolType = ProtocolType.AlleleDiscriminationFluorescenceProbe;
                multiplateRunSreenSetModel[0].CurrentProtocolInfo.CurrentProtocolType = ProtocolType.AlleleDiscriminationGenotyping;
                multiplateRunSreenSetModel[0].CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe = true;

                if (isTriggerFromMainMenu)
                {
                    multiplateRunSreenSetModel[0].OriginalProtocolType = ProtocolType.AlleleDiscriminationGenotyping;
                    multiplateRunSreenSetModel[0].OriginalProtocolInfo.CurrentProtocolType = ProtocolType.AlleleDiscriminationGenotyping;
                }
            }
            else if(destinationProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbeUserDef)
            {
                // The initial value is replaced by GetNewProtocolType through its out parameter.
                ProtocolType newProtocolType = ProtocolType.AllelicDiscriminntionFluorescentProbe;
                // GetNewProtocolType picks the concrete type from the model; a false result aborts
                // the conversion with an error message.
                if (GetNewProtocolType(multiplateRunSreenSetModel, out newProtocolType))
                {
                    // If the plate already has the chosen type, the analysis is not regenerated
                    // further down.
                    if(multiplateRunSreenSetModel[0].CurrentProtocolType == newProtocolType)
                        isComputeResult = false;
                    multiplateRunSreenSetModel[0].CurrentProtocolType = newProtocolType;
                    
                    multiplateRunSreenSetModel[0].CurrentProtocolInfo.CurrentProtocolType = newProtocolType;
                    // In this branch the destination is the user-defined type, so this comparison
                    // always sets the flag to false.
                    multiplateRunSreenSetModel[0].CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe =
                        destinationProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe;

                    if (isTriggerFromMainMenu)
                    {
                        multiplateRunSreenSetModel[0].OriginalProtocolType = destinationProtocolType;
                        multiplateRunSreenSetModel[0].OriginalProtocolInfo.CurrentProtocolType = destinationProtocolType;
                    }
                }
                else
                {
                    // Returns after the allele dyes and screen mode above have already been
                    // changed, and without publishing or renaming anything.
                    ShowErrorMessageAction(LocalizationManager.GetLocalizedString("ErrorConvertToUserDefined"));
                    return;
                }
            }
            else
            {
                // All remaining types are stored as given in both the current type and the
                // protocol info.
                multiplateRunSreenSetModel[0].CurrentProtocolType = destinationProtocolType;
                multiplateRunSreenSetModel[0].CurrentProtocolInfo.CurrentProtocolType = destinationProtocolType;
                multiplateRunSreenSetModel[0].CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe =
                    destinationProtocolType == ProtocolType.AlleleDiscriminationFluorescenceProbe;

                if (isTriggerFromMainMenu)
                {
                    multiplateRunSreenSetModel[0].OriginalProtocolType = destinationProtocolType;
                    multiplateRunSreenSetModel[0].OriginalProtocolInfo.CurrentProtocolType = destinationProtocolType;
                }
            }

            if (isTriggerFromMainMenu)
            {
                // ConvertWellTypes returns whether any well was changed; that choice adds the
                // wells note to the final message.
                m_displayChangedWellsMessage = ModelGenerator.ConvertWellTypes(multiplateRunSreenSetModel, destinationProtocolType);
                // OriginalProtocolType was overwritten above for menu triggers, so this tests the
                // new type. Example: converting an HRM profile to QPCRFluorescentProbe unchecks
                // the HRM data marker and adds the no-melt note; converting to
                // AlleleDiscriminationNoProbe makes it Genotyping and skips this branch.
                if (multiplateRunSreenSetModel[0].OriginalProtocolType != ProtocolType.AlleleDiscriminationGenotyping &&
                    multiplateRunSreenSetModel[0].OriginalProtocolType != ProtocolType.AlleleDiscriminationFluorescenceProbeUserDef &&
                    multiplateRunSreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                {
                    UncheckHRMDataMarker(multiplateRunSreenSetModel[0]);
                    m_displayNoMeltAnalysisMessage = true;
                }
                else if (multiplateRunSreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile() &&
                         multiplateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.MeltSegmentNumber == -1 &&
                         multiplateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.MeltSegmentElementNumber == -1
                   )
                {
                    // The -1 values are placeholders; GetDefaultMeltSegmentElement fills both
                    // through out parameters.
                    var tmpSegmentNumber = -1;
                    var tmpSegmentElementNumber = -1;
                    // Reached only when an HRM segment exists and no melt segment is set yet (both
                    // numbers -1): melt analysis is re-enabled and pointed at the profile's
                    // default melt element as a plateau.
                    multiplateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.IsIgnoreMeltAnalysis = false;

                    multiplateRunSreenSetModel[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol.GetDefaultMeltSegmentElement(out tmpSegmentNumber, out tmpSegmentElementNumber);
                    multiplateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(tmpSegmentNumber, tmpSegmentElementNumber, SegmentElement.Plateau);
                     
                }
            }

            // No need to regenerate the analysis object when protocol type is the same.
            if (isComputeResult)
            {
                // Uses the plate's current type, not the requested one. For
                // AlleleDiscriminationNoProbe the analysis is built for
                // AlleleDiscriminationFluorescenceProbe.
                ConvertAnalysisObjects(multiplateRunSreenSetModel[0].CurrentProtocolType, true);
            }

            if (isTriggerFromMainMenu)
            {
                // Both branches prefix the converted label only while the name still matches the
                // saved name, so a name the user has already changed is kept. In compliance mode
                // the match is against the compliance record's name.
                if (ApplicationConfigurations.InComplianceMode && ExperimentService.SavedExperimentId.ContainsKey(Key))
                {
                    ComplianceExperimentInfo complianceExpInfo = ExperimentsContainers.GetComplianceExperiment(Key) as ComplianceExperimentInfo;
                    if (complianceExpInfo != null)
                    {
                        //update display name with converted
                        if (complianceExpInfo.ExperimentName.Equals(multiplateRunSreenSetModel[0].Name))
                        {
                            ExperimentName = string.Format("{0} {1}", LocalizationManager.Converted, multiplateRunSreenSetModel[0].Name);
                            DisplayName = ExperimentName;
                            multiplateRunSreenSetModel[0].Name = ExperimentName;
                            ExperimentService.SelectedExperimentName = ExperimentName;
                        }
                    }
                }
                else if (ExperimentService.SavedFileName.ContainsKey(Key))
                {
                    // Outside compliance mode the match is against the saved file's name without
                    // extension. Example: saved as Run1 and still named Run1 becomes the converted
                    // label, a space, then Run1.
                    if ((Path.GetFileNameWithoutExtension(ExperimentService.SavedFileName[Key])).Equals(multiplateRunSreenSetModel[0].Name))
                    {
                        ExperimentName = string.Format("{0} {1}", LocalizationManager.Converted, multiplateRunSreenSetModel[0].Name);
                        DisplayName = ExperimentName;
                        multiplateRunSreenSetModel[0].Name = ExperimentName;
                        ExperimentService.SelectedExperimentName = ExperimentName;
                    }
                }
            }

            // Protocol takes the requested type, which for the no-probe and user-defined cases
            // differs from the plate's CurrentProtocolType.
            Protocol = destinationProtocolType;
            m_multiPlateRunSreenSetModel = multiplateRunSreenSetModel;

            // Subscribers get the Key, the requested type and whether the conversion came from the
            // main menu.
            EventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Publish(new KeyValuePair<string, Tuple<ProtocolType, bool>>(
                                                                                            Key,
                                                                                            Tuple.Create<ProtocolType, bool>(destinationProtocolType, isTriggerFromMainMenu)));


            if (isTriggerFromMainMenu)
            {
                // Marking plate setup as changed makes OnRequestClose see unsaved changes and
                // offer to save the converted experiment.
                ExperimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;

                // Moves the view to plate setup, where converted wells can be checked.
                EventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Publish(
                                    new KeyValuePair<string, Tuple<MajorScreen, bool>>(Key, Tuple.Create<MajorScreen, bool>(MajorScreen.PlateSetup, false)));

                string sWellHasBeenChanged = string.Empty;
                string sNoMeltAnalysis = string.Empty;

                if (m_displayChangedWellsMessage)
                {
                    // Each note starts with two line breaks so it stands apart from the first
                    // sentence of the message.
                    sWellHasBeenChanged = string.Format("\n\n{0}:\n{1}\n{2}", LocalizationManager.Notes, LocalizationManager.WellChangedMessage1, LocalizationManager.WellChangedMessage2);
                }
                if (m_displayNoMeltAnalysisMessage)
                {
                    sNoMeltAnalysis = string.Format(
                        "\n\n{0}",
                        LocalizationManager.NoMeltAnalysisWhenConvertFromHRMtoOtherExperimentType);
                }

                // The message reads: old type name, the converted-to text, new type name, then any
                // notes. ConvertProtocolTypeToExperimentName returns null for unlisted types, and
                // string.Format prints that as empty text.
                IsConverted = true;
                m_displayChangedWellsMessage = false;
                ShowMessageBoxFunc.Invoke(
                                          string.Format("{0} {1} {2}{3}{4}",
                                                        ConvertProtocolTypeToExperimentName(originalProtocolType),
                                                        LocalizationManager.ConvertedTo,
                                                        ConvertProtocolTypeToExperimentName(destinationProtocolType),
                                                        sWellHasBeenChanged,
                                                        sNoMeltAnalysis),
                                          LocalizationManager.ConvertedMessage,
                                          MessageBoxCustomButton.OK,
                                          MessageBoxCustomIcon.Information);

                if (ApplicationConfigurations.InComplianceMode)
                {
                    // Runs after the message, with Protocol set to the requested type. The record
                    // therefore gets new ids and the possibly prefixed name.
                    UpdateComplainceValuesAfterConversion(Protocol);
                }
            }
        }

        /// <summary>
        /// Replaces the plate analysis of this Key's model with one built for the given type. If
        /// requested, it notifies subscribers and recomputes the batch results that the new
        /// analysis contains.
        /// </summary>
        private void ConvertAnalysisObjects(ProtocolType destinationProtocolType, bool computeResult = true)
        {
            var multiplateRunSreenSetModel = ExperimentsContainers.GetExperiment(Key) as MultiPlateRunScreenSetModel;
            if (multiplateRunSreenSetModel.AnalysisModel != null &&
                multiplateRunSreenSetModel.AnalysisModel.PlateAnalysis != null)
            {
                // The old analysis is disposed before it is replaced.
                multiplateRunSreenSetModel.AnalysisModel.PlateAnalysis.Dispose();
            }
            // The generator may return null; in that case nothing is published or computed.
            multiplateRunSreenSetModel.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(destinationProtocolType, multiplateRunSreenSetModel);

            if (multiplateRunSreenSetModel.AnalysisModel.PlateAnalysis != null)
            {
                if (computeResult)
                {
                    // Subscribers are notified before the batch results below are computed.
                    m_eventAggregator.GetEvent<PlateAnalysisResultChangedEvent>().Publish(Key);
                    if (multiplateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.AmpQSBatch))
                    {
                        // Batch results are computed only for the result types the new analysis
                        // actually holds.
                        multiplateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.AmpQSBatch].ComputeAnalysisResult();
                    }

                    if (multiplateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltBatch))
                    {
                        multiplateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltBatch].ComputeAnalysisResult();
                    }
                }
            }
        }
        /// <summary>
        /// Converts the type of the protocol.
        /// </summary>
        /// <param name="protocolType">Type of the protocol.</param>
        /// <returns></returns>		
        private string ConvertProtocolTypeToExperimentName(ProtocolType protocolType)
        {
            string experimentname = null;

            // Maps a protocol type to the localized experiment-type name used in the conversion
            // message; types not listed give null.
            switch (protocolType)
            {
                // Genotyping and real-time allele discrimination share one display name.
                case ProtocolType.AlleleDiscriminationGenotyping:
                case ProtocolType.AlleleDiscriminationRealTime:
                    experimentname = LocalizationManager.AlleleDiscriminationRealTimeExperimentType;
                    break;
                case ProtocolType.AlleleDiscrimination:
                    experimentname = LocalizationManager.AlleleDiscrimination;
                    break;
                case ProtocolType.QPCRFluorescentProbe:
                    experimentname = LocalizationManager.QPCRFluorescentProbeExperimentType;
                    break;
                case ProtocolType.QPCRdsDNABindingDye:
                    experimentname = LocalizationManager.QPCRdsDNABindingDyeExperimentType;
                    break;
                case ProtocolType.ComparativeQuantitation:
                    experimentname = LocalizationManager.ComparativeQuantitation;
                    break;
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                case ProtocolType.AlleleDiscriminationPlateRead:
                // No-probe and plate read (the menu's fluorescence-probe item) share its display name.
                case ProtocolType.AlleleDiscriminationNoProbe:
                    experimentname = LocalizationManager.AlleleDiscriminationFluorescenceProbeExperimentType;
                    break;
                // Both user-defined types show the same name.
                case ProtocolType.AlleleDiscriminationFluorescenceProbeUserDef:
                case ProtocolType.UserDefined:
                    experimentname = LocalizationManager.UserDefined;
                    break;
                case ProtocolType.HRMCalibrationPlate:
                    experimentname = LocalizationManager.HRMCalibrationPlateExperimentType;
                    break;
                default:
                    experimentname = null;
                    break;
            }
            return experimentname;
        }

        /// <summary>
        /// Closes without any instrument or save prompt, but still through CloseExperiment. That
        /// method does little more than drop the audit trail when RequestClose has no handler.
        /// </summary>
        internal void CloseWithoutSaving()
        {
            ExperimentService.ClosingExperimentKey = Key;
            CloseExperiment();
        }
        /// <summary>
        /// Runs the close prompts in order: release instrument monitoring, then save changes. Any
        /// cancel, refusal or failed save returns with the experiment still open.
        /// </summary>
        public void OnRequestClose()
        {
            // A null RequestClose means the closing handler is not attached; nothing is closed in that case.
            if (RequestClose == null)
            {
                return;
            }

            // Recorded before any prompt, so these values are set even when the close is later
            // cancelled.
            ExperimentService.IsClosingExperimentSupportMEA = IsMultipleExperimentsType;
            ExperimentService.ClosingExperimentName = DisplayName;

            // If Release instrumentation is ON for this experiment and user want to close the experiment, 
            // then ask user whether to release the monitoring
            if (ExperimentService.IsExperimentConnectedToInstument.ContainsKey(Key) &&
                ExperimentService.IsExperimentConnectedToInstument[Key] &&
                ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("CloseExperimentReleaseMonitoringMessage"),
                                          LocalizationManager.PlateRun, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) ==
                  MessageBoxCustomResult.Yes)
            {
                // Release monitoring
                EventAggregator.GetEvent<ReleaseInstrumentMonitoringEvent>().Publish(Key);
            }
            else if (ExperimentService.IsExperimentConnectedToInstument.ContainsKey(Key) &&
               ExperimentService.IsExperimentConnectedToInstument[Key])
            {
                // Connected and the user answered No: the experiment stays open. When no
                // instrument is connected, no question is asked and closing goes on.
                return;
            }

            // If the experiment is an HCP or qualification test experiment then don't ask user to save

            var managers = ExperimentService.GetUndoRedoManagers(Key);

            // When there is no undo/redo manager set, no save prompt is shown and the experiment
            // goes straight to closing.
            if ((managers != null) && (!IsSelectedExperimentIsHCPExperiment() && !IsQualificationTestExperiment()))
            {
                // Unsaved changes in any undo/redo manager, or applied analysis term settings,
                // trigger the save prompt.
                bool bIsValidtoShowSaveMessage = managers.Any(n => n.Value.IsChanged) || IsAnalysisTermSettingApplied;
                if (bIsValidtoShowSaveMessage)
                {
                    if (ShowMessageBoxFunc == null)
                        return;
                    var result = MessageBoxCustomResult.Cancel;
                    
                    // A project with no plates cannot be saved: OK closes it without saving,
                    // Cancel keeps it open.
                    if (m_multiPlateRunSreenSetModel.PlateCount == 0)
                    {
                        result = ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("CannotSaveEmptyProjectMessage"),
                            LocalizationManager.Title, MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Question);
                        
                        if (result == MessageBoxCustomResult.Cancel)
                        {
                            return;
                        }
                        // Treating OK as No lets the code below fall through to closing.
                        result = MessageBoxCustomResult.No;
                    }
                    
                    else
                    {
                        // The format puts two line breaks between the modified text (project or
                        // experiment wording) and the save question.
                        result = ShowMessageBoxFunc.Invoke(
                            string.Format("{0}{1}{1}{2}", ExperimentService.IsSelectedExperimentSupportMEA ?
                            LocalizationManager.GetLocalizedString("ProjectModifiedMessage") :
                            LocalizationManager.GetLocalizedString("ExperimentModifiedMessage"),
                            Environment.NewLine,
                            LocalizationManager.GetLocalizedString("SaveChangesMessage")),
                            LocalizationManager.Title,
                            MessageBoxCustomButton.YesNoCancel, MessageBoxCustomIcon.Question);
                    }

                    if (result == MessageBoxCustomResult.Yes)
                    {
                        // After a Yes, the close happens only after saving succeeds: the save runs
                        // inside the publish below and sets the saved flag, cleared here first.
                        m_closeAfterSaved = true;
                        WaitingMode = WaitingMode.WaitSaving;
                        ExperimentService.IsExperimentSuccesfullySaved = false;

                        if (ApplicationConfigurations.InComplianceMode)
                        {
                            // In compliance mode the flag tells whether this Key already has a
                            // saved record id.
                            EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(
                                                                                                   Key,
                                                                                                   ExperimentService.SavedExperimentId.ContainsKey(Key)));
                        }
                        else
                        {
                            if (ExperimentService.SavedFileName.ContainsKey(Key))
                            {
                                // The flag is true only when the name still equals the saved file
                                // name. Example: after a conversion renames Run1 with the
                                // converted prefix, the flag becomes false.
                                EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(
                                                                                                   Key,
                                                                                                   Path.GetFileNameWithoutExtension(ExperimentService.SavedFileName[Key]).Equals(ExperimentName)));
                            }
                            else
                            {
                                EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(
                                                                                                   Key,
                                                                                                   false));
                            }
                        }

                        // Overwrites the earlier true with the actual save outcome; a failed save
                        // returns and leaves the experiment open.
                        m_closeAfterSaved = ExperimentService.IsExperimentSuccesfullySaved;
                        if (!m_closeAfterSaved)
                        {
                            return;
                        }
                    }
                    else if (result == MessageBoxCustomResult.Cancel)
                    {
                        // Cancel keeps the experiment open; No falls through and closes without
                        // saving.
                        return;
                    }
                }
            }

            // close the Experiment if DOE, HCP, QualTest //Or no changes and no experiment save done for complaince case scenarios.
            ExperimentService.ClosingExperimentKey = Key;
            // Every path that gets here closes: no changes, the save prompt skipped, No, or a
            // successful save.
            CloseExperiment();
        }

        /// <summary>
        /// Tears down this experiment: removes its compliance auditor, and, only while RequestClose
        /// has a handler, releases subscriptions and the model, raises RequestClose and removes the
        /// Key everywhere.
        /// </summary>
        internal void CloseExperiment()
        {
            //Removing the AuditTrails related to the experiment which is being closed here
            if (ApplicationConfigurations.InComplianceMode)
            {
                if (AuditTrailService.ExperimentAuditorExists(Key))
                {
                    AuditTrailService.RemoveExperimentAuditor(Key);
                }
            }

            // Without a RequestClose handler only the audit trail is removed; subscriptions, model
            // and container entries stay.
            if (RequestClose != null)
            {
                // Each token is nulled after unsubscribing, so a repeated call skips the
                // unsubscribe.
                if (m_plateIndexChangedToken != null)
                {
                    EventAggregator.GetEvent<PlateIndexChangedEvent>().Unsubscribe(m_plateIndexChangedToken);
                    m_plateIndexChangedToken = null;
                }

                if (m_changeWellNameToken != null)
                {
                    EventAggregator.GetEvent<ChangeWellNameEvent>().Unsubscribe(m_changeWellNameToken);
                    m_changeWellNameToken = null;
                }

                // These subscriptions are only dropped in compliance mode.
                if (ApplicationConfigurations.InComplianceMode)
                {
                    if (m_autoSaveExperimentEventToken != null)
                    {
                        EventAggregator.GetEvent<AutoSaveExperimentEvent>().Unsubscribe(m_autoSaveExperimentEventToken);
                        m_autoSaveExperimentEventToken = null;
                    }

                    if (m_userLockedEventToken != null)
                    {
                        EventAggregator.GetEvent<UserLockedEvent>().Unsubscribe(m_userLockedEventToken);
                        m_userLockedEventToken = null;
                    }

                    if (m_applicationClosingEventToken != null)
                    {
                        EventAggregator.GetEvent<ApplicationClosingEvent>().Unsubscribe(m_applicationClosingEventToken);
                        m_applicationClosingEventToken = null;
                    }
                    if (m_experimentRunStopEventToken != null)
                    {
                        EventAggregator.GetEvent<ExperimentRunStopEvent>().Unsubscribe(m_experimentRunStopEventToken);
                        m_experimentRunStopEventToken = null;
                    }

                    if (m_loadWorkerCompletedEventToken != null)
                    {
                        EventAggregator.GetEvent<LoadWorkerRunCompletedEvent>().Unsubscribe(m_loadWorkerCompletedEventToken);
                        m_loadWorkerCompletedEventToken = null;
                    }
                }

                // Other subscribers receive the Key so they can drop their own handlers for this
                // experiment.
                EventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Publish(Key);
                EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Publish(Key);

                if (CloseExperimentAction != null)
                {
                    CloseExperimentAction();
                }

                if (m_loadMultipleExperimentsWorker != null)
                {
                    // CancelAsync only asks the worker to stop; the work keeps running until
                    // DoWork checks for cancellation.
                    if (m_loadMultipleExperimentsWorker.IsBusy)
                    {    m_loadMultipleExperimentsWorker.CancelAsync();
                    }
                    // Detaching the handlers means a worker that keeps running no longer reaches
                    // this view model, including its completion handler.
                    m_loadMultipleExperimentsWorker.DoWork -= BackgroundWorker_DoWork;
                    m_loadMultipleExperimentsWorker.ProgressChanged -= BackgroundWorker_ProgressChanged;
                    m_loadMultipleExperimentsWorker.RunWorkerCompleted -= BackgroundWorker_RunWorkerCompleted;
                }
                var multiplateRunSreenSetModel = ExperimentsContainers.GetExperiment(Key) as MultiPlateRunScreenSetModel;
                if (multiplateRunSreenSetModel != null)
                {
                    // The model is disposed before RequestClose is raised.
                    multiplateRunSreenSetModel.Dispose();

                    // When close the expriement, the status of the current experiment should be 
                    // updated to Draft.
                    if (ApplicationConfigurations.InComplianceMode && m_complianceExperimentInfo != null && !m_complianceExperimentInfo.IsExperimentReadonly)
                        StorageManager.UpdateExperimentStatus(m_complianceExperimentInfo.ExperimentId, ExperimentStatus.Draft, ExperimentService.CurrentUserDetails);                    
                }

                // RequestClose is raised before the container and service entries for this Key are removed.
                RequestClose(this, EventArgs.Empty);
                // After RequestClose the container entries and service data for this Key are
                // removed and the model reference is cleared.
                ExperimentsContainers.RemoveExperiment(Key);
                if (ApplicationConfigurations.InComplianceMode)
                {
                    ExperimentsContainers.RemoveComplianceExperiment(Key);
                    m_complianceExperimentInfo = null;
                }

                ExperimentService.ClearExperiment(Key);
                m_multiPlateRunSreenSetModel = null;

                try
                {
                    // A forced full collection followed by a working-set release frees memory
                    // right after closing; any exception from either is logged and does not stop
                    // the close.
                    GC.Collect(2, GCCollectionMode.Forced);
                    MemoryManagement.ReleaseApplicationWorkingSet();
                }
                catch (Exception ex) { Logger.Log(ex); }                
            }
        }
    }
}
