using System;
using System.IO;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public partial class ExperimentViewModel
    {
        /// <summary>
        /// Shows a message box through the view; the default result is not used by the view's box.
        /// </summary>
        private MessageBoxCustomResult ShowMessageBox(string message, string caption, MessageBoxCustomButton button, MessageBoxCustomIcon icon, MessageBoxCustomResult defaultResult)
        {
            return ShowMessageBoxFunc(message, caption, button, icon);
        }

        /// <summary>
        /// Shows the add-experiment button again once a run has stopped.
        /// </summary>
        private void AddNewExpBtnEnable()
        {
            IsAddNewExpButtonVisible = true;
        }

        private bool m_isActionCommandDisabled;

        /// <summary>
        /// Whether this experiment can be saved now; never while its actions are disabled (user locked).
        /// </summary>
        public bool IsEnableSaveActionCommand
        {
            get
            {
                return !m_isActionCommandDisabled && SaveExperimentCommand.CanExecute(null);
            }
        }

        /// <summary>
        /// Whether the add/select-template button of the getting-started panel is shown; not while the
        /// actions are disabled (user locked).
        /// </summary>
        public bool IsAddSelectTemplateButtonVisible
        {
            get
            {
                return !m_isActionCommandDisabled && HideBody;
            }
        }

        /// <summary>
        /// Enables or disables the save and template actions of this experiment (user lock and unlock).
        /// </summary>
        private void ActionCommandForActiveExperiment(bool isEnabled)
        {
            m_isActionCommandDisabled = !isEnabled;
            RaisePropertyChanged(() => IsEnableSaveActionCommand);
            RaisePropertyChanged(() => IsAddSelectTemplateButtonVisible);
        }

        /// <summary>
        /// At application exit (compliance mode) the database record of this experiment is left as
        /// closing its tab leaves it: a writable experiment goes back to Draft.
        /// </summary>
        private void SaveAllReports()
        {
            if (m_complianceExperimentInfo != null && !m_complianceExperimentInfo.IsExperimentReadonly)
            {
                StorageManager.UpdateExperimentStatus(m_complianceExperimentInfo.ExperimentId, ExperimentStatus.Draft, ExperimentService.CurrentUserDetails);
            }
        }

        /// <summary>
        /// Keeps a copy of the experiment file at the given local path in the experiment download
        /// folder (compliance mode); a failure is only logged.
        /// </summary>
        private void BackUpExperiment(string localPath)
        {
            try
            {
                string backupPath = Path.Combine(StorageManager.GetExperimentDownloadFilePath(), Path.GetFileName(localPath));
                if (File.Exists(localPath) && string.Compare(Path.GetFullPath(localPath), Path.GetFullPath(backupPath), true) != 0)
                {
                    File.Copy(localPath, backupPath, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
    }
}
