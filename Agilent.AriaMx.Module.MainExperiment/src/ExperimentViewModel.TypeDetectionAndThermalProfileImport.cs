/*
 * Saves experiments, picks a protocol type from the selected wells and the thermal profile, and
 * imports a thermal profile from another experiment or template file. Saves never write files
 * here: they publish SaveExperimentEvent or SaveTemplateEvent through the event aggregator under
 * this view model's Key. In compliance mode that event carries a ComplianceExperimentInfo with
 * freshly generated ids. Protocol detection works on plate 0. GetDistinctSelectedWellTypes feeds
 * the well-type rules, and the HRM and melt segment checks fill in the rest. Import calls
 * GeneralValidation first to unpack and check the file, then rebuilds plate 0's thermal profile on
 * the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public partial class ExperimentViewModel : NotificationObject
    {
        #region Supporting Methods
        /// <summary>
        /// Drag-and-drop of experiment files is switched off only around SaveAsExperimentFunction
        /// and switched back on before any save event is published. An empty returned name
        /// publishes no save event, and WaitingMode is reset to NotWaiting on every path.
        /// </summary>
        private void SaveExperiment()
        {
            string experimentName = string.Empty;

            // Disable file drop
            m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(false);

            // Outside compliance mode the returned name is used as the full path. In compliance
            // mode it becomes the record's ExperimentName.
            experimentName = this.SaveAsExperimentFunction();

            // Enable file drop
            m_eventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Publish(true);

            if (!string.IsNullOrEmpty(experimentName))
            {
                // The HCP prompt flag for this Key is cleared before the save is requested.
                m_eventAggregator.GetEvent<UpdateIsPromptHCPDialogEvent>()
                    .Publish(new KeyValuePair<string, bool>(Key, false));
                // When compliance mode and database saving are both active, the save becomes a new
                // database record. The selected experiment's info, or an empty record if there is
                // none, supplies the other fields, and both ids are replaced.
                if (ApplicationConfigurations.InComplianceMode &&
                    AllowSaveToDatabase
                    )
                {
                    ComplianceExperimentInfo info = null;
                    if (ExperimentService.SelectedExperimentInfo == null)
                        info = new ComplianceExperimentInfo();
                    else
                        info = ExperimentService.SelectedExperimentInfo.Copy();
                    // Both ExperimentId and ExperimentDataId are new, so the published record
                    // never carries the ids of the experiment it was copied from.
                    info.ExperimentId = ApplicationConfigurations.GenerateNewUniqueId();
                    info.ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId();
                    info.ExperimentName = experimentName;
                    info.Date = DateTime.Now;
                    m_eventAggregator.GetEvent<SaveExperimentEvent>()
                        .Publish(new KeyValuePair<string, ExperimentFileInfo>(Key, info));
                }
                else
                {
                    // The file name is the path's last part without its extension. For example, a
                    // path ending in run1.ext gives Filename "run1".
                    m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(
                        new KeyValuePair<string, ExperimentFileInfo>(Key,
                            new ExperimentFileInfo { FullPath = experimentName, Filename = Path.GetFileNameWithoutExtension(experimentName) }));
                }
            }
            else if (ApplicationConfigurations.InComplianceMode && m_isSavePostRunExperiment)
            {
                AllowSaveToDatabase = true;
                ExperimentService.SelectedExperimentDatabaseSave = true;
            }
            this.WaitingMode = WaitingMode.NotWaiting;
        }

        /// <summary>
        /// Saves under the identity the experiment already has, with no prompt. In compliance mode
        /// with database saving allowed, a compliance record is published. Otherwise the path
        /// stored for Key decides between a template save and an experiment save.
        /// </summary>
        private void SaveCurrentExperiment()
        {
            if (ApplicationConfigurations.InComplianceMode && AllowSaveToDatabase)
            {
                string experimentId = ExperimentService.SavedExperimentId[Key];
                // A non-empty stored id is replaced with a new one when SavedFileName has an entry
                // for SelectedExperimentKey. Note that this checks the selected experiment's key,
                // not Key.
                if (!string.IsNullOrEmpty(experimentId))
                {
                    if (ExperimentService.SavedFileName.Count > 0)
                        if (ExperimentService.SavedFileName.ContainsKey(ExperimentService.SelectedExperimentKey))
                            experimentId = ApplicationConfigurations.GenerateNewUniqueId();
                }

                // An existing compliance record for Key is copied and keeps its own ExperimentId.
                // Only when there is none does experimentId become the new record's id, with
                // IsSaveCurrentExperiment set.
                ComplianceExperimentInfo info = ExperimentsContainers.GetComplianceExperiment(Key) as ComplianceExperimentInfo;
                ComplianceExperimentInfo cinfo = null;
                if (info == null)
                    cinfo = new ComplianceExperimentInfo { ExperimentId = experimentId, ExperimentName = ExperimentService.SelectedExperimentName, IsSaveCurrentExperiment = true };
                else
                    cinfo = info.Copy();
                // Each save gets a new ExperimentDataId and the current time, while ExperimentId
                // stays as chosen above.
                cinfo.ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId();
                cinfo.Date = DateTime.Now;
                // An empty experimentId stops the publish, even when a copied record exists.
                if (!string.IsNullOrEmpty(experimentId) && cinfo != null)
                    m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(Key, cinfo));
            }
            else
            {
                string fullFileName = string.Empty;

                // This path comes from the same SavedFileName lookup by Key, and its extension
                // picks the event.
                fullFileName = ExperimentService.SavedFileName[Key];

                // The template extension is compared without regard to case. An empty path has an
                // empty extension, so it falls to the experiment branch, where the empty check
                // publishes nothing.
                if (string.Compare(Path.GetExtension(fullFileName), StorageData.TEMPLATE_EXT, true) == 0)
                {
                    if (!string.IsNullOrEmpty(fullFileName))
                    {
                        m_eventAggregator.GetEvent<SaveTemplateEvent>().Publish(
                            new KeyValuePair<string, ExperimentFileInfo>(Key, new ExperimentFileInfo { FullPath = fullFileName, Filename = Path.GetFileNameWithoutExtension(fullFileName) }));
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(fullFileName))
                    {
                        m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(
                            new KeyValuePair<string, ExperimentFileInfo>(Key, new ExperimentFileInfo { FullPath = fullFileName, Filename = Path.GetFileNameWithoutExtension(fullFileName) }));
                    }
                }
            }


        }

        /// <summary>
        /// Progress goes out as an UpdateProgressBarEvent carrying the given ProgressData.
        /// </summary>
        private void ReportProgress(ProgressData data)
        {
            EventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(data);
        }

        /// <summary>
        /// Returns false only when the selected wells mix allele controls with a calibrator;
        /// nothing is converted in that case. Otherwise it returns true and converts only when the
        /// detected type differs from plate 0's CurrentProtocolType.
        /// </summary>
        public bool ChangeExperimentType(MultiPlateRunScreenSetModel multiPlateRunModel)
        {
            ProtocolType newProtocolType = ProtocolType.NULL;
            bool retVal = GetNewProtocolType(multiPlateRunModel, out newProtocolType);
            if (retVal && newProtocolType != ProtocolType.NULL && newProtocolType != multiPlateRunModel[0].CurrentProtocolType)
            {
                ConvertExperimentType(newProtocolType, false);
            }
            return retVal;
        }

        /// <summary>
        /// Unlike ChangeExperimentType, the detected type is written straight onto plate 0's model
        /// and protocol info with no conversion, and the allele discrimination fluorescence probe
        /// flag is cleared. A conflicting selection leaves everything unchanged.
        /// </summary>
        private void SetExperimentType(MultiPlateRunScreenSetModel multiPlateRunModel)
        {
            // Set Protocol type based on WellTypes
            ProtocolType newProtocolType = ProtocolType.NULL;
            if (GetNewProtocolType(multiPlateRunModel, out newProtocolType) && newProtocolType != ProtocolType.NULL)
            {
                multiPlateRunModel[0].CurrentProtocolType = newProtocolType;
                multiPlateRunModel[0].CurrentProtocolInfo.CurrentProtocolType = newProtocolType;
                multiPlateRunModel[0].CurrentProtocolInfo.IsAlleleDiscriminationFluorescenceProbe = false;
            }
        }

        /// <summary>
        /// Returns true only when the distinct selected well types include an allele control (A, B
        /// or mixed) together with a calibrator. Both must be present, which needs at least two
        /// types, hence the Count &gt; 1 guard.
        /// </summary>
        private bool IsIncompatibleWellsExistInPlateSetup(PlateSetupScreenModel plateSetupScreenModel)
        {
            List<IWellType> wellTypes = GetDistinctSelectedWellTypes(plateSetupScreenModel);
            if (wellTypes.Count > 1)
            {
                bool isAlleleWellTypeExists = wellTypes.Where(n =>
                                            (n.Name == QpcrWellType.ALLELE_A_POSITIVE_CONTROL.Name) ||
                                            (n.Name == QpcrWellType.ALLELE_B_POSITIVE_CONTROL.Name) ||
                                            (n.Name == QpcrWellType.MIXED_POSITIVE_CONTROL.Name)
                                            ).Count() > 0;

                bool isCalibratorWellTypeExists = wellTypes.Where(n =>
                                            (n.Name == QpcrWellType.CALIBRATOR.Name)
                                            ).Count() > 0;

                if (isAlleleWellTypeExists)
                {
                    if (isCalibratorWellTypeExists)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false with NULL only for the allele-plus-calibrator conflict, and true with a
        /// concrete type in every other case. When the selected wells have no well type at all, the
        /// thermal profile alone decides: an HRM segment gives HRM, then a melt segment gives
        /// MeltCurve, else QPCR.
        /// </summary>
        private bool GetNewProtocolType(MultiPlateRunScreenSetModel multiPlateRunModel, out ProtocolType newProtocolType)
        {
            // Set Protocol type based on WellTypes
            newProtocolType = ProtocolType.NULL;
            List<IWellType> wellTypes = GetDistinctSelectedWellTypes(multiPlateRunModel[0].PlateSetupScreenModel);
            if (wellTypes.Count == 0)
            {
                if (multiPlateRunModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                    newProtocolType = ProtocolType.HRM;
                else if (HasMeltSegment(multiPlateRunModel[0]))
                    newProtocolType = ProtocolType.MeltCurve;
                else
                    newProtocolType = ProtocolType.QPCR;

                return true;
            }
            else
            {
                bool isAlleleWellTypeExists = wellTypes.Where(n =>
                                            (n.Name == QpcrWellType.ALLELE_A_POSITIVE_CONTROL.Name) ||
                                            (n.Name == QpcrWellType.ALLELE_B_POSITIVE_CONTROL.Name) ||
                                            (n.Name == QpcrWellType.MIXED_POSITIVE_CONTROL.Name)
                                            ).Count() > 0;

                bool isCalibratorWellTypeExists = wellTypes.Where(n =>
                                            (n.Name == QpcrWellType.CALIBRATOR.Name)
                                            ).Count() > 0;

                // The conflict is checked here, before the single-plate overload, because that
                // overload would rank allele types first and never report the clash.
                if (isAlleleWellTypeExists)
                {
                    if (isCalibratorWellTypeExists)
                        return false;
                }

                newProtocolType = GetNewProtocolType(multiPlateRunModel[0],
                                                isAlleleWellTypeExists,
                                                isCalibratorWellTypeExists);
                return true;
            }
        }

        /// <summary>
        /// Allele controls win first: AlleleDiscrimination, or HRM when the profile has an HRM
        /// segment. A calibrator gives SQ whatever the profile holds. For example, calibrator plus
        /// other non-allele types gives SQ, and an allele A control with an HRM segment gives HRM.
        /// Without either, the profile rule from the empty-wells case applies.
        /// </summary>
        private ProtocolType GetNewProtocolType(SinglePlateRunScreenSetModel plateRunModel,
                                            bool isAlleleWellTypeExists,
                                            bool isCalibratorWellTypeExists)
        {
            if (isAlleleWellTypeExists)
            {
                if (!plateRunModel.ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                    return ProtocolType.AlleleDiscrimination;
                else
                    return ProtocolType.HRM;
            }
            else if (isCalibratorWellTypeExists)
            {
                return ProtocolType.SQ;
            }
            else
            {
                if (plateRunModel.ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                    return ProtocolType.HRM;
                else if (HasMeltSegment(plateRunModel))
                    return ProtocolType.MeltCurve;
                else
                    return ProtocolType.QPCR;
            }
        }

        /// <summary>
        /// Scans the segments in order and returns at the first one of SegmentType.Melt. HRM
        /// segments are detected separately by HasHRMSegmentInThermalProfile.
        /// </summary>
        private bool HasMeltSegment(SinglePlateRunScreenSetModel plateRunModel)
        {
            foreach (IThermalProfileProtocolSegment protocolSegment in plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol)
            {
                if (protocolSegment.SegmentType == SegmentType.Melt)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the selected well indices in order and keeps the first well type seen for each
        /// Name. Wells with a null type are skipped. Two instances with equal names count once, so
        /// the result can be empty even when wells are selected.
        /// </summary>
        private List<IWellType> GetDistinctSelectedWellTypes(PlateSetupScreenModel plateSetupScreenModel)
        {
            List<IWellType> wellTypes = new List<IWellType>();
            IntegerVector selectedWells = plateSetupScreenModel.ShallowPlateSelection.GetSelectedWells();
            foreach (int index in selectedWells)
            {
                IWellType wellType = plateSetupScreenModel.PlateProtocol[index].WellType;
                if (wellType != null)
                {
                    int wellTypeCount = wellTypes.Where(n => n.Name == wellType.Name).Count();
                    if (wellTypeCount == 0)
                    {
                        wellTypes.Add(wellType);
                    }
                }
            }

            return wellTypes;
        }

        #endregion Supporting Methods

        #region Import Sub Methods

        /// <summary>
        /// parentMethod names the kind of setup being imported in every error message. On success,
        /// dir points at the unpacked data folder and XMLFileName at its ProtocolInfo.xml. On any
        /// failure an error is shown, both outputs stay null unless the protocol check failed, and
        /// false is returned.
        /// </summary>
        public bool GeneralValidation(string selectedFileName, string parentMethod, out string XMLFileName, out string dir)
        {
            StorageOption option = StorageOption.Experiment;
            XMLFileName = null;
            dir = null;

            if (string.IsNullOrEmpty(selectedFileName))
            {
                ShowErrorMessageAction(string.Format(LocalizationManager.UnableToImportSetup, parentMethod));
                return false;
            }

            // Opening .XPRO/.XTMP from File Browser is not allowed. And, NOT dropable either.
            if (Path.GetExtension(selectedFileName) == StorageData.PROJECT_EXT)
            {
                ShowErrorMessageAction(string.Format(LocalizationManager.InvalidFileProject, parentMethod));
                return false;
            }

            if (string.Compare(Path.GetExtension(selectedFileName), StorageData.TEMPLATE_EXT, true) == 0)
                option = StorageOption.Template;

            try
            {
                // The file is unpacked into a temporary directory whose top-level files are
                // scanned. If several .SPM files are found, the last one listed is used. A
                // Version.xml that fails CheckVersionObject aborts at once.
                string tempResultDir = StorageManager.LoadImportPlateSetup(selectedFileName, option);
                string dataFile = null;

                foreach (string fileName in Directory.GetFiles(tempResultDir))
                {
                    if (string.Compare(Path.GetExtension(fileName), ".SPM", true) == 0)
                    {
                        dataFile = fileName;
                    }
                    else if (Path.GetFileName(fileName).Equals("Version.xml"))
                    {
                        if (!StorageManager.CheckVersionObject(fileName))
                        {
                            ShowErrorMessageAction(string.Format(LocalizationManager.UnableToImportSetup, parentMethod));
                            return false;
                        }
                    }
                }

                if (dataFile != null)
                {
                    // The data folder sits beside the .SPM file and takes its name without the
                    // extension. For example, temp\Plate.SPM gives temp\Plate\ProtocolInfo.xml.
                    dir = Path.Combine(Path.GetDirectoryName(dataFile), Path.GetFileNameWithoutExtension(dataFile));
                    XMLFileName = Path.Combine(dir, "ProtocolInfo.xml");

                    // If ProtocolInfo.xml is absent, the default-constructed ProtocolInfo's type
                    // is what gets compared.
                    ProtocolInfo protocolInfo = new ProtocolInfo();
                    if (File.Exists(XMLFileName))
                    {
                        using (FileStream aFile = new FileStream(XMLFileName, FileMode.Open))
                        {
                            XmlSerializer propertiesSerializer = new XmlSerializer(typeof(ProtocolInfo));
                            protocolInfo = (ProtocolInfo)propertiesSerializer.Deserialize(aFile);
                        }
                    }

                    // The file's protocol type must equal the OriginalProtocolType of the plate at
                    // m_selectedPlateIndex.
                    if (protocolInfo.CurrentProtocolType != m_multiPlateRunSreenSetModel[m_selectedPlateIndex].OriginalProtocolType)
                    {
                        ShowErrorMessageAction(string.Format(LocalizationManager.InvalidProtocolMatch, parentMethod));
                        return false;
                    }
                    return true;
                }
                else
                {
                    ShowErrorMessageAction(string.Format(LocalizationManager.UnableToImportSetup, parentMethod));
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from unpacking, directory scanning or deserialization is logged to
                // the temp log, then reported with the selected file name appended.
                Logger.LogToTemp(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                string message = string.Format(LocalizationManager.UnableToImportSetup, parentMethod);
                string messageDetail = string.Format(LocalizationManager.GetLocalizedString("OpenFileErrorMessage"), selectedFileName);
                ShowErrorMessageAction(string.Format("{0} {1}", message, messageDetail));
                return false;
            }
        }

        #endregion Import Sub Methods

        #region Import ThermalProfile

        /// <summary>
        /// Replaces every segment of plate 0's thermal profile with copies of the segments read
        /// from the chosen file's ThermalProfile.xml.
        /// </summary>
        public void ImportThermalProfileSetup(string selectedFileName)
        {
            string XMLFileName = null;
            string dir = null;
            try
            {
                if (!GeneralValidation(selectedFileName, LocalizationManager.ThermalProfile, out XMLFileName, out dir))
                    return;

                // The ProtocolInfo.xml path returned by validation is replaced by
                // ThermalProfile.xml in the same data folder.
                XMLFileName = Path.Combine(dir, "ThermalProfile.xml");

                ThermalProfileSetupScreenModel thermalProfileSetup = null;
                if (File.Exists(XMLFileName))
                {
                    using (FileStream aFile = new FileStream(XMLFileName, FileMode.Open))
                    {
                        XmlSerializer propertiesSerializer = new XmlSerializer(typeof(ThermalProfileSetupScreenModel));
                        thermalProfileSetup = (ThermalProfileSetupScreenModel)propertiesSerializer.Deserialize(aFile);
                    }
                }
                else
                {
                    ShowErrorMessageAction(string.Format("{0} {1}",
                                            LocalizationManager.GetLocalizedString("FailedToImportThermalProfileSetup"),
                                            LocalizationManager.GetLocalizedString("ThermalProfileDataLost")));
                    return;
                }

                // A non-empty result is a localization key, so it is passed through
                // GetLocalizedString. Validation runs before any progress is shown or any segment
                // is removed.
                string errMsg = thermalProfileSetup.ValidateThermalProfileSetup();
                if (errMsg.Length > 0)
                {
                    ShowErrorMessageAction(string.Format("{0} {1}",
                            LocalizationManager.GetLocalizedString("FailedToImportThermalProfileSetup"),
                            LocalizationManager.GetLocalizedString(errMsg)));
                    return;
                }

                // The progress bar shows only the importing text, without a percentage.
                var progressData = new ProgressData(true);
                progressData.Text = LocalizationManager.Importing;
                progressData.HideProgressPercentageBar = true;
                ReportProgress(progressData);

                // The rebuild runs later on the UI dispatcher at ContextIdle priority, after this
                // method has returned. Exceptions raised inside it therefore escape the catch
                // below.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Existing segments are removed one at a time from index 0 while
                    // ClosingExperimentKey holds this Key. It is set back to null before the new
                    // segments are added.
                    ExperimentService.ClosingExperimentKey = Key;
                    while (MultiPlateRunScreenModel[0].ThermalProfileSetupScreenModel.
                                                ThermalProfileProtocol.SegmentCount > 0)
                    {
                        MultiPlateRunScreenModel[0].ThermalProfileSetupScreenModel.RemoveSegment(0);
                    }

                    ExperimentService.ClosingExperimentKey = null;

                    IThermalProfileProtocolSegment protocolSegment;
                    ThermalProfileProtocolSegment segment;
                    IThermalProfileProtocolInterval interval;
                    ThermalProfileProtocolPlateau plateau;
                    int duration;
                    double leftTemp;
                    int timeStep;
                    double tempStep;

                    // Segments are rebuilt in file order, and each is inserted at the same index i
                    // in plate 0's profile.
                    for (int i = 0; i < thermalProfileSetup.ThermalProfileProtocol.SegmentCount; i++)
                    {
                        protocolSegment = thermalProfileSetup.ThermalProfileProtocol[i];
                        segment = new ThermalProfileProtocolSegment();
                        segment.SegmentType = thermalProfileSetup.ThermalProfileProtocol[i].SegmentType;
                        segment.NumberOfCyclesRequested = thermalProfileSetup.ThermalProfileProtocol[i].NumberOfCyclesRequested;
                        // Resolution and SoakTime are copied only for melt segments.
                        if (thermalProfileSetup.ThermalProfileProtocol[i].SegmentType == SegmentType.Melt)
                        {
                            segment.Resolution = thermalProfileSetup.ThermalProfileProtocol[i].Resolution;
                            segment.SoakTime = thermalProfileSetup.ThermalProfileProtocol[i].SoakTime;
                        }

                        for (int j = 0; j < thermalProfileSetup.ThermalProfileProtocol[i].IntervalCount; j++)
                        {
                            interval = protocolSegment[j];
                            // Only intervals whose exact runtime type is
                            // ThermalProfileProtocolPlateau are copied, each with the ramp in front
                            // of it; the ramps themselves are skipped.
                            if (interval.GetType() == typeof(ThermalProfileProtocolPlateau))
                            {
                                // Values are read by property key and unboxed. An unboxing cast
                                // throws InvalidCastException if the stored value has a different
                                // type, for example a boxed double read as int.
                                duration = (int)interval.GetColumnarDataForPropertyKey("Duration In Seconds");
                                leftTemp = (double)interval.GetColumnarDataForPropertyKey("Left Temperature In Degrees");
                                timeStep = (int)interval.GetColumnarDataForPropertyKey("Time Step");
                                tempStep = (double)interval.GetColumnarDataForPropertyKey("Temperature Step");

                                plateau = new ThermalProfileProtocolPlateau(duration, leftTemp, timeStep, tempStep, interval.CollectionType);
                                segment.AddPlateauAndRamp(plateau);
                                // The new ramp keeps the data collection of the file's ramp in
                                // front of the plateau (a melt segment collects on its ramp).
                                plateau.PreviousRamp.CollectionType = protocolSegment[j - 1].CollectionType;
                            }
                        }

                        MultiPlateRunScreenModel[0].ThermalProfileSetupScreenModel.AddSegment(i, segment);
                    }

                    // The progress bar is hidden before the success message box is shown.
                    progressData = new ProgressData(false);
                    m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(progressData);

                    ShowMessageBoxFunc(LocalizationManager.SuccessImportThermalProfileSetup,
                                        LocalizationManager.Title,
                                        MessageBoxCustomButton.OK,
                                        MessageBoxCustomIcon.Information);

                    // The ThermalProfile undo/redo manager for Key is flagged as changed, because
                    // the profile was altered outside its own edit steps.
                    ExperimentService.GetUndoRedoManager(Key, "ThermalProfile").IsChanged = true;

                    // Cycle counts may differ after the import, so listeners are told that
                    // NumberOfCyclesRequested changed.
                    m_eventAggregator.GetEvent<AmplificationCyclesChangeEvent>().Publish("NumberOfCyclesRequested");

                }), DispatcherPriority.ContextIdle, null);
            }
            catch (Exception ex)
            {
                // This catch covers validation, deserialization and queuing of the rebuild, but
                // not the rebuild itself.
                Logger.LogToTemp(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                ShowErrorMessageAction(LocalizationManager.ErrorImportThermalProfile);
            }
        }

        #endregion Import ThermalProfile
    }
}
