/*
 * Keeps a data-collection marker in step with one protocol interval, so that IsEnabled is true
 * exactly when the interval's CollectionType is not None. The constructor subscribes to the
 * interval's PropertyChanged event. Each later CollectionType change reruns UpdateDataMarkerState,
 * which resets IsEnabled and publishes UpdateDataCollectionEvent with the selected experiment key
 * through the shared event aggregator. In the other direction, the IsEnabled setter writes
 * CollectionType back to the interval, and disabling the marker also clears IsSelected. The two
 * public events fire only when a caller invokes their On... raisers, and Dispose detaches the
 * interval handler.
 */
using System;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.ThermalProfile.Event;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using System.ComponentModel;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    public class DataMarkerViewModel : NotificationObject
    {
        #region Member Variables

        /// <summary>
        /// Resolved in a field initializer, which runs before the constructor body, so
        /// UpdateDataMarkerState can already publish during construction.
        /// </summary>
        IEventAggregator m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

        private bool m_isVisible;

        private bool m_isMiniMode;

        private bool m_isSelected;

        private bool m_isReadOnly;
        
        private bool m_isEnabled;

        private bool m_isHidden;

        private bool m_isHighResolutionMelt;

        private bool m_isGrayOut;

        private IThermalProfileProtocolInterval m_thermalProfileProtocolInterval;

        #endregion

        #region Constructors

        public DataMarkerViewModel(IThermalProfileProtocolInterval thermalProfileProtocolInterval)
        {
            ThermalProfileProtocolInterval = thermalProfileProtocolInterval;
            if (ThermalProfileProtocolInterval != null)
            {
                ThermalProfileProtocolInterval.PropertyChanged += ThermalProfileProtocolInterval_PropertyChanged;
            }

            // Must be resolved before UpdateDataMarkerState runs, because that method reads
            // SelectedExperimentKey when it publishes.
            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            // With m_isEnabled starting false, this call never changes the interval: None leaves
            // IsEnabled false at the setter's guard, and any other type sets IsEnabled true, whose
            // setter keeps a non-None CollectionType as it is.
            UpdateDataMarkerState();
        }

        /// <summary>
        /// Reacts only to CollectionType; changes to any other interval property leave the marker
        /// state untouched.
        /// </summary>
        void ThermalProfileProtocolInterval_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CollectionType")
            {
                UpdateDataMarkerState();
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised only through OnDataMarkerEnabledChanged, not by the IsEnabled setter; handlers
        /// receive this marker.
        /// </summary>
        public event Action<DataMarkerViewModel> DataMarkerEnabledChanged;
        /// <summary>
        /// Raised only through OnDataMarkerSelectionChanged and carries the IsSelected value at the
        /// moment of that call.
        /// </summary>
        public event EventHandler<EventArgs<bool>> DataMarkerSelectionChanged;

        #endregion

        #region Public Properties

        public IThermalProfileProtocolInterval ThermalProfileProtocolInterval
        {
            get
            {
                return m_thermalProfileProtocolInterval;
            }
            private set
            {
                if (m_thermalProfileProtocolInterval == value)
                {
                    return;
                }
                m_thermalProfileProtocolInterval = value;
                RaisePropertyChanged(() => ThermalProfileProtocolInterval);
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
            }
        }

        public bool IsHighResolutionMelt
        {
            get
            {
                return m_isHighResolutionMelt;
            }
            set
            {
                if (m_isHighResolutionMelt == value)
                {
                    return;
                }

                m_isHighResolutionMelt = value;
                RaisePropertyChanged(() => IsHighResolutionMelt);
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
                RaisePropertyChanged(() => IsReadOnly);
            }
        }

        public bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                if (m_isVisible == value)
                {
                    return;
                }

                m_isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public bool IsHidden
        {
            get
            {
                return m_isHidden;
            }
            set
            {
                if (m_isHidden == value)
                {
                    return;
                }

                m_isHidden = value;
                RaisePropertyChanged(() => IsHidden);
            }
        }

        public bool IsGrayOut
        {
            get
            {
                return m_isGrayOut;
            }
            set
            {
                if (m_isGrayOut == value)
                {
                    return;
                }

                m_isGrayOut = value;
                RaisePropertyChanged(() => IsGrayOut);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                if (m_isEnabled == value)
                {
                    return;
                }

                // The field is assigned before CollectionType is written, so if that write comes
                // back through the CollectionType handler, its IsEnabled assignment sees the same
                // value and returns at the guard instead of recursing.
                m_isEnabled = value;
                // Enabling sets End only where the interval collects nothing yet; a collection type
                // it already has (All on a melt ramp, for one) stays.
                if (value)
                {
                    if (ThermalProfileProtocolInterval.CollectionType == CollectionType.None)
                    {
                        ThermalProfileProtocolInterval.CollectionType = CollectionType.End;
                    }
                }
                else
                {
                    // A disabled marker cannot stay selected; this raises IsSelected's own
                    // notification before IsEnabled's.
                    IsSelected = false;
                    ThermalProfileProtocolInterval.CollectionType = CollectionType.None;
                }
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        public IExperimentService ExperimentService { get; set; }

         #endregion

        #region Event Raisers

        /// <summary>
        /// Has to be invoked explicitly, since no setter here calls it; with no subscribers it does
        /// nothing.
        /// </summary>
        public void OnDataMarkerEnabledChanged ()
        {
            if (DataMarkerEnabledChanged != null)
            {
                DataMarkerEnabledChanged(this);
            }
        }

        /// <summary>
        /// Sends the current IsSelected value, so it must be invoked after that property has been
        /// changed.
        /// </summary>
        public void OnDataMarkerSelectionChanged()
        {
            if (DataMarkerSelectionChanged != null)
            {
                DataMarkerSelectionChanged(this, new EventArgs<bool>(IsSelected));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Derives IsEnabled from CollectionType, where None gives false and any other type gives
        /// true. It then publishes UpdateDataCollectionEvent even when IsEnabled kept its value,
        /// for example on a switch from End to another collecting type.
        /// </summary>
        private void UpdateDataMarkerState()
        {
            if (ThermalProfileProtocolInterval.CollectionType == CollectionType.None)
            {
                IsEnabled = false;
            }
            else
            {
                IsEnabled = true;
            }

            m_eventAggregator.GetEvent<UpdateDataCollectionEvent>().Publish(ExperimentService.SelectedExperimentKey);
        }

        #endregion

        #region Public Methods
       
        /// <summary>
        /// Detaches the handler attached in the constructor; until then the interval keeps this
        /// instance reachable, and each CollectionType change keeps triggering a publish.
        /// </summary>
        public void Dispose()
        {
            if (ThermalProfileProtocolInterval != null)
            {
                ThermalProfileProtocolInterval.PropertyChanged -= ThermalProfileProtocolInterval_PropertyChanged;
            }
        }
        
        #endregion
    }
}
