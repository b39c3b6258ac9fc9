using Agilent.AriaMx.CommonControls;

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
    }
}
