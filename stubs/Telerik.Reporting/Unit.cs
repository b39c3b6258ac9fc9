// A stand-in for the report engine (Telerik.Reporting.Drawing), written for this project from its callers: a length
// with its unit, and points and sizes made of such lengths. It draws nothing.
namespace Telerik.Reporting.Drawing
{
    /// <summary>
    /// The unit a length is given in.
    /// </summary>
    public enum UnitType
    {
        /// <summary>A screen pixel, 1/96 inch.</summary>
        Pixel,
        /// <summary>A typographic point, 1/72 inch.</summary>
        Point,
        /// <summary>An inch.</summary>
        Inch,
        /// <summary>A millimetre.</summary>
        Mm,
        /// <summary>A centimetre.</summary>
        Cm
    }

    /// <summary>
    /// A length in a given unit. Arithmetic between two lengths gives a length in the unit of the left one.
    /// </summary>
    public struct Unit
    {
        private double m_value;
        private UnitType m_type;

        /// <summary>
        /// Makes a length in pixels.
        /// </summary>
        public Unit(double value)
            : this(value, UnitType.Pixel)
        {
        }

        /// <summary>
        /// Makes a length in the given unit.
        /// </summary>
        public Unit(double value, UnitType type)
        {
            m_value = value;
            m_type = type;
        }

        /// <summary>
        /// The number, in the length's own unit.
        /// </summary>
        public double Value
        {
            get { return m_value; }
        }

        /// <summary>A length in inches.</summary>
        public static Unit Inch(double value)
        {
            return new Unit(value, UnitType.Inch);
        }

        /// <summary>A length in millimetres.</summary>
        public static Unit Mm(double value)
        {
            return new Unit(value, UnitType.Mm);
        }

        /// <summary>A length in centimetres.</summary>
        public static Unit Cm(double value)
        {
            return new Unit(value, UnitType.Cm);
        }

        /// <summary>A length in points.</summary>
        public static Unit Point(double value)
        {
            return new Unit(value, UnitType.Point);
        }

        /// <summary>A length in pixels.</summary>
        public static Unit Pixel(double value)
        {
            return new Unit(value, UnitType.Pixel);
        }

        /// <summary>
        /// The sum of this length and another, in this length's unit.
        /// </summary>
        public Unit Add(Unit value)
        {
            return this + value;
        }

        /// <summary>Sum, in the unit of the left length.</summary>
        public static Unit operator +(Unit left, Unit right)
        {
            return new Unit(left.m_value + right.In(left.m_type), left.m_type);
        }

        /// <summary>Difference, in the unit of the left length.</summary>
        public static Unit operator -(Unit left, Unit right)
        {
            return new Unit(left.m_value - right.In(left.m_type), left.m_type);
        }

        /// <summary>Scaled length.</summary>
        public static Unit operator *(Unit left, double factor)
        {
            return new Unit(left.m_value * factor, left.m_type);
        }

        /// <summary>Scaled length.</summary>
        public static Unit operator *(double factor, Unit right)
        {
            return new Unit(right.m_value * factor, right.m_type);
        }

        /// <summary>Divided length.</summary>
        public static Unit operator /(Unit left, double divisor)
        {
            return new Unit(left.m_value / divisor, left.m_type);
        }

        /// <summary>True when the left length is the longer.</summary>
        public static bool operator >(Unit left, Unit right)
        {
            return left.m_value > right.In(left.m_type);
        }

        /// <summary>True when the left length is the shorter.</summary>
        public static bool operator <(Unit left, Unit right)
        {
            return left.m_value < right.In(left.m_type);
        }

        /// <summary>
        /// This length as a number of the given unit.
        /// </summary>
        private double In(UnitType type)
        {
            return m_value * Inches(m_type) / Inches(type);
        }

        /// <summary>
        /// How many inches one of the unit is.
        /// </summary>
        private static double Inches(UnitType type)
        {
            switch (type)
            {
                case UnitType.Point:
                    return 1.0 / 72.0;
                case UnitType.Inch:
                    return 1.0;
                case UnitType.Mm:
                    return 1.0 / 25.4;
                case UnitType.Cm:
                    return 1.0 / 2.54;
                default:
                    return 1.0 / 96.0;
            }
        }
    }

    /// <summary>
    /// A position given by two lengths.
    /// </summary>
    public struct PointU
    {
        private Unit m_x;
        private Unit m_y;

        /// <summary>
        /// Makes a position from its distance to the left and to the top.
        /// </summary>
        public PointU(Unit x, Unit y)
        {
            m_x = x;
            m_y = y;
        }

        /// <summary>The distance to the left.</summary>
        public Unit X
        {
            get { return m_x; }
        }

        /// <summary>The distance to the top.</summary>
        public Unit Y
        {
            get { return m_y; }
        }
    }

    /// <summary>
    /// A size given by two lengths; both can be changed.
    /// </summary>
    public struct SizeU
    {
        private Unit m_width;
        private Unit m_height;

        /// <summary>
        /// Makes a size from its width and height.
        /// </summary>
        public SizeU(Unit width, Unit height)
        {
            m_width = width;
            m_height = height;
        }

        /// <summary>The width.</summary>
        public Unit Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        /// <summary>The height.</summary>
        public Unit Height
        {
            get { return m_height; }
            set { m_height = value; }
        }
    }
}
