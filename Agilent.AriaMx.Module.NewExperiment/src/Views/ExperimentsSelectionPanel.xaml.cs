/*
 * Code-behind for the panel that lists the experiments chosen for a project. When MEF imports the
 * view model, the setter makes it the DataContext and gives it four callbacks. They are a
 * multi-select file dialog, a yes/no prompt for experiments already opened, a delete of the grid's
 * selection, and an OK/Cancel prompt for experiments with instrument warnings. When the event
 * aggregator is imported, the panel subscribes to UnsubscribeEventAggregatorEvents, and an event
 * carrying this view model's Key clears those callbacks and ends the subscription. Removing
 * experiments through the context menu, the Delete key or the trash button changes Experiments and
 * then refreshes the view model's validity state.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.NewExperiment.ViewModels;
using Microsoft.Practices.Prism.Events;
using System.Text;

namespace Agilent.AriaMx.Module.NewExperiment.Views
{
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public partial class ExperimentsSelectionPanel : UserControl
    {
        IEventAggregator m_eventAggregator;
        /// <summary>
        /// Holds the subscription token so the handler can unsubscribe itself; it is null once that
        /// has happened.
        /// </summary>
        SubscriptionToken m_unsubscribeEventAggregatorToken = null;

        [Import]
        public IEventAggregator EventAggregator
        {
            set
            {
                this.m_eventAggregator = value;
                // Prism subscription on the UI thread that keeps a strong reference to the
                // handler, filtered so only events whose payload equals ViewModel.Key reach it.
                this.m_unsubscribeEventAggregatorToken =
                     this.m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(
                        (n) =>
                        {
                            if (null != ViewModel)
                            {
                                // Clearing the callbacks drops the view model's references to this
                                // panel's dialogs and message boxes.
                                this.ViewModel.AddNewExperimentsFunc = null;
                                this.ViewModel.AddSameExperimentFunc = null;
                                this.ViewModel.DeleteKeyFunc = null;
                                this.ViewModel.AddExperimentContainsErrorsFunc = null;
                            }

                            //Unregister
                            this.m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(
                                this.m_unsubscribeEventAggregatorToken);
                            this.m_unsubscribeEventAggregatorToken = null;
                        }, ThreadOption.UIThread, true,
                        n => n == ViewModel.Key);
            }
        }

        [Import]
        public ExperimentsSelectionPanelViewModel ViewModel
        {
            get
            {
                return DataContext as ExperimentsSelectionPanelViewModel;
            }
            set
            {
                DataContext = value;

                // Returns the chosen file paths, or null when the dialog is cancelled or closed.
                value.AddNewExperimentsFunc = () =>
                    {
                        Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                        dlg.Multiselect = true;
                        dlg.Filter = StorageData.s_fileDialogSingleExperimentOnlyFilter;
                        dlg.DefaultExt = StorageData.EXPERIMENT_EXT;

                        Nullable<bool> result = dlg.ShowDialog();
                        if ((result == true) && result.HasValue)
                        {
                            return dlg.FileNames;
                        }

                        return null;
                    };

                // Lists each given experiment's filename under the warning, one "- " line each,
                // and returns true only if the user answers Yes.
                value.AddSameExperimentFunc = (n) =>
                    {
                        var message = new StringBuilder();
                        message.AppendLine(LocalizationManager.GetLocalizedString("OpenSameExperimentWarning"));

                        foreach (var item in n)
                        {
                            message.Append("- ");
                            message.AppendLine(item.ExperimentFilename);
                        }

                        return (MessageBoxCustomResult.Yes ==
                            this.ShowMessageBox(message.ToString(), LocalizationManager.Title,
                            MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question));

                    };

                value.DeleteKeyFunc = () => DeleteExperiment();

                // Builds the filename header, one indented line per warning or error, a blank line
                // and the question, and returns true only on OK.
                value.AddExperimentContainsErrorsFunc = (item) =>
                    {
                        var message = new StringBuilder();
                        message.AppendLine(string.Format(LocalizationManager.GetLocalizedString("InstrumentErrorsWarningInMEA"), item.ExperimentFilename));
                        foreach (var error in item.InstrumentWarningsOrErrors)
                        {
                            message.AppendLine(string.Format("   - {0}", error));
                        }
                        message.AppendLine();
                        message.AppendLine(LocalizationManager.GetLocalizedString("AddInstrumentInMEAQuestion"));

                        return (MessageBoxCustomResult.OK ==
                            this.ShowMessageBox(message.ToString(), LocalizationManager.Title,
                            MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Question));
                    };
            }
        }

        public void DeleteExperiment()//It will be called from contextmenu about delete experiment
        {
            // With an empty list nothing is removed and the validity state is left as it is.
            if (ViewModel.Experiments.Count > 0)
            {
                // Walks the selection from the last index down, so each index read stays in range
                // if removals shrink SelectedItems; with three selected items it reads indices 2,
                // 1 and 0.
                for (int i = experimentsDataGrid.SelectedItems.Count; i > 0; i--)
                {
                    var expObject = experimentsDataGrid.SelectedItems[i - 1] as ProjectItemData;
                    ViewModel.Experiments.Remove(expObject);
                }

                // Validity is rechecked after the removals so that ShowValidMessage matches the
                // remaining experiments.
                ViewModel.CheckValidExperimentAfterRemove();
                ViewModel.ShowValidMessage = ViewModel.CheckExperimentIsNotValid();
            }
        }

       
        public ExperimentsSelectionPanel()
        {
            InitializeComponent();
        }

        private void DataGrid_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;//block drag drop
        }


        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DeleteExperiment();
        }

        private void TrashButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes only the single SelectedItem, and unlike DeleteExperiment it also passes
            // that item to MonitorLargeFileExperimentCounter.
            var selectedExperiment = experimentsDataGrid.SelectedItem as ProjectItemData;

            ViewModel.Experiments.Remove(selectedExperiment);
            ViewModel.MonitorLargeFileExperimentCounter(selectedExperiment);
            ViewModel.CheckValidExperimentAfterRemove();
            ViewModel.ShowValidMessage = ViewModel.CheckExperimentIsNotValid();

        }
    }
}
