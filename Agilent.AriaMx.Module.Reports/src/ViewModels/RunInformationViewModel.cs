/*
 * Holds the run details used for RDML export and answers requests for a trimmed copy chosen by the
 * user's section selections. The constructor converts the base MultiPlateRunScreenSetModel to RDML
 * and keeps the first run of the first experiment, and RunDetailsAvailableEvent can replace those
 * details later. Selection events for this Key and the Run section set three flags: the section
 * itself, its description and its background determination method. When GetRunDetailsEvent names
 * this Key, a new RunType is built from those flags and published on
 * ModifiedRunDetailsAvailableEvent. Cleanup unsubscribes the three handlers and clears the
 * details.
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
    using Agilent.AriaMx.Module.Reports.Models;
    using Agilent.AriaMx.Module.Communication;
using System.Collections.Generic;
    using Agilent.AriaMx.Module.Reports.Enum;

    /// <summary>
    /// Run Information page view model 
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class RunInformationViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// m_rdmlSectionSelectionChangedEventToken
        /// </summary>
        SubscriptionToken m_rdmlSectionSelectionChangedEventToken;
        /// <summary>
        /// Fixed section this page answers for; selection events for any other RDML section are
        /// filtered out.
        /// </summary>
        private RdmlSection m_rdmlSection = RdmlSection.Run;
        /// <summary>
        /// All three flags start false, so a run details request gets no reply until a selection
        /// event checks the section.
        /// </summary>
        private bool m_isChecked = false;
        private bool m_isDescriptionChecked = false;
        private bool m_isBackgroundDeterminationMethodChecked = false;
        /// <summary>
        /// Stays null when the model yields no experiment or run, and in that case
        /// GetRunDetailsEvent publishes nothing.
        /// </summary>
        private RunType m_runDetails;

        /// <summary>
        /// m_runDetailsAvailableEventToken
        /// </summary>
        SubscriptionToken m_runDetailsAvailableEventToken;

        /// <summary>
        /// m_getRunDetailsEventToken
        /// </summary>
        SubscriptionToken m_getRunDetailsEventToken;

        /// <summary>
        /// Creates the run information page view model and loads the run details
        /// </summary>
        /// <param name="service">The experiment service.</param>
        /// <param name="container">Container to resolve all required dependencies</param>
        [ImportingConstructor]
        public RunInformationViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // The details are read once here. After construction, new details arrive only through
            // RunDetailsAvailableEvent.
            LoadRunDetails();
        }

        /// <summary>
        /// Gets/sets whether the run section is selected
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                if (m_isChecked == value)
                {
                    return;
                }

                m_isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        /// <summary>
        /// Gets/sets whether the description button is checked or unchecked
        /// </summary>
        public bool IsDescriptionChecked
        {
            get { return m_isDescriptionChecked; }
            set
            {
                if (m_isDescriptionChecked == value)
                {
                    return;
                }

                m_isDescriptionChecked = value;
                RaisePropertyChanged(() => IsDescriptionChecked);
            }
        }

        /// <summary>
        /// Gets/sets whether the Background Determination Method button is checked or unchecked
        /// </summary>
        public bool IsBackgroundDeterminationMethodChecked
        {
            get { return m_isBackgroundDeterminationMethodChecked; }
            set
            {
                if (m_isBackgroundDeterminationMethodChecked == value)
                {
                    return;
                }

                m_isBackgroundDeterminationMethodChecked = value;
                RaisePropertyChanged(() => IsBackgroundDeterminationMethodChecked);
            }
        }

        /// <summary>
        /// Contains Run details required for RDML export
        /// </summary>
        public RunType RunDetails
        {
            get { return m_runDetails; }
            set
            {
                if (m_runDetails == value)
                {
                    return;
                }

                m_runDetails = value;
                RaisePropertyChanged(() => RunDetails);
            }
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Subscribe for the rdml settings
            m_rdmlSectionSelectionChangedEventToken = m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Subscribe((n) =>
            {
                // The filter has already required a matching Key and the Run section, so a null
                // change payload is the only case left to skip.
                RdmlItemChangeInformation rdmlChangeInformation = n.Value;
                if (rdmlChangeInformation == null)
                {
                    return;
                }


                // RdmlSectionItem.None sets IsChecked, the flag for the section as a whole. The
                // other two items set their own flag, and any other item is ignored.
                switch (rdmlChangeInformation.RdmlSectionItem)
                {
                    case RdmlSectionItem.None:
                        IsChecked = rdmlChangeInformation.IsChecked;
                        break;
                    case RdmlSectionItem.Description:
                        IsDescriptionChecked = rdmlChangeInformation.IsChecked;
                        break;
                    case RdmlSectionItem.BackgroundDeterminationMethod:
                        IsBackgroundDeterminationMethodChecked = rdmlChangeInformation.IsChecked;
                        break;
                    default:
                        break;
                }
            }, ThreadOption.UIThread, true,
            n => (n.Key == Key && n.Value.RdmlSection == m_rdmlSection));

            m_runDetailsAvailableEventToken = m_eventAggregator.GetEvent<RunDetailsAvailableEvent>().Subscribe((n) =>
            {
                // Replaces whatever details were read at construction; the filter accepts only
                // this page's Key.
                RunDetails = n.Value;
            }, ThreadOption.UIThread, true, n => (n.Key == Key));

            // Unlike the other handlers, this one runs on the publisher's thread, so its reply
            // below is published while the request's Publish call is still running.
            m_getRunDetailsEventToken = m_eventAggregator.GetEvent<GetRunDetailsEvent>().Subscribe((n) =>
            {
                // An unchecked section or missing details produce no reply at all, rather than an
                // empty one.
                if (!IsChecked)
                {
                    return;
                }

                if (RunDetails == null)
                {
                    return;
                }

                // A fresh RunType is built, so the stored RunDetails is not altered here. Id is
                // always copied; the other two fields are copied only when their flag is set and
                // the source text is non-empty. Example: with the section and description checked,
                // the method unchecked and Description "PCR run", the copy holds Id and
                // Description. With an empty Description, it holds Id alone.
                RunType runDetails = new RunType();
                runDetails.Id = RunDetails.Id;
                if (IsDescriptionChecked)
                {
                    if (!string.IsNullOrEmpty(RunDetails.Description))
                    {
                        runDetails.Description = RunDetails.Description;
                    }
                }
                if (IsBackgroundDeterminationMethodChecked)
                {
                    if (!string.IsNullOrEmpty(RunDetails.BackgroundDeterminationMethod))
                    {
                        runDetails.BackgroundDeterminationMethod = RunDetails.BackgroundDeterminationMethod;
                    }
                }

                // The reply carries this page's Key so that receivers can match it to the request.
                m_eventAggregator.GetEvent<ModifiedRunDetailsAvailableEvent>().Publish(new KeyValuePair<string, RunType>(Key, runDetails));
            }, ThreadOption.PublisherThread, true,
            n => (n == Key));
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Unsubscribe(m_rdmlSectionSelectionChangedEventToken);
            m_rdmlSectionSelectionChangedEventToken = null;

            if (m_runDetailsAvailableEventToken != null)
            {
                m_eventAggregator.GetEvent<RunDetailsAvailableEvent>().Unsubscribe(m_runDetailsAvailableEventToken);
                m_runDetailsAvailableEventToken = null;
            }

            if (m_getRunDetailsEventToken != null)
            {
                m_eventAggregator.GetEvent<GetRunDetailsEvent>().Unsubscribe(m_getRunDetailsEventToken);
                m_getRunDetailsEventToken = null;
            }
        }


        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();

                    // Clears the details once the subscriptions are gone, so no handler on this
                    // instance can replace them afterwards.
                    RunDetails = null;
                }

            }

            base.Cleanup(isCleaning);
        }

        private void LoadRunDetails()
        {
            // The whole screen set model is converted, but only the first experiment's first run
            // is used. A null or empty list at either level returns early and leaves RunDetails
            // unset.
            RdmlType rdmlData = RdmlConverter.GetRdmlData(MultiPlateRunScreenSetModel);
            if (rdmlData == null || rdmlData.Experiment == null || rdmlData.Experiment.Count == 0)
            {
                return;
            }

            ExperimentType exp = rdmlData.Experiment[0];
            if (exp == null || exp.Run == null || exp.Run.Count == 0)
            {
                return;
            }

            RunDetails = exp.Run[0];
            rdmlData = null;

        }


    }
}
