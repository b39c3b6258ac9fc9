/*
 * Holds minimap view state: whether the minimap is open, plus a height and width exposed as
 * bindable properties. Open and close requests arrive as aggregated events, filtered by Key and
 * run on the UI thread. The open event toggles the state, and the close event forces it off.
 * Positioning is delegated to two Action properties assigned from outside. Size changes call the
 * check action, and the first change of the open state calls the default-position action. MEF
 * creates a new instance for each import because the part is non-shared.
 */
using System;
using System.ComponentModel.Composition;
using System.Timers;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PlateSetupViewModel : PlateSetupViewModelBase
    {
        #region Constructor

        [ImportingConstructor]
        public PlateSetupViewModel(IEventAggregator eventAggregator,
            IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {

        }

        #endregion Constructor

        #region Bindable Properties

        public bool IsMinimapOpen
        {
            get => m_isMinimapOpen;
            set
            {
                if (m_isMinimapOpen == value)
                    return;

                // This runs once, on the first change of the open state, which from the default
                // false is the first opening. The default-position action runs before the state
                // changes and before listeners are notified. If that action is still null at that
                // moment, the flag is set anyway, so default positioning is never retried.
                if (!m_isMinimapFirstTimeOpened)
                {
                    m_isMinimapFirstTimeOpened = true;
                    MinimapDefaultPosition();
                }

                m_isMinimapOpen = value;
                RaisePropertyChanged(() => IsMinimapOpen);

            }
        }

        public double Height
        {
            get => m_height;
            set
            {
                if (m_height == value) return;
                m_height = value;
                // The check action runs after the new size is stored but before listeners are
                // notified.
                CheckMinimapPosition();
                RaisePropertyChanged(()=>Height);
            }
        }

        public double Width
        {
            get => m_width;
            set
            {
                if (m_width == value) return;
                m_width = value;
                CheckMinimapPosition();
                RaisePropertyChanged(() => Width);
            }
        }

        public Action CheckMinimapPositionsAction { get; set; }

        public Action MinimapDefaultPositionsAction { get; set; }


        #endregion Bindable Properties

        #region Protected Methods

        /// <summary>
        /// To initialize aggregate events
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // Passing true keeps a strong reference to these handlers, so they stay subscribed
            // until UnsubscribeEventAggregatorEvents runs. The filter drops events whose Key
            // differs from this instance's Key.
            m_openMinimapToken = m_eventAggregator.GetEvent<OpenMinimapEvent>().Subscribe(n => { IsMinimapOpen = !IsMinimapOpen; }, ThreadOption.UIThread, true, n => n.Key == Key);
            m_closeMiniMapChangedToken = m_eventAggregator.GetEvent<CloseMiniMapChangedEvent>().Subscribe(n => { IsMinimapOpen = false; }, ThreadOption.UIThread, true, n => n.Key == Key);
        }

        /// <summary>
        /// To unsubscribe  aggregate events
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_openMinimapToken != null)
            {
                m_eventAggregator.GetEvent<OpenMinimapEvent>().Unsubscribe(m_openMinimapToken);
                // Clearing the token makes a repeated unsubscribe call do nothing.
                m_openMinimapToken = null;
            }
            if (m_closeMiniMapChangedToken != null)
            {
                m_eventAggregator.GetEvent<CloseMiniMapChangedEvent>().Unsubscribe(m_closeMiniMapChangedToken);
                m_closeMiniMapChangedToken = null;
            }
        }

        #endregion Protected Methods
        #region Private Methods

        private void CheckMinimapPosition()
        {
            CheckMinimapPositionsAction?.Invoke();
        }

        private void MinimapDefaultPosition()
        {
            MinimapDefaultPositionsAction?.Invoke();
        }


        #endregion Private Methods

        #region private data
        bool m_isMinimapOpen;
        bool m_isMinimapFirstTimeOpened;
        private double m_height;
        private double m_width;

        // Event aggregator token
        private SubscriptionToken m_openMinimapToken;
        private SubscriptionToken m_closeMiniMapChangedToken;

        #endregion private data
    }
}
