/*
 * Entry for the archive database combo box: either wraps a DatabaseInfo and shows its name, or,
 * built empty, carries display text and a UserAction for the view model to invoke.
 */
using Agilent.AriaMx.Infrastructure;
using System;


namespace Agilent.AriaMx.Module.Archiving
{
    public class ComboBoxItem
    {
        internal DatabaseInfo ArchiveDatabase { get; private set; }
        internal Action UserAction { get; set; }
        private string m_displayText = string.Empty;
        public string DisplayText
        {
            get { return m_displayText; }
            internal set
            {
                if(m_displayText != value)
                {
                    m_displayText = value;
                }
            }
        }
        public ComboBoxItem(){}
        /// <summary>
        /// A null DatabaseInfo leaves ArchiveDatabase null and DisplayText empty, like the
        /// parameterless constructor.
        /// </summary>
        public ComboBoxItem(DatabaseInfo databaseInfo)
        {
            if(databaseInfo != null)
            {
                ArchiveDatabase = databaseInfo;
                DisplayText = databaseInfo.DatabaseName;
            }
        }

    }
}
