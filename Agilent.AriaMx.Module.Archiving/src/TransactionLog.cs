/*
 * Holds one experiment's archive and restore record, with a visibility flag that data-bound views
 * can watch through Prism's change notification.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Archiving
{
    public class TransactionLog : NotificationObject
    {
        #region Declarations

        private bool m_isVisible;

        #endregion

        #region Properties

        /// <summary>
        /// These auto-properties raise no change notification, so bound views miss updates made
        /// after binding.
        /// </summary>
        public string ExperimentId { get; set; }
        public string ExperimentName { get; set; }
        public string PrimaryDatabaseName { get; set; }
        public string ArchiveDatabaseName { get; set; }
        public string RestoreDatabaseName { get; set; }
        public DateTime? ArchiveDateTime { get; set; }
        public DateTime? RestoreDateTime { get; set; }

        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                if (m_isVisible != value)
                {
                    m_isVisible = value;
                }
                // Runs on every assignment, even when the value is unchanged, so listeners are
                // notified on each set.
                RaisePropertyChanged(() => IsVisible);
            }
        }

        #endregion
    }
}
