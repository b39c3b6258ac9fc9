using System.Collections.Generic;
using System.Linq;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Interface indicating that the Files are MRU enabled.
    /// </summary>
    public interface IMruFilesStorage
    {
        /// <summary>
        /// Gets a list of MRU files.
        /// </summary>
        /// <value>
        /// The list of MRU files.
        /// </value>
        List<string> MruFileList { get; }

        /// <summary>
        /// Gets a list of the MRU assay ids.
        /// </summary>
        /// <value>
        /// The list of MRU assay ids.
        /// </value>
        List<string> MruAssayIDList { get; }

        /// <summary>
        /// Initializes this object.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="option">The option.</param>
        /// <param name="userConfigOption">The user Config Option</param>
        void AddItem(string filename, StorageOption option, StorageUserConfigOption userConfigOption);

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="assayID">ID associated with assay</param>
        /// <param name="option">The option.</param>
        /// <param name="userConfigOption">The user Config Option</param>
        void AddItem(string filename, string assayID, StorageOption option, StorageUserConfigOption userConfigOption);

        /// <summary>
        /// Saves the MRU file list.
        /// </summary>
        void SaveMruFileList(StorageUserConfigOption userConfigOption);

        /// <summary>
        /// Removes any entries from the MRU list that do not exist.
        /// </summary>
        void CleanUpInvalidFileList();

        /// <summary>
        /// Loads the Config.
        /// </summary>
        void LoadConfig(StorageUserConfigOption userConfigOption);

        /// <summary>
        /// Clean up invalid MRU
        /// </summary>
        void RemoveItemsList(StorageUserConfigOption userConfigOption);
    }
}
