/*
 * Holds one chart marker line (its name, value, color string, orientation, size, lock and origin
 * flags, and the plot it belongs to) and persists it as a MarkerSetting XML element. Setters skip
 * unchanged values and raise PropertyChanged by name, except MarkerName and PlotType, which raise
 * nothing. WriteXml writes the name both as an attribute and as a child element and formats
 * doubles with the invariant culture. ReadXml takes the attribute first, then walks the child
 * elements by name, parsing numbers and flags straight into the backing fields.
 */
using System.Windows;
using System.Xml;
using Agilent.AriaMx.Util;
using System.ComponentModel;
using System;
using System.Globalization;

namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{
    public class MarkerData : INotifyPropertyChanged
    {
        /// <summary>
        /// Source name passed to ReadXmlError so that logged read problems point at this class.
        /// </summary>
        private const string MARKER_DATA_CS = "MarkerData.cs";

        /// <summary>
        /// Names shared by ReadXml and WriteXml; MARKER_NAME serves both as an attribute name and
        /// as a child element name.
        /// </summary>
        private const string MARKER_SETTING = "MarkerSetting";
        private const string MARKER_NAME = "MarkerName";
        private const string MARKER_VALUE = "MarkerValue";
        /// <summary>
        /// Besides naming the element, this string is the PropertyChanged name raised by the
        /// MarkerBrush setter, so it must stay equal to the property name.
        /// </summary>
        private const string MARKER_BRUSH = "MarkerBrush";
        private const string IS_HORIZONTAL = "IsHorizontal";
        private const string LINE_HEIGHT = "LineHeight";
        private const string LINE_WIDTH = "LineWidth";
        private const string IS_LOCKED = "IsLocked";
        private const string IS_MANUALLY_ADDED = "IsManuallyAdded";
        private const string PLOT_TYPE = "PlotType";
        private const string MARKER_COLOR = "MarkerColor";

        /// <summary>
        /// Nothing is initialised: doubles start at 0, flags at false, strings at null and PlotType
        /// at the zero value of Plots.
        /// </summary>
        public MarkerData()
        {

        }

        #region Public properties

        public string MarkerName { get; set; }

        /// <summary>
        /// ReadXml parses into this and the other numeric and flag backing fields directly,
        /// bypassing the setters, so loading a marker raises no PropertyChanged for those
        /// properties.
        /// </summary>
        private double m_markerValue;
        public double MarkerValue
        {
            get
            {
                return m_markerValue;
            }
            set
            {
                // Exact double comparison: assigning the same value raises nothing, but NaN never
                // equals itself, so assigning NaN again always raises PropertyChanged.
                if (m_markerValue == value)
                {
                    return;
                }
                m_markerValue = value;
                OnPropertyChanged("MarkerValue");
            }
        }

        private string m_markerBrush;
        /// <summary>
        /// Stores the string color value
        /// </summary>
        public string MarkerBrush
        {
            get
            {
                return m_markerBrush;
            }
            set
            {
                if (m_markerBrush == value)
                {
                    return;
                }
                m_markerBrush = value;
                OnPropertyChanged(MARKER_BRUSH);
            }
        }

        private bool m_isHorizontal;
        public bool IsHorizontal
        {
            get
            {
                return m_isHorizontal;
            }
            set
            {
                if (m_isHorizontal == value)
                {
                    return;
                }
                m_isHorizontal = value;

                OnPropertyChanged("IsHorizontal");
            }
        }

        private double m_lineHeight;
        public double LineHeight
        {
            get
            {
                return m_lineHeight;
            }
            set
            {
                if (m_lineHeight == value)
                {
                    return;
                }

                m_lineHeight = value;
                OnPropertyChanged("LineHeight");
            }

        }

        private double m_lineWidth;
        public double LineWidth
        {
            get
            {
                return m_lineWidth;
            }
            set
            {
                if (m_lineWidth == value)
                {
                    return;
                }
                m_lineWidth = value;
                OnPropertyChanged("LineWidth");
            }

        }

        private bool m_isLocked;
        public bool IsLocked
        {
            get
            {
                return m_isLocked;
            }
            set
            {
                if (m_isLocked == value)
                {
                    return;
                }
                m_isLocked = value;
                OnPropertyChanged("IsLocked");
            }
        }

        private bool m_isManuallyAdded;
        public bool IsManuallyAdded
        {
            get
            {
                return m_isManuallyAdded;
            }
            set
            {
                if (m_isManuallyAdded == value)
                {
                    return;
                }

                m_isManuallyAdded = value;
                OnPropertyChanged("IsManuallyAdded");
            }
        }


        /// <summary>
        /// Auto-property with no notification, like MarkerName; ReadXml sets it only for the two
        /// plot names it recognises.
        /// </summary>
        public Plots PlotType { get; set; }

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached; names are passed as strings, so they must
        /// match the property names for bindings to refresh.
        /// </summary>
        private void OnPropertyChanged(String propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Persistence

        public void ReadXml(XmlReader reader)
        {
            // Anything other than a MarkerSetting element is left unread after MoveToContent, and
            // every property keeps its value.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == MARKER_SETTING)
            {
                // The attribute is read first; a MarkerName child element with text, reached later
                // in the loop, overwrites it. GetAttribute gives null when the attribute is
                // missing.
                this.MarkerName = reader.GetAttribute(MARKER_NAME);
                XmlReader r = reader.ReadSubtree();

                // This first Read puts the subtree reader on the MarkerSetting start tag, so the
                // loop starts with its children.
                r.Read();
                string name = String.Empty;
                while (r.Read())
                {
                    if (r.MoveToContent() == XmlNodeType.Element)
                    {
                        name = r.LocalName;
                        // An empty element has no content, so the reader stays on it and it is skipped.
                        if (r.IsEmptyElement)
                        {
                            continue;
                        }
                        // Moves to the element's content; anything other than a text node, such as
                        // a nested element or CDATA, is logged and that element is not applied.
                        r.Read();
                        if (r.NodeType != XmlNodeType.Text)
                        {
                            ReadXmlError.LogUnexpectedNodeType(MARKER_DATA_CS, Convert.ToString(reader.NodeType));
                            continue;
                        }
                        switch (name)
                        {
                            case MARKER_SETTING:
                                continue;
                            case MARKER_NAME:
                                this.MarkerName = r.Value;
                                // Here break and continue both end the iteration, since nothing
                                // follows the switch in the loop body.
                                break;
                            case MARKER_VALUE:
                                // NumberStyles.Any with the invariant culture matches WriteXml's
                                // invariant formatting, so "0.5" reads as 0.5 on any machine
                                // locale, and forms with thousands separators are accepted too. On
                                // failure TryParse stores 0, replacing the prior value, and the
                                // error is logged.
                                if (!Double.TryParse(r.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out m_markerValue))
                                {
                                    ReadXmlError.LogParseError(MARKER_DATA_CS, MARKER_VALUE);
                                }
                                continue;
                            case MARKER_BRUSH:
                                // Empty text falls back to the fixed default color string rather
                                // than storing an empty value; unlike the numeric cases this goes
                                // through the setter and can raise PropertyChanged.
                                if (r.Value.ToString() == string.Empty)
                                {
                                    this.MarkerBrush = "#FFFFFFFF";
                                }
                                else
                                {
                                    this.MarkerBrush = r.Value.ToString();
                                }
                                continue;
                            case IS_HORIZONTAL:
                                // Boolean.TryParse ignores letter case, so the lowercase
                                // true/false from WriteValue(bool) reads back; a failed parse
                                // stores false and is logged.
                                if (!Boolean.TryParse(r.Value, out m_isHorizontal))
                                {
                                    ReadXmlError.LogParseError(MARKER_DATA_CS, IS_HORIZONTAL);
                                }
                                continue;
                            case IS_LOCKED:
                                if (!Boolean.TryParse(r.Value, out m_isLocked))
                                {
                                    ReadXmlError.LogParseError(MARKER_DATA_CS, IS_LOCKED);
                                }
                                continue;
                            case LINE_HEIGHT:
                                if (!Double.TryParse(r.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out m_lineHeight))
                                {
                                    ReadXmlError.LogParseError(MARKER_DATA_CS, LINE_HEIGHT);
                                }
                                continue;
                            case LINE_WIDTH:
                                if (!Double.TryParse(r.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out m_lineWidth))
                                {
                                    ReadXmlError.LogParseError(MARKER_DATA_CS, LINE_WIDTH);
                                }
                                continue;
                            case IS_MANUALLY_ADDED:
                                if (!Boolean.TryParse(r.Value, out m_isManuallyAdded))
                                {
                                    ReadXmlError.LogParseError(MARKER_DATA_CS, IS_MANUALLY_ADDED);
                                }
                                continue;

                            case PLOT_TYPE:
                                // Only these two enum names are recognised; any other text leaves
                                // PlotType unchanged and logs nothing.
                                if (r.Value == Plots.Melt_DifferencePlots.ToString())
                                {
                                    this.PlotType = Plots.Melt_DifferencePlots;
                                }
                                else if (r.Value == Plots.Melt_DerivativeCurve.ToString())
                                {
                                    this.PlotType = Plots.Melt_DerivativeCurve;
                                }
                                continue;
                            default:
                                ReadXmlError.LogUnexpectedNode(MARKER_DATA_CS, r.Name);
                                continue;
                        }
                    }
                }
                // Closing the subtree reader leaves the outer reader on the MarkerSetting end tag
                // for the caller.
                r.Close();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(MARKER_SETTING);

            // The name is written twice, as an attribute and as an element; ReadXml reads both,
            // and the element wins when it has text.
            writer.WriteAttributeString(MARKER_NAME, this.MarkerName);

            writer.WriteStartElement(MARKER_NAME);
            writer.WriteValue(this.MarkerName);
            writer.WriteEndElement();

            writer.WriteStartElement(MARKER_VALUE);
            // Doubles are written with the invariant culture to match ReadXml's parsing; for
            // example 0.5 is written as "0.5", not "0,5", on a comma-decimal locale.
            writer.WriteValue(this.MarkerValue.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(MARKER_BRUSH);
            writer.WriteValue(this.MarkerBrush);
            writer.WriteEndElement();

            writer.WriteStartElement(IS_HORIZONTAL);
            // WriteValue(bool) writes lowercase true or false.
            writer.WriteValue(this.IsHorizontal);
            writer.WriteEndElement();

            writer.WriteStartElement(IS_LOCKED);
            writer.WriteValue(this.IsLocked);
            writer.WriteEndElement();

            writer.WriteStartElement(LINE_HEIGHT);
            writer.WriteValue(this.LineHeight.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(LINE_WIDTH);
            writer.WriteValue(this.LineWidth.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(IS_MANUALLY_ADDED);
            writer.WriteValue(this.IsManuallyAdded);
            writer.WriteEndElement();

            writer.WriteStartElement(PLOT_TYPE);
            // PlotType is written by enum name; ReadXml restores it only for the two names it
            // compares against.
            writer.WriteValue(this.PlotType.ToString());
            writer.WriteEndElement();

            writer.WriteEndElement(); // MARKER_SETTING
        }

        #endregion
    }
}
