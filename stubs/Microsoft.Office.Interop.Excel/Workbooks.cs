// A copy of embedded interop types of Excel, moved here from part 024 (its [TypeIdentifier]s removed).
#pragma warning disable 1591
namespace Microsoft.Office.Interop.Excel {
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;
    
    #region 
    [ComImport()]
    [GuidAttribute("000208DB-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMemberAttribute("_Default")]
    public interface Workbooks : IEnumerable {
        
        #region Open [method]
        ///<param name="Filename">BSTR</param>
        ///<param name="UpdateLinks">Optional VARIANT*</param>
        ///<param name="ReadOnly">Optional VARIANT*</param>
        ///<param name="Format">Optional VARIANT*</param>
        ///<param name="Password">Optional VARIANT*</param>
        ///<param name="WriteResPassword">Optional VARIANT*</param>
        ///<param name="IgnoreReadOnlyRecommended">Optional VARIANT*</param>
        ///<param name="Origin">Optional VARIANT*</param>
        ///<param name="Delimiter">Optional VARIANT*</param>
        ///<param name="Editable">Optional VARIANT*</param>
        ///<param name="Notify">Optional VARIANT*</param>
        ///<param name="Converter">Optional VARIANT*</param>
        ///<param name="AddToMru">Optional VARIANT*</param>
        ///<param name="Local">Optional VARIANT*</param>
        ///<param name="CorruptLoad">Optional VARIANT*</param>
        ///<returns>Workbook*</returns>
        [DispIdAttribute(1923)]
        [LCIDConversionAttribute(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Open([In, MarshalAs(UnmanagedType.BStr)] string Filename
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object UpdateLinks
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object ReadOnly
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object Format
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object WriteResPassword
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object Origin
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object Delimiter
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object Editable
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object Notify
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object Converter
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object AddToMru
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object Local
	                  , [In, Optional, MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
        #endregion

        /// <summary>
        /// Creates a new workbook, empty or from the given template.
        /// </summary>
        Workbook Add([In, Optional] object Template);

    }
    #endregion
}
#pragma warning restore 1591
