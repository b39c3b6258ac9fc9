// A stand-in for the Excel interop assembly, written for this project from the callers in parts 024,
// 029 and 042: the types the copies beside this file lack, with only the members called. Excel itself
// is not here; on a machine with Excel these calls go to it late-bound, by member name.
using System.Runtime.InteropServices;

[assembly: ImportedFromTypeLib("Excel")]
[assembly: Guid("00020813-0000-0000-C000-000000000046")]

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The Excel program. Its interface Id is that of IDispatch, which every Excel object answers,
    /// so the members are called through IDispatch by their names.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Application
    {
        /// <summary>
        /// The program itself.
        /// </summary>
        Application Application { get; }

        /// <summary>
        /// The open workbooks.
        /// </summary>
        Workbooks Workbooks { get; }

        /// <summary>
        /// The workbook in the active window.
        /// </summary>
        Workbook ActiveWorkbook { get; }

        /// <summary>
        /// Whether the program's window is shown.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Whether Excel asks the user before it acts.
        /// </summary>
        bool DisplayAlerts { get; set; }

        /// <summary>
        /// Whether Excel asks before it overwrites cells.
        /// </summary>
        bool AlertBeforeOverwriting { get; set; }

        /// <summary>
        /// Whether Excel takes the separators of the system's regional settings.
        /// </summary>
        bool UseSystemSeparators { get; set; }

        /// <summary>
        /// The decimal separator used while UseSystemSeparators is false.
        /// </summary>
        string DecimalSeparator { get; set; }

        /// <summary>
        /// The version of Excel, e.g. "16.0".
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Ends the program.
        /// </summary>
        void Quit();
    }

    /// <summary>
    /// The Excel program; <c>new Application()</c> starts Excel through <see cref="ApplicationClass"/>.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
    }

    /// <summary>
    /// The COM class of the Excel program, with the class Id part 024 starts it by.
    /// </summary>
    [ComImport, Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    /// <summary>
    /// A workbook; it has the interface Id of <see cref="_Workbook"/>, whose members it has.
    /// </summary>
    [ComImport, Guid("000208DA-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook : _Workbook
    {
    }

    /// <summary>
    /// A worksheet, called through IDispatch by member name like <see cref="_Application"/>.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Worksheet
    {
        /// <summary>
        /// The name on the sheet's tab.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// All cells of the sheet.
        /// </summary>
        Range Cells { get; }

        /// <summary>
        /// The range from the first to the last cell in use.
        /// </summary>
        Range UsedRange { get; }

        /// <summary>
        /// The range between the two cells, e.g. ("A1", "A1"): the get accessor of Excel's indexed
        /// property Range, which C# cannot declare.
        /// </summary>
        Range get_Range(object Cell1, [In, Optional] object Cell2);

        /// <summary>
        /// Removes the sheet from its workbook.
        /// </summary>
        void Delete();
    }

    /// <summary>
    /// File formats for SaveAs; the numbers are Excel's.
    /// </summary>
    public enum XlFileFormat
    {
        xlWorkbookNormal = -4143,
        xlCSV = 6,
    }

    /// <summary>
    /// Access modes for SaveAs; the numbers are Excel's.
    /// </summary>
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
    }

    /// <summary>
    /// How SaveAs settles conflicts with other sessions; the numbers are Excel's.
    /// </summary>
    public enum XlSaveConflictResolution
    {
        xlLocalSessionChanges = 2,
    }
}
