// A stand-in for the report engine (Telerik.Reporting), written for this project from its callers: the items of a
// report layout, kept as plain data. It lays out and draws nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Telerik.Reporting.Drawing;
using Telerik.Reporting.Drawing.Shapes;

namespace Telerik.Reporting
{
    /// <summary>
    /// Edges of its container an item keeps its distance to.
    /// </summary>
    [Flags]
    public enum AnchoringStyles
    {
        /// <summary>No edge.</summary>
        None = 0,
        /// <summary>The top edge.</summary>
        Top = 1,
        /// <summary>The bottom edge.</summary>
        Bottom = 2,
        /// <summary>The left edge.</summary>
        Left = 4,
        /// <summary>The right edge.</summary>
        Right = 8
    }

    /// <summary>
    /// Edge of its container an item is docked to.
    /// </summary>
    public enum DockingStyle
    {
        /// <summary>Not docked.</summary>
        None,
        /// <summary>Docked to the top.</summary>
        Top,
        /// <summary>Docked to the bottom.</summary>
        Bottom,
        /// <summary>Fills the space left.</summary>
        Fill
    }

    /// <summary>
    /// Anything a report is made of: the report, its sections and their items.
    /// </summary>
    public class ReportItemBase : Component
    {
        /// <summary>
        /// Makes a visible item with no children.
        /// </summary>
        public ReportItemBase()
        {
            Style = new Style();
            Items = new List<ReportItemBase>();
        }

        /// <summary>The item's name.</summary>
        public string Name { get; set; }

        /// <summary>The item's look.</summary>
        public Style Style { get; private set; }

        /// <summary>The items this one holds.</summary>
        public List<ReportItemBase> Items { get; private set; }

        /// <summary>
        /// Whether the item is shown; the same setting as Style.Visible.
        /// </summary>
        public bool Visible
        {
            get { return Style.Visible; }
            set { Style.Visible = value; }
        }
    }

    /// <summary>
    /// An item placed at a position with a size inside a section or panel.
    /// </summary>
    public class ReportItem : ReportItemBase
    {
        /// <summary>The top left corner.</summary>
        public PointU Location { get; set; }

        /// <summary>The size.</summary>
        public SizeU Size { get; set; }

        /// <summary>Edges the item keeps its distance to.</summary>
        public AnchoringStyles Anchoring { get; set; }

        /// <summary>Edge the item is docked to.</summary>
        public DockingStyle Docking { get; set; }

        /// <summary>Name of a shared style.</summary>
        public string StyleName { get; set; }

        /// <summary>The distance to the left; setting it moves the item.</summary>
        public Unit Left
        {
            get { return Location.X; }
            set { Location = new PointU(value, Location.Y); }
        }

        /// <summary>The distance to the top; setting it moves the item.</summary>
        public Unit Top
        {
            get { return Location.Y; }
            set { Location = new PointU(Location.X, value); }
        }

        /// <summary>The width.</summary>
        public Unit Width
        {
            get { return Size.Width; }
            set { Size = new SizeU(value, Size.Height); }
        }

        /// <summary>The height.</summary>
        public Unit Height
        {
            get { return Size.Height; }
            set { Size = new SizeU(Size.Width, value); }
        }

        /// <summary>The distance from the top to the item's lower edge.</summary>
        public Unit Bottom
        {
            get { return Location.Y + Size.Height; }
        }
    }

    /// <summary>
    /// A box of text; a value starting with "=" is an expression.
    /// </summary>
    public class TextBox : ReportItem
    {
        /// <summary>
        /// Makes a text box that wraps its text.
        /// </summary>
        public TextBox()
        {
            TextWrap = true;
        }

        /// <summary>The text or expression.</summary>
        public string Value { get; set; }

        /// <summary>Whether the box may shrink to its text.</summary>
        public bool CanShrink { get; set; }

        /// <summary>Whether long text wraps.</summary>
        public bool TextWrap { get; set; }
    }

    /// <summary>
    /// A box of HTML-formatted text.
    /// </summary>
    public class HtmlTextBox : ReportItem
    {
        /// <summary>The text.</summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// A box holding a picture.
    /// </summary>
    public class PictureBox : ReportItem
    {
        /// <summary>The picture.</summary>
        public object Value { get; set; }

        /// <summary>How the picture fills the box.</summary>
        public ImageSizeMode Sizing { get; set; }
    }

    /// <summary>
    /// A container of items.
    /// </summary>
    public class Panel : ReportItem
    {
    }

    /// <summary>
    /// A drawn shape such as a line.
    /// </summary>
    public class Shape : ReportItem
    {
        /// <summary>The shape.</summary>
        public LineShape ShapeType { get; set; }

        /// <summary>Whether the shape stretches to the box.</summary>
        public bool Stretch { get; set; }
    }

    /// <summary>
    /// An item showing another report.
    /// </summary>
    public class SubReport : ReportItem
    {
        /// <summary>The report shown.</summary>
        public Report ReportSource { get; set; }
    }

