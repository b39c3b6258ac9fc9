/*
 * Loads an experiment or template from storage into this tab, and saves the tab's model to a file
 * or to the database. Loading disposes any open model, gets the new one from StorageManager (or
 * takes one that was loaded earlier), applies analysis term settings and rebuilds dye brushes on
 * the UI thread. It then registers the model and its compliance info under Key in
 * ExperimentsContainers and creates the tab's auditor. The save methods fetch the model for a key
 * from ExperimentsContainers, write it through StorageManager, strip the "*" from DisplayName and
 * clear the undo managers' IsChanged flags. The methods share the m_multiPlateRunSreenSetModel,
 * m_complianceExperimentInfo and m_isSavePostRunExperiment fields.
 */
#pragma warning disable 1591

namespace Agilent.AriaMx.Module.MainExperiment
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;

    using Agilent.AriaMx.CommonControls;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.AuditTrailServices;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.Storage;
    using Agilent.AriaMx.UndoRedo;

    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Practices.ServiceLocation;

    public partial class ExperimentViewModel : NotificationObject
    {
        #region Public Methods

        /// <summary>
        /// Function is used to load experiment from 
        /// </summary>
        /// <param name="experimentDetails"></param>
        public void LoadExperimentFromDatabase(ComplianceExperimentInfo experimentDetails)
        {
            // Clears the state left by an earlier load. If the load fails, ExperimentError is set
            // to NullObject further down; targetProtocolType stays Unused and is passed as it is
            // to UpdateMultiPlateScreenSetupModel.
            ExperimentError = ExperimentError.None;
            IsMultipleExperimentsType = false;
            ProtocolType targetProtocolType = ProtocolType.Unused;

            // Runs only when a model is already open in this tab. Handlers keyed by Key are
            // unsubscribed on the UI thread before the model is disposed, so they are detached
            // before the model goes away.
            if (this.m_multiPlateRunSreenSetModel != null)
            {
                this.ExperimentService.ClosingExperimentKey = this.Key;
                Application.Current.Dispatcher.Invoke(new Action(() => { this.m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Publish(this.Key); }));
                this.m_multiPlateRunSreenSetModel.Dispose();

                // The changes of the old model go with it: the loaded experiment starts unchanged.
                this.ClearUndoRedoManagers();

                // Sets the previous database experiment's status back to NoStatus, unless it was
                // open read-only.
                if (m_complianceExperimentInfo != null && !m_complianceExperimentInfo.IsExperimentReadonly)
                {
                    this.StorageManager.UpdateExperimentStatus(m_complianceExperimentInfo.ExperimentId, ExperimentStatus.NoStatus, this.ExperimentService.CurrentUserDetails);
                }
            }

            // Both values are typed object because storage fills them through ref parameters.
            // modelObject starts with the current field value, which the storage call or the
            // preloaded model replaces.
            object tempComplianceExpFileInfo = experimentDetails;
            object modelObject = m_multiPlateRunSreenSetModel;

            // A non-empty TemplateId selects a template load, and experimentDetails is then
            // ignored: the compliance info is built from this view model's own TemplateId,
            // ExperimentId and ExperimentName, with status NoStatus.
            if (!String.IsNullOrEmpty(TemplateId))
            {
                tempComplianceExpFileInfo = new ComplianceExperimentInfo
                    {
                        TemplateId = TemplateId,
                        ExperimentId = ExperimentId,
                        ExperimentName = ExperimentName,
                        Status = ExperimentStatus.NoStatus
                    };
                this.StorageManager.LoadTemplate(this.TemplateId, ref tempComplianceExpFileInfo, ref modelObject);
            }
            else
            {
                // m_isExperimentLoaded means a model was already loaded into
                // m_tempLoadedMultiPlateModel. That model is used once: the flag and the field are
                // cleared, so the next call reads from storage again. On that path,
                // tempComplianceExpFileInfo stays experimentDetails.
                if (!m_isExperimentLoaded)
                {
                    this.StorageManager.Load(experimentDetails.ExperimentId, ref tempComplianceExpFileInfo, ref modelObject, this.ExperimentService.CurrentUserDetails);
                }
                else
                {
                    this.m_isExperimentLoaded = false;
                    modelObject = m_tempLoadedMultiPlateModel;
                    m_tempLoadedMultiPlateModel = null;
                }
            }

            // The "as" cast yields null when storage produced no model or a different type. The
            // method then logs, sets NullObject and returns before anything is registered.
            this.m_multiPlateRunSreenSetModel = modelObject as MultiPlateRunScreenSetModel;

            if (m_multiPlateRunSreenSetModel == null)
            {
                LogErrorMessage("m_multiPlateRunSreenSetModel cannot be null", ExperimentViewModel.LOAD_EXPERIMENT_FROM_DATABASE);
                this.ExperimentError = ExperimentError.NullObject;
                return;
            }

            // Analysis term settings go onto the model before it is registered in the containers
            // or passed to UpdateMultiPlateScreenSetupModel.
            this.CheckAndInstanceIAnalysis(this.m_multiPlateRunSreenSetModel);

            this.m_complianceExperimentInfo = tempComplianceExpFileInfo as ComplianceExperimentInfo;

            // Brushes are WPF objects, so they are built synchronously on the UI thread. Every
            // plate's optical path that has a DyeBrushString gets a new SolidColorBrush parsed
            // from it, for example "Red" gives an opaque red brush. Null entries and empty strings
            // are skipped. A string that cannot be parsed throws, and nothing in this method
            // catches it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                for (int j = 0; j < this.m_multiPlateRunSreenSetModel.PlateCount; j++)
                {
                    for (int i = 0;
                         i <
                         this.m_multiPlateRunSreenSetModel[j].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList
                             .Count;
                         i++)
                    {
                        if (this.m_multiPlateRunSreenSetModel[j].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i] == null || string.IsNullOrEmpty(this.m_multiPlateRunSreenSetModel[j].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[i].DyeBrushString)) continue;
                        string tempString =
                            this.m_multiPlateRunSreenSetModel[j].PlateSetupScreenModel.PlateProtocol
                                .DefaultOpticalPathList[i].DyeBrushString;
                        this.m_multiPlateRunSreenSetModel[j].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList[
                            i].DyeBrush =
                            new SolidColorBrush(
                                (Color)ColorConverter.ConvertFromString(tempString));
                    }
                }
            }));
            this.UpdateMultiPlateScreenSetupModel(ref this.m_multiPlateRunSreenSetModel, false, null, targetProtocolType);

            // Both containers are keyed by Key, so any entry from an earlier load is removed
            // before the new model and compliance info are added.
            if (this.ExperimentsContainers.GetExperiment(this.Key) != null)
            {
                this.ExperimentsContainers.RemoveExperiment(this.Key);
            }

            this.ExperimentsContainers.AddNewExperiment(this.Key, this.m_multiPlateRunSreenSetModel);
            if (this.ExperimentsContainers.GetComplianceExperiment(this.Key) != null)
            {
                this.ExperimentsContainers.RemoveComplianceExperiment(this.Key);
            }

            this.ExperimentsContainers.AddNewComplianceExperiment(this.Key, this.m_complianceExperimentInfo);
            // Uses the default isNewExperiment = true, so in compliance mode the tab gets a fresh
            // auditor and the old audit log is dropped.
            this.CreateExperimentAuditor();
            this.AllowSaveToDatabase = true;
            this.UpdateExperimentReadWriteStatus();

            // The message is shown only for experiment loads, never for template loads, and only
            // while m_displayNoMeltAnalysisMessage is true. The type shown is taken from plate 0's
            // OriginalProtocolType.
            if (String.IsNullOrEmpty(TemplateId) && this.m_displayNoMeltAnalysisMessage == true)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var message = new StringBuilder();

                    message.AppendFormat(LocalizationManager.NoMeltAnalysisOnHRMSegmentsInNoneHRMExperimentType, CurrentExperimentType(this.m_multiPlateRunSreenSetModel[0].OriginalProtocolType, true ));
                    message.AppendLine();
                    message.AppendLine();
                    message.Append(LocalizationManager.ConvertExperimentForHRMAnalysis);

                    this.ShowMessageBoxFunc(message.ToString(), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                }));
            }
        }

        /// <summary>
        /// Skips models whose plate 0 is a qualification test result. The manager is resolved from
        /// ServiceLocator once and cached in the field. A pre-run model (no instrument data) gets
        /// the new-experiment presets. A post-run model gets the stored settings, and the returned
        /// bool goes to IsAnalysisTermSettingApplied. Only that post-run call is guarded: its
        /// exception is shown to the user and the load goes on.
        /// </summary>
        private void CheckAndInstanceIAnalysis(MultiPlateRunScreenSetModel multiPlateRunSreenSetModel)
        {
            if (multiPlateRunSreenSetModel[0] != null && multiPlateRunSreenSetModel[0].CurrentProtocolType != ProtocolType.QualificationTestResults)
            {
                if (m_analysisTermSettingManager == null)
                {
                    m_analysisTermSettingManager = ServiceLocator.Current.GetInstance<IAnalysisTermSettingManager>();
                    
                    // Errors met while discovering analysis term setting plugin assemblies are shown to the user.
                    if (m_analysisTermSettingManager.ExceptionString != null && m_analysisTermSettingManager.ExceptionString.Count > 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Only the first discovery error is shown. The list is then cleared
                            // and set to null, so the check above does not show it again.
                            this.ShowErrorMessageAction(m_analysisTermSettingManager.ExceptionString[0]);
                            m_analysisTermSettingManager.ExceptionString.Clear();
                            m_analysisTermSettingManager.ExceptionString = null;
                        }));
                    }
                }

                if (multiPlateRunSreenSetModel[0].PlateRunInstrumentData.HaveData == false)
                {
                    m_analysisTermSettingManager.LoadPreSetAnalysisTermSettingNewExperiment(ref multiPlateRunSreenSetModel);
                }
                else
                {
                    try
                    {
                        IsAnalysisTermSettingApplied = m_analysisTermSettingManager.LoadPreSetAnalysisTermSetting(ref multiPlateRunSreenSetModel);
                    }
                    catch (Exception)
                    {                       
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.ShowErrorMessageAction(LocalizationManager.ExceptionMessageDuringApplyAnalysisSetting);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Validate the file structure and version. Throw exception when file validation failed.
        /// </summary>
        /// <param name="filename">file to validate</param>
        public void ValidateExperimentFile(string filename)
        {
            // Any validation exception from storage propagates to the caller, which is how a
            // failed check is reported.
            StorageManager.Validate(filename);
        }

        /// <summary>
        /// Validate the experiment based on the experiment Id.
        /// </summary>
        /// <param name="experimentId">experiment to be validated</param>
        /// <returns>bool if the experiment is present</returns>
        public bool ValidateExperiment(string experimentId)
        {
            // When a template is open, its presence decides the result and experimentId is
            // ignored.
            if(!string.IsNullOrEmpty(this.TemplateId))
            {
                return StorageManager.IsTemplatePresent(this.TemplateId);
            }
            return this.StorageManager.IsExperimentPresent(experimentId, false);
        }

        /// <summary>
        /// Check if the experiment is a post run experiment or not. 
        /// If there is an instrument data, then it will take it as post run experiment.
        /// Used in check/load experiment and save/saveas scenarios.
        /// </summary>
        /// <param name="multiPlateModel">multiplate model</param>
        /// <returns>bool true if it's post run experiment</returns>
        public bool CheckIfPostRunExperiment(MultiPlateRunScreenSetModel multiPlateModel)
        {
            // if there is an instrument data then take it as post run experiment
            if (multiPlateModel != null && multiPlateModel.PlateCount > 0 && multiPlateModel[0].PlateRunInstrumentData != null &&
                multiPlateModel[0].PlateRunInstrumentData.HaveData)
            {
                // Only plate 0 is checked. A null model, zero plates or missing instrument data
                // all give false.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Function is used to save the Experiment after done with dirty check and cross check operations.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool SaveExperiment(string filename)
        {
            // Passes -1 as the plate index, the same value that SaveTemplate uses for a tab that
            // is not a multiple-experiments type.
            return SaveExperiment(filename: filename, isTemplate: false, selectedPlateIndex: -1);
        }

        /// <summary>
        ///Function is used to save the Experiment with 'Index 0' after done with dirty check and cross check operations.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool SaveTemplate(string filename)
        {
            // A multiple-experiments tab saves the template with the currently selected plate
            // index instead of -1.
            if (this.IsMultipleExperimentsType)
            {
                return this.SaveExperiment(filename: filename, isTemplate: true, selectedPlateIndex: m_selectedPlateIndex);
            }

            return this.SaveExperiment(filename: filename, isTemplate: true, selectedPlateIndex: -1);
        }

        public bool SaveTemplateInDatabase(ComplianceExperimentInfo expFileInfo, string key)
        {
            // With file-system compliance operations, only the model must exist under key.
            // Otherwise the compliance entry must exist as well. Debug.Assert stops only debug
            // builds; the method returns false in both cases.
            if (!(expFileInfo.ComplainceModeOperationsOnFileSystem))
            {
                if (ExperimentsContainers.GetExperiment(key) == null || this.ExperimentsContainers.GetComplianceExperiment(key) == null)
                {
                    Debug.Assert(false, "ExperimentsContainers.GetExperiment(key) is null inside SaveTemplateInDatabase");
                    return false;
                }
            }
            else
            {
                if (this.ExperimentsContainers.GetExperiment(key) == null)
                {
                    Debug.Assert(false, "ExperimentsContainers.GetExperiment(key) is null inside SaveTemplateInDatabase");
                    return false;
                }
            }

            // Repoints this view model's field at the model of the given key, which may not be
            // this tab's Key.
            this.m_multiPlateRunSreenSetModel = this.ExperimentsContainers.GetExperiment(key) as MultiPlateRunScreenSetModel;

            try
            {
                // A false result returns without any message, while an exception shows its
                // message. In both cases DisplayName keeps its "*". The undo managers are left
                // unchanged for templates.
                bool saveTemplate = this.StorageManager.SaveTemplate(this.m_multiPlateRunSreenSetModel, expFileInfo, this.ExperimentService.CurrentUserDetails);
                if (!saveTemplate)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.ShowErrorMessageAction(ex.Message);
                return false;
            }

            // Replace removes every asterisk, for example "Run1*" becomes "Run1", so a name that
            // contains "*" of its own loses it too.
            this.DisplayName = this.DisplayName.Replace("*", string.Empty);
            return true;
        }

        /// <summary>
        /// Actual implementataion that calls the Experiment Module to save the experiment   gets.
        /// </summary>
        /// <param name="filename">Existing file name.</param>
        /// <param name="isTemplate">indicates whether the file is template or experiment</param>
        /// <param name="selectedPlateIndex">incicates template plate index </param>
        /// <returns></returns>
        public bool SaveExperiment(string filename, bool isTemplate, int selectedPlateIndex)
        {
            // Saves the model registered under this tab's Key, not a key passed in by the caller.
            if (this.ExperimentsContainers.GetExperiment(this.Key) == null)
            {
                Debug.Assert(false);
                return false;
            }

            StorageOption storageOption = StorageOption.Experiment;
            if (isTemplate)
                storageOption = StorageOption.Template;

            this.m_multiPlateRunSreenSetModel = this.ExperimentsContainers.GetExperiment(this.Key) as MultiPlateRunScreenSetModel;
            try
            {
                // A post-run save writes the experiment back as pre-run. An existing file is
                // deleted first. If there is none, the file is created and deleted at once, so a
                // path that cannot be written throws here, before the model is reset, and the
                // catch returns false. The in-memory model itself is reset: analysis, run data,
                // HRM calibration and plate 0's ExperimentInfo.
                if (this.m_isSavePostRunExperiment)
                {
                    //// Need this bec no delete function in Storage
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                    else
                    {
                        FileStream fileStream = File.Create(filename);
                        fileStream.Dispose();
                        File.Delete(filename);
                    }

                    //// Reset experiment to pre run
                    this.m_multiPlateRunSreenSetModel.AnalysisModel.Reset();
                    this.m_multiPlateRunSreenSetModel[0].AnalysisScreenModel.Reset();
                    this.m_multiPlateRunSreenSetModel[0].PlateRunInstrumentData.ResetRunData();

                    // HRM calibration and manual calls are reset only when both the analysis model
                    // and its calibration data exist.
                    if (m_multiPlateRunSreenSetModel[0].AnalysisScreenModel != null && m_multiPlateRunSreenSetModel[0].AnalysisScreenModel.HRMCalibrationData != null)
                    {
                        m_multiPlateRunSreenSetModel[0].AnalysisScreenModel.HRMCalibrationData.ResetCalibrationData();
                        m_multiPlateRunSreenSetModel[0].AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.ClearHRMManualCallAssignment();
                    }
                    this.m_multiPlateRunSreenSetModel[0].ExperimentInfo = new ModelNew.PlateRun.ExperimentInfo();
                    // Tells listeners that this key no longer has instrument data, matching the
                    // reset model.
                    this.m_eventAggregator.GetEvent<UpdateHasInstrumentDataEvent>().Publish(new KeyValuePair<string, bool>(this.Key, false));

                    // In compliance mode, the database record saved earlier for this key goes back
                    // to NoStatus and is forgotten. The tab's compliance entry and the selected
                    // experiment info are also dropped, so this file save no longer carries them.
                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        if (this.ExperimentService.SavedExperimentId.ContainsKey(this.Key))
                        {
                            //// Update Existing Experiment Status to back to Status NoStatus while changing status of current experiment after 'save as'
                            this.StorageManager.UpdateExperimentStatus(this.ExperimentService.SavedExperimentId[this.Key], ExperimentStatus.NoStatus, this.ExperimentService.CurrentUserDetails);
                            this.ExperimentService.SavedExperimentId.Remove(this.Key);
                        }

                        if (this.ExperimentsContainers.GetComplianceExperiment(this.Key) != null)
                        {
                            this.ExperimentsContainers.RemoveComplianceExperiment(this.Key);
                            this.ExperimentService.SelectedExperimentInfo = null;
                        }
                    }
                }

                this.StorageManager.Save(this.m_multiPlateRunSreenSetModel, filename, storageOption, selectedPlateIndex, true);
                // The completion and reconnect events fire only after a successful post-run save.
                // An exception returns before the flag is cleared, so the tab stays in post-run
                // save mode.
                if (this.m_isSavePostRunExperiment)
                {
                    this.m_eventAggregator.GetEvent<SavePostRunExperimentCompletedEvent>().Publish(this.Key);
                    this.m_eventAggregator.GetEvent<OpenInstrumentConnectionEvent>().Publish(InstrumentExplorerMode.Connect);
                }

                this.m_isSavePostRunExperiment = false;
                this.IsAnalysisTermSettingApplied = false;
            }
            catch (Exception ex)
            {
                this.ShowErrorMessageAction(ex.Message);
                return false;
            }

            this.DisplayName = this.DisplayName.Replace("*", string.Empty);

            // Only experiment saves mark the undo managers unchanged. A template save leaves the
            // experiment marked as changed.
            if (!isTemplate)
            {
                foreach (var actionManager in this.ExperimentService.GetUndoRedoManagers(this.Key))
                {
                    actionManager.Value.IsChanged = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Saves the experiment registered under the given key to the database.
        /// </summary>
        /// <param name="experimentInfo">compliance information of the experiment to be saved</param>
        /// <param name="key">key of the experiment in the container</param>
        /// <returns></returns>
        public bool SaveExperimentInDatabase(ComplianceExperimentInfo experimentInfo, string key)
        {
            // A missing model or a null experimentInfo fails the save before any state is touched;
            // the asserts stop only debug builds.
            if (this.ExperimentsContainers.GetExperiment(key) == null)
            {
                Debug.Assert(false, "ExperimentsContainers.GetExperiment(key) is null");
                return false;
            }

            if (experimentInfo == null)
            {
                Debug.Assert(false, "Experiment Id is null.");
                return false;
            }

            this.m_multiPlateRunSreenSetModel = this.ExperimentsContainers.GetExperiment(key) as MultiPlateRunScreenSetModel;
            this.m_complianceExperimentInfo = experimentInfo;

            try
            {
                // A different ExperimentId from the stored entry means Save As. For example,
                // stored "A" and saving "B" clears BaseExperimentDataId and builds a new trail.
                // The same Id means a new revision: its base is the stored ExperimentDataId, and
                // the key's auditor writes its entries into experimentInfo. No stored entry is
                // also treated as Save As.
                var complianceExperimentForKey = this.ExperimentsContainers.GetComplianceExperiment(key) as ComplianceExperimentInfo;
                if (complianceExperimentForKey != null)
                {
                    if (!complianceExperimentForKey.ExperimentId.Equals(experimentInfo.ExperimentId))
                    {
                        experimentInfo.BaseExperimentDataId = null;
                        this.CreateAuditTrailForsaveasOperation(key, ref experimentInfo);
                    }
                    else
                    {
                        experimentInfo.BaseExperimentDataId = complianceExperimentForKey.ExperimentDataId;
                        if (this.AuditTrailService != null && this.AuditTrailService.ExperimentAuditorExists(key))
                        {
                            this.AuditTrailService.GetExperimentAuditor(key).ComposeExperimentAuditTrail(experimentInfo);
                        }
                    }
                }
                else
                {
                    this.CreateAuditTrailForsaveasOperation(key, ref experimentInfo);
                }

                if (this.m_multiPlateRunSreenSetModel != null && this.m_multiPlateRunSreenSetModel.PlateCount > 0)
                {
                    // Plate 0 takes the experiment name, so the stored model carries the same name
                    // as the database record.
                    this.m_multiPlateRunSreenSetModel[0].Name = experimentInfo.ExperimentName;
                }

                if (this.StorageManager.Save(this.m_multiPlateRunSreenSetModel, this.m_complianceExperimentInfo, this.ExperimentService.CurrentUserDetails, false))
                {
                    // The entries are stored with this revision (or left behind by Save As); later edits start a
                    // new list.
                    if (this.AuditTrailService != null && this.AuditTrailService.ExperimentAuditorExists(key))
                    {
                        this.AuditTrailService.GetExperimentAuditor(key).ClearLogCache();
                    }

                    bool needsToPublishReadOnlyEvent = false;
                    // After a successful save, a Save As moves the UnderProcessing status from the
                    // previous experiment to the new one. If the previous one was read-only, the
                    // tab is announced as writable once the new compliance entry is registered.
                    // With no previous entry, only the new experiment is marked UnderProcessing.
                    var previousExpFile = this.ExperimentsContainers.GetComplianceExperiment(this.Key) as ComplianceExperimentInfo;
                    if (previousExpFile != null)
                    {
                        if (!previousExpFile.ExperimentId.Equals(experimentInfo.ExperimentId))
                        {
                            this.StorageManager.UpdateExperimentStatus(previousExpFile.ExperimentId, ExperimentStatus.NoStatus, this.ExperimentService.CurrentUserDetails);
                            this.StorageManager.UpdateExperimentStatus(experimentInfo.ExperimentId, ExperimentStatus.UnderProcessing, this.ExperimentService.CurrentUserDetails);

                            if (previousExpFile.IsExperimentReadonly)
                            {
                                needsToPublishReadOnlyEvent = true;
                            }
                        }

                        this.ExperimentsContainers.RemoveComplianceExperiment(this.Key);
                    }
                    else
                    {
                        this.StorageManager.UpdateExperimentStatus(experimentInfo.ExperimentId, ExperimentStatus.UnderProcessing, this.ExperimentService.CurrentUserDetails);
                    }

                    this.ExperimentsContainers.AddNewComplianceExperiment(this.Key, this.m_complianceExperimentInfo);

                    if (needsToPublishReadOnlyEvent)
                    {
                        this.m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Publish(new KeyValuePair<string, bool>(key, false));
                    }
                }
                else
                {
                    // A save that reports false returns without a message and leaves
                    // IsAnalysisTermSettingApplied, DisplayName and the change flags as they were.
                    return false;
                }

                this.IsAnalysisTermSettingApplied = false;
            }
            catch (Exception ex)
            {
                // After an exception, the key's entry in SavedExperimentId is removed.
                this.ShowErrorMessageAction(ex.Message);
                this.ExperimentService.SavedExperimentId.Remove(key);
                return false;
            }

            this.DisplayName = this.DisplayName.Replace("*", string.Empty);

            // Reset IsChanged values to false
            foreach (var actionManager in this.ExperimentService.GetUndoRedoManagers(key))
            {
                actionManager.Value.IsChanged = false;
            }

            return true;
        }

        /// <summary>
        /// Clears the history and change flags of this tab's undo managers, when a loaded experiment replaces the
        /// tab's model.
        /// </summary>
        private void ClearUndoRedoManagers()
        {
            // A null result is allowed. Clear runs on each manager, removing its history as well
            // as its change flag.
            var managers = this.ExperimentService.GetUndoRedoManagers(this.Key);
            if (managers != null)
            {
                foreach (var actionManager in managers)
                {
                    actionManager.Value.Clear();
                }
            }
        }

        /// <summary>
        /// In compliance mode, gives the experiment of this tab the auditor that the plate setup, analysis and
        /// notes write to: a new experiment in the tab starts a new audit log (the entries of the one before it
        /// go with it); experiments added to the tab's project keep its log.
        /// </summary>
        private void CreateExperimentAuditor(bool isNewExperiment = true)
        {
            // Does nothing outside compliance mode or without an audit service. With
            // isNewExperiment true, any existing auditor for Key is replaced; with false, one is
            // created only if none exists.
            if (ApplicationConfigurations.InComplianceMode && this.AuditTrailService != null && (isNewExperiment || !this.AuditTrailService.ExperimentAuditorExists(this.Key)))
            {
                if (this.AuditTrailService.ExperimentAuditorExists(this.Key))
                {
                    this.AuditTrailService.RemoveExperimentAuditor(this.Key);
                }
                this.AuditTrailService.CreateExperimentAuditor(this.Key);
            }
        }

        /// <summary>
        /// Called only when 'Save As' is invoked
        /// </summary>
        /// <param name="key">the key to help cache the exp being saved- coming from 'SaveAs' op</param>
        /// <param name="experimentInfo">Exp to be saved.</param>
        private void CreateAuditTrailForsaveasOperation(string key, ref ComplianceExperimentInfo experimentInfo)
        {
            ////Get the latest Identifying information from the model
            ////Update that information in AuditTrail for the aboutToBecoming saveas model

            if (this.AuditTrailService != null)
            {
                // Save As starts an empty record list. A temporary auditor under "SaveAs" writes a
                // created-on line, formatted in en-US as day, abbreviated month, four-digit year,
                // two spaces and 24-hour time, and composes it into experimentInfo. The temporary
                // auditor is then removed.
                if (experimentInfo.AuditRecords != null)
                {
                    experimentInfo.AuditRecords.Clear();
                }

                IExperimentAuditor experimentAuditor = this.AuditTrailService.CreateExperimentAuditor("SaveAs");
                string endTime = string.Format("{0} {1}", LocalizationManager.CreatedOn, System.DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture));
                experimentAuditor.Write(endTime);
                experimentAuditor.ComposeExperimentAuditTrail(experimentInfo);
                this.AuditTrailService.RemoveExperimentAuditor("SaveAs");

                // Keeps an auditor for the key so audit records still append to the existing one after Save As.
                if (this.AuditTrailService.ExperimentAuditorExists(key) == false)
                {
                    this.AuditTrailService.CreateExperimentAuditor(key);
                }
            }
        }
        #endregion

        /// <summary>
        /// This is to check whether the selected experiment is running or not
        /// </summary>
        /// <returns>returns true/false</returns>
        private bool IsSelectedExperimentNotRunning()
        {
            // Returns true when the tab has no entry in IsExperimentCanClose or its entry is
            // false.
            return (!this.ExperimentService.IsExperimentCanClose.ContainsKey(this.Key) || this.ExperimentService.IsExperimentCanClose[this.Key] == false);
        }

        /// <summary>
        /// This is to check whether the selected experiment is a HCP one.
        /// </summary>
        /// <returns>returns true/false</returns>
        private bool IsSelectedExperimentIsHCPExperiment()
        {
            // Looks at the experiment that is currently selected, not at this tab's Key, and is
            // true only when plate 0 is SNPTyping.
            var multiPlateRunScreenSetModel = this.ExperimentsContainers.GetExperiment(this.ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
            return multiPlateRunScreenSetModel != null && multiPlateRunScreenSetModel.PlateCount > 0 && multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.SNPTyping;
        }

        private bool IsQualificationTestExperiment()
        {
            var multiPlateRunScreenSetModel = this.ExperimentsContainers.GetExperiment(this.ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
            // True only when the selected experiment's plate 0 holds qualification test results
            // and has no instrument data yet.
            return multiPlateRunScreenSetModel != null && multiPlateRunScreenSetModel.PlateCount > 0 && multiPlateRunScreenSetModel[0].CurrentProtocolType == ProtocolType.QualificationTestResults && multiPlateRunScreenSetModel[0].PlateRunInstrumentData.HaveData == false;                
        }
    }
}
