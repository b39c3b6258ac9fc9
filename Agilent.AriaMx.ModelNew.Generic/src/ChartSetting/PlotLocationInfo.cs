/*
 * Stores the layout of one plot panel: its plot tag, arrangement mode, status flags, and position
 * and size. Each property setter updates a private backing field and raises a change notice only
 * when the value actually changes. ReadXml restores the same fields from a PlotLocationSetting
 * element by parsing straight into them, and WriteXml emits that element with one child per
 * property. The two methods match children by element name, so the XML text formats must agree:
 * enum member names, lowercase bools and invariant-culture doubles.
 */
using System;
using System.Globalization;
using System.Xml;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{

    /// <summary>
    /// Position, size and display state of one plot panel. Change notices use the XML element-name
    /// constants as property names. Each constant must therefore keep matching its property's name,
    /// for example HEIGHT and "Height".
    /// </summary>
    public class PlotLocationInfo : NotificationObject
    {

        #region Member Variables

        /// <summary>
        /// Passed to every ReadXmlError call so that logged parse and node errors name this source
        /// file.
        /// </summary>
        public const string PLOT_LOCATION_INFO_CS = "PlotLocationInfo.cs";

        /// <summary>
        /// Name of the wrapper element that ReadXml requires before it reads anything and that
        /// WriteXml opens first.
        /// </summary>
        public const string PLOT_LOCATION_SETTING = "PlotLocationSetting";
        /// <summary>
        /// Used only as an attribute name in WriteXml. No property is named PlotType, so no change
        /// notice uses it.
        /// </summary>
        public const string PLOT_TYPE = "PlotType";
        public const string ARRANGE_MODE = "ArrangeMode";
        public const string TAG = "Tag";
        public const string HEIGHT = "Height";
        public const string WIDTH = "Width";
        public const string TOP = "Top";
        public const string LEFT = "Left";
        public const string IS_SELECTED = "IsSelected";
        public const string IS_CHANGED = "IsChanged";
        public const string IS_MAXIMIZED = "IsMaximized";
        public const string IS_VISIBLE = "IsVisible";
        public const string HAS_DATA = "HasData";

        /// <summary>
        /// These fields are shared by the setters and ReadXml. On a new instance the enums hold
        /// their zero value, the doubles 0 and the bools false, so IsVisible and HasData stay false
        /// until they are set or loaded.
        /// </summary>
        private PlotArrangementMode m_arrangeMode;
        private Plots m_tag;
        private double m_height;
        private double m_width;
        private double m_top;
        private double m_left;
        private bool m_isSelected;
        private bool m_isChanged;
        private bool m_IsVisible;
        private bool m_isMaximized;
        private bool m_hasData;
        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PlotLocationInfo()
        { }

        #endregion

        #region Properties

        /// <summary>
        /// This tag will be the tag data model name
        /// </summary>
        public Plots Tag
        {
            get
            {
                return m_tag;
            }
            set
            {
                // Enum values compare by their underlying number, so setting the current member
                // again returns without a notice.
                if (m_tag == value)
                {
                    return;
                }

                m_tag = value;
                this.RaisePropertyChanged(PlotLocationInfo.TAG);
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                if (m_isSelected == value)
                {
                    return;
                }

                m_isSelected = value;
                this.RaisePropertyChanged(PlotLocationInfo.IS_SELECTED);
            }
        }

        /// <summary>
        /// Added to indicate whether this plot panel is to be maximized.
        /// </summary>
        public bool IsMaximized
        {
            // The same guard-then-notify pattern as the other properties, written in compact form.
            get { return m_isMaximized; }
            set
            {
                if (m_isMaximized == value) return;
                m_isMaximized = value;
                this.RaisePropertyChanged(PlotLocationInfo.IS_MAXIMIZED);
            }
        }

        public bool IsChanged
        {
            get
            {
                return m_isChanged;
            }
            set
            {
                if (m_isChanged == value)
                {
                    return;
                }

                m_isChanged = value;
                this.RaisePropertyChanged(PlotLocationInfo.IS_CHANGED);
            }
        }

        public bool IsVisible
        {
            get
            {
                return m_IsVisible;
            }
            set
            {
                if (m_IsVisible == value)
                {
                    return;
                }

                m_IsVisible = value;
                this.RaisePropertyChanged(PlotLocationInfo.IS_VISIBLE);
            }
        }

        public bool HasData
        {
            get
            {
                return m_hasData;
            }
            set
            {
                if (m_hasData == value)
                {
                    return;
                }

                m_hasData = value;
                this.RaisePropertyChanged(PlotLocationInfo.HAS_DATA);
            }
        }

        public PlotArrangementMode ArrangeMode
        {
            get
            {
                return m_arrangeMode;
            }
            set
            {
                if (m_arrangeMode == value)
                {
                    return;
                }

                m_arrangeMode = value;
                this.RaisePropertyChanged(PlotLocationInfo.ARRANGE_MODE);
            }
        }

        /// <summary>
        /// Height and Width take any double, including negatives, because no setter checks a range.
        /// </summary>
        public double Height
        {

            get
            {
                return m_height;
            }
            set
            {
                // The comparison is exact, so 120.0 followed by 120.0000001 counts as a change and
                // notifies.
                if (m_height == value)
                {
                    return;
                }

                m_height = value;
                this.RaisePropertyChanged(PlotLocationInfo.HEIGHT);
            }
        }

        public double Width
        {
            get
            {
                return m_width;
            }
            set
            {
                if (m_width == value)
                {
                    return;
                }

                m_width = value;
                this.RaisePropertyChanged(PlotLocationInfo.WIDTH);
            }
        }

        /// <summary>
        /// Top and Left are stored as given, with no clamping, so a panel can be placed at negative
        /// coordinates.
        /// </summary>
        public double Top
        {
            get
            {
                return m_top;
            }
            set
            {
                if (m_top == value)
                {
                    return;
                }

                m_top = value;
                this.RaisePropertyChanged(PlotLocationInfo.TOP);
            }
        }

        public double Left
        {
            get
            {
                return m_left;
            }
            set
            {
                if (m_left == value)
                {
                    return;
                }

                m_left = value;
                this.RaisePropertyChanged(PlotLocationInfo.LEFT);
            }
        }

        #endregion

        #region Persistence

        /// <summary>
        /// Reads one PlotLocationSetting element and returns unchanged if the reader is not on one.
        /// Values go straight into backing fields, so loading raises no change notices. A failed
        /// parse leaves the default (false, 0 or the enum's zero value) and logs. Absent elements
        /// keep their current values.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // MoveToContent can advance the caller's reader past whitespace and comments even when
            // the method then returns without reading.
            if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != PlotLocationInfo.PLOT_LOCATION_SETTING)
            {
                return;
            }

            // The subtree reader moves the outer reader underneath it, so the caller should not
            // use the outer reader until the subtree is closed after the loop.
            XmlReader xmlReader = reader.ReadSubtree();

            // Read visits every node, including text, whitespace and end tags. MoveToContent below
            // skips to the next content node, and any node that is not an element start is passed
            // over.
            while (xmlReader.Read())
            {
                if (xmlReader.MoveToContent() != XmlNodeType.Element)
                {
                    continue;
                }

                switch (xmlReader.LocalName)
                {
                    // The subtree's first Read lands on PlotLocationSetting itself, so it is
                    // skipped here.
                    case PlotLocationInfo.PLOT_LOCATION_SETTING:
                        continue;
                    case PlotLocationInfo.ARRANGE_MODE:
                        // From a start element, Read moves onto its text node, and Value then
                        // holds that text, for example "Tile" inside
                        // <ArrangeMode>Tile</ArrangeMode>. The same step is used for every case
                        // below.
                        xmlReader.Read();
                        // Enum.TryParse is case-sensitive here. It also accepts numeric text such
                        // as "2", even when no member has that value.
                        if (!Enum.TryParse<PlotArrangementMode>(xmlReader.Value, out m_arrangeMode))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.ARRANGE_MODE);
                        }
                        continue;
                    case PlotLocationInfo.TAG:
                        xmlReader.Read();
                        // WriteXml stores the enum member name, so text such as
                        // "Melt_DerivativeCurve" reads back as Plots.Melt_DerivativeCurve.
                        if (!Enum.TryParse<Plots>(xmlReader.Value, out m_tag))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.TAG);
                        }
                        continue;
                    case PlotLocationInfo.IS_CHANGED:
                        xmlReader.Read();
                        // WriteValue(bool) writes lowercase "true" or "false", and bool.TryParse
                        // ignores case and surrounding whitespace, so these flags read back as
                        // they were written.
                        if (!Boolean.TryParse(xmlReader.Value, out m_isChanged))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.IS_CHANGED);
                        }
                        continue;
                    case PlotLocationInfo.IS_MAXIMIZED:
                        xmlReader.Read();
                        if (!Boolean.TryParse(xmlReader.Value, out m_isMaximized))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.IS_MAXIMIZED);
                        }
                        continue;
                    case PlotLocationInfo.IS_SELECTED:
                        xmlReader.Read();

                        if (!Boolean.TryParse(xmlReader.Value, out m_isSelected))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.IS_SELECTED);
                        }
                        continue;
                    case PlotLocationInfo.IS_VISIBLE:
                        xmlReader.Read();
                        if (!Boolean.TryParse(xmlReader.Value, out m_IsVisible))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.IS_VISIBLE);
                        }
                        continue;
                    case PlotLocationInfo.HAS_DATA:
                        xmlReader.Read();
                        if (!Boolean.TryParse(xmlReader.Value, out m_hasData))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.HAS_DATA);
                        }
                        continue;
                    case HEIGHT:
                        xmlReader.Read();
                        // The invariant culture matches WriteXml. For example, "120.5" parses as
                        // 120.5 regardless of the user's locale.
                        if (!double.TryParse(xmlReader.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out m_height))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.HEIGHT);
                        }
                        continue;
                    case WIDTH:
                        xmlReader.Read();
                        // NumberStyles.Any also accepts parentheses and thousands separators. For
                        // example, "(5)" reads as -5 and "1,200" as 1200.
                        if (!double.TryParse(xmlReader.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out m_width))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.WIDTH);
                        }
                        continue;
                    case TOP:
                        xmlReader.Read();
                        if (!double.TryParse(xmlReader.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out m_top))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.TOP);
                        }
                        continue;
                    case LEFT:
                        xmlReader.Read();
                        if (!double.TryParse(xmlReader.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out m_left))
                        {
                            ReadXmlError.LogParseError(PlotLocationInfo.PLOT_LOCATION_INFO_CS, PlotLocationInfo.LEFT);
                        }
                        continue;
                    default:
                        // An unknown element is logged, and any child elements it has are visited
                        // and logged in turn.
                        ReadXmlError.LogUnexpectedNode(PlotLocationInfo.PLOT_LOCATION_INFO_CS, xmlReader.Name);
                        continue;
                }
            }
            // Closing the subtree leaves the outer reader at the end of this PlotLocationSetting.
            xmlReader.Close();
        }

        /// <summary>
        /// Write values to the passed in XmlWriter.Do NOT start or end document because this will 
        /// be called repeatedly when we are writing out an entire layout.
        /// </summary>
        /// <param name="writer">Passed in XMLWriter</param>
        public void WriteXml(XmlWriter writer)
        {
            // Every child element below must be closed before the final WriteEndElement, which
            // closes this wrapper.
            writer.WriteStartElement(PLOT_LOCATION_SETTING);
            // ReadXml does not read this attribute. Tag is restored only from the Tag child
            // element.
            writer.WriteAttributeString(PLOT_TYPE, Tag.ToString());
            
            // The Tag child, not the PlotType attribute, is what ReadXml uses to restore Tag.
            writer.WriteStartElement(TAG);
            writer.WriteValue(Tag.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(ARRANGE_MODE);
            // A value with no named member is written as its number, such as "7", and
            // Enum.TryParse in ReadXml accepts that numeric text.
            writer.WriteValue(ArrangeMode.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement(HAS_DATA);
            // Booleans go through WriteValue(bool), which writes XML schema form, lowercase "true"
            // or "false".
            writer.WriteValue(HasData);
            writer.WriteEndElement();

            writer.WriteStartElement(IS_SELECTED);
            writer.WriteValue(IsSelected);
            writer.WriteEndElement();

            writer.WriteStartElement(IS_CHANGED);
            writer.WriteValue(IsChanged);
            writer.WriteEndElement();

            writer.WriteStartElement(IS_MAXIMIZED);
            writer.WriteValue(IsMaximized);
            writer.WriteEndElement();

            writer.WriteStartElement(IS_VISIBLE);
            writer.WriteValue(IsVisible);
            writer.WriteEndElement();

            // Top, Left, Height and Width are written in a different order from the ReadXml switch
            // cases. This works because ReadXml dispatches on element names, not positions.
            writer.WriteStartElement(TOP);
            // Doubles are written with the invariant culture so that ReadXml's invariant parse
            // reads them back.
            writer.WriteValue(Top.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(LEFT);
            writer.WriteValue(Left.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(HEIGHT);
            writer.WriteValue(Height.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(WIDTH);
            writer.WriteValue(Width.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Closes PlotLocationSetting. No document start or end is written here, so the caller
            // owns the rest of the XML around it.
            writer.WriteEndElement();
        }

        #endregion
    }
}
