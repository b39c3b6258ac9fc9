/*
 * Holds the state behind an analysis result table screen, tied to one experiment by the inherited
 * Key. Select-all and send-to-Excel only publish event-aggregator events tagged with Key, and the
 * column option command runs a delegate assigned from outside. In the other direction it
 * subscribes to events filtered on the same Key to mirror the table's all-selected state, the
 * experiment's read-only state (compliance mode only) and whether the table is shown.
 * UnsubscribeEventAggregatorEvents releases those subscriptions.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq.Expressions;
    using System.Windows.Input;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
    using Microsoft.Practices.Prism.Events;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ResultTableViewModel : QPCRViewModelBase
    {
        private bool m_isAllResultDataSelected;
        private bool m_isShowResultTable;
        private SubscriptionToken m_resultTableSelectionStateToken;
        private SubscriptionToken m_experimentReadOnlyStateChangedToken;
        private SubscriptionToken m_activePlotsChangedToken;
        private ResultDataDisplayMode m_displayMode;
        private bool m_isExperimentReadonly;
        private List<ColumnHeaderDataItem> m_columnHeaderDataItems = new List<ColumnHeaderDataItem>();

        [ImportingConstructor]
        public ResultTableViewModel(IEventAggregator eventAggregator,
            IExperimentService service,
            IExperimentsContainer container) :
            base(eventAggregator, service, container)
        {
        }
     
        #region Properties

        public ICommand SendToExcelCommand { get; private set; }
        public ICommand ColumnOptionCommand { get; private set; }
        public ICommand SelectAllCommand { get; private set; }

        // SRS feature (PCR0011.011.001): Result Table
        public ResultDataDisplayMode DisplayMode
        {
            get
            {
                return m_displayMode;
            }
            set
            {
                // Unlike the other properties, DisplayMode raises no PropertyChanged, so bound
                // views do not see later changes to it.
                if (m_displayMode == value) return;
                m_displayMode = value;
            }
        }

        public bool IsAllResultDataSelected
        {
            get
            {
                return m_isAllResultDataSelected;
            }
            set
            {
                if (m_isAllResultDataSelected == value) return;
                m_isAllResultDataSelected = value;
                this.RaisePropertyChanged(() => IsAllResultDataSelected);
            }
        }

        public bool IsShowResultTable
        {
            get { return m_isShowResultTable; }
            set
            {
                if (m_isShowResultTable == value) return;
                m_isShowResultTable = value;
                this.RaisePropertyChanged(()=> IsShowResultTable);
            }
        }

        public IEventAggregator EventAggregator
        {
            get { return m_eventAggregator; }

        }

        public bool IsExperimentReadonly
        {
            get { return m_isExperimentReadonly; }
            set
            {
                if(m_isExperimentReadonly!=value)
                {
                    m_isExperimentReadonly = value;
                    this.RaisePropertyChanged(() => IsExperimentReadonly);
                }
            }
        }
        #endregion Properties

        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            // The lambda reads OpenColumnOptionDialog when the command runs, so the delegate may
            // be assigned after the commands are built but must be set before it executes.
            this.ColumnOptionCommand = new RelayCommand(p => OpenColumnOptionDialog());
            // The payload pairs this screen's Key with true, letting listeners act only on the
            // table of the same experiment.
            this.SelectAllCommand = new RelayCommand(p => { m_eventAggregator.GetEvent<SelectAllResultDataItemsCommandEvent>().Publish(new KeyValuePair<string,bool>(Key, true)); });
            // The table of this screen (ResultDataViewModel) sends its shown columns and rows.
            this.SendToExcelCommand = new RelayCommand(p => m_eventAggregator.GetEvent<SendToExcelEvent>().Publish(Tuple.Create(Key, false, true, (string)null, false)));
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Outside compliance mode the read-only state is never looked up, so
            // IsExperimentReadonly keeps its current value.
            if (ApplicationConfigurations.InComplianceMode)
            {
                UpdateExperimentReadonlyState();
            }

            // Each new screen set model shows the table again until an ActivePlotsChangedEvent
            // hides it.
            IsShowResultTable = true;
        }
        public Action OpenColumnOptionDialog { get; set; }
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // With keepSubscriberReferenceAlive true the aggregator holds a strong reference to
            // the handler, so the token must be unsubscribed before this view model can be
            // collected; the filter drops events for other keys and the handler runs on the UI
            // thread.
            m_resultTableSelectionStateToken = m_eventAggregator.GetEvent<ResultTableSelectionStateChangedEvent>().Subscribe(n => { IsAllResultDataSelected = n.Value; }, ThreadOption.UIThread, true,
                    (n) =>
                    {
                        return n.Key == this.Key;
                    });

            if (ApplicationConfigurations.InComplianceMode)
            {

                // This token is only created in compliance mode, so otherwise it stays null and
                // the unsubscribe step skips it.
                m_experimentReadOnlyStateChangedToken = m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Subscribe(n=>
                {
                    UpdateExperimentReadonlyState();
                }, ThreadOption.UIThread, true,
                     (n) =>
                     {
                         return n.Key == this.Key;
                     });
            }


            //PCRD00209126-Hide result table when melt curve analysis mode
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(n =>
            {
                // Item2 of the payload names the active plot: Melt_DerivativeCurve gives false and
                // hides the table, any other plot gives true.
                IsShowResultTable = !(n.Value.Item2 == Plots.Melt_DerivativeCurve);
            }, ThreadOption.UIThread, true,
                 (n) =>
                 {
                     return n.Key == this.Key;
                 });

        }

        private void UpdateExperimentReadonlyState()
        {
            // The cast requires the container to implement IExtendedExperimentContainer; a result
            // that is not a ComplianceExperimentInfo leaves the read-only state unchanged.
            var  complianceExperimentParameters = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(this.Key) as ComplianceExperimentInfo;

            if (complianceExperimentParameters != null)
            {
                this.IsExperimentReadonly = complianceExperimentParameters.IsExperimentReadonly;

            }
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            if (m_eventAggregator != null)
            {
                if (this.m_resultTableSelectionStateToken != null)
                {
                    m_eventAggregator.GetEvent<ResultTableSelectionStateChangedEvent>().Unsubscribe(this.m_resultTableSelectionStateToken);
                    // Nulling each token after unsubscribing makes a repeated call do nothing for
                    // that subscription.
                    m_resultTableSelectionStateToken = null;

                }

                if(m_experimentReadOnlyStateChangedToken!=null)
                {
                    m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Unsubscribe(this.m_experimentReadOnlyStateChangedToken);
                    m_experimentReadOnlyStateChangedToken = null;
                }

                if(m_activePlotsChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(this.m_activePlotsChangedToken);
                    m_activePlotsChangedToken = null;
                }
            }
        }
    }
}
