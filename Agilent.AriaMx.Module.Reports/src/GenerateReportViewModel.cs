/*
 * Bridges the report-generation page to progress requests from the event aggregator. When an
 * aggregator is present, InitializeAggregateEvents subscribes ShowProgress to ShowProgressBarEvent
 * requests keyed to this page and aimed at ResultsModule.ReportGeneration. ShowProgress shows the
 * bar, disables configuration, passes the message to ShowProgressBarAction, and queues the reset
 * at SystemIdle. UnsubscribeEventAggregatorEvents releases the token and queues Cleanup at
 * ApplicationIdle.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;

using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GenerateReportViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// Defaults to false, so configuration reads as disabled until a progress cycle's idle
        /// reset sets it true.
        /// </summary>
        private bool m_isConfigurationEnabled;
        private SubscriptionToken m_ShowProgressBarEventToken;

        private bool m_showProgressBar = true;

        [ImportingConstructor]
        public GenerateReportViewModel(IEventAggregator eventAggregator,
            IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        { }

        #region Properties
        public Action<string> ShowProgressBarAction { get; set; }

        public bool ShowProgressBar
        {
            get { return m_showProgressBar; }
            set
            {
                if (m_showProgressBar == value)
                    return;
                m_showProgressBar = value;
                RaisePropertyChanged(() => ShowProgressBar);
            }
        }

        public bool IsConfigurationEnabled
        {
            get
            {
                return m_isConfigurationEnabled;
            }
            set
            {
                if (m_isConfigurationEnabled == value)
                    return;
                m_isConfigurationEnabled = value;
                RaisePropertyChanged(() => IsConfigurationEnabled);
            }
        }
        #endregion

        #region AggregateEvents

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // Without an aggregator nothing is subscribed; the token stays null and unsubscribing
            // skips it.
            if (m_eventAggregator == null)
                return;

            // keepSubscriberReferenceAlive is true, so the aggregator keeps this instance
            // reachable until the token is unsubscribed.
            m_ShowProgressBarEventToken = m_eventAggregator.GetEvent<ShowProgressBarEvent>().Subscribe
            (n =>
            {
                ShowProgress(n.Value.Text);
            }, ThreadOption.PublisherThread, true,
             n => n.Key == this.Key && n.Value.ResultModule == ResultsModule.ReportGeneration);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator != null)
            {

                if (m_ShowProgressBarEventToken != null)
                {
                    m_eventAggregator.GetEvent<ShowProgressBarEvent>().Unsubscribe(m_ShowProgressBarEventToken);
                    m_ShowProgressBarEventToken = null;
                }
            }

            // Queued rather than called directly, so Cleanup runs once the dispatcher is idle,
            // after the unsubscribe above.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Cleanup();
            }), DispatcherPriority.ApplicationIdle);
        }
        #endregion AggregateEvents

        private void ShowProgress(string message)
        {
            ShowProgressBar = true;
            IsConfigurationEnabled = false;
            if (ShowProgressBarAction != null)
                ShowProgressBarAction(message);

            // SystemIdle is the lowest dispatcher priority that still executes, below
            // ApplicationIdle and ContextIdle. The reset therefore waits until other queued
            // dispatcher work, including input and rendering, has finished.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowProgressBar = false;
                IsConfigurationEnabled = true;
            }), DispatcherPriority.SystemIdle);
        }
    }
}
