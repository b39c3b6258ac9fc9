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
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSearchDirection")]
    public enum XlSearchDirection
    {
        xlNext = 1,
        xlPrevious = 2
    }

    [ComImport, Guid("000208DA-0000-0000-C000-000000000046"), TypeIdentifier]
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
    }
}
