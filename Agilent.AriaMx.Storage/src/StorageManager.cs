/*
 * Loads and saves run packages and templates, either from package files through a
 * FileStorageManager or, in compliance mode, from a database through a DatabaseStorageManager, and
 * keeps most-recently-used lists up to date. Both load paths first read a version object and set
 * m_isNewInstrumentDataConvertionNeeded from it. They then fetch a dictionary of deserialized
 * parts for each plate and pass it to the private Load, which builds a
 * SinglePlateRunScreenSetModel or returns a single part. The static Plate<object>.LoadPlateHeight
 * and LoadPlateWidth are set from the plate setup while models are built and are reset to zero
 * afterwards. The file-package Load, the database Load and LoadTemplate each end by cleaning up
 * the file manager or resetting the database manager, even when they fail.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using callout = Agilent.AriaMx.Localization.LocalizationManager;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Exported as one shared IStorage instance. Most members forward to one of two helper
    /// managers. The file manager exists in every mode, but m_databaseStorageManager is created
    /// only when ApplicationConfigurations.InComplianceMode was true at construction, so the
    /// database-backed members rely on that mode.
    /// </summary>
    [Export(typeof(IStorage))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StorageManager : IStorage, IDatabaseStorage
    {
        #region Constants

        /// <summary>
        /// Matches exactly three dot-separated runs of digits, such as "1.4.0", and captures them
        /// as Major, Minor and Micro. A string with a fourth part, a suffix or spaces does not
        /// match, and CheckVersionInfo then leaves the conversion flag as it was.
        /// </summary>
        private const String REGULAR_EXPRESSION_VERSION = @"^(?<Major>\d+)\.(?<Minor>\d+)\.(?<Micro>\d+)$";
        /// <summary>
        /// Group names read back from the version match in CheckVersionInfo; they must equal the
        /// group names inside REGULAR_EXPRESSION_VERSION.
        /// </summary>
        private const String MAJOR = "Major";
        private const String MINOR = "Minor";
        /// <summary>
        /// Serves both as the dictionary key for the dye document and as the element name searched
        /// for beneath DefaultOpticalPathList.
        /// </summary>
        private const String DYE = "Dye";

        #endregion

        #region Instance Fields and Constructors

        /// <summary>
        /// Set by the file Load when the process was started with a "recover" argument and
        /// signature verification was requested. The next plate setup load reads it, clears it and
        /// replaces the stored plate setup with a default one.
        /// </summary>
        private bool m_isVerifyXmlSignErrorInBuild107;
        /// <summary>
        /// Set by CheckVersionInfo and passed to every part fetch and to LoadInstrumentData, so it
        /// reflects the most recently checked file or database record.
        /// </summary>
        private bool m_isNewInstrumentDataConvertionNeeded;

        /// <summary>
        /// Null unless compliance mode was on at construction.
        /// </summary>
        private DatabaseStorageManager m_databaseStorageManager;
        private IUserConfigStorage m_userConfigManager;
        private FileStorageManager m_fileStorageManager;
        
        private IPackage m_package;
        private IMruFilesStorage m_mruFilesManager;
        /// <summary>
        /// Used only outside compliance mode. It is loaded from user configuration at construction,
        /// then updated and saved by GetMRUHCPFileList.
        /// </summary>
        private MostRecentUsedHCPFile m_mruHCPfile;

        /// <summary>
        /// Written into every package saved through Save. Under CheckVersionInfo's rule, major 1
        /// and minor 4 mean that a file saved this way sets the conversion flag when it is loaded
        /// back.
        /// </summary>
        private string m_latestFileVersion = "1.4.0";

        #endregion

        #region Dependency Injection

        /// <summary>
        /// Imported after construction. The setter passes a changed manager on to the file manager,
        /// so both record recent files through the same instance; assigning the same instance again
        /// does nothing.
        /// </summary>
        [Import]
        public IMruFilesStorage MruFilesManager
        {
            get
            {
                return m_mruFilesManager;
            }

            set
            {
                if (m_mruFilesManager != value)
                {
                    m_mruFilesManager = value;
                    m_fileStorageManager.MruFilesManager = value;
                }
            }
        }
        
        /// <summary>
        /// A null assignment is ignored and the previous package stays in place. A non-null one is
        /// passed to whichever helper managers exist, the database manager only in compliance mode.
        /// </summary>
        [Import]
        public IPackage Package
        {
            get
            {
                return m_package;
            }

            set
            {
                if (value != null)
                {
                    m_package = value;

                    if (m_databaseStorageManager != null)
                    {
                        m_databaseStorageManager.Package = value;
                    }

                    if (m_fileStorageManager != null)
                    {
                        m_fileStorageManager.Package = value;
                    }
                }
            }
        }

        /// <summary>
        /// Used to build the ProgressBarChanges objects through which the loads report progress.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Consulted by Save for whether the selected experiment supports MEA; it must be imported
        /// before Save is called.
        /// </summary>
        [Import]
        public IExperimentService m_experimentService { get; set; }

        #endregion


        /// <summary>
        /// Creates the file manager before any imports are set, so the Package and MruFilesManager
        /// setters always find it. Outside compliance mode it reads the HCP recent-files list from
        /// user configuration and falls back to an empty holder when none is stored.
        /// </summary>
        public StorageManager()
        {
            m_fileStorageManager = new FileStorageManager();
            m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();

            if (ApplicationConfigurations.InComplianceMode)
            {
                m_databaseStorageManager = new DatabaseStorageManager();
            }
            else
            {
                m_mruHCPfile = m_userConfigManager.LoadConfig<MostRecentUsedHCPFile>();
                if (m_mruHCPfile == null)
                {
                    m_mruHCPfile = new MostRecentUsedHCPFile();
                }
            }
        }

        #region Utilities

        /// <summary>
        /// Convenience overloads: both request signature verification, and this one also records
        /// the file in the recent list.
        /// </summary>
        public object Load(string packageFileFullPath, StorageOption storageOption, bool showProgressBar)
        {
            return Load(packageFileFullPath, storageOption, true, true, showProgressBar);
        }

        public object Load(string packageFileFullPath, StorageOption storageOption, bool keepTrackedInMostRecentlyUsed, bool showProgressBar)
        {
            return Load(packageFileFullPath, storageOption, true, keepTrackedInMostRecentlyUsed, showProgressBar);
        }

        /// <summary>
        /// Forwards to the file manager; unlike Load, no version check or cleanup happens here.
        /// </summary>
        public String LoadImportPlateSetup(string packageFileFullPath, StorageOption storageOption)
        {
            return m_fileStorageManager.LoadImportPlateSetup(packageFileFullPath, storageOption);
        }

        public FileVersion LoadVersionObject(String fileName)
        {
            return m_fileStorageManager.LoadVersionObject(fileName);
        }

        public String GetExtractedTemplateFileFolder(String packageFileFullPath)
        {
            return m_fileStorageManager.GetExtractedTemplateFileFolder(packageFileFullPath);
        }

        /// <summary>
        /// Any exception from the file manager's validation reaches the caller unchanged, and
        /// nothing is logged here.
        /// </summary>
        public void Validate(string packageFileFullPath)
        {
            try
            {
                m_fileStorageManager.Validate(packageFileFullPath);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Loads a whole package file into a MultiPlateRunScreenSetModel. Returns null when
        /// unpacking fails, when the general settings check fails, or when a plate in an Experiment
        /// load comes back null. Throws ArgumentException when the stored application version
        /// differs from the running one. Experiment loads each plate in full, Template loads only
        /// plate setup and thermal profile, and any other option uses defaults for both. Protocol
        /// info is loaded separately for every option except Experiment.
        /// </summary>
        public object Load(string packageFileFullPath, StorageOption storageOption, bool verifyXmlSign, bool keepTrackedInMostRecentlyUsed, bool showProgressBar)
        {
            try
            {
                // If the command line holds "recover" and verification was requested, verification
                // is switched off for this call and the field is set, so the first plate setup
                // loaded below is replaced by a default one. The plate setup load clears the
                // field, so each later Load call with the same argument sets it again.
                foreach (String argument in Environment.GetCommandLineArgs())
                {
                    if (argument.Equals("recover") && !m_isVerifyXmlSignErrorInBuild107)
                    {
                        if (verifyXmlSign)
                        {
                            verifyXmlSign = false;
                            m_isVerifyXmlSignErrorInBuild107 = true;
                        }
                    }
                }

                // Returning from inside the try still runs the finally block, so the file
                // manager's temporary files are cleaned up on every exit.
                if (!m_fileStorageManager.UnpackageFile(packageFileFullPath))
                {
                    return null;
                }

                List<SinglePlateRunScreenSetModel> allSinglePlateScreenModels = new List<SinglePlateRunScreenSetModel>();
                MultiPlateRunScreenSetModel multiplateModel = null;
                List<String> experimentFilesNames = new List<string>();
                // Cleared before each load so a previous file's version check does not carry over;
                // CheckVersionInfo can only set it.
                m_isNewInstrumentDataConvertionNeeded = false;

                // A failed general settings check returns null rather than throwing.
                if (!m_fileStorageManager.VerifyFileBasedOnGeneralSettingObject(packageFileFullPath))
                {
                    multiplateModel = null;
                    return null;
                }

                // Loaded from the unpacked package. The equality test below dereferences it, so
                // the package must contain a version object.
                FileVersion version = m_fileStorageManager.LoadVersionObject();

                //Validate Version Information in Base 4 
                CheckVersionInfo(version);

                //If no version matched, throw an exception
                string applicationVersion = ApplicationConfigurations.GetVersion();

                // The file is accepted only when its recorded application version equals the
                // running one as an exact string. Any other version raises ArgumentException,
                // which the catch logs and rethrows.
                if (!version.ApplicationVersion.Equals(applicationVersion))
                {
                    throw new ArgumentException("Invalid File");
                }

                // The multi-plate container comes from the package itself, and the single-run
                // files are loaded into it below.
                multiplateModel = m_fileStorageManager.LoadMultiPlateObject();
                experimentFilesNames = m_fileStorageManager.GetSingleExperimentFiles();

                // A single progress reporter is shared by every plate and every part fetch in this
                // load.
                var progressBarChanges = new ProgressBarChanges(EventAggregator, showProgressBar);

                long length = 0;

                // Plates load in the order GetSingleExperimentFiles returns them, and the first
                // one supplies the fields of the recent-files entry.
                foreach (string singleExpressionFileFullPath in experimentFilesNames)
                {
                    SinglePlateRunScreenSetModel singlePlatemodel = null;
                    PlateSetupScreenModel singlePlatSetupModel = null;
                    ThermalProfileSetupScreenModel singlePlateThermalProfileModel = null;
                    ProtocolInfo protocolInfo = null;

                    // The plate name is the file name without its extension, minus its first two
                    // characters; for example "abRun1.xml" gives "Run1". A name shorter than two
                    // characters makes Remove throw.
                    var singlePlateName = Path.GetFileNameWithoutExtension(singleExpressionFileFullPath).Remove(0, 2);
                    if (storageOption == StorageOption.Experiment)
                    {
                        var singleExperimentObjects = m_fileStorageManager.GetAllObjectsAssociatedWithSingleRun(singleExpressionFileFullPath, StoragePart.All,
                                                                                                                m_isNewInstrumentDataConvertionNeeded, progressBarChanges);
                        // Each part fetch returns a fresh dictionary, which the private Load
                        // empties when it is done.
                        singlePlatemodel = (SinglePlateRunScreenSetModel) Load(singleExperimentObjects, singlePlateName, StoragePart.All, progressBarChanges);

                        if (singlePlatemodel == null)
                        {
                            multiplateModel = null;
                            return null;
                        }

                        // The size test uses this single-run file on disk, not the package. A file
                        // of exactly LARGE_FILE_SIZE_LIMIT bytes is not flagged.
                        FileInfo fs = new FileInfo(singleExpressionFileFullPath);
                        length = fs.Length;

                        if (length > ApplicationConfigurations.LARGE_FILE_SIZE_LIMIT)
                        {
                            singlePlatemodel.IsLargeFileSize = true;
                        }
                    }
                    else
                    {
                        if (storageOption == StorageOption.Template)
                        {
                            // For Template, plate setup and thermal profile are fetched as
                            // separate parts, and the plate setup fetch is the one that can
                            // consume the recover flag.
                            var singleExperimentPlateSetupObjects = m_fileStorageManager.GetAllObjectsAssociatedWithSingleRun(singleExpressionFileFullPath, StoragePart.PlateSetup,
                                                                                          m_isNewInstrumentDataConvertionNeeded, progressBarChanges);
                            singlePlatSetupModel = (PlateSetupScreenModel) Load(singleExperimentPlateSetupObjects, singlePlateName, StoragePart.PlateSetup, progressBarChanges);
                            var singleExperimentThermalProfileObjects = m_fileStorageManager.GetAllObjectsAssociatedWithSingleRun(singleExpressionFileFullPath, StoragePart.ThermalProfile,
                                                                                           m_isNewInstrumentDataConvertionNeeded, progressBarChanges);
                            singlePlateThermalProfileModel = (ThermalProfileSetupScreenModel)Load(singleExperimentThermalProfileObjects, singlePlateName, StoragePart.ThermalProfile, progressBarChanges);
                        }

                        // A missing part, or any option other than Experiment and Template, falls
                        // back to a newly constructed default model.
                        singlePlatemodel = new SinglePlateRunScreenSetModel(singlePlatSetupModel ?? new PlateSetupScreenModel(),
                                                                            singlePlateThermalProfileModel ?? new ThermalProfileSetupScreenModel());

                        // if protocol is not Alleledisrcimination, still set it to Asay/Dye from Target
                        singlePlatemodel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = singlePlatemodel.PlateSetupScreenModel.PlateProtocol.AlleleA;
                        singlePlatemodel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = singlePlatemodel.PlateSetupScreenModel.PlateProtocol.AlleleB;
                        var singleExperimentProtocolInfoObj = m_fileStorageManager.GetAllObjectsAssociatedWithSingleRun(singleExpressionFileFullPath, StoragePart.ProtocolInfo,
                                                                                          m_isNewInstrumentDataConvertionNeeded, progressBarChanges);
                        // Protocol info is copied into the current and original protocol info by
                        // SetSingleExperimentProtocolInfo. When it is missing, the model keeps
                        // whatever its constructor set.
                        protocolInfo = (ProtocolInfo)Load(singleExperimentProtocolInfoObj, singlePlateName, StoragePart.ProtocolInfo, progressBarChanges);
                        SetSingleExperimentProtocolInfo(protocolInfo, singlePlatemodel);
                    }

                    // HRM plates loaded here always have smoothing switched off, whatever the
                    // stored analysis settings say.
                    if (singlePlatemodel.CurrentProtocolType == ProtocolType.HRM)
                    {
                        singlePlatemodel.AnalysisScreenModel.AnalysisCriteria.UseSmoothing = false;
                    }

                    allSinglePlateScreenModels.Add(singlePlatemodel);

                    // Cleared after each plate, so the static dimensions left by this plate's part
                    // loads are zero before the next plate starts.
                    Plate<object>.LoadPlateHeight = 0;
                    Plate<object>.LoadPlateWidth = 0;
                }
                // End Load Every Single Run in a Package File

                if (allSinglePlateScreenModels.Count > 0)
                {
                    // Plates are collected first and then added together, in file order.
                    multiplateModel.AddRange(allSinglePlateScreenModels);
                }

                // Only Experiment loads with at least one plate go into the recent-files list, and
                // only when an MRU manager was imported.
                if (multiplateModel != null && multiplateModel.PlateCount > 0 && storageOption == StorageOption.Experiment && MruFilesManager != null)
                {
                    if (keepTrackedInMostRecentlyUsed)
                    {
                        // The entry has five semicolon-separated fields formatted with the en-US
                        // culture: the package path, the first plate's original protocol type, its
                        // probe flag, the current local time and an empty last field.
                        MruFilesManager.AddItem(String.Format(LocalizationManager.EnUSCulture,
                                                              "{0};{1};{2};{3};{4}",
                                                              packageFileFullPath,
                                                              multiplateModel[0].OriginalProtocolType,
                                                              multiplateModel[0].OriginalProtocolInfo.IsAlleleDiscriminationFluorescenceProbe,
                                                              DateTime.Now,
                                                              string.Empty),
                                                StorageOption.Experiment,
                                                StorageUserConfigOption.OpenFile);
                    }
                }

                return multiplateModel;
            }
            catch (Exception ex)
            {
                // Every failure is logged before it propagates to the caller.
                Logger.Log(ex);
                throw ex;
            }
            finally
            {
                // Runs on success, on each early null return and on exceptions.
                m_fileStorageManager.CleanUp();
            }
        }

        /// <summary>
        /// The original protocol info is a separate object holding copies of three fields, so
        /// reassigning fields on the current protocol info leaves it unchanged. A null argument
        /// leaves the model as it was.
        /// </summary>
        private void SetSingleExperimentProtocolInfo(ProtocolInfo protocolInfo, SinglePlateRunScreenSetModel singlePlateModel)
        {
            if (protocolInfo != null)
            {
                singlePlateModel.CurrentProtocolInfo = protocolInfo;

                singlePlateModel.OriginalProtocolInfo = new ProtocolInfo()
                {
                    CurrentProtocolType = protocolInfo.CurrentProtocolType,
                    SpecificWellType = protocolInfo.SpecificWellType,
                    IsAlleleDiscriminationFluorescenceProbe = protocolInfo.IsAlleleDiscriminationFluorescenceProbe
                };
            }
        }

        /// <summary>
        /// Sets m_isNewInstrumentDataConvertionNeeded when the version string matches, its major
        /// part is at least 1 and its minor part is above 0. For example, "1.4.0" sets it; "1.0.3"
        /// and "2.0.0" do not, because the minor part is 0; "0.9.1" does not, because the major
        /// part is 0. A null version or a non-matching string leaves the flag as it was.
        /// </summary>
        private void CheckVersionInfo(FileVersion version)
        {
            if (version != null)
            {
                // version.Version must not be null, since Regex.Match throws on a null input. A
                // digit run too large for Int32 makes Int32.Parse below throw OverflowException.
                Match versionMatch = Regex.Match(version.Version, REGULAR_EXPRESSION_VERSION);

                if (versionMatch.Success)
                {
                    if (Int32.Parse(versionMatch.Groups[MAJOR].Value) >= 1 && Int32.Parse(versionMatch.Groups[MINOR].Value) > 0)
                    {
                        m_isNewInstrumentDataConvertionNeeded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Database-only; see the constructor for when the database manager exists.
        /// </summary>
        public object GetHRMCalibrationDataFromSelectedExperiment(string experimentId, string experimentDataId, object userDetails)
        {
            return m_databaseStorageManager.GetHRMCalibrationDataFromSelectedExperiment(experimentId, experimentDataId, userDetails);
        }

        /// <summary>
        /// Turns a dictionary of deserialized parts, keyed mostly by file name, into either one
        /// part or a full SinglePlateRunScreenSetModel. With StoragePart.All every section runs and
        /// the result is the assembled model, with defaults for missing parts. With a single part
        /// only that section runs, and the result is that part or null when its key is missing. The
        /// dictionary is emptied before returning.
        /// </summary>
        private object Load(Dictionary<string, object> singleExperimentObjects, String singlePlateSetupName, StoragePart loadStoragePart, ProgressBarChanges progressBarChanges)
        {
            bool loadComplete = loadStoragePart == StoragePart.All;

            HRMCalibrationPlateData hrmCalibrationData = null;
            PlateSetupScreenModel plateSetup = null;
            ThermalProfileSetupScreenModel thermalProfile = null;
            PlateRunInstrumentData instrumentData = null;
            AnalysisSettings analysisSettings = null;
            ProtocolInfo protocolInformation = null;
            ExperimentInfo experimentInfo = null;
            string notes = null;

            object result = null;
            
            // Plate setup comes first because the dye and target data are applied onto it, and its
            // selection dimensions feed the static plate size.
            if (loadComplete || loadStoragePart == StoragePart.PlateSetup)
            {
                // Recover path: the stored plate setup, dye and target data are skipped and
                // replaced by a default protocol with every well selected. Clearing the field here
                // limits this to one plate setup per Load call.
                if (m_isVerifyXmlSignErrorInBuild107)
                {
                    var plateRunScreenModel = new SinglePlateRunScreenSetModel();
                    IPlateProtocolModel protocol = plateRunScreenModel.PlateSetupScreenModel.PlateProtocol;
                    plateRunScreenModel.PlateSetupScreenModel.ShallowPlateSelection.SelectAll(true);
                    ShallowPlateSelectionModel shallowSelectedModel = plateRunScreenModel.PlateSetupScreenModel.ShallowPlateSelection;
                    plateSetup = new PlateSetupScreenModel((PlateProtocolModel)protocol, shallowSelectedModel);
                    m_isVerifyXmlSignErrorInBuild107 = false;
                }
                else
                {
                    // PlateSetup.xml
                    if (singleExperimentObjects.ContainsKey("PlateSetup.xml"))
                    {
                        plateSetup = (PlateSetupScreenModel)singleExperimentObjects["PlateSetup.xml"];
                        // Only a PlateSetup-only load returns the plate setup itself; a full load
                        // keeps it for the assembled model.
                        if (loadStoragePart == StoragePart.PlateSetup)
                        {
                            result = plateSetup;
                        }
                    }

                    // Dye.xml
                    if (singleExperimentObjects.ContainsKey(DYE))
                    {
                        // The "as" cast skips the dye data when the entry is not an XDocument.
                        var xDoc = singleExperimentObjects[DYE] as XDocument;

                        if (xDoc != null)
                        {
                            IEnumerable<XElement> elements = xDoc.Descendants("DefaultOpticalPathList");

                            if (elements.Count() != 0)
                            {
                                XElement firstElement = elements.First();
                                elements = firstElement.Descendants(DYE);
                                if (elements.Count() != 0)
                                {
                                    // Brushes are copied by position: the i-th Dye element under
                                    // the first DefaultOpticalPathList sets the brush of the i-th
                                    // entry in the protocol's DefaultOpticalPathList. Both must
                                    // list dyes in the same order, and plateSetup must already be
                                    // set. For example, three Dye elements update entries 0, 1 and
                                    // 2 and leave any further entries unchanged.
                                    for (int i = 0; i < elements.Count(); i++)
                                    {
                                        plateSetup.PlateProtocol.DefaultOpticalPathList[i].DyeBrushString = elements.ElementAt(i).Attribute("brush").Value;
                                    }
                                }
                            }
                        }
                    }

                    // targets.xml
                    if (singleExperimentObjects.ContainsKey("Targets.xml"))
                    {
                        // Each Target element becomes a TargetInfo built from its name and brush
                        // attributes. The query runs when the ObservableCollection copies it, and
                        // the new collection replaces the protocol's targets rather than merging
                        // with them. A Target without either attribute throws at that point.
                        var xDoc = singleExperimentObjects["Targets.xml"] as XDocument;
                        IEnumerable<TargetInfo> list = xDoc.Descendants("Target")
                                                           .Select(element => new TargetInfo
                                                           {
                                                               TargetName = element.Attribute("name").Value,
                                                               TargetBrushString = element.Attribute("brush").Value,
                                                           });

                        if (loadStoragePart == StoragePart.All || loadStoragePart == StoragePart.PlateSetup)
                        {
                            if (plateSetup != null)
                            {
                                plateSetup.PlateProtocol.AriaMxDyeConfiguration.Targets = new ObservableCollection<TargetInfo>(list);
                            }
                        }
                    }
                }

                // The plate setup must exist here, from PlateSetup.xml or from the recover path.
                // Its selection height and width go into the static Plate<object> dimensions,
                // which stay set until the analysis step, the final assembly or the caller clears
                // them.
                Plate<object>.LoadPlateHeight = plateSetup.ShallowPlateSelection.Height;
                Plate<object>.LoadPlateWidth = plateSetup.ShallowPlateSelection.Width;
            } // complete || plate setup

            if (loadComplete || loadStoragePart == StoragePart.ThermalProfile)
            {
                // ThermalProfile.xml
                if (singleExperimentObjects.ContainsKey("ThermalProfile.xml"))
                {
                    thermalProfile = (ThermalProfileSetupScreenModel)singleExperimentObjects["ThermalProfile.xml"];
                    if (loadStoragePart == StoragePart.ThermalProfile)
                    {
                        result = thermalProfile;
                    }
                }
            } // complete || thermalprofile

            if (loadComplete || loadStoragePart == StoragePart.ExperimentInfo)
            {
                // Experiemntinfo.xml
                if (singleExperimentObjects.ContainsKey("ExperimentInfo.xml"))
                {
                    experimentInfo = (ExperimentInfo)singleExperimentObjects["ExperimentInfo.xml"];
                    if (loadStoragePart == StoragePart.ExperimentInfo)
                    {
                        result = experimentInfo;
                    }
                }
            } // complete || runinfo

            if (loadComplete || loadStoragePart == StoragePart.Instrument)
            {
                // InstrumentData.xml
                if (singleExperimentObjects.ContainsKey("InstrumentData.xml") &&
                    (singleExperimentObjects["InstrumentData.xml"]) != null)
                {
                    // A missing or null entry leaves instrumentData null, and a full load replaces
                    // it with an empty PlateRunInstrumentData. SaveData is switched on for loaded
                    // data.
                    instrumentData = (PlateRunInstrumentData)singleExperimentObjects["InstrumentData.xml"];
                    instrumentData.SaveData = true;
                }

                // For an Instrument-only load, the result is null when no data was stored.
                if (loadStoragePart == StoragePart.Instrument)
                {
                    result = instrumentData;
                }
            } // complete || instrumentdata

            if (loadComplete || loadStoragePart == StoragePart.Analysis)
            {
                //Analysis.xml
                if (singleExperimentObjects.ContainsKey("Analysis.xml"))
                {
                    // The dimensions are set again around reading the analysis settings and
                    // cleared right after, but only when a plate setup was loaded in this call.
                    if (plateSetup != null)
                    {
                        Plate<object>.LoadPlateHeight = plateSetup.ShallowPlateSelection.Height;
                        Plate<object>.LoadPlateWidth = plateSetup.ShallowPlateSelection.Width;
                    }
                    analysisSettings = (AnalysisSettings)singleExperimentObjects["Analysis.xml"];
                    // Set even during a full load; the assembled model overwrites it below.
                    result = analysisSettings;

                    if (plateSetup != null)
                    {
                        Plate<object>.LoadPlateHeight = 0;
                        Plate<object>.LoadPlateWidth = 0;
                    }
                }
            } // complete || analysis

            if (loadComplete || loadStoragePart == StoragePart.ProtocolInfo)
            {
                //ProtocolInfo.xml
                if (singleExperimentObjects.ContainsKey("ProtocolInfo.xml"))
                {
                    protocolInformation = (ProtocolInfo)singleExperimentObjects["ProtocolInfo.xml"];

                    if (loadStoragePart == StoragePart.ProtocolInfo)
                    {
                        result = protocolInformation;
                    }
                }
            } // complete || protocolinfo

            if (loadComplete || loadStoragePart == StoragePart.Notes)
            {
                // Notes.xml
                if (singleExperimentObjects.ContainsKey("Notes.xml") &&
                    (singleExperimentObjects["Notes.xml"]) != null)
                {
                    var xDocFile = singleExperimentObjects["Notes.xml"] as XmlDocument;
                    // Only the first NoteText element is used, read back as the text that was
                    // written. The entry must be an XmlDocument with at least one NoteText element.
                    notes = xDocFile.GetElementsByTagName("NoteText")[0].InnerText;

                    if (loadStoragePart == StoragePart.Notes)
                    {
                        result = notes;
                    }
                }
            } // complete || notes

            // Always reports 95 at this point, whatever part is being loaded, so the separate part
            // loads for one plate report the same value repeatedly.
            progressBarChanges.ReportProgress(95);

            if (loadComplete || loadStoragePart == StoragePart.HRMCalibrationPlateData)
            {
                // HCPOffset.xml
                if (singleExperimentObjects.ContainsKey("HCPOffset.xml"))
                {
                    // HRM calibration data is read from the HCPOffset.xml entry.
                    hrmCalibrationData = (HRMCalibrationPlateData)singleExperimentObjects["HCPOffset.xml"];

                    if (loadStoragePart == StoragePart.HRMCalibrationPlateData)
                    {
                        result = hrmCalibrationData;
                    }
                }
            } // complete || hcp offset

            // Assembly for a full load; each missing part is replaced by a default instance.
            if (loadComplete)
            {
                bool resetPlateSetupDimensions = false;
                // Without analysis settings, the plate setup's dimensions stay in place while the
                // model and its default AnalysisSettings are built, then they are cleared. With
                // analysis settings, the analysis step has already cleared them.
                if (plateSetup != null && analysisSettings == null)
                {
                    resetPlateSetupDimensions = true;
                    Plate<object>.LoadPlateHeight = plateSetup.ShallowPlateSelection.Height;
                    Plate<object>.LoadPlateWidth = plateSetup.ShallowPlateSelection.Width;
                }

                if (experimentInfo == null)
                {
                    experimentInfo = new ExperimentInfo();
                }

                var plateRunScreenModel = new SinglePlateRunScreenSetModel(plateSetup ?? new PlateSetupScreenModel(),
                                                                           thermalProfile ?? new ThermalProfileSetupScreenModel(),
                                                                           instrumentData ?? new PlateRunInstrumentData(),
                                                                           analysisSettings ?? new AnalysisSettings(),
                                                                           experimentInfo ?? new ExperimentInfo());

                if (resetPlateSetupDimensions)
                {
                    Plate<object>.LoadPlateHeight = 0;
                    Plate<object>.LoadPlateWidth = 0;
                }

                // The name comes from the caller: the trimmed file name for packages, or the
                // experiment name (or empty) for database loads.
                plateRunScreenModel.Name = singlePlateSetupName;

                // Same copy as SetSingleExperimentProtocolInfo: a separate original protocol info
                // holds the three fields.
                if (protocolInformation != null)
                {
                    plateRunScreenModel.CurrentProtocolInfo = protocolInformation;

                    plateRunScreenModel.OriginalProtocolInfo = new ProtocolInfo()
                    {
                        CurrentProtocolType = protocolInformation.CurrentProtocolType,
                        IsAlleleDiscriminationFluorescenceProbe = protocolInformation.IsAlleleDiscriminationFluorescenceProbe,
                        SpecificWellType = protocolInformation.SpecificWellType
                    };
                }

                // Notes and HRM calibration data override the model's values only when they are
                // present.
                if (notes != null)
                {
                    plateRunScreenModel.Note = notes;
                }

                if (hrmCalibrationData != null)
                {
                    plateRunScreenModel.AnalysisScreenModel.HRMCalibrationData = hrmCalibrationData;
                }

                result = plateRunScreenModel;
            }

            // The caller's dictionary is emptied here, on part loads too, so every call in this
            // class fetches a fresh one.
            if (singleExperimentObjects != null)
            {
                singleExperimentObjects.Clear();
            }
            return result;
        } // Load single
        // End Utilities Region

        #endregion

        public void Save(object objectModel, string packageFileFullPath, StorageOption storageOption, int selectedPlateIndex, bool keepTrackedInMostRecentlyUsed)
        {
            // Forwards with m_latestFileVersion as the version to write and the experiment
            // service's MEA flag.
            m_fileStorageManager.Save(objectModel, packageFileFullPath, storageOption, selectedPlateIndex, m_latestFileVersion,
                                      m_experimentService.IsSelectedExperimentSupportMEA, keepTrackedInMostRecentlyUsed);
        }

        /// <summary>
        /// These static path helpers forward to FileStorageManager and need no instance.
        /// </summary>
        public static string RemoveTempFolder(string packageFileFullPath)
        {
            return FileStorageManager.RemoveTempFolder(packageFileFullPath);
        }

        /// <summary>
        /// Removes the file manager's temporary files; the file-package Load already does this in
        /// its finally block.
        /// </summary>
        public void CleanUp()
        {
            m_fileStorageManager.CleanUp();
        }

        public static string GetTempFolderPath(string packageFileFullPath)
        {
            return FileStorageManager.GetTempFolderPath(packageFileFullPath);
        }

        public Object LoadInstrumentData(string instrumentDataFilePath)
        {
            // The conversion flag comes from the most recent version check by a Load or
            // LoadTemplate call, so the conversion choice follows the file or record last loaded.
            return m_fileStorageManager.LoadInstrumentData(instrumentDataFilePath, m_isNewInstrumentDataConvertionNeeded);
        }

        public ProtocolType LoadProtocol(string filePath)
        {
            return m_fileStorageManager.LoadProtocol(filePath);
        }

        /// <summary>
        /// Resolves the download folder from stored configuration. It falls back to
        /// DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION when no configuration exists, the stored path is
        /// empty, or the path equals one fixed folder under the user's local application data. The
        /// chosen folder is created if needed; if checking or creating it fails, the default
        /// location is returned without being created.
        /// </summary>
        public string GetExperimentDownloadFilePath()
        {
            string downloadFilePath = string.Empty;
            // A fresh IUserConfigStorage is resolved from the service locator into a local
            // variable that hides the field of the same name.
            IUserConfigStorage m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();
            ExperimentFileDownloadDataConfiguration downloadFilePathConfig;
            downloadFilePathConfig = m_userConfigManager.LoadConfig<ExperimentFileDownloadDataConfiguration>();
            if (downloadFilePathConfig == null)
            {
                downloadFilePath = ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION;
            }
            else
            {
                downloadFilePath = downloadFilePathConfig.ExperimentFileDownloadFilePath;
                if (string.IsNullOrEmpty(downloadFilePath))
                {
                    downloadFilePath = ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION;
                }
                else if (downloadFilePath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\AppData\\Local\\Agilent\\Agilent AriaMx"))
                {
                    // The comparison is exact and case-sensitive, so the same folder written with
                    // different letter case or a trailing separator is kept as stored.
                    downloadFilePath = ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION;
                }
            }

            // Directory.CreateDirectory also creates missing parent folders. Any exception, such
            // as an invalid path or denied access, is caught and replaced by the fallback.
            try
            {
                if (!Directory.Exists(downloadFilePath))
                {
                    Directory.CreateDirectory(downloadFilePath);
                }
            }
            catch
            {
                downloadFilePath = ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION;
            }

            return downloadFilePath;
        }

        /// <summary>
        /// Stores the folder as given, without checking or creating it;
        /// GetExperimentDownloadFilePath applies the fallbacks when the value is read back. Other
        /// settings in an existing configuration survive because the loaded object is modified and
        /// saved.
        /// </summary>
        public void SaveDefaultExperimentDownloadFilePath(string downloadFilePath)
        {
            IUserConfigStorage m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();
            ExperimentFileDownloadDataConfiguration downloadFilePathConfig;

            downloadFilePathConfig = m_userConfigManager.LoadConfig<ExperimentFileDownloadDataConfiguration>();
            if (downloadFilePathConfig == null)
            {
                downloadFilePathConfig = new ExperimentFileDownloadDataConfiguration();
            }

            downloadFilePathConfig.ExperimentFileDownloadFilePath = downloadFilePath;
            m_userConfigManager.SaveConfig<ExperimentFileDownloadDataConfiguration>(downloadFilePathConfig);
        }

        #region Common Methods

        /// <summary>
        /// FileMode.Open requires the file to exist. The stream is disposed even when
        /// deserialization throws, and the caller must cast the result to objectType.
        /// </summary>
        public Object DeserializeFile(String fileName, Type objectType)
        {
            Object o;
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                var serializer = new XmlSerializer(objectType);
                o = serializer.Deserialize(fs);
            }
            return o;
        }

        public String GetSuggestedNewFileName(String[] directoriesFilenames, IEnumerable<String> startwithFileNames, String filename, String newFilename)
        {
            return m_fileStorageManager.SuggestedNewFileName(directoriesFilenames, startwithFileNames, filename, newFilename);
        }

        /// <summary>
        /// Non-throwing counterpart to the version check in Load. Returns false for an empty name,
        /// a missing version object or an application version different from the running one, and
        /// true only on an exact match.
        /// </summary>
        public bool CheckVersionObject(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            FileVersion fileVersion = LoadVersionObject(filename);

            if (fileVersion == null)
            {
                return false;
            }

            string applicationVersion = ApplicationConfigurations.GetVersion();

            if (!fileVersion.ApplicationVersion.Equals(applicationVersion))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Database related functionality (Common Functionality)

        /// <summary>
        /// Database members from here on forward to m_databaseStorageManager, which exists only in
        /// compliance mode.
        /// </summary>
        public bool EstablishPrimaryDatabaseConnection(string serverName, string userName, string password, string dataBaseName)
        {
            return m_databaseStorageManager.EstablishPrimaryDatabaseConnection(serverName, userName, password, dataBaseName);
        }

        public bool EstablishArchiveDatabaseConnection(string serverName, string userName, string password, string dataBaseName)
        {
            return m_databaseStorageManager.EstablishArchiveDatabaseConnection(serverName, userName, password, dataBaseName);
        }

        public Object GetUser(string userId)
        {
            return m_databaseStorageManager.GetUser(userId);
        }

        public bool ValidatePassword(Object userInfo, string password)
        {
            return m_databaseStorageManager.ValidatePassword(userInfo, password);
        }

        /// <summary>
        /// Loads one experiment from the database. After the database manager fills experimentInfo
        /// and objectModel, objectModel is replaced by a MultiPlateRunScreenSetModel holding one
        /// fully loaded plate. Returns false when the database load reports failure or the
        /// assembled plate is null. Exceptions are logged and rethrown, and the database manager is
        /// reset on every exit.
        /// </summary>
        public bool Load(string experimentId, ref object experimentInfo, ref object objectModel, object currentUserDetails, bool showProgressBar, bool supressErrorEvent)
        {
            try
            {
                var progressBarChanges = new ProgressBarChanges(EventAggregator, showProgressBar);
                if (m_databaseStorageManager.Load(experimentId, ref experimentInfo, ref objectModel,
                                                  currentUserDetails, progressBarChanges, supressErrorEvent))
                {
                    MultiPlateRunScreenSetModel multiplateModel = null;
                    // Cleared so that only this record's version decides the conversion flag.
                    m_isNewInstrumentDataConvertionNeeded = false;

                    FileVersion fileVersion = m_databaseStorageManager.GetFileVersion();

                    //Validate Version Information in Base 4 
                    CheckVersionInfo(fileVersion);

                    multiplateModel = m_databaseStorageManager.GetMultiPlateModel();

                    SinglePlateRunScreenSetModel singlePlatemodel = null;
                    string singlePlateName = string.Empty;
                    // The plate name and the recent-experiment entry need a
                    // ComplianceExperimentInfo; any other type leaves the name empty and skips
                    // recording.
                    var savedExperimentInfo = experimentInfo as ComplianceExperimentInfo;
                    if (savedExperimentInfo!=null)
                    {
                        singlePlateName = savedExperimentInfo.ExperimentName;
                    }

                    // This full load also takes the recover path if an earlier file Load left the
                    // recover flag set without loading a plate setup.
                    singlePlatemodel = (SinglePlateRunScreenSetModel)Load(m_databaseStorageManager.GetAllObjectsAssociatedWithSingleRun(StoragePart.All,
                                                                           m_isNewInstrumentDataConvertionNeeded, progressBarChanges),
                                                                           singlePlateName, StoragePart.All, progressBarChanges);

                    if (singlePlatemodel == null)
                    {
                        return false;
                    }

                    if (singlePlatemodel.CurrentProtocolType == ProtocolType.HRM)
                    {
                        singlePlatemodel.AnalysisScreenModel.AnalysisCriteria.UseSmoothing = false;
                    }
                    // End Load Every Single Run

                    Plate<object>.LoadPlateHeight = 0;
                    // Dimensions are cleared after the full load, matching the per-plate reset in
                    // the file Load.
                    Plate<object>.LoadPlateWidth = 0;
                    if (singlePlatemodel != null)
                    {
                        multiplateModel.Add(singlePlatemodel);
                    }

                    // Recorded as a recent experiment for the current user, with the loaded
                    // plate's current protocol info.
                    if (multiplateModel != null && multiplateModel.PlateCount > 0 && savedExperimentInfo != null)
                    {
                        m_databaseStorageManager.SaveRecentExperiment(experimentId, savedExperimentInfo.ExperimentDataId, singlePlatemodel.CurrentProtocolInfo, currentUserDetails, supressErrorEvent);
                    }

                    // The model filled by the database manager is overwritten with the assembled
                    // multi-plate model.
                    objectModel = multiplateModel;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                throw ex;
            }
            finally
            {
                // Reset runs on success, on a false return and on exceptions.
                m_databaseStorageManager.Reset();
            }
            return false;
        }

        public bool Save(object objectModel, object experimentInformation, object userInformation, bool supressErrorEvent)
        {
            return m_databaseStorageManager.Save(objectModel, experimentInformation, userInformation, supressErrorEvent);
        }

        public bool IsExperimentPresent(string experimentId, bool supressErrorEvent)
        {
            return m_databaseStorageManager.IsExperimentPresent(experimentId, supressErrorEvent);
        }

        public Object GetAllExperimentInformationFromDatabase()
        {
            return m_databaseStorageManager.GetAllExperimentInformationFromDatabase();
        }

        public bool ClosePrimaryDatabaseConnection()
        {
            return m_databaseStorageManager.ClosePrimaryDatabaseConnection();
        }

        public bool CloseArchiveDatabaseConnection()
        {
            return m_databaseStorageManager.CloseArchiveDatabaseConnection();
        }

        public bool UpdatePassword(string userName, string newPassword)
        {
            return m_databaseStorageManager.UpdatePassword(userName, newPassword);
        }

        public Object GetSystemLogs()
        {
            return m_databaseStorageManager.GetSystemLogs();
        }

        public bool WriteSystemLog(Object userDetails, String description)
        {
            return m_databaseStorageManager.WriteSystemLog(userDetails, description);
        }
        
        public object GetExperimentAuditLogs(string experimentId)
        {
            return m_databaseStorageManager.GetExperimentAuditLogs(experimentId);
        }

        public object GetAllUsers()
        {
            return m_databaseStorageManager.GetAllUsers();
        }

        public bool AddNewUser(object newUser)
        {
            return m_databaseStorageManager.AddNewUser(newUser);
        }

        public void EnableDisableUser(string userName, bool isEnable)
        {
            m_databaseStorageManager.EnableDisableUser(userName, isEnable);
        }

        /// <summary>
        /// Encryption and decryption are performed by the database manager, so they are available
        /// only in compliance mode.
        /// </summary>
        public String EncryptToBase64String(String inputString)
        {
            return m_databaseStorageManager.EncryptToBase64String(inputString);
        }

        public String DecryptFromBase64String(String inputString)
        {
            return m_databaseStorageManager.DecryptFromBase64String(inputString);
        }

        public Object GetAllTemplateInformationFromDatabase()
        {
            return m_databaseStorageManager.GetAllTemplateInformationFromDatabase();
        }

        public object GetHcpTypeExperimentsFromDatabase()
        {
            return m_databaseStorageManager.GetHcpExperiments();
        }

        public object LoadInstrumentDataBasedOnExperimentId(string experimentId, string experimentDataId)
        {
            return m_databaseStorageManager.LoadInstrumentDataBasedOnExperimentId(experimentId, experimentDataId);
        }

        /// <summary>
        /// Loads a database template the way the file Load handles StorageOption.Template: plate
        /// setup and thermal profile are fetched as separate parts, allele dyes and protocol info
        /// are applied, and the result replaces multiPlateModel. Progress is always shown.
        /// Exceptions are rethrown without logging, and the database manager is reset on every
        /// exit.
        /// </summary>
        public void LoadTemplate(string templateId, ref object experimentInfo, ref object multiPlateModel)
        {
            try
            {
                m_databaseStorageManager.LoadTemplate(templateId, ref experimentInfo, ref multiPlateModel);
                // Created after the database load, so only the part fetches below report progress
                // through it.
                var progressBarChanges = new ProgressBarChanges(EventAggregator, true);

                FileVersion fileVersion = m_databaseStorageManager.GetFileVersion();

                //Validate Version Information in Base 4 
                CheckVersionInfo(fileVersion);

                MultiPlateRunScreenSetModel multiplateModel = m_databaseStorageManager.GetMultiPlateModel();

                SinglePlateRunScreenSetModel singlePlatemodel = null;
                PlateSetupScreenModel singlePlatSetupModel = null;
                ThermalProfileSetupScreenModel singlePlateThermalProfileModel = null;
                ProtocolInfo protocolInfo = null;

                string singlePlateName = string.Empty;
                var savedExperimentInfo = experimentInfo as ComplianceExperimentInfo;
                if (savedExperimentInfo != null)
                {
                    singlePlateName = savedExperimentInfo.ExperimentName;
                }

                // Each part is fetched into its own dictionary, since the private Load empties the
                // one it is given.
                singlePlatSetupModel = (PlateSetupScreenModel)Load(m_databaseStorageManager.GetAllObjectsAssociatedWithSingleRun(StoragePart.PlateSetup,
                                                                        m_isNewInstrumentDataConvertionNeeded, progressBarChanges),
                                                                        singlePlateName, StoragePart.PlateSetup, progressBarChanges);

                singlePlateThermalProfileModel = (ThermalProfileSetupScreenModel)Load(m_databaseStorageManager.GetAllObjectsAssociatedWithSingleRun(StoragePart.ThermalProfile,
                                                                                    m_isNewInstrumentDataConvertionNeeded, progressBarChanges),
                                                                                    singlePlateName, StoragePart.ThermalProfile, progressBarChanges);

                singlePlatemodel = new SinglePlateRunScreenSetModel(singlePlatSetupModel ?? new PlateSetupScreenModel(),
                                                                     singlePlateThermalProfileModel ?? new ThermalProfileSetupScreenModel());

                // if protocol is not Alleledisrcimination, still set it to Asay/Dye from Target
                singlePlatemodel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = singlePlatemodel.PlateSetupScreenModel.PlateProtocol.AlleleA;
                singlePlatemodel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = singlePlatemodel.PlateSetupScreenModel.PlateProtocol.AlleleB;

                protocolInfo = (ProtocolInfo)Load(m_databaseStorageManager.GetAllObjectsAssociatedWithSingleRun(StoragePart.ProtocolInfo,
                                                                 m_isNewInstrumentDataConvertionNeeded, progressBarChanges),
                                                   singlePlateName, StoragePart.ProtocolInfo, progressBarChanges);

                SetSingleExperimentProtocolInfo(protocolInfo, singlePlatemodel);

                if (singlePlatemodel.CurrentProtocolType == ProtocolType.HRM)
                {
                    singlePlatemodel.AnalysisScreenModel.AnalysisCriteria.UseSmoothing = false;
                }
                // End Load Every Single Run

                if (singlePlatemodel != null)
                {
                    // The template's plate is added to the model built by the database manager,
                    // which then replaces the caller's reference.
                    multiplateModel.Add(singlePlatemodel);
                }

                multiPlateModel = multiplateModel;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                m_databaseStorageManager.Reset();
            }
        }

        public bool SaveTemplate(object multiPlateModel, object experimentInfo, object UserDetails)
        {
            return m_databaseStorageManager.SaveTemplate(multiPlateModel, experimentInfo, UserDetails);
        }

        public bool IsTemplatePresent(string templateId)
        {
            return m_databaseStorageManager.IsTemplatePresent(templateId);
        }

        public bool IsSameNameTemplatePresent(string templateName)
        {
            return m_databaseStorageManager.IsSameNameTemplate(templateName);
        }

        //Recent Experiment Starts
        public Object LoadRecentExperiments(object currentUserDetails)
        {
            return m_databaseStorageManager.LoadRecentExperiments(currentUserDetails);
        }
        //Recent Experiment Ends

        //Database Settings Page : To Get availbale database on database server.
        public bool GetSQLServerDatabases(object databasetype, String serverName, String userName, String password, out List<string> databaseList)
        {
            return m_databaseStorageManager.GetSQLServerDatabases(databasetype, serverName, userName, password, out databaseList);
        }

        /// <summary>
        /// Clears only the recent-files entries for the given option, and does nothing when no MRU
        /// manager was imported.
        /// </summary>
        public void ResetUserSetting(StorageUserConfigOption userConfigOption)
        {
            if (MruFilesManager != null)
            {
                MruFilesManager.RemoveItemsList(userConfigOption);
            }
        }

        //Update Experiment Status
        public void UpdateExperimentStatus(string experimentId, object experimentStatus, object userDetails)
        {
            m_databaseStorageManager.UpdateExperimentStatus(experimentId, experimentStatus, userDetails);
        }
        // Update Experiment Status


        // Archive

        public bool CreateArchiveDatabase(string serverName, string userName, string password, string databaseName, ref int spRetVal, out string databasePath)
        {
            // spRetVal is passed by reference and databasePath as out, so both values come back
            // from the database manager.
            return m_databaseStorageManager.CreateArchiveDatabase(serverName, userName, password, databaseName, ref spRetVal, out databasePath);
        }


        public Object GetAllExperimentMasterInformationFromDatabase()
        {
            return m_databaseStorageManager.GetAllExperimentMasterInformationFromDatabase();
        }

        public object ArchiveExperiments(object experimentList, string server, string sqlUsername, string password, string database, object userDetails)
        {
            return m_databaseStorageManager.ArchiveExperiments(experimentList, server, sqlUsername, password, database, userDetails);
        }

        public object RestoreExperiments(object experimentList, string server, string sqlUsername, string password, string database, object userDetails)
        {
            return m_databaseStorageManager.RestoreExperiments(experimentList, server, sqlUsername, password, database, userDetails);
        }

        public object GetArchivedExperimentList(string server, string sqlUsername, string password, string database)
        {
            return m_databaseStorageManager.GetArchivedExperimentList(server, sqlUsername, password, database);
        }

        //Clear Locked Experiments
        public void ClearLockedExperiments()
        {
            m_databaseStorageManager.ClearLockedExperiments();
        }
        // End Archive

        //Most Recently Used HCP File Load : public
        public void GetMRUHCPFileList(HCPFileInfo file)
        {
            // Records file in the HCP recent-files list: an entry with the same Path gets its
            // LastOpenedDateTime set to now, otherwise file is appended. The whole holder is then
            // saved to user configuration. Nothing happens in compliance mode.
            bool isUpdated = false; 

            if (!ApplicationConfigurations.InComplianceMode)
            {
                MostRecentUsedHCPFile readMRUHCPFile = m_userConfigManager.LoadConfig<MostRecentUsedHCPFile>();

                if (m_mruHCPfile != null)
                {
                    if (m_mruHCPfile.MostRecentUsedHCPFileList != null)
                    {
                        // Paths are compared with ordinal, case-sensitive string equality, so the
                        // same file written with different letter case becomes a second entry.
                        if (m_mruHCPfile.MostRecentUsedHCPFileList.Any(x => x.Path == file.Path))
                        {
                            //update the last opened date time.
                            m_mruHCPfile.MostRecentUsedHCPFileList.First(x => x.Path == file.Path).LastOpenedDateTime = DateTime.Now;
                        }
                        else
                        {
                            //add to the list.
                            m_mruHCPfile.MostRecentUsedHCPFileList.Add(file);
                        }
                    }
                    else
                    {
                        // A stored holder without a list gets a new list containing only file.
                        m_mruHCPfile.MostRecentUsedHCPFileList = new List<HCPFileInfo> { file };
                    }
                }
                else
                {
                    // Recreates the holder when it is null, starting its list with file.
                    m_mruHCPfile = new MostRecentUsedHCPFile();
                    m_mruHCPfile.MostRecentUsedHCPFileList = new List<HCPFileInfo> { file };
                }

                isUpdated = true;
            }

            // isUpdated is set on every non-compliance call, so each such call writes the
            // configuration.
            if (isUpdated && !ApplicationConfigurations.InComplianceMode)
                m_userConfigManager.SaveConfig<MostRecentUsedHCPFile>(m_mruHCPfile);
        }

        public Object GetAllPrimaryDatabaseTransactionLogs()
        {
            return m_databaseStorageManager.GetAllPrimaryDatabaseTransactionLogs();
        }

        public Object GetAllArchiveDatabaseTransactionLogs(String server, String dbUsername, String dbpassword, String database)
        {
            return m_databaseStorageManager.GetAllArchiveDatabaseTransactionLogs(server, dbUsername, dbpassword, database);
        }

        #endregion
    }
}
