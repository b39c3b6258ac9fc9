/*
 * Keeps the experimenter details of one report page and decides which of them go into the RDML
 * export. Section and item check boxes are set through RdmlSectionSelectionChangedEvent. A
 * GetExperimenterDetailsEvent is answered at once with a copy of the experimenter that carries
 * only the checked, non-empty optional fields. Email validation is reported through
 * RdmlSectionValidationStateChangedEvent, where an email error counts only while the email item is
 * checked. Cleanup releases both subscription tokens.
 */
using System;
using System.Collections.Generic;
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
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExperimenterViewModel : ResultPageViewModelBase
    {
        #region Members
        private SubscriptionToken _rdmlSectionSelectionChangedEventToken;
        private RdmlSection _rdmlSection = RdmlSection.Experimenter;
        /// <summary>
        /// Unlike the item flags, the section starts checked, so it stays included until a
        /// selection event turns it off.
        /// </summary>
        private bool _isChecked = true;
        private bool _isEmailChecked;
        private bool _isLabNameChecked;
        private bool _isLabAddressChecked;
        private ExperimenterType _experimenter;
        /// <summary>
        /// Nothing in this class assigns this flag. Its changes are published only while
        /// IsEmailChecked is true.
        /// </summary>
        private bool _hasErrorInEmail;
        private SubscriptionToken _getExperimenterDetailsEventToken;

        #endregion //Members

        #region Constructor

        [ImportingConstructor]
        public ExperimenterViewModel(IEventAggregator eventAggregator, IExperimentService service,
            IExperimentsContainer container) : base(eventAggregator, service, container)
        {
            // The experimenter starts with only an Id, made of the localized experimenter label
            // followed by "1". The other fields are read from this object when a reply is built.
            _experimenter = new ExperimenterType { Id = LocalizationManager.Experimenter + "1" };
        }


        #endregion //Constructor

        #region Properties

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

        public bool IsEmailChecked
        {
            set
            {
                if (_isEmailChecked == value)
                {
                    return;
                }
                _isEmailChecked = value;

                // With an email error present, checking email publishes true and unchecking
                // publishes false, so the error counts only while the email would be exported.
                // With no error, toggling publishes nothing.
                if (HasErrorInEmail)
                    RaiseValidationStateChangedEvent(value);

                RaisePropertyChanged(() => IsEmailChecked);
            }
            get
            {
                return _isEmailChecked;
            }
        }

        public bool IsLabNameChecked
        {
            set
            {
                if (_isLabNameChecked == value)
                {
                    return;
                }

                _isLabNameChecked = value;
                RaisePropertyChanged(() => IsLabNameChecked);
            }
            get
            {
                return _isLabNameChecked;
            }
        }

        /// <summary>
        /// Write-only and unguarded: every assignment publishes the given value, even when it
        /// repeats the previous one.
        /// </summary>
        public bool HasError
        {
            set
            {
                RaiseValidationStateChangedEvent(value);
            }
        }

        public ExperimenterType Experimenter
        {
            get
            {
                return _experimenter;
            }
            set
            {
                // This is a reference comparison, so assigning a different object with equal
                // fields still raises the notification.
                if (_experimenter == value)
                {
                    return;
                }

                _experimenter = value;
                RaisePropertyChanged(() => Experimenter);
            }
        }

        public bool IsLabAddressChecked
        {
            set
            {
                if (_isLabAddressChecked == value)
                {
                    return;
                }

                _isLabAddressChecked = value;
                RaisePropertyChanged(() => IsLabAddressChecked);
            }
            get
            {
                return _isLabAddressChecked;
            }
        }

        public bool HasErrorInEmail
        {
            set
            {
                if (_hasErrorInEmail == value)
                {
                    return;
                }

                _hasErrorInEmail = value;
                // This mirrors the IsEmailChecked rule. With email unchecked the new error state
                // is stored silently, and it is published once email is checked.
                if (IsEmailChecked)
                    RaiseValidationStateChangedEvent(value);
            }

            get
            {
                return _hasErrorInEmail;
            }
        }

        #endregion //Properties

        #region Methods

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Only events for this page's Key and the Experimenter section get through. Item None
            // sets the section flag, while EmailAddress, LabName and LabAddress set their own
            // flags, and other items are ignored. UI-thread delivery suits the property-change
            // notifications that the setters raise.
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
                        case Enum.RdmlSectionItem.EmailAddress:
                            IsEmailChecked = rdmlItemChangeInformation.IsChecked;
                            break;
                        case Enum.RdmlSectionItem.LabName:
                            IsLabNameChecked = rdmlItemChangeInformation.IsChecked;
                            break;
                        case Enum.RdmlSectionItem.LabAddress:
                            IsLabAddressChecked = rdmlItemChangeInformation.IsChecked;
                            break;
                    }
                }, ThreadOption.UIThread, true, n => n.Key == Key && n.Value.RdmlSection == _rdmlSection);

            // With PublisherThread the handler runs synchronously inside the requester's Publish,
            // so ExperimenterDetailsAvailableEvent is raised before that call returns.
            _getExperimenterDetailsEventToken = m_eventAggregator.GetEvent<GetExperimenterDetailsEvent>()
                .Subscribe(n =>
                {
                    // The reply is a new object, so leaving fields out here never alters the bound
                    // Experimenter. Id, first name and last name are always copied. IsChecked is
                    // not tested, so a reply is sent even while the section is unchecked.
                    var experimenter = new ExperimenterType();
                    experimenter.Id = Experimenter.Id;
                    experimenter.FirstName = Experimenter.FirstName;
                    experimenter.LastName = Experimenter.LastName;
                    // An optional field is copied only when its item is checked and it has text. A
                    // checked but empty email and a filled but unchecked one both leave Email
                    // unset in the reply.
                    if (IsEmailChecked && !String.IsNullOrEmpty(Experimenter.Email))
                    {
                        experimenter.Email = Experimenter.Email;
                    }
                    if (IsLabNameChecked && !String.IsNullOrEmpty(Experimenter.LabName))
                    {
                        experimenter.LabName = Experimenter.LabName;
                    }
                    if (IsLabAddressChecked && !String.IsNullOrEmpty(Experimenter.LabAddress))
                    {
                        experimenter.LabAddress = Experimenter.LabAddress;
                    }
                    
                    m_eventAggregator.GetEvent<ExperimenterDetailsAvailableEvent>()
                        .Publish(new KeyValuePair<string, ExperimenterType>(Key, experimenter));

                }, ThreadOption.PublisherThread, true, n => n == Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Each token is unsubscribed only if present and then cleared, so a repeated call
            // skips what is already released.
            if (_rdmlSectionSelectionChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Unsubscribe(_rdmlSectionSelectionChangedEventToken);
                _rdmlSectionSelectionChangedEventToken = null;
            }

            if (_getExperimenterDetailsEventToken != null)
            {
                m_eventAggregator.GetEvent<GetExperimenterDetailsEvent>().Unsubscribe(_getExperimenterDetailsEventToken);
                _getExperimenterDetailsEventToken = null;
            }
        }

        protected override void Cleanup(bool isCleaning)
        {
            // Only unsubscribing is needed here. The guard stops repeated work, and the base
            // Cleanup runs on every call.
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
        /// The payload pairs this page's Key with the section and the error flag, so listeners can
        /// track validity per page and per section.
        /// </summary>
        private void RaiseValidationStateChangedEvent(bool hasError)
        {
             m_eventAggregator.GetEvent<RdmlSectionValidationStateChangedEvent>()
                    .Publish(new KeyValuePair<string, KeyValuePair<RdmlSection, bool>>(Key, new KeyValuePair<RdmlSection, bool>(_rdmlSection, hasError)));
        }

        #endregion //Methods
    }
}
