/*
 * Backs the panel that starts a project from several experiment files. The name starts as the
 * service's default, with the localized word for experiment swapped for the one for project. An
 * UpdateProjectNameChangedEvent then replaces the name with the published value plus this Key.
 * CreateExperimentCommand refuses while any experiment is unsaved and asks through
 * ShowMessageBoxFunc before other tabs are closed. It then releases instrument monitoring, closes
 * tabs down to the selected one and publishes the creation options. The protocol in those options
 * comes from GetExperimentType, which maps the type strings of the first item in Experiments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.NewExperiment.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class NewProjectViewModel : QPCRViewModelBase
    {
        #region Member Variables

        private string m_experimentName;
        private bool m_isPreferenceExperimentName;
        private SubscriptionToken m_updateProjectNameChangedToken;
        private SubscriptionToken m_disposeGettingStartedPanelEventToken;

        #endregion

        #region Constructors and Finalizers

        [ImportingConstructor]
        public NewProjectViewModel(
            IEventAggregator eventAggregator,
            IExperimentService experimentService
            )
            : base(eventAggregator, experimentService)
        {
            // Going through SetExperimentName also sets IsPreferenceExperimentName; the field is
            // assigned directly, so no ExperimentName change is raised here.
            m_experimentName = SetExperimentName(experimentService.DefaultName);
        }

        #endregion

        #region Public Interface

        #region Commands

        public ICommand CreateExperimentCommand { get; private set; }

        #endregion

        #region Properties

        public string ExperimentName
        {
            get { return m_experimentName; }
            set
            {
                if (value == m_experimentName) { return; }
                m_experimentName = value;
                RaisePropertyChanged(() => ExperimentName);
            }
        }

        public bool IsPreferenceExperimentName
        {
            get { return m_isPreferenceExperimentName; }
            set
            {
                if (m_isPreferenceExperimentName == value) { return; }
                m_isPreferenceExperimentName = value;
                RaisePropertyChanged(() => IsPreferenceExperimentName);
            }
        }

        public ProtocolType ExperimentType { get; set; }

        /// <summary>
        /// Gets or sets the experiments.
        /// </summary>
        ///
        /// <value>
        /// The experiments.
        /// </value>
        public ObservableCollection<ProjectItemData> Experiments { get; set; }


        /// <summary>
        /// Gets or sets the show message box function.
        /// </summary>
        ///
        /// <value>
        /// The show message box function.
        /// </value>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult>
            ShowMessageBoxFunc { get; set; }

        #endregion

        #endregion

        #region Overrides

        protected override void InitializeCommands()
        {
            CreateExperimentCommand = new RelayCommand(
                delegate(object n)
                {
                    // Any unsaved experiment stops creation; if ShowErrorMessageAction is unset,
                    // the command does nothing at all.
                    if (m_experimentService.TotalUnsavedExperiments() > 0)
                    {
                        if (this.ShowErrorMessageAction != null)
                        {
                            ShowErrorMessageAction(LocalizationManager.QualificationUIUnsavedExperimentsOpen);
                        }
                    }
                    else
                    {
                        // More than one open experiment means tabs will be closed, so the user
                        // must confirm; the message also mentions releasing the monitor when an
                        // experiment is running.
                        if (m_experimentService.Count > 1)
                        {
                            var message = (m_experimentService.RunningExperimentKey == null)
                                              ? LocalizationManager.QualificationUICloseTabsMessage
                                              : LocalizationManager.GetLocalizedString(
                                                  "CloseTabsAndReleaseMonitorMessage");
                            // Called without a null check, so ShowMessageBoxFunc must be assigned
                            // before the command runs with several experiments open.
                            var result = ShowMessageBoxFunc(
                                message,
                                LocalizationManager.QualificationUICloseTabsTitle, MessageBoxCustomButton.OKCancel,
                                MessageBoxCustomIcon.Warning);
                            // Cancel, or any result other than OK, leaves everything open and
                            // publishes nothing.
                            if (result != MessageBoxCustomResult.OK)
                                return;
                        }

                        // The three events go out in this order: release monitoring of the running
                        // experiment, close every tab except the selected one, then create the
                        // project.
                        if(m_experimentService.RunningExperimentKey != null)
                            m_eventAggregator.GetEvent<ReleaseInstrumentMonitoringEvent>().Publish(m_experimentService.RunningExperimentKey);
                        m_eventAggregator.GetEvent<CloseTillSingleExperimentEvent>().Publish(m_experimentService.SelectedExperimentKey);
                        // The options carry the trimmed name, the protocol from GetExperimentType
                        // and only the items whose IsValid is true; Experiments must be non-null
                        // here because Where is called on it.
                        m_eventAggregator.GetEvent<CreateNewExperimentEvent>().Publish(

                            new KeyValuePair<string, NewExperimentOptions>(this.Key,
                                                                            new NewMultipleExperimentsOptions
                                                                            {
                                                                                ExperimentName =
                                                                                    ExperimentName.Trim(),
                                                                                ExperimentType = GetExperimentType,
                                                                                ExperimentFiles =
                                                                                    Experiments.Where(
                                                                                        item => item.IsValid).ToList()
                                                                            }));
                    }
                },
                (n) => !String.IsNullOrEmpty(ExperimentName.Trim()));
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // No key filter: any publication renames this panel to the published value plus its
            // own Key, e.g. "P" and Key "K" give "P K", overwriting a typed name.
            m_updateProjectNameChangedToken = m_eventAggregator.GetEvent<UpdateProjectNameChangedEvent>().Subscribe(
                delegate(KeyValuePair<string, string> n)
                {
                    IsPreferenceExperimentName = true;
                    ExperimentName = string.Format("{0} {1}", n.Value, Key);
                }, ThreadOption.UIThread, true);

            // Filtered on this Key, so only this panel's own dispose event unsubscribes it.
            m_disposeGettingStartedPanelEventToken = m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Subscribe(delegate(string n)
            {
                UnsubscribeEventAggregatorEvents();
            }, ThreadOption.UIThread, true, n => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            // Unsusbscribing our events
            if (m_updateProjectNameChangedToken != null)
            {
                m_eventAggregator.GetEvent<UpdateProjectNameChangedEvent>().Unsubscribe(m_updateProjectNameChangedToken);
                // Tokens are cleared so a repeated call skips these Unsubscribe calls.
                m_updateProjectNameChangedToken = null;
            }

            if (m_disposeGettingStartedPanelEventToken != null)
            {
                m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Unsubscribe(m_disposeGettingStartedPanelEventToken);
                m_disposeGettingStartedPanelEventToken = null;
            }
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Public despite its region, and as a side effect it turns on IsPreferenceExperimentName.
        /// Every occurrence of the localized experiment word is replaced, e.g. "Experiment 1"
        /// becomes "Project 1" when those strings are "Experiment" and "Project".
        /// </summary>
        public string SetExperimentName(string experimentName)
        {
            IsPreferenceExperimentName = true;
            return experimentName.Replace(LocalizationManager.Experiment, LocalizationManager.Project);
        }

        public ProtocolType GetExperimentType
        {
            get
            {
                // Select is deferred, so each Count() and First() below enumerates Experiments
                // again; a null or empty collection yields empty strings for both values.
                var newExperimentTypes = (Experiments != null ? Experiments.Select(x => x.NewExperimentType) : null);
                var newExperimentSubTypes = (Experiments != null ? Experiments.Select(x => x.NewExperimentSubType) : null);
                // if a user ever is able to select two different types on the same view model, we would need to replace First() with a for loop or something else
                var experimentType = newExperimentTypes != null && newExperimentTypes.Count() > 0 ? newExperimentTypes.First() : string.Empty;   
                var experimentSubType = newExperimentSubTypes != null && newExperimentSubTypes.Count() > 0 ? newExperimentSubTypes.First() : string.Empty;
                
                // Stays NULL for any type string not listed below, including null, and for Allele
                // Discrimination or Quantitative PCR with a subtype not listed.
                var experimentTypeToCreate = ProtocolType.NULL;
                switch (experimentType)
                {
                    case "Allele Discrimination":
                        if (experimentSubType.Equals("DNA Binding Dye (With HRM)") == true) experimentTypeToCreate = ProtocolType.Discretionary3Step;
                        else if (experimentSubType.Equals("Fluorescence Probe") == true) experimentTypeToCreate = ProtocolType.Discretionary2Step;
                        break;
                    // Mapped without looking at the subtype.
                    case "DNA Binding Dye":
                        experimentTypeToCreate =  ProtocolType.QuantitativePCR3Step;
                        break;
                    case "Quantitative PCR":
                        // E.g. "Quantitative PCR" with subtype "Fluorescence Probe" gives
                        // QuantitativePCR2Step, while with "DNA Binding Dye" it gives the same
                        // QuantitativePCR3Step as the plain dye case.
                        if (experimentSubType.Equals("DNA Binding Dye") == true) experimentTypeToCreate = ProtocolType.QuantitativePCR3Step;
                        else if (experimentSubType.Equals("Fluorescence Probe") == true) experimentTypeToCreate = ProtocolType.QuantitativePCR2Step;
                        break;
                    case "Comparative Quantitation":
                        experimentTypeToCreate = ProtocolType.ComparativeQuantitation;
                        break;
                    case "User Defined":
                        experimentTypeToCreate = ProtocolType.UserDefined;
                        break;
                }
                return experimentTypeToCreate;
            }
        }
        #endregion
    }
}
