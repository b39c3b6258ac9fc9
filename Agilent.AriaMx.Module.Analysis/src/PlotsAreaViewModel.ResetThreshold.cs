/*
 * Resets fluorescence thresholds on the amplification plots while a progress indicator is shown,
 * then reports any failures. A three-argument ResetThreshold overload does the work on the UI
 * dispatcher, and the message list it returns drives the error handling in the finally block. The
 * progress indicator is hidden on every exit path, including the early return and exceptions.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.Generic;
using Agilent.AriaMx.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Agilent.AriaMx.Module.Analysis
{
    public partial class PlotsAreaViewModel : PlotsControlViewModelBase, IAddPowerPointSlide
    {
        #region Threshold

        private void ResetThreshold(ResetMode resetMode)
        {
             List<string> errorMessageInfoList = new List<string>();
             string errorMessageDetail = null;
             StringBuilder errorMessageLine = null;
             try
             {
                 // Dispatcher.Invoke with Send priority blocks until the progress message is
                 // published on the UI thread, so it appears before the reset work starts.
                 Application.Current.Dispatcher.Invoke(() => m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(new ProgressData { Text = LocalizationManager.Resetting, HideProgressPercentageBar = true }), System.Windows.Threading.DispatcherPriority.Send);
                 List<PlotsChildControlViewModel> ampPlotList = PlotCtrlList.Where(p => p.PlotType == Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots.AmpPlots).ToList();

                 if (ampPlotList == null || ampPlotList.Count == 0)
                 {
                     // Returning here still runs the finally block, which hides the progress bar
                     // and reports this message.
                     errorMessageInfoList.Add(string.Format("ampPlotList cannot be empty."));
                     return;
                 }

                 // First throws when no amplification plot is selected, and the catch turns that
                 // into the generic fluorescence error.
                 PlotsChildControlViewModel selectedAmpPlot = ampPlotList.Where(p => p.IsSelected).First();

                 // Background priority queues the reset behind pending UI work, but Invoke still
                 // waits, so the result list is assigned before finally runs. A null result is
                 // tolerated by the check in finally.
                 Application.Current.Dispatcher.Invoke(() => errorMessageInfoList = ResetThreshold(resetMode, ampPlotList, selectedAmpPlot), System.Windows.Threading.DispatcherPriority.Background);
             }
             catch (Exception ex)
             {
                 // Clearing drops any partial messages, so only the generic message is reported.
                 errorMessageInfoList.Clear();
                 errorMessageInfoList.Add(LocalizationManager.ResetThresholdFluorescenceErrorMessage);
             }
             finally
             {
                 m_eventAggregator.GetEvent<UpdateProgressBarEvent>().Publish(new ProgressData(false));

                 if (errorMessageInfoList != null && errorMessageInfoList.Count > 0)
                 {
                     // With several entries, the last one is treated as detail for the log only,
                     // and the rest become bullet lines. For example, [A, B, D] logs A, B and D,
                     // but the dialog lists only "- A" and "- B".
                     if (errorMessageInfoList.Count > 1)
                     {
                         errorMessageDetail = errorMessageInfoList.Last();
                         errorMessageInfoList.RemoveAt(errorMessageInfoList.Count - 1);

                         errorMessageLine = new StringBuilder();
                         foreach (var errorMessage in errorMessageInfoList)
                         {
                             errorMessageLine.AppendFormat("- {0}{1}", errorMessage, Environment.NewLine);
                         }

                         Logger.LogToTemp(string.Format("{0} - {1}: {2}{3}{4}", PLOTS_AREA_VIEW_MODEL_CS, "ResetThreshold", Environment.NewLine, errorMessageLine.ToString(), errorMessageDetail));
                         ShowMessageBoxFunc(string.Format("{0}{1}{2}{3}{4}{5}", LocalizationManager.ResetThresholdFluorescenceErrorMessage, Environment.NewLine, Environment.NewLine, LocalizationManager.ResetThresholdFluorescenceErrorPlotsMessage, Environment.NewLine, errorMessageLine.ToString()), LocalizationManager.Error, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                     }
                     else
                     {
                         // A single entry goes to the log, but the user sees only the generic
                         // message.
                         Logger.LogToTemp(string.Format("{0} - {1}: {2}", PLOTS_AREA_VIEW_MODEL_CS, "ResetThreshold", errorMessageInfoList.First()));
                         ShowMessageBoxFunc(LocalizationManager.ResetThresholdFluorescenceErrorMessage, LocalizationManager.Error, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                     }
                     errorMessageInfoList.Clear();
                     errorMessageInfoList = null;
                 }
             }
        }
        #endregion
    }
}
