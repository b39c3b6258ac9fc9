using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// Model of the RDML export preview. On ExportToRdmlEvent for its key it takes the RDML data of
    /// the experiment, asks each section of the preview for the details the user chose, fills them
    /// in and writes the RDML file.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RdmlExportPreviewViewModel : ResultPageViewModelBase
    {
        #region Fields

        private readonly List<Action> m_unsubscribeActions = new List<Action>();
        private RdmlType m_rdmlData;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public RdmlExportPreviewViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the RDML writer.
        /// </summary>
        [Import]
        public IRdml RdmlService { get; set; }

        /// <summary>
        /// Gets or sets the function that asks the user for the file to write: it takes the
        /// suggested name and gives the chosen path, or null or empty when cancelled.
        /// </summary>
        public Func<string, string> GetFileNameFunc { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the RDML file of the experiment with the details the sections give.
        /// </summary>
        /// <param name="fileName">The file to write.</param>
        /// <returns>true when the file was written</returns>
        public bool ExportToRdml(string fileName)
        {
            return !string.IsNullOrEmpty(fileName) && ExportToRdml(RdmlConverter.GetRdmlData(MultiPlateRunScreenSetModel), fileName);
        }

        /// <summary>
        /// Fills the RDML data with the details the sections give and writes the RDML file.
        /// </summary>
        /// <param name="rdmlData">The RDML data of the experiment.</param>
        /// <param name="fileName">The file to write.</param>
        /// <returns>true when the file was written</returns>
        public bool ExportToRdml(RdmlType rdmlData, string fileName)
        {
            if (rdmlData == null)
            {
                return false;
            }
            m_rdmlData = rdmlData;
            try
            {
                // The sections answer on the publisher thread, so the data is filled when each
                // Publish returns.
                m_eventAggregator.GetEvent<GetPublisherDetailsEvent>().Publish(Key);
                m_eventAggregator.GetEvent<GetExperimenterDetailsEvent>().Publish(Key);
                m_eventAggregator.GetEvent<GetDocumentationDetailsEvent>().Publish(Key);
                m_eventAggregator.GetEvent<GetDyeDetailsEvent>().Publish(Key);
                m_eventAggregator.GetEvent<GetSampleDetailsEvent>().Publish(Key);
                m_eventAggregator.GetEvent<GetTargetDetailsEvent>().Publish(Key);
                m_eventAggregator.GetEvent<GetRunDetailsEvent>().Publish(Key);
                if (RdmlService == null)
                {
                    return false;
                }
                RdmlService.ExportToRdml(m_rdmlData, fileName);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                OnShowErrorMessage(ex.Message);
                return false;
            }
            finally
            {
                m_rdmlData = null;
            }
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            Subscribe<ExportToRdmlEvent, string>(n =>
            {
                if (GetFileNameFunc != null)
                {
                    ExportToRdml(GetFileNameFunc(m_experimentService.SelectedExperimentName));
                }
            }, ThreadOption.UIThread, n => n == Key);
            Subscribe<PublisherDetailsAvailableEvent, KeyValuePair<string, RdmlIdType>>(n => RdmlConverter.FillPublisherDetails(m_rdmlData, n.Value), ThreadOption.PublisherThread, IsForThisExport);
            Subscribe<ExperimenterDetailsAvailableEvent, KeyValuePair<string, ExperimenterType>>(n => RdmlConverter.FillExperimenterDetails(m_rdmlData, n.Value), ThreadOption.PublisherThread, IsForThisExport);
            Subscribe<ModifiedDocumentationDetailsAvailableEvent, KeyValuePair<string, DocumentationDetails>>(n => RdmlConverter.FillDocumentationDetails(m_rdmlData, n.Value), ThreadOption.PublisherThread, IsForThisExport);
            Subscribe<ModifiedDyeDetailsAvailableEvent, KeyValuePair<string, List<DyeType>>>(n => RdmlConverter.FillDyeDetails(m_rdmlData, n.Value), ThreadOption.PublisherThread, IsForThisExport);
            Subscribe<ModifiedSampleDetailsAvailableEvent, KeyValuePair<string, List<SampleType>>>(n => RdmlConverter.FillSampleDetails(m_rdmlData, n.Value), ThreadOption.PublisherThread, IsForThisExport);
            Subscribe<ModifiedTargetDetailsAvailableEvent, KeyValuePair<string, List<TargetType>>>(n => RdmlConverter.FillTargetDetails(m_rdmlData, n.Value), ThreadOption.PublisherThread, IsForThisExport);
            Subscribe<ModifiedRunDetailsAvailableEvent, KeyValuePair<string, RunType>>(n => RdmlConverter.FillRunDetails(m_rdmlData, n.Value), ThreadOption.PublisherThread, IsForThisExport);
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();
            foreach (Action unsubscribe in m_unsubscribeActions)
            {
                unsubscribe();
            }
            m_unsubscribeActions.Clear();
        }

        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned && isCleaning)
            {
                UnsubscribeEventAggregatorEvents();
                GetFileNameFunc = null;
            }
            base.Cleanup(isCleaning);
        }

        private bool IsForThisExport<T>(KeyValuePair<string, T> payload)
        {
            return payload.Key == Key && m_rdmlData != null;
        }

        private void Subscribe<TEvent, TPayload>(Action<TPayload> action, ThreadOption threadOption, Predicate<TPayload> filter)
            where TEvent : CompositePresentationEvent<TPayload>, new()
        {
            TEvent aggregateEvent = m_eventAggregator.GetEvent<TEvent>();
            SubscriptionToken token = aggregateEvent.Subscribe(action, threadOption, true, filter);
            m_unsubscribeActions.Add(() => aggregateEvent.Unsubscribe(token));
        }

        #endregion
    }
}
