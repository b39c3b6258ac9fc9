/*
 * Bridges an export-data user control hosted in a tab control to the plate process through the
 * event aggregator. InitializeAggregateEvents subscribes two handlers that only accept events
 * keyed to this instance. Save-type changes are passed on the UI thread to the UpdateExportPreview
 * delegate, if one is assigned. Progress requests for the Export module go to ShowProgress, which
 * raises the busy flags and queues their reset for when the dispatcher goes idle.
 * UnsubscribeEventAggregatorEvents releases the tokens, then queues Cleanup at idle priority.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;

using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Enum;

namespace Agilent.AriaMx.Module.Reports
{
    // This viewmodel is used to bridge between module manager and export data user control
    // Since the export data user control is loaded inside the tab control it is loaded via create instance 
    // and bridge to the plate process control via event aggregator
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ExportDataViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// Tokens returned by Subscribe, released and nulled in UnsubscribeEventAggregatorEvents.
        /// Subscriptions pass keepSubscriberReferenceAlive as true, so the aggregator holds this
        /// instance until each token is released.
        /// </summary>
        private SubscriptionToken m_exportSaveTypeChangedEventToken;
        private SubscriptionToken m_exportSectionLoadedSection;
        private SubscriptionToken m_ShowProgressBarEventToken;

        /// <summary>
        /// Both start true; after a progress request's idle callback runs, ShowProgressBar stays
        /// false until the next request.
        /// </summary>
        private bool m_showProgressBar = true;
        private bool m_isConfigurationEnabled = true;

        /// <summary>
        /// Invoked with the new save type; while null, save-type events arrive but are ignored.
        /// </summary>
        public Action<ExportSaveType> UpdateExportPreview;

        // Event Aggregator is injected by prism using MEF constructor injection
        [ImportingConstructor]
        public ExportDataViewModel(IEventAggregator eventAggregator,IExperimentService service,IExperimentsContainer container)
           : base(eventAggregator,service,container)
        {
        }

        #region Properties

        public Action<string> ShowProgressBarAction { get; set; }

        public IEventAggregator EventAggregator
        {
            get { return m_eventAggregator; }
        }

        public bool ShowProgressBar
        {
            get { return m_showProgressBar; }
            set
            {
                // Notifies only on an actual change, so repeated writes from ShowProgress raise
                // nothing extra.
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
            // Marshalled to the UI thread so the preview delegate can update controls; the filter
            // drops events keyed to other result pages.
            m_exportSaveTypeChangedEventToken = m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Subscribe(n =>
            {
                if (UpdateExportPreview != null)
                    UpdateExportPreview(n.Value);
            }, ThreadOption.UIThread, true, n => n.Key == this.Key);

            // Runs on the publisher's thread, so ShowProgressBarAction is called before Publish
            // returns. Only requests for this Key and ResultsModule.Export pass.
            m_ShowProgressBarEventToken = m_eventAggregator.GetEvent<ShowProgressBarEvent>().Subscribe
            (n =>
            {
                ShowProgress(n.Value.Text);
            }, ThreadOption.PublisherThread, true,
             n => n.Key == this.Key && n.Value.ResultModule == ResultsModule.Export);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_exportSaveTypeChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Unsubscribe(m_exportSaveTypeChangedEventToken);
                m_exportSaveTypeChangedEventToken = null;
            }

            if (m_exportSectionLoadedSection != null)
            {
                m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Unsubscribe(m_exportSectionLoadedSection);
                m_exportSectionLoadedSection = null;
            }

            if (m_ShowProgressBarEventToken != null)
            {
                m_eventAggregator.GetEvent<ShowProgressBarEvent>().Unsubscribe(m_ShowProgressBarEventToken);
                m_ShowProgressBarEventToken = null;
            }

            // Deferred to ApplicationIdle, so Cleanup runs after the unsubscribes above and after
            // pending higher-priority dispatcher work.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => 
            {
                Cleanup();
            }), DispatcherPriority.ApplicationIdle);
        }
        #endregion

        protected override void Cleanup(bool isCleaning)
        {
            base.Cleanup(isCleaning);
        }

        private void ShowProgress(string message)
        {
            ShowProgressBar = true;
            IsConfigurationEnabled = false;
            if (ShowProgressBarAction != null)
                ShowProgressBarAction(message);

            // At ApplicationIdle the reset runs only after higher-priority work already queued on
            // the dispatcher, such as rendering. This gives the shown bar and disabled
            // configuration a chance to be drawn before they are reverted.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowProgressBar = false;
                IsConfigurationEnabled = true;
            }), DispatcherPriority.ApplicationIdle);
        }
    }
}
