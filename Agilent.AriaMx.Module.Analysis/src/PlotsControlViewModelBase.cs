using System;
using System.Collections.Generic;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Base of the view models of the plots shown in the plots area: one plot of one plate or
    /// target, with its report and export data.
    /// </summary>
    public abstract class PlotsControlViewModelBase : QPCRViewModelBase
    {
        #region Private Members

        private string m_title;
        private bool m_isSelected;
        private bool m_isModifiedReport;
        private bool m_isModifiedExport;
        private SubscriptionToken m_updateConvertedExperimentToken;

        #endregion

        #region Constructor

        protected PlotsControlViewModelBase(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Event aggregator of the view model
        /// </summary>
        public IEventAggregator EventAggregator
        {
            get { return m_eventAggregator; }
        }

        /// <summary>
        /// Experiment service of the view model
        /// </summary>
        public IExperimentService ExperimentService
        {
            get { return m_experimentService; }
        }

        /// <summary>
        /// Type of the plot
        /// </summary>
        public Plots PlotType { get; set; }

        /// <summary>
        /// Target of the plot in target analysis
        /// </summary>
        public string TargetName { get; set; }

        /// <summary>
        /// Key of the plot's result data: one per plot type, plate and target
        /// </summary>
        public string ResultDataKey
        {
            get { return string.Format("{0}_{1}_{2}", PlotType, PlateIndex, TargetName); }
        }

        /// <summary>
        /// Title of the plot
        /// </summary>
        public string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Whether the plot is the selected one of the plots area
        /// </summary>
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                m_isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Whether the plot changed since its report data was last taken
        /// </summary>
        public bool IsModified_Report
        {
            get { return m_isModifiedReport; }
            set
            {
                m_isModifiedReport = value;
                RaisePropertyChanged("IsModified_Report");
            }
        }

        /// <summary>
        /// Whether the plot changed since its export data was last taken
        /// </summary>
        public bool IsModified_Export
        {
            get { return m_isModifiedExport; }
            set
            {
                m_isModifiedExport = value;
                RaisePropertyChanged("IsModified_Export");
            }
        }

        /// <summary>
        /// Whether the plot is built off screen for a report or an export only
        /// </summary>
        public bool IsOffscreenPlot { get; set; }

        /// <summary>
        /// Whether each experiment's traces take one colour across the plot
        /// </summary>
        public bool ApplySameColorAcrossExperiment { get; set; }

        /// <summary>
        /// Colour and name of each experiment's traces
        /// </summary>
        public List<TracesData> MultiExperimentsTracesData { get; set; }

        /// <summary>
        /// Set by the view: releases the view when the view model is cleaned up
        /// </summary>
        public Action DisposeAction { get; set; }

        /// <summary>
        /// Set by the view: resets the zoom of the chart
        /// </summary>
        public Action ResetZoomAction { get; set; }

        /// <summary>
        /// Set by the view: gives the plot's images and text for a report page
        /// </summary>
        public Func<ResultsModule, PageType, PlotsReportData> GetPlotsReportData { get; set; }

        /// <summary>
        /// Set by the view model: gives the plot's data for an export page
        /// </summary>
        public Func<PageType, ExportData> GetPlotsExportData { get; set; }

        /// <summary>
        /// Raised when the data of the plot changed
        /// </summary>
        public event EventHandler<EventArgs<bool>> DataChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// Cleans the plot up through its own ICleanable implementation, else unsubscribes its events.
        /// </summary>
        public void CleanUp()
        {
            ICleanable cleanable = this as ICleanable;
            if (cleanable != null)
            {
                cleanable.CleanUp();
                return;
            }

            UnsubscribeEventAggregatorEvents();
        }

        #endregion

        #region Protected Methods

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            if (m_eventAggregator == null)
            {
                return;
            }

            m_updateConvertedExperimentToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>()
                .Subscribe((n) => RefreshAfterConvertExperiment(), ThreadOption.UIThread, true, (n) => n.Key == this.Key);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_updateConvertedExperimentToken != null)
            {
                m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentToken);
                m_updateConvertedExperimentToken = null;
            }
        }

        /// <summary>
        /// Called after the experiment was converted to another protocol.
        /// </summary>
        protected virtual void RefreshAfterConvertExperiment()
        {
        }

        /// <summary>
        /// Raises DataChanged.
        /// </summary>
        protected void OnDataChanged()
        {
            if (DataChanged != null)
            {
                DataChanged(this, new EventArgs<bool>(true));
            }
        }

        #endregion
    }
}
