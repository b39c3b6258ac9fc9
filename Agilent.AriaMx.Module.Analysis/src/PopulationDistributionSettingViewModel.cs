/*
 * A view model for a population distribution settings panel, created fresh per import on top of a
 * shared plots-control base. It subscribes to population distribution results filtered by its own
 * Key. For each result it copies the result text and distinct percentage, and colours a progress
 * bar green for "Pass" and red otherwise. Setting IsLocked publishes the lock state with the Key.
 * The reset command selects the whole plate selection, turns off replicate use and publishes a
 * reset event for the Key.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Windows.Media;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PopulationDistributionSettingViewModel : PlotsControlViewModelBase
    {
        #region Private Fields

        private bool m_isLocked;
        private double m_distinctPercentage;
        private string m_result;
        private SubscriptionToken m_updatePopulationDistributionResultToken;
        private RelayCommand m_resetSettingCommand;
        private bool m_showSettings;
        private Brush m_progresBarColor;

        /// <summary>
        /// Fixed brushes picked by the result handler: green for "Pass", red for any other text,
        /// including null.
        /// </summary>
        private Brush m_passColor = Brushes.Green;
        private Brush m_checkColor = Brushes.Red;

        #endregion Private Fields

        #region Constructor

        [ImportingConstructor]
        public PopulationDistributionSettingViewModel(IEventAggregator eventAggregator,
            IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        #endregion Constructor

        #region Public Properties

        public bool IsLocked
        {
            get { return m_isLocked; }
            set
            {
                // The early return on an unchanged value keeps a repeated set from raising
                // PropertyChanged or publishing the status event a second time.
                if (m_isLocked == value) return;
                m_isLocked = value;
                RaisePropertyChanged(() => IsLocked);
                if (m_eventAggregator != null)
                {
                    // Listeners receive the Key paired with the new lock state, so they can tell
                    // which panel changed.
                    m_eventAggregator.GetEvent<UpdateAnalysisSettingStatusEvent>().Publish(new System.Collections.Generic.KeyValuePair<string,bool>(Key, value));
                }
            }
        }

        public double DistinctPercentage
        {
            get { return m_distinctPercentage; }
            set
            {
                if (m_distinctPercentage == value) return;
                m_distinctPercentage = value;
                RaisePropertyChanged(() => DistinctPercentage);
            }
        }

        public string Result
        {
            get { return m_result; }
            set
            {
                if (m_result == value) return;
                m_result = value;
                RaisePropertyChanged(() => Result);
            }
        }

        #endregion Public Properties

        #region Command

        public ICommand ResetCommand
        {
            get
            {
                // The command is built on first read and then reused; only an action is supplied,
                // and that action ignores the command parameter.
                if (m_resetSettingCommand == null)
                {
                    m_resetSettingCommand = new RelayCommand((p) =>
                        {
                            Reset();
                        });
                }
                return m_resetSettingCommand;
            }
        }

        #endregion Command

        public bool ShowSettings
        {
            get { return m_showSettings; }
            set
            {
                if (m_showSettings == value) return;
                m_showSettings = value;
                RaisePropertyChanged(() => ShowSettings);
            }
        }

        /// <summary>
        /// This is a plain auto-property with no change notification, so bindings see only the
        /// value present when they read it.
        /// </summary>
        public bool Enabled { get; set; }

        public Brush ProgressBarColor
        {
            get { return m_progresBarColor; }
            set
            {
                if (m_progresBarColor == value) return;
                m_progresBarColor = value;
                RaisePropertyChanged(() => ProgressBarColor);
            }
        }

        #region Protected Methods

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();
            // Quick quantitative PCR runs force the panel locked, which also publishes the lock
            // status; other protocols leave the lock state as it was.
            if (PlateRunScreenSetModel != null && PlateRunScreenSetModel.CurrentProtocolType == Configuration.ProtocolType.QuantitativePCR_Quick)
            {
                IsLocked = true;
            }
            // Settings are visible only in internal mode, while selection and enabling apply
            // whatever the protocol is.
            ShowSettings = ApplicationConfigurations.IsInternalMode;
            IsSelected = true;
            Enabled = true;
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // With no aggregator nothing is subscribed, and the token stays null.
            if (m_eventAggregator == null) return;
            // The handler runs on the UI thread and is kept alive by a strong reference. The
            // filter admits only payloads whose Key equals this panel's Key.
            m_updatePopulationDistributionResultToken = m_eventAggregator.GetEvent<UpdatePopulationDistributionResultEvent>().Subscribe((n) =>
                {
                    Result = n.Value.Result;
                    DistinctPercentage = n.Value.DistinctPercentage;
                    // Example: a Result of "Pass" gives the green brush, while "Fail" or any other
                    // spelling, including a different case, gives red.
                    ProgressBarColor = Result == "Pass" ? m_passColor : m_checkColor;
                }, ThreadOption.UIThread, true, (n) => n.Key == Key);

        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator == null) return;
            // Clearing the token after unsubscribing makes any later call skip this block.
            if (m_updatePopulationDistributionResultToken != null)
            {
                m_eventAggregator.GetEvent<UpdatePopulationDistributionResultEvent>().Unsubscribe(
                    m_updatePopulationDistributionResultToken);
                m_updatePopulationDistributionResultToken = null;
            }
        }

        #endregion Protected Methods

        #region Private Method

        private void Reset()
        {
            // The entire plate selection is selected before the analysis criteria are changed.
            m_plateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.SelectAll(true);

            // Replicate use is turned off only when both the analysis screen model and its
            // criteria exist.
            if (m_plateRunScreenSetModel.AnalysisScreenModel != null
                && m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null)
            {
                m_plateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates = false;
            }

            if (m_eventAggregator != null)
            {
                // The reset event carries only this panel's Key as its payload.
                m_eventAggregator.GetEvent<ResetAnalysisSettingEvent>().Publish(Key);
            }
        }

        #endregion Private Method
    }
}
