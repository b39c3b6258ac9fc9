// A copy of embedded interop types of Excel, moved here from part 024 (its [TypeIdentifier]s removed).
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// These values are passed straight to Excel, so they must keep the numbers Excel defines for
    /// search direction.
    /// </summary>
    public enum XlSearchDirection
    {
        xlNext = 1,
        xlPrevious = 2
    }

    [ComImport, Guid("000208DA-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Workbook
    {
        /// <summary>
        /// The runtime inserts the locale ID as the fourth unmanaged argument, after the three
        /// declared ones. Callers can pass Type.Missing for any argument they omit.
        /// </summary>
        [LCIDConversion(3), DispId(0x115)]
        void Close([In, Optional, MarshalAs(UnmanagedType.Struct)] object SaveChanges, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);

        /// <summary>
        /// The dispatch ID must match Excel's own ID for Sheets, or the late-bound call fails.
        /// </summary>
        Sheets Sheets { [DispId(0x1E5)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// The worksheets of the workbook.
        /// </summary>
        Sheets Worksheets { get; }

        /// <summary>
        /// The sheet shown in the workbook's window.
        /// </summary>
        object ActiveSheet { get; }

        /// <summary>
        /// The name of the workbook, e.g. "Book1" before it is saved.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// True when the workbook has no unsaved changes; setting it keeps Excel from asking.
        /// </summary>
        bool Saved { get; set; }

        /// <summary>
        /// Saves the workbook under the given name and format. Omitted arguments keep Excel's own
        /// defaults.
        /// </summary>
        void SaveAs([In, Optional] object Filename, [In, Optional] object FileFormat, [In, Optional] object Password, [In, Optional] object WriteResPassword, [In, Optional] object ReadOnlyRecommended, [In, Optional] object CreateBackup, [In, Optional, DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [In, Optional] object ConflictResolution, [In, Optional] object AddToMru, [In, Optional] object TextCodepage, [In, Optional] object TextVisualLayout, [In, Optional] object Local);
    }
}
