/*
 * Holds the target list of an experiment's RDML data, lets the UI pick one target and one of its
 * oligo sequences, and tracks which target parts are checked. Targets are loaded from
 * RdmlConverter at construction and replaced when a TargetDetailsAvailableEvent carrying this Key
 * arrives. InitializeTargets then fills in any missing sequence and commercial assay objects and
 * selects the first target. Checkbox states arrive through RdmlSectionSelectionChangedEvent. A
 * GetTargetDetailsEvent for this Key gets a reply of trimmed target copies holding only the
 * checked parts. Error flags and checkbox setters both publish validation changes and keep a
 * running error count behind IsValid.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;

using Microsoft.Practices.Prism.Events;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// MEF builds a new instance for every import because of the NonShared policy, so each keyed
    /// page gets its own target state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TargetInformationViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// Subscription tokens are kept so UnsubscribeEventAggregatorEvents can remove exactly
        /// these subscriptions, then null them.
        /// </summary>
        SubscriptionToken m_rdmlSectionSelectionChangedEventToken;
        SubscriptionToken m_targetDetailsAvailableEventToken;
        SubscriptionToken m_getTargetDetailsEventToken;

        /// <summary>
        /// Fixed to Target; it filters incoming section selection events and tags every outgoing
        /// validation message.
        /// </summary>
        RdmlSection m_rdmlSection = RdmlSection.Target;

        bool m_isChecked;
        bool m_isSequencesChecked;
        bool m_isAmplificationEfficiencyMethodChecked;
        bool m_isDescriptionChecked;

        ObservableCollection<TargetType> m_targets;
        TargetType m_selectedTarget;
        Sequence m_selectedSequenceType;

        /// <summary>
        /// Error flags only affect the count while their governing checkbox is on: company and
        /// order number fall under commercial assay, sequence and prime tag under sequences.
        /// </summary>
        bool m_hasCompanyError;
        bool m_sCommercialAssayChecked;
        bool m_hasOrderNumberError;
        bool m_hasSequenceError;
        bool m_hasPrimeTagError;

        /// <summary>
        /// Goes up by one for each validation event with true and down by one for each with false,
        /// never below zero. For example, a sequence error while sequences are checked gives 1, and
        /// clearing it gives 0.
        /// </summary>
        int m_errorCount;

        #region Constructor

        /// <summary>
        /// Targets are loaded straight away using the base class's MultiPlateRunScreenSetModel, so
        /// the page has data before any event arrives.
        /// </summary>
        [ImportingConstructor]
        public TargetInformationViewModel(IEventAggregator eventAggregator, IExperimentService service, Infrastructure.IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            LoadTargetsData();
        }

        #endregion Constructor

        #region Public properties

        /// <summary>
        /// True only at a count of zero; its PropertyChanged comes from
        /// RaiseValidationStateChangedEvent, not from this getter.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return m_errorCount == 0;
            }
        }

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

        public bool HasPrimeTagError
        {
            get
            {
                return m_hasPrimeTagError;
            }

            // Like the other error setters, this one ignores a repeated value. No PropertyChanged
            // is raised for it.
            set
            {
                if (m_hasPrimeTagError == value)
                {
                    return;
                }

                m_hasPrimeTagError = value;
                // The change reaches the error count only while IsSequencesChecked is on. An error
                // raised while the box is off is counted later, when the box is turned on.
                if (IsSequencesChecked)
                {
                    RaiseValidationStateChangedEvent(value);
                }
            }
        }

        public bool HasSequenceError
        {
            get
            {
                return m_hasSequenceError;
            }

            set
            {
                if (m_hasSequenceError == value)
                {
                    return;
                }

                m_hasSequenceError = value;
                // Same gating as the prime tag flag, but this setter also notifies the UI.
                if (IsSequencesChecked)
                {
                    RaiseValidationStateChangedEvent(value);
                }
                RaisePropertyChanged(() => HasSequenceError);
            }
        }

        public bool HasOrderNumberError
        {
            get
            {
                return m_hasOrderNumberError;
            }

            set
            {
                if (m_hasOrderNumberError == value)
                {
                    return;
                }

                m_hasOrderNumberError = value;
                // Order number errors are counted only while the commercial assay box is checked.
                if (IsCommercialAssayChecked)
                {
                    RaiseValidationStateChangedEvent(value);
                }
            }
        }

        public bool HasCompanyError
        {
            get
            {
                return m_hasCompanyError;
            }

            set
            {
                if (m_hasCompanyError == value)
                {
                    return;
                }

                m_hasCompanyError = value;
                // Company errors follow the same commercial assay gating as order number errors.
                if (IsCommercialAssayChecked)
                {
                    RaiseValidationStateChangedEvent(value);
                }
            }
        }

        public bool IsCommercialAssayChecked
        {
            get
            {
                return m_sCommercialAssayChecked;
            }

            set
            {
                if (m_sCommercialAssayChecked == value)
                {
                    return;
                }

                // These checks run before the field is stored, and each pending error is published
                // with the new checkbox value. With both company and order number errors set,
                // checking the box adds 2 to the count and unchecking it removes 2, floored at 0.
                if (HasCompanyError)
                {
                    RaiseValidationStateChangedEvent(value);
                }

                if (HasOrderNumberError)
                {
                    RaiseValidationStateChangedEvent(value);
                }

                m_sCommercialAssayChecked = value;
                RaisePropertyChanged(() => IsCommercialAssayChecked);
            }
        }

        public bool IsSequencesChecked
        {
            get
            {
                return m_isSequencesChecked;
            }

            set
            {
                if (m_isSequencesChecked == value)
                {
                    return;
                }

                // Mirrors the commercial assay setter for the sequence and prime tag errors: each
                // pending error is counted in when the box turns on and out when it turns off.
                if (HasSequenceError)
                {
                    RaiseValidationStateChangedEvent(value);
                }

                if (HasPrimeTagError)
                {
                    RaiseValidationStateChangedEvent(value);
                }

                m_isSequencesChecked = value;
                RaisePropertyChanged(() => IsSequencesChecked);
            }
        }

        public bool IsAmplificationEfficiencyMethodChecked
        {
            get
            {
                return m_isAmplificationEfficiencyMethodChecked;
            }

            set
            {
                if (m_isAmplificationEfficiencyMethodChecked == value)
                {
                    return;
                }

                m_isAmplificationEfficiencyMethodChecked = value;
                RaisePropertyChanged(() => IsAmplificationEfficiencyMethodChecked);
            }
        }

        public bool IsDescriptionChecked
        {
            get
            {
                return m_isDescriptionChecked;
            }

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

        public ObservableCollection<TargetType> Targets
        {
            get
            {
                return m_targets;
            }

            // No equality check here, so every assignment, even of the same collection, notifies
            // the UI.
            set
            {
                m_targets = value;
                RaisePropertyChanged(() => Targets);
            }
        }

        public TargetType SelectedTarget
        {
            get
            {
                return m_selectedTarget;
            }

            set
            {
                // The comparison uses == on TargetType, so setting the already selected target
                // does nothing and leaves its handlers in place.
                if (m_selectedTarget == value)
                {
                    return;
                }

                // remove event handlers
                if (SelectedTarget != null)
                {
                    // At this point SelectedTarget still returns the old target, so its handlers
                    // come off before the field moves on. Only the selected target stays
                    // subscribed.
                    RemoveEventHandlers(SelectedTarget);
                }

                m_selectedTarget = value;

                //add event handlers
                if (SelectedTarget != null)
                {
                    AddEventHandlers(SelectedTarget);
                }

                RaisePropertyChanged(() => SelectedTarget);
                // SelectedSequence is computed from the target, so it must be refreshed whenever
                // the target changes.
                RaisePropertyChanged(() => SelectedSequence);
            }
        }

        public Sequence SelectedSequenceType
        {
            get
            {
                return m_selectedSequenceType;
            }

            set
            {
                if (m_selectedSequenceType == value)
                {
                    return;
                }
                
                m_selectedSequenceType = value;
                RaisePropertyChanged(() => SelectedSequenceType);
                // The displayed oligo depends on this choice, so SelectedSequence is notified as
                // well.
                RaisePropertyChanged(() => SelectedSequence);
            }
        }

        /// <summary>
        /// Maps SelectedSequenceType to one of the five oligos on the selected target. It returns
        /// null when there is no target, the target has no Sequences, or the type matches none of
        /// the cases.
        /// </summary>
        public OligoType SelectedSequence
        {
            get
            {
                if (SelectedTarget == null || SelectedTarget.Sequences == null)
                {
                    return null;
                }

                switch (SelectedSequenceType)
                {
                    case Sequence.ForwardPrimer:
                        return SelectedTarget.Sequences.ForwardPrimer;
                    case Sequence.ReversePrimer:
                        return SelectedTarget.Sequences.ReversePrimer;
                    case Sequence.Probe1:
                        return SelectedTarget.Sequences.Probe1;
                    case Sequence.Probe2:
                        return SelectedTarget.Sequences.Probe2;
                    case Sequence.Amplicon:
                        return SelectedTarget.Sequences.Amplicon;
                }

                return null;
            }
        }

        #endregion Public properties

        #region Protected methods

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // Prism's third argument keeps a strong reference to the handler, so these
            // subscriptions stay alive until they are explicitly unsubscribed. The filter lets
            // through only events for this Key and the Target section.
            m_rdmlSectionSelectionChangedEventToken = m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Subscribe(
                n =>
                {
                    RdmlItemChangeInformation info = n.Value;

                    if (info == null)
                    {
                        return;
                    }

                    switch (info.RdmlSectionItem)
                    {
                        // None stands for the section's own checkbox. IsChecked gates whether
                        // GetTargetDetailsEvent is answered at all.
                        case RdmlSectionItem.None:
                            {
                                IsChecked = info.IsChecked;
                                break;
                            }

                        case RdmlSectionItem.Description:
                            {
                                IsDescriptionChecked = info.IsChecked;
                                break;
                            }

                        case RdmlSectionItem.AmplificationEfficiencyMethod:
                            {
                                IsAmplificationEfficiencyMethodChecked = info.IsChecked;
                                break;
                            }

                        case RdmlSectionItem.Sequences:
                            {
                                IsSequencesChecked = info.IsChecked;
                                break;
                            }

                        case RdmlSectionItem.CommercialAssay:
                            {
                                IsCommercialAssayChecked = info.IsChecked;
                                break;
                            }
                    }
                },
                ThreadOption.UIThread,
                true,
                n => { return n.Key == Key && n.Value.RdmlSection == m_rdmlSection; });

            m_targetDetailsAvailableEventToken = m_eventAggregator.GetEvent<TargetDetailsAvailableEvent>().Subscribe(
                n =>
                {
                    // The incoming list is copied into a new collection. An empty list returns
                    // before InitializeTargets, so no target gets selected from it.
                    Targets = new ObservableCollection<TargetType>(n.Value); 
                    if (Targets == null || Targets.Count == 0)
                    {
                        return;
                    }

                    InitializeTargets();
                },
                ThreadOption.UIThread,
                true,
                n => { return n.Key == Key; });

            // The payload is only the key string. PublisherThread runs this handler synchronously
            // inside the requester's Publish call.
            m_getTargetDetailsEventToken = m_eventAggregator.GetEvent<GetTargetDetailsEvent>().Subscribe(
                n =>
                {
                    // When the section is unchecked, no ModifiedTargetDetailsAvailableEvent is
                    // published at all, not even an empty one.
                    if (!IsChecked)
                    {
                        return;
                    }

                    List<TargetType> targets = new List<TargetType>();
                    // A null Targets yields an empty reply. The copy step dereferences target.Sequences
                    // and target.CommercialAssay, which relies on InitializeTargets having filled
                    // every target.
                    foreach (TargetType target in Targets ?? new ObservableCollection<TargetType>())
                    {
                        // Id and Type are always copied. Description and amplification efficiency
                        // method are copied only when their box is checked and the source text is
                        // not null or empty.
                        TargetType newTarget = new TargetType();
                        newTarget.Id = target.Id;
                        newTarget.Id = target.Id;
                        newTarget.Type = target.Type;

                        if (IsDescriptionChecked && !String.IsNullOrEmpty(target.Description))
                        {
                            newTarget.Description = target.Description;
                        }

                        if (IsAmplificationEfficiencyMethodChecked && !String.IsNullOrEmpty(target.AmplificationEfficiencyMethod))
                        {
                            newTarget.AmplificationEfficiencyMethod = target.AmplificationEfficiencyMethod;
                        }

                        if (IsSequencesChecked)
                        {
                            // New OligoType objects receive the data through
                            // RdmlConverter.CopyData, so the published target holds its own
                            // sequence containers rather than the ones bound to the UI.
                            newTarget.Sequences = new SequencesType();
                            newTarget.Sequences.ForwardPrimer = new OligoType();
                            newTarget.Sequences.ReversePrimer = new OligoType();
                            newTarget.Sequences.Probe1 = new OligoType();
                            newTarget.Sequences.Probe2 = new OligoType();
                            newTarget.Sequences.Amplicon = new OligoType();

                            RdmlConverter.CopyData(target.Sequences.ForwardPrimer, newTarget.Sequences.ForwardPrimer);
                            RdmlConverter.CopyData(target.Sequences.ReversePrimer, newTarget.Sequences.ReversePrimer);
                            RdmlConverter.CopyData(target.Sequences.Probe1, newTarget.Sequences.Probe1);
                            RdmlConverter.CopyData(target.Sequences.Probe2, newTarget.Sequences.Probe2);
                            RdmlConverter.CopyData(target.Sequences.Amplicon, newTarget.Sequences.Amplicon);
                        }

                        if (IsCommercialAssayChecked)
                        {
                            // The commercial assay is copied into a fresh CommercialAssayType the
                            // same way, and only when its box is checked.
                            newTarget.CommercialAssay = new CommercialAssayType();
                            RdmlConverter.CopyData(target.CommercialAssay, newTarget.CommercialAssay);
                        }

                        targets.Add(newTarget);
                    }

                    // The reply goes out under the same Key, with one entry per target in Targets.
                    m_eventAggregator.GetEvent<ModifiedTargetDetailsAvailableEvent>().Publish(new KeyValuePair<string, List<TargetType>>(Key, targets));
                },
                ThreadOption.PublisherThread,
                true,
                n => { return n == Key; });
        }

        /// <summary>
        /// Each token is released and nulled, so a second call finds nothing left to remove.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_rdmlSectionSelectionChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Unsubscribe(m_rdmlSectionSelectionChangedEventToken);
                m_rdmlSectionSelectionChangedEventToken = null;
            }

            if (m_targetDetailsAvailableEventToken != null)
            {
                m_eventAggregator.GetEvent<TargetDetailsAvailableEvent>().Unsubscribe(m_targetDetailsAvailableEventToken);
                m_targetDetailsAvailableEventToken = null;
            }

            if (m_getTargetDetailsEventToken != null)
            {
                m_eventAggregator.GetEvent<GetTargetDetailsEvent>().Unsubscribe(m_getTargetDetailsEventToken);
                m_getTargetDetailsEventToken = null;
            }
        }

        /// <summary>
        /// The local teardown runs only when isCleaning is true and cleanup has not already run.
        /// The base cleanup runs in every case.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    // Setting SelectedTarget to null first goes through its setter, which detaches
                    // the PropertyChanged handlers before the list is cleared.
                    SelectedTarget = null;
                    if (Targets != null)
                    {
                        Targets.Clear();
                        Targets = null;
                    }
                }
            }

            base.Cleanup(isCleaning);
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// A null RDML result leaves Targets unset. An empty target list skips InitializeTargets,
        /// so no selection is made.
        /// </summary>
        void LoadTargetsData()
        {
            Infrastructure.RdmlType data= Infrastructure.RdmlConverter.GetRdmlData(MultiPlateRunScreenSetModel);

            if (data == null)
            {
                return;
            }

            // The collection is a copy of data.Target, so later list changes here do not affect
            // the array returned by GetRdmlData.
            Targets = new ObservableCollection<TargetType>(data.Target);
            if (Targets == null || Targets.Count == 0)
            {
                return;
            }

            InitializeTargets();
            data = null;
        }

        /// <summary>
        /// Requires a non-null, non-empty Targets because of Targets[0]; both callers check this
        /// first. Filling every missing part lets AddEventHandlers hook all five oligos and lets
        /// the GetTargetDetailsEvent copy read Sequences and CommercialAssay without null checks.
        /// </summary>
        void InitializeTargets()
        {
            foreach (TargetType t in Targets)
            {
                if (t.Sequences == null)
                {
                    t.Sequences = new SequencesType();
                }

                if (t.Sequences.ForwardPrimer == null)
                {
                    t.Sequences.ForwardPrimer = new OligoType();
                }

                if (t.Sequences.ReversePrimer == null)
                {
                    t.Sequences.ReversePrimer = new OligoType();
                }

                if (t.Sequences.Probe1 == null)
                {
                    t.Sequences.Probe1 = new OligoType();
                }

                if (t.Sequences.Probe2 == null)
                {
                    t.Sequences.Probe2 = new OligoType();
                }

                if (t.Sequences.Amplicon == null)
                {
                    t.Sequences.Amplicon = new OligoType();
                }

                if (t.CommercialAssay == null)
                {
                    t.CommercialAssay = new CommercialAssayType();
                }
            }

            // Going through the setter attaches handlers to the first target. The forward primer
            // becomes the shown sequence.
            SelectedTarget = Targets[0];
            SelectedSequenceType = Sequence.ForwardPrimer;
        }
        
        /// <summary>
        /// Publishes the flag for this Key and section first, then updates the count and notifies
        /// the UI of IsValid.
        /// </summary>
        void RaiseValidationStateChangedEvent(bool hasError)
        {
            m_eventAggregator.GetEvent<RdmlSectionValidationStateChangedEvent>().Publish(new KeyValuePair<string, KeyValuePair<RdmlSection, bool>>(Key, new KeyValuePair<RdmlSection, bool>(m_rdmlSection, hasError)));
            if (hasError)
            {
                m_errorCount++;
            }
            else
            {
                // The floor keeps the count at zero when there are more clears than raises.
                if (m_errorCount > 0)
                {
                    m_errorCount--;
                }
            }

            RaisePropertyChanged(() => IsValid);
        }

        /// <summary>
        /// Hooks one handler to the target, its commercial assay and each present oligo, so an edit
        /// at any of these levels reaches SelectedTarget_PropertyChanged. A target without
        /// Sequences returns after the assay.
        /// </summary>
        void AddEventHandlers(TargetType selectedTarget)
        {
            selectedTarget.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            if (selectedTarget.CommercialAssay != null)
            {
                selectedTarget.CommercialAssay.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences == null)
            {
                return;
            }

            if (selectedTarget.Sequences.ForwardPrimer != null)
            {
                selectedTarget.Sequences.ForwardPrimer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences.ReversePrimer != null)
            {
                selectedTarget.Sequences.ReversePrimer.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences.Probe1 != null)
            {
                selectedTarget.Sequences.Probe1.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences.Probe2 != null)
            {
                selectedTarget.Sequences.Probe2.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences.Amplicon != null)
            {
                selectedTarget.Sequences.Amplicon.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }
        }

        /// <summary>
        /// Mirrors AddEventHandlers. A new delegate for the same method on the same instance
        /// compares equal, so -= removes the handler added earlier.
        /// </summary>
        void RemoveEventHandlers(TargetType selectedTarget)
        {
            selectedTarget.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            if (selectedTarget.CommercialAssay != null)
            {
                selectedTarget.CommercialAssay.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences == null)
            {
                return;
            }

            if (selectedTarget.Sequences.ForwardPrimer != null)
            {
                selectedTarget.Sequences.ForwardPrimer.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences.ReversePrimer != null)
            {
                selectedTarget.Sequences.ReversePrimer.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences.Probe1 != null)
            {
                selectedTarget.Sequences.Probe1.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences.Probe2 != null)
            {
                selectedTarget.Sequences.Probe2.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }

            if (selectedTarget.Sequences.Amplicon != null)
            {
                selectedTarget.Sequences.Amplicon.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SelectedTarget_PropertyChanged);
            }
        }

        /// <summary>
        /// Any change other than IsInformationPresent recomputes that flag on the selected target,
        /// whichever object sent the change. Skipping that one property stops a change of the flag
        /// itself from starting another refresh.
        /// </summary>
        private void SelectedTarget_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsInformationPresent")
            {
                SelectedTarget.RefreshIsInformationPresentFlag();
            }
        }
        #endregion Private methods
    }
}
