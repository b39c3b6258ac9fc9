/*
 * Holds the publisher and serial number for the general-details part of an RDML export on one
 * report page. Check boxes arrive through RdmlSectionSelectionChangedEvent. A
 * GetPublisherDetailsEvent is answered only while the section is checked, with a
 * PublisherDetailsAvailableEvent that carries both values or neither. Publisher and serial-number
 * errors are reported through RdmlSectionValidationStateChangedEvent only while the section is
 * checked, and toggling the section while an error stands publishes the new check state. Cleanup
 * releases both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.Events;
using Microsoft.Practices.Prism.Events;


namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GeneralDetailsViewModel : ResultPageViewModelBase
    {
        #region Members
        private SubscriptionToken _rdmlSectionSelectionChangedEventToken;
        private RdmlSection _rdmlSection = RdmlSection.GeneralDetails;
        /// <summary>
        /// Starts false, so no reply is sent until a selection event checks the section.
        /// </summary>
        private bool _isChecked;
        private bool _isPublisherNameChecked;
        private RdmlIdType _generalDetails;
        private SubscriptionToken _getPublisherDetailsEventToken;
        /// <summary>
        /// Nothing in this class assigns these two error flags. Their setters decide only what gets
        /// published.
        /// </summary>
        private bool _hasPublisherError;
        private bool _hasSerialNumberError;
        #endregion //Members

        #region Constructor

        [ImportingConstructor]
        public GeneralDetailsViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container) : base(eventAggregator, service, container)
        {
            // Starts as an empty RdmlIdType so the reply handler can read Publisher and
            // SerialNumber without a null object.
            _generalDetails = new RdmlIdType();
        }


        #endregion //Constructor

        #region Properties

        /// <summary>
        /// Each change of the flag is published once, while the section is checked, as the validation
        /// state of the general-details section; setting the same value again publishes nothing.
        /// </summary>
        public bool HasPublisherError
        {
            set
            {
                if (_hasPublisherError == value)
                {
                    return;
                }

                _hasPublisherError = value;
                if (IsChecked)
                    RaiseValidationStateChangedEvent(value);
            }
            get
            {
                return _hasPublisherError;
            }
        }

        public bool HasSerialNumberError
        {
            set
            {
                if (_hasSerialNumberError == value)
                {
                    return;
                }

                _hasSerialNumberError = value;
                // Same rule as the publisher flag: while the section is unchecked, a change is
                // stored without publishing.
                if (IsChecked)
                    RaiseValidationStateChangedEvent(value);
            }
            get
            {
                return _hasSerialNumberError;
            }
        }

        public bool IsChecked
        {
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                // This runs before _isChecked changes and publishes the new check state as the
                // error flag. A standing error is therefore reported when the section is checked
                // and withdrawn when it is unchecked. With both errors set, the same value is
                // published twice, and with neither, nothing is published.
                if (HasPublisherError)
                    RaiseValidationStateChangedEvent(value);

                if (HasSerialNumberError)
                    RaiseValidationStateChangedEvent(value);

                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
            get
            {
                return _isChecked;
            }
        }

        public bool IsPublisherNameChecked
        {
            set
            {
                if (_isPublisherNameChecked == value)
                {
                    return;
                }

                _isPublisherNameChecked = value;
                RaisePropertyChanged(() => IsPublisherNameChecked);
            }
            get
            {
                return _isPublisherNameChecked;
            }
        }

        
        public RdmlIdType GeneralDetails
        {
            get
            {
                return _generalDetails;
            }
            set
            {
                // This is a reference comparison, so a different object with equal fields still
                // notifies.
                if (_generalDetails == value)
                {
                    return;
                }

                _generalDetails = value;
                RaisePropertyChanged(() => GeneralDetails);
            }
        }
        
        #endregion //Properties

        #region Methods

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Passes only events with this page's Key and the GeneralDetails section. Item None
            // sets the section flag, Details sets the publisher-name flag, and other items are
            // ignored. Delivery is on the UI thread, and the true argument keeps a strong
            // reference until Unsubscribe.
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
                            case Enum.RdmlSectionItem.Details:

                            IsPublisherNameChecked = rdmlItemChangeInformation.IsChecked;
                            break;
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value.RdmlSection == _rdmlSection);

            // With PublisherThread the handler runs synchronously inside the requester's Publish,
            // so the reply is raised before that call returns. The filter compares the string
            // payload with Key.
            _getPublisherDetailsEventToken = m_eventAggregator.GetEvent<GetPublisherDetailsEvent>()
                .Subscribe(n =>
                {
                    // An unchecked section sends no reply at all, unlike the experimenter handler.
                    if (!IsChecked) return;

                    var rdmlIdType = new RdmlIdType();
                    // Both values travel together or not at all. A Publisher with an empty
                    // SerialNumber yields an empty RdmlIdType in the reply.
                    if (!String.IsNullOrEmpty(GeneralDetails.Publisher) && !string.IsNullOrEmpty(GeneralDetails.SerialNumber))
                    {
                        rdmlIdType.Publisher = GeneralDetails.Publisher;
                        rdmlIdType.SerialNumber = GeneralDetails.SerialNumber;
                    }

                    m_eventAggregator.GetEvent<PublisherDetailsAvailableEvent>()
                        .Publish(new KeyValuePair<string, RdmlIdType>(Key, rdmlIdType));

                }, ThreadOption.PublisherThread, true, n => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Tokens are unsubscribed only if set and then cleared, so a second call skips
            // released subscriptions.
            if (_rdmlSectionSelectionChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Unsubscribe(_rdmlSectionSelectionChangedEventToken);
                _rdmlSectionSelectionChangedEventToken = null;
            }

            if(_getPublisherDetailsEventToken != null)
            {
                m_eventAggregator.GetEvent<GetPublisherDetailsEvent>().Unsubscribe(_getPublisherDetailsEventToken);
                _getPublisherDetailsEventToken = null;
            }
        }

        protected override void Cleanup(bool isCleaning)
        {
            // The guard stops repeated unsubscribing, and the base Cleanup runs on every call.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                }
            }

            base.Cleanup(isCleaning);
        }

        /// <summary>
        /// The payload pairs this page's Key with the GeneralDetails section and the error flag, so
        /// listeners can tell which page and section changed validity.
        /// </summary>
        private void RaiseValidationStateChangedEvent(bool hasError)
        {
             m_eventAggregator.GetEvent<RdmlSectionValidationStateChangedEvent>()
                    .Publish(new KeyValuePair<string, KeyValuePair<RdmlSection, bool>>(Key, new KeyValuePair<RdmlSection, bool>(_rdmlSection, hasError)));
        }

        #endregion //Methods
    }
}
