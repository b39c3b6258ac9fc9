/*
 * Hosts the plate-run screen as a MEF-composed WPF control and hands its view model callbacks for
 * dialogs, so the view model can ask the user questions without creating windows itself. The view
 * model setter wires the message, abort, login and save-as delegates. Once all imports are set,
 * OnImportsSatisfied builds a default thermal profile view model, shares it with the embedded
 * thermal profile view, and subscribes to a self-removing event that clears those delegates again.
 * Every dialog here is modal and owned by the application's main window.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Win32;
using System.IO;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Module.PlateRun
{
    /// <summary>
    /// Interaction logic for PlateRunView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "PlateRunRegion")]
    public partial class PlateRunView : UserControl, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Holds the UnsubscribeEventAggregatorEvents subscription so the handler can remove
        /// itself. It is reset to null once that has happened.
        /// </summary>
        SubscriptionToken m_unsubscribeAggregateEventsToken = null;
        public PlateRunView()
        {
            InitializeComponent();
        }

        [Import]
        public IExperimentService ExperimentService { get; set; }


        [Import]
        public PlateRunViewModel ViewModel
        {
            // ViewModel is read back from DataContext, so it stays null until the setter below
            // runs.
            get { return DataContext as PlateRunViewModel; }
            set
            {
                // The setter dereferences value at once, so a null view model cannot be assigned.
                // Both message-box delegates point to the same ShowDialog method.
                DataContext = value;
                value.ShowMessageBox = ShowDialog;
                value.ShowMessageBoxFunc = ShowDialog;
                value.ShowAbortMessageBoxFunc = ShowAbortDialog;
                value.OpenUserLoginDialog = OpenUserLoginDialog;
                value.SaveAsExperimentFunction = ShowSaveExperimentDialog;
            }
        }

        [Import]
        public ThermalProfileControlView ThermalProfileControllerView
        {
            // The thermal profile view is stored as the container's content. The getter returns
            // null if that content is anything else.
            get { return this.thermalProfileContainer.Content as ThermalProfileControlView; }
            set { this.thermalProfileContainer.Content = value; }
        }

        [Import]
        public RawDataPlotsView RawDataPlotView
        {
            get { return this.RawDataPlotContainer.Content as RawDataPlotsView; }
            set { this.RawDataPlotContainer.Content = value; }
        }

        [Import]
        public IEventAggregator EventAggregator { get; set; }

        [Import]
        public ThermalProfileFactory ThermalProfileFactory { get; set; }

        /// <summary>
        /// MEF calls this after every import is set, so EventAggregator, ViewModel and
        /// ThermalProfileFactory can be used here.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // unsubscribe event aggregator
            m_unsubscribeAggregateEventsToken = EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>()
                .Subscribe((n) =>
                {
                    // The filter only lets events through whose payload equals this view model's
                    // Key, and it reads ViewModel at publish time. The true argument keeps a
                    // strong reference to the handler.
                    if (ViewModel != null)
                    {
                        ViewModel.ShowMessageBox = null;
                        ViewModel.ShowMessageBoxFunc = null;
                        ViewModel.OpenUserLoginDialog = null;
                        ViewModel.SaveAsExperimentFunction = null;
                        ViewModel.ThermalProfileCtrlViewModel = null;
                        ViewModel.ShowAbortMessageBoxFunc = null;
                    }

                    // Removing the subscription inside its own handler makes the teardown run at
                    // most once per view. Nulling the delegates above drops the view model's
                    // references back into this view.
                    EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeAggregateEventsToken);
                    m_unsubscribeAggregateEventsToken = null;
                    
                }, ThreadOption.UIThread, true, n => n == ViewModel.Key);


            // Both the factory and the thermal profile view must be present. The same vm instance
            // then goes to the plate-run view model and to the thermal view, so the two share one
            // state.
            if (ThermalProfileFactory != null && ThermalProfileControllerView != null)
            {
                var vm = ThermalProfileFactory.GetThermalProfile(ThermalProfileType.Default);
                ViewModel.ThermalProfileCtrlViewModel = vm;
                // The setup screen model is only copied when a screen set model already exists.
                // Otherwise the factory's default is kept.
                if (ViewModel.PlateRunScreenSetModel != null)
                {
                    ViewModel.ThermalProfileCtrlViewModel.ThermalProfileSetupScreenModel = ViewModel.PlateRunScreenSetModel.ThermalProfileSetupScreenModel;
                }
                ThermalProfileControllerView.ViewModel = vm;
            }
        }

        /// <summary>
        /// Common message box dialog
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="button"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public MessageBoxCustomResult ShowDialog(string message, string title, MessageBoxCustomButton button, MessageBoxCustomIcon icon)
        {
            var messagebox = new MessageBoxCustom(message, title, button, icon);
            // When this branch is taken, callers get OK without the user seeing anything.
            if (Application.Current.MainWindow is MessageDialog) // not to show double popup for in waitindicator for running experiment
                return MessageBoxCustomResult.OK;
            messagebox.Dialog.Owner = Application.Current.MainWindow;
            messagebox.ShowDialog();
            return messagebox.Result.DialogResult;
        }

        /// <summary>
        /// Asks whether to abort the run, with the choice to discard the data collected so far.
        /// </summary>
        /// <returns>The button pressed and whether the data is to be discarded</returns>
        private Tuple<MessageBoxCustomResult, bool> ShowAbortDialog()
        {
            var messagebox = new MessageBoxCustom(LocalizationManager.GetLocalizedString("AbortExperimentMessage"), LocalizationManager.GetLocalizedString("PlateRun"),
                MessageBoxCustomButton.AbortExperimentCancel, MessageBoxCustomIcon.Warning, true, LocalizationManager.GetLocalizedString("DiscardExperimentData"));
            messagebox.Dialog.Owner = Application.Current.MainWindow;
            messagebox.ShowDialog();
            // IsChecked carries the state of the discard-data checkbox shown with the abort
            // question.
            return Tuple.Create(messagebox.Result.DialogResult, messagebox.Result.IsChecked);
        }

        private bool OpenUserLoginDialog(string instrumentName, string instrumentIPAddress,
            LoginMode userLoginMode, bool isLoggedInUserInfoChanged)
        {
            var userLogin = new Module.Communication.UserLoginView();
            userLogin.ViewModel.Initialize(instrumentName, instrumentIPAddress, userLoginMode, isLoggedInUserInfoChanged);

            userLogin.Owner = Application.Current.MainWindow;
            userLogin.ShowDialog();

            // DialogResult is a nullable bool. Only true counts as OK, so closing the window or
            // getting false both return false.
            bool isOkClicked = false;
            if(userLogin.DialogResult == true)
            {
                isOkClicked = true;
            }

            userLogin = null;
            return isOkClicked;

        }

        /// <summary>
        /// Common dialog for saving experiment as a file
        /// </summary>
        private string ShowSaveExperimentDialog()
        {
            var sfd = new SaveFileDialog();
            // The dialog starts with the currently selected experiment's name as the file name.
            sfd.FileName = ExperimentService.SelectedExperimentName;
            sfd.Filter = StorageData.s_fileDialogSingleExperimentOnlyFilter;
            sfd.DefaultExt = StorageData.EXPERIMENT_EXT;

            if (sfd.ShowDialog() == true)
            {

                // The limit counts the name without its extension. For example, with a
                // 95-character name and a Yes answer, the first 90 characters are kept, joined to
                // the chosen folder, and the default extension is added. A No answer returns null,
                // just like cancelling.
                if (Path.GetFileNameWithoutExtension(sfd.SafeFileName).Length > 90)

                {
                    var result = this.ShowMessageBox(string.Format(LocalizationManager.MaxLengthOfExperimentFilenameMessage, 90), LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Error);
                    if (result == MessageBoxCustomResult.Yes)

                    {

                        string tempsfdfilename = Path.GetFileNameWithoutExtension(sfd.SafeFileName).Substring(0, 90);
                        return string.Format("{0}\\{1}", Path.GetDirectoryName(sfd.FileName), tempsfdfilename).AddDefaultFileExtension(sfd.DefaultExt);

                    }

                    else

                    {

                        return null;

                    }

                }
                // A name within the limit is returned as the full chosen path, passed through
                // AddDefaultFileExtension with the experiment extension.
                return sfd.FileName.AddDefaultFileExtension(sfd.DefaultExt);
            }

            // Null tells the caller that no file was chosen.
            return null;
        }
    }
}
