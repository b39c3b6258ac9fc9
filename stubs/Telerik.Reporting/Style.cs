// A stand-in for the report engine (Telerik.Reporting.Drawing), written for this project from its callers: the look
// of a report item, kept as given. It draws nothing.
using System.Drawing;

namespace Telerik.Reporting.Drawing
{
    /// <summary>
    /// Horizontal alignment of text.
    /// </summary>
    public enum HorizontalAlign
    {
        /// <summary>Left.</summary>
        Left,
        /// <summary>Centred.</summary>
        Center,
        /// <summary>Right.</summary>
        Right
    }

    /// <summary>
    /// Vertical alignment of text.
    /// </summary>
    public enum VerticalAlign
    {
        /// <summary>Top.</summary>
        Top,
        /// <summary>Middle.</summary>
        Middle
    }

    /// <summary>
    /// How a border line is drawn.
    /// </summary>
    public enum BorderType
    {
        /// <summary>No border.</summary>
        None,
        /// <summary>One solid line.</summary>
        Solid,
        /// <summary>Two lines.</summary>
        Double
    }

    /// <summary>
    /// How a picture fills its box.
    /// </summary>
    public enum ImageSizeMode
    {
        /// <summary>Scaled to fit, keeping its proportions.</summary>
        ScaleProportional,
        /// <summary>Stretched to the box.</summary>
        Stretch
    }

    /// <summary>
    /// The look of a report item.
    /// </summary>
    public class Style
    {
        /// <summary>
        /// Makes a visible style with no border.
        /// </summary>
        public Style()
        {
            Font = new Font();
            BorderStyle = new BorderSides<BorderType>();
            BorderColor = new BorderSides<Color>();
            BorderWidth = new BorderSides<Unit>();
            Padding = new MarginsU();
            Visible = true;
        }

        /// <summary>The font of the text.</summary>
        public Font Font { get; private set; }

        /// <summary>The colour of text and lines.</summary>
        public Color Color { get; set; }

        /// <summary>The background colour.</summary>
        public Color BackgroundColor { get; set; }

        /// <summary>The kind of border line.</summary>
        public BorderSides<BorderType> BorderStyle { get; private set; }

        /// <summary>The border colour.</summary>
        public BorderSides<Color> BorderColor { get; private set; }

        /// <summary>The border width.</summary>
        public BorderSides<Unit> BorderWidth { get; private set; }

        /// <summary>The space inside the item's edges.</summary>
        public MarginsU Padding { get; private set; }

        /// <summary>Horizontal alignment of the text.</summary>
        public HorizontalAlign TextAlign { get; set; }

        /// <summary>Vertical alignment of the text.</summary>
        public VerticalAlign VerticalAlign { get; set; }

        /// <summary>Whether the item is shown.</summary>
        public bool Visible { get; set; }
    }

    /// <summary>
    /// A font description.
    /// </summary>
    public class Font
    {
        /// <summary>The family name.</summary>
        public string Name { get; set; }

        /// <summary>The size.</summary>
        public Unit Size { get; set; }

        /// <summary>Bold text.</summary>
        public bool Bold { get; set; }

        /// <summary>Italic text.</summary>
        public bool Italic { get; set; }

        /// <summary>Underlined text.</summary>
        public bool Underline { get; set; }
    }

    /// <summary>
    /// A border setting; Default applies to all four sides.
    /// </summary>
    /// <typeparam name="T">Type of the setting.</typeparam>
    public class BorderSides<T>
    {
        /// <summary>The value for all sides.</summary>
        public T Default { get; set; }
    }

    /// <summary>
    /// Four lengths, one per side.
    /// </summary>
    public class MarginsU
    {
        /// <summary>The left side.</summary>
        public Unit Left { get; set; }

        /// <summary>The right side.</summary>
        public Unit Right { get; set; }

        /// <summary>The top side.</summary>
        public Unit Top { get; set; }

        /// <summary>The bottom side.</summary>
        public Unit Bottom { get; set; }
    }
}

namespace Telerik.Reporting.Drawing.Shapes
{
    /// <summary>
    /// Direction of a line shape.
    /// </summary>
    public enum LineDirection
    {
        /// <summary>From east to west (horizontal).</summary>
        EW
    }

    /// <summary>
    /// A straight line shape.
    /// </summary>
    public class LineShape
    {
        /// <summary>
        /// Makes a line in the given direction.
        /// </summary>
        public LineShape(LineDirection direction)
        {
            Direction = direction;
        }

        /// <summary>The direction of the line.</summary>
        public LineDirection Direction { get; private set; }
    }
}
