/*
 * Checks what the export manager and the LIMS export write for plot and profile pages, under the
 * default decimal point and under a saved decimal-comma preference. Each test runs against its own
 * temporary .config file. The constructor points the process-wide configuration at that file, so a
 * preference saved by one test cannot leak into the next. Private members of
 * ExportConfigurationViewModel are reached by reflection. This lets a LIMS export run without its
 * dialog: fields are filled in and one private method is invoked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Module.Reports.Models;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Export > CSV and LIMS of the plot pages and the export decimal separator of File > Preferences (part 029's export
    /// manager, part 025's preference). The preference is kept in a .config of the test, where it starts unsaved
    /// (decimal point).
    /// </summary>
    public class ExportFormatTests : IDisposable
    {
        /// <summary>
        /// The random file name keeps each test instance's config apart, because xUnit builds a new
        /// instance for every test.
        /// </summary>
        private readonly string m_config = Path.Combine(Path.GetTempPath(), "ExportFormatTests-" + Path.GetRandomFileName() + ".config");
        /// <summary>
        /// Saved so Dispose can put back whatever configuration other tests were using.
        /// </summary>
        private readonly AriaMxConfigurationManager m_keptConfiguration = AriaMxConfigurationManager.Current;

        public ExportFormatTests()
        {
            // An empty appSettings section means no preference has been saved yet, so the export
            // decimal separator starts as the point.
            File.WriteAllText(m_config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(m_config);
        }

        public void Dispose()
        {
            // Restoring before deleting keeps Current from pointing at a file that no longer
            // exists.
            AriaMxConfigurationManager.Current = m_keptConfiguration;
            File.Delete(m_config);
        }

        [Fact]
        public void EachCsvPlotPageWritesItsRowsUnderTheirHeader()
        {
            // A single series with two points, (1, 0.5) and (2, 1.25), is shared by every page
            // below so that all pages give the same data rows.
            var series = new ObservableCollection<PlotDataSeries>
            {
                new PlotDataSeries { Label = "A1", Target = "GAPDH", XValues = new DoubleCollection { 1, 2 }, Values = new DoubleCollection { 0.5, 1.25 } },
            };
            // Each page maps to the label expected in the header's first cell. The amplification
            // and endpoint pages use the series Label ("A1") and the allele page uses its Target.
            // The endpoint page carries its points in StandardPlotData.DataSeries rather than
            // ExportPlotData.DataSeriesInfo.
            var pages = new Dictionary<ExportData, string>
            {
                { new ExportData { PageType = PageType.AmplificationPlots, ExportPlotData = new ExportPlotData { XLabel = "Cycle", YLabel = "dR", DataSeriesInfo = series } }, "A1" },
                { new ExportData { PageType = PageType.AllelePlots, ExportPlotData = new ExportPlotData { XLabel = "Cycle", YLabel = "dR", DataSeriesInfo = series } }, "GAPDH" },
                { new ExportData { PageType = PageType.EndpointPlots, StandardPlotData = new StandardPlotData { XLabel = "Cycle", YLabel = "dR", DataSeries = series } }, "A1" },
            };
            var manager = new ExportManager();

            foreach (var page in pages)
            {
                // The header is label, X label, Y label. Each point follows on its own row with an
                // empty first cell. Every row ends with the separator, so "A1" with the point (1,
                // 0.5) gives "A1,Cycle,dR," then ",1,0.5,".
                Assert.Equal(new[] { page.Value + ",Cycle,dR,", ",1,0.5,", ",2,1.25," }, Lines(manager.GetExportDataAsString(page.Key, ",", true)));
            }
            // The relative-quantity page replaces the numeric X values by position with the
            // category names. X value 1 becomes "Liver" and X value 2 becomes "Kidney".
            var relative = new ExportData
            {
                PageType = PageType.RelativeQuantityPlots,
                RelativePlotData = new RelativePlotData { XLabel = "Sample", YLabel = "RQ", XLabels = new List<string> { "Liver", "Kidney" }, DataSeries = series },
            };
            Assert.Equal(new[] { "A1,Sample,RQ,", ",Liver,0.5,", ",Kidney,1.25," }, Lines(manager.GetExportDataAsString(relative, ",", true)));
        }

        [Fact]
        public void ACommaPreferenceGivesCommaDecimalsInFieldsKeptApartBySemicolons()
        {
            // Preferences > Decimal comma, then OK.
            var preferences = new UserPreferenceConfiguration { IsExportDecimalPoint = false };
            // Save must succeed, because the export reads the preference back from the
            // configuration and not from this object.
            Assert.True(preferences.Save());
            var profile = new ExportData
            {
                PageType = PageType.TemperatureProfile,
                ColumnHeaderDataCollection = new ObservableCollection<IColumnHeaderDataItem>(new[] { "Segment", "Temperature" }
                    .Select(field => new ColumnOption { Name = field, PropertyField = field, IsVisible = true })),
                ThermalProfileDataRowCollection = new ObservableCollection<ThermalProfileExportData> { new ThermalProfileExportData { Segment = "1", Temperature = "95.5" } },
            };
            var manager = new ExportManager();

            // The comma is passed as the separator, yet the saved decimal-comma preference makes
            // the fields come out separated by semicolons. The temperature "95.5" comes out as
            // "95,5".
            Assert.Equal(new[] { "Segment;Temperature;", "1;95,5;" }, Lines(manager.GetExportDataAsString(profile, ",", true)));
        }

        [Fact]
        public void ALimsAmplificationPageWithTheCommaPreferenceWritesCommaDecimals()
        {
            // The preference is saved before the view model is built, since the LIMS writer takes
            // its decimal format from the configuration.
            Assert.True(new UserPreferenceConfiguration { IsExportDecimalPoint = false }.Save());
            var series = new ObservableCollection<PlotDataSeries>
            {
                new PlotDataSeries { Label = "A1", TFdRValue = 0.25, XValues = new DoubleCollection { 1, 2 }, Values = new DoubleCollection { 0.5, 1234.25 } },
            };
            // The second point's 1234.25 checks that no group separator is written along with the
            // comma decimal.
            var page = new ExportData { PageType = PageType.AmplificationPlots, ExportPlotData = new ExportPlotData { XLabel = "Cycle", YLabel = "dR", DataSeriesInfo = series } };
            var export = new ExportConfigurationViewModel(new EventAggregator(), null, null, null);
            var file = new MemoryStream();
            // The StreamWriter buffers its output, so the Flush below is needed before the
            // MemoryStream holds any bytes.
            var writer = new StreamWriter(file);
            // The LIMS export opens the file's writer, then has each amplification page written into it.
            typeof(ExportConfigurationViewModel).GetField("m_streamWriter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(export, writer);
            // The second argument is passed as null; this page alone is written into the writer
            // set above.
            typeof(ExportConfigurationViewModel).GetMethod("ExportPlotDataAsLimsDataStrings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(export, new object[] { page, null });
            writer.Flush();

            // Unlike the CSV rows, the LIMS lines carry no trailing separator. The section header
            // puts the series label and the localized TFdR threshold text around the TFdR value
            // 0.25, which is written as "0,25".
            Assert.Equal(new[] { "[A1, " + LocalizationManager.TFdRThresholdValue + ":0,25]", "Cycle;dR", "1;0,5", "2;1234,25" }, Lines(Encoding.UTF8.GetString(file.ToArray())));
        }

        [Fact]
        public void AProjectsLimsSingleFileKeepsThePlotPagesAnsweredAfterItsNotes()
        {
            // The using block scopes ExperimentJobsTests' setup and disposal around the project
            // export. The two experiments and the experiment service come from that setup.
            using (new ExperimentJobsTests())
            {
                var project = new MultiPlateRunScreenSetModel(new List<SinglePlateRunScreenSetModel>
                {
                    ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe)[0], ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe)[0]
                });
                // The LIMS export of a project to one file, as its command sets it up.
                var export = new ExportConfigurationViewModel(new EventAggregator(), ServiceLocator.Current.GetInstance<IExperimentService>(), null, null)
                {
                    IsMultipleExperimentsType = true,
                    LIMSDataExportSettings = new LimsDataExportSetting { SingleFile = true },
                };
                // The export writes into a fresh random folder, so no earlier run's file can
                // satisfy the assertion.
                string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
                // These private fields stand for what the export command would have set: the
                // project, the output folder, the single file's name, and the current experiment,
                // taken as the project's first.
                foreach (var field in new Dictionary<string, object> { { "m_multiPlateRunScreenSetModel", project }, { "m_folderPath", folder }, { "m_limsExportSingleFileName", "project.txt" }, { "m_plateRunScreenSetModel", project[0] } })
                {
                    typeof(ExportConfigurationViewModel).GetField(field.Key, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).SetValue(export, field.Value);
                }
                // The notes section answers on the export's thread; the plots area's answer comes after it, from the background.
                var notes = new ExportData { PageType = PageType.ExperimentNotes };
                var plot = new ExportData { PageType = PageType.AmplificationPlots, ExportPlotData = new ExportPlotData { XLabel = "Cycle", YLabel = "dR", DataSeriesInfo = new ObservableCollection<PlotDataSeries>() } };
                // Notes come before the plot page in the list, so the plot's section has to reach
                // the file after the notes have been written.
                typeof(ExportConfigurationViewModel).GetMethod("ExportDataToLimsDataFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(export, new object[] { new List<ExportData> { notes, plot } });

                // The file name is joined with a backslash, so the read path follows Windows path
                // syntax.
                Assert.Contains("[" + LocalizationManager.GetLocalizedString("AmplificationPlots") + "]", Lines(File.ReadAllText(folder + "\\project.txt")));
                Directory.Delete(folder, true);
            }
        }

        private static string[] Lines(string text)
        {
            // Empty entries are dropped, so a trailing newline adds no empty last line to the
            // compared arrays.
            return text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
