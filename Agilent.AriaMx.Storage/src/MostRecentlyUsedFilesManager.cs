/*
 * Keeps a most-recently-used list of strings and persists it through the user configuration store.
 * Each entry is a semicolon-separated record whose first field is a file path. The store holds one
 * MostRecentlyUsedStorage object with one list per StorageUserConfigOption, while this class works
 * on a single list that mirrors whichever category LoadConfig copied in last. AddItem moves or
 * inserts an entry at the front, trims the list to the configured maximum, saves it and publishes
 * an update event through the imported event aggregator. MEF shares one instance, and its
 * constructor loads the open-file category at once.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Storage
{
    [Export(typeof(IMruFilesStorage))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once InconsistentNaming
    public class MostRecentlyUsedFilesManager : IMruFilesStorage
    {
        #region Constants

        /// <summary>
        /// Field compared when looking for duplicates: entries with the same first field count as
        /// the same item even if their other fields differ.
        /// </summary>
        private const int PLATE_RUN_FILE_NAME_INDEX = 0;
        /// <summary>
        /// CleanUpInvalidFileList keeps an entry only when splitting it on ';' gives exactly this
        /// many fields, e.g. "a;b;c;d;e" is kept and "a;b" is removed.
        /// </summary>
        private const int NUMBER_OF_FILE_PARTS_WITH_GUID = 5;

        #endregion //Constants

        #region Members

        /// <summary>
        /// Resolved through the service locator rather than imported, so it is already set when the
        /// constructor's LoadConfig reads through it.
        /// </summary>
        private IUserConfigStorage m_userConfigManager;

        /// <summary>
        /// Replaced wholesale by every LoadConfig, so this initializer only matters before the
        /// constructor's first load.
        /// </summary>
        private MostRecentlyUsedStorage m_MRUStorage = new MostRecentlyUsedStorage();
        /// <summary>
        /// After a save, the storage category holds this same list object rather than a copy, so
        /// later edits here are visible there too.
        /// </summary>
        private List<string> m_MruFileList;
        /// <summary>
        /// Filled only by the four-argument AddItem; LoadConfig never refills it, so it starts
        /// empty for each instance.
        /// </summary>
        private List<string> m_MruAssayIDList;
        private int m_maxFiles;

        #endregion //Members

        #region Properties

        public List<string> MruFileList
        {
            get { return m_MruFileList; }
            private set { m_MruFileList = value; }
        }
        public List<string> MruAssayIDList
        {
            get { return m_MruAssayIDList; }
            private set { m_MruAssayIDList = value; }
        }

        /// <summary>
        /// MEF sets this after the constructor has run. Every save path and RemoveItemsList publish
        /// through it, so they cannot run until composition completes.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator { get; set; }

        #endregion //Properties

        #region Constructor
        /// <summary>
        /// Order matters: the config store and both lists must exist before Initialize, because
        /// LoadConfig reads through m_userConfigManager and clears m_MruFileList.
        /// </summary>
        public MostRecentlyUsedFilesManager()
        {
            m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();

            m_MruFileList = new List<string>();
            m_MruAssayIDList = new List<string>();
            // When the setting is missing, "23" is parsed. When it is present but not an integer,
            // TryParse leaves 0, and AddItemToList then removes each new entry right after
            // inserting it.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MostRecentlyUsedFilesMaxCount") ?? "23", out m_maxFiles);

            Initialize();
        }
        #endregion //Constructor

        #region Methods

        /// <summary>
        /// Reloads the open-file category into the working list, discarding any other category
        /// loaded before.
        /// </summary>
        public void Initialize()
        {
            LoadConfig(StorageUserConfigOption.OpenFile);
        }

        /// <summary>
        /// Only Experiment and BOTH reach the list; other options change nothing, save nothing and
        /// publish nothing.
        /// </summary>
        public void AddItem(string mruFileName, StorageOption option, StorageUserConfigOption userConfigOption)
        {
            if (option == StorageOption.Experiment || option == StorageOption.BOTH)
            {
                AddItemToList(mruFileName, m_MruFileList, userConfigOption);
            }
        }

        /// <summary>
        /// With BOTH, the assay ID is added before the file name, so a save and an update event can
        /// happen once for each list.
        /// </summary>
        public void AddItem(string mruFileName, string assayID, StorageOption option, StorageUserConfigOption userConfigOption)
        {
            if (option == StorageOption.BOTH)
            {
                AddItemToList(assayID, m_MruAssayIDList, userConfigOption);
            }
            AddItem(mruFileName, option, userConfigOption);
        }

        /// <summary>
        /// Matching compares only the first ';' field. Adding "C:\a;x" while "C:\a;y" sits at index
        /// 2 removes the old entry and inserts the new full string at index 0. If the match is
        /// already at index 0, the method returns without replacing it, saving or publishing.
        /// </summary>
        private void AddItemToList(string fileName, IList<string> mruFileList, StorageUserConfigOption userConfigOption)
        {
            for (int i = 0; i < mruFileList.Count; i++)
            {
                string file = mruFileList[i].Split(';')[PLATE_RUN_FILE_NAME_INDEX];
                if (file == fileName.Split(';')[PLATE_RUN_FILE_NAME_INDEX])
                {
                    if (i == 0)
                    {
                        return;
                    }

                    mruFileList.RemoveAt(i);
                    break;
                }
            }

            mruFileList.Insert(0, fileName);
            // Each call inserts at most one entry, so removing the single entry at index
            // m_maxFiles restores the limit. For example, with a maximum of 23 and 24 entries, the
            // oldest one at index 23 is dropped.
            if (mruFileList.Count > m_maxFiles)
            {
                mruFileList.RemoveAt(m_maxFiles);
            }
            SaveMruFileList(userConfigOption);
        }

        /// <summary>
        /// Acts only for the open-file category: it empties the working list, stores that empty
        /// list as the open-file list, saves, and reports completion with true. Any other category
        /// is ignored.
        /// </summary>
        public void RemoveItemsList(StorageUserConfigOption userConfigOption)
        {
            if (userConfigOption.Equals(StorageUserConfigOption.OpenFile))
            {
                MruFileList.Clear();
                m_MRUStorage.MruOpenFileList = MruFileList;
                SaveConfig();
                EventAggregator.GetEvent<ResetUserSettingsCompletedEvent>().Publish(true);
            }
        }

        public void SaveMruFileList(StorageUserConfigOption userConfigOption)
        {
            SaveMruFileList(true, userConfigOption);
        }

        /// <summary>
        /// Storage is written only when the working list has entries, so an empty list does not
        /// overwrite the saved category here. The update event is still published whenever
        /// triggerEvent is true.
        /// </summary>
        private void SaveMruFileList(bool triggerEvent, StorageUserConfigOption userConfigOption)
        {
            if (m_MruFileList != null && m_MruFileList.Count != 0)
            {
                if (userConfigOption == StorageUserConfigOption.OpenFile)
                {
                    m_MRUStorage.MruOpenFileList = m_MruFileList;
                }
                else if (userConfigOption == StorageUserConfigOption.ReportTemplate)
                {
                    m_MRUStorage.MruReportTemplateList = m_MruFileList;
                }
                else if (userConfigOption == StorageUserConfigOption.AddedInstrument)
                {
                    m_MRUStorage.MruAddedInstrumentList = m_MruFileList;
                }   
                else if (userConfigOption == StorageUserConfigOption.OpticConfigFilterSet)
                {
                    m_MRUStorage.MruOpticConfigFilterSetList = m_MruFileList;
                }
                else if (userConfigOption == StorageUserConfigOption.PreferDialogSetting)
                {
                    m_MRUStorage.MruPreferDialogSettingList = m_MruFileList;
                }
                SaveConfig();
            }

            if (triggerEvent)
            {
                EventAggregator.GetEvent<UpdateMostRecentlyUsedFilesEvent>().Publish(null);
            }
        }

        public void CleanUpInvalidFileList()
        {
            CleanUpInvalidFileList(m_MruFileList);
        }

        /// <summary>
        /// Decrementing the counter after a removal makes the next pass check the element that
        /// shifted into the freed slot. Only the in-memory list changes; nothing is saved.
        /// </summary>
        private void CleanUpInvalidFileList(IList<string> mruList)
        {
            if ((mruList != null) && (mruList.Count > 0))
            {
                for (int fileCounter = 0; fileCounter < mruList.Count; fileCounter++)
                {
                    if (mruList[fileCounter].Split(';').Length != NUMBER_OF_FILE_PARTS_WITH_GUID)
                    {
                        mruList.RemoveAt(fileCounter);
                        fileCounter--;
                    }
                }
            }
        }

        /// <summary>
        /// Always reloads the whole storage object, so unsaved changes in other categories are
        /// lost. It then copies the chosen category into the working list. For open files, entries
        /// lacking a project, experiment or template extension are removed from the stored list
        /// first.
        /// </summary>
        public void LoadConfig(StorageUserConfigOption userConfigOption)
        {
            m_MRUStorage = m_userConfigManager.LoadConfig<MostRecentlyUsedStorage>() ?? new MostRecentlyUsedStorage();

            if (m_MRUStorage != null)
            {
                m_MruFileList.Clear();
                if (userConfigOption == StorageUserConfigOption.OpenFile)
                {
                    FilterExtensions();
                    m_MruFileList.AddRange(m_MRUStorage.MruOpenFileList);
                }
                else if (userConfigOption == StorageUserConfigOption.ReportTemplate)
                {
                    m_MruFileList.AddRange(m_MRUStorage.MruReportTemplateList);
                }
                else if (userConfigOption == StorageUserConfigOption.AddedInstrument)
                {
                    m_MruFileList.AddRange(m_MRUStorage.MruAddedInstrumentList);
                }
                else if (userConfigOption == StorageUserConfigOption.OpticConfigFilterSet)
                {
                    m_MruFileList.AddRange(m_MRUStorage.MruOpticConfigFilterSetList);
                }
                else if (userConfigOption == StorageUserConfigOption.PreferDialogSetting)
                {
                    m_MruFileList.AddRange(m_MRUStorage.MruPreferDialogSettingList);
                }

                string fileName = m_MruFileList.Count > 0 ? m_MruFileList[0].Split(';')[PLATE_RUN_FILE_NAME_INDEX] : null;
                if (!string.IsNullOrEmpty(fileName))
                {
                    // For a first entry "C:\Runs\a.x;…", this yields "C:\Runs", which becomes
                    // LastSaveFileDirectory.
                    string dir = Path.GetDirectoryName(fileName);
                    AriaMxConfigurationManager.Current.SetAppSetting("LastSaveFileDirectory", dir);
                }
            }
        }

        private void SaveConfig()
        {
            m_userConfigManager.SaveConfig(m_MRUStorage);
        }

        /// <summary>
        /// This is a substring test: an entry is kept if any of the three extension strings appears
        /// anywhere in it, not only at the end.
        /// </summary>
        private void FilterExtensions()
        {
            m_MRUStorage.MruOpenFileList.RemoveAll(f => !(
                f.Contains(LocalizationManager.ExperimentExt)
                || f.Contains(LocalizationManager.ProjectExt)
                || f.Contains(LocalizationManager.TemplateExt)
                ));
        }

        #endregion //Methods

    }

    #region MostRecentlyUsedStorage
    /// <summary>
    /// The XmlArrayItem attributes name each list item's element under XML serialization. The
    /// constructor gives every list an empty instance, so a new object has no null lists to pass to
    /// AddRange.
    /// </summary>
    [System.Serializable]
    public class MostRecentlyUsedStorage
    {
        public MostRecentlyUsedStorage()
        {
            MruOpenFileList = new List<string>();
            MruReportTemplateList = new List<string>();
            MruAddedInstrumentList = new List<string>();
            MruOpticConfigFilterSetList = new List<string>();
            MruPreferDialogSettingList = new List<string>();
        }

        [System.Xml.Serialization.XmlArrayItem("MruOpenFile")]
        public List<string> MruOpenFileList { get; set; }

        [System.Xml.Serialization.XmlArrayItem("MruReportTemplate")]
        public List<string> MruReportTemplateList { get; set; }

        [System.Xml.Serialization.XmlArrayItem("MruAddedInstrument")]
        public List<string> MruAddedInstrumentList { get; set; }

        [System.Xml.Serialization.XmlArrayItem("MruOpticConfigFilterSet")]
        public List<string> MruOpticConfigFilterSetList { get; set; }

        [System.Xml.Serialization.XmlArrayItem("MruPreferDialogSetting")]
        public List<string> MruPreferDialogSettingList { get; set; }
    }

    #endregion //MostRecentlyUsedStorage
}
