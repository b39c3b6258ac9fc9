/*
 * Supplies the header fields of an RDML export: the creation date and a fixed schema version
 * string. The date is set to today in a day-month-year form at construction, and again whenever an
 * ExportDataSectionLoadedEvent arrives carrying this instance's Key. The subscription token is
 * kept so that Cleanup can release it.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class RdmlHeaderSectionViewModel : ResultPageViewModelBase
    {
        #region Fields

        private string m_isChecked;
        private SubscriptionToken m_exportDataSectionLoadedSection;

        #endregion //Fields

        #region Constructor

        [ImportingConstructor]
        public RdmlHeaderSectionViewModel(IEventAggregator eventAggregator, IExperimentService service,
            IExperimentsContainer container)
            : base(eventAggregator, service, container)

        {
            // Only the date part is formatted, as a two-digit day, a three-letter month and a
            // four-digit year. Using the fixed en-US culture keeps the month abbreviation the same
            // whatever the user's locale is.
            CreationDate = DateTime.Now.Date.ToString(
                "dd MMM yyyy", LocalizationManager.EnUSCulture);
        }

        #endregion //Constructor

        #region Public Properties

        public string CreationDate
        {
            get { return m_isChecked; }
            set
            {
                // Several loads on the same day produce the same string, so this check stops
                // repeated change notifications.
                if (m_isChecked == value)
                { return; }

                m_isChecked = value;
                RaisePropertyChanged(() => CreationDate);
            }
        }

        public string RdmlSchemaVersion
        {
            get { return "1.1"; }
        }

        #endregion //Public Properties

        #region Private Methods

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Passing true for keepSubscriberReferenceAlive makes the aggregator hold a strong
            // reference to this view model, so the token must be kept and later unsubscribed. The
            // filter compares the payload with Key, so only the matching header reacts.
            m_exportDataSectionLoadedSection =
                m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Subscribe(
                    n =>
                    {
                        CreationDate = DateTime.Now.Date.ToString(
                            "dd MMM yyyy", LocalizationManager.EnUSCulture);
                    }, ThreadOption.UIThread, true,
                    n => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_exportDataSectionLoadedSection != null)
            {
                m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Unsubscribe(m_exportDataSectionLoadedSection);
                m_exportDataSectionLoadedSection = null;
            }
        }

        protected override void Cleanup(bool isCleaning)
        {
            // Subscriptions are released only on the first explicit cleanup. base.Cleanup runs in
            // every case.
            if (!IsCleaned)
            {
                if (isCleaning)
                { UnsubscribeEventAggregatorEvents(); }
            }

            base.Cleanup(isCleaning);
        }

        #endregion //Private Methods
    }
}
