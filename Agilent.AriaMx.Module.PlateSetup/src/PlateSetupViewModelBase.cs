using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Linq.Expressions;
using System.Reflection;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Base class for PlateSetup view models
    /// </summary>
    public class PlateSetupViewModelBase : QPCRViewModelBase, IUnsubscribable
    {
        #region Member Data

        /// <summary>
        ///   Gets or sets PlateSetupScreenModel (at the single plate level).
        /// </summary>
        protected IPlateSetupScreenModel m_plateSetupScreenModel;

        /// <summary>
        /// Gets or sets PlateProtocolModel for the current plate (at the single plate level).
        /// </summary>
        protected IPlateProtocolModel m_plateProtocolModel;

        /// <summary>
        /// Gets or sets ShallowPlateSelectionModel for the current plate (at the single plate level).
        /// </summary>
        protected ShallowPlateSelectionModel m_shallowPlateSelectionModel;
        #endregion

        #region IUnsubscribable

        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_plateIndexChangedToken;
        private SubscriptionToken m_experimentModelReloadToken;
        private SubscriptionToken m_updateConvertedExperimentTypeToken;
        private SubscriptionToken m_updateImportedPlateSetupToken;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public PlateSetupViewModelBase()
        {
        }

        /// <summary>
        /// Get an instance of PlateSetupViewModelBase
        /// </summary>
        /// <param name="eventAggregator">Global event aggregator.</param>
        /// <param name="service">experimentService</param>
        /// <param name="container">The experiments container</param>
        public PlateSetupViewModelBase(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the m_plateSetupScreenModel object.
        /// </summary>   
        public IPlateSetupScreenModel PlateSetupScreenModel
        {
            get
            {
                return m_plateSetupScreenModel;
            }

            protected set
            {
                // Reference check avoids re-notifying and re-deriving the child models when the
                // same screen model is assigned again.
                if (m_plateSetupScreenModel == value)
                    return;

                m_plateSetupScreenModel = value;

                RaisePropertyChanged(() => PlateSetupScreenModel);
                // The protocol and selection models are always taken from the new screen model,
                // keeping the three properties consistent; a null value here throws.
                PlateProtocolModel = m_plateSetupScreenModel.PlateProtocol;
                ShallowPlateSelectionModel = m_plateSetupScreenModel.ShallowPlateSelection;
            }
        }

        /// <summary>
        /// Gets or sets the PlateProtocolModel object.
        /// </summary>   
        public IPlateProtocolModel PlateProtocolModel
        {
            get
            {
                return m_plateProtocolModel;
            }

            protected set
            {
                if (m_plateProtocolModel == value)
                    return;

                m_plateProtocolModel = value;
                RaisePropertyChanged(() => PlateProtocolModel);
            }
        }

        /// <summary>
        /// Gets or sets the ShallowPlateSelectionModel object.
        /// </summary>   
        public ShallowPlateSelectionModel ShallowPlateSelectionModel
        {
            get
            {
                return m_shallowPlateSelectionModel;
            }

            set
            {
                if (m_shallowPlateSelectionModel == value)
                    return;

                m_shallowPlateSelectionModel = value;

                RaisePropertyChanged(() => ShallowPlateSelectionModel);
            }
        }

        /// <summary>
        /// Gets AuditTrail service for plateSetup
        /// </summary>
        public IAuditTrailService AuditTrailService
        {
            get
            {
                // Resolved lazily from the service locator on first use, so construction does not
                // depend on the audit service being registered.
                if (m_auditTrailService == null)
                {
                    m_auditTrailService = ServiceLocator.Current.GetInstance<IAuditTrailService>();
                }
                return m_auditTrailService;
            }
        }

        #endregion

        #region Set Experiment Models
        protected bool m_ignorePlateIndexChanged;
        protected bool m_isDummyPlateSetup;

        /// <summary>
        /// Called before updating the multi-plate run screen set model.
        /// </summary>
        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            // Handlers are detached before the model is swapped so they do not act on the outgoing
            // plate's models.
            UnsubscribeEvents();
        }
        /// <summary>
        /// Called after updating the multi-plate run screen set model with the new value. 
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            if (MultiPlateRunScreenSetModel == null)
                return;

            // With no plates, an empty single-plate model stands in so the bound properties below
            // are never null, and m_isDummyPlateSetup tells derived classes the setup is not a
            // real plate.
            if (MultiPlateRunScreenSetModel.PlateCount == 0)
            {
                m_plateRunScreenSetModel = new SinglePlateRunScreenSetModel();
                m_isDummyPlateSetup = true;
            }
            else
            {
                m_isDummyPlateSetup = false;
            }

            // On a fresh load of a multi-experiment set with several plates, the last plate not
            // filtered out becomes current; during an index change the requested plate is kept
            // instead. If every plate is filtered, the previous single-plate model and index
            // remain.
            if (!m_isPlateIndexChangedEvent && IsMultipleExperimentsType && MultiPlateRunScreenSetModel.PlateCount > 1)
            {
                for (var i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        SetSinglePlateRunScreenSetModel(i);
                        m_plateIndex = i;
                        break;
                    }
                }
            }

            // These assignments repeat what the PlateSetupScreenModel setter does, so the child
            // models are refreshed even when the screen model reference is unchanged.
            PlateSetupScreenModel = m_plateRunScreenSetModel.PlateSetupScreenModel;
            PlateProtocolModel = m_plateSetupScreenModel.PlateProtocol;
            ShallowPlateSelectionModel = m_plateSetupScreenModel.ShallowPlateSelection;
            InitializeNewPlateSetupModel();
        }

        /// <summary>
        /// Called to perform any initialization needed for the new experiment model.
        /// </summary>
        protected virtual void InitializeNewPlateSetupModel()
        {

        }
        #endregion

        #region Event Subscription

        /// <summary>
        /// Initializes the aggregate events.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // Each subscription is filtered by Key so only events for this view model's experiment
            // are handled; keepSubscriberReferenceAlive is true, so the tokens must be released in
            // UnsubscribeEventAggregatorEvents to avoid leaks.
            m_unsubscribeEventHandlersToken = m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe
            (
                n =>
                {
                    UnsubscribeEvents();
                },

                ThreadOption.PublisherThread,
                true, n => n == Key
            );

            m_plateIndexChangedToken = m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Subscribe
            (
                n =>
                 {
                     // Set for a grid that keeps its own plate (one of the analysis criteria
                     // screen's grids), so it does not reload on the picked plate.
                     if (!m_ignorePlateIndexChanged)
                     {
                         PreUpdateForNewMultiPlateRunScreenSetModel();
                         SetSinglePlateRunScreenSetModel(n.Value);
                         m_plateIndex = n.Value;
                         // Must be set before the post-update so the last-unfiltered-plate
                         // selection is skipped and the requested index wins; it is cleared
                         // afterwards so later loads use the default choice.
                         m_isPlateIndexChangedEvent = true;
                         PostUpdateForNewMultiPlateRunScreenSetModel();
                         PlateIndexChanged();
                         m_isPlateIndexChangedEvent = false;
                     }

                 },

                // On the UI thread, as the other screens take the index: a model opened into the
                // tab reaches this screen (ExperimentModelCreatedEvent) before the plate that the
                // project list selects for it.
                ThreadOption.UIThread,
                true, n => n.Key == Key
            );

            m_experimentModelReloadToken = m_eventAggregator.GetEvent<ExperimentModelReloadEvent>().Subscribe
            (
                n =>
                {
                    ReloadExperimentModel();
                },

                ThreadOption.UIThread,
                true, n => n == Key
            );

            m_updateConvertedExperimentTypeToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe
            (
                n =>
                 {
                     UnsubscribeEvents();                     
                     PostUpdateForNewMultiPlateRunScreenSetModel();

                 },

                ThreadOption.UIThread,
                true, n => n.Key == Key
            );

            m_updateImportedPlateSetupToken = m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Subscribe
            (
                n =>
                {
                    UnsubscribeEvents();
                    // An import keeps the current plate index rather than jumping to the last
                    // unfiltered plate.
                    m_isPlateIndexChangedEvent = true;
                    PostUpdateForNewMultiPlateRunScreenSetModel();
                    m_isPlateIndexChangedEvent = false;
                },

                ThreadOption.UIThread,
                true, n => n == Key
            );
        }

        /// <summary>
        /// Called when the PlateIndexChanged event is raised.
        /// </summary>
        protected virtual void PlateIndexChanged()
        {

        }
        #endregion
        /// <summary>
        /// Unsubscribes the event aggregator events.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator != null)
            {
                // Each token is nulled after unsubscribing so a repeated call does nothing for
                // that event.
                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }
                if (m_plateIndexChangedToken != null)
                {
                    m_eventAggregator.GetEvent<PlateIndexChangedEvent>().Unsubscribe(m_plateIndexChangedToken);
                    m_plateIndexChangedToken = null;
                }
                if (m_experimentModelReloadToken != null)
                {
                    m_eventAggregator.GetEvent<ExperimentModelReloadEvent>().Unsubscribe(m_experimentModelReloadToken);
                    m_experimentModelReloadToken = null;
                }
                if (m_updateConvertedExperimentTypeToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentTypeToken);
                    m_updateConvertedExperimentTypeToken = null;
                }
                if (m_updateImportedPlateSetupToken != null)
                {
                    m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Unsubscribe(m_updateImportedPlateSetupToken);
                    m_updateImportedPlateSetupToken = null;
                }
            }
        }

        /// <summary>
        /// Whether a plate index change or plate setup import is being handled.
        /// </summary>
        protected bool m_isPlateIndexChangedEvent;

        #region Methods for update Audit Trail
        /// <summary>
        /// Adds the audit trail.
        /// </summary>
        /// <param name="log">The log.</param>
        public void AddAuditTrail(string log)
        {
            // Writing is skipped silently when no auditor is registered for this experiment key.
            if (!AuditTrailService.ExperimentAuditorExists(this.Key))
                return;
            AuditTrailService.GetExperimentAuditor(this.Key).Write(log);
        }
        #endregion

        private IAuditTrailService m_auditTrailService;

        /// <summary>
        /// Unsubscribes the events.
        /// </summary>
        public virtual void UnsubscribeEvents(){}
    }

    /// <summary>
    /// base class for plate setup grid
    /// </summary>
    public class PlateSetupGridBase : PlateSetupViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlateSetupGridBase" /> class.
        /// </summary>
        public PlateSetupGridBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateSetupGridBase" /> class.
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="service"></param>
        /// <param name="container"></param>
        public PlateSetupGridBase(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            :base(eventAggregator, service, container)
        {
            // The base constructor may already have set the run screen model; if not, the models
            // wait for a later post-update.
            if (m_plateRunScreenSetModel == null)
                return;

            PlateSetupScreenModel = m_plateRunScreenSetModel.PlateSetupScreenModel;
            PlateProtocolModel = m_plateSetupScreenModel.PlateProtocol;
            ShallowPlateSelectionModel = m_plateSetupScreenModel.ShallowPlateSelection;
            InitializeNewPlateSetupModel();
        }

        /// <summary>
        /// Called after updating the multi-plate run screen set model with the new value. 
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Grid variant of the post-update: unlike the base it always keeps the current
            // single-plate model and never picks the last unfiltered plate.
            if (MultiPlateRunScreenSetModel == null)
                return;

            if (MultiPlateRunScreenSetModel.PlateCount == 0)
            {
                m_plateRunScreenSetModel = new SinglePlateRunScreenSetModel();
                m_isDummyPlateSetup = true;
            }
            else
            {
                m_isDummyPlateSetup = false;
            }

            PlateSetupScreenModel = m_plateRunScreenSetModel.PlateSetupScreenModel;
            PlateProtocolModel = m_plateSetupScreenModel.PlateProtocol;
            ShallowPlateSelectionModel = m_plateSetupScreenModel.ShallowPlateSelection;
            InitializeNewPlateSetupModel();
        }
    }
}
