/*
 * Base view model that ties a view model to one experiment through a string Key and to the Prism
 * event aggregator. The constructors chain from simplest to fullest. Every overload first runs
 * InitializeCommands, then InitializeAggregateEvents when an aggregator is given, then sets Key
 * from the experiment service, and finally stores the container. Because the aggregate hook runs
 * before Key and the container are assigned, its filters and handlers must read them at event
 * time, as the lambdas here do. Publishing UnsubscribeEventAggregatorEvents with this instance's
 * Key makes it drop its own subscriptions.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.Localization;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Generic View Model that supports PRISM event aggregate, command and experiments
    /// </summary>
    public abstract class GenericViewModelBase : NotificationObject
    {
        #region Protected Members

        protected IEventAggregator m_eventAggregator;
        protected IExperimentService m_experimentService;
        protected IExperimentsContainer m_experimentContainer;

        #endregion

        #region Private Members

        /// <summary>
        /// Token for the unsubscribe-request subscription. It is cleared after unsubscribing, so a
        /// later call skips the removal.
        /// </summary>
        private SubscriptionToken m_unsubscribeToken;

        #endregion

        #region Constructor

        public GenericViewModelBase()
        {
            InitializeCommands();
        }

        public GenericViewModelBase(IEventAggregator eventAggregator) : this()
        {
            m_eventAggregator = eventAggregator;
            InitializeAggregateEvents();
        }

        public GenericViewModelBase(IEventAggregator eventAggregator, IExperimentService service) : this(eventAggregator)
        {
            m_experimentService = service;

            if (m_experimentService != null)
            {
                // A non-empty LoadComponentsExperimentKey wins. Otherwise SelectedExperimentKey is
                // used, or the service's Counter as text when that key is null.
                if (string.IsNullOrEmpty(m_experimentService.LoadComponentsExperimentKey))
                {
                    // We need to use different key when we actually load an experiment, different from when we're creating an experiment
                    Key = m_experimentService.SelectedExperimentKey == null ? m_experimentService.Counter.ToString() : m_experimentService.SelectedExperimentKey;
                }
                else
                {
                    Key = m_experimentService.LoadComponentsExperimentKey;
                }
            }
        }

        public GenericViewModelBase(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container) : this(eventAggregator, service)
        {
            m_experimentContainer = container;
        }
       

        #endregion

        #region Public Methods

        /// <summary>
        /// Key stays null when no experiment service is given.
        /// </summary>
        public string Key { get; protected set; }

        #endregion

        #region Protected Methods

        protected virtual void InitializeAggregateEvents()
        {
            if (m_eventAggregator != null)
            {
                // The subscription keeps a strong reference to this instance until the token is
                // unsubscribed. The filter compares the payload with Key at publish time, so only
                // requests for this instance's key reach the handler.
                m_unsubscribeToken = m_eventAggregator
                    .GetEvent<UnsubscribeEventAggregatorEvents>()
                    .Subscribe((n) => { this.UnsubscribeEventAggregatorEvents(); },
                        ThreadOption.PublisherThread, true, (n) => n == this.Key);
            }
        }

        /// <summary>
        /// This runs from the base constructor, so an override executes before any derived
        /// constructor body has run.
        /// </summary>
        protected virtual void InitializeCommands() { }

        /// <summary>
        /// A null aggregator or a token already cleared makes this call do nothing, so it can run
        /// more than once.
        /// </summary>
        protected virtual void UnsubscribeEventAggregatorEvents()
        {
            if (m_eventAggregator == null)
            {
                return;
            }

            if (null != m_unsubscribeToken)
            {
                m_eventAggregator
                    .GetEvent<UnsubscribeEventAggregatorEvents>()
                    .Unsubscribe(m_unsubscribeToken);
                m_unsubscribeToken = null;
            }
        }

        #endregion
    }
}
