/*
 * Shows the instrument errors recorded for the run on its report page, reading them at most once
 * per screen set model. A report-section-loaded event for this Key calls GetInstrumentErrorText.
 * That method formats the error list of the first plate's experiment into InstrumentError and then
 * marks the text as loaded. Loading a new screen set model clears both the text and the flag, so
 * the next section-loaded event reads it again, and Cleanup drops the subscription.
 */
namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    using Microsoft.Practices.Prism.Events;
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Input;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Module.Reports.Events;
    using Agilent.AriaMx.Storage;
    using Agilent.AriaMx.Module.Communication;

    /// <summary>
    /// Instrument Error page view
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class InstrumentErrorReportViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// m_reportSectionLoadedSection
        /// </summary>
        SubscriptionToken m_reportSectionLoadedSection;

        private string m_instrumentError;

        /// <summary>
        /// Set after the first read attempt, whether or not any errors were found, so later
        /// section-loaded events do nothing until a new screen set model resets it.
        /// </summary>
        private bool m_isInstrumentErrorLoaded;

        /// <summary>
        /// Creates the instrument error page view model
        /// </summary>
        /// <param name="service">The experiment service.</param>
        /// <param name="container">Container to resolve all required dependencies</param>
        [ImportingConstructor]
        public InstrumentErrorReportViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        /// <summary>
        /// Instrument error
        /// </summary>
		
        public string InstrumentError
        {
            get
            {
                return m_instrumentError;
            }
            set
            {
                if (m_instrumentError == value)
                {
                    return;
                }

                m_instrumentError = value;
                RaisePropertyChanged(() => InstrumentError);
            }
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The filter passes only events whose payload equals this page's Key. The flag check
            // here only saves a call, because GetInstrumentErrorText checks the same flag again
            // for direct callers.
            m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Subscribe((n) =>
            {
                if (!m_isInstrumentErrorLoaded)
                {
                    GetInstrumentErrorText();
                }


            }, ThreadOption.UIThread, true,
            n => (n == Key));
        }


        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // The null check skips the unsubscribe when no token is held, for example on a
            // repeated call.
            if (m_reportSectionLoadedSection != null)
            {
                m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportSectionLoadedSection);
                m_reportSectionLoadedSection = null;
            }
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            // A new screen set model must have its error text read again, so the loaded flag and
            // the previous text are cleared here.
            m_isInstrumentErrorLoaded = false;
            InstrumentError = null;
        }
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    // Only an explicit cleanup, with isCleaning true, removes the subscription.
                    UnsubscribeEventAggregatorEvents();
                }

            }

            base.Cleanup(isCleaning);
        }

        public void GetInstrumentErrorText()
        {
            if (m_isInstrumentErrorLoaded)
            {
                return;
            }

            // Only the first plate is read. With no model or a PlateCount of 0, InstrumentError
            // keeps its current value (null after a reset), and the flag still becomes true below.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                //important to check for validity of elements in the screen set model
                var firstPlateModel = m_multiPlateRunScreenSetModel[0];
                if (firstPlateModel != null)
                {
                    if (firstPlateModel.ExperimentInfo != null)
                    {
                        if (firstPlateModel.ExperimentInfo.Experiment != null)
                        {
                            if (firstPlateModel.ExperimentInfo.Experiment.ErrorList != null)
                            {
                                // Each link of the chain is checked above, so a missing plate,
                                // experiment or error list leaves the text unchanged instead of
                                // throwing.
                                InstrumentError = InstrumentErrorHelper.GetFormatedInstrumentError(firstPlateModel.ExperimentInfo.Experiment.ErrorList);
                            }
                        }
                    }
                }

            }

            m_isInstrumentErrorLoaded = true;
        }
    }
}
