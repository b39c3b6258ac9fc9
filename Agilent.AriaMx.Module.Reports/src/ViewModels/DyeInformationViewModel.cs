/*
 * Holds the dye list of one report page for the Dye section of an RDML export and answers dye
 * requests over the Prism event aggregator. The constructor fills the list from the converted run
 * data. A DyeDetailsAvailableEvent can later replace it, and in both cases the first dye is
 * selected. Check boxes for the section arrive through RdmlSectionSelectionChangedEvent. A
 * GetDyeDetailsEvent gets a ModifiedDyeDetailsAvailableEvent reply only while the description item
 * is checked, and Cleanup releases all three subscriptions through the stored tokens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.Events;
using Microsoft.Practices.Prism.Events;


namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class DyeInformationViewModel : ResultPageViewModelBase
    {
        #region Members

        private SubscriptionToken _rdmlSectionSelectionChangedEventToken;
        /// <summary>
        /// Section this view model answers for. The selection-change filter compares incoming
        /// events with it, so only Dye-section toggles reach this instance.
        /// </summary>
        private RdmlSection _rdmlSection = RdmlSection.Dye;
        private bool _isChecked;
        private ObservableCollection<DyeType> dyes;
        private DyeType _selectedDye;
        /// <summary>
        /// Gates the reply to GetDyeDetailsEvent: while false, requests for this page's dyes get no
        /// answer.
        /// </summary>
        private bool _isDescriptionChecked;
        private SubscriptionToken _dyeDetailsAvailableEventToken;
        private SubscriptionToken _getDyeDetailsEventToken;
        #endregion //Members

        #region Constructor
        
        [ImportingConstructor]
        public DyeInformationViewModel(IEventAggregator eventAggregator, IExperimentService service,
            IExperimentsContainer container) : base(eventAggregator, service, container)
        {
            // Runs during construction, so Dyes and SelectedDye can already be filled before any
            // event subscription exists.
            LoadDyeData();
        }


        #endregion //Constructor

        #region Properties

        public ObservableCollection<DyeType> Dyes
        {
            get { return dyes; }
            set
            {
                dyes = value;
                RaisePropertyChanged(() => Dyes);
            }
        }

        public DyeType SelectedDye
        {
            get { return _selectedDye; }
            set
            {
                if (_selectedDye == value)
                {
                    return;
                }

                _selectedDye = value;
                RaisePropertyChanged(() => SelectedDye);
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public bool IsDescriptionChecked
        {
            get { return _isDescriptionChecked; }
            set
            {
                if (_isDescriptionChecked == value)
                {
                    return;
                }

                _isDescriptionChecked = value;
                RaisePropertyChanged(() => IsDescriptionChecked);
            }
        }

        #endregion //Properties

        #region Methods

        private void LoadDyeData()
        {
            // Converts the run model held by the base class into RDML data. A null result leaves
            // Dyes unset, which the request handler turns into an empty list.
            var rdmlType = RdmlConverter.GetRdmlData(MultiPlateRunScreenSetModel);
            if (rdmlType == null)
            {
                return;
            }
            Dyes = new ObservableCollection<DyeType>(rdmlType.Dye);
            if (Dyes != null && Dyes.Count > 0)
            {
                // With dyes A, B and C converted, A becomes the default selection.
                SelectedDye = Dyes[0];
            }

            rdmlType = null;
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The filter passes only events whose key equals this page's Key and whose section is
            // Dye. Item None sets the section flag, Description sets the description flag, and
            // other items are ignored. The true argument keeps a strong reference, so the
            // subscription lasts until it is unsubscribed.
            _rdmlSectionSelectionChangedEventToken = m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>()
                .Subscribe(n =>
                {
                    var rdmlItemChangeInformation = n.Value;
                    if (rdmlItemChangeInformation == null)
                        return;

                    switch (rdmlItemChangeInformation.RdmlSectionItem)
                    {
                        case Enum.RdmlSectionItem.None:
                            IsChecked = rdmlItemChangeInformation.IsChecked;
                            break;

                        case Enum.RdmlSectionItem.Description:
                            IsDescriptionChecked = rdmlItemChangeInformation.IsChecked;
                            break;
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value.RdmlSection == _rdmlSection);

            _dyeDetailsAvailableEventToken = m_eventAggregator.GetEvent<DyeDetailsAvailableEvent>()
                .Subscribe(n =>
                {

                    // A newer list replaces the whole collection instead of editing it, so
                    // bindings see one Dyes change, and the selection moves to the first entry of
                    // the new list.
                    Dyes = new ObservableCollection<DyeType>(n.Value);
                    if (Dyes != null && Dyes.Count > 0)
                    {
                        SelectedDye = Dyes[0];
                    }

                }, ThreadOption.UIThread, true, n => n.Key == Key);

            // With PublisherThread the handler runs synchronously inside the requester's Publish
            // call, so the reply goes out before that call returns. The filter matches the plain
            // string payload against Key.
            _getDyeDetailsEventToken = m_eventAggregator.GetEvent<GetDyeDetailsEvent>()
                .Subscribe(n =>
                {
                    if (!IsDescriptionChecked) return;
                    // The reply is a new list, so adding or removing entries in it does not touch
                    // the bound collection. A null Dyes is sent as an empty list rather than null.
                    var experimenter = Dyes != null ? new List<DyeType>(Dyes) : new List<DyeType>();
                    m_eventAggregator.GetEvent<ModifiedDyeDetailsAvailableEvent>()
                        .Publish(new KeyValuePair<string, List<DyeType>>(Key, experimenter));

                }, ThreadOption.PublisherThread, true, n => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Each token is unsubscribed only if set and then cleared, so a repeated call skips
            // subscriptions already released.
            if (_rdmlSectionSelectionChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Unsubscribe(_rdmlSectionSelectionChangedEventToken);
                _rdmlSectionSelectionChangedEventToken = null;
            }

            if (_dyeDetailsAvailableEventToken != null)
            {
                m_eventAggregator.GetEvent<DyeDetailsAvailableEvent>().Unsubscribe(_dyeDetailsAvailableEventToken);
                _dyeDetailsAvailableEventToken = null;
            }

            if (_getDyeDetailsEventToken != null)
            {
                m_eventAggregator.GetEvent<GetDyeDetailsEvent>().Unsubscribe(_getDyeDetailsEventToken);
                _getDyeDetailsEventToken = null;
            }
        }

        protected override void Cleanup(bool isCleaning)
        {
            // The IsCleaned guard stops a second Cleanup from unsubscribing and clearing again,
            // while the base Cleanup is still reached on every call.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();

                    // The selection is dropped before the list is cleared and released.
                    SelectedDye = null;
                    if (Dyes != null)
                    {
                        Dyes.Clear();
                        Dyes = null;
                    }
                }
            }

            base.Cleanup(isCleaning);
        }
        #endregion //Methods
    }
}