    /// <summary>
    /// A table bound to a data source: one body row per data row.
    /// </summary>
    public class Table : ReportItem
    {
        /// <summary>
        /// Makes an empty table.
        /// </summary>
        public Table()
        {
            Body = new TableBody();
            ColumnGroups = new List<TableGroup>();
            RowGroups = new List<TableGroup>();
        }

        /// <summary>The body cells.</summary>
        public TableBody Body { get; private set; }

        /// <summary>The column groups, each with its header item.</summary>
        public List<TableGroup> ColumnGroups { get; private set; }

        /// <summary>The row groups.</summary>
        public List<TableGroup> RowGroups { get; private set; }

        /// <summary>Whether the column headers repeat on every page.</summary>
        public bool ColumnHeadersPrintOnEveryPage { get; set; }

        /// <summary>The data the table shows.</summary>
        public object DataSource { get; set; }
    }

    /// <summary>
    /// The columns, rows and cells of a table body.
    /// </summary>
    public class TableBody
    {
        private Dictionary<Tuple<int, int>, ReportItem> m_cells = new Dictionary<Tuple<int, int>, ReportItem>();

        /// <summary>
        /// Makes an empty body.
        /// </summary>
        public TableBody()
        {
            Columns = new List<TableBodyColumn>();
            Rows = new List<TableBodyRow>();
        }

        /// <summary>The columns.</summary>
        public List<TableBodyColumn> Columns { get; private set; }

        /// <summary>The rows.</summary>
        public List<TableBodyRow> Rows { get; private set; }

        /// <summary>
        /// Puts an item in the cell at the given row and column.
        /// </summary>
        public void SetCellContent(int rowIndex, int columnIndex, ReportItem item)
        {
            m_cells[Tuple.Create(rowIndex, columnIndex)] = item;
        }
    }

    /// <summary>
    /// A column of a table body.
    /// </summary>
    public class TableBodyColumn
    {
        /// <summary>
        /// Makes a column of the given width.
        /// </summary>
        public TableBodyColumn(Unit width)
        {
            Width = width;
        }

        /// <summary>The width.</summary>
        public Unit Width { get; set; }
    }

    /// <summary>
    /// A row of a table body.
    /// </summary>
    public class TableBodyRow
    {
        /// <summary>
        /// Makes a row of the given height.
        /// </summary>
        public TableBodyRow(Unit height)
        {
            Height = height;
        }

        /// <summary>The height.</summary>
        public Unit Height { get; set; }
    }

    /// <summary>
    /// A row or column group of a table.
    /// </summary>
    public class TableGroup
    {
        /// <summary>
        /// Makes a group with no groupings.
        /// </summary>
        public TableGroup()
        {
            Groupings = new List<Data.Grouping>();
        }

        /// <summary>The group's name.</summary>
        public string Name { get; set; }

        /// <summary>The group's header item.</summary>
        public ReportItemBase ReportItem { get; set; }

        /// <summary>How the data rows are grouped.</summary>
        public List<Data.Grouping> Groupings { get; private set; }
    }

    /// <summary>
    /// A style that applies where all its filters hold.
    /// </summary>
    public class FormattingRule
    {
        /// <summary>
        /// Makes a rule with no filters.
        /// </summary>
        public FormattingRule()
        {
            Filters = new List<Data.Filter>();
            Style = new Style();
        }

        /// <summary>The conditions.</summary>
        public List<Data.Filter> Filters { get; private set; }

        /// <summary>The style applied.</summary>
        public Style Style { get; private set; }
    }

    /// <summary>
    /// A band of a report: header, detail or footer.
    /// </summary>
    public class ReportSectionBase : ReportItemBase
    {
        /// <summary>
        /// Makes a section printed on every page.
        /// </summary>
        public ReportSectionBase()
        {
            ConditionalFormatting = new List<FormattingRule>();
            KeepTogether = true;
            PrintOnFirstPage = true;
            PrintOnLastPage = true;
        }

        /// <summary>The height.</summary>
        public Unit Height { get; set; }

        /// <summary>Styles applied where their filters hold.</summary>
        public List<FormattingRule> ConditionalFormatting { get; private set; }

        /// <summary>Whether the section stays on one page.</summary>
        public bool KeepTogether { get; set; }

        /// <summary>Whether the section is printed on the first page.</summary>
        public bool PrintOnFirstPage { get; set; }

        /// <summary>Whether the section is printed on the last page.</summary>
        public bool PrintOnLastPage { get; set; }
    }

    /// <summary>The band repeated per data row.</summary>
    public class DetailSection : ReportSectionBase
    {
    }

    /// <summary>The band at the top of each page.</summary>
    public class PageHeaderSection : ReportSectionBase
    {
    }

    /// <summary>The band at the bottom of each page.</summary>
    public class PageFooterSection : ReportSectionBase
    {
    }

    /// <summary>The band at the start of the report.</summary>
    public class ReportHeaderSection : ReportSectionBase
    {
    }

    /// <summary>The band at the end of the report.</summary>
    public class ReportFooterSection : ReportSectionBase
    {
    }
}
