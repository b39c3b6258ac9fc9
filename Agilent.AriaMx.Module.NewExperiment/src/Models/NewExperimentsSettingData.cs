/*
 * Holds the summary shown for an experiment file: segment and filterset names, whether instrument
 * data exists, any instrument error texts, and an ExperimentFileInfo whose fields are exposed
 * again as pass-through properties. LoadNewExperimentsSettingService fills it and sets FileInfo
 * last, so the pass-through getters can only be read after that. The list, flag and FileInfo
 * setters raise PropertyChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Modularity;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.NewExperiment.Models
{
    public class NewExperimentsSettingData : NotificationObject
    {
        private List<string> m_segmentList;
        public List<string> SegmentList
        {
            get { return m_segmentList; }
            set
            {
                // Lists are compared by reference, so changing the same list and assigning it back
                // raises no notification.
                if (value == m_segmentList)
                    return;
                m_segmentList = value;
                RaisePropertyChanged(() => SegmentList);
            }
        }
        private List<string> m_filtersetList;
        public List<string> FiltersetList
        {
            get { return m_filtersetList; }
            set
            {
                if (value == m_filtersetList)
                    return;
                m_filtersetList = value;
                RaisePropertyChanged(() => FiltersetList);
            }
        }

        private ExperimentFileInfo m_fileInfo;


        private bool m_hasData;
        public bool HasData
        {
            get { return m_hasData; }
            set
            {
                if (value == m_hasData)
                    return;
                m_hasData = value;
                RaisePropertyChanged(() => HasData);
            }
        }

        #region File Info Delegated Properties

        public ExperimentFileInfo FileInfo
        {
            get { return m_fileInfo; }
            set
            {
                // Casting both sides to object forces a reference comparison and skips any ==
                // overload the file-info type may define.
                if ((object)value == (object)m_fileInfo)
                    return;
                m_fileInfo = value;
                RaisePropertyChanged(() => FileInfo);
            }
        }
        /// <summary>
        /// Each of these getters reads through FileInfo and needs it to be non-null.
        /// </summary>
        public string FullPath { get { return FileInfo.FullPath; } }
        public string ExperimentType { get { return FileInfo.ExperimentType; } }
        public string ExperimentSubtype { get { return FileInfo.ExperimentSubtype; } }
        public string Filename
        {
            get { return FileInfo.Filename; }
            // Writes straight into the FileInfo object, and no PropertyChanged is raised for
            // Filename.
            set { FileInfo.Filename = value; }
        }
        public DateTime Date { get { return FileInfo.Date; } }
        public string User { get { return FileInfo.User; } }

        #endregion

        public NewExperimentsSettingData()
        {
        }


        public List<string> InstrumentErrors { get; set; }
    }
}
