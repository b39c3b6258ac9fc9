/*
 * Wraps a FileData record for display in a file list. It exposes the name cut to 25 characters, an
 * en-US formatted modified date, and flags derived from FileType that decide whether the date and
 * the copy controls appear. Each instance also keeps the DirectoryViewModel it belongs to, and a
 * static marker instance carries no data at all.
 */
using System.Collections.Generic;
using Agilent.AriaMx.Communication;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Communication
{
    public class FileViewModel : NotificationObject
    {
        private readonly FileData m_data=null;

        public FileData FileData
        {
            get {return m_data;}
        }

        public string Name
        {
            get
            {
                // A name of more than 25 characters keeps its first 25 plus "...", so a
                // 30-character name becomes 28 characters; shorter names are returned unchanged.
                if (m_data.Name.Length>25)
                {
                    return string.Format("{0}...",m_data.Name.Substring(0,25));
                }
                return m_data.Name;
            }
        }
        public string FullName
        {
            get { return m_data.Name; }
        }
        public string FullPath
        {
            get { return m_data.FullName; }
        }
        
        public FileType FileType
        {
            get { return m_data.FileType; }
        }

        public string LastModifiedDate
        {
            get
            {
                // The en-US culture keeps month abbreviations and AM/PM fixed whatever the
                // machine's locale; "hh" is a 12-hour clock.
                return m_data.ModifiedDate.ToString("dd MMM yyyy hh:mm tt", LocalizationManager.EnUSCulture);
            }
        }

        public bool IsShowLastModifiedDate
        {
            get
            {
                // Directories get no date.
                return m_data.FileType != FileType.Directory;
            }
        }

        public bool IsShowCopyDeleteButton
        {
            get
            {
                return m_data.FileType == FileType.ExperimentFile;    
            }
        }

        public bool IsShowCopyButton
        {
            get
            {
                // True for experiment and template files, so template files pass this check but
                // not IsShowCopyDeleteButton.
                return m_data.FileType == FileType.ExperimentFile || m_data.FileType == FileType.TemplateFile;
            }            
        }

        public List<FileData> SubFiles
        {
            get { return m_data.SubFiles;}
        }

        public DirectoryViewModel Parent { get; private set; }

        /// <summary>
        /// Built with null data, so every data-backed property except FileData and Parent would
        /// dereference null on it.
        /// </summary>
        internal static FileViewModel MarkerFile=new FileViewModel();

        private FileViewModel()
        {
            m_data = null;
        }
        public FileViewModel(FileData fileInfo, DirectoryViewModel parent)
        {
            m_data = fileInfo;
            Parent = parent;
        }        
    }
}
