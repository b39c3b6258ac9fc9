// A copy of embedded interop types of PowerPoint, moved here from part 029 (its [TypeIdentifier]s removed).
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// The Guid is that of the real PowerPoint type, which COM matches by Guid, so
    /// adding members must keep that Guid unchanged.
    /// </summary>
    [ComImport, Guid("91493466-5A91-11CF-8700-00AA0060263B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface PageSetup
    {
        
        float SlideHeight { [DispId(2004)] get; [DispId(2004)] [param: In] set; }
        
        float SlideWidth { [DispId(2005)] get; [DispId(2005)] [param: In] set; }
    }

    public enum PpParagraphAlignment
    {
        ppAlignmentMixed = -2,
        ppAlignLeft = 1,
        ppAlignCenter = 2,
        ppAlignRight = 3,
        ppAlignJustify = 4,
        ppAlignDistribute = 5,
        ppAlignThaiDistribute = 6,
        ppAlignJustifyLow = 7,
    }
    
    [ComImport, Guid("91493496-5A91-11CF-8700-00AA0060263B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ParagraphFormat
    {
        
        PpParagraphAlignment Alignment { [DispId(2003)] get; [DispId(2003)] [param: In] set; }
    }
    

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("9149347F-5A91-11CF-8700-00AA0060263B")]
    public interface LineFormat
    {
        ColorFormat ForeColor
        {
            [DispId(108)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(108)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        Microsoft.Office.Core.MsoTriState Visible
        {
            [DispId(112)]
            get;
            [DispId(112)]
            [param: In]
            set;
        }
        float Weight
        {
            [DispId(113)]
            get;
            [DispId(113)]
            [param: In]
            set;
        }
    }
    
    [ComImport, Guid("91493484-5A91-11CF-8700-00AA0060263B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TextFrame
    {
        TextRange TextRange { [DispId(2004)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    
    [ComImport, Guid("9149348F-5A91-11CF-8700-00AA0060263B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("Text")]
    public interface TextRange : Collection, IEnumerable
    {
        [DispId(2010)]
        [return: MarshalAs(UnmanagedType.Interface)]
        TextRange Paragraphs([In] int Start = -1, [In] int Length = -1);
        
        string Text { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
        
        Font Font { [DispId(2022)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        ParagraphFormat ParagraphFormat { [DispId(2023)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    
    [ComImport, Guid("914934C3-5A91-11CF-8700-00AA0060263B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Table
    {
        Columns Columns { [DispId(2003)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        Rows Rows { [DispId(2004)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Row and Column are 1-based.
        /// </summary>
        Cell Cell(int Row, int Column);
    }

    [ComImport, Guid("91493479-5A91-11CF-8700-00AA0060263B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Shape
    {
        LineFormat Line { [DispId(112)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        TextFrame TextFrame { [DispId(121)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        Table Table { [DispId(2017)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    
    /// <summary>
    /// Item is named as the default member but is not declared here, so, unlike PowerPoint's
    /// Shapes, which has an Item method, this stub offers no way to fetch an existing shape by
    /// index or name; only enumeration and the four Add methods are available.
    /// </summary>
    [ComImport, Guid("91493475-5A91-11CF-8700-00AA0060263B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Item")]
    public interface Shapes : IEnumerable
    {
        [DispId(14)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Shape AddLine([In] float BeginX, [In] float BeginY, [In] float EndX, [In] float EndY);
        
        [DispId(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Shape AddPicture([In] [MarshalAs(UnmanagedType.BStr)] string FileName, [In] Microsoft.Office.Core.MsoTriState LinkToFile, [In] Microsoft.Office.Core.MsoTriState SaveWithDocument, [In] float Left, [In] float Top, [In] float Width = -1f, [In] float Height = -1f);
        
        [DispId(19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Shape AddTextbox([In] Microsoft.Office.Core.MsoTextOrientation Orientation, [In] float Left, [In] float Top, [In] float Width, [In] float Height);
        
        [DispId(2013)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Shape AddTable([In] int NumRows, [In] int NumColumns, [In] float Left = -1f, [In] float Top = -1f, [In] float Width = -1f, [In] float Height = -1f);
    }
    
    [ComImport, Guid("914934C6-5A91-11CF-8700-00AA0060263B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Rows : Collection, IEnumerable
    {
        int Count { [DispId(11)] get; }
        
        Row this[[In] int Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("914934C7-5A91-11CF-8700-00AA0060263B")]
    public interface Row
    {
        CellRange Cells { [DispId(2003)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
    
    [ComImport, Guid("91493469-5A91-11CF-8700-00AA0060263B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Slides : Collection, IEnumerable
    {
        int Count { [DispId(11)] get; }
        
        Slide this[[In] [MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        [DispId(2004)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Slide Add([In] int Index, [In] PpSlideLayout Layout);
    }

    /// <summary>
    /// Unlike PowerPoint's Presentations, which has Item and Count, this stub declares only Add, so
    /// its DefaultMember names a member that does not exist here.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("91493462-5A91-11CF-8700-00AA0060263B"), DefaultMember("Item")]
    public interface Presentations : Collection, IEnumerable
    {
        [DispId(2003)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Presentation Add([In] MsoTriState WithWindow = Microsoft.Office.Core.MsoTriState.msoTrue);
    }
    
    public enum PpSlideLayout
    {
        ppLayoutMixed = -2,
        ppLayoutTitle = 1,
        ppLayoutText = 2,
        ppLayoutTwoColumnText = 3,
        ppLayoutTable = 4,
        ppLayoutTextAndChart = 5,
        ppLayoutChartAndText = 6,
        ppLayoutOrgchart = 7,
        ppLayoutChart = 8,
        ppLayoutTextAndClipart = 9,
        ppLayoutClipartAndText = 10,
        ppLayoutTitleOnly = 11,
        ppLayoutBlank = 12,
        ppLayoutTextAndObject = 13,
        ppLayoutObjectAndText = 14,
        ppLayoutLargeObject = 15,
        ppLayoutObject = 16,
        ppLayoutTextAndMediaClip = 17,
        ppLayoutMediaClipAndText = 18,
        ppLayoutObjectOverText = 19,
        ppLayoutTextOverObject = 20,
        ppLayoutTextAndTwoObjects = 21,
        ppLayoutTwoObjectsAndText = 22,
        ppLayoutTwoObjectsOverText = 23,
        ppLayoutFourObjects = 24,
        ppLayoutVerticalText = 25,
        ppLayoutClipArtAndVerticalText = 26,
        ppLayoutVerticalTitleAndText = 27,
        ppLayoutVerticalTitleAndTextOverChart = 28,
        ppLayoutTwoObjects = 29,
        ppLayoutObjectAndTwoObjects = 30,
        ppLayoutTwoObjectsAndObject = 31,
    }
    
    /// <summary>
    /// DefaultMember names Name, which this stub does not declare, unlike PowerPoint's
    /// _Application, where Name is a readable property.
    /// </summary>
    [ComImport, Guid("91493442-5A91-11CF-8700-00AA0060263B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Name")]
    public interface _Application
    {
        Presentations Presentations { [DispId(2001)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        DocumentWindows Windows { [DispId(2002)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        PpWindowState WindowState { [DispId(2029)] get; [DispId(2029)] [param: In] set; }
        
        MsoTriState Visible { [DispId(2030)] get; [DispId(2030)] [param: In] set; }
        
        [DispId(2033)]
        void Activate();
    }

    public enum PpWindowState
    {
        ppWindowNormal = 1,
        ppWindowMinimized = 2,
        ppWindowMaximized = 3,
    }
}
