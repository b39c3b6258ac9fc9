using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Reports;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The main menu's export of a run's instrument data as a CSV file (Export Instrument Data, By Column):
    /// the menu takes IExport from the container and calls ExportInstrumentData, whose CSV branch collects the
    /// readings of the first plate (GetDataToExport), writes them (WriteInstrumentData) and opens the file with
    /// the program the system gives to .csv files. The menu's view model holds WPF types, and opening the file
    /// (and its error path, which reads LocalizationManager) cannot run under Mono, so the test runs the CSV
    /// branch's two steps on the manager the container gives. The grouping by target or by well writes its
    /// section titles through LocalizationManager and cannot run here; nor can the import of such a file
    /// (LoadImportInstrumentData of part 011 starts by reading its messages from LocalizationManager).
    /// </summary>
    public class RawDataExportTests
    {
        public RawDataExportTests()
        {
            new AnalysisTests();
        }

        private static object Call(string name, params object[] args)
        {
            return typeof(AnalysisTests).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void ARunsDataExportedByColumnGivesOneLinePerReadingUnderTheHeaderTheImportReads()
        {
            var wells = new List<IPlateProtocolWell> { (IPlateProtocolWell)Call("Well", QpcrWellType.UNKNOWN, double.NaN, new[] { "FAM" }) };
            var run = (MultiPlateRunScreenSetModel)Call("Run", ProtocolType.ComparativeQuantitation, wells, new[] { new[] { (Func<int, double>)Call("Rising", 18) } });
            IExport export = new CompositionContainer(new TypeCatalog(typeof(ExportManager))).GetExportedValue<IExport>();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

            object elements = typeof(ExportManager).GetMethod("GetDataToExport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(export, new object[] { 0, run });
            var args = new object[] { ExportDestinationProgram.MicrosoftExcel, ExportDataGrouping.ByColumns, elements, file, null };
            typeof(ExportManager).GetMethod("WriteInstrumentData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(export, args);

            string[] lines = File.ReadAllLines(file);
            File.Delete(file);
            Assert.Equal(string.Empty, args[4]);
            // The import of part 011 accepts exactly this header.
            Assert.Equal("Segment Number,Ramp/Plateau,Ramp/Plateau #,Well,Dye,Cycle #,Fluorescence,Temperature", lines[0]);
            // Forty cycles of the one well; segment, plateau, well and cycle are counted from 1.
            Assert.Equal(41, lines.Length);
            Assert.Equal("1,P,2,1,FAM,1,1000,0", lines[1]);
            Assert.Equal("1,P,2,1,FAM,19,1001,0", lines[19]);
        }
    }
}
