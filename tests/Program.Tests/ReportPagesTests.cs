/*
 * Checks the page types the report offers against the pages the report grid builds and the plots
 * the plots screen reports. The default page list for single experiments and projects must contain
 * only grid-built pages, start with the cover page and include every plot page whose visibility is
 * asked. The export manager is checked writing temperature-profile and notes pages from their own
 * row collections, as delimited text and as a sheet array. Private view-model state is reached by
 * reflection, and the plots view model is made without its constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Module.Reports.Models;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The page names that the report and the export ask for and that their writers handle (parts 029, 011).
    /// The report grid, the export preview, the export sections and the print answerers are views or hold WPF
    /// fields, and ReportConfigurationViewModel publishes its list through LocalizationManager, so the lists are
    /// read from the view models here and the answers are called as their subscriptions call them.
    /// </summary>
    public class ReportPagesTests
    {
        /// <summary>
        /// The page types ReportGridViewModel.HandleItemsPanelSelectionEvent builds a page for.
        /// </summary>
        private static readonly PageType[] GridPages =
        {
            PageType.CoverPage, PageType.PlateSetup, PageType.RawDataPlots, PageType.AnalysisCriteria, PageType.ThermalProfile,
            PageType.AmplificationPlots, PageType.MeltDifferentialPlots, PageType.MeltRawDerivativePlots, PageType.EndpointPlots,
            PageType.RelativeQuantityPlots, PageType.AllelePlots, PageType.PopulationDistribution, PageType.ConsolidatedPlots,
            PageType.TabularResults, PageType.ExperimentNotes, PageType.ProjectNotes, PageType.InstrumentError,
        };

        [Fact]
        public void TheReportOffersThePagesTheGridBuildsWithThePlotPagesThePlotsScreenShows()
        {
            // Created only for its constructor's effects; the instance itself is dropped.
            new AnalysisModuleTests();
            // AnalysedRun is a private static method, so it is called by reflection, here for an
            // unknown-well run.
            var run = (MultiPlateRunScreenSetModel)typeof(AnalysisModuleTests).GetMethod("AnalysedRun", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { QpcrWellType.UNKNOWN });
            // Replaced after the run is built, so the report's service lookups now get null.
            ServiceLocator.SetLocatorProvider(() => new NoServices());
            var report = new ReportConfigurationViewModel(new EventAggregator(), null, null, null);
            // The field is declared on the QPCRViewModelBase base class, so it is looked up there
            // and not on the report's own type.
            typeof(QPCRViewModelBase).GetField("m_multiPlateRunScreenSetModel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(report, run);

            // The plots screen answers GetPlotsVisibilityEvent with PlotsViewModel.SetPlotsVisibility; here it shows every plot.
            var plots = (PlotsViewModel)FormatterServices.GetUninitializedObject(typeof(PlotsViewModel));
            foreach (FieldInfo flag in typeof(PlotsViewModel).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.FieldType == typeof(bool) && f.Name.StartsWith("m_is") && f.Name.EndsWith("Visible")))
            {
                flag.SetValue(plots, true);
            }
            // The report's own list of plot states; SetPlotsVisibility fills it in place, as the
            // event subscription would.
            var asked = (List<PlotVisibilityState>)Field(report, "m_plotVisibilityState");
            typeof(PlotsViewModel).GetMethod("SetPlotsVisibility", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plots, new object[] { asked });
            // Any plot left invisible means SetPlotsVisibility does not answer that page type; the
            // message names it.
            Assert.All(asked, plot => Assert.True(plot.Visibility, plot.PageType + " is not answered"));

            foreach (bool project in new[] { false, true })
            {
                report.IsMultipleExperimentsType = project;
                var pages = ((IEnumerable<PageData>)typeof(ReportConfigurationViewModel).GetMethod("GetDefaultPageDataCollection", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(report, null)).Select(page => page.PageType).ToList();

                // Assert.Subset checks its second set against the first: every page the report
                // offers is a page the grid builds.
                Assert.Subset(new HashSet<PageType>(GridPages), new HashSet<PageType>(pages));
                Assert.Equal(PageType.CoverPage, pages[0]);
                // Every plot page whose visibility the report asks about is in its default page
                // list.
                Assert.Subset(new HashSet<PageType>(pages), new HashSet<PageType>(asked.Select(plot => plot.PageType)));
            }
        }

        [Fact]
        public void TheTemperatureProfileAndNotesPagesOfAnExportAreWrittenFromTheirOwnRows()
        {
            // Trace of the comma output: each value, the last included, is followed by the
            // delimiter, so the header becomes "Segment,Temperature,Duration,".
            var manager = new ExportManager();
            var profile = new ExportData
            {
                PageType = PageType.TemperatureProfile,
                ColumnHeaderDataCollection = Columns("Segment", "Temperature", "Duration"),
                ThermalProfileDataRowCollection = new ObservableCollection<ThermalProfileExportData>
                {
                    new ThermalProfileExportData { Segment = "1", Temperature = "95", Duration = "03:00" },
                    new ThermalProfileExportData { Segment = "2", Temperature = "60", Duration = "00:30" },
                },
            };
            var notes = new ExportData
            {
                PageType = PageType.ExperimentNotes,
                ColumnHeaderDataCollection = Columns("Date", "Notes"),
                ExperimentNotesDataRowCollection = new ObservableCollection<ExperimentNotesData> { new ExperimentNotesData { Date = "01 Mar 2024", Notes = "Lot 7" } },
            };

            Assert.Equal(new[] { "Segment,Temperature,Duration,", "1,95,03:00,", "2,60,00:30," }, Lines(manager.GetExportDataAsString(profile, ",", true)));
            // With a tab and false, "Date" is padded with spaces to the 11-character width of its
            // row value, while the comma output above has no padding.
            Assert.Equal(new[] { "Date       \tNotes\t", "01 Mar 2024\tLot 7\t" }, Lines(manager.GetExportDataAsString(notes, "\t", false)));
            // The same rows are written for project notes as for experiment notes.
            notes.PageType = PageType.ProjectNotes;
            var rows = new List<int>();
            // The sheet has the header in row 0 and the data from row 1.
            object[,] sheet = manager.GetExportData(notes, ref rows, ExportFormat.Vertical);
            Assert.Equal(new object[] { "Date", "Notes", "01 Mar 2024", "Lot 7" }, new[] { sheet[0, 0], sheet[0, 1], sheet[1, 0], sheet[1, 1] });
        }

        /// <summary>
        /// Each field becomes a visible column whose name and property field are both the field
        /// text.
        /// </summary>
        private static ObservableCollection<IColumnHeaderDataItem> Columns(params string[] fields)
        {
            return new ObservableCollection<IColumnHeaderDataItem>(fields.Select(field => new Agilent.AriaMx.Module.Reports.ColumnOption { Name = field, PropertyField = field, IsVisible = true }));
        }

        /// <summary>
        /// Empty entries are dropped, so a trailing newline adds no extra line.
        /// </summary>
        private static string[] Lines(string text)
        {
            return text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// GetField on the runtime type does not find private fields declared on a base class;
        /// fields of a base type must be read through that type.
        /// </summary>
        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// The report's view model reads the access-control service when it is made; outside compliance mode
        /// there is none.
        /// </summary>
        private class NoServices : IServiceLocator
        {
            /// <summary>
            /// Returns default for every request, so reference-type services come back null.
            /// </summary>
            public TService GetInstance<TService>()
            {
                return default(TService);
            }
        }
    }
}
