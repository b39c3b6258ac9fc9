// A copy of embedded interop types of Excel, moved here from part 024 (its [TypeIdentifier]s removed).
#pragma warning disable 1591
namespace Microsoft.Office.Interop.Excel {
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    #region 
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [GuidAttribute("000208D7-0000-0000-C000-000000000046")]
    public interface Sheets : IEnumerable {

        #region Count [property]
        
        /// <Summary>
        /// Getter method for the COM property "Count"
        ///</Summary>
        int Count
        {
            [DispIdAttribute(118)]
            get;
        }
        #endregion

        #region _Default [indexer]
        [IndexerName("_Default")]
        object this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispIdAttribute(0)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        #endregion

        /// <summary>
        /// Copies the sheets before or after the given sheet.
        /// </summary>
        void Copy([In, Optional] object Before, [In, Optional] object After);

        /// <summary>
        /// Adds worksheets before or after the given sheet and returns the new sheet.
        /// </summary>
        object Add([In, Optional] object Before, [In, Optional] object After, [In, Optional] object Count, [In, Optional] object Type);

    }
    #endregion
}
#pragma warning restore 1591
