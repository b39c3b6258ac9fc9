using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Node in a file/directory tree; identity is defined by Name, FileType and FullName only.
    /// </summary>
    public class FileData
    {
        /// <summary>
        /// The name of the file or directory.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The full path to the directory/file, including the file name if it is a file.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// The type of file -- can be a file or a directory.
        /// </summary>
        public FileType FileType { get; set; }

        /// <summary>
        /// True if this object is representing a file instead of a directory.
        /// </summary>
        public bool IsFile { get; set; }

        /// <summary>
        /// The date the file was last modified.
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// A list of child directories or files of this directory.
        /// </summary>
        public List<FileData> SubFiles { get; set; }

        /// <summary>
        /// The hash code of the directory's parent.
        /// </summary>
        public int ParentHashCode { get; set; }

        /// <summary>
        /// Constructs an initializes a new object of FileData.
        /// </summary>
        public FileData()
        {
            SubFiles = new List<FileData>();
            // IsFile is set independently of FileType, so the two may disagree; GetFiles and
            // GetDirectories filter on IsFile only.
            FileType = FileType.Directory;
            Name = string.Empty;
            FullName = string.Empty;
        }

        /// <summary>
        /// Returns a list of files from this directory.
        /// </summary>
        /// <returns></returns>
        public List<FileData> GetFiles()
        {
            List<FileData> files = new List<FileData>();

            // SubFiles is publicly settable to null; this check then yields an empty list instead
            // of throwing.
            if (SubFiles != null)
            {
                files = SubFiles.Where(n => n.IsFile).ToList();
            }

            return files;
        }

        /// <summary>
        /// Returns a list of directories from this directory.
        /// </summary>
        /// <returns></returns>
        public List<FileData> GetDirectories()
        {
            List<FileData> files = new List<FileData>();

            if (SubFiles != null)
            {
                files = SubFiles.Where(n => !n.IsFile).ToList();
            }

            return files;
        }

        /// <summary>
        /// Tests an object for equalness to another.
        /// </summary>
        /// <param name="obj">The object to test.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            FileData otherFileData = obj as FileData;

            if (otherFileData == null)
            {
                return false;
            }

            // IsFile, ModifiedDate, children and ParentHashCode are ignored, so two nodes with
            // different contents or dates compare equal.
            bool isEqual = (this.Name == otherFileData.Name &&
                                this.FileType == otherFileData.FileType &&
                                this.FullName == otherFileData.FullName);

            return (isEqual);
        }

        /// <summary>
        /// Generates a hash code for the object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Throws NullReferenceException if Name or FullName was set to null, though Equals
            // tolerates nulls. Hashing mutable fields means a node changed after being added to a
            // hash set or dictionary key can no longer be found.
            int hash = this.Name.GetHashCode() ^
                       this.FileType.GetHashCode() ^
                       this.FullName.GetHashCode();

            return hash;
        }
    }
}
