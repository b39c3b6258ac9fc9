/*
 * Holds the sample part of an RDML export: the list of samples, which optional sample sections the
 * user has ticked, and error flags for those sections. Samples come from RdmlConverter at
 * construction, or later from a SampleDetailsAvailableEvent. Each sample gets fresh empty section
 * objects and the first one is selected, and PropertyChanged handlers on the selected sample and
 * its sections make it refresh its information flag. Ticks arrive through
 * RdmlSectionSelectionChangedEvent, and an error flag counts toward IsValid only while its section
 * is ticked; each change is also published as RdmlSectionValidationStateChangedEvent. On
 * GetSampleDetailsEvent, copies of the samples reduced to their ids and ticked sections are
 * published back, and every subscription filters on this instance's Key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class SampleInformationViewModel : ResultPageViewModelBase
    {
        #region Fields

        private SubscriptionToken m_rdmlSectionSelectionChangedEventToken;
        /// <summary>
        /// This value is fixed to the Sample section. It is used both to filter incoming selection
        /// events and to tag the validation events this class publishes.
        /// </summary>
        private RdmlSection m_rdmlSection = RdmlSection.Sample;
        private bool m_isChecked;
        private bool m_isCDNASynthesisMethodChecked;
        private bool m_isTemplateRNAQualityChecked;
        private bool m_isTemplateRNAQuantityChecked;
        private bool m_isTemplateDNAQualityIsChecked;
        private bool m_isTemplateDNAQuantityChecked;
        private ObservableCollection<SampleType> m_samples;
        private SampleType m_selectedSample;
        private SubscriptionToken m_thermalCyclingConditionsAvailableEventToken;
        private bool m_hasErrorInDNAQuantity;
        private SubscriptionToken m_getSampleDetailsEventToken;
        private bool m_hasErrorInRNAQuality;
        private bool m_hasErrorInDNAQuality;
        private bool m_hasErrorInRNAQuantity;
        private bool m_hasErrorInDNAQualityMethod;
        private bool m_hasErrorInRNAQualityMethod;
        /// <summary>
        /// This is the number of error reports counted by RaiseValidationStateChangedEvent. It
        /// never drops below zero, and IsValid is true only when it is zero.
        /// </summary>
        private int m_errorCount;
        /// <summary>
        /// This holds the id of the first thermal cycling condition seen, from the converter or
        /// from ThermalCyclingConditionsAvailableEvent, and stays null if neither supplied one.
        /// IsThermalCyclingConditionIncluded writes it into the selected sample when that option is
        /// turned on.
        /// </summary>
        private string m_thermalCyclingConditionId;
        private SubscriptionToken m_sampleDetailsAvailableEventToken;

        #endregion //Fields

        #region Constructor

        [ImportingConstructor]
        public SampleInformationViewModel(IEventAggregator eventAggregator, IExperimentService service,
            IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Samples are loaded from the current run data right away; a later
            // SampleDetailsAvailableEvent replaces them.
            LoadSampleInformationData();
        }

        #endregion //Constructor

        #region IReportableViewModel Members

        public bool IsValid
        {
            get { return m_errorCount == 0; }
        }

        #endregion //IReportableViewModel Members

        #region Public Properties

        public bool HasErrorInDNAQualityMethod
        {
            get { return m_hasErrorInDNAQualityMethod; }
            set
            {
                if (m_hasErrorInDNAQualityMethod == value)
                { return; }

                m_hasErrorInDNAQualityMethod = value;
                // An error flag feeds the validation count only while its section is ticked; the
                // tick setters account for flags that are already set when the tick changes. For
                // example, with DNA quality ticked, setting this flag to true raises the count
                // from 0 to 1 and IsValid becomes false, and setting it back to false returns the
                // count to 0.
                if (IsTemplateDNAQualityChecked)
                { RaiseValidationStateChangedEvent(value); }
            }
        }

        public bool HasErrorInRNAQualityMethod
        {
            get { return m_hasErrorInRNAQualityMethod; }
            set
            {
                if (m_hasErrorInRNAQualityMethod == value)
                { return; }

                m_hasErrorInRNAQualityMethod = value;
                // RNA quality has two flags sharing one tick, this one and HasErrorInRNAQuality,
                // so up to two errors can be counted for that section.
                if (IsTemplateRNAQualityChecked)
                { RaiseValidationStateChangedEvent(value); }
            }
        }

        public bool HasErrorInRNAQuality
        {
            get { return m_hasErrorInRNAQuality; }
            set
            {
                if (m_hasErrorInRNAQuality == value)
                { return; }

                m_hasErrorInRNAQuality = value;
                if (IsTemplateRNAQualityChecked)
                { RaiseValidationStateChangedEvent(value); }
            }
        }

        public bool HasErrorInDNAQuality
        {
            get { return m_hasErrorInDNAQuality; }
            set
            {
                if (m_hasErrorInDNAQuality == value)
                { return; }

                m_hasErrorInDNAQuality = value;
                if (IsTemplateDNAQualityChecked)
                { RaiseValidationStateChangedEvent(value); }
            }
        }

        public bool HasErrorInRNAQuantity
        {
            get { return m_hasErrorInRNAQuantity; }
            set
            {
                if (m_hasErrorInRNAQuantity == value)
                { return; }

                m_hasErrorInRNAQuantity = value;
                if (IsTemplateRNAQuantityChecked)
                { RaiseValidationStateChangedEvent(value); }
            }
        }

        public bool HasErrorInDNAQuantity
        {
            get { return m_hasErrorInDNAQuantity; }
            set
            {
                if (m_hasErrorInDNAQuantity == value)
                { return; }

                m_hasErrorInDNAQuantity = value;
                if (IsTemplateDNAQuantityChecked)
                { RaiseValidationStateChangedEvent(value); }
            }
        }

        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                if (m_isChecked == value)
                { return; }

                m_isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public bool IsCDNASynthesisMethodChecked
        {
            get { return m_isCDNASynthesisMethodChecked; }
            set
            {
                if (m_isCDNASynthesisMethodChecked == value)
                { return; }

                m_isCDNASynthesisMethodChecked = value;
                RaisePropertyChanged(() => IsCDNASynthesisMethodChecked);
            }
        }

        public bool IsTemplateRNAQualityChecked
        {
            get { return m_isTemplateRNAQualityChecked; }
            set
            {
                if (m_isTemplateRNAQualityChecked == value)
                { return; }

                // This runs before the new tick is stored and passes the new tick value as the
                // error flag. Ticking a section that has a standing error adds to the count, and
                // unticking removes it. For example, with both RNA quality flags set, ticking
                // raises the count by 2 and unticking brings it back down by 2.
                if (HasErrorInRNAQuality)
                { RaiseValidationStateChangedEvent(value); }

                if (HasErrorInRNAQualityMethod)
                { RaiseValidationStateChangedEvent(value); }

                m_isTemplateRNAQualityChecked = value;
                RaisePropertyChanged(() => IsTemplateRNAQualityChecked);
            }
        }

        public bool IsTemplateRNAQuantityChecked
        {
            get { return m_isTemplateRNAQuantityChecked; }
            set
            {
                if (m_isTemplateRNAQuantityChecked == value)
                { return; }

                // Quantity sections have a single error flag, so at most one report is counted
                // here.
                if (HasErrorInRNAQuantity)
                { RaiseValidationStateChangedEvent(value); }

                m_isTemplateRNAQuantityChecked = value;
                RaisePropertyChanged(() => IsTemplateRNAQuantityChecked);
            }
        }

        public bool IsTemplateDNAQualityChecked
        {
            get { return m_isTemplateDNAQualityIsChecked; }
            set
            {
                if (m_isTemplateDNAQualityIsChecked == value)
                { return; }

                if (HasErrorInDNAQuality)
                { RaiseValidationStateChangedEvent(value); }

                if (HasErrorInDNAQualityMethod)
                { RaiseValidationStateChangedEvent(value); }

                m_isTemplateDNAQualityIsChecked = value;
                RaisePropertyChanged(() => IsTemplateDNAQualityChecked);
            }
        }

        public bool IsTemplateDNAQuantityChecked
        {
            get { return m_isTemplateDNAQuantityChecked; }
            set
            {
                if (m_isTemplateDNAQuantityChecked == value)
                { return; }

                if (HasErrorInDNAQuantity)
                { RaiseValidationStateChangedEvent(value); }

                m_isTemplateDNAQuantityChecked = value;
                RaisePropertyChanged(() => IsTemplateDNAQuantityChecked);
            }
        }

        public ObservableCollection<SampleType> Samples
        {
            get { return m_samples; }
            set
            {
                // Unlike the other setters, this one has no equality check, so assigning the same
                // list still raises a change notification.
                m_samples = value;
                RaisePropertyChanged(() => Samples);
            }
        }

        /// <summary>
        /// Gets or sets the selected sample.
        /// </summary>
        public SampleType SelectedSample
        {
            get { return m_selectedSample; }
            set
            {
                if (m_selectedSample == value)
                { return; }

                // Handlers come off the old sample before the field changes. Otherwise, edits to a
                // previously selected sample would keep triggering a refresh on whichever sample
                // is selected now.
                if (SelectedSample != null)
                { RemoveEventHandlers(SelectedSample); }

                m_selectedSample = value;

                if (SelectedSample != null)
                { AttachEventHandlers(SelectedSample); }

                RaisePropertyChanged(() => SelectedSample);
                // IsThermalCyclingConditionIncluded reads from the selected sample, so it is
                // re-announced whenever the selection changes.
                RaisePropertyChanged(() => IsThermalCyclingConditionIncluded);
            }
        }

        public IEnumerable<QuantityUnitType> QuantityUnits
        {
            // Returns every defined value of the enum, to be offered as unit choices.
            get { return System.Enum.GetValues(typeof(QuantityUnitType)).Cast<QuantityUnitType>(); }
        }

        public IEnumerable<PrimingMethodType> PrimingMethods
        {
            get { return System.Enum.GetValues(typeof(PrimingMethodType)).Cast<PrimingMethodType>(); }
        }

        public bool IsThermalCyclingConditionIncluded
        {
            get
            {
                if (SelectedSample == null)
                { return false; }

                // This reads through CdnaSynthesisMethod and ThermalCyclingConditions, which
                // InitializeSamples creates for every sample before one is selected.
                return !string.IsNullOrEmpty(SelectedSample.CdnaSynthesisMethod.ThermalCyclingConditions.Id);
            }
            set
            {
                if (SelectedSample == null)
                { return; }

                // Turning the option on copies the stored id and turning it off clears it to
                // empty. If no condition id was ever found, the stored id is null, so turning it
                // on still leaves the getter returning false.
                SelectedSample.CdnaSynthesisMethod.ThermalCyclingConditions.Id = value ? m_thermalCyclingConditionId : string.Empty;
                RaisePropertyChanged(() => IsThermalCyclingConditionIncluded);
            }
        }

        #endregion //Public Properties

        #region Private Methods

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Each subscription here runs on the UI thread, keeps a strong reference to this view
            // model (so Cleanup must unsubscribe) and filters on Key. This one also requires the
            // payload's section to be Sample.
            m_rdmlSectionSelectionChangedEventToken =
                    m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Subscribe(
                            n =>
                            {
                                var a_Data = n.Value;
                                if (a_Data == null)
                                { return; }

                                // None sets the overall IsChecked, which decides whether
                                // GetSampleDetailsEvent gets a reply; the other items map to
                                // single optional sections. Going through the property setters
                                // keeps validation counting and change notifications in step.
                                switch (a_Data.RdmlSectionItem)
                                {
                                    case RdmlSectionItem.None:
                                        this.IsChecked = a_Data.IsChecked;
                                        break;
                                    case RdmlSectionItem.CDNASynthesisMethod:
                                        this.IsCDNASynthesisMethodChecked = a_Data.IsChecked;
                                        break;
                                    case RdmlSectionItem.TemplateRNAQuality:
                                        this.IsTemplateRNAQualityChecked = a_Data.IsChecked;
                                        break;
                                    case RdmlSectionItem.TemplateRNAQuantity:
                                        this.IsTemplateRNAQuantityChecked = a_Data.IsChecked;
                                        break;
                                    case RdmlSectionItem.TemplateDNAQuality:
                                        this.IsTemplateDNAQualityChecked = a_Data.IsChecked;
                                        break;
                                    case RdmlSectionItem.TemplateDNAQuantity:
                                        this.IsTemplateDNAQuantityChecked = a_Data.IsChecked;
                                        break;
                                    default:
                                        break;
                                }
                            }, ThreadOption.UIThread, true,
                            n => n.Key == Key && n.Value.RdmlSection == m_rdmlSection);

            m_sampleDetailsAvailableEventToken =
                    m_eventAggregator.GetEvent<SampleDetailsAvailableEvent>().Subscribe(
                            n =>
                            {
                                // The list is replaced outright. An empty payload stops before
                                // InitializeSamples, which would otherwise fail on Samples[0].
                                Samples = new ObservableCollection<SampleType>(n.Value);
                                if (Samples == null || Samples.Count == 0)
                                { return; }

                                InitializeSamples();
                            }, ThreadOption.UIThread, true,
                            n => n.Key == Key);

            m_thermalCyclingConditionsAvailableEventToken =
                    m_eventAggregator.GetEvent<ThermalCyclingConditionsAvailableEvent>().Subscribe(
                            n =>
                            {
                                if (n.Value == null)
                                { return; }

                                // Only the first condition's id is kept. A null or empty payload
                                // leaves the previous id in place.
                                var a_IdReferenceType = n.Value.FirstOrDefault();
                                if (a_IdReferenceType != null)
                                { m_thermalCyclingConditionId = a_IdReferenceType.Id; }

                            }, ThreadOption.UIThread, true,
                            n => n.Key == Key);

            // With PublisherThread this handler runs synchronously inside the requester's Publish
            // call. The filter compares the payload string with Key.
            m_getSampleDetailsEventToken =
                    m_eventAggregator.GetEvent<GetSampleDetailsEvent>().Subscribe(
                            n =>
                            {
                                // When the Sample section is unticked, nothing is published, so
                                // the requester receives no ModifiedSampleDetailsAvailableEvent
                                // from this instance.
                                if (IsChecked == false)
                                { return; }

                                var a_SampleList = new List<SampleType>();
                                SampleType a_Sample;

                                // Each output item is a new SampleType carrying the id plus copies
                                // of the ticked sections only; unticked sections stay as a new
                                // SampleType has them. For example, two samples with only RNA
                                // quantity ticked give two entries, each holding its Id and the
                                // RNA quantity value and unit.
                                foreach (var a_AnalyteSample in Samples ?? Enumerable.Empty<SampleType>())
                                {
                                    a_Sample = new SampleType();
                                    a_Sample.Id = a_AnalyteSample.Id;

                                    if (IsCDNASynthesisMethodChecked == true)
                                    {
                                        a_Sample.CdnaSynthesisMethod = new CdnaSynthesisMethodType();
                                        a_Sample.CdnaSynthesisMethod.DnaseTreatment = a_AnalyteSample.CdnaSynthesisMethod.DnaseTreatment;
                                        a_Sample.CdnaSynthesisMethod.Enzyme = a_AnalyteSample.CdnaSynthesisMethod.Enzyme;
                                        a_Sample.CdnaSynthesisMethod.PrimingMethodSpecified = a_AnalyteSample.CdnaSynthesisMethod.PrimingMethodSpecified;
                                        a_Sample.CdnaSynthesisMethod.PrimingMethod = a_AnalyteSample.CdnaSynthesisMethod.PrimingMethod;

                                        // The thermal cycling reference object is shared rather
                                        // than copied, and only when its id is non-empty, that is,
                                        // when IsThermalCyclingConditionIncluded was on for that
                                        // sample.
                                        if (!string.IsNullOrEmpty(a_AnalyteSample.CdnaSynthesisMethod.ThermalCyclingConditions.Id))
                                        { a_Sample.CdnaSynthesisMethod.ThermalCyclingConditions = a_AnalyteSample.CdnaSynthesisMethod.ThermalCyclingConditions; }
                                    }

                                    if (IsTemplateRNAQualityChecked == true)
                                    {
                                        a_Sample.TemplateRNAQuality = new TemplateQualityType();
                                        a_Sample.TemplateRNAQuality.Method = a_AnalyteSample.TemplateRNAQuality.Method;
                                        a_Sample.TemplateRNAQuality.Result = a_AnalyteSample.TemplateRNAQuality.Result;
                                    }

                                    if (IsTemplateRNAQuantityChecked == true)
                                    {
                                        a_Sample.TemplateRNAQuantity = new QuantityType();
                                        a_Sample.TemplateRNAQuantity.Value = a_AnalyteSample.TemplateRNAQuantity.Value;
                                        a_Sample.TemplateRNAQuantity.Unit = a_AnalyteSample.TemplateRNAQuantity.Unit;
                                    }

                                    if (IsTemplateDNAQualityChecked == true)
                                    {
                                        a_Sample.TemplateDNAQuality = new TemplateQualityType();
                                        a_Sample.TemplateDNAQuality.Method = a_AnalyteSample.TemplateDNAQuality.Method;
                                        a_Sample.TemplateDNAQuality.Result = a_AnalyteSample.TemplateDNAQuality.Result;
                                    }

                                    if (IsTemplateDNAQuantityChecked == true)
                                    {
                                        a_Sample.TemplateDNAQuantity = new QuantityType();
                                        a_Sample.TemplateDNAQuantity.Value = a_AnalyteSample.TemplateDNAQuantity.Value;
                                        a_Sample.TemplateDNAQuantity.Unit = a_AnalyteSample.TemplateDNAQuantity.Unit;
                                    }

                                    a_SampleList.Add(a_Sample);
                                }

                                // The reply is keyed with this instance's Key. With Samples null
                                // or empty, the published list is empty.
                                m_eventAggregator.GetEvent<ModifiedSampleDetailsAvailableEvent>().Publish(
                                    new KeyValuePair<string, List<SampleType>>(Key, a_SampleList)
                                );
                            }, ThreadOption.PublisherThread, true,
                            n => n == Key);

        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Each token is set to null after unsubscribing, so a second call skips subscriptions
            // that were already released.
            if (m_rdmlSectionSelectionChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<RdmlSectionSelectionChangedEvent>().Unsubscribe(m_rdmlSectionSelectionChangedEventToken);
                m_rdmlSectionSelectionChangedEventToken = null;
            }

            if (m_sampleDetailsAvailableEventToken != null)
            {
                m_eventAggregator.GetEvent<SampleDetailsAvailableEvent>().Unsubscribe(m_sampleDetailsAvailableEventToken);
                m_sampleDetailsAvailableEventToken = null;
            }

            if (m_thermalCyclingConditionsAvailableEventToken != null)
            {
                m_eventAggregator.GetEvent<ThermalCyclingConditionsAvailableEvent>().Unsubscribe(m_thermalCyclingConditionsAvailableEventToken);
                m_thermalCyclingConditionsAvailableEventToken = null;
            }

            if (m_getSampleDetailsEventToken != null)
            {
                m_eventAggregator.GetEvent<GetSampleDetailsEvent>().Unsubscribe(m_getSampleDetailsEventToken);
                m_getSampleDetailsEventToken = null;
            }
        }

        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    // Assigning null goes through the SelectedSample setter, which detaches the
                    // handlers from the last selected sample.
                    this.SelectedSample = null;

                    if (Samples != null)
                    {
                        Samples.Clear();
                        Samples = null;
                    }
                }
            }

            base.Cleanup(isCleaning);
        }

        private void LoadSampleInformationData()
        {
            // The RDML data is built from this view model's MultiPlateRunScreenSetModel; a null
            // result leaves Samples unset.
            var a_Data = RdmlConverter.GetRdmlData(MultiPlateRunScreenSetModel);

            if (a_Data == null)
            { return; }

            Samples = new ObservableCollection<SampleType>(a_Data.Sample);
            // With no samples, the method returns before reading the thermal cycling conditions,
            // so the stored condition id stays null.
            if (Samples == null || Samples.Count == 0)
            { return; }

            InitializeSamples();

            if (a_Data.ThermalCyclingConditions != null && a_Data.ThermalCyclingConditions.Count > 0)
            {
                // An id reference is built for every condition, but only the first entry's id is
                // kept.
                var a_IdReference = new List<IdReferencesType>();
                foreach (var a_ThermalCyclingConditions in a_Data.ThermalCyclingConditions)
                {
                    a_IdReference.Add(new IdReferencesType
                    {
                        Id = a_ThermalCyclingConditions.Id
                    });
                }

                if (a_IdReference == null)
                { return; }

                var a_IdReferenceType = a_IdReference.FirstOrDefault();
                if (a_IdReferenceType != null)
                { m_thermalCyclingConditionId = a_IdReferenceType.Id; }
            }
        }

        private void RemoveEventHandlers(SampleType selectedSample)
        {
            selectedSample.PropertyChanged -= SelectedSample_PropertyChanged;

            // A section object may be null, so each is checked before it is unhooked. The
            // ThermalCyclingConditions check sits inside the cDNA check because that object hangs
            // off CdnaSynthesisMethod.
            if (selectedSample.CdnaSynthesisMethod != null)
            {
                selectedSample.CdnaSynthesisMethod.PropertyChanged -= SelectedSample_PropertyChanged;

                if (selectedSample.CdnaSynthesisMethod.ThermalCyclingConditions != null)
                { selectedSample.CdnaSynthesisMethod.ThermalCyclingConditions.PropertyChanged -= SelectedSample_PropertyChanged; }
            }


            if (selectedSample.TemplateRNAQuality != null)
            { selectedSample.TemplateRNAQuality.PropertyChanged -= SelectedSample_PropertyChanged; }


            if (selectedSample.TemplateRNAQuantity != null)
            { selectedSample.TemplateRNAQuantity.PropertyChanged -= SelectedSample_PropertyChanged; }

            if (selectedSample.TemplateDNAQuality != null)
            { selectedSample.TemplateDNAQuality.PropertyChanged -= SelectedSample_PropertyChanged; }

            if (selectedSample.TemplateDNAQuantity != null)
            { selectedSample.TemplateDNAQuantity.PropertyChanged -= SelectedSample_PropertyChanged; }
        }

        private void AttachEventHandlers(SampleType selectedSample)
        {
            // One handler serves the sample and every section object, so an edit to any of them
            // reaches SelectedSample_PropertyChanged. Only the objects present at selection time
            // are hooked.
            selectedSample.PropertyChanged += SelectedSample_PropertyChanged;

            if (selectedSample.CdnaSynthesisMethod != null)
            {
                selectedSample.CdnaSynthesisMethod.PropertyChanged += SelectedSample_PropertyChanged;

                if (selectedSample.CdnaSynthesisMethod.ThermalCyclingConditions != null)
                { selectedSample.CdnaSynthesisMethod.ThermalCyclingConditions.PropertyChanged += SelectedSample_PropertyChanged; }
            }


            if (selectedSample.TemplateRNAQuality != null)
            { selectedSample.TemplateRNAQuality.PropertyChanged += SelectedSample_PropertyChanged; }


            if (selectedSample.TemplateRNAQuantity != null)
            { selectedSample.TemplateRNAQuantity.PropertyChanged += SelectedSample_PropertyChanged; }

            if (selectedSample.TemplateDNAQuality != null)
            { selectedSample.TemplateDNAQuality.PropertyChanged += SelectedSample_PropertyChanged; }

            if (selectedSample.TemplateDNAQuantity != null)
            { selectedSample.TemplateDNAQuantity.PropertyChanged += SelectedSample_PropertyChanged; }
        }

        private void InitializeSamples()
        {
            // Every section is replaced with a fresh object, which discards whatever the converter
            // or the event supplied for those sections. Both quantities start with the unit Cop.
            foreach (var a_Sample in Samples)
            {
                a_Sample.CdnaSynthesisMethod = new CdnaSynthesisMethodType();
                a_Sample.CdnaSynthesisMethod.ThermalCyclingConditions = new IdReferencesType();
                a_Sample.TemplateDNAQuality = new TemplateQualityType();
                a_Sample.TemplateDNAQuantity = new QuantityType { Unit = QuantityUnitType.Cop };
                a_Sample.TemplateRNAQuality = new TemplateQualityType();
                a_Sample.TemplateRNAQuantity = new QuantityType { Unit = QuantityUnitType.Cop };
            }

            // Selection happens only after the sections exist, so AttachEventHandlers hooks the
            // new objects. Both callers return early on an empty list, so index 0 exists here.
            this.SelectedSample = Samples[0];
        }

        private void RaiseValidationStateChangedEvent(bool hasError)
        {
            // The section and flag are published first, then the count is adjusted: true adds one,
            // and false removes one unless the count is already zero. For example, a count of 1
            // with false gives 0, while a count of 0 with false stays 0.
            m_eventAggregator.GetEvent<RdmlSectionValidationStateChangedEvent>().Publish(
                    new KeyValuePair<string, KeyValuePair<RdmlSection, bool>>(
                            Key, new KeyValuePair<RdmlSection, bool>(m_rdmlSection, hasError)));

            if (hasError)
            { m_errorCount++; }
            else if (m_errorCount > 0)
            { m_errorCount--; }

            RaisePropertyChanged(() => IsValid);
        }

        #endregion // Private Methods

        void SelectedSample_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change except to IsInformationPresent makes the selected sample recompute that
            // flag. Skipping that name means a change raised for the flag itself does not start
            // another refresh.
            if (e.PropertyName != "IsInformationPresent")
            { SelectedSample.RefreshIsInformationPresentFlag(); }
        }
    }
}
