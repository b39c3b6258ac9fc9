/*
 * Keeps the view state for one plateau of a thermal profile and the ramp that leads into it,
 * wrapping a ThermalProfileProtocolPlateau and a ThermalProfileProtocolRamp. Edits to temperature,
 * duration and touchdown steps pass through setters that clamp the values and write them into the
 * plateau model. ElementChanged events from the model flow back to refresh bound properties,
 * drawing geometry and touchdown validation. UpdateTemperaturePoint turns the control size and
 * temperatures into the points of the ramp-and-plateau polygon, and the run-progress methods build
 * fill polygons from those points. The plateau and ramp DataMarkerViewModel children have their
 * selection and enable events rewrapped and re-raised here, and UnsubscribeEventHandlers releases
 * the subscriptions the constructor makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using System.Windows;

using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.ThermalProfile.Event;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// View model for one plateau. The plateau is drawn in the right half of its own area, and the
    /// ramp from the previous temperature is drawn in the left half.
    /// </summary>
    public class PlateauViewModel : NotificationObject
    {
        /// <summary>
        /// Shortest plateau duration, in seconds, allowed while the plateau data marker is enabled.
        /// It is enforced by the DurationInSeconds setter and the enable handler, and it is
        /// reported through DurationMinValue and to the touchdown limits.
        /// </summary>
        private const int m_minimumDurationWithDataMarker = 3;
        private double m_actualWidth, m_actualHeight, m_intervalWidth;
        /// <summary>
        /// Drawing points in control coordinates. The previous end point sits at x = 0, the left
        /// point at half the width, and the right point at the full width.
        /// </summary>
        private Point m_leftTemperaturePoint, m_rightTemperaturePoint, m_previousEndTemperaturePoint, m_dataMarkerOnRampPoint;
        private Point m_plateauZeroTemperatureStartPoint, m_plateauZeroTemperatureEndPoint;
        private bool m_isReadOnly, m_isMiniMode, m_isNewSegment, m_isSelected, m_isMouseOver;
        private bool m_isFillPlateauViewArea, m_isFillWithLastCycleIntensity, m_isFillCurrentRunArea, m_isPlateauDragged;
        private int m_currentRunCycle;
        /// <summary>
        /// Temperature at which the ramp into this plateau starts. It is drawn as
        /// PreviousEndTemperaturePoint and can be replaced through SetPreviousEndTemperature.
        /// </summary>
        private double m_lastNodeTemperature;
        private int m_numberOfCyclesRequested;
        private Thickness m_durationNumericUpDownMargin;
        private Thickness m_temperatureNumericUpDownMargin;
        private ItemControlIndexer m_currentPlateauIndexer, m_parentSegmentIndexer;
        private ThermalProfileProtocolPlateau m_thermalProfileProtocolPlateau;
        private ThermalProfileProtocolRamp m_thermalProfileProtocolRamp;
        private List<Point> m_currentRunAreaPoints;
        private List<Point> m_plateauViewAreaPoints;
        /// <summary>
        /// Marker children, created in the constructor and never null after it. Several setters and
        /// methods dereference them without checks.
        /// </summary>
        private DataMarkerViewModel m_plateauDataMarkerViewModel, m_rampDataMarkerViewModel;
        public event EventHandler<Infrastructure.EventArgs<MiniThermalProfileDataMarker>> DataMarkerSelectionChanged;
        public event EventHandler<Infrastructure.EventArgs<DataMarkerViewModel>> DataMarkerEnableChanged;

        public event Action<PlateauViewModel> SelectedPlateauChanged;
        public event Action<PlateauViewModel> OpenTouchdownSettingsDialog;

        /// <summary>
        /// Resolved when the field initializer runs, which is before the constructor body, so the
        /// service locator must already be configured when a PlateauViewModel is created.
        /// </summary>
        IEventAggregator m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

        public PlateauViewModel(ThermalProfileProtocolPlateau thermalProfileProtocolPlateau, ThermalProfileProtocolRamp thermalProfileProtocolRamp, double lastNodeTemperature, bool collectDataOnRamp, int numberOfCyclesRequested, ItemControlIndexer plateauIndexer, ItemControlIndexer parentSegmentIndexer, bool isIgnoreMeltDataMarker = false)
        {
            // The fields are written directly rather than through the setters, so IntervalWidth
            // stays 0 and no points are computed until ActualWidth, ActualHeight or a temperature
            // change triggers UpdateTemperaturePoint.
            m_actualWidth = 50;// HARD CODED INITIAL VALUES
            m_actualHeight = 100; // HARD CODED INITIAL VALUES
            m_currentPlateauIndexer = plateauIndexer;
            m_parentSegmentIndexer = parentSegmentIndexer;
            // This runs before m_thermalProfileProtocolPlateau is assigned. The setter's
            // ValidateTouchdownSettings call passes harmlessly only because that method first
            // checks the plateau for null.
            NumberOfCyclesRequested = numberOfCyclesRequested;
            m_isFillPlateauViewArea = false;
            m_isFillWithLastCycleIntensity = false;

            m_lastNodeTemperature = lastNodeTemperature;
            m_thermalProfileProtocolPlateau = thermalProfileProtocolPlateau;
            m_thermalProfileProtocolRamp = thermalProfileProtocolRamp;

            m_isNewSegment = false;

            m_durationNumericUpDownMargin = new Thickness(-24, 0, 0, 0);
            m_temperatureNumericUpDownMargin = new Thickness(-10, 0, 0, 0);

            IsSpinnerFocused = false;
            IsPlateauDragged = false;

            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();

            // The marker children must exist before DisableAndUncheckMeltDataMarker and the final
            // ValidateTouchdownSettings, because both read them.
            RampDataMarkerViewModel = new DataMarkerViewModel(thermalProfileProtocolRamp);
            PlateauDataMarkerViewModel = new DataMarkerViewModel(thermalProfileProtocolPlateau);

            if (isIgnoreMeltDataMarker)
            {
                DisableAndUncheckMeltDataMarker();
            }

            RampDataMarkerViewModel.DataMarkerSelectionChanged += RampDataMarkerViewModel_DataMarkerSelectionChanged;
            PlateauDataMarkerViewModel.DataMarkerSelectionChanged += PlateauDataMarkerViewModel_DataMarkerSelectionChanged;

            // Both markers use the same enable handler, which acts on the DataMarkerViewModel
            // passed to it rather than on a fixed child.
            RampDataMarkerViewModel.DataMarkerEnabledChanged += PlateauDataMarkerViewModel_DataMarkerEnabledChanged;
            PlateauDataMarkerViewModel.DataMarkerEnabledChanged += PlateauDataMarkerViewModel_DataMarkerEnabledChanged;

            m_thermalProfileProtocolPlateau.ElementChanged += ThermalProfileProtocolPlateau_ElementChanged;

            if (m_thermalProfileProtocolPlateau.ParentSegment != null)
            {
                m_thermalProfileProtocolPlateau.ParentSegment.ElementChanged += ParentSegment_ElementChanged;
            }

            m_currentRunAreaPoints = new List<Point>();
            m_plateauViewAreaPoints = new List<Point>();

            // This is the first real validation. It also creates TouchdownSettingsViewModel
            // through CalculateMinMaxValues, so the min and max step properties are filled once
            // construction ends.
            ValidateTouchdownSettings();
        }

        /// <summary>
        /// Must be assigned before IsMouseOver, LeftTemperature or a temperature change event is
        /// used, because those dereference it without a null check.
        /// </summary>
        public SegmentViewModel ParentSegment { get; set; }
        public ThermalProfileProtocolPlateau ThermalProfileProtocolPlateau
        {
            get
            {
                return m_thermalProfileProtocolPlateau;
            }
        }

        public bool IsMouseOver
        {
            get
            {
                return m_isMouseOver;
            }
            set
            {
                // Hover is ignored entirely in read-only mode, so the markers do not appear on
                // hover.
                if (m_isReadOnly)
                {
                    return;
                }

                if (m_isMouseOver == value)
                {
                    return;
                }

                m_isMouseOver = value;
                // The plateau marker shows on hover in every segment type. The ramp marker follows
                // hover only in gradient segments.
                PlateauDataMarkerViewModel.IsVisible = value;

                if (ParentSegment.SegmentType == SegmentType.Gradient)
                {
                    RampDataMarkerViewModel.IsVisible = value;
                }

                RaisePropertyChanged(() => IsMouseOver);
            }
        }

        public Thickness TemperatureNumericUpDownMargin
        {
            get
            {
                return m_temperatureNumericUpDownMargin;
            }
            set
            {
                if (m_temperatureNumericUpDownMargin == value)
                {
                    return;
                }

                m_temperatureNumericUpDownMargin = value;
                RaisePropertyChanged(() => TemperatureNumericUpDownMargin);
            }
        }


        public Thickness DurationNumericUpDownMargin
        {
            get
            {
                return m_durationNumericUpDownMargin;
            }
            set
            {
                if (m_durationNumericUpDownMargin == value)
                {
                    return;
                }

                m_durationNumericUpDownMargin = value;
                RaisePropertyChanged(() => DurationNumericUpDownMargin);
            }
        }


        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                if (m_isSelected == value)
                {
                    return;
                }

                m_isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                OnSelectedPlateauChanged();
            }
        }

        public ItemControlIndexer CurrentPlateauIndexer
        {
            get
            {
                return m_currentPlateauIndexer;
            }
            set
            {
                if (m_currentPlateauIndexer == value)
                {
                    return;
                }

                m_currentPlateauIndexer = value;
                // IsLastPlateauInSegment is derived from the indexer, so its notification is
                // raised along with the indexer's.
                RaisePropertyChanged(() => IsLastPlateauInSegment);
                RaisePropertyChanged(() => CurrentPlateauIndexer);
            }
        }


        public DataMarkerViewModel RampDataMarkerViewModel
        {
            get
            {
                return m_rampDataMarkerViewModel;
            }
            set
            {
                if (m_rampDataMarkerViewModel == value)
                {
                    return;
                }

                m_rampDataMarkerViewModel = value;
                RaisePropertyChanged(() => RampDataMarkerViewModel);
            }
        }


        public DataMarkerViewModel PlateauDataMarkerViewModel
        {
            get
            {
                return m_plateauDataMarkerViewModel;
            }
            set
            {
                if (m_plateauDataMarkerViewModel == value)
                {
                    return;
                }

                m_plateauDataMarkerViewModel = value;
                RaisePropertyChanged(() => PlateauDataMarkerViewModel);
            }
        }

        public bool IsNewSegment
        {
            get
            {
                return m_isNewSegment;
            }
            set
            {
                if (m_isNewSegment == value)
                {
                    return;
                }

                m_isNewSegment = value;
                RaisePropertyChanged(() => IsNewSegment);
            }
        }

        public bool IsMiniMode
        {
            get
            {
                return m_isMiniMode;
            }
            set
            {
                if (m_isMiniMode == value)
                {
                    return;
                }

                m_isMiniMode = value;
                // Mini mode is pushed into both marker children so that they match this plateau.
                PlateauDataMarkerViewModel.IsMiniMode = value;
                RampDataMarkerViewModel.IsMiniMode = value;
                RaisePropertyChanged(() => IsMiniMode);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return m_isReadOnly;
            }
            set
            {
                if (m_isReadOnly == value)
                {
                    return;
                }

                m_isReadOnly = value;

                PlateauDataMarkerViewModel.IsReadOnly = value;
                RampDataMarkerViewModel.IsReadOnly = value;

                RaisePropertyChanged(() => IsReadOnly);
            }
        }

        public bool IsLastPlateauInSegment
        {
            get
            {
                // True for the last plateau of a segment and for a plateau that is the only one in
                // its segment.
                return m_currentPlateauIndexer == ItemControlIndexer.Last || m_currentPlateauIndexer == ItemControlIndexer.OnlyOne;
            }
        }

        public double ActualWidth
        {
            get
            {
                return m_actualWidth;
            }
            set
            {
                if (m_actualWidth == value)
                {
                    return;
                }

                m_actualWidth = value;
                // The interval is half the width because the ramp takes the left half and the
                // plateau takes the right half. For example, a width of 50 gives an IntervalWidth
                // of 25.
                IntervalWidth = m_actualWidth / 2;

                // The geometry is rebuilt with the new width before the width change is announced,
                // so bindings see consistent points.
                UpdateTemperaturePoint();

                RaisePropertyChanged(() => ActualWidth);
            }
        }


        public double ActualHeight
        {
            get
            {
                return m_actualHeight;
            }
            set
            {
                if (m_actualHeight == value)
                {
                    return;
                }

                m_actualHeight = value;
                UpdateTemperaturePoint();

                RaisePropertyChanged(() => ActualHeight);
            }
        }

        public double IntervalWidth
        {
            get
            {
                return m_intervalWidth;
            }
            set
            {
                if (m_intervalWidth == value)
                {
                    return;
                }

                m_intervalWidth = value;
                RaisePropertyChanged(() => IntervalWidth);
            }
        }


        public double LeftTemperature
        {
            get
            {
                return m_thermalProfileProtocolPlateau.LeftTemperature;
            }
            set
            {
                if (m_thermalProfileProtocolPlateau.LeftTemperature == value)
                {
                    return;
                }

                // Clamping happens after the equality test against the raw input. Values above
                // 99.9 become 99. Values below 40 become 40 in an amplification segment, and
                // values below 25 become 25 in any other segment. For example, 35 becomes 40 in
                // amplification but stays 35 elsewhere.
                if (value > 99.9)
                {
                    value = 99;
                }
                else if (value < 40 && ParentSegment.SegmentType == SegmentType.Amplification)
                {
                    value = 40;
                }
                else if (value < 25)
                {
                    value = 25;
                }

                m_thermalProfileProtocolPlateau.LeftTemperature = value;

                RaisePropertyChanged(() => LeftTemperature);

                // Copying the value to the right temperature keeps the plateau level.
                // RightTemperature applies its own clamp afterwards.
                RightTemperature = value;

                ValidateTouchdownSettings();
              
               
            }
        }


        public double RightTemperature
        {
            get
            {
                return m_thermalProfileProtocolPlateau.RightTemperature;
            }
            set
            {
                if (m_thermalProfileProtocolPlateau.RightTemperature == value)
                {
                    return;
                }

                // This clamp has no amplification floor. A right temperature set directly may go
                // as low as 25, whereas one set through LeftTemperature is clamped to 40 first in
                // an amplification segment.
                if (value > 99.9)
                {
                    value = 99;
                }
                else if (value < 25)
                {
                    value = 25;
                }

                m_thermalProfileProtocolPlateau.RightTemperature = value;

                RaisePropertyChanged(() => RightTemperature);
            }
        }


        public int DurationInSeconds
        {
            get
            {
                return m_thermalProfileProtocolPlateau.DurationInSeconds;
            }
            set
            {
                // When the plateau marker is enabled and the input is below 3, the model receives
                // 3 and the setter returns early. That path skips this setter's validation and its
                // property notification.
                if (m_plateauDataMarkerViewModel.IsEnabled && value < m_minimumDurationWithDataMarker)
                {
                    m_thermalProfileProtocolPlateau.DurationInSeconds = m_minimumDurationWithDataMarker;
                    return;
                }

                if (m_thermalProfileProtocolPlateau.DurationInSeconds == value)
                {
                    return;
                }

                // The model is written before validation, because ValidateTouchdownSettings reads
                // DurationInSeconds back from the model.
                m_thermalProfileProtocolPlateau.DurationInSeconds = value;
                ValidateTouchdownSettings();
                RaisePropertyChanged(() => DurationInSeconds);
            }
        }


        public Point PreviousEndTemperaturePoint
        {
            get
            {
                return m_previousEndTemperaturePoint;
            }
            set
            {
                if (m_previousEndTemperaturePoint == value)
                {
                    return;
                }

                m_previousEndTemperaturePoint = value;
                RaisePropertyChanged(() => PreviousEndTemperaturePoint);
            }
        }


        public Point LeftTemperaturePoint
        {
            get
            {
                return m_leftTemperaturePoint;
            }
            set
            {
                if (m_leftTemperaturePoint == value)
                {
                    return;
                }

                m_leftTemperaturePoint = value;

                RaisePropertyChanged(() => LeftTemperaturePoint);
            }
        }


        public Point RightTemperaturePoint
        {
            get
            {
                return m_rightTemperaturePoint;
            }
            set
            {
                if (m_rightTemperaturePoint == value)
                {
                    return;
                }

                m_rightTemperaturePoint = value;
                RaisePropertyChanged(() => RightTemperaturePoint);
            }
        }


        public Point DataMarkerOnRampPoint
        {
            get
            {
                return m_dataMarkerOnRampPoint;
            }
            set
            {
                if (m_dataMarkerOnRampPoint == value)
                {
                    return;
                }

                m_dataMarkerOnRampPoint = value;
                RaisePropertyChanged(() => DataMarkerOnRampPoint);
            }
        }


        public Point PlateauViewZeroTemperatureStartPoint
        {
            get
            {
                return m_plateauZeroTemperatureStartPoint;
            }
            set
            {
                if (m_plateauZeroTemperatureStartPoint == value)
                {
                    return;
                }

                m_plateauZeroTemperatureStartPoint = value;
                RaisePropertyChanged(() => PlateauViewZeroTemperatureStartPoint);
            }
        }


        public Point PlateauViewZeroTemperatureEndPoint
        {
            get
            {
                return m_plateauZeroTemperatureEndPoint;
            }
            set
            {
                if (m_plateauZeroTemperatureEndPoint == value)
                {
                    return;
                }

                m_plateauZeroTemperatureEndPoint = value;
                RaisePropertyChanged(() => PlateauViewZeroTemperatureEndPoint);
            }
        }

        public List<Point> CurrentRunAreaPoints
        {
            get
            {
                return m_currentRunAreaPoints;
            }
            set
            {
                if (m_currentRunAreaPoints == value)
                {
                    return;
                }

                m_currentRunAreaPoints = value;
                RaisePropertyChanged(() => CurrentRunAreaPoints);
            }
        }

        public List<Point> PlateauViewAreaPoints
        {
            get
            {
                return m_plateauViewAreaPoints;
            }
            set
            {
                if (m_plateauViewAreaPoints == value)
                {
                    return;
                }

                m_plateauViewAreaPoints = value;
                RaisePropertyChanged(() => PlateauViewAreaPoints);
            }
        }

        public bool IsFillPlateauViewArea
        {
            get
            {
                return m_isFillPlateauViewArea;
            }
            set
            {
                if (m_isFillPlateauViewArea == value)
                {
                    return;
                }

                m_isFillPlateauViewArea = value;
                RaisePropertyChanged(() => IsFillPlateauViewArea);
            }
        }

        public bool IsFillWithLastCycleIntensity
        {
            get
            {
                return m_isFillWithLastCycleIntensity;
            }
            set
            {
                if (m_isFillWithLastCycleIntensity == value)
                {
                    return;
                }

                m_isFillWithLastCycleIntensity = value;
                RaisePropertyChanged(() => IsFillWithLastCycleIntensity);
            }
        }

        public bool IsFillCurrentRunArea
        {
            get
            {
                return m_isFillCurrentRunArea;
            }
            set
            {
                if (m_isFillCurrentRunArea == value)
                {
                    return;
                }

                m_isFillCurrentRunArea = value;
                RaisePropertyChanged(() => IsFillCurrentRunArea);
            }
        }

        public int NumberOfCyclesRequested
        {
            get
            {
                return m_numberOfCyclesRequested;
            }
            set
            {
                if (m_numberOfCyclesRequested == value)
                {
                    return;
                }

                m_numberOfCyclesRequested = value;
                RaisePropertyChanged(() => NumberOfCyclesRequested);
                ValidateTouchdownSettings();
            }
        }

        public int CurrentRunCycle
        {
            get
            {
                return m_currentRunCycle;
            }
            set
            {
                if (m_currentRunCycle == value)
                {
                    return;
                }

                m_currentRunCycle = value;
                RaisePropertyChanged(() => CurrentRunCycle);
            }
        }

        public int FirstRunCycle
        {
            get
            {
                // Cycle numbers shown to the user start at 1. FillCurrentRunArea converts its
                // zero-based cycle argument with + 1.
                return 1;
            }
        }

        public bool IsPlateauDragged
        {
            get
            {
                return m_isPlateauDragged;
            }
            set
            {
                if (m_isPlateauDragged == value)
                {
                    return;
                }

                m_isPlateauDragged = value;
                RaisePropertyChanged(() => IsPlateauDragged);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public bool IsSpinnerFocused { get; set; }

        /// <summary>
        /// The lower bound for the duration input: 3 seconds while the plateau marker is enabled
        /// and 1 second otherwise. The enable handler raises its change notification.
        /// </summary>
        public decimal? DurationMinValue
        {
            get
            {
                if (m_plateauDataMarkerViewModel.IsEnabled)
                {
                    return m_minimumDurationWithDataMarker;
                }
                else
                {
                    return 1;
                }
            }
        }

        public int TimeStep
        {
            get
            {
                return m_thermalProfileProtocolPlateau.TimeStep;
            }
            set
            {
                if (m_thermalProfileProtocolPlateau.TimeStep == value)
                {
                    return;
                }
                m_thermalProfileProtocolPlateau.TimeStep = value;
                RaisePropertyChanged(() => TimeStep);
                // IsTouchdownSettingsVisible is derived from TimeStep, so it must be re-announced
                // when TimeStep changes.
                RaisePropertyChanged(() => IsTouchdownSettingsVisible);
            }
        }
        /// <summary>
        /// Text form of the minimum time step, copied from TouchdownSettingsViewModel by
        /// CalculateMinMaxValues.
        /// </summary>
        public string StringMinTimeStep
        {
            get { return m_minTimeStep; }
            set
            {
                if (m_minTimeStep == value)
                {
                    return;
                }
                m_minTimeStep = value;
                RaisePropertyChanged(() => StringMinTimeStep);
            }
        }
        public string StringMaxTimeStep
        {
            get { return m_maxTimeStep; }
            set
            {
                if (m_maxTimeStep == value)
                {
                    return;
                }
                m_maxTimeStep = value;
                RaisePropertyChanged(() => StringMaxTimeStep);
            }
        }
        /// <summary>
        /// Filled by CalculateMinMaxValues and used by ValidateTouchdownSettings as the inclusive
        /// lower bound for TemperatureStep.
        /// </summary>
        public double MinTemperatureStep
        {
            get { return m_minTemperatureStep; }
            set
            {
                if (m_minTemperatureStep == value)
                {
                    return;
                }
                m_minTemperatureStep = value;
                RaisePropertyChanged(() => MinTemperatureStep);
            }
        }

        public double MaxTemperatureStep
        {
            get { return m_maxTemperatureStep; }
            set
            {
                if (m_maxTemperatureStep == value)
                {
                    return;
                }
                m_maxTemperatureStep = value;
                RaisePropertyChanged(() => MaxTemperatureStep);
            }
        }

        /// <summary>
        /// These time step bounds are assigned without notification. ValidateTouchdownSettings
        /// compares TimeStep against their TotalSeconds.
        /// </summary>
        public TimeSpan TimeSpanMinTimeStep { get; set; }
        public TimeSpan TimeSpanMaxTimeStep { get; set; }

        public double TemperatureStep
        {
            get
            {
                return m_thermalProfileProtocolPlateau.TemperatureStep;
            }
            set
            {
                if (m_thermalProfileProtocolPlateau.TemperatureStep == value)
                {
                    return;
                }
                m_thermalProfileProtocolPlateau.TemperatureStep = value;
                RaisePropertyChanged(() => TemperatureStep);
                RaisePropertyChanged(() => IsTouchdownSettingsVisible);
            }
        }
        public bool IsTouchdownSettingsVisible
        {
            get
            {
                // The touchdown settings count as present when either step is nonzero. With both
                // steps at 0, the settings are hidden.
                if (m_thermalProfileProtocolPlateau.TemperatureStep != 0 || m_thermalProfileProtocolPlateau.TimeStep != 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Created lazily by CalculateMinMaxValues and refilled with this plateau's current values
        /// on every validation.
        /// </summary>
        public TouchdownSettingsViewModel TouchdownSettingsViewModel
        {
            get { return m_touchdownSettingsViewModel; }
            set
            {
                if (value == m_touchdownSettingsViewModel)
                {
                    return;
                }

                m_touchdownSettingsViewModel = value;
                RaisePropertyChanged(() => TouchdownSettingsViewModel);
            }
        }
        private TouchdownSettingsViewModel m_touchdownSettingsViewModel;
        #region Backing Fields

        private string m_minTimeStep;
        private string m_maxTimeStep;
        private double m_minTemperatureStep;
        private double m_maxTemperatureStep;

        #endregion Backing Fields

        #region Touchdown Settings Validation

        //Backing Fields
        private bool m_isValidTouchdownSettingsTime;
        private bool m_isValidTouchdownSettingsTemperature;

        /// <summary>
        /// Result of the inclusive range check of TimeStep in ValidateTouchdownSettings.
        /// </summary>
        public bool IsValidTouchdownSettingsTime
        {
            get { return m_isValidTouchdownSettingsTime; }
            set
            {
                if (m_isValidTouchdownSettingsTime == value)
                {
                    return;
                }

                m_isValidTouchdownSettingsTime = value;
                RaisePropertyChanged(() => IsValidTouchdownSettingsTime);
            }
        }
        /// <summary>
        /// Result of the inclusive range check of TemperatureStep in ValidateTouchdownSettings.
        /// </summary>
        public bool IsValidTouchdownSettingsTemperature
        {
            get { return m_isValidTouchdownSettingsTemperature; }
            set
            {
                if (m_isValidTouchdownSettingsTemperature == value)
                {
                    return;
                }

                m_isValidTouchdownSettingsTemperature = value;
                RaisePropertyChanged(() => IsValidTouchdownSettingsTemperature);
            }
        }

        public IExperimentService ExperimentService { get; set; }
        #endregion

        /// <summary>
        /// Detaches every handler the constructor attached, then disposes both marker children.
        /// Call it when this view model is discarded, since the plateau model and its parent
        /// segment would otherwise keep referencing this instance through their events.
        /// </summary>
        public void UnsubscribeEventHandlers()
        {
            RampDataMarkerViewModel.DataMarkerSelectionChanged -= RampDataMarkerViewModel_DataMarkerSelectionChanged;
            PlateauDataMarkerViewModel.DataMarkerSelectionChanged -= PlateauDataMarkerViewModel_DataMarkerSelectionChanged;

            RampDataMarkerViewModel.DataMarkerEnabledChanged -= PlateauDataMarkerViewModel_DataMarkerEnabledChanged;
            PlateauDataMarkerViewModel.DataMarkerEnabledChanged -= PlateauDataMarkerViewModel_DataMarkerEnabledChanged;

            m_thermalProfileProtocolPlateau.ElementChanged -= ThermalProfileProtocolPlateau_ElementChanged;

            // The parent segment is looked up again here, matching the conditional subscription in
            // the constructor.
            if (m_thermalProfileProtocolPlateau.ParentSegment != null)
            {
                m_thermalProfileProtocolPlateau.ParentSegment.ElementChanged -= ParentSegment_ElementChanged;
            }

            RampDataMarkerViewModel.Dispose();
            PlateauDataMarkerViewModel.Dispose();
        }

        public void SetCurrentSelectedRawDataMarker(bool isPlateauDataMarkerSelected, bool isRampDataMarkerSelected)
        {
            // Both flags are set as passed, so a caller can select one marker and clear the other
            // in a single call.
            PlateauDataMarkerViewModel.IsSelected = isPlateauDataMarkerSelected;
            RampDataMarkerViewModel.IsSelected = isRampDataMarkerSelected;
        }

        public void DisableAndUncheckMeltDataMarker()
        {
            // Acts only on an enabled ramp marker. A disabled ramp marker is left untouched.
            if (RampDataMarkerViewModel.IsEnabled)
            {
                RampDataMarkerViewModel.IsSelected = false;
                RampDataMarkerViewModel.IsReadOnly = true;
                RampDataMarkerViewModel.IsGrayOut = true;
            }
        }

        public void ResetGrayRampDataMarker()
        {
            RampDataMarkerViewModel.IsGrayOut = false;
            // Read-only is restored from this plateau's own mode rather than set to false, so a
            // read-only plateau keeps a read-only ramp marker.
            RampDataMarkerViewModel.IsReadOnly = IsReadOnly;
        }

        public void SetPreviousEndTemperature(double temperature)
        {
            m_lastNodeTemperature = temperature;
            // The ramp start point and every dependent point are recomputed immediately from the
            // new temperature.
            UpdateTemperaturePoint();
        }

        /// <summary>
        /// Maps elapsed plateau time to an x position across the plateau half, at the plateau's
        /// level. The temperature argument does not affect the result.
        /// </summary>
        public Point GetCurrentPlateauPoint(double temperature, double elapsedTime)
        {
            // Pixels per second across the plateau half. For example, an IntervalWidth of 25 and a
            // 10 s plateau give 2.5.
            double intervalWidthPerSecond = m_intervalWidth / m_thermalProfileProtocolPlateau.DurationInSeconds;

            // Starting at the left point at x 25 with 2.5 px/s, an elapsed time of 4 s gives x 35.
            double currentX = m_leftTemperaturePoint.X + elapsedTime * intervalWidthPerSecond;

            // Elapsed time past the plateau's end is pinned to the right edge. For example, 20 s
            // would give x 75, which becomes the width of 50.
            if (currentX > ActualWidth)
            {
                currentX = ActualWidth;
            }

            // The plateau is level at the left temperature, so y does not depend on elapsed time.
            double currentY = m_leftTemperaturePoint.Y;

            return new Point(currentX, currentY);
        }

        /// <summary>
        /// Finds where the given temperature lies on the straight ramp line from
        /// PreviousEndTemperaturePoint to LeftTemperaturePoint, by solving y = m x + b for x.
        /// </summary>
        public Point GetCurrentRampPoint(double temperature)
        {
            Point start, intersection;

            // With the mini scale y = 155 − T, a ramp from 55 °C at (0,100) to 95 °C at (25,60)
            // gives a slope of (60 − 100) / 25 = −1.6.
            double slope = (m_leftTemperaturePoint.Y - PreviousEndTemperaturePoint.Y) / (m_leftTemperaturePoint.X - PreviousEndTemperaturePoint.X);
            // Since UpdateTemperaturePoint places the previous end point at x = 0, this intercept
            // is just that point's y, 100 in the example.
            double intersectY = PreviousEndTemperaturePoint.Y - slope * PreviousEndTemperaturePoint.X;

            // y = m x + b
            double y = ConvertTemperatureToYPosition(temperature);

            // In the example, 75 °C gives y 80 and x = (80 − 100) / −1.6 = 12.5, which lies on the
            // ramp, so (12.5, 80) is returned.
            double x = (y - intersectY) / slope;

            intersection = new Point(x, y);

            // A half-pixel tolerance left of the ramp start absorbs rounding at x = 0 before the
            // result is clamped.
            if (intersection.X >= PreviousEndTemperaturePoint.X - 0.5 &&
                intersection.X <= LeftTemperaturePoint.X)
            {
                return intersection;
            }
            else if (intersection.X < PreviousEndTemperaturePoint.X - 0.5)
            {
                // A temperature short of the ramp start, such as 50 °C giving x −3.125 in the
                // example, is pinned to the ramp start.
                return PreviousEndTemperaturePoint;
            }
            else
            {
                // A temperature beyond the plateau level, such as 99 °C giving x 27.5 in the
                // example, is pinned to the start of the plateau.
                return m_leftTemperaturePoint;
            }

        }

        public void ResetCurrentRunArea()
        {
            // Only the fill flag is cleared. CurrentRunAreaPoints and CurrentRunCycle keep their
            // last values.
            IsFillCurrentRunArea = false;
        }

        /// <summary>
        /// Marks the whole plateau area as run, for a completed step. The cycle argument is
        /// zero-based and is stored as a one-based CurrentRunCycle.
        /// </summary>
        public void FillCurrentRunArea(int cycle)
        {
            CurrentRunCycle = cycle + 1;

            IsFillCurrentRunArea = true;
            // The same list instance as PlateauViewAreaPoints is shared here.
            // UpdateTemperaturePoint assigns a new list rather than editing this one, so later
            // geometry changes do not reach CurrentRunAreaPoints until this method runs again.
            CurrentRunAreaPoints = PlateauViewAreaPoints;
        }
        
        /// <summary>
        /// Builds a closed polygon covering progress so far. It starts at the baseline and follows
        /// the ramp, plus the plateau when isPlateau is true, up to the current point, then drops
        /// back to the baseline.
        /// </summary>
        public void FillCurrentRunArea(int cycle, bool isPlateau, double plateauElapsedTime, double temperature)
        {
            CurrentRunCycle = cycle + 1;

            IsFillCurrentRunArea = true;

            Point lastPlateauPoint;

            List<Point> currentRunAreaPoints = new List<Point>();

            // Add points from TemperatureInDegrees 0 to the previous plateau point
            currentRunAreaPoints.Add(PlateauViewZeroTemperatureStartPoint);
            currentRunAreaPoints.Add(PreviousEndTemperaturePoint);

            // On the plateau, the whole ramp is already done, so the left point is included before
            // the moving point. For example, this gives (0,155),(0,100),(25,60),(35,60),(35,155)
            // in the mini-scale example.
            if (isPlateau)
            {
                currentRunAreaPoints.Add(LeftTemperaturePoint);
                lastPlateauPoint = GetCurrentPlateauPoint(temperature, plateauElapsedTime);

                currentRunAreaPoints.Add(lastPlateauPoint);
            }
            else
            {
                // Still on the ramp, so only the point matching the current temperature is added
                // after the ramp start.
                lastPlateauPoint = GetCurrentRampPoint(temperature);

                currentRunAreaPoints.Add(lastPlateauPoint);
            }

            // Add a point same as the last plateau point but with TemperatureInDegrees 0
            var x = lastPlateauPoint.X;
            // The polygon is closed on the 0 °C baseline directly below the current point, so the
            // fill reaches down to the baseline.
            var y = ConvertTemperatureToYPosition(0);

            Point lastCurrentRunAreaPoint = new Point(x, y);

            // Then add the last point at TemperatureInDegrees 0
            currentRunAreaPoints.Add(lastCurrentRunAreaPoint);

            // A new list is assigned, so the property setter sees a different reference and raises
            // its notification.
            CurrentRunAreaPoints = currentRunAreaPoints;
        }

        /// <summary>
        /// Sets the two fill flags from the progress state. None clears both, LastCycle sets both,
        /// and FirstCycle fills without last-cycle intensity. Any other state turns the fill on and
        /// leaves the intensity flag unchanged.
        /// </summary>
        public void FillEntirePlateauViewArea(ProgressRegionFillState state)
        {
            if (state == ProgressRegionFillState.None)
            {
                IsFillPlateauViewArea = false;
                IsFillWithLastCycleIntensity = false;
                return;
            }

            IsFillPlateauViewArea = true;

            if (state == ProgressRegionFillState.LastCycle)
            {
                IsFillWithLastCycleIntensity = true;
                return;
            }

            if (state == ProgressRegionFillState.FirstCycle)
            {
                IsFillWithLastCycleIntensity = false;
                return;
            }
        }

        public void MovePlateauToSpecificTemperature(double temperature)
        {
            // Goes through the LeftTemperature setter, so the clamping, the level right
            // temperature and the validation all apply.
            LeftTemperature = temperature;
        }

        private void OnDataMarkerSelectionChanged(MiniThermalProfileDataMarker data)
        {
            if (DataMarkerSelectionChanged != null)
            {
                DataMarkerSelectionChanged(this, new Infrastructure.EventArgs<MiniThermalProfileDataMarker>(data));
            }
        }

        /// <summary>
        /// Recomputes every drawing point from the current size, the previous temperature and the
        /// plateau temperatures. The polygon runs from the baseline at the left, up the ramp,
        /// across the plateau, and down to the baseline at the right.
        /// </summary>
        private void UpdateTemperaturePoint()
        {
            PlateauViewZeroTemperatureStartPoint = new Point(0, ConvertTemperatureToYPosition(0));
            PlateauViewZeroTemperatureEndPoint = new Point(m_actualWidth, PlateauViewZeroTemperatureStartPoint.Y);
            PreviousEndTemperaturePoint = new Point(0, ConvertTemperatureToYPosition(m_lastNodeTemperature));
            LeftTemperaturePoint = new Point(m_actualWidth / 2, ConvertTemperatureToYPosition(m_thermalProfileProtocolPlateau.LeftTemperature));
            RightTemperaturePoint = new Point(m_actualWidth, ConvertTemperatureToYPosition(m_thermalProfileProtocolPlateau.RightTemperature));

            Point p = new Point();
            // The ramp marker sits at a quarter of the width, the middle of the ramp half, because
            // IntervalWidth is half the width. Before ActualWidth is first set, IntervalWidth is
            // still 0 and so is this x.
            p.X = m_intervalWidth / 2;

            // Half the vertical span of the ramp. Adding it to the smaller y gives the ramp's
            // vertical midpoint. For example, a previous y of 100 and a left y of 60 give 60 + 20
            // = 80.
            double temperatureDifference = System.Math.Abs(PreviousEndTemperaturePoint.Y - LeftTemperaturePoint.Y) / 2;

            if (PreviousEndTemperaturePoint.Y > LeftTemperaturePoint.Y)
            {
                p.Y = temperatureDifference + LeftTemperaturePoint.Y;
            }
            else
            {
                p.Y = temperatureDifference + PreviousEndTemperaturePoint.Y;
            }

            DataMarkerOnRampPoint = p;

            // These five points close the ramp-and-plateau shape against the 0 °C baseline.
            // FillCurrentRunArea(int) reuses this list as is.
            PlateauViewAreaPoints = new List<Point>()
            {
                PlateauViewZeroTemperatureStartPoint, 
                PreviousEndTemperaturePoint, 
                LeftTemperaturePoint,
                RightTemperaturePoint,
                PlateauViewZeroTemperatureEndPoint
            };
        }

        private double ConvertTemperatureToYPosition(double temperature)
        {
            if (IsMiniMode)
            {
                // Mini mode uses a fixed scale of one unit per degree below y 155, independent of
                // the height. For example, 95 °C maps to 60 and 0 °C maps to 155.
                return (165 - 10) - temperature;
            }
            else
            {
                return TemperatureToYPositionConverter.Convert(m_actualHeight, temperature);
            }
        }

        /// <summary>
        /// Inverse of the full-size mapping. It always goes through the converter with the current
        /// height, even in mini mode, where ConvertTemperatureToYPosition uses the fixed scale
        /// instead.
        /// </summary>
        public double GetTemperature(double yPosition)
        {
            return TemperatureToYPositionConverter.Revert(m_actualHeight, yPosition, this.RightTemperature);
        }

        /// <summary>
        /// Raised from the IsSelected setter after the property notification, for both selection
        /// and deselection.
        /// </summary>
        protected virtual void OnSelectedPlateauChanged()
        {
            if (SelectedPlateauChanged != null)
            {
                SelectedPlateauChanged(this);
            }
        }

         /// <summary>
         /// Copies this plateau's duration, temperature, cycle count and data-collection flag into
         /// TouchdownSettingsViewModel, lets it compute its limits, and copies those limits back
         /// into this view model's bound properties.
         /// </summary>
         public void CalculateMinMaxValues()
        {
            if (TouchdownSettingsViewModel == null)
            {
                TouchdownSettingsViewModel = new TouchdownSettingsViewModel();
            }

            TouchdownSettingsViewModel.PlateauTime = DurationInSeconds;
            TouchdownSettingsViewModel.PlateauTemperature = LeftTemperature;
            TouchdownSettingsViewModel.CyclesRequested = NumberOfCyclesRequested;

            // The collect-data flag is passed only when the plateau marker exists. Otherwise the
            // touchdown model keeps its previous value.
            if (PlateauDataMarkerViewModel != null)
            {
                TouchdownSettingsViewModel.IsCollectDataEnabled = PlateauDataMarkerViewModel.IsEnabled;
            }

            TouchdownSettingsViewModel.CalculateMinMaxValues();
            TimeSpanMinTimeStep = TouchdownSettingsViewModel.TimeSpanMinTimeStep;
            TimeSpanMaxTimeStep = TouchdownSettingsViewModel.TimeSpanMaxTimeStep;
            StringMinTimeStep = TouchdownSettingsViewModel.MinTimeStep;
            StringMaxTimeStep = TouchdownSettingsViewModel.MaxTimeStep;
            MinTemperatureStep = TouchdownSettingsViewModel.MinTemperatureStep;
            MaxTemperatureStep = TouchdownSettingsViewModel.MaxTemperatureStep;
        }

        /// <summary>
        /// Reacts only to cycle-count changes of the parent segment. Validation is repeated here
        /// even when the count is unchanged and the setter has returned early.
        /// </summary>
        void ParentSegment_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            if (e is NumberOfCyclesRequestedChangedEventArgs)
            {
                if (m_thermalProfileProtocolPlateau.ParentSegment != null)
                {
                    NumberOfCyclesRequested = m_thermalProfileProtocolPlateau.ParentSegment.NumberOfCyclesRequested;
                    ValidateTouchdownSettings();
                }
            }
        }


        void ThermalProfileProtocolPlateau_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            // A temperature change in the model re-announces both temperatures, rebuilds the
            // geometry, and asks the parent segment to update all of its plateaus. That last step
            // needs ParentSegment to be set.
            if (e is TemperatureInDegreesChangedEventArgs)
            {
                RaisePropertyChanged(() => LeftTemperature);
                RaisePropertyChanged(() => RightTemperature);
                UpdateTemperaturePoint();
                ValidateTouchdownSettings();

                ParentSegment.UpdateAllPlateaus();
            }
            else if (e is DurationInSecondsChangedEventArgs)
            {
                // Duration, time step and temperature step changes each revalidate before
                // announcing. A step change also re-announces the derived
                // IsTouchdownSettingsVisible.
                ValidateTouchdownSettings();
                RaisePropertyChanged(() => DurationInSeconds);
            }

            else if (e is TimeStepChangedEventArgs)
            {
                ValidateTouchdownSettings();
                RaisePropertyChanged(() => TimeStep);
                RaisePropertyChanged(() => IsTouchdownSettingsVisible);
            }
            else if (e is TemperatureStepChangedEventArgs)
            {
                ValidateTouchdownSettings();
                RaisePropertyChanged(() => TemperatureStep);
                RaisePropertyChanged(() => IsTouchdownSettingsVisible);
            }
        
        }

        void PlateauDataMarkerViewModel_DataMarkerEnabledChanged(DataMarkerViewModel obj)
        {
            // The event signals a toggle request, and the handler flips IsEnabled itself. If any
            // other code also flipped the flag, the two flips would cancel out.
            obj.IsEnabled = !obj.IsEnabled;

            // When a plateau marker is switched on, a duration under 3 seconds is raised to 3 in
            // the model. A ramp marker's interval is not a plateau, so the cast yields null and
            // the duration is left alone.
            if (obj.IsEnabled && obj.ThermalProfileProtocolInterval != null)
            {
                ThermalProfileProtocolPlateau plateauInterval = obj.ThermalProfileProtocolInterval as ThermalProfileProtocolPlateau;

                if (plateauInterval != null)
                {
                    if (plateauInterval.DurationInSeconds < m_minimumDurationWithDataMarker)
                    {
                        plateauInterval.DurationInSeconds = m_minimumDurationWithDataMarker;
                    }
                }
            }

            if (DataMarkerEnableChanged != null)
            {
                DataMarkerEnableChanged(this, new Infrastructure.EventArgs<DataMarkerViewModel>(obj));
            }
            // The enabled state decides DurationMinValue and the collect-data input to the
            // touchdown limits, so both are refreshed after every toggle.
            RaisePropertyChanged(() => DurationMinValue);
            ValidateTouchdownSettings();
        }

        /// <summary>
        /// Rewraps the plateau marker's selection flag as a MiniThermalProfileDataMarker tagged
        /// Plateau, then re-raises it with this view model as the sender.
        /// </summary>
        void PlateauDataMarkerViewModel_DataMarkerSelectionChanged(object sender, Infrastructure.EventArgs<bool> e)
        {
            MiniThermalProfileDataMarker dp = new MiniThermalProfileDataMarker();
            dp.SegmentElementType = SegmentElement.Plateau;
            dp.IsSelected = e.Data;
            OnDataMarkerSelectionChanged(dp);
        }

        /// <summary>
        /// Same as the plateau handler, but the marker is tagged Ramp.
        /// </summary>
        void RampDataMarkerViewModel_DataMarkerSelectionChanged(object sender, Infrastructure.EventArgs<bool> e)
        {
            MiniThermalProfileDataMarker dp = new MiniThermalProfileDataMarker();
            dp.SegmentElementType = SegmentElement.Ramp;
            dp.IsSelected = e.Data;
            OnDataMarkerSelectionChanged(dp);
        }

        /// <summary>
        /// Recomputes the touchdown limits and checks both step sizes against them. The bounds are
        /// inclusive, so a TimeStep equal to the minimum in seconds counts as valid.
        /// </summary>
        public void ValidateTouchdownSettings()
        {
            if (ThermalProfileProtocolPlateau != null)
            {
                // The limits depend on the current duration, temperature, cycle count and marker
                // state, so they are recomputed before every check instead of being cached.
                CalculateMinMaxValues();
                //
                // Plateau TouchdownSettings
                //
                if (TimeStep < TimeSpanMinTimeStep.TotalSeconds ||
                    TimeStep > TimeSpanMaxTimeStep.TotalSeconds)
                {
                    IsValidTouchdownSettingsTime = false;
                }
                else
                {
                    IsValidTouchdownSettingsTime = true;
                }

                if (TemperatureStep < MinTemperatureStep ||
                    TemperatureStep > MaxTemperatureStep)
                {
                    IsValidTouchdownSettingsTemperature = false;
                }
                else
                {
                    IsValidTouchdownSettingsTemperature = true;
                }
            }
        }

        public void UpdateDataCollection()
        {
            // Publishes the selected experiment key on the event aggregator. ExperimentService is
            // resolved in the constructor and must not have been replaced with null since.
            m_eventAggregator.GetEvent<UpdateDataCollectionEvent>().Publish(this.ExperimentService.SelectedExperimentKey);
        }
    }
}
