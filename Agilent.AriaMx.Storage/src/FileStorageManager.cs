/*
 * Manages the temporary folders where experiment, template and project packages are unpacked and
 * repacked, and moves model objects between those folders and XML files. A static alias map gives
 * each package base name a numbered subfolder under a per-process temp root, and RemoveTempFolder
 * empties that subfolder before every unpack or save. UnpackageFile, or the export Save, sets the
 * instance temp path, and the version, schema, multi-plate and file-list loaders read that path,
 * so one of those two must run first. The multi-plate Save writes each plate's parts through the
 * private Save and SaveModelObject into a per-plate folder and packs it to an .SPM file. It then
 * writes Version.xml and MultiPlate.xml, packs the whole folder into the target and deletes it.
 * GeneralSetting reads and writes the schema number and extension as attributes of a single
 * element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.InstrumentDataConversion;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Storage
{
   /// <summary>
   /// Its only per-instance state is the temp folder path and the imported Package; the alias map
   /// and process id are static, so every instance in the process shares the same temp folders.
   /// </summary>
   internal class FileStorageManager
   {
      /// <summary>
      /// Fallback application name assigned to a loaded FileVersion whose ApplicationVersion is
      /// missing.
      /// </summary>
      private const string ARIAMX_NAME = "AriaMx";
      /// <summary>
      /// Maps a package base name, without directory or extension, to its numbered temp subfolder.
      /// Two packages with the same base name in different directories therefore share one folder.
      /// Entries are only removed by CleanUp, which clears the whole map.
      /// </summary>
      private static Dictionary<string, int> m_folderAlias = new Dictionary<string, int>();
      /// <summary>
      /// Folder read by the loaders that take no path argument. It is null until UnpackageFile or
      /// the export Save sets it, and again after ClearTempPath or CleanUp, so those loaders need
      /// one of the setters to run first.
      /// </summary>
      private string m_tempFolderPath;
      /// <summary>
      /// The process id is part of the temp root, so two running instances of the application never
      /// unpack into the same folders.
      /// </summary>
      private static string r_processId = Process.GetCurrentProcess().Id.ToString();

      /// <summary>
      /// Gets or sets mru files manager
      /// </summary>
      internal IMruFilesStorage MruFilesManager { get; set; }

      /// <summary>
      /// Gets or sets package
      /// </summary>
      [Import]
      public IPackage Package { get; set; }

      #region Public Virtual Methods

      /// <summary>
      /// Loads the experment from the given package path
      /// </summary>
      /// <param name="packageFileFullPath">package full file name.</param>
      /// <returns>temp folder path</returns>
      internal string LoadImportPlateSetup(string packageFileFullPath, StorageOption storageOption)
      {
         //// We have to clear the temp folder since let us say you open a file that has Dye information in it
         //// now letus say next time you open a file which does not have Dye.xml file in then the dye information from
         //// last attempt will be loaded. To avoid this situation we are removing the old temp folder and then creating
         //// a new one.

         string path = FileStorageManager.RemoveTempFolder(packageFileFullPath);

         // The folder was just deleted recursively, so the unpack always starts from an empty
         // directory.
         Directory.CreateDirectory(path);

         ////we will always unpack it into temp folder
         Package.Unpack(packageFileFullPath, path);

         // The returned folder is the alias folder for the package's base name, as computed by
         // GetTempFolderPath.
         return path;
      }

      #endregion Public Virtual Methods

      #region Public Methods

      /// <summary>
      /// Set the Temp path (used by the unit tests).
      /// </summary>
      /// <param name="tempPath">temppath.</param>
      internal void SetTempFolderPath(string tempPath)
      {
         // Replaces the folder that the loaders read; no directory is created or checked here.
         m_tempFolderPath = tempPath;
      }

      /// <summary>
      /// Clear the Temp path (used by the unit tests).
      /// </summary>
      internal void ClearTempPath()
      {
         // After this the loaders that rely on the temp path cannot be used until UnpackageFile or
         // the export Save sets it again.
         m_tempFolderPath = null;
      }

      /// <summary>
      /// Removes the old temp folder and then returns new temp folder
      /// </summary>
      /// <param name="packageFileFullPath">packagefilename with path</param>
      /// <returns>Return old GetTempFolderPath</returns>`
      internal static string GetTempFolderPath(string packageFileFullPath)
      {
         // A null or empty path yields an empty string, and nothing is added to the alias map.
         if (string.IsNullOrEmpty(packageFileFullPath))
         {
            return string.Empty;
         }

         // Root is <system temp>\<application title>\<process id>, shared by every package opened
         // in this process.
         string FilePath = Path.Combine(Path.GetTempPath(), LocalizationManager.Title, r_processId);
         // Key is the bare file name: C:\data\Run1.ext and D:\other\Run1.ext both give "Run1" and
         // so map to the same folder.
         string key = Path.GetFileNameWithoutExtension(packageFileFullPath);
         string folderName = string.Empty;
         // A new key gets one more than the largest alias in use, so aliases {1, 2, 5} give 6 and
         // an empty map gives 1. Numbers are not reused while the map lives, even when a folder
         // has been deleted.
         if (!m_folderAlias.ContainsKey(key))
         {
            int[] intArr = new int[m_folderAlias.Values.Count];
            m_folderAlias.Values.CopyTo(intArr, 0);
            int max = 0;

            for (int i = 0; i < intArr.Length; i++)
            {
               if (intArr[i] > max)
               {
                  max = intArr[i];
               }
            }

            // The loop leaves max at 0 for an empty map, so the first alias handed out is 1.
            max++;

            folderName = max.ToString();
            m_folderAlias.Add(key, max);
         }
         else
         {
            // A key seen before reuses its number, which is what lets RemoveTempFolder find and
            // delete the folder from the previous load of the same name.
            folderName = m_folderAlias[key].ToString();
         }

         // Result looks like <temp>\<title>\<pid>\3. The folder itself is not created here.
         return Path.Combine(FilePath, folderName);
      }

      /// <summary>
      /// Gets the SPM file from the given package path.
      /// </summary>
      /// <param name="packageFileFullPath">packageFileFullPath of the package.</param>
      /// <returns>template file name.</returns>
      internal string GetExtractedTemplateFileFolder(string packageFileFullPath)
      {
         try
         {
            // Clears any earlier unpack of this package name so only the freshly unpacked files
            // are scanned.
            string directory = FileStorageManager.RemoveTempFolder(packageFileFullPath);
            Directory.CreateDirectory(directory);

            Package.Unpack(packageFileFullPath, directory);
            List<string> templatefiles = new List<string>();

            // Only files at the top level of the unpacked folder are considered; .SPM files in
            // subfolders are not counted.
            foreach (string file in Directory.GetFiles(directory))
            {
               // The extension match ignores case, so ".spm" and ".SPM" both count.
               if (string.Compare(Path.GetExtension(file), ".SPM", true) == 0)
               {
                  templatefiles.Add(file);
               }
            }

            // Exactly one template file is required. Zero or several throw; the catch below logs
            // the exception and the method returns an empty string.
            if (templatefiles.Count != 1)
            {
               throw new FileLoadException(LocalizationManager.GetLocalizedString("InvalidTemplateFileError"));
            }
            else
            {
               // The expected folder sits beside the .SPM file and takes its name without the
               // extension, for example ...\3\00Run1.SPM gives ...\3\00Run1. The single-element
               // Path.Combine returns that path unchanged.
               string experimentDirectoryPath = Path.Combine(new string[] { Path.Combine(Path.GetDirectoryName(templatefiles[0]), Path.GetFileNameWithoutExtension(templatefiles[0])) });

               // When that folder does not exist the method falls through and returns an empty
               // string, just as it does on error.
               if (Directory.Exists(experimentDirectoryPath))
               {
                  return experimentDirectoryPath;
               }
            }
         }
         catch (Exception ex)
         {
             // Every failure, including unpack errors and the template-count check, is logged and
             // swallowed rather than passed to the caller.
             Logger.Log(ex);
         }

         return string.Empty;
      }

      /// <summary>
      /// Validates the contents of the package file.
      /// </summary>
      /// <param name="packageFileFullPath">packageFileFullPath.</param>
      internal void Validate(string packageFileFullPath)
      {
         // The checks run from cheapest to most expensive, and each failure throws its own
         // exception type with a localized message.
         if (string.IsNullOrEmpty(packageFileFullPath))
         {
            throw new ArgumentNullException(null, LocalizationManager.GetLocalizedString("LoadEmptyFilenameError"));
         }

         if (!File.Exists(packageFileFullPath))
         {
            throw new FileNotFoundException(string.Format(LocalizationManager.GetLocalizedString("FileNotFoundError"), packageFileFullPath));
         }

         // The extension is lowercased before an exact comparison, so the configured extensions
         // only match if they are themselves lowercase and include the dot.
         string fileExtension = Path.GetExtension(packageFileFullPath).ToLower();
         if (!(fileExtension == LocalizationManager.ExperimentExt || fileExtension == LocalizationManager.ProjectExt || fileExtension == LocalizationManager.TemplateExt))
         {
            throw new FileFormatException(string.Format(LocalizationManager.GetLocalizedString("InvalidFile"), Path.GetFileName(packageFileFullPath)));
         }

         FileInfo info = new FileInfo(packageFileFullPath);
         // A zero-length file is rejected before the package layer is asked to inspect its
         // contents.
         if (info.Length == 0)
         {
            throw new FileFormatException(LocalizationManager.GetLocalizedString("FileSizeZeroError"));
         }

         // Deeper validation of the file contents is left to the package implementation.
         Package.ValidateFileFormat(packageFileFullPath);
      }

      /// <summary>
      /// Removes the temp folder with the given full file path name.
      /// </summary>
      /// <param name="packageFileFullPath">packageFilename</param>
      /// <returns>old temp folderpath</returns>
      internal static string RemoveTempFolder(string packageFileFullPath)
      {
         // For a null or empty path this gets an empty string, Directory.Exists returns false, and
         // nothing is deleted.
         string path = FileStorageManager.GetTempFolderPath(packageFileFullPath);

         if (Directory.Exists(path))
         {
            Directory.Delete(path, true);
         }

         // The folder is returned deleted but not recreated, so every caller creates it before
         // use.
         return path;
      }

      /// <summary>
      /// Cleans up the temporary directory.
      /// </summary>
      internal void CleanUp()
      {
         try
         {
            // Rebuilds the same per-process root that GetTempFolderPath uses.
            string path = Path.Combine(Path.GetTempPath(), LocalizationManager.Title, r_processId);
            string otherFolderPath;
            // Deletes each aliased subfolder first and then the root itself.
            foreach (var item in m_folderAlias)
            {
               otherFolderPath = Path.Combine(path, item.Value.ToString());
               if (Directory.Exists(otherFolderPath))
               {
                  Directory.Delete(otherFolderPath, true);
               }
            }

            // With the map cleared, the next GetTempFolderPath call starts numbering again at 1.
            m_folderAlias.Clear();
            m_tempFolderPath = null;
            // Deleting the root also removes anything under it that has no entry in the alias map.
            if (Directory.Exists(path))
            {
               Directory.Delete(path, true);
            }
         }
         catch (Exception ex)
         {
             // A failure such as a locked file is only logged. If it happens before the map is
             // cleared, the aliases and temp path keep their old values.
             Logger.Log(ex);
         }
      }

      /// <summary>
      /// Loads the PlateRunInstrumentData object from file.
      /// </summary>
      /// <param name="instrumentDataFilePath">InstrumentData File Path</param>
      /// <param name="instrumentDataConversionNeeded">Conversion Needed</param>
      /// <returns>PlateRunInstrumentData object</returns>
      internal object LoadInstrumentData(string instrumentDataFilePath, bool instrumentDataConversionNeeded)
      {
         object instrumentDataObject = null;
         PlateRunInstrumentData instrumentData = null;
         bool convert = false;
         // When the LoadSaveInstrumentDataWithoutConvert setting parses as true, the conversion
         // path is turned off and the file is read with DataContractSerializer. A missing or
         // unparsable setting leaves convert false and the caller's flag unchanged.
         bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("LoadSaveInstrumentDataWithoutConvert"), out convert);
         if (convert)
         {
            instrumentDataConversionNeeded = !convert;
         }

         // A missing file returns null, the initial value of instrumentDataObject.
         if (File.Exists(instrumentDataFilePath))
         {
            FileInfo info = new FileInfo(instrumentDataFilePath);
            // An empty file also returns null rather than being parsed.
            if (info.Length == 0)
            {
               return null;
            }

            if (instrumentDataConversionNeeded)
            {
               // The conversion reader is used whenever conversion is still requested after the
               // setting check.
               return InstrumentData.ReadPlateRunIntrumentData(instrumentDataFilePath);
            }

            try
            {
               // A direct DataContract read is tried first. Only a SerializationException falls
               // back to the conversion reader; any other exception propagates to the caller.
               using (FileStream fs = new FileStream(instrumentDataFilePath, FileMode.Open))
               {
                  using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
                  {
                     DataContractSerializer serializer = new DataContractSerializer(typeof(PlateRunInstrumentData));
                     // The true argument makes the serializer verify that the root element name
                     // matches the PlateRunInstrumentData contract.
                     instrumentData = (PlateRunInstrumentData)serializer.ReadObject(reader, true);
                  }
               }
            }
            catch (SerializationException)
            {
               return InstrumentData.ReadPlateRunIntrumentData(instrumentDataFilePath);
            }

            instrumentDataObject = instrumentData;
         }

         return instrumentDataObject;
      }

      /// <summary>
      /// Unpackages the file.
      /// </summary>
      /// <param name="packageFileFullPath">PackageFileFullPath</param>
      /// <returns>true or false based on success or not</returns>
      internal bool UnpackageFile(string packageFileFullPath)
      {
         // Stores the alias folder as the current temp path, so the loaders below read from this
         // package's unpacked contents.
         m_tempFolderPath = FileStorageManager.RemoveTempFolder(packageFileFullPath);
         Directory.CreateDirectory(m_tempFolderPath);

         ////we will always unpack it into temp folder
         Package.Unpack(packageFileFullPath, m_tempFolderPath);
         // The folder was created just above, so this reports whether it still exists after the
         // unpack.
         if (Directory.Exists(m_tempFolderPath))
         {
            return true;
         }
         else
         {
            return false;
         }
      }

      /// <summary>
      /// Verify whether able to load the file based on general setting object.
      /// </summary>
      /// <param name="packageFileFullPath">PackageFileFullPath</param>
      /// <returns>true) - able to load (false) - unable to load</returns>
      internal bool VerifyFileBasedOnGeneralSettingObject(string packageFileFullPath)
      {
         // Searches the whole unpacked tree. Only when exactly one SchemaNumber.xml is found is
         // the file checked; when there are none or several, the method returns true.
         string[] fileNames = Directory.GetFiles(m_tempFolderPath, "SchemaNumber.xml", SearchOption.AllDirectories);
         if (fileNames != null && fileNames.Length == 1 && File.Exists(fileNames[0]))
         {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.Load(fileNames[0]);
            // Selecting "GeneralSetting" from the document node matches only a root element of
            // that name, which distinguishes the attribute format from a plain serialized integer.
            XmlNodeList xSchemaNodeList = xDoc.SelectNodes("GeneralSetting");
            if (xSchemaNodeList.Count > 0)
            {
               GeneralSetting generalSetting = this.DeserializeFile(fileNames[0], typeof(GeneralSetting)) as GeneralSetting;
               // A file written with a higher schema number than this application supports is
               // refused.
               if (generalSetting.ExpSchemaNumber > StorageData.APP_SCHEMA_NUMBER)
               {
                  return false;
               }

               // Path.GetExtension includes the dot, so the stored StorageExtension must also
               // include it. The comparison ignores case.
               if (!generalSetting.IsValidFormat(Path.GetExtension(packageFileFullPath)))
               {
                  return false;
               }
            }
            else
            {
               // In the older form the file holds only an XmlSerializer-serialized integer, which
               // is compared to the same limit.
               int schemaNumber = (int)this.DeserializeFile(fileNames[0], typeof(int));
               if (schemaNumber > StorageData.APP_SCHEMA_NUMBER)
               {
                  return false;
               }
            }
         }

         return true;
      }

      /// <summary>
      /// Loads the version object.
      /// </summary>
      /// <returns>file version object</returns>
      internal FileVersion LoadVersionObject()
      {
         // Searches all subfolders for Version.xml and only uses the result when exactly one match
         // exists; otherwise it returns null.
         string[] fileNames = Directory.GetFiles(m_tempFolderPath, "Version.xml", SearchOption.AllDirectories);
         if (fileNames != null && fileNames.Length == 1)
         {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.Load(fileNames[0]);
            FileVersion fileVersion = this.DeserializeFile(fileNames[0], typeof(FileVersion)) as FileVersion;
            // The separately loaded XmlDocument is used only to tell whether the
            // ApplicationVersion element was present at all. When it was not, the fallback name is
            // assigned.
            if (xDoc.SelectSingleNode("//ApplicationVersion") == null)
            {
               fileVersion.ApplicationVersion = ARIAMX_NAME;
            }

            return fileVersion;
         }

         return null;
      }

      /// <summary>
      /// Loads the version object.
      /// </summary>
      /// <param name="fileName">FileName</param>
      /// <returns>FileVersion object</returns>
      internal FileVersion LoadVersionObject(string fileName)
      {
         // Unlike the overload above, this one fills in the fallback name whenever the
         // deserialized value is null or empty, and it returns null when the path is empty or the
         // cast yields null.
         if (!string.IsNullOrEmpty(fileName))
         {
            FileVersion fileVersion = this.DeserializeFile(fileName, typeof(FileVersion)) as FileVersion;
            if (fileVersion != null)
            {
               if (string.IsNullOrEmpty(fileVersion.ApplicationVersion))
               {
                  fileVersion.ApplicationVersion = ARIAMX_NAME;
               }

               return fileVersion;
            }
         }

         return null;
      }

      /// <summary>
      /// Loads the multi plate run object.
      /// </summary>
      /// <returns>MultiPlateRunScreen set model object</returns>
      internal MultiPlateRunScreenSetModel LoadMultiPlateObject()
      {
         // Only the top level of the temp folder is searched, unlike the recursive search for
         // Version.xml and SchemaNumber.xml.
         string[] fileNames = Directory.GetFiles(m_tempFolderPath, "MultiPlate.xml");
         if (fileNames != null && fileNames.Length == 1)
         {
            return this.DeserializeFile(fileNames[0], typeof(MultiPlateRunScreenSetModel)) as MultiPlateRunScreenSetModel;
         }

         return null;
      }

      /// <summary>
      /// Gets the single experiment files.
      /// </summary>
      /// <returns>List of files.</returns>
      internal List<string> GetSingleExperimentFiles()
      {
         // Collects the top-level files that either end in .SPM, ignoring case, or have no
         // extension at all.
         List<string> files = new List<string>();
         foreach (string file in Directory.GetFiles(m_tempFolderPath))
         {
            if (string.Compare(Path.GetExtension(file), ".SPM", true) == 0 ||
               Path.GetExtension(file) == string.Empty)
            {
               files.Add(file);
            }
         }

         return files;
      }

      /// <summary>
      /// Get all the objects related with the single run
      /// </summary>
      /// <param name="FileFullPath">FileFullPath</param>
      /// <returns>Dictionary of objects</returns>
      internal Dictionary<string, object> GetAllObjectsAssociatedWithSingleRun(string FileFullPath, StoragePart part, bool isInstrumentNeeded, ProgressBarChanges progressBarChanges)
      {
         Dictionary<string, object> dictFilesObjects = new Dictionary<string, object>();
         string filePath = string.Empty;
         // Part files are looked up in a folder beside the given file that carries its base name.
         string Name = Path.GetFileNameWithoutExtension(FileFullPath);
         
         if (Path.GetExtension(FileFullPath) == string.Empty)
         {
            // For a path without an extension, the folder name is the first 30 characters of the
            // file name.
            Name = Name.Substring(0, 30);
         }

         // For example ...\3\00Run1.SPM gives the folder ...\3\00Run1, matching the layout the
         // private Save writes before packing.
         string directory = Path.Combine(Path.GetDirectoryName(FileFullPath), Name);

         #region Load Dye,PlateSetup

         // Each section runs for StoragePart.All or for its own part. Dictionary keys are the XML
         // file names, except for the "Dye" entry.
         if (part == StoragePart.All || part == StoragePart.PlateSetup)
         {
            filePath = Path.Combine(directory, "PlateSetup.xml");
            if (File.Exists(filePath))
            {
               PlateSetupScreenModel appModel = this.DeserializeFile(filePath, typeof(PlateSetupScreenModel)) as PlateSetupScreenModel;
               dictFilesObjects.Add("PlateSetup.xml", appModel);
            }

            // The same PlateSetup.xml is loaded a second time as an XDocument and stored under the
            // "Dye" key.
            if (File.Exists(filePath))
            {
               XDocument xDoc = XDocument.Load(filePath);
               dictFilesObjects.Add("Dye", xDoc);
            }

            filePath = Path.Combine(directory, "Targets.xml");
            if (File.Exists(filePath))
            {
               XDocument xDoc = XDocument.Load(filePath);
               dictFilesObjects.Add("Targets.xml", xDoc);
            }
         }

         // The progress values are fixed milestones (30, 45, 75, 80, 85, 90) and are reported
         // whichever part was requested.
         progressBarChanges.ReportProgress(30);
         #endregion

         #region ThermalProfile

         if (part == StoragePart.All || part == StoragePart.ThermalProfile)
         {
            filePath = Path.Combine(directory, "ThermalProfile.xml");
            if (File.Exists(filePath))
            {
               ThermalProfileSetupScreenModel appModel = this.DeserializeFile(filePath, typeof(ThermalProfileSetupScreenModel)) as ThermalProfileSetupScreenModel;
               dictFilesObjects.Add("ThermalProfile.xml", appModel);
            }
         }

         progressBarChanges.ReportProgress(45);
         #endregion

         #region RunStartTime & SPM File Location

         if (part == StoragePart.All || part == StoragePart.ExperimentInfo)
         {
            filePath = Path.Combine(directory, "ExperimentInfo.xml");
            if (File.Exists(filePath))
            {
               ExperimentInfo appModel = this.DeserializeFile(filePath, typeof(ExperimentInfo)) as ExperimentInfo;
               dictFilesObjects.Add("ExperimentInfo.xml", appModel);
            }
         }

         progressBarChanges.ReportProgress(75);
         #endregion

         #region InstrumentData

         if (part == StoragePart.All || part == StoragePart.Instrument)
         {
            filePath = Path.Combine(directory, "InstrumentData.xml");
            // This key is always added for the Instrument part, even when LoadInstrumentData
            // returns null for a missing or empty file.
            object appModel = this.LoadInstrumentData(filePath, isInstrumentNeeded);
            dictFilesObjects.Add("InstrumentData.xml", appModel);
         }

         progressBarChanges.ReportProgress(80);
         #endregion

         #region Analysis

         if (part == StoragePart.All || part == StoragePart.Analysis)
         {
            filePath = Path.Combine(directory, "Analysis.xml");
            if (File.Exists(filePath))
            {
               AnalysisSettings appModel = this.DeserializeFile(filePath, typeof(AnalysisSettings)) as AnalysisSettings;
               dictFilesObjects.Add("Analysis.xml", appModel);
            }
         }

         progressBarChanges.ReportProgress(85);
         #endregion

         #region Protocol Info

         if (part == StoragePart.All || part == StoragePart.ProtocolInfo)
         {
            filePath = Path.Combine(directory, "ProtocolInfo.xml");
            if (File.Exists(filePath))
            {
               ProtocolInfo appModel = this.DeserializeFile(filePath, typeof(ProtocolInfo)) as ProtocolInfo;
               dictFilesObjects.Add("ProtocolInfo.xml", appModel);
            }
         }

         #endregion

         #region Notes
         if (part == StoragePart.All || part == StoragePart.Notes)
         {
            filePath = Path.Combine(directory, "Notes.xml");
            if (File.Exists(filePath))
            {
               string xmlfilename = Path.GetFileName(filePath);
               if (xmlfilename.Equals("Notes.xml") && File.Exists(filePath))
               {
                  // Notes are returned as a raw XmlDocument. The null resolver stops external
                  // resources referenced by the file from being fetched.
                  XmlDocument xDoc = new XmlDocument();
                  xDoc.XmlResolver = null;
                  xDoc.Load(filePath);
                  dictFilesObjects.Add("Notes.xml", xDoc);
               }
            }
         }
         #endregion

         #region HCP Offset Data

         if (part == StoragePart.All || part == StoragePart.HRMCalibrationPlateData)
         {
            filePath = Path.Combine(directory, "HCPOffset.xml");
            if (File.Exists(filePath))
            {
               HRMCalibrationPlateData hrmcalibrationPlateData  = this.DeserializeFile(filePath, typeof(HRMCalibrationPlateData)) as HRMCalibrationPlateData;
               // The loaded flag is replaced with the current configuration value, so the file
               // never decides whether the HRM feature is enabled.
               hrmcalibrationPlateData.EnableHRMFeature = ApplicationConfigurations.EnableHRMFeature;
               dictFilesObjects.Add("HCPOffset.xml", hrmcalibrationPlateData);
            }
         }

         progressBarChanges.ReportProgress(90);
         #endregion

         // Apart from InstrumentData.xml, only files that were found get a key, so callers must
         // check for presence.
         return dictFilesObjects;
      }

      /// <summary>
      /// Saves the experiment to the given file name.
      /// </summary>
      /// <param name="objectModel">object model</param>
      /// <param name="packageFileFullPath">packageFileFullPath.</param>
      /// <param name="storageOption">storage option</param>
      /// <param name="selectedPlateIndex">what plate to save</param>
      /// <param name="version">version of AriaMx</param>
      /// <param name="isProject">if project</param>
      /// <param name="keepTrackedInMostRecentlyUsed">if track in most recently used</param>
      internal void Save(
         object objectModel,
         string packageFileFullPath,
         StorageOption storageOption,
         int selectedPlateIndex,
         string version,
         bool isProject,
         bool keepTrackedInMostRecentlyUsed)
      {
         MultiPlateRunScreenSetModel appModel = objectModel as MultiPlateRunScreenSetModel;

         // A model that is not a MultiPlateRunScreenSetModel, has no plates, or comes with an
         // empty path causes a silent return with nothing written.
         if (appModel == null || appModel.PlateCount <= 0 || string.IsNullOrEmpty(packageFileFullPath))
         {
            return;
         }

         // Trimming keeps the temp alias key and the plate names free of stray spaces.
         packageFileFullPath = packageFileFullPath.Trim();

         //// We have to clear the temp folder since let us say you open a file that has Dye information in it
         //// now letus say next time you open a file which does not have Dye.xml file in then the dye information from
         //// last attempt will be loaded. To avoid this situation we are removing the old temp folder and then creating
         //// a new one.
         string tempFilePath = FileStorageManager.RemoveTempFolder(packageFileFullPath);
         Directory.CreateDirectory(tempFilePath);

         List<string> allPackedFilesinTempDirectory = new List<string>();
         int counter = 0;
         // A negative selectedPlateIndex saves every plate, while any other value saves only that
         // index. An out-of-range index packs no plates, but Version.xml and MultiPlate.xml are
         // still written.
         for (int i = 0; i < appModel.PlateCount; i++)
         {
            if (selectedPlateIndex < 0 || selectedPlateIndex == i)
            {
               SinglePlateRunScreenSetModel singlePlateAppModel = appModel[i];
               // Outside projects, each saved plate is renamed in place to the package's base
               // name, so the caller's model changes.
               if (string.IsNullOrEmpty(singlePlateAppModel.Name) || singlePlateAppModel.Name != Path.GetFileNameWithoutExtension(packageFileFullPath))
               {
                  if (Path.GetExtension(packageFileFullPath) != LocalizationManager.ProjectExt && !isProject)
                  {
                     singlePlateAppModel.Name = Path.GetFileNameWithoutExtension(packageFileFullPath);
                  }
               }

               ////For single experment, save all the parts
               if (storageOption == StorageOption.Experiment)
               {
                  // An experiment stores every part of the plate.
                  this.Save(singlePlateAppModel, tempFilePath, StoragePart.All);
               }
               else if (storageOption == StorageOption.Template)
               {
                  // A template stores only the plate setup, thermal profile and protocol info.
                  // Instrument data, analysis, notes and experiment info are left out.
                  this.Save(singlePlateAppModel, tempFilePath, StoragePart.PlateSetup);
                  this.Save(singlePlateAppModel, tempFilePath, StoragePart.ThermalProfile);
                  this.Save(singlePlateAppModel, tempFilePath, StoragePart.ProtocolInfo);
               }

               // The counter counts saved plates, not plate indices, and is formatted as two
               // digits: the first saved plate "Run1" becomes 00Run1.SPM, the eleventh 10Run1.SPM.
               string expFileName = Path.Combine(tempFilePath, counter.ToString("00") + singlePlateAppModel.Name + ".SPM");
               // Packs the plate's part folder, written by the private Save under the same name,
               // into the .SPM file inside the temp folder.
               Package.Pack(Path.Combine(tempFilePath, singlePlateAppModel.Name), expFileName);
               allPackedFilesinTempDirectory.Add(expFileName);
               counter++;
            }
         }

         this.SaveModelObject(tempFilePath, "Version.xml", new FileVersion() { Version = version });
         if (storageOption == StorageOption.Template)
         {
            // The flag is set only while MultiPlate.xml is serialized and reset right after, so
            // only template files skip the analysis screen settings.
            appModel.AnalysisModel.IgnoreWriteScreenSetting = true;
         }

         this.SaveModelObject(tempFilePath, "MultiPlate.xml", appModel);
         if (storageOption == StorageOption.Template)
         {
            appModel.AnalysisModel.IgnoreWriteScreenSetting = false;
         }

         // The whole temp folder, holding the .SPM files, Version.xml and MultiPlate.xml, is
         // packed into the destination file.
         Package.Pack(tempFilePath, packageFileFullPath);
         if (appModel.PlateCount > 0 &&
             storageOption == StorageOption.Experiment &&
             this.MruFilesManager != null)
         {
            if (keepTrackedInMostRecentlyUsed)
            {
               // The recent-files entry is "path;protocol type;allele flag;now;" formatted with
               // the en-US culture, so date and boolean text are fixed. It always describes plate
               // 0, even when another plate was selected.
               this.MruFilesManager.AddItem(
                  string.Format(
                     LocalizationManager.EnUSCulture,
                     @"{0};{1};{2};{3};{4}",
                     packageFileFullPath,
                     appModel[0].OriginalProtocolType,
                     appModel[0].OriginalProtocolInfo.IsAlleleDiscriminationFluorescenceProbe,
                     DateTime.Now,
                     string.Empty),
                  StorageOption.Experiment,
                  StorageUserConfigOption.OpenFile);
            }
         }

         // The temp folder is removed only after a successful pack. If an earlier step throws, it
         // stays behind until the next RemoveTempFolder or CleanUp.
         Directory.Delete(tempFilePath, true);
      }

      /// <summary>
      /// Save the file
      /// </summary>
      /// <param name="packageFileFullPath">packageFileFullPath Name</param>
      /// <param name="storageOption">storage Option</param>
      /// <param name="filename">filename</param>
      /// <param name="version">version</param>
      /// <param name="progressBarChange">progress Bar Change</param>
      /// <returns>file directory path</returns>
      internal string Save(string packageFileFullPath, StorageOption storageOption, string filename, string version, ProgressBarChanges progressBarChange)
      {
         if (!string.IsNullOrEmpty(packageFileFullPath))
         {
            string filedirectory;

            // In this overload the path names a target directory, and a new subfolder is created
            // inside it.
            progressBarChange.ReportProgress(20, LocalizationManager.ExportProgress);

            try
            {
               packageFileFullPath = packageFileFullPath.Trim();

               //// We have to clear the temp folder since let us say you open a file that has Dye information in it
               //// now letus say next time you open a file which does not have Dye.xml file in then the dye information from
               //// last attempt will be loaded. To avoid this situation we are removing the old temp folder and then creating
               //// a new one.

               string[] filesDirectories = Directory.GetDirectories(packageFileFullPath);
               string[] filesDirectoriesFilenames = filesDirectories.Select(x => Path.GetFileNameWithoutExtension(x)).ToArray();
               // This is a prefix match, so "Run1" also matches "Run10" and "Run1[3]". For
               // existing Run1 and Run1[1] the count is 2, so the first guess is "Run1[2]".
               IEnumerable<string> startwithFileNames = filesDirectoriesFilenames.Where(x => x.StartsWith(filename));

               string newFilename = startwithFileNames.Count() > 0 ? string.Format("{0}[{1}]", filename, startwithFileNames.Count()) : filename;

               string tempFilePath = FileStorageManager.RemoveTempFolder(packageFileFullPath);
               // The guess from the count can still collide with an existing folder, so
               // SuggestedNewFileName adjusts it.
               newFilename = SuggestedNewFileName(filesDirectoriesFilenames, startwithFileNames, filename, newFilename);
               packageFileFullPath = Path.Combine(packageFileFullPath, newFilename);
               Directory.CreateDirectory(packageFileFullPath);
               // The new folder becomes the current temp path, so later writes through this
               // manager go into it.
               this.m_tempFolderPath = packageFileFullPath;
               filedirectory = packageFileFullPath;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                throw ex;
            }
            return filedirectory;
         }
         else
         {
            // An empty target path is rejected with the localized export failure message.
            throw new Exception(LocalizationManager.FailToExportFileErrorMessage);
         }
      }

      #endregion Public Methods

      #region Private methods

      /// <summary>
      /// Deserializes the xml file
      /// </summary>
      /// <param name="fileName">xml file name</param>
      /// <param name="objectType">object className</param>
      /// <returns>xml as object</returns>
      private object DeserializeFile(string fileName, Type objectType)
      {
         object messageDescription;
         // FileMode.Open makes a missing file throw. A new XmlSerializer is built for each call,
         // and the stream is closed by the using block.
         using (FileStream fileStream = new FileStream(fileName, FileMode.Open))
         {
            XmlSerializer deSerializer = new XmlSerializer(objectType);
            messageDescription = deSerializer.Deserialize(fileStream);
         }

         return messageDescription;
      }

      /// <summary>
      /// Saves the specified experiment.
      /// </summary>
      /// <param name="appModel">application model.</param>
      /// <param name="tempFilePath">temporary file path.</param>
      /// <param name="loadStoragePart">loadStoragePart.</param>
      private void Save(SinglePlateRunScreenSetModel appModel, string tempFilePath, StoragePart loadStoragePart)
      {
         if (appModel == null)
         {
            return;
         }

         // Parts go into a subfolder named after the plate, which the multi-plate Save then packs
         // into that plate's .SPM file.
         string directoryPath = Path.Combine(tempFilePath, appModel.Name);
         if (!Directory.Exists(directoryPath))
         {
            Directory.CreateDirectory(directoryPath);
         }

         bool isAll = loadStoragePart == StoragePart.All;

         if (isAll || loadStoragePart == StoragePart.PlateSetup)
         {
            this.SaveModelObject(directoryPath, "PlateSetup.xml", appModel.PlateSetupScreenModel);
            // The targets are reached through the dye configuration of the plate protocol, so
            // every object in that chain must be non-null.
            this.SaveModelObject(directoryPath, "Targets.xml", appModel.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.Targets);
         }

         if (isAll || loadStoragePart == StoragePart.ThermalProfile)
         {
            this.SaveModelObject(directoryPath, "ThermalProfile.xml", appModel.ThermalProfileSetupScreenModel);
         }

         if (isAll || (loadStoragePart == StoragePart.Instrument))
         {
            string filePath = Path.Combine(directoryPath, "InstrumentData.xml");
            bool convert = false;
            // Reads the same setting as LoadInstrumentData. The conversion writer is used unless
            // the setting parses as true.
            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("LoadSaveInstrumentDataWithoutConvert"), out convert);
            // When SaveData is false, a clone with its segment data cleared is written through the
            // conversion writer whatever the setting, so the model's own data is left intact.
            if (appModel.PlateRunInstrumentData.SaveData)
            {
               if (!convert)
               {
                  InstrumentData.WritePlateRunIntrumentData(filePath, appModel.PlateRunInstrumentData);
               }
               else
               {
                  string instrumentDataFileName = Path.Combine(directoryPath, "InstrumentData.xml");

                  // FileMode.Create replaces any InstrumentData.xml already in the folder.
                  using (FileStream fileStream = new FileStream(instrumentDataFileName, FileMode.Create))
                  {
                     DataContractSerializer dcsInstrumentData = new DataContractSerializer(typeof(PlateRunInstrumentData));
                     if (appModel.PlateRunInstrumentData.SaveData)
                     {
                        dcsInstrumentData.WriteObject(fileStream, appModel.PlateRunInstrumentData);
                     }
                     else
                     {
                        IPlateRunInstrumentData writeRunInstrumentData = appModel.PlateRunInstrumentData.Clone() as IPlateRunInstrumentData;
                        writeRunInstrumentData.ClearSegmentDataList();
                        dcsInstrumentData.WriteObject(fileStream, writeRunInstrumentData);
                        writeRunInstrumentData.Dispose();
                        writeRunInstrumentData = null;
                     }
                  }
               }
            }
            else
            {
               IPlateRunInstrumentData writeRunInstrumentData = appModel.PlateRunInstrumentData.Clone() as IPlateRunInstrumentData;
               writeRunInstrumentData.ClearSegmentDataList();
               InstrumentData.WritePlateRunIntrumentData(filePath, writeRunInstrumentData);
               writeRunInstrumentData.Dispose();
               writeRunInstrumentData = null;
            }       
         }

         if (isAll || (loadStoragePart == StoragePart.Analysis))
         {
            this.SaveModelObject(directoryPath, "Analysis.xml", appModel.AnalysisScreenModel);     
         }

         if (isAll || loadStoragePart == StoragePart.Notes)
         {
            // Notes.xml holds the entire plate model serialized with XmlSerializer, not a separate
            // notes object.
            this.SaveModelObject(directoryPath, "Notes.xml", appModel);
         }

         if (isAll || loadStoragePart == StoragePart.ProtocolInfo)
         {
            this.SaveModelObject(directoryPath, "ProtocolInfo.xml", appModel.OriginalProtocolInfo);
         }

         if (isAll || loadStoragePart == StoragePart.ExperimentInfo)
         {
            this.SaveModelObject(directoryPath, "ExperimentInfo.xml", appModel.ExperimentInfo);
         }


         // HCPOffset.xml is written only when every part is saved and the calibration data exists
         // and is not empty. No single part writes it.
         if (isAll)
         { 
            if ((appModel.AnalysisScreenModel.HRMCalibrationData != null) && !appModel.AnalysisScreenModel.HRMCalibrationData.IsEmptyHRMCalibrationData())
            { 
               this.SaveModelObject(directoryPath, "HCPOffset.xml", appModel.AnalysisScreenModel.HRMCalibrationData);
            }
         }
      }

      /// <summary>
      /// Save the xml files for the experiment
      /// </summary>
      /// <param name="directoryPath">directory Path</param>
      /// <param name="fileName">file Name</param>
      /// <param name="serializableObject">object to serialize</param>
      private void SaveModelObject(string directoryPath, string fileName, object serializableObject)
      {
         // FileMode.Create truncates an existing file. The serializer is built from the object's
         // runtime type, so a derived instance is written as its own type.
         using (FileStream fileStream = new FileStream(Path.Combine(directoryPath, fileName), FileMode.Create))
         {
            XmlSerializer serializer = new XmlSerializer(serializableObject.GetType());
            serializer.Serialize(fileStream, serializableObject);
         }
      }

      /// <summary>
      /// Loads a protocol document file and returns a protocol info
      /// </summary>
      /// <param name="file">The file to load the protocol from</param>
      /// <returns>returns protocol Type</returns>
      public ProtocolType LoadProtocol(string file)
      {
         // Takes the ProtocolType attribute of the first ProtocolInfo element anywhere in the
         // document. First throws InvalidOperationException when there is no such element.
         XDocument document = XDocument.Load(file);
         string type = (from element in document.Descendants("ProtocolInfo")
                        select element.Attribute("ProtocolType").Value).First();
         // Enum.Parse is case-sensitive here, so the attribute must hold an exact member name or a
         // number.
         return (ProtocolType)Enum.Parse(typeof(ProtocolType), type);
      }

      /// <summary>
      /// Suggested New name
      /// </summary>
      /// <param name="directoriesFilenames">directoriesFilenames</param>
      /// <param name="startwithFileNames">startes with file Names</param>
      /// <param name="filename">filename</param>
      /// <param name="newFilename">newFilename</param>
      /// <returns>newFilename</returns>
      public string SuggestedNewFileName(string[] directoriesFilenames, IEnumerable<string> startwithFileNames , string filename, string newFilename)
      {
         List<int> Fileno = new List<int>();

         // The bracket-number search runs only when the proposed name already exists as a folder.
         if (directoriesFilenames.Contains(newFilename))
         {
            foreach (string fname in startwithFileNames)
            {       
                // The number is read between the last "[" and the last "]". startChar > 0 requires
                // at least one character before the bracket, and text that does not parse is
                // recorded as 0.
                int startChar = fname.LastIndexOf("[");
                int endChar = fname.LastIndexOf("]");
                int numlength =  endChar - startChar - 1;
                int startindex = startChar + 1;
                int lastCharIndex = fname.Length - 1;           
                if (startChar > 0 && endChar > 0)
                {
                    int number = 0;
                    if (startindex + numlength <= lastCharIndex)
                    {
                        int.TryParse(fname.Substring(startindex,numlength), out number);
                        Fileno.Add(number);
                    }                  
                }
            }

            // Walks the numbers in listing order while they match 1, 2, 3, .... With Fileno [1, 2]
            // it proposes Run1[2], which exists, then Run1[3], which does not, and stops there.
            int i = 1;
            foreach (int j in Fileno)
            {
               if(j.Equals(i))
               {
                  newFilename = string.Format("{0}[{1}]", filename, j + 1);
                  if (!startwithFileNames.Contains(newFilename))
                  {
                      break;
                  }
                  i++;
               }
                
            }  
         }

         // The suggestion is moved to the lowest free number while it still names an existing folder.
         int suffix = 1;
         while (directoriesFilenames.Contains(newFilename))
         {
            // With folders Run1 and Run1[1] and a proposal of Run1[1], the loop tries Run1[1],
            // which exists, then Run1[2], which is free, and returns Run1[2].
            newFilename = string.Format("{0}[{1}]", filename, suffix);
            suffix++;
         }

         return newFilename;
      }
      #endregion Private Methods
   }

   /// <summary>
   /// general setting class.
   /// </summary>
   public class GeneralSetting : IXmlSerializable
   {
      /// <summary>Initializes a new instance of the <see cref="GeneralSetting" /> class.</summary>
      public GeneralSetting()
      {
         // AppBuildNo is not given a default here, so it stays null unless something else sets it.
         this.ExpBuildNo = "0";
         this.AppVersion = "1.0.0.0";

      }

      /// <summary>
      /// Gets or sets the version
      /// </summary>
      public int ExpSchemaNumber
      {
         get;
         set;
      }

      /// <summary>
      /// Gets App BuildNo
      /// </summary>
      public string AppBuildNo
      {
         get;
         private set;
      }

      /// <summary>
      /// Gets or sets Exp BuildNo
      /// </summary>
      public string ExpBuildNo
      {
         get;
         set;
      }

      /// <summary>
      /// Gets App Version
      /// </summary>
      public string AppVersion
      {
         get;
         private set;
      }

      /// <summary>
      /// Gets or sets the extension
      /// </summary>
      public string StorageExtension
      {
         get;
         set;
      }

      /// <summary>
      /// Identifies whether the StorageExtension of the model and the given file extension are same.
      /// </summary>
      /// <param name="fileExtension">File Extension</param>
      /// <returns>Returns true, if the extensions are same else false</returns>
      public bool IsValidFormat(string fileExtension)
      {
         // A null or empty StorageExtension never matches. Otherwise the comparison ignores case,
         // so ".SPM" equals ".spm".
         return (!string.IsNullOrEmpty(this.StorageExtension) && string.Compare(this.StorageExtension, fileExtension, true) == 0);
      }

      /// <summary>
      /// Generates a schema.
      /// </summary>
      /// <returns>null</returns>
      public System.Xml.Schema.XmlSchema GetSchema()
      {
         return null;
      }

      /// <summary>
      /// Reads the XML.
      /// </summary>
      /// <param name="reader">reader object.</param>
      public void ReadXml(System.Xml.XmlReader reader)
      {
         // Advances past the start node, then reads the attributes only if the reader is
         // positioned on a GeneralSetting element.
         reader.Read();

         if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "GeneralSetting")
         {
            if (reader["ExpSchemaNumber"] != null)
            {
               // int.Parse throws on a non-numeric ExpSchemaNumber attribute, so a malformed value
               // aborts deserialization.
               this.ExpSchemaNumber = int.Parse(reader["ExpSchemaNumber"]);
            }

            if (reader["StorageExtension"] != null)
            {
               this.StorageExtension = reader["StorageExtension"];
            }
            if (reader["ExpBuildNo"] != null)
            {
               this.ExpBuildNo = reader["ExpBuildNo"];
            }
         }

         // Closes the reader passed in, so nothing can be read from it after this returns.
         reader.Close();
      }

      /// <summary>
      /// Writes the XML.
      /// </summary>
      /// <param name="writer">writer object.</param>
      public void WriteXml(XmlWriter writer)
      {
         writer.WriteStartElement("GeneralSetting");
         // The running application's schema number is written, not the ExpSchemaNumber property,
         // so a saved file always carries the current schema.
         writer.WriteAttributeString("ExpSchemaNumber", StorageData.APP_SCHEMA_NUMBER.ToString());
         writer.WriteAttributeString("StorageExtension", this.StorageExtension);
         // The ExpBuildNo attribute takes its value from AppBuildNo, not from the ExpBuildNo
         // property.
         writer.WriteAttributeString("ExpBuildNo", this.AppBuildNo);
         writer.WriteEndElement();
      }
   }
}
