/*
 * A MEF-exported view model that keeps an editable experiment name, seeded from the service's
 * default name with one localized word swapped. Its command checks the experiment service,
 * optionally asks the user to confirm, then publishes events. It releases instrument monitoring
 * when an experiment is running, and asks for all tabs but the selected experiment to be closed.
 * It also listens for project-name updates and for a dispose signal that matches its own Key,
 * which removes both subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.ImportFromLimsFile.ViewModels
{
    /// <summary>
    /// NonShared gives every import its own instance, so each panel has separate subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ImportFromLimsFileViewModel : QPCRViewModelBase
    {
        private string m_experimentName;

        private bool m_isPreferenceExperimentName;

        private SubscriptionToken m_updateProjectNameChangedToken;

        private SubscriptionToken m_disposeGettingStartedPanelEventToken;

        [ImportingConstructor]
        public ImportFromLimsFileViewModel(IEventAggregator eventAggregator, IExperimentService experimentService)
            : base(eventAggregator, experimentService)
        {
            // SetExperimentName also sets IsPreferenceExperimentName to true as a side effect.
            m_experimentName = SetExperimentName(experimentService.DefaultName);
        }

        public ICommand CreateExperimentCommand { get; private set; }

        public string ExperimentName
        {
            get
            {
                return m_experimentName;
            }

            set
            {
                // Skipping equal values keeps PropertyChanged from firing when nothing changed.
                if (value == m_experimentName)
                    return;
                m_experimentName = value;
                RaisePropertyChanged(() => ExperimentName);
            }
        }

        public bool IsPreferenceExperimentName
        {
            get { return m_isPreferenceExperimentName; }
            set
            {
                if (m_isPreferenceExperimentName == value)
                    return;
                m_isPreferenceExperimentName = value;
                RaisePropertyChanged(() => IsPreferenceExperimentName);
            }
        }

        public ObservableCollection<ProjectItemData> Experiments { get; set; }
        /// <summary>
        /// This must be assigned before the command runs with more than one experiment open,
        /// because it is invoked without a null check.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

        protected override void InitializeCommands()
        {
            // CanExecute trims the name, so a name of only spaces disables the command.
            // ExperimentName must not be null here.
            CreateExperimentCommand = new RelayCommand(n =>
            {
                // Unsaved work is checked first, so the user sees no dialog and nothing is closed
                // or released.
                if (m_experimentService.TotalUnsavedExperiments() > 0)
                {
                    ShowErrorMessageAction?.Invoke(Localization.LocalizationManager.QualificationUIUnsavedExperimentsOpen);
                    return;
                }

                // With exactly one experiment open there is nothing extra to close, so no
                // confirmation is asked.
                if (m_experimentService.Count > 1)
                {
                    string closeTabsMessage = m_experimentService.RunningExperimentKey == null ? Localization.LocalizationManager.QualificationUICloseTabsMessage : Localization.LocalizationManager.GetLocalizedString("CloseTabsAndReleaseMonitorMessage");
                    var result = ShowMessageBoxFunc(closeTabsMessage, Localization.LocalizationManager.QualificationUICloseTabsTitle, MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Information);
                    // Any answer other than OK, such as Cancel, leaves everything open.
                    if (result != MessageBoxCustomResult.OK)
                        return;
                }

                if (m_experimentService.RunningExperimentKey != null)
                {
                    // Monitoring is released before the close request is published.
                    m_eventAggregator.GetEvent<ReleaseInstrumentMonitoringEvent>().Publish(m_experimentService.RunningExperimentKey);
                }

                m_eventAggregator.GetEvent<CloseTillSingleExperimentEvent>().Publish(m_experimentService.SelectedExperimentKey);
            }, n => !string.IsNullOrEmpty(ExperimentName.Trim()));
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Passing true keeps a strong reference to the handler, so it stays alive until
            // explicitly unsubscribed.
            m_updateProjectNameChangedToken = m_eventAggregator.GetEvent<UpdateProjectNameChangedEvent>().Subscribe(n =>
            {
                IsPreferenceExperimentName = true;
                // A payload Value of "Plate" with Key "3" gives "Plate 3".
                ExperimentName = string.Format("{0} {1}", n.Value, Key);
            }, ThreadOption.UIThread, true);

            // The filter lets only a dispose event whose payload equals this Key tear down this
            // instance's subscriptions.
            m_disposeGettingStartedPanelEventToken = m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Subscribe(n =>
            {
                UnsubscribeEventAggregatorEvents();
            }, ThreadOption.UIThread, true, n => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Clearing each token after unsubscribing makes repeat calls do nothing.
            if (m_updateProjectNameChangedToken != null)
            {
                m_eventAggregator.GetEvent<UpdateProjectNameChangedEvent>().Unsubscribe(m_updateProjectNameChangedToken);
                m_updateProjectNameChangedToken = null;
            }

            if (m_disposeGettingStartedPanelEventToken != null)
            {
                m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Unsubscribe(m_disposeGettingStartedPanelEventToken);
                m_disposeGettingStartedPanelEventToken = null;
            }
        }

        public string SetExperimentName(string experimentName)
        {
            IsPreferenceExperimentName = true;
            // Replace swaps every case-sensitive occurrence, and it throws if experimentName is
            // null.
            return experimentName.Replace(Localization.LocalizationManager.Experiment, Localization.LocalizationManager.Project);
        }
    }
}
