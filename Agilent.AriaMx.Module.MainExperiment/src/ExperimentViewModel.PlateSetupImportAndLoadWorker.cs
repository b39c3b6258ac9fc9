/*
 * Imports a plate setup from an exported archive into the selected plate of the current
 * experiment. It also re-maps measured optical path data so that the data lines up with the
 * imported filter sets. ImportPlateSetup validates the file through GeneralValidation and reads
 * PlateSetup.xml and Targets.xml from the returned folder. When the plate already holds instrument
 * data, it checks the filter sets for compatibility. It then swaps in the new setup model,
 * converts the analysis objects, reorders each well's path data and recomputes the analysis
 * results. The remaining members handle compliance-mode storage and status, and the background
 * worker handlers run in the order DoWork, ProgressChanged, RunWorkerCompleted to load several
 * experiments. They share m_multiPlateRunSreenSetModel, m_selectedPlateIndex, m_addNewExperiment
 * and m_displayNoMeltAnalysisMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.Module.MainExperiment.Events;
using Agilent.AriaMx.Module.MainExperiment.Views;
using Agilent.AriaMx.Module.NewExperiment;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Storage;
using ApplicationConfigurations = Agilent.AriaMx.Infrastructure.ApplicationConfigurations;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public partial class ExperimentViewModel
    {
        #region Public  methods

        #region Import Plate setup

        /// <summary>
        /// Any exception thrown during the import is caught and reported as an error opening
        /// selectedFileName. Apart from the allele dyes restored on the rejection paths, nothing
        /// already changed on the plate is undone.
        /// </summary>
        public void ImportPlateSetup(string selectedFileName)
        {
            try
            {
                string exportpath = null;
                string tempDir = null;

                // A false result stops the import. tempDir is the folder in which PlateSetup.xml
                // and Targets.xml are looked up, and the exportpath returned here is overwritten
                // straight after.
                bool generalValidation = GeneralValidation(selectedFileName,
                                                           LocalizationManager.Plate,
                                                           out exportpath,
                                                           out tempDir);
                if (!generalValidation) return;

                exportpath = Path.Combine(tempDir, "PlateSetup.xml");
                PlateSetupScreenModel plateModel = null;
                if (File.Exists(exportpath))
                {
                    using (var eStream = new FileStream(exportpath, FileMode.Open))
                    {
                        var serializer = new XmlSerializer(typeof(PlateSetupScreenModel));
                        plateModel = (PlateSetupScreenModel)serializer.Deserialize(eStream);
                    }
                }

                // The plate's allele dyes, put back when the filter sets refuse the import below.
                var alleleSettings = m_multiPlateRunSreenSetModel[m_selectedPlateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings;
                string alleleADye = alleleSettings.AlleleADye;
                string alleleBDye = alleleSettings.AlleleBDye;
                // The imported allele A and B dyes are applied before any compatibility check.
                // Each rejecting path below restores the two saved values before returning, so a
                // refused import leaves these settings as they were.
                m_multiPlateRunSreenSetModel[m_selectedPlateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = plateModel.PlateProtocol.AlleleA;
                m_multiPlateRunSreenSetModel[m_selectedPlateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = plateModel.PlateProtocol.AlleleB;

                var currentFilterSets = m_multiPlateRunSreenSetModel[m_selectedPlateIndex].PlateSetupScreenModel.PlateProtocol.PlateFilterSets;
                var importedFilterSets = plateModel.PlateProtocol.PlateFilterSets;
                var matchResults = new List<bool>();
                var pathIndexMap = new List<int>();
                bool isSharedModuleFound = false;
                var sharedModuleNumbers = new List<decimal>();

                // The filter set checks and path re-mapping run only when the plate already holds
                // measured data. Without data the imported setup is taken as it is, and
                // pathIndexMap stays empty.
                bool haveInstrumentData = m_multiPlateRunSreenSetModel[m_selectedPlateIndex].PlateRunInstrumentData.HaveData;
                if (haveInstrumentData)
                {
                    // The filter set counts must match first. A different count restores the
                    // allele dyes and reports DifferentFilterSet.
                    if (currentFilterSets.Count == importedFilterSets.Count)
                    {
                        // With more than one plate, the two sets of filter names must also be
                        // equal in both directions, meaning each Except is empty. If they differ,
                        // the matching loops never run and matchResults stays empty, which rejects
                        // the import below. Example: current {A,B} and imported {A,C} give
                        // current.Except(imported) = {B}.
                        if (m_multiPlateRunSreenSetModel.PlateCount > 1)
                        {
                            if ((currentFilterSets.Select(n => n.FilterName)).Except((importedFilterSets.Select(n => n.FilterName))).Count() == 0)
                            {
                                if ((importedFilterSets.Select(n => n.FilterName)).Except((currentFilterSets.Select(n => n.FilterName))).Count() == 0)
                                {
                                    // For each imported filter set in order, pathIndexMap gets the
                                    // position of the first current filter set with the same
                                    // ModuleNumber that no earlier entry has claimed. Example:
                                    // current modules [1,2,1] and imported [1,1,2] give [0,2,1],
                                    // and module 1 is recorded as shared because position 0 was
                                    // already claimed.
                                    foreach (var item in importedFilterSets)
                                    {
                                        bool isMatchFound = false;
                                        int favOpticalChanelId = 0;
                                        foreach (var item1 in currentFilterSets)
                                        {
                                            if (item1.ModuleNumber == item.ModuleNumber)
                                            {
                                                if (!pathIndexMap.Contains(favOpticalChanelId))
                                                {
                                                    isMatchFound = true;
                                                    pathIndexMap.Add(favOpticalChanelId);
                                                    break;
                                                }
                                                isSharedModuleFound = true;
                                                if (!sharedModuleNumbers.Contains(item1.ModuleNumber))
                                                {
                                                    sharedModuleNumbers.Add(item1.ModuleNumber);
                                                }
                                            }
                                            favOpticalChanelId++;
                                        }
                                        matchResults.Add(isMatchFound);
                                        // Matching stops at the first imported filter set with no
                                        // free partner, so false is then the last entry in
                                        // matchResults.
                                        if (!isMatchFound) break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The single-plate branch matches the same way but skips the name
                            // check. It never records module number 0 as shared, so a clash on
                            // module 0 does not trigger the dye-name swapping.
                            foreach (var item in importedFilterSets)
                            {
                                bool isMatchFound = false;
                                int favOpticalChanelId = 0;
                                foreach (var item1 in currentFilterSets)
                                {
                                    if (item1.ModuleNumber == item.ModuleNumber)
                                    {
                                        if (!pathIndexMap.Contains(favOpticalChanelId))
                                        {
                                            isMatchFound = true;
                                            pathIndexMap.Add(favOpticalChanelId);
                                            break;
                                        }
                                        if (item1.ModuleNumber != 0)
                                        {
                                            isSharedModuleFound = true;
                                            if (!sharedModuleNumbers.Contains(item1.ModuleNumber))
                                            {
                                                sharedModuleNumbers.Add(item1.ModuleNumber);
                                            }
                                        }
                                    }
                                    favOpticalChanelId++;
                                }
                                matchResults.Add(isMatchFound);
                                if (!isMatchFound) break;
                            }
                        }

                        // The import is rejected when any imported filter set found no match, or
                        // when nothing was matched at all, as happens when the names differed or
                        // there were no filter sets.
                        if (matchResults.Contains(false) || matchResults.Count == 0)
                        {
                            alleleSettings.AlleleADye = alleleADye;
                            alleleSettings.AlleleBDye = alleleBDye;
                            ShowErrorMessageAction(LocalizationManager.InvalidFilterSetMatch);
                            return;
                        }

                        // When one module sits at several positions, module-number matching alone
                        // can pair paths wrongly, so entries are swapped to pair paths with equal
                        // dye names. Example: map [0,2,1] with imported path 1 and current path 0
                        // both on dye X in module 1 sets entry 1 to 0. Entry 0, which held 0,
                        // takes the old value 2, giving [2,0,1].
                        if (isSharedModuleFound)
                        {
                            var importedOpticalPaths = plateModel.PlateProtocol.DefaultOpticalPathList;
                            var currentOpticalPaths = m_multiPlateRunSreenSetModel[m_selectedPlateIndex].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;
                            foreach (decimal moduleNumber in sharedModuleNumbers)
                            {
                                for (int i = 0; i < importedOpticalPaths.Count; i++)
                                {
                                    if (importedOpticalPaths[i] == null || importedOpticalPaths[i].FilterSet.ModuleNumber != moduleNumber) continue;

                                    bool isSwapped = false;
                                    for (int j = 0; j < currentOpticalPaths.Count; j++)
                                    {
                                        if (currentOpticalPaths[j] != null && currentOpticalPaths[j].FilterSet.ModuleNumber == moduleNumber &&
                                            importedOpticalPaths[i].DyeName == currentOpticalPaths[j].DyeName &&
                                            pathIndexMap[i] != j)
                                        {
                                            int previousIndex = pathIndexMap[i];
                                            pathIndexMap[i] = j;
                                            for (int k = 0; k < pathIndexMap.Count; k++)
                                            {
                                                if (pathIndexMap[k] == j && k != i)
                                                {
                                                    pathIndexMap[k] = previousIndex;
                                                    // Resetting i after a swap makes the scan run over
                                                    // the imported paths again, so pairings made earlier
                                                    // are rechecked against the changed map.
                                                    i = 0;
                                                    isSwapped = true;
                                                    break;
                                                }
                                            }
                                            if (isSwapped) break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        alleleSettings.AlleleADye = alleleADye;
                        alleleSettings.AlleleBDye = alleleBDye;
                        ShowErrorMessageAction(LocalizationManager.DifferentFilterSet);
                        return;
                    }
                }

                // Targets.xml, when present, replaces the imported target list. Every Target
                // element needs name and brush attributes, since .Value on a missing attribute
                // throws and the catch then reports an open-file error.
                exportpath = Path.Combine(tempDir, "Targets.xml");
                if (File.Exists(exportpath))
                {
                    var xElem = XDocument.Load(exportpath);

                    IEnumerable<TargetInfo> exportSegmentDetails = xElem.Descendants("Target").Select(element => new TargetInfo
                    {
                        TargetName = element.Attribute("name").Value,
                        TargetBrushString = element.Attribute("brush").Value
                    });

                    plateModel.PlateProtocol.AriaMxDyeConfiguration.Targets = new ObservableCollection<TargetInfo>(exportSegmentDetails);
                }

                // Incompatible wells do not stop the import: the user is told, and the imported
                // plate's selection is cleared.
                if (IsIncompatibleWellsExistInPlateSetup(plateModel))
                {
                    ShowErrorMessageAction(LocalizationManager.GetLocalizedString("ImportPlateSetupWellsError"));
                    plateModel.ShallowPlateSelection.DeselectAll(false);
                }

                // The plate setup screen and the analysis screen both receive the same imported
                // model instance.
                m_multiPlateRunSreenSetModel[m_selectedPlateIndex].PlateSetupScreenModel = plateModel;
                m_multiPlateRunSreenSetModel[m_selectedPlateIndex].AnalysisScreenModel.PlateSetupScreenModel = plateModel;
                //To assign a new proper QSP protocol type
                if (m_multiPlateRunSreenSetModel[m_selectedPlateIndex].CurrentProtocolType == ProtocolType.QUANTITATION_STANDARD_0)
                {
                    // The initial value is replaced through the out parameter. It is applied only
                    // when GetNewProtocolType returns true, and the fluorescence-probe flag is set
                    // only for ALLELE_DISCRIMINATION_FLUORESCENCE_PROBE_10.
                    var prevProtocolType = ProtocolType.QUANTIFICATION_7;
                    if (GetNewProtocolType(m_multiPlateRunSreenSetModel, out prevProtocolType))
                    {
                        m_multiPlateRunSreenSetModel[m_selectedPlateIndex].CurrentProtocolType = prevProtocolType;
                        m_multiPlateRunSreenSetModel[m_selectedPlateIndex].CurrentProtocolInfo.CurrentProtocolType = prevProtocolType;
                        m_multiPlateRunSreenSetModel[m_selectedPlateIndex].CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe = prevProtocolType == ProtocolType.ALLELE_DISCRIMINATION_FLUORESCENCE_PROBE_10;
                        ConvertAnalysisObjects(m_multiPlateRunSreenSetModel[m_selectedPlateIndex].CurrentProtocolType, true);
                    }
                }
                else
                {
                    // Any other protocol type is kept as it is. The second argument to
                    // ConvertAnalysisObjects is true only when the plate has no instrument data.
                    ConvertAnalysisObjects(m_multiPlateRunSreenSetModel[m_selectedPlateIndex].CurrentProtocolType, !haveInstrumentData);
                }

                if (haveInstrumentData)
                {
                    // Each well's path data is reordered through pathIndexMap. The paths are first
                    // copied into an array, so writing slot i from copy[pathIndexMap[i]] never
                    // reads a slot already overwritten. The path keys serve as array positions, so
                    // they run from 0 to count-1. Example: map [2,0,1] moves old path 2 to 0, old
                    // 0 to 1 and old 1 to 2.
                    foreach (int ssId in m_multiPlateRunSreenSetModel[m_selectedPlateIndex].PlateRunInstrumentData.SegmentDataList.Keys)
                    {
                        ISegmentData sData = m_multiPlateRunSreenSetModel[m_selectedPlateIndex].PlateRunInstrumentData.SegmentDataList[ssId];
                        foreach (int seId in sData.SegmentElementData.Keys)
                        {
                            ISegmentElementData seData = sData.SegmentElementData[seId];
                            foreach (int wId in seData.WellData.Keys)
                            {
                                IWellData wData = seData.WellData[wId];
                                int pathDataCount = seData.WellData[wId].PathData.Keys.Count;
                                OpticPathData[] opticPathData = new OpticPathData[pathDataCount];
                                foreach (int pId in wData.PathData.Keys)
                                {
                                    opticPathData[pId] = m_multiPlateRunSreenSetModel[m_selectedPlateIndex].PlateRunInstrumentData.SegmentDataList[ssId].SegmentElementData[seId].WellData[wId].PathData[pId];
                                }

                                for (int i = 0; i < pathDataCount; i++)
                                {
                                    m_multiPlateRunSreenSetModel[m_selectedPlateIndex].PlateRunInstrumentData.SegmentDataList[ssId].SegmentElementData[seId].WellData[wId].SetPathDataByIndex(i, opticPathData[pathIndexMap[i]]);
                                }
                            }
                        }
                    }
                    //Ct algorithm should be computed after ConvertAnalysisObjects and protocol type setting for selected plate
                    var pasm = m_multiPlateRunSreenSetModel.AnalysisModel;
                    // Only the result types present in the plate analysis are recomputed, with
                    // fluorescence results computed before quantitation.
                    if (pasm.PlateAnalysis != null)
                    {
                        if (pasm.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.FluorescenceAnalysisResults))
                            pasm.PlateAnalysis.AnalysisResults[AnalysisResultType.FluorescenceAnalysisResults].ComputeAnalysisResult();

                        if (pasm.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.QuantAnalysisResult))
                            pasm.PlateAnalysis.AnalysisResults[AnalysisResultType.QuantAnalysisResult].ComputeAnalysisResult();
                    }
                }
                // Reached only after every step succeeded: the PlateSetup undo/redo manager is
                // marked changed, UpdateImportedPlateSetupEvent is published with this Key, and
                // the success message is shown.
                ExperimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;
                EventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Publish(Key);
                ShowMessageBoxFunc(LocalizationManager.ImportedPlateSetup, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
            }

            catch
            {
                 ShowErrorMessageAction(string.Format(LocalizationManager.GetLocalizedString("OpenFileErrorMessage"), selectedFileName));
            }
        }

        #endregion //Import plate setup

        /// <summary>
        /// Outside compliance mode, database operations are always switched off. In compliance mode
        /// they are switched on only when the experiment was not opened from the file system, and
        /// switched off otherwise.
        /// </summary>
        public void SetComplainceStorageMode(bool openedFromFileSystem)
        {
            if (ApplicationConfigurations.InComplianceMode)
            {
                ComplainceModeOperationsOnDatabase = false;
                if (!openedFromFileSystem)
                {
                    ComplainceModeOperationsOnDatabase = true;
                    return;
                }
                else if (!openedFromFileSystem && CheckIfPostRunExperiment(m_multiPlateRunSreenSetModel))
                {
                    ComplainceModeOperationsOnDatabase = true;
                    return;
                }
                else
                {
                    ComplainceModeOperationsOnDatabase = false;
                    return;
                }
            }
            ComplainceModeOperationsOnDatabase = false;
        }

        public void UpdateExperimentType()
        {
            // The configured experiment type is shown only when ExperimentService records the
            // selected key as created with a true value. A missing key or a false value shows the
            // localized unassigned text in angle brackets.
            String unassignedType = String.Format("<{0}>", LocalizationManager.UnassignedExperimentType);
            var tmpExpType = ApplicationConfigurations.GetExperimentType(m_multiPlateRunSreenSetModel);

            //Check if a new experiment has been created 
            DisplayExperimentType = ExperimentService.IsExperimentCreated.ContainsKey(ExperimentService.SelectedExperimentKey) && ExperimentService.IsExperimentCreated[ExperimentService.SelectedExperimentKey] ? tmpExpType : unassignedType;
        }


        /// <summary>
        /// Returns true only when the selected experiment is a multi-plate model with at least one
        /// plate, and its first plate has an instrument data object whose SaveData is set. Later
        /// plates are not checked.
        /// </summary>
        private bool IsSelectedExperimentSaveInstrumentData()
        {
            
            var experiment = ExperimentsContainers.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;

            return (experiment != null && experiment.PlateCount > 0 && experiment[0].PlateRunInstrumentData != null) &&
                   experiment[0].PlateRunInstrumentData.SaveData;

        }
        /// <summary>
        /// Checks HaveData on the first plate only. Returns false when no multi-plate experiment is
        /// found under the selected key or the experiment has no plates.
        /// </summary>
        private bool IsSelectedExperimentHaveInstrumentData()
        {
            string appKey = ExperimentService.SelectedExperimentKey;

            var experiment = ExperimentsContainers.GetExperiment(appKey) as MultiPlateRunScreenSetModel;

            bool retVal = false;

            if (experiment != null && experiment.PlateCount > 0)
            {
                retVal = experiment[0].PlateRunInstrumentData.HaveData;
            }

            return retVal;
        }

        /// <summary>
        /// In compliance mode, SetupBeingEdited and DataReviewRequired make the experiment
        /// read-only, SetupCompleted makes it writable, and any other status keeps the existing
        /// flag. A writable experiment is then stored as SetupBeingEdited together with the current
        /// user details.
        /// </summary>
        private void UpdateExperimentReadWriteStatus()
        {
            if (ApplicationConfigurations.InComplianceMode)
            {
                switch (m_complianceExperimentInfo.Status)
                {
                    case ExperimentStatus.SetupBeingEdited:
                    case ExperimentStatus.DataReviewRequired:
                        m_complianceExperimentInfo.IsExperimentReadonly = true;
                        break;
                    case ExperimentStatus.SetupCompleted:
                        m_complianceExperimentInfo.IsExperimentReadonly = false;
                        break;
                }
                if (!m_complianceExperimentInfo.IsExperimentReadonly)
                {
                    // update the experiment status to SetupBeingEdited
                    StorageManager.UpdateExperimentStatus(m_complianceExperimentInfo.ExperimentId,
                                                          ExperimentStatus.SetupBeingEdited,
                                                          ExperimentService.CurrentUserDetails);
                }
            }
        }

        
        /// <summary>
        /// m_isSavePostRunExperiment is set just for the SaveExperiment call and cleared after it
        /// returns. In compliance mode, database saving is switched off first, both on this view
        /// model and on the selected experiment.
        /// </summary>
        public void SavePostRunExperimentAsNewExperiment()
        {
            m_isSavePostRunExperiment = true;
            if (ApplicationConfigurations.InComplianceMode)
            {
                AllowSaveToDatabase = false;
                this.ExperimentService.SelectedExperimentDatabaseSave = false;
            }
            SaveExperiment();
            m_isSavePostRunExperiment = false;
        }

        public void ResetDefaultDisplayName()
        {
            DisplayName = m_defaultDisplayName;
        }
        /// <summary>
        /// Marks melt analysis as ignored and resets the melt segment data by passing -1 for both
        /// segment arguments with MAIN_READ.
        /// </summary>
        private void UncheckHRMDataMarker(SinglePlateRunScreenSetModel plateRunModel)
        {
            plateRunModel.AnalysisScreenModel.AnalysisCriteria.IsIgnoreMeltAnalysis = true;
            plateRunModel.AnalysisScreenModel.AnalysisCriteria.SetMeltSegmentData(-1, -1, SegmentElement.MAIN_READ);
        }
        /// <summary>
        /// Collects the selected wells of the given type into a separate vector and deselects them
        /// in one call, which is skipped when none match. Selected indices at or beyond WellCount
        /// are ignored.
        /// </summary>
        private void DeselectSpecificWellTypes(SinglePlateRunScreenSetModel plateRunModel,QpcrWellType wellTypeToExclude)
        {
            IntegerVector iv = new IntegerVector();
            IPlateSetupScreenModel psm = plateRunModel.PlateSetupScreenModel;
            IntegerVector vector = psm.ShallowPlateSelection.GetSelectedWells();
            foreach (int i in vector)
            {
                if (psm.PlateProtocol.WellCount > i && psm.PlateProtocol[i].WellType == wellTypeToExclude)
                {
                    iv.Add(i);
                }
            }
            if (iv.Length > 0)
            {
                psm.ShallowPlateSelection.Deselect(iv);
            }

        }
        /// <summary>
        /// Builds an experiment with no plates: it is constructed around a fresh single plate,
        /// which is then removed and disposed. ClosingExperimentKey is set to Key before the empty
        /// model is registered under Key, and m_addNewExperiment is cleared.
        /// </summary>
        private MultiPlateRunScreenSetModel AddEmptyExperiment()
        {
            var newExperimentPlate = new SinglePlateRunScreenSetModel();

            var newExpManyPlates = new MultiPlateRunScreenSetModel(newExperimentPlate);
            newExpManyPlates.ExperimentKey = Key;
            newExpManyPlates.RemoveAt(0);
            ExperimentService.ClosingExperimentKey = Key;
            newExperimentPlate.Dispose();
            ExperimentsContainers.AddNewExperiment(Key, newExpManyPlates);

            m_addNewExperiment = false;
            return newExpManyPlates;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Runs after DoWork. It closes the progress display with Value -1 and publishes
        /// ExperimentModelCreatedEvent carrying !m_addNewExperiment. It then raises
        /// MultipleExperimentsLoaded, publishes ExperimentsAddedInProjectEvent and refreshes the
        /// displayed experiment type, in that order.
        /// </summary>
        void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ReportProgress(new ProgressData(false) { Value = -1 });
            IsMultipleExperimentsType = true;
            EventAggregator.GetEvent<ExperimentModelCreatedEvent>().Publish(new KeyValuePair<string, bool>(Key, !m_addNewExperiment));

            if (MultipleExperimentsLoaded != null)
            {
                MultipleExperimentsLoaded(this, null);
            }

            EventAggregator.GetEvent<ExperimentsAddedInProjectEvent>().Publish(Key);

            UpdateExperimentType();

            // The no-melt-analysis notice, built from the first plate's original protocol type, is
            // shown through the dispatcher at ContextIdle priority. The flag is then cleared, so
            // the notice appears once per load.
            if (m_displayNoMeltAnalysisMessage && m_multiPlateRunSreenSetModel.PlateCount > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var message = new StringBuilder();
                    message.AppendFormat(LocalizationManager.NoMeltAnalysisOnHRMSegmentsInNoneHRMExperimentType,
                                         CurrentExperimentType(m_multiPlateRunSreenSetModel[0].OriginalProtocolType, true));
                    ShowMessageBoxFunc(message.ToString(), LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                }), DispatcherPriority.ContextIdle, null);
                m_displayNoMeltAnalysisMessage = false;
            }
         
            // Error and Cancelled are checked before Result, because reading Result on a failed or
            // cancelled run throws. A non-null result is shown as an error message text.
            if (e.Error == null && !e.Cancelled && (e.Result != null))
            {
                Application.Current.Dispatcher.Invoke(new Action(() => ShowErrorMessageAction(e.Result.ToString())), DispatcherPriority.ContextIdle, null);
            }

        }

        void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Forwards the worker's percentage together with the localized Loading text.
            ReportProgress(new ProgressData(e.ProgressPercentage) { Text = LocalizationManager.Loading });
        }

        /// <summary>
        /// The argument decides the mode. A NewMultipleExperimentsOptions supplies its
        /// ExperimentFiles. Anything else is read as a List&lt;ProjectItemData&gt;, and
        /// m_addNewExperiment is set to true.
        /// </summary>
        void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_addNewExperiment = false;
            NewMultipleExperimentsOptions multipleExperimentsOptions = e.Argument as NewMultipleExperimentsOptions;

            List<ProjectItemData> experimentsToLoad = null;

            if (multipleExperimentsOptions == null)
            {
                experimentsToLoad = e.Argument as List<ProjectItemData>;
                m_addNewExperiment = true;
            }
            else
            {
                experimentsToLoad = multipleExperimentsOptions.ExperimentFiles;
            }

            // With no list, because the argument was neither type or ExperimentFiles was null,
            // loading goes ahead only when the experiment under Key already has plates. Otherwise
            // the add-new flag is cleared.
            if (experimentsToLoad == null)
            {
                MultiPlateRunScreenSetModel expSets = ExperimentsContainers.GetExperiment(Key) as MultiPlateRunScreenSetModel;
                if (expSets.PlateCount > 0)
                {
                    LoadExperiments(experimentsToLoad, m_addNewExperiment, e);
                    ExperimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true;
                }
                else
                    m_addNewExperiment = false;
            }
            else
            {
                // An empty list creates an empty experiment and returns without marking the plate
                // setup as changed.
                if (experimentsToLoad.Count == 0)
                {
                    AddEmptyExperiment();
                    return;
                }
                // After a load, the PlateSetup undo/redo manager is marked changed.
                LoadExperiments(experimentsToLoad, m_addNewExperiment, e);
                ExperimentService.GetUndoRedoManager(Key, "PlateSetup").IsChanged = true; 
            }

        }
        #endregion Private methods
    }
}
