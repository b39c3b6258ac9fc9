/*
 * Tracks which plot is active in an analysis plots view for one experiment, and keeps the sizes of
 * that view's properties panel in step with it. Aggregator events are accepted only when their key
 * matches this view model's Key, and each is handled on the UI thread. The handlers update the
 * active plot and the panel width, then call back into the view through the UpdatePlots,
 * UpdateBorderWidth and UpdatePropertiesBorderMaxWidth delegates. The setters for the border and
 * configuration heights feed CalculateResultTableHeight, which derives the result table height.
 * When a new multi-plate run screen set model is applied, the population distribution flag and the
 * read-only state are refreshed, and then requests for the current active plot and max width are
 * published.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// NonShared makes MEF build a separate instance for every import, so each plots view gets its
    /// own subscriptions and sizes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class PlotsViewConfigurationViewModel : QPCRViewModelBase
    {
        /// <summary>
        /// Tokens returned by Subscribe are stored so UnsubscribeEventAggregatorEvents can detach
        /// each handler and then null the field.
        /// </summary>
        private SubscriptionToken m_activePlotsChangedToken;
        private SubscriptionToken m_setActivePlotVisibilityEventToken;

        private SubscriptionToken m_postUpdatePropertyValueToken;
        private SubscriptionToken m_plotsViewMaxWidthToken;
        private SubscriptionToken m_experimentReadOnlyStateChangedToken;
        /// <summary>
        /// The filter for this subscription compares the payload itself with Key, not a Key member
        /// of the payload.
        /// </summary>
        private SubscriptionToken m_updateImportedPlateSetupToken;

        /// <summary>
        /// Starts at Plots.None, so the first SetPlotsSettingVisibility call with any other plot
        /// passes its equality guard, and ActivePlotsString returns an empty string until then.
        /// </summary>
        private Plots m_activePlots = Plots.None;
        private bool m_isShowPopulationDistributionResult;
        /// <summary>
        /// These height fields are the inputs and the output of CalculateResultTableHeight.
        /// </summary>
        private double m_propertiesTitleGridHeight;
        private double m_configurationGridHeight;
        private double m_resultTableGridHeight;
        private double m_propertiesBorderHeight;
        private double m_propertiesPanelMaxWidth;
        private bool m_isExperimentReadonly;

        /// <summary>
        /// MEF import constructor
        /// </summary>
        [ImportingConstructor]
        public PlotsViewConfigurationViewModel(IEventAggregator eventAggregator, IExperimentService service,
            IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }


        /// <summary>
        /// Get and set Properties Border Height
        /// </summary>
        public double PropertiesBorderHeight
        {
            get
            {
                return m_propertiesBorderHeight;
            }

            set
            {
                // Writing an equal value back skips the recompute.
                if (m_propertiesBorderHeight == value)
                    return;

                m_propertiesBorderHeight = value;
                // This setter raises no PropertyChanged for itself; it only recomputes the result
                // table height, which does notify the view.
                CalculateResultTableHeight();
            }
        }

        /// <summary>
        /// Get and set Properties Title Grid Height
        /// </summary>
        public double PropertiesTitleGridHeight
        {
            get
            {
                return m_propertiesTitleGridHeight;
            }

            set
            {
                if (m_propertiesTitleGridHeight == value)
                    return;

                // Unlike the border and configuration setters, this one does not recompute, so a
                // new title height is used at the next border or configuration change.
                m_propertiesTitleGridHeight = value;
            }
        }

        /// <summary>
        /// Get and set Configuration Grid Height
        /// </summary>
        public double ConfigurationGridHeight
        {
            get
            {
                return m_configurationGridHeight;
            }

            set
            {
                if (m_configurationGridHeight == value)
                    return;

                m_configurationGridHeight = value;
                CalculateResultTableHeight();
            }
        }

        /// <summary>
        /// Get and set Result Table Grid Height
        /// </summary>
        public double ResultTableGridHeight
        {
            get
            {
                return m_resultTableGridHeight;
            }

            set
            {
                if (m_resultTableGridHeight == value)
                    return;

                m_resultTableGridHeight = value;

                // The view is told about the new height only when the derived value actually
                // changed.
                RaisePropertyChanged(() => ResultTableGridHeight);
            }
        }

        /// <summary>
        /// Get and set Properties Panel Max Width
        /// </summary>
        public double PropertiesPanelMaxWidth
        {
            get
            {
                return m_propertiesPanelMaxWidth;
            }

            set
            {
                if (m_propertiesPanelMaxWidth == value)
                    return;

                // Negative widths clamp to zero; for example a max-width event of 60 gives 60 -
                // 100 = -40, which is stored as 0.
                if (value < 0)
                    m_propertiesPanelMaxWidth = 0;
                else
                    m_propertiesPanelMaxWidth = value;

                RaisePropertyChanged(() => PropertiesPanelMaxWidth);
            }
        }

        /// <summary>
        /// Get the active plots
        /// </summary>
        public string ActivePlotsString
        {
            get
            {
                // Maps the active plot to its localized caption, either through a named
                // LocalizationManager property or a resource key; any other value, including None,
                // yields an empty string.
                switch (m_activePlots)
                {
                    case Plots.AmpPlots:
                        return LocalizationManager.AmplificationPlots;

                    case Plots.Melt_DerivativeCurve:
                        return LocalizationManager.GetLocalizedString("MeltCurveRawDerivative");

                    case Plots.Melt_DifferencePlots:
                        return LocalizationManager.GetLocalizedString("MeltCurveDifferentPlots");

                    case Plots.StandardCurve:
                        return LocalizationManager.StandardCurve;

                    case Plots.RelativeQuantity:
                        return LocalizationManager.RelativeQuantity;
                        
                    case Plots.AlleleDetermination:
                        return LocalizationManager.GetLocalizedString("AlleleDetermination");

                    case Plots.PopulationDistribution:
                        return LocalizationManager.PopulationDistribution;

                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Update Border Max Width logic
        /// </summary>
        public Action<bool> UpdateBorderWidth
        {
            // Set by the view; it is called with true each time a PostUpdatePropertyValue event
            // for this Key arrives.
            get; set;
        }

        /// <summary>
        /// Update Properties Border Max Width logic
        /// </summary>
        public Action<double> UpdatePropertiesBorderMaxWidth
        {
            // Set by the view; it receives the clamped PropertiesPanelMaxWidth after each
            // max-width event, and is skipped when null.
            get; set;
        }

        /// <summary>
        /// Get and Set IsShowPopulationDistributionResult
        /// </summary>
        public bool IsShowPopulationDistributionResult
        {
            get
            {
                return m_isShowPopulationDistributionResult;
            }

            set
            {
                if (m_isShowPopulationDistributionResult == value)
                    return;

                m_isShowPopulationDistributionResult = value;

                RaisePropertyChanged(() => IsShowPopulationDistributionResult);
            }
        }

        /// <summary>
        /// Update Plots logic
        /// </summary>
        public Action<Plots> UpdatePlots
        {
            // Set by the view; SetPlotsSettingVisibility calls it with the new plot only when the
            // active plot actually changes.
            get; set;
        }

        /// <summary>
        /// Get and Set IsExperimentReadonly
        /// </summary>
        public bool IsExperimentReadonly
        {
            get
            {
                return m_isExperimentReadonly;
            }

            set
            {
                if (m_isExperimentReadonly != value)
                {
                    m_isExperimentReadonly = value;

                    RaisePropertyChanged(() => IsExperimentReadonly);
                }
            }
        }


        /// <summary>
        /// Initialize Aggregate Events
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The payload's Value is a tuple, and only Item2, the plot, is used. The filter drops
            // events raised for other experiments' keys.
            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(n => {
                SetPlotsSettingVisibility(n.Value.Item2);
            }, ThreadOption.UIThread, true, n => { return n.Key == Key; });

            // This event carries the plot directly in Value and goes through the same
            // duplicate-suppressing path as ActivePlotsChangedEvent.
            m_setActivePlotVisibilityEventToken = m_eventAggregator.GetEvent<PlotActiveChanged>().Subscribe(n => {
                SetPlotsSettingVisibility(n.Value);
            }, ThreadOption.UIThread, true, n => { return n.Key == Key; });

            m_postUpdatePropertyValueToken = m_eventAggregator.GetEvent<PostUpdatePropertyValue>().Subscribe(n =>
            {
                UpdateBorderWidth(true);
            }, ThreadOption.UIThread, true, n => { return n.Key == Key; });

            m_plotsViewMaxWidthToken = m_eventAggregator.GetEvent<PlotsViewMaxWidthChangedEvent>().Subscribe(n =>
            {
                // Leaves 100 units of the plots view width for other content; for example a max
                // width of 700 gives a panel max width of 600.
                PropertiesPanelMaxWidth = n.Value - 100;

                // Passes the property value after the setter's clamp, not the raw event value.
                if (UpdatePropertiesBorderMaxWidth != null)
                    UpdatePropertiesBorderMaxWidth(PropertiesPanelMaxWidth);
            }, ThreadOption.UIThread, true, n => { return n.Key == Key; });

            // The subscription exists only in compliance mode, so outside it the token stays null
            // and unsubscribing skips it. The mode is read once, at initialization.
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_experimentReadOnlyStateChangedToken = m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>().Subscribe(n =>
                {
                    UpdateExperimentReadonlyState();
                }, ThreadOption.UIThread, true, n => { return n.Key == Key; });
            }

            m_updateImportedPlateSetupToken = m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>().Subscribe(n =>
            {
                PostUpdateForNewMultiPlateRunScreenSetModel();
            }, ThreadOption.UIThread, true, n => { return n == Key; });
        }

        /// <summary>
        /// Update Experiment Readonly State
        /// </summary>
        private void UpdateExperimentReadonlyState()
        {
            // The direct cast requires the container to implement IExtendedExperimentContainer.
            // The as-cast yields null for any other compliance info type, in which case the
            // read-only flag keeps its value.
            ComplianceExperimentInfo complianceExperimentInfo = ((IExtendedExperimentContainer)m_experimentContainer).GetComplianceExperiment(Key) as ComplianceExperimentInfo;

            if (complianceExperimentInfo != null)
            {
                IsExperimentReadonly = complianceExperimentInfo.IsExperimentReadonly;
            }
        }

        /// <summary>
        /// Unsubscribe Event Aggregator Events
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Base unsubscription runs first; without an aggregator there is nothing left to
            // detach.
            if (m_eventAggregator == null)
                return;

            // Each block unsubscribes and then nulls its token, so a second call does nothing.
            if (m_activePlotsChangedToken != null)
            {
                var ev = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>();
                ev.Unsubscribe(m_activePlotsChangedToken);
                m_activePlotsChangedToken = null;
            }

            if (m_postUpdatePropertyValueToken != null)
            {
                var ev = m_eventAggregator.GetEvent<PostUpdatePropertyValue>();
                ev.Unsubscribe(m_postUpdatePropertyValueToken);
                m_postUpdatePropertyValueToken = null;
            }

            if (m_plotsViewMaxWidthToken != null)
            {
                var ev = m_eventAggregator.GetEvent<PlotsViewMaxWidthChangedEvent>();
                ev.Unsubscribe(m_plotsViewMaxWidthToken);
                m_plotsViewMaxWidthToken = null;
            }

            if (m_setActivePlotVisibilityEventToken != null)
            {
                var ev = m_eventAggregator.GetEvent<PlotActiveChanged>();
                ev.Unsubscribe(m_setActivePlotVisibilityEventToken);
                m_setActivePlotVisibilityEventToken = null;
            }

            if (m_experimentReadOnlyStateChangedToken != null)
            {
                var ev = m_eventAggregator.GetEvent<ExperimentReadOnlyStateChangedEvent>();
                ev.Unsubscribe(m_experimentReadOnlyStateChangedToken);
                m_experimentReadOnlyStateChangedToken = null;
            }

            if (m_updateImportedPlateSetupToken != null)
            {
                var ev = m_eventAggregator.GetEvent<UpdateImportedPlateSetupEvent>();
                ev.Unsubscribe(m_updateImportedPlateSetupToken);
                m_updateImportedPlateSetupToken = null;
            }
        }

        /// <summary>
        /// post-update For New MultiPlate Run ScreenSet Model
        /// </summary>
        protected override void PostUpdateForNewMultiPlateRunScreenSetModel() 
        {
            // The base update runs before the model field is read here.
            base.PostUpdateForNewMultiPlateRunScreenSetModel();

            if (m_plateRunScreenSetModel != null)
            {
                // The population distribution result is shown only for the quick quantitative PCR
                // protocol type; any other protocol hides it.
                IsShowPopulationDistributionResult = m_plateRunScreenSetModel.CurrentProtocolType == ProtocolType.QuantitativePCR_Quick;
            }

            if (ApplicationConfigurations.InComplianceMode)
            {
                // Read-only state is refreshed here too, because the compliance event may not fire
                // for a newly applied model.
                UpdateExperimentReadonlyState();
            }

            // Both requests carry this view model's Key, the same value the keyed subscriptions in
            // InitializeAggregateEvents filter on.
            m_eventAggregator.GetEvent<GetCurrentActivePlotEvent>().Publish(Key);

            m_eventAggregator.GetEvent<GetPlotsViewMaxWidthChangeEvent>().Publish(Key);
        }

        /// <summary>
        /// Set Plots Setting Visibility
        /// </summary>
        internal void SetPlotsSettingVisibility(Plots plot)
        {
            // Repeated notifications for the same plot neither raise change notifications nor call
            // the view again.
            if (m_activePlots == plot)
                return;

            m_activePlots = plot;
            // ActivePlotsString is computed from m_activePlots, so it must be re-announced after
            // the field changes.
            RaisePropertyChanged(() => ActivePlotsString);

            if (UpdatePlots != null)
                UpdatePlots(plot);
        }

        /// <summary>
        /// Calculate Result Table Height
        /// </summary>
        private void CalculateResultTableHeight()
        {
            // A title height still at 0 defaults to 29 before subtracting; this goes through the
            // plain setter, so it triggers no recursion.
            if (PropertiesTitleGridHeight == 0)
                PropertiesTitleGridHeight = 29;

            // Subtracts the title and configuration heights plus a 10-unit margin from the border
            // height; for example 400 - 29 - 150 - 10 = 211.
            ResultTableGridHeight = PropertiesBorderHeight - PropertiesTitleGridHeight - ConfigurationGridHeight - 10;
        }
    }
}
