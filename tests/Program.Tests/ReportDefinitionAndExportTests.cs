using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Part 029: a report definition saved with fewer pages than the page list, and the answers that
    /// the export sections give to the pages of the default export selection. The export's
    /// configuration and preview view models hold WPF controls and do not load under Mono, so the
    /// requests are published here as ExportConfigurationViewModel.ExportDataInBackground publishes
    /// them, for the pages ExportPreviewGridViewModel shows (and counts) by default.
    /// </summary>
    public class ReportDefinitionAndExportTests
    {
        [Fact]
        public void AReportDefinitionSavedWithFewerPagesTakesThePagesItLacks()
        {
            ServiceLocator.SetLocatorProvider(() => new NoServices());
            var aggregator = new EventAggregator();
            var report = new ReportConfigurationViewModel(aggregator, null, null, null);
            var current = new ReportSetting { Name = "Current" };
            typeof(ReportConfigurationViewModel).GetField("m_selectedReportSetting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(report, current);
            foreach (PageData page in (IEnumerable<PageData>)Invoke(report, "GetDefaultPageDataCollection"))
            {
                report.PageDataCollection.Add(page);
            }
            // The user moves the plate setup page further down the report, as the report grid tells it.
            aggregator.GetEvent<PageIndexChangedEvent>().Publish(new KeyValuePair<string, KeyValuePair<PageType, int>>(report.Key, new KeyValuePair<PageType, int>(PageType.PlateSetup, 3)));

            var saved = new ReportSetting { Name = "Saved" };
            saved.PageDataCollection.Add(new PageData { PageType = PageType.CoverPage, PageIndex = 0 });
            Invoke(report, "SetCurrentSetting", saved);

            Assert.Equal(report.PageDataCollection.Select(page => page.PageType).OrderBy(type => type), saved.PageDataCollection.Select(page => page.PageType).OrderBy(type => type));
        }

        [Fact]
        public void EachPageOfTheDefaultExportSelectionIsAnsweredOnceByItsSection()
        {
            TestSetup.UseExperimentService(new ActionManager<INotifyActionModel>());
            var service = ServiceLocator.Current.GetInstance<IExperimentService>();
            var aggregator = new EventAggregator();
            // The sections subscribe with strong references, as the export preview's views make them.
            string key = new PlateSetupExportDataViewModel(aggregator, service, null).Key;
            new ThermalProfileDataExportViewModel(aggregator, service, null);
            new TabularResultDataExportViewModel(aggregator, service, null);
            // The preview names the notes section when it makes it.
            new ExperimentNotesExportViewModel(aggregator, service, null) { PageType = PageType.ExperimentNotes };
            var answers = new List<ExportData>();
            aggregator.GetEvent<ExportDataAvailableEvent>().Subscribe(n => answers.Add(n.Value), ThreadOption.PublisherThread, true, n => n.Key == key);

            var pages = new[] { PageType.PlateSetup, PageType.TemperatureProfile, PageType.AnalysisResult, PageType.ExperimentNotes };
            foreach (PageType page in pages)
            {
                aggregator.GetEvent<ExportDataEvent>().Publish(new KeyValuePair<string, PageType>(key, page));
            }
            // A project also offers the amplification status: no preview page counts it, and no section answers it.
            aggregator.GetEvent<ExportDataEvent>().Publish(new KeyValuePair<string, PageType>(key, PageType.AmplificationStatus));

            Assert.Equal(pages, answers.Select(answer => answer.PageType).ToArray());
        }

        private static object Invoke(object target, string method, params object[] arguments)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        /// <summary>
        /// The report's view model reads the access-control service when it is made; outside compliance mode
        /// there is none.
        /// </summary>
        private class NoServices : IServiceLocator
        {
            public TService GetInstance<TService>()
            {
                return default(TService);
            }
        }
    }
}
