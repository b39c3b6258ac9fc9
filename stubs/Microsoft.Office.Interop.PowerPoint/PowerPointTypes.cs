// A stand-in for the PowerPoint interop assembly, written for this project: the types that the copy
// beside this file names but lacks, with the members that the slide code of part 029 calls (named, no DispId).
// Their interface Id is that of IDispatch, which every PowerPoint object answers.
using System.Runtime.InteropServices;

[assembly: ImportedFromTypeLib("PowerPoint")]
[assembly: Guid("91493440-5A91-11CF-8700-00AA0060263B")]

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// The base of the PowerPoint collections.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Collection
    {
    }

    /// <summary>
    /// A colour of a line or a fill.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ColorFormat
    {
    }

    /// <summary>
    /// The font of a text range.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Font
    {
    }

    /// <summary>
    /// The columns of a table.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Columns
    {
    }

    /// <summary>
    /// The cells of a table row.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CellRange
    {
    }

    /// <summary>
    /// A slide of a presentation.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Slide
    {
        /// <summary>
        /// The shapes on the slide.
        /// </summary>
        Shapes Shapes { get; }
    }

    /// <summary>
    /// A presentation.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Presentation
    {
        /// <summary>
        /// The slides of the presentation.
        /// </summary>
        Slides Slides { get; }

        /// <summary>
        /// The slide size.
        /// </summary>
        PageSetup PageSetup { get; }
    }

    /// <summary>
    /// A cell of a table.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Cell
    {
        /// <summary>
        /// The shape that holds the text of the cell.
        /// </summary>
        Shape Shape { get; }
    }

    /// <summary>
    /// The document windows of the program.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DocumentWindows
    {
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The Office tri-state; the numbers are Office's.
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }

    /// <summary>
    /// The orientation of the text in a text box.
    /// </summary>
    public enum MsoTextOrientation
    {
        msoTextOrientationHorizontal = 1,
    }
}
