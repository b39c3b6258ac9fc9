/*
 * Extends the generic view model for qPCR screens that show one plate of a multi-plate experiment
 * model. The multi-plate model is fetched from the container by Key at construction, and again
 * whenever an ExperimentModelCreatedEvent carrying this Key arrives. Assigning it selects plate 0.
 * PlateIndex and ReloadExperimentModel switch the single-plate model and wrap the switch in the
 * Pre and Post update hooks that subclasses override. Those hooks can run from this constructor,
 * before a subclass's constructor body.
 */
using System;

using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class QPCRViewModelBase : GenericViewModelBase
    {
        #region Protected Members

        protected MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        protected IPlateRunScreenSetModel m_plateRunScreenSetModel;

        #endregion

        #region Private Members

        /// <summary>
        /// While true, assigning the same multi-plate model again is ignored. When an event sets it
        /// false, the same model is processed again and plate 0 is reselected.
        /// </summary>
        private bool m_isNewExperiment = true;
        private SubscriptionToken m_experimentModelCreatedToken;
        /// <summary>
        /// Index of the shown plate, 0 unless the constructor, the PlateIndex setter or a new
        /// multi-plate model sets it.
        /// </summary>
        protected int m_plateIndex;

        #endregion

        #region Constructor

        public QPCRViewModelBase():base()
        {
        }

        public QPCRViewModelBase(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
        }

        public QPCRViewModelBase(IEventAggregator eventAggregator, IExperimentService service)
            : base(eventAggregator, service)
        {
        }

        public QPCRViewModelBase(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Without a container nothing is loaded. With a container but a null service, the next
            // line throws.
            if (container == null)
            {
                return;
            }

            IsMultipleExperimentsType = service.IsSelectedExperimentSupportMEA;

            // Assigning through the property runs the hooks and selects plate 0 when possible. A
            // result of another type becomes null, which leaves the plate model unchanged.
            MultiPlateRunScreenSetModel = container.GetExperiment(Key) as MultiPlateRunScreenSetModel;

            if ((m_multiPlateRunScreenSetModel != null) && (m_multiPlateRunScreenSetModel.PlateCount > 0))
            {
                if (IsMultipleExperimentsType)
                {
                    // In a multi-experiment model, the last plate that is not filtered is shown.
                    // With four plates and plate 3 filtered, i runs 3 and then 2 and stops at 2.
                    // If all plates are filtered, m_plateIndex keeps the value left by the setter.
                    for (int i = MultiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
                    {
                        if (m_multiPlateRunScreenSetModel.IsPlateFiltered(i) == false)
                        {
                            m_plateIndex = i;
                            break;
                        }
                    }

                    PlateRunScreenSetModel = MultiPlateRunScreenSetModel[m_plateIndex];
                }
                else
                {
                    // Plate 0 is normally already selected by the setter; this assigns it again
                    // without the hooks.
                    PlateRunScreenSetModel = MultiPlateRunScreenSetModel[0];
                }
            }
        }

        #endregion

        #region Public Methods

        public bool IsMultipleExperimentsType { get; set; }

        /// <summary>
        /// Zero base plate index
        /// </summary>
        public int PlateIndex
        {
            get { return m_plateIndex; }
            set
            {
                // The Pre hook runs while the old plate is still current. Then the plate model is
                // validated and swapped, and only then is the index stored. An invalid value
                // therefore throws before m_plateIndex changes, after the Pre hook and without the
                // Post hook. For example, with three plates, setting 3 throws
                // ArgumentOutOfRangeException. No change notification is raised for PlateIndex
                // itself.
                if (m_plateIndex == value)
                {
                    return;
                }

                PreUpdateForNewMultiPlateRunScreenSetModel();
                SetSinglePlateRunScreenSetModel(value);

                m_plateIndex = value;
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }
        }

        #endregion

        #region MultiPlateRunScreenSetModel

        public MultiPlateRunScreenSetModel MultiPlateRunScreenSetModel
        {
            get { return m_multiPlateRunScreenSetModel; }
            set
            {
                // Returns early only when the same non-null model is assigned while
                // m_isNewExperiment is true. Null is always accepted.
                if ((null != m_multiPlateRunScreenSetModel) && (null != value) && (m_multiPlateRunScreenSetModel == value) && (m_isNewExperiment == true))
                {
                    return;
                }

                PreUpdateForNewMultiPlateRunScreenSetModel();

                m_multiPlateRunScreenSetModel = value;
                // The notification fires before the plate is chosen, so its handlers still see the
                // previous PlateRunScreenSetModel.
                RaisePropertyChanged(() => this.MultiPlateRunScreenSetModel);

                // Plate 0 is taken only when the model has plates and slot 0 is non-null. A null
                // or empty model leaves the plate model and index as they were. The index is
                // written directly, bypassing the PlateIndex setter and its hooks.
                if ((null != m_multiPlateRunScreenSetModel) && (m_multiPlateRunScreenSetModel.PlateCount > 0) &&  (null != m_multiPlateRunScreenSetModel[0]))
                {
                    PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[0];
                    m_plateIndex = 0;
                }

                PostUpdateForNewMultiPlateRunScreenSetModel();
            }
        }

        #endregion

        #region PlateRunScreenSetModel

        public IPlateRunScreenSetModel PlateRunScreenSetModel
        {
            get { return m_plateRunScreenSetModel; }
            set
            {
                // Compares references; reassigning the same plate model raises no notification.
                if (m_plateRunScreenSetModel == value)
                {
                    return;
                }

                m_plateRunScreenSetModel = value;
                RaisePropertyChanged(() => this.PlateRunScreenSetModel);
            }
        }

        #endregion
        
        /// <summary>
        /// Set by the owner to display error text; while it is null, OnShowErrorMessage drops
        /// messages.
        /// </summary>
        public Action<string> ShowErrorMessageAction { get; set; }

        #region Protected Methods

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            if (m_eventAggregator == null)
            {
                return;
            }

            // This subscribes while the base constructor is still running, so the container and
            // service are read inside the handler at event time. The handler runs on the UI thread
            // and sets the new-experiment flag before assigning the model, so the setter's
            // same-model check sees the event's value. The strong subscription lasts until
            // UnsubscribeEventAggregatorEvents runs.
            m_experimentModelCreatedToken = m_eventAggregator
                .GetEvent<ExperimentModelCreatedEvent>()
                .Subscribe((n) =>
                {
                    if (null != m_experimentContainer)
                    {
                        IsMultipleExperimentsType = m_experimentService.IsSelectedExperimentSupportMEA;
                        m_isNewExperiment = n.Value;
                        MultiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(n.Key) as MultiPlateRunScreenSetModel;
                    }
                }, ThreadOption.UIThread, true, (n) => n.Key == this.Key);
        }

        protected virtual void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
        }

        protected virtual void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
        }

        /// <summary>
        /// Never updates m_plateIndex. It throws ArgumentNullException when no multi-plate model
        /// exists, and ArgumentOutOfRangeException when plateIndex is at or past PlateCount or its
        /// slot is null.
        /// </summary>
        protected void SetSinglePlateRunScreenSetModel(int plateIndex)
        {
            if (m_multiPlateRunScreenSetModel == null)
            {
                throw new ArgumentNullException(LocalizationManager.GetLocalizedString("MultiPlateRunScreenSetModelNullError"));
            }

            if ((m_multiPlateRunScreenSetModel.PlateCount > 0) &&
                (m_multiPlateRunScreenSetModel.PlateCount > plateIndex) &&
                (null != m_multiPlateRunScreenSetModel[plateIndex]))
            {
                PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[plateIndex];
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format(LocalizationManager.GetLocalizedString("CannotSetPlateIndexError"), plateIndex));
            }
        }

        /// <summary>
        /// The base call drops the unsubscribe-request subscription first, then the model-created
        /// subscription is removed. Clearing the token makes a second call skip the removal.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (null != m_experimentModelCreatedToken)
            {
                m_eventAggregator.GetEvent<ExperimentModelCreatedEvent>().Unsubscribe(m_experimentModelCreatedToken);
            }

            m_experimentModelCreatedToken = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Re-reads the plate at the current PlateIndex from the existing multi-plate model. If the
        /// index is out of range or the slot is null, the plate model stays as it was, but both
        /// hooks still run.
        /// </summary>
        protected void ReloadExperimentModel()
        {
            PreUpdateForNewMultiPlateRunScreenSetModel();
            if ((null != m_multiPlateRunScreenSetModel) && (m_multiPlateRunScreenSetModel.PlateCount > PlateIndex) && (null != m_multiPlateRunScreenSetModel[PlateIndex]))
            {
                PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[PlateIndex];
            }
            PostUpdateForNewMultiPlateRunScreenSetModel();
        }

        /// <summary>
        /// Hands the message to ShowErrorMessageAction when it is set; otherwise the message is
        /// discarded.
        /// </summary>
        protected void OnShowErrorMessage(string message)
        {
            if (null != ShowErrorMessageAction)
            {
                ShowErrorMessageAction(message);
            }
        }

        #endregion
    }
}
