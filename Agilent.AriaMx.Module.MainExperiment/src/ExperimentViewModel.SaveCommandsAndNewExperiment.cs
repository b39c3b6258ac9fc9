/*
 * Implements the save commands, the creation of new experiment models and the reset of the thermal
 * profile for the experiment identified by Key. Both save commands ask the user to confirm when
 * instrument data would be dropped, publish DiscardInstrumentDataEvent on Yes, and only then save.
 * Their enabled state is worked out from ExperimentService dictionaries keyed by the experiment
 * key. A new experiment is built by a ModelGenerator chosen from the options or protocol,
 * registered in ExperimentsContainers, given an auditor and then announced through the event
 * aggregator. Multi-experiment loads are handed to a shared background worker that drops requests
 * while it is busy.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Input;


namespace Agilent.AriaMx.Module.MainExperiment
{
    public partial class ExperimentViewModel : NotificationObject
    {
        #region Commands
        /// <summary>
        /// Built lazily on first read and then reused. CanExecute needs all of these: the selected
        /// experiment is flagged as created, it is not running, it is neither an HCP nor a
        /// qualification test experiment, and, when MEA is supported, its container model has at
        /// least one plate. The model is cast with "as", so a model that is not a
        /// MultiPlateRunScreenSetModel fails when PlateCount is read.
        /// </summary>
        public ICommand SaveExperimentCommand
        {
            get
            {
                if (m_saveCommand == null)
                {
                    m_saveCommand = new RelayCommand(
                        (n) =>
                        {
                            // Waiting mode is switched on before the prompt, so every early return
                            // below has to switch it back off.
                            this.WaitingMode = WaitingMode.WaitSaving;
                            bool saveInstrumentData = this.IsSelectedExperimentSaveInstrumentData();

                            // The prompt appears only when the experiment is set not to keep
                            // instrument data and it still holds some. In every other case the
                            // save goes ahead without asking.
                            if (!saveInstrumentData && this.IsSelectedExperimentHaveInstrumentData())
                            {

                                MessageBoxCustomResult result = ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("InstrumentDataWillNotBeSaved"),
                                                                      LocalizationManager.Title, MessageBoxCustomButton.YesNo,
                                                                      MessageBoxCustomIcon.Warning);

                                // No, or any other result that is not Yes, cancels the save and
                                // clears the waiting state. Nothing is published in that case.
                                if (result != MessageBoxCustomResult.Yes)
                                {
                                    this.WaitingMode = WaitingMode.NotWaiting;
                                    return;
                                }
                                // The discard event is published before SaveExperiment runs, so
                                // listeners can drop the instrument data for this Key first and
                                // the save sees the model without it.
                                m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Publish(Key);
                            }
                            this.SaveExperiment();
                        },
                        (n) =>
                            this.ExperimentService.IsExperimentCreated.ContainsKey(this.ExperimentService.SelectedExperimentKey)
                            && this.ExperimentService.IsExperimentCreated[this.ExperimentService.SelectedExperimentKey] &&
                            this.IsSelectedExperimentNotRunning() && !IsSelectedExperimentIsHCPExperiment() &&
                            !this.IsQualificationTestExperiment() &&
                            (!this.ExperimentService.IsSelectedExperimentSupportMEA ||
                              (((this.ExperimentsContainers.GetExperiment(this.ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel).PlateCount) > 0))
                       );
                }

                return m_saveCommand;
            }
        }

        /// <summary>
        /// Saves the current experiment in place. CanExecute comes from SavePreConditions. Unlike
        /// SaveExperimentCommand, this action does not set WaitingMode to WaitSaving itself. It
        /// only resets it to NotWaiting when the user declines.
        /// </summary>
        public ICommand SaveCurrentExperimentCommand
        {
            get
            {
                if (m_saveCurrentCommand == null)
                {
                    m_saveCurrentCommand = new RelayCommand(
                        (param => {

                            // In compliance mode with database saving allowed, the experiment is
                            // saved in place. Otherwise the code splits on whether a file name was
                            // already recorded for Key.
                            if (ApplicationConfigurations.InComplianceMode &&
                            this.AllowSaveToDatabase)
                            {
                                bool saveInstrumentData = this.IsSelectedExperimentSaveInstrumentData();

                                if (!saveInstrumentData && this.IsSelectedExperimentHaveInstrumentData())
                                {

                                    MessageBoxCustomResult result = ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("InstrumentDataWillNotBeSaved"),
                                                                          LocalizationManager.Title, MessageBoxCustomButton.YesNo,
                                                                          MessageBoxCustomIcon.Warning);

                                    if (result != MessageBoxCustomResult.Yes)
                                    {
                                        this.WaitingMode = WaitingMode.NotWaiting;
                                        return;
                                    }
                                    m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Publish(Key);
                                }
                                this.SaveCurrentExperiment();
                            }
                            else
                            {
                                // Both sub-branches run the same
                                // confirm-then-SaveCurrentExperiment sequence. Either way, the
                                // save runs only after a Yes, or when no prompt is needed.
                                if (this.ExperimentService.SavedFileName.ContainsKey(Key))
                                {
                                    bool saveInstrumentData = this.IsSelectedExperimentSaveInstrumentData();
                                    
                                    if (!saveInstrumentData && this.IsSelectedExperimentHaveInstrumentData())
                                    {

                                        MessageBoxCustomResult result = ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("InstrumentDataWillNotBeSaved"),
                                                                              LocalizationManager.Title, MessageBoxCustomButton.YesNo,
                                                                              MessageBoxCustomIcon.Warning);

                                        if (result != MessageBoxCustomResult.Yes)
                                        {
                                            this.WaitingMode = WaitingMode.NotWaiting;
                                            return;
                                        }
                                        m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Publish(Key);
                                    }
                                    this.SaveCurrentExperiment();

                                }
                                else
                                {

                                    bool saveInstrumentData = this.IsSelectedExperimentSaveInstrumentData();

                                    if (!saveInstrumentData && this.IsSelectedExperimentHaveInstrumentData())
                                    {

                                        MessageBoxCustomResult result = ShowMessageBoxFunc.Invoke(LocalizationManager.GetLocalizedString("InstrumentDataWillNotBeSaved"),
                                                                              LocalizationManager.Title, MessageBoxCustomButton.YesNo,
                                                                              MessageBoxCustomIcon.Warning);

                                        if (result != MessageBoxCustomResult.Yes)
                                        {
                                            this.WaitingMode = WaitingMode.NotWaiting;
                                            return;
                                        }
                                        m_eventAggregator.GetEvent<DiscardInstrumentDataEvent>().Publish(Key);
                                    }
                                    this.SaveCurrentExperiment();
                                }
                            }

                        }),
                        (param) => SavePreConditions()
                    );
                }

                return m_saveCurrentCommand;
            }
        }

        /// <summary>
        /// The setter ignores an assignment equal to the current value. It raises no property
        /// change notification in either case.
        /// </summary>
        public long ExperimentFileSize
        {
            get
            {
                return m_experimentFileSize;
            }
            set
            {
                if (value == m_experimentFileSize) return;
                m_experimentFileSize = value;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no info or the name is blank or whitespace. When
        /// the date is DateTime.MinValue it returns the bare name. Otherwise it returns the name
        /// followed by the date.
        /// </summary>
        private string GenerateTabNameForCompliance(ComplianceExperimentInfo experimentInfo)
        {
            if (experimentInfo == null || string.IsNullOrWhiteSpace(experimentInfo.ExperimentName))
            {
                return string.Empty;
            }
            else
            {
                DateTime date = experimentInfo.Date;

                // DateTime.MinValue serves as "no date", so the tab shows only the name.
                if (experimentInfo.Date.Equals(DateTime.MinValue))
                {
                    return experimentInfo.ExperimentName;
                }

                // The en-US culture keeps month abbreviations in English whatever the UI language
                // is. The format puts two spaces between the date and the time, for example "Run1
                // 05 Mar 2021  14:07:09".
                return string.Format("{0} {1}", experimentInfo.ExperimentName, experimentInfo.Date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture));
            }
        }

        /// <summary>
        /// Decides whether SaveCurrentExperimentCommand is enabled, using different rules for
        /// database (compliance) saving and for file saving.
        /// </summary>
        private bool SavePreConditions()
        {
            // Database save requires a saved id for Key that equals the current ExperimentId. The
            // experiment must also not be running, not be HCP, and have experiment info that is
            // present and not read-only. An experiment whose ExperimentId was replaced since its
            // last save is therefore not enabled here.
            if (ApplicationConfigurations.InComplianceMode && this.AllowSaveToDatabase)
            {
                return this.ExperimentService.SavedExperimentId.ContainsKey(Key) &&
                                        IsSelectedExperimentNotRunning() && !this.IsSelectedExperimentIsHCPExperiment()
                                        && this.ExperimentService.SelectedExperimentInfo != null &&
                                        !this.ExperimentService.SelectedExperimentInfo.IsExperimentReadonly
                                        && ExperimentService.SavedExperimentId[Key].Equals(this.ExperimentId);
            }

            // File save requires the recorded file's name, without its extension, to equal
            // ExperimentName, plus the same running, HCP and MEA plate checks as
            // SaveExperimentCommand.
            if(this.ExperimentService.SavedFileName.ContainsKey(Key))
            {
                bool isExperimentNameCorrect = false;
                if (this.ExperimentService.SavedFileName.ContainsKey(Key))
                {
                    // The comparison is ordinal and case-sensitive. For example, a saved
                    // "Assay1.dat" with ExperimentName "Assay1" passes, while "assay1" or a
                    // renamed "Assay2" fails.
                    isExperimentNameCorrect = System.IO.Path.GetFileNameWithoutExtension(this.ExperimentService.SavedFileName[Key]).Equals(this.ExperimentName);
                }

                return (this.ExperimentService.SavedFileName.ContainsKey(Key) &&
                                        IsSelectedExperimentNotRunning() && !this.IsSelectedExperimentIsHCPExperiment()) &&
                       (!this.ExperimentService.IsSelectedExperimentSupportMEA ||
                            ((this.ExperimentsContainers.GetExperiment(this.ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel).PlateCount > 0)) && isExperimentNameCorrect;
            }
            else
            {
                // This branch is reached only when Key has no recorded file name, so its first
                // conjunct is false and the method returns false. A never-saved experiment must go
                // through SaveExperimentCommand instead.
                return (this.ExperimentService.SavedFileName.ContainsKey(Key) &&
                                        IsSelectedExperimentNotRunning() && !this.IsSelectedExperimentIsHCPExperiment()) &&
                       (!this.ExperimentService.IsSelectedExperimentSupportMEA ||
                        ((this.ExperimentsContainers.GetExperiment(this.ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel).PlateCount > 0));
            }
        }
        #endregion

        #region Generate new experiment functions
        /// <summary>
        /// Builds an experiment from advanced options. The steps run in this order: initialize the
        /// generator, create compliance info if needed, flag the undo managers, take the model,
        /// fill in the first plate, build its analysis, register everything, create the auditor,
        /// then publish the events.
        /// </summary>
        public void GenerateNewExperiment(AdvancedExperimentOptions options)
        {
            ModelGenerator generator = new AdvancedModelGenerator(options);
            generator.Initialize();

            ComplianceExperimentInfo experimentInfo = null;
            // In compliance mode, both the experiment id and the data id get fresh unique ids. The
            // status starts as NotCompleted, and the date is the local creation time used by
            // GenerateTabNameForCompliance.
            if (ApplicationConfigurations.InComplianceMode)
            {
                experimentInfo = new ComplianceExperimentInfo()
                {
                    ExperimentId = ApplicationConfigurations.GenerateNewUniqueId(),
                    ExperimentName = this.DisplayName,
                    Status = ExperimentStatus.NotCompleted,
                    ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId(),
                    Date = DateTime.Now
                };
                this.ExperimentId = experimentInfo.ExperimentId;
            }
            // The note, plate setup and thermal profile undo managers for this Key are marked as
            // changed before any model exists, so the new experiment starts out flagged as
            // modified.
            this.ExperimentService.GetUndoRedoManager(Key, "ExperimentNote").IsChanged = true;
            this.ExperimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;
            this.ExperimentService.GetUndoRedoManager(Key, "ThermalProfile").IsChanged = true;

            m_multiPlateRunSreenSetModel = generator.GetModel();

            // Only plate 0 is given the experiment name and key. The model and its analysis model
            // must both be non-null for this block to run. A null model is still passed to
            // AddNewExperiment below.
            if (m_multiPlateRunSreenSetModel != null && m_multiPlateRunSreenSetModel.AnalysisModel != null)
            {
                m_multiPlateRunSreenSetModel[0].Name = ExperimentName;
                m_multiPlateRunSreenSetModel[0].ExperimentKey = Key;
                m_multiPlateRunSreenSetModel[0].PlateRunInstrumentData.ExperimentKey = Key;
                m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(options.ExperimentType, m_multiPlateRunSreenSetModel);

                // Analysis results are computed only when plate 0 already holds instrument data.
                // Curve results run before feature extraction, and each runs only if the generated
                // PlateAnalysis contains that result type.
                if (m_multiPlateRunSreenSetModel[0].PlateRunInstrumentData.HaveData)
                {
                    if (m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.CurveResult))
                    {
                        m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.CurveResult].ComputeAnalysisResult();
                    }
                    if (m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.FeatureExtraction))
                    {
                        m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.FeatureExtraction].ComputeAnalysisResult();
                    }
                }
            }

            // The compliance record is added before the experiment model, and
            // CreateExperimentAuditor runs only after both are registered for Key.
            if (experimentInfo != null)
            {
                this.ExperimentsContainers.AddNewComplianceExperiment(Key, experimentInfo);
            }

            this.ExperimentsContainers.AddNewExperiment(Key, m_multiPlateRunSreenSetModel);
            this.CreateExperimentAuditor();

            // The created event carries (Key, true). The navigation event always switches this
            // experiment to the Run screen, with false as the second tuple value.
            this.EventAggregator.GetEvent<ExperimentModelCreatedEvent>().Publish(new KeyValuePair<string, bool>(Key, true));
            this.EventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Publish(new KeyValuePair<string, Tuple<MajorScreen, bool>>(Key, Tuple.Create(MajorScreen.Run, false)));
        }
        /// <summary>
        /// Builds an experiment from a protocol type. The type is normalized to the protocol the
        /// generator builds, and that normalized type then decides which analysis is built, whether
        /// IAnalysis is checked and whether the view navigates.
        /// </summary>
        public void GenerateNewExperiment(ProtocolType type)
        {
            ModelGenerator generator = null;
            AdvancedExperimentOptions option = new AdvancedExperimentOptions();
            ComplianceExperimentInfo experimentInfo = null;

            if (ApplicationConfigurations.InComplianceMode)
            {
                experimentInfo = new ComplianceExperimentInfo()
                {
                    ExperimentId = ApplicationConfigurations.GenerateNewUniqueId(),
                    ExperimentName = this.DisplayName,
                    Status = ExperimentStatus.NotCompleted,
                    ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId(),
                    Date = DateTime.Now
                };
                this.ExperimentId = experimentInfo.ExperimentId;
            }

            // The start-up list names the types by what the user picks; each is built as the protocol it stands for.
            bool isFluorescenceProbe = type == ProtocolType.AlleleDiscriminationFluorescenceProbe;
            // isFluorescenceProbe is captured before the switch rewrites type. Without it, the
            // fluorescence probe choice would be lost once it maps to AlleleDiscrimination.
            switch (type)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                case ProtocolType.AlleleDiscriminationDyeBased:
                    generator = new DsDnaBindingDyeModelGenerator();
                    type = ProtocolType.QPCRdsDNABindingDye;
                    break;
                case ProtocolType.QPCRFluorescentProbe:
                case ProtocolType.AbsoluteQuantitation:
                    generator = new FluorescentProbeModelGenerator();
                    type = ProtocolType.QPCRFluorescentProbe;
                    break;
                case ProtocolType.GenotypingDyeBased:
                case ProtocolType.AlleleDiscriminationRealTime:
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                    // Example: AlleleDiscriminationFluorescenceProbe sets isFluorescenceProbe to
                    // true, type becomes AlleleDiscrimination, and the generator is created for
                    // AlleleDiscrimination.
                    type = ProtocolType.AlleleDiscrimination;
                    generator = new AlleleFluorescentProbeModelGenerator(type);
                    break;
                case ProtocolType.Classic:
                case ProtocolType.HRM:
                case ProtocolType.ComparativeQuantitation:
                    generator = new ClassicModelGenerator(type);
                    break;
                // Allele and Allele_Fluorescent_Probe share a generator built for
                // Allele_Fluorescent_Probe. Unlike the cases above, type is left unchanged, so
                // Allele still reaches GetPlateAnalysis as Allele.
                case ProtocolType.Allele:
                case ProtocolType.Allele_Fluorescent_Probe:
                    generator = new AlleleFluorescentProbeModelGenerator(ProtocolType.Allele_Fluorescent_Probe);
                    break;
                case ProtocolType.UserDefined:
                    generator = new UserDefinedModelGenerator(ProtocolType.UserDefined);
                    break;
                case ProtocolType.QualificationTestResults:
                    generator = new QualificationTestModelGenerator();
                    break;
                // Any other type leaves generator null, which leads to the exception thrown at the
                // end.
                default:
                    break;
            }

            // Like the options overload, this marks the three undo managers as changed before the
            // model is taken.
            if (generator != null)
            {
                generator.Initialize();

                this.ExperimentService.GetUndoRedoManager(Key, "ExperimentNote").IsChanged = true;
                this.ExperimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;
                this.ExperimentService.GetUndoRedoManager(Key, "ThermalProfile").IsChanged = true;
                
                m_multiPlateRunSreenSetModel = generator.GetModel();

                if (m_multiPlateRunSreenSetModel != null && m_multiPlateRunSreenSetModel.AnalysisModel != null)
                {
                    // Plate 0 starts with no wells selected and with a fresh ExperimentInfo. The
                    // fluorescence probe flag is written to both the current and the original
                    // protocol info, so the two agree from the start.
                    m_multiPlateRunSreenSetModel[0].PlateSetupScreenModel.ShallowPlateSelection.SelectAll(false);
                    m_multiPlateRunSreenSetModel[0].Name = ExperimentName;
                    m_multiPlateRunSreenSetModel[0].ExperimentKey = Key;
                    m_multiPlateRunSreenSetModel[0].PlateRunInstrumentData.ExperimentKey = Key;
                    m_multiPlateRunSreenSetModel[0].ExperimentInfo = new ModelNew.PlateRun.ExperimentInfo();
                    m_multiPlateRunSreenSetModel[0].CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe = isFluorescenceProbe;
                    m_multiPlateRunSreenSetModel[0].OriginalProtocolInfo.IsAlleleDiscriminationFluorescenceProbe = isFluorescenceProbe;

                    // UserDefined analysis is built from the ExperimentType of a
                    // default-constructed AdvancedExperimentOptions rather than from type.
                    if (type == ProtocolType.UserDefined)
                    {
                        m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(option.ExperimentType, m_multiPlateRunSreenSetModel);
                    }
                    else
                    {
                        m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(type, m_multiPlateRunSreenSetModel);
                    }

                    if (m_multiPlateRunSreenSetModel[0].PlateRunInstrumentData.HaveData)
                    {
                        if (m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.CurveResult))
                        {
                            m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.CurveResult].ComputeAnalysisResult();
                        }
                        if (m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.FeatureExtraction))
                        {
                            m_multiPlateRunSreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.FeatureExtraction].ComputeAnalysisResult();
                        }
                    }

                    // Qualification test experiments have UseReplicates turned off in their
                    // analysis criteria, provided plate 0 has an analysis screen model with
                    // criteria.
                    if (type == ProtocolType.QualificationTestResults && m_multiPlateRunSreenSetModel[0].AnalysisScreenModel != null && m_multiPlateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria != null)
                    {
                        m_multiPlateRunSreenSetModel[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates = false;
                    }
                }

                if (experimentInfo != null)
                {
                    this.ExperimentsContainers.AddNewComplianceExperiment(Key, experimentInfo);
                }

                // CheckAndInstanceIAnalysis is skipped only for qualification test experiments and
                // runs for every other protocol before the model is registered.
                if (type != ProtocolType.QualificationTestResults)
                {
                    this.CheckAndInstanceIAnalysis(m_multiPlateRunSreenSetModel);
                }

                this.ExperimentsContainers.AddNewExperiment(Key, m_multiPlateRunSreenSetModel);
                this.CreateExperimentAuditor();

                this.EventAggregator.GetEvent<ExperimentModelCreatedEvent>().Publish(new KeyValuePair<string, bool>(Key, true));

                // Only qualification test and user-defined experiments navigate to the Run screen.
                // Other protocols publish just the created event.
                if (type == ProtocolType.QualificationTestResults || type == ProtocolType.UserDefined)
                {
                    this.EventAggregator.GetEvent<BodyViewSelectionChangedEvent>().Publish(new KeyValuePair<string, Tuple<MajorScreen, bool>>(Key, Tuple.Create(MajorScreen.Run, false)));
                }
            }
            else
            {
                // When this throws, compliance mode has already replaced ExperimentId, but nothing
                // has been registered in ExperimentsContainers.
                throw new System.Exception(LocalizationManager.GetLocalizedString("CannotGenerateNewExperimentError"));
            }
        }

        /// <summary>
        /// Starts the shared multi-experiment worker with the options as its argument. A call made
        /// while the worker is busy is dropped without notice.
        /// </summary>
        public void GenerateNewMultipleExperiment(Agilent.AriaMx.Infrastructure.Model.NewMultipleExperimentsOptions options)
        {

            if (m_loadMultipleExperimentsWorker.IsBusy)
            {
                // INFO: Ignore request when worker is busy.
                return;
            }

            m_loadMultipleExperimentsWorker.RunWorkerAsync(options);
        }
        /// <summary>
        /// Uses the same worker as GenerateNewMultipleExperiment but passes a list of project items
        /// as the argument. While either load runs, the other request is ignored.
        /// </summary>
        public void AddNewExperimentsInMEA(System.Collections.Generic.List<Agilent.AriaMx.Infrastructure.Model.ProjectItemData> projectItems)
        {

            if (m_loadMultipleExperimentsWorker.IsBusy)
            {
                // INFO: Ignore request when worker is busy.
                return;
            }

            m_loadMultipleExperimentsWorker.RunWorkerAsync(projectItems);
        }
        #endregion

        #region Others
        /// <summary>
        /// Loads the template thermal profile for the current Protocol and adds its segments to
        /// plate 0's thermal profile setup. A Protocol not listed in the switch leaves the template
        /// null, and the loop below then throws.
        /// </summary>
        public void ResetThermalProfile()
        {
            ThermalProfileProtocolModel thermalProfileModel = null;
            int index = 0;

            // Picks the template thermal profile of the generator the current protocol stands for (as a new
            // experiment and its analysis map them).
            switch (Protocol)
            {
                case ProtocolType.QPCRdsDNABindingDye:
                case ProtocolType.AlleleDiscriminationDyeBased:
                case ProtocolType.MeltCurve:
                case ProtocolType.BindingDyeAnalysis:
                    thermalProfileModel = ModelGenerator.GetThermalProfileProtocolModelStatic(ProtocolType.QPCRdsDNABindingDye);
                    break;
                case ProtocolType.QPCRFluorescentProbe:
                case ProtocolType.AbsoluteQuantitation:
                case ProtocolType.QPCR:
                    thermalProfileModel = ModelGenerator.GetThermalProfileProtocolModelStatic(ProtocolType.QPCRFluorescentProbe);
                    break;
                case ProtocolType.Classic:
                case ProtocolType.HRM:
                    thermalProfileModel = ModelGenerator.GetThermalProfileProtocolModelStatic(Protocol);
                    break;
                case ProtocolType.ComparativeQuantitation:
                case ProtocolType.SQ:
                    thermalProfileModel = ModelGenerator.GetThermalProfileProtocolModelStatic(ProtocolType.ComparativeQuantitation);
                    break;
                case ProtocolType.AlleleDiscrimination:
                case ProtocolType.AlleleDiscriminationRealTime:
                case ProtocolType.AlleleDiscriminationPlateRead:
                case ProtocolType.AlleleDiscriminationFluorescenceProbe:
                case ProtocolType.AlleleDiscriminationAndQuantitation:
                case ProtocolType.AlleleDiscriminationAndQuantitationFAM:
                case ProtocolType.GenotypingDyeBased:
                    thermalProfileModel = AlleleFluorescentProbeModelGenerator.GetThermalProfileProtocolModelStatic(ProtocolType.AlleleDiscrimination);
                    break;
                case ProtocolType.Allele:
                    thermalProfileModel = AlleleFluorescentProbeModelGenerator.GetThermalProfileProtocolModelStatic(ProtocolType.Allele_Fluorescent_Probe);
                    break;
                case ProtocolType.UserDefined:
                    thermalProfileModel = ModelGenerator.GetThermalProfileProtocolModelStatic(ProtocolType.UserDefined);
                    break;
                case ProtocolType.QualificationTestResults:
                    thermalProfileModel = ModelGenerator.GetThermalProfileProtocolModelStatic(Protocol);
                    break;
                case ProtocolType.Allele_Fluorescent_Probe:
                    thermalProfileModel = AlleleFluorescentProbeModelGenerator.GetThermalProfileProtocolModelStatic(ProtocolType.Allele_Fluorescent_Probe);
                    break;
                default:
                    break;
            };
            // Segments are added at indexes 0, 1, 2 and so on, in template order. Existing
            // segments are not removed first.
            foreach (ThermalProfileProtocolSegment item in thermalProfileModel)
            {
                this.m_multiPlateRunSreenSetModel[0].ThermalProfileSetupScreenModel.AddSegment(index, item);
                index++;
            }
        }
        #endregion
    }
}
