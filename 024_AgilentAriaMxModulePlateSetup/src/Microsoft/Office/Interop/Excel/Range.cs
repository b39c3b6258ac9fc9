#pragma warning disable 1591
namespace Microsoft.Office.Interop.Excel {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    #region 
    [ComImport()]
    [GuidAttribute("00020846-0000-0000-C000-000000000046")]
    [TypeIdentifierAttribute()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range {
        
        #region Column [property]
        
        /// <Summary>
        /// Getter method for the COM property "Column"
        ///</Summary>
        int Column
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispIdAttribute(240)]
            get;
        }
        #endregion
        
        #region Columns [property]
        
        /// <Summary>
        /// Getter method for the COM property "Columns"
        ///</Summary>
        Range Columns
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispIdAttribute(241)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        #endregion
        
        #region Count [property]
        
        /// <Summary>
        /// Getter method for the COM property "Count"
        ///</Summary>
        int Count
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispIdAttribute(118)]
            get;
        }
        #endregion

        #region _Default [indexer]
        [IndexerName("_Default")]
        object this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex]
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispIdAttribute(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispIdAttribute(0)]
            [param: In, Optional, MarshalAs(UnmanagedType.Struct)]
            set;
        }
        #endregion

        #region Find [method]
        ///<param name="What">VARIANT*</param>
        ///<param name="After">VARIANT*</param>
        ///<param name="LookIn">Optional VARIANT*</param>
        ///<param name="LookAt">Optional VARIANT*</param>
        ///<param name="SearchOrder">Optional VARIANT*</param>
        ///<param name="SearchDirection">Optional XlSearchDirection = 1</param>
        ///<param name="MatchCase">Optional VARIANT*</param>
        ///<param name="MatchByte">Optional VARIANT*</param>
        ///<param name="SearchFormat">Optional VARIANT*</param>
        ///<returns>Range*</returns>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispIdAttribute(398)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Range Find([In, MarshalAs(UnmanagedType.Struct)] object What
                   , [In, Optional, MarshalAs(UnmanagedType.Struct)] object After
                   , [In, Optional, MarshalAs(UnmanagedType.Struct)] object LookIn
                   , [In, Optional, MarshalAs(UnmanagedType.Struct)] object LookAt
                   , [In, Optional, MarshalAs(UnmanagedType.Struct)] object SearchOrder
                   , [In, Optional, DefaultParameterValue(XlSearchDirection.xlNext)] XlSearchDirection SearchDirection
                   , [In, Optional, MarshalAs(UnmanagedType.Struct)] object MatchCase
                   , [In, Optional, MarshalAs(UnmanagedType.Struct)] object MatchByte
                   , [In, Optional, MarshalAs(UnmanagedType.Struct)] object SearchFormat);
        #endregion

        #region Row [property]
        
        /// <Summary>
        /// Getter method for the COM property "Row"
        ///</Summary>
        int Row
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispIdAttribute(257)]
            get;
        }
        #endregion
        
        #region Rows [property]
        
        /// <Summary>
        /// Getter method for the COM property "Rows"
        ///</Summary>
        Range Rows
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispIdAttribute(258)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        #endregion

        #region SpecialCells [method]
        ///<param name="Type">XlCellType</param>
        ///<param name="Value">Optional VARIANT*</param>
        ///<returns>Range*</returns>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [DispIdAttribute(410)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Range SpecialCells([In] Microsoft.Office.Interop.Excel.XlCellType Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Value);
        #endregion

        #region Text [property]
        
        /// <Summary>
        /// Getter method for the COM property "Text"
        ///</Summary>
        object Text
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [DispIdAttribute(138)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }
        #endregion

    }
    #endregion
}
#pragma warning restore 1591
