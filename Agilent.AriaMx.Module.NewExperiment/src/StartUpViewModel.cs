/*
 * Backs the start-up panel where a new experiment's type and name are chosen. The constructor
 * fills the type list from a StartUpExperiment model and selects the first type. Each selection
 * change marks that type and publishes UpdateExperimentNameChangedEvent with a suggested name. The
 * handler subscribed in InitializeAggregateEvents turns that into ExperimentName unless the user
 * has typed a name of their own. Two flags shared by the ExperimentName setter and that handler
 * tell user edits apart from generated names. CreateExperimentCommand publishes the chosen name
 * and protocol, and a DisposeGettingStartedPanelEvent carrying this Key drops both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.NewExperiment
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class StartUpViewModel : QPCRViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Holds the current name and the available types; ExperimentName reads and writes its Name
        /// directly.
        /// </summary>
        private readonly StartUpExperiment m_startUpModel;
        private ExperimentType m_selectedExperiment;
        private double m_actualWidth;
        private ObservableCollection<ExperimentType> m_experiments;
        private SubscriptionToken m_updateExperimentNameChangedEventToken;
        private SubscriptionToken m_disposeGettingStartedPanelEventToken;
        private bool m_isPreferenceExperimentName;
        /// <summary>
        /// Set when the name changes while m_isChangeType is false, that is from outside the name
        /// handler; while it is set and the name is non-empty, generated names no longer overwrite
        /// it.
        /// </summary>
        private bool m_isExperimentNameEditedByUser;
        /// <summary>
        /// True only while the name handler itself assigns ExperimentName, so that assignment is
        /// not counted as a user edit.
        /// </summary>
        private bool m_isChangeType;
        #endregion

        #region Constructors and Finalizers

        [ImportingConstructor]
        public StartUpViewModel(
            IEventAggregator eventAggregator,
            IExperimentService experimentService
            )
            : base(eventAggregator, experimentService)
        {
            m_startUpModel = new StartUpExperiment();
            m_experiments = new ObservableCollection<ExperimentType>(m_startUpModel.AvalailbleTypes);
            // Written to the model rather than through the property, so the default name does not
            // count as a user edit.
            m_startUpModel.Name = experimentService.DefaultName;
            // Assigning through the property marks the first type as selected and publishes the
            // name it suggests; it throws if no types are available.
            SelectedExperiment = Experiments.First();
        }

        #endregion

        #region Public Interface

        #region Commands

        public ICommand CreateExperimentCommand { get; private set; }

        #endregion

        #region Properties

        public string ExperimentName
        {
            get { return m_startUpModel.Name; }
            set
            {
                if (value == m_startUpModel.Name) { return; }
                m_startUpModel.Name = value;
                if (!m_isChangeType) m_isExperimentNameEditedByUser = true;
                RaisePropertyChanged(() => ExperimentName);
            }
        }

        public ExperimentType SelectedExperiment
        {
            get { return m_selectedExperiment; }
            set
            {
                // Reference comparison, so reselecting the current type neither re-marks the list
                // nor publishes a new suggested name.
                if (value == m_selectedExperiment) { return; }

                m_selectedExperiment = value;
                // Every flag is cleared before the new one is set, so only the new type is left
                // marked as selected.
                foreach (var exp in Experiments) exp.IsSelected = false;

                m_selectedExperiment.IsSelected = true;
                // Raised for the whole collection so views bound to it re-read the items after
                // their IsSelected flags change.
                RaisePropertyChanged(() => Experiments);
                RaisePropertyChanged(() => SelectedExperiment);

                // The suggested name follows the type as the user preferences ask.
                var preference = new UserPreferenceConfiguration();
                // The payload carries this view model's Key, the suggested name and whether custom
                // names are configured; that second value decides which format the name handler
                // uses.
                m_eventAggregator.GetEvent<UpdateExperimentNameChangedEvent>().Publish(new KeyValuePair<string, Tuple<string, bool>>(Key,
                    Tuple.Create(preference.GetSuggestedName(null, LocalizationManager.Experiment), preference.IsCustomExperimentProjectNameType)));
            }
        }

        public ObservableCollection<ExperimentType> Experiments
        {
            get { return m_experiments; }
        }

        public double ActualWidthInContainer
        {
            get { return m_actualWidth; }
            set
            {
                if (m_actualWidth == value) { return; }
                m_actualWidth = value;
                // Each type gets half the container width, e.g. 640 gives 320 each; this property
                // raises no change notification of its own.
                foreach (var exp in m_startUpModel.AvalailbleTypes)
                    exp.ActualWidth = value / 2;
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
        #endregion

        #endregion

        #region Overrides

        protected override void InitializeCommands()
        {

            // Publishes the trimmed name and the selected type's Protocol under this Key; the
            // command can run only when the name is not blank after trimming, so a name of only
            // spaces disables it.
            CreateExperimentCommand = new RelayCommand(
                n => m_eventAggregator.GetEvent<CreateNewExperimentEvent>().Publish(
                    new KeyValuePair<string, NewExperimentOptions>(this.Key,
                                                                   new NewExperimentOptions
                                                                   {
                                                                       ExperimentName = ExperimentName.Trim(),
                                                                       ExperimentType = SelectedExperiment.Protocol
                                                                   })),
                                                                (n) => !String.IsNullOrEmpty(ExperimentName.Trim()));
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // The subscription has no filter, so the handler runs for every publication of the
            // event whatever key it carries, and it always builds the name from this instance's
            // SelectedExperiment and Key.
            m_updateExperimentNameChangedEventToken = m_eventAggregator.GetEvent<UpdateExperimentNameChangedEvent>().Subscribe(
                n =>
                {
                    IsPreferenceExperimentName = true;
                    // A non-empty name the user typed is kept; a name emptied by the user counts
                    // as not edited again and is regenerated below.
                    if (m_isExperimentNameEditedByUser && !ExperimentName.Equals(string.Empty)) return;
                    m_isChangeType = true;
                        // Just to avoid setting m_isExperimentNameEditedByUser true for combobox event
                    if (ExperimentName.Equals(string.Empty)) m_isExperimentNameEditedByUser = false;
                    // Item2 is the custom-name flag: when true the type name leads, e.g. type "A",
                    // suggestion "B" and Key "K" give "A B K", and an empty type name leaves " B
                    // K", which TrimStart turns into "B K".
                    if (n.Value.Item2)
                    {
                        if (string.IsNullOrEmpty(n.Value.Item1))
                        {
                            ExperimentName = string.Format("{0} {1}", SelectedExperiment.Name, Key).TrimStart();
                        }
                        else
                        {
                            ExperimentName = string.Format("{0} {1} {2}", SelectedExperiment.Name, n.Value.Item1, Key).TrimStart();
                        }
                    }
                    else
                    {
                        // Without the flag the type name is left out: suggestion "B" and Key "K"
                        // give "B K"; there is no TrimStart here, so an empty suggestion leaves "
                        // K".
                        ExperimentName = string.Format("{0} {1}", n.Value.Item1, Key);
                    }
                    // Reset so later assignments from the view count as user edits again.
                    m_isChangeType = false;
                }, ThreadOption.UIThread, true);

            // Filtered on this Key, so only this panel's own dispose event removes both
            // subscriptions.
            m_disposeGettingStartedPanelEventToken = m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().Subscribe(delegate(string n)
            {
                UnsubscribeEventAggregatorEvents();
            }, ThreadOption.UIThread, true, n => n == Key);
        }
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator != null)
            {
                // Unsusbscribing our events
                if (m_updateExperimentNameChangedEventToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateExperimentNameChangedEvent>().
                        Unsubscribe(m_updateExperimentNameChangedEventToken);
                    // Tokens are cleared so that calling this again does nothing for these two
                    // events.
                    m_updateExperimentNameChangedEventToken = null;
                }

                if (m_disposeGettingStartedPanelEventToken != null)
                {
                    m_eventAggregator.GetEvent<DisposeGettingStartedPanelEvent>().
                        Unsubscribe(m_disposeGettingStartedPanelEventToken);
                    m_disposeGettingStartedPanelEventToken = null;
                }
            }
        }

        #endregion
    }
}
