using System;
using System.Collections.Generic;

using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Interface which extends IDatabaseStorage interface by providing implementation of save and load methods
    /// </summary>
    public interface IStorage : IDatabaseStorage
    {
        /// <summary>
        /// Performs the close database.
        /// </summary>
        void CleanUp();

        /// <summary>
        /// Loads the specified package file full path.
        /// </summary>
        /// <param name="packageFileFullPath">The package file full path.</param>
        /// <returns>Application model</returns>
        string GetExtractedTemplateFileFolder(string packageFileFullPath);

        /// <summary>
        /// validats the version.
        /// </summary>
        /// <param name="packageFileFullPath">The package file full path.</param>
        void Validate(string packageFileFullPath);

        /// <summary>
        /// Loads the specified package file full path.
        /// </summary>
        /// <param name="packageFileFullPath">The package file full path.</param>
        /// <param name="storageOption">The storage option.</param>
        /// <returns>Application model</returns>
        object Load(string packageFileFullPath, StorageOption storageOption, bool showProgressBar = true);

        /// <summary>
        /// Loads the specified package file full path.
        /// </summary>
        /// <param name="packageFileFullPath">The package file full path.</param>
        /// <param name="storageOption">The storage option.</param>
        /// <param name="keepTrackedInMostRecentlyUsed">if true, track in MRU.</param>
        /// <param name="showProgressBar">if true, show progress bar.</param>
        /// <returns>Application model</returns>
        object Load(string packageFileFullPath, StorageOption storageOption, bool keepTrackedInMostRecentlyUsed, bool showProgressBar);

        /// <summary>
        /// Loads the specified package file full path.
        /// </summary>
        /// <param name="packageFileFullPath">The package file full path.</param>
        /// <param name="storageOption">The storage option.</param>
        /// <param name="verifyXmlSign">if true, verify the xml signature.</param>
        /// <param name="keepTrackedInMostRecentlyUsed">if true, track in MRU.</param>
        /// <param name="showProgressBar">if true, show progress bar.</param>
        /// <returns>Application model</returns>
        object Load(string packageFileFullPath, StorageOption storageOption, bool verifyXmlSign, bool keepTrackedInMostRecentlyUsed, bool showProgressBar);

        /// <summary>
        /// Saves the specified application model.
        /// </summary>
        /// <param name="appModel">The application model.</param>
        /// <param name="packageFileFullPath">The package file full path.</param>
        /// <param name="storageOption">The storage option.</param>
        /// <param name="selectedPlateIndex">Index of selected plate in multiplate.</param>
        /// <param name="keepTrackedInMostRecentlyUsed">if true, track in MRU.</param>
        void Save(object appModel, String packageFileFullPath, StorageOption storageOption, int selectedPlateIndex, bool keepTrackedInMostRecentlyUsed);

        /// <summary>
        /// Loads the instrument data.
        /// </summary>
        /// <param name="instrumentDataFilePath">The instrument data file path.</param>
        /// <returns>instrument data</returns>
        object LoadInstrumentData(String instrumentDataFilePath);

        /// <summary>
        /// Load plate setup part from import file with plate setup and sample information.
        /// </summary>
        /// <param name="packageFileFullPath">The package file full path.</param>
        /// <param name="storageOption">The storage option.</param>
        string LoadImportPlateSetup(String packageFileFullPath, StorageOption storageOption);

        /// <summary>
        /// Loads the instrument data.
        /// </summary>
        /// <param name="fileName">FileName of type XML.</param>
        /// <returns>returns the Version Object.</returns>
        FileVersion LoadVersionObject(string fileName);

        /// <summary>
        /// This method reset user setting to what the application default version is.
        /// </summary>
        void ResetUserSetting(StorageUserConfigOption userConfigOption);

        /// <summary>
        /// This method gets the protocol file from manual or HCP packag files .
        /// </summary>
        /// <param name="filePath">Experiment File Path.</param>
        /// <returns>method gets the protocol file from manual or HCP packag files</returns>
        ProtocolType LoadProtocol(string filePath);

        /// <summary>
        /// This func obtains the SDS file path
        /// </summary>
        /// <returns>Return the SDS file path</returns>
        string GetExperimentDownloadFilePath();

        /// <summary>
        /// To save user selected filepath as default
        /// </summary>
        /// <param name="downloadFilePath"></param>
        void SaveDefaultExperimentDownloadFilePath(string downloadFilePath);

        /// <summary>
        /// deserialize file
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <param name="objectType">Type</param>
        object DeserializeFile(string fileName, Type objectType);

        /// <summary>
        /// Suggested to Modify the New Filename Suffix
        /// </summary>
        /// <param name="directoriesFilenames"></param>
        /// <param name="startwithFileNames"></param>
        /// <param name="filename"></param>
        /// <param name="newFilename"></param>
        string GetSuggestedNewFileName(string[] directoriesFilenames, IEnumerable<string> startwithFileNames,
                                       string filename, string newFilename);


        /// <summary>
        /// To Get Most Recent Used File List.
        /// </summary>
        void GetMRUHCPFileList(HCPFileInfo file);
        /// <summary>
        /// Takes a file name, like LoadVersionObject, and returns a bool. The meaning of true and
        /// false is left to the implementation.
        /// </summary>
        bool CheckVersionObject(string filename);
    }
}
