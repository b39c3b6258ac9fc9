/*
 * Presents one segment of a thermal profile protocol as a bindable view model, holding one
 * PlateauViewModel per plateau interval of the wrapped model segment. InitializePlateaus builds
 * those plateaus in order, passing each one the right temperature of the plateau before it as its
 * start, beginning with the end temperature of the preceding segment. Change notices from the
 * model segment and data marker events from the plateaus are turned into property notifications
 * and into this class's own events, and cycle and data collection changes are published through
 * the event aggregator. For the chart, the class turns a plateau-local point into a segment point
 * by adding the widths of the plateaus before it, and it fills run progress plateau by plateau.
 * UnsubscribeEventHanlders detaches the handlers this instance attached and clears its plateau
 * list, and is meant to run before an instance is dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.ThermalProfile.Event;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using ThermalProfileProtocolPlateau = Agilent.AriaMx.ModelNew.ThermalProfileSetup.ThermalProfileProtocolPlateau;
using ThermalProfileProtocolRamp = Agilent.AriaMx.ModelNew.ThermalProfileSetup.ThermalProfileProtocolRamp;
using ThermalProfileProtocolSegment =
    Agilent.AriaMx.ModelNew.ThermalProfileSetup.ThermalProfileProtocolSegment;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Exported to MEF with the NonShared policy, so each import receives its own instance rather
    /// than a shared one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SegmentViewModel : NotificationObject
    {
        #region Members

        private double m_actualWidth;
        private double m_actualHeight;
        private bool m_isIgnoreMeltDataMarker;
        private bool m_isMiniMode;
        private bool m_isReadOnly;
        private ThermalProfileProtocolSegment m_thermalProfileProtocolSegment;
        private ObservableCollection<PlateauViewModel> m_plateaus;
        /// <summary>
        /// Cycle reached in the current run, set through UpdateCurrentRunCycle and shown by
        /// CurrentCycle only for a Run profile outside mini mode.
        /// </summary>
        private int m_currentRunCycle;
        /// <summary>
        /// End temperature of the preceding segment; InitializePlateaus starts the first plateau
        /// from it, and ResetPreviousSegmentEndTemperature restores it after
        /// SetSegmentLeftTemperature has changed it.
        /// </summary>
        private double m_lastSegmentEndTemp;
        /// <summary>
        /// Passed unchanged to every PlateauViewModel created, so each plateau knows where its
        /// segment sits among the segments.
        /// </summary>
        private ItemControlIndexer m_currentSegmentIndexer;
        private bool m_isNewSegment;
        private bool m_isSelected;
        private bool m_isPlateauPreviewShown;
        /// <summary>
        /// Read only by the Name setter's guard; the Name getter reads the model segment, not this
        /// field.
        /// </summary>
        private string m_name;
        private double m_plateauWidth;
        private bool m_isEnabled;
        /// <summary>
        /// Returned by CycleMaxValue for non-melt segments; its setter only stores a new value for
        /// Amplification segments.
        /// </summary>
        private int m_cycleMaxValue = 50;
        private ThermalProfileType m_thermalProfileType;
        /// <summary>
        /// Multiplier of Resolution in UpdateAllPlateaus: a ramp marker stays visible only when the
        /// next plateau rises by more than this many resolution steps.
        /// </summary>
        private double m_numberOfResolutionSteps = 3;
        private RampModeSettingViewModel m_rampModeSettingViewModel;
        private bool m_isHRMSubtitleVisible;

        /// <summary>
        /// Each of these events is raised by a matching On method, which returns at once when it
        /// has no subscriber.
        /// </summary>
        public event Action<SegmentViewModel> OpenRampModeDialog;
        public event Action<SegmentViewModel> SegmentSelected;
        public event Action<SegmentViewModel> SegmentUnselect;
        public event Action<SegmentViewModel> RemoveSegment;
        public event Action<string> PreviewChanged;
        public event Action<SegmentViewModel> ApplyNewSegment;
        public event Action<MouseWheelEventArgs> SegmentWheelScroll;
        public event EventHandler<EventArgs<MiniThermalProfileDataMarker>> DataMarkerSelectionChanged;
        public event EventHandler RampModeSettingChanged;

        /// <summary>
        /// Assigned last in the constructor; InitializePlateaus, which runs earlier, does not use
        /// it.
        /// </summary>
        protected IEventAggregator m_eventAggregator;

        #endregion Members

        #region Constructor

        /// <summary>
        /// The model segment must not be null, since its SegmentType is read and its ElementChanged
        /// event is subscribed to at once.
        /// </summary>
        public SegmentViewModel(ThermalProfileProtocolSegment thermalProfileProtocolSegment,
            ThermalProfileType thermalProfileType, double lastSegmentEndTemp,
            ItemControlIndexer currentSegmentIndexer, IEventAggregator eventAggregator,
            bool isIgnoreMeltDataMarker = false)
        {
            m_currentSegmentIndexer = currentSegmentIndexer;
            m_lastSegmentEndTemp = lastSegmentEndTemp;
            m_thermalProfileProtocolSegment = thermalProfileProtocolSegment;
            m_isPlateauPreviewShown = true;
            m_isEnabled = true;
            m_thermalProfileType = thermalProfileType;
            m_isIgnoreMeltDataMarker = isIgnoreMeltDataMarker;

            // Only HotStart, UDG and the non-HRM types receive a name here; the name is written
            // through the Name setter, so it also lands in the model segment.
            if (thermalProfileProtocolSegment.SegmentType == SegmentType.HotStart)
            {
                Name = LocalizationManager.HotStart;
            }
            else if (thermalProfileProtocolSegment.SegmentType == SegmentType.UDG)
            {
                Name = LocalizationManager.UDG;
            }
            else if (thermalProfileProtocolSegment.SegmentType == SegmentType.Melt &&
                     thermalProfileProtocolSegment.IsHRMMeltSegment)
            {
                // Both values come from the model itself, so the setters' equality checks return
                // at once and nothing is written; no name is assigned, so Name shows whatever the
                // model already holds.
                Resolution = thermalProfileProtocolSegment.Resolution;
                SoakTime = thermalProfileProtocolSegment.SoakTime;
            }
            else
            {
                Name = thermalProfileProtocolSegment.SegmentType.ToString();
            }

            m_plateaus = new ObservableCollection<PlateauViewModel>();

            // Keeps bound properties in step when the model segment is changed from elsewhere;
            // SetSegmentType moves this subscription and UnsubscribeEventHanlders removes it.
            m_thermalProfileProtocolSegment.ElementChanged +=
                ThermalProfileProtocolSegment_ElementChanged;

            // Resolved from the global service locator; its SelectedExperimentKey is the payload
            // of every UpdateDataCollectionEvent this class publishes.
            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();

            // Runs while m_isNewSegment is still false, so the plateaus start as not new; setting
            // IsNewSegment later pushes the value down to them.
            InitializePlateaus();

            m_eventAggregator = eventAggregator;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// This properties handles data bindings of segment inside thermal profile's steps/segments
        /// observablecollection
        /// </summary>
        public ThermalProfileProtocolSegment ThermalProfileProtocolSegment
        {
            get { return m_thermalProfileProtocolSegment; }
        }

        public bool IsEnabled
        {
            get { return m_isEnabled; }

            set
            {
                if (m_isEnabled == value)
                {
                    return;
                }
                m_isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged, unlike
        /// most setters here.
        /// </summary>
        public double PlateauWidth
        {
            get { return m_plateauWidth; }

            set
            {
                m_plateauWidth = value;
                RaisePropertyChanged(() => PlateauWidth);
            }
        }

        /// <summary>
        /// The getter reads the model; the setter writes both the model and m_name.
        /// </summary>
        public string Name
        {
            get { return m_thermalProfileProtocolSegment.Name; }

            set
            {
                // Once m_name equals the localized "NewSegment" string, every later assignment is
                // ignored, leaving both the field and the model segment's name unchanged.
                if (m_name == LocalizationManager.GetLocalizedString("NewSegment"))
                {
                    return;
                }

                m_name = value;
                m_thermalProfileProtocolSegment.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public bool IsPlateauPreviewShown
        {
            get { return m_isPlateauPreviewShown; }

            set
            {
                if (m_isPlateauPreviewShown == value)
                {
                    return;
                }
                m_isPlateauPreviewShown = value;
                RaisePropertyChanged(() => IsPlateauPreviewShown);
            }
        }

        public bool IsSelected
        {
            get { return m_isSelected; }

            set
            {
                if (m_isSelected == value)
                {
                    return;
                }
                m_isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Besides notifying, pushes the flag to every current plateau; IsHRMSubtitleVisible also
        /// returns false while this is true.
        /// </summary>
        public bool IsNewSegment
        {
            get { return m_isNewSegment; }

            set
            {
                if (m_isNewSegment == value)
                {
                    return;
                }
                m_isNewSegment = value;
                RaisePropertyChanged(() => IsNewSegment);

                foreach (var plateau in Plateaus)
                {
                    plateau.IsNewSegment = value;
                }
            }
        }

        public ItemControlIndexer CurrentSegmentIndexer
        {
            get { return m_currentSegmentIndexer; }

            set
            {
                if (m_currentSegmentIndexer == value)
                {
                    return;
                }
                m_currentSegmentIndexer = value;
                RaisePropertyChanged(() => CurrentSegmentIndexer);
            }
        }

        /// <summary>
        /// Pushed to every plateau; it also switches CurrentCycle from the run display to the cycle
        /// count and hides the HRM subtitle.
        /// </summary>
        public bool IsMiniMode
        {
            get { return m_isMiniMode; }

            set
            {
                if (m_isMiniMode == value)
                {
                    return;
                }

                m_isMiniMode = value;
                RaisePropertyChanged(() => IsMiniMode);

                foreach (var plateau in Plateaus)
                {
                    plateau.IsMiniMode = value;
                }
            }
        }

        /// <summary>
        /// Pushed to every current plateau; plateaus added later through the collection do not
        /// receive it here.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_isReadOnly; }

            set
            {
                if (m_isReadOnly == value)
                {
                    return;
                }

                m_isReadOnly = value;
                RaisePropertyChanged(() => IsReadOnly);

                foreach (var plateau in Plateaus)
                {
                    plateau.IsReadOnly = value;
                }
            }
        }

        public double ActualWidth
        {
            get { return m_actualWidth; }

            set
            {
                if (m_actualWidth == value)
                {
                    return;
                }

                m_actualWidth = value;
                RaisePropertyChanged(() => ActualWidth);
            }
        }

        public double ActualHeight
        {
            get { return m_actualHeight; }

            set
            {
                if (m_actualHeight == value)
                {
                    return;
                }

                m_actualHeight = value;
                RaisePropertyChanged(() => ActualHeight);
            }
        }

        /// <summary>
        /// The setter has no equality check, so every assignment notifies and publishes both
        /// events.
        /// </summary>
        public int NumberOfCyclesRequested
        {
            get { return m_thermalProfileProtocolSegment.NumberOfCyclesRequested; }

            set
            {
                // Clamps to the range 1 to 255: assigning 300 stores 255, and assigning 0 or a
                // negative number stores 1.
                if (value > 255)
                {
                    value = 255;
                }
                else if (value < 1)
                {
                    value = 1;
                }

                m_thermalProfileProtocolSegment.NumberOfCyclesRequested = value;
                RaisePropertyChanged(() => NumberOfCyclesRequested);

                // CurrentCycle's text is built from this count, so it must be refreshed too; the
                // aggregator event carries the property name as its payload.
                RaisePropertyChanged(() => CurrentCycle);
                m_eventAggregator.GetEvent<AmplificationCyclesChangeEvent>().Publish("NumberOfCyclesRequested");

                // update data collection for all segment item controls
                m_eventAggregator.GetEvent<UpdateDataCollectionEvent>()
                    .Publish(ExperimentService.SelectedExperimentKey);
            }
        }

        /// <summary>
        /// Melt segments always report a maximum of 1 cycle; other types report m_cycleMaxValue,
        /// which only Amplification segments can change.
        /// </summary>
        public int CycleMaxValue
        {
            get
            {
                if (SegmentType == SegmentType.Melt)
                {
                    return 1;
                }

                return m_cycleMaxValue;
            }

            set
            {
                if (SegmentType == SegmentType.Amplification)
                {
                    m_cycleMaxValue = value;
                    RaisePropertyChanged(() => CycleMaxValue);
                }
            }
        }

        /// <summary>
        /// Read-only text built from the model's cycle count and, during a run, from
        /// m_currentRunCycle.
        /// </summary>
        public string CurrentCycle
        {
            get
            {
                // During a run outside mini mode the text shows progress; for example, cycle 12 of
                // 40 is formatted into ThermalProfileCyclesWithNumber as 12 and 40.
                if (m_thermalProfileType == ThermalProfileType.Run && !m_isMiniMode)
                {
                    return string.Format(LocalizationManager.ThermalProfileCyclesWithNumber,
                        m_currentRunCycle,
                        m_thermalProfileProtocolSegment.NumberOfCyclesRequested);
                }

                // Otherwise the text is the count followed by a word: a count of 1 uses
                // ThermalProfileCycles and any count above 1 uses Cycles, as in "40" plus the
                // Cycles string.
                var cycles = LocalizationManager.ThermalProfileCycles;
                if (m_thermalProfileProtocolSegment.NumberOfCyclesRequested > 1)
                {
                    cycles = LocalizationManager.Cycles;
                }

                return string.Format("{0} {1}", m_thermalProfileProtocolSegment.NumberOfCyclesRequested, cycles);
            }
        }

        public SegmentType SegmentType
        {
            get { return m_thermalProfileProtocolSegment.SegmentType; }
        }

        /// <summary>
        /// The setter takes over a whole new collection: it sets every item's ParentSegment to this
        /// segment and then listens for later adds and removes.
        /// </summary>
        public ObservableCollection<PlateauViewModel> Plateaus
        {
            get { return m_plateaus; }

            set
            {
                if (value == m_plateaus)
                {
                    return;
                }

                m_plateaus = value;
                foreach (var plateau in m_plateaus)
                {
                    plateau.ParentSegment = this;
                }

                RaisePropertyChanged(() => Plateaus);
                // Subscribed after the existing items are handled, so only plateaus added
                // afterwards go through Plateaus_CollectionChanged.
                m_plateaus.CollectionChanged += Plateaus_CollectionChanged;
            }
        }

        /// <summary>
        /// Counts the model's intervals, ramps included, not the entries of Plateaus.
        /// </summary>
        public int TotalIntervals
        {
            get { return m_thermalProfileProtocolSegment.IntervalCount; }
        }

        public bool IsSpinnerFocused { get; set; }
        public bool IsHRMSubtitleFocused { get; set; }

        public RampModeSettingViewModel RampModeSettingViewModel
        {
            get { return m_rampModeSettingViewModel; }

            set
            {
                if (value == m_rampModeSettingViewModel)
                {
                    return;
                }

                m_rampModeSettingViewModel = value;
                RaisePropertyChanged(() => RampModeSettingViewModel);
            }
        }

        /// <summary>
        /// The stored flag is only returned when the segment is neither in mini mode nor new; the
        /// setter's check and notification use the stored flag alone.
        /// </summary>
        public bool IsHRMSubtitleVisible
        {
            get
            {
                //always hide in minimode
                if (m_isMiniMode)
                {
                    return false;
                }

                //hide in new segment
                if (m_isNewSegment)
                {
                    return false;
                }

                return m_isHRMSubtitleVisible;
            }

            set
            {
                if (value == m_isHRMSubtitleVisible)
                {
                    return;
                }

                m_isHRMSubtitleVisible = value;
                RaisePropertyChanged(() => IsHRMSubtitleVisible);
            }
        }

        /// <summary>
        /// Appends a degree sign to the resolution, so 0.2 is shown as "0.2°C", using the current
        /// culture's number format.
        /// </summary>
        public string HRMSubtitleResolution
        {
            get
            {
                return String.Format("{0}{1}",
                    ThermalProfileProtocolSegment.Resolution.ToString(), @"°C");
            }
        }

        /// <summary>
        /// Appends "s" to the soak time, so 10 is shown as "10s".
        /// </summary>
        public string HRMSubtitleSoakTime
        {
            get
            {
                return String.Format("{0}{1}",
                    ThermalProfileProtocolSegment.SoakTime, @"s");
            }
        }

        /// <summary>
        /// Changing the resolution re-runs UpdateAllPlateaus, because the visibility of each ramp
        /// marker depends on it.
        /// </summary>
        public double Resolution
        {
            get
            {
                return m_thermalProfileProtocolSegment.Resolution;
            }

            set
            {
                if (m_thermalProfileProtocolSegment.Resolution == value)
                {
                    return;
                }

                m_thermalProfileProtocolSegment.Resolution = value;
                // Runs before the notifications, so listeners of RampModeSettingChanged see
                // plateaus already updated; it reads Plateaus[0] and so expects at least one
                // plateau.
                UpdateAllPlateaus();

                RaisePropertyChanged(() => Resolution);
                RaisePropertyChanged(() => HRMSubtitleResolution);
                OnRampModeSettingChanged();
            }
        }

        public int SoakTime
        {
            get
            {
                return m_thermalProfileProtocolSegment.SoakTime;
            }

            set
            {
                // The equality check runs before clamping, so an out-of-range value that clamps to
                // the current value still notifies.
                if (m_thermalProfileProtocolSegment.SoakTime == value)
                {
                    return;
                }

                // Clamps to the range 3 to 30 seconds: assigning 45 stores 30, and assigning 1
                // stores 3.
                if (value > 30)
                {
                    value = 30;
                }
                else if (value < 3)
                {
                    value = 3;
                }

                m_thermalProfileProtocolSegment.SoakTime = value;

                RaisePropertyChanged(() => SoakTime);
                RaisePropertyChanged(() => HRMSubtitleSoakTime);
                OnRampModeSettingChanged();
            }
        }

        /// <summary>
        /// Set in the constructor through the service locator; it stays public and settable.
        /// </summary>
        public IExperimentService ExperimentService { get; set; }

        #endregion Properties

        #region Locale Event Notification Methods

        protected virtual void OnApplyNewSegment(SegmentViewModel segment)
        {
            if (ApplyNewSegment == null)
            {
                return;
            }

            ApplyNewSegment(segment);
        }

        protected virtual void OnPreviewChanged(string segmentType)
        {
            if (PreviewChanged == null)
            {
                return;
            }

            PreviewChanged(segmentType);
        }

        protected virtual void OnOpenDialog(SegmentViewModel segment)
        {
            //Call only if implemented by subscriber
            if (OpenRampModeDialog == null)
            {
                return;
            }

            OpenRampModeDialog(segment);
        }

        /// <summary>
        /// IsSelected becomes true only when a subscriber exists, and only after the subscribers
        /// have run.
        /// </summary>
        protected virtual void OnSegmentSelected(SegmentViewModel segment)
        {
            if (SegmentSelected == null)
            {
                return;
            }

            SegmentSelected(segment);
            IsSelected = true;
        }

        /// <summary>
        /// Unlike OnSegmentSelected, this does not clear IsSelected; that is left to the
        /// subscribers.
        /// </summary>
        protected virtual void OnSegmentUnselect(SegmentViewModel segment)
        {
            if (SegmentUnselect == null)
            {
                return;
            }

            SegmentUnselect(segment);
        }

        /// <summary>
        /// The data collection update is published only when RemoveSegment had a subscriber, since
        /// the method returns before reaching it otherwise.
        /// </summary>
        protected virtual void OnRemoveSegment(SegmentViewModel segment)
        {
            if (RemoveSegment == null)
            {
                return;
            }

            RemoveSegment(segment);

            // update data collection for all segment item controls
            m_eventAggregator.GetEvent<UpdateDataCollectionEvent>()
                .Publish(ExperimentService.SelectedExperimentKey);
        }

        private void OnWheelScrollSegment(MouseWheelEventArgs e)
        {
            if (SegmentWheelScroll == null)
            {
                return;
            }

            SegmentWheelScroll(e);
        }

        #endregion Locale Event Notification Methods

        #region Private Methods

        /// <summary>
        /// Translates the model's typed change notices into PropertyChanged for the bound
        /// properties derived from them; notices of any other type are ignored.
        /// </summary>
        private void ThermalProfileProtocolSegment_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            if (e is NumberOfCyclesRequestedChangedEventArgs)
            {
                RaisePropertyChanged(() => CurrentCycle);
            }

            if (e is ResolutionChangedEventArgs)
            {
                RaisePropertyChanged(() => HRMSubtitleResolution);
            }

            if (e is SegmentNameChangedEventArgs)
            {
                RaisePropertyChanged(() => Name);
            }

            if (e is SoakTimeChangedEventArgs)
            {
                RaisePropertyChanged(() => HRMSubtitleSoakTime);
            }
        }

        /// <summary>
        /// Handles only Add and Remove, and only the first item of each change; Reset, which
        /// ObservableCollection.Clear raises, does nothing here.
        /// </summary>
        private void Plateaus_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                var newPlateau = e.NewItems[0] as PlateauViewModel;

                // A plateau added later gets the same wiring as those built in InitializePlateaus:
                // a parent link, hidden plateau markers for Melt segments and both marker
                // handlers.
                newPlateau.ParentSegment = this;
                if (SegmentType == SegmentType.Melt)
                {
                    newPlateau.PlateauDataMarkerViewModel.IsHidden = true;
                }

                newPlateau.DataMarkerEnableChanged += plateauViewModel_DataMarkerEnableChanged;
                newPlateau.DataMarkerSelectionChanged += plateauViewModel_DataMarkerSelectionChanged;
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // The removed plateau's own handlers are detached and this segment stops listening
                // to it, so a dropped plateau no longer calls back here.
                var oldPlateau = e.OldItems[0] as PlateauViewModel;
                if (oldPlateau != null)
                {
                    oldPlateau.UnsubscribeEventHandlers();
                    oldPlateau.DataMarkerEnableChanged -= plateauViewModel_DataMarkerEnableChanged;
                    oldPlateau.DataMarkerSelectionChanged -= plateauViewModel_DataMarkerSelectionChanged;
                }
            }
        }

        #region New Methods

        /// <summary>
        /// Rebuilds the plateau list from the model intervals, keeping only plateau intervals; each
        /// plateau gets the interval before it as its ramp and the previous plateau's right
        /// temperature as its start.
        /// </summary>
        private void InitializePlateaus()
        {
            int index = 0;
            int totalIndexCount = 0;
            bool isPreviousRampDataMarkerEnabled = false;

            double previousRight = m_lastSegmentEndTemp;

            ItemControlIndexer indexer;

            var newPlateausList = new List<PlateauViewModel>();

            if (m_thermalProfileProtocolSegment.IntervalCount > 0)
            {
                // Half the interval count is taken as the number of plateaus: 6 intervals give 3,
                // and integer division turns 5 into 2; this number decides which plateau is
                // treated as Last.
                totalIndexCount = m_thermalProfileProtocolSegment.IntervalCount / 2;

                foreach (IThermalProfileProtocolInterval element in m_thermalProfileProtocolSegment.IntervalList)
                {
                    var plateau = element as ThermalProfileProtocolPlateau;

                    if (plateau != null)
                    {
                        // The interval just before the plateau is taken as its ramp; if that
                        // interval is not a ramp, previousRamp is null and the ramp data marker
                        // starts disabled.
                        var prevIndex = m_thermalProfileProtocolSegment.IntervalList.IndexOf(element) - 1;
                        var previousRamp = m_thermalProfileProtocolSegment.IntervalList[prevIndex] as ThermalProfileProtocolRamp;

                        if (previousRamp == null)
                        {
                            isPreviousRampDataMarkerEnabled = false;
                        }
                        else
                        {
                            isPreviousRampDataMarkerEnabled = previousRamp.IsCollectDataEnabled;
                        }

                        // there is only one plateau in the list
                        if (index == 0 && totalIndexCount == 1)
                        {
                            indexer = ItemControlIndexer.OnlyOne;
                        }
                        else if (index == 0)
                        {
                            indexer = ItemControlIndexer.First;
                        }
                        else if (index == totalIndexCount - 1)
                        {
                            indexer = ItemControlIndexer.Last;
                        }
                        else
                        {
                            indexer = ItemControlIndexer.Middle;
                        }

                        // previousRight is the start temperature: for the first plateau it is the
                        // preceding segment's end, and after that the right temperature of the
                        // previous plateau.
                        var newPlateau = new PlateauViewModel(plateau, previousRamp, previousRight,
                            isPreviousRampDataMarkerEnabled,
                            m_thermalProfileProtocolSegment.NumberOfCyclesRequested,
                            indexer, m_currentSegmentIndexer, m_isIgnoreMeltDataMarker);

                        newPlateau.DataMarkerSelectionChanged += plateauViewModel_DataMarkerSelectionChanged;
                        newPlateau.DataMarkerEnableChanged += plateauViewModel_DataMarkerEnableChanged;

                        //headless view
                        if (SegmentType == SegmentType.Melt &&
                            newPlateau.CurrentPlateauIndexer == ItemControlIndexer.First)
                        {
                            // In a Melt segment the first plateau's ramp marker is hidden.
                            newPlateau.RampDataMarkerViewModel.IsHidden = true;
                        }

                        //handle first ramp data marker visibility, while minimizing/restoring plugin view
                        if (SegmentType == SegmentType.Melt && previousRight > newPlateau.RightTemperature)
                        {
                            // A Melt ramp that falls, for example from 95 to 60, gets its ramp
                            // marker hidden.
                            newPlateau.RampDataMarkerViewModel.IsHidden = true;
                        }

                        // A rising Melt ramp whose marker is enabled, for example from 65 to 95,
                        // is flagged as high-resolution melt.
                        if (SegmentType == SegmentType.Melt && previousRight < newPlateau.RightTemperature &&
                            newPlateau.RampDataMarkerViewModel.IsEnabled)
                        {
                            newPlateau.RampDataMarkerViewModel.IsHighResolutionMelt = true;
                        }

                        // Plateau markers are hidden in every Melt segment, matching what
                        // Plateaus_CollectionChanged does for plateaus added later.
                        if (SegmentType == SegmentType.Melt)
                        {
                            newPlateau.PlateauDataMarkerViewModel.IsHidden = true;
                        }

                        newPlateau.IsNewSegment = IsNewSegment;

                        newPlateausList.Add(newPlateau);

                        // Advances the chain so that the next plateau starts at this plateau's
                        // right temperature.
                        previousRight = plateau.RightTemperature;
                        index = index + 1;
                    }
                }
            }

            // The old collection is detached before it is cleared and replaced, so it no longer
            // calls Plateaus_CollectionChanged after being dropped.
            if (Plateaus != null)
            {
                Plateaus.CollectionChanged -= Plateaus_CollectionChanged;
                Plateaus.Clear();
            }

            // Assigned through the property, so each new plateau gets ParentSegment set and the
            // new collection is subscribed to.
            Plateaus = new ObservableCollection<PlateauViewModel>(newPlateausList);
        }

        /// <summary>
        /// Re-raises a plateau's marker selection with this segment as sender;
        /// plateauViewModel_DataMarkerSelectionChanged has already set the plateau index in the
        /// data.
        /// </summary>
        private void OnDataMarkerSelectionChanged(MiniThermalProfileDataMarker data)
        {
            if (DataMarkerSelectionChanged != null)
            {
                DataMarkerSelectionChanged(this, new EventArgs<MiniThermalProfileDataMarker>(data));
            }
        }

        /// <summary>
        /// Raised with a null EventArgs, so subscribers must not read the arguments.
        /// </summary>
        private void OnRampModeSettingChanged()
        {
            if (RampModeSettingChanged != null)
            {
                RampModeSettingChanged(this, null);
            }
        }

        #endregion New Methods

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Detaches this segment from each plateau's selection event, has each plateau drop its own
        /// handlers, clears the list and finally detaches from the model segment.
        /// </summary>
        public void UnsubscribeEventHanlders()
        {
            if (Plateaus != null)
            {
                foreach (var plateau in Plateaus)
                {
                    plateau.DataMarkerSelectionChanged -= plateauViewModel_DataMarkerSelectionChanged;
                    plateau.UnsubscribeEventHandlers();
                }

                Plateaus.CollectionChanged -= Plateaus_CollectionChanged;
                Plateaus.Clear();
            }

            if (m_thermalProfileProtocolSegment != null)
            {
                m_thermalProfileProtocolSegment.ElementChanged -= ThermalProfileProtocolSegment_ElementChanged;
            }
        }

        /// <summary>
        /// Looks up the sending plateau in Plateaus and stamps its position into the marker data
        /// before re-raising; a sender not in the list raises nothing.
        /// </summary>
        public void plateauViewModel_DataMarkerSelectionChanged(object sender,
            EventArgs<MiniThermalProfileDataMarker> e)
        {
            var data = e.Data;
            foreach (var plateau in Plateaus)
            {
                if (plateau == (sender as PlateauViewModel))
                {
                    // The index is the plateau's place in Plateaus, so for the third plateau
                    // SegmentElementIndex becomes 2.
                    data.SegmentElementIndex = Plateaus.IndexOf(plateau);
                    OnDataMarkerSelectionChanged(data);
                    break;
                }
            }
        }

        /// <summary>
        /// In segments other than Amplification, enabling a marker switches off every other enabled
        /// plateau or ramp marker in the same segment; Amplification segments leave the other
        /// markers as they are.
        /// </summary>
        public void plateauViewModel_DataMarkerEnableChanged(object sender, Infrastructure.EventArgs<DataMarkerViewModel> e)
        {          
            var data = e.Data;
            var thisPlateau = sender as PlateauViewModel;

            if (thisPlateau == null)
            {
                return;
            }

            if (thisPlateau.ParentSegment.SegmentType != SegmentType.Amplification)
            {
                foreach (var plateau in Plateaus)
                {
                    if (plateau.PlateauDataMarkerViewModel.IsEnabled &&
                        thisPlateau.ParentSegment == plateau.ParentSegment &&
                        plateau.PlateauDataMarkerViewModel != data)
                    {
                        // The handler is detached while the marker is switched off and attached
                        // again afterwards, so the change does not run this method again for that
                        // plateau.
                        plateau.DataMarkerEnableChanged -= plateauViewModel_DataMarkerEnableChanged;
                        plateau.PlateauDataMarkerViewModel.IsEnabled = false;
                        plateau.DataMarkerEnableChanged += plateauViewModel_DataMarkerEnableChanged;
                    }

                    if (plateau.RampDataMarkerViewModel.IsEnabled &&
                        thisPlateau.ParentSegment == plateau.ParentSegment &&
                        plateau.RampDataMarkerViewModel != data)
                    {
                        plateau.DataMarkerEnableChanged -= plateauViewModel_DataMarkerEnableChanged;
                        plateau.RampDataMarkerViewModel.IsEnabled = false;
                        plateau.DataMarkerEnableChanged += plateauViewModel_DataMarkerEnableChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes ramp marker visibility from the plateau temperatures and Resolution; it reads
        /// Plateaus[0] and so needs at least one plateau.
        /// </summary>
        public void UpdateAllPlateaus()
        {
            // The first plateau's ramp marker is always hidden, unselected and disabled, whatever
            // its temperatures.
            Plateaus[0].RampDataMarkerViewModel.IsHidden = true;
            Plateaus[0].RampDataMarkerViewModel.IsSelected = false;
            Plateaus[0].RampDataMarkerViewModel.IsEnabled = false;

            for (int i = 1; i < Plateaus.Count; i++)
            {
                //RampDataMarkerViewModel
                var previousRight = Plateaus[i-1].RightTemperature;
                // Each later plateau's start is reset to the previous plateau's right temperature
                // before the check.
                Plateaus[i].SetPreviousEndTemperature(previousRight);

                // With Resolution 0.2 and a previous right temperature of 65, the threshold
                // becomes 65 + 3 × 0.2 = 65.6.
                previousRight += m_numberOfResolutionSteps*Resolution;

                // A plateau ending at 65.5 does not clear that threshold, so its ramp marker is
                // hidden, unselected and disabled.
                if (previousRight >= Plateaus[i].RightTemperature)
                {
                    Plateaus[i].RampDataMarkerViewModel.IsHidden = true;
                    Plateaus[i].RampDataMarkerViewModel.IsSelected = false;
                    Plateaus[i].RampDataMarkerViewModel.IsEnabled = false;
                }

                // A plateau ending at 95 clears it, so its ramp marker is shown again; it is not
                // re-enabled here, so a marker disabled earlier stays off.
                if (previousRight < Plateaus[i].RightTemperature)
                {
                    Plateaus[i].RampDataMarkerViewModel.IsHidden = false;
                }
            }
        }

        /// <summary>
        /// The last plateau's right temperature is where the segment ends; an empty plateau list
        /// has no such value.
        /// </summary>
        public double GetSegmentRightTemperature()
        {
            return Plateaus[Plateaus.Count - 1].RightTemperature;
        }

        /// <summary>
        /// Reads the first plateau by index, so it needs at least one plateau; the value is also
        /// kept for ResetPreviousSegmentEndTemperature and later rebuilds.
        /// </summary>
        public void SetSegmentLeftTemperature(double temperature)
        {
            var firstPlateau = m_plateaus[0];
            if (firstPlateau != null)
            {
                firstPlateau.SetPreviousEndTemperature(temperature);
                m_lastSegmentEndTemp = temperature;
            }
        }

        /// <summary>
        /// Raises no notification for Name, SegmentType, CurrentCycle or the HRM properties; only
        /// Plateaus is notified, and only when the plateaus are rebuilt.
        /// </summary>
        public void SetSegmentType(ThermalProfileProtocolSegment thermalProfileProtocolSegment)
        {
            m_thermalProfileProtocolSegment.ElementChanged -= ThermalProfileProtocolSegment_ElementChanged;
            m_thermalProfileProtocolSegment = thermalProfileProtocolSegment;
            m_thermalProfileProtocolSegment.ElementChanged += ThermalProfileProtocolSegment_ElementChanged;
            // Replacing the model moves the ElementChanged subscription to it, and plateaus are
            // rebuilt only when it has intervals; an empty model leaves the old plateaus in place.
            if (m_thermalProfileProtocolSegment.IntervalCount > 0)
            {
                InitializePlateaus();
            }
        }

        /// <summary>
        /// Notifies only when the cycle changes; the value is only shown by CurrentCycle during a
        /// Run profile outside mini mode.
        /// </summary>
        public void UpdateCurrentRunCycle(int currentRunCycle)
        {
            if (m_currentRunCycle == currentRunCycle)
            {
                return;
            }

            m_currentRunCycle = currentRunCycle;
            RaisePropertyChanged(() => CurrentCycle);
        }

        /// <summary>
        /// Converts a plateau-local point to segment coordinates by adding the widths of all
        /// earlier plateaus to X.
        /// </summary>
        public Point GetCurrentPlateauPoint(int segmentElementNumber, double temperature,
            double elapsedTime)
        {
            double widthMultiplier = 0;
            // With earlier widths of 100 and 120 and segmentElementNumber 2, the offset is 220, so
            // a local X of 30 becomes 250.
            for (int i = 0; i < segmentElementNumber; i++)
            {
                widthMultiplier += Plateaus[i].ActualWidth;
            }

            var point = Plateaus[segmentElementNumber].GetCurrentPlateauPoint(temperature, elapsedTime);
            point.X += widthMultiplier;
            return point;
        }

        /// <summary>
        /// Same width sum as GetCurrentPlateauPoint, but the offset is added only when the ramp
        /// point's Y is not 0.
        /// </summary>
        public Point GetCurrentRampPoint(int segmentElementNumber, double temperature)
        {
            double widthMultiplier = 0;
            for (int i = 0; i < segmentElementNumber; i++)
            {
                widthMultiplier += Plateaus[i].ActualWidth;
            }

            var point = Plateaus[segmentElementNumber].GetCurrentRampPoint(temperature);

            // A point with Y equal to 0 keeps its plateau-local X unchanged.
            if (point.Y != 0)
            {
                point.X += widthMultiplier;
            }

            return point;
        }

        /// <summary>
        /// Puts back the start temperature from the preceding segment, as stored by the constructor
        /// or by SetSegmentLeftTemperature; an empty list is skipped.
        /// </summary>
        public void ResetPreviousSegmentEndTemperature()
        {
            if (Plateaus.Count > 0)
            {
                Plateaus[0].SetPreviousEndTemperature(m_lastSegmentEndTemp);
            }
        }

        /// <summary>
        /// Makes the first plateau start from the segment's own final temperature: with one plateau
        /// ending at 95 it starts at 95, and with right temperatures 95, 60 and 72 it starts at 72.
        /// </summary>
        public void SetFirstPlateauLastEndTemperature()
        {
            if (Plateaus.Count == 1)
            {
                Plateaus[0].SetPreviousEndTemperature(Plateaus[0].RightTemperature);
            }
            else if (Plateaus.Count > 1)
            {
                Plateaus[0].SetPreviousEndTemperature(Plateaus[Plateaus.Count - 1].RightTemperature);
            }
        }

        /// <summary>
        /// Applies the same fill state to every plateau; ResetSegmentViewFillArea does the same
        /// with ProgressRegionFillState.None.
        /// </summary>
        public void FillFullSegmentViewArea(ProgressRegionFillState fillState)
        {
            foreach (var plateau in Plateaus)
            {
                plateau.FillEntirePlateauViewArea(fillState);
            }
        }

        public void ResetSegmentViewFillArea()
        {
            foreach (var plateau in Plateaus)
            {
                plateau.FillEntirePlateauViewArea(ProgressRegionFillState.None);
            }
        }

        /// <summary>
        /// Leaves the fill state set through FillFullSegmentViewArea to each plateau's own
        /// ResetCurrentRunArea.
        /// </summary>
        public void ResetCurrentRunSegmentViewFillArea()
        {
            foreach (var plateau in Plateaus)
            {
                plateau.ResetCurrentRunArea();
            }
        }

        /// <summary>
        /// Marks run progress up to the plateau at segmentElementNumber, which must be a valid
        /// index into Plateaus.
        /// </summary>
        public void UpdateCurrentRunProgressRegion(int segmentElementNumber, bool isPlateau,
            double plateauElapsedTime, int cycle, double temperature)
        {
            // Every plateau before the current one is filled completely for the given cycle.
            for (int i = 0; i < segmentElementNumber; i++)
            {
                Plateaus[i].FillCurrentRunArea(cycle);
            }

            // The current plateau is filled only partly, from the elapsed time or the temperature
            // reached, depending on isPlateau.
            Plateaus[segmentElementNumber].FillCurrentRunArea(cycle, isPlateau,
                plateauElapsedTime, temperature);
        }

        /// <summary>
        /// Publishes the same cycle change event as the NumberOfCyclesRequested setter, even when
        /// ApplyNewSegment has no subscriber.
        /// </summary>
        public void HandleApplyNewSegment()
        {
            OnApplyNewSegment(this);

            m_eventAggregator.GetEvent<AmplificationCyclesChangeEvent>().Publish("NumberOfCyclesRequested");
        }

        /// <summary>
        /// These Handle methods are the public entry points that raise this segment's events with
        /// this instance or the given arguments; without subscribers they do nothing.
        /// </summary>
        public void HandleOpenRampModeDialog()
        {
            OnOpenDialog(this);
        }

        public void HandlePreviewChanged(string segmentType)
        {
            OnPreviewChanged(segmentType);
        }

        public void HandleSelectedSegment()
        {
            OnSegmentSelected(this);
        }

        public void HandleUnselectSegment()
        {
            OnSegmentUnselect(this);
        }

        public void HandleRemoveSegment()
        {
            OnRemoveSegment(this);
        }

        public void HandleWheelScrollSegment(MouseWheelEventArgs e)
        {
            OnWheelScrollSegment(e);
        }

        #endregion Public Methods
    }
}
