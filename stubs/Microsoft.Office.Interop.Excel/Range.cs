// A copy of embedded interop types of Excel, moved here from part 024 (its [TypeIdentifier]s removed).
#pragma warning disable 1591
namespace Microsoft.Office.Interop.Excel {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    #region 
    [ComImport()]
    [GuidAttribute("00020846-0000-0000-C000-000000000046")]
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

        #region Members the callers use (bound by name)

        /// <summary>
        /// The whole columns that hold the range.
        /// </summary>
        Range EntireColumn { get; }

        /// <summary>
        /// The number format of the cells, e.g. "@" for text or "0.000".
        /// </summary>
        object NumberFormat { get; set; }

        /// <summary>
        /// The values of the cells, as Excel holds them.
        /// </summary>
        object Value2 { get; set; }

        /// <summary>
        /// Fits the widths of the columns to their contents.
        /// </summary>
        object AutoFit();

        /// <summary>
        /// The range of the given size that starts at the first cell of this one: the get accessor
        /// of Excel's indexed property Resize, which C# cannot declare.
        /// </summary>
        Range get_Resize([In, Optional] object RowSize, [In, Optional] object ColumnSize);

        /// <summary>
        /// Sets the values of the cells: the set accessor of Excel's indexed property Value, which
        /// C# cannot declare.
        /// </summary>
        void set_Value([In, Optional] object RangeValueDataType, object value);
        #endregion

    }
    #endregion
}
#pragma warning restore 1591
