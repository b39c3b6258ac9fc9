/*
 * Holds one chart axis's display settings (limits, auto-limit, log scale, reversal, noise cutoff
 * and markers) as bindable properties that raise change notifications, and round-trips them
 * through XML. WriteXml emits an AxisSetting element carrying the AxisName attribute and one child
 * element per setting. ReadXml reads the same shape back and matches children by name, so their
 * order does not matter. It writes parsed values straight into the backing fields, so those raise
 * no notifications; only the marker collection goes through its property setter.
 */
using System;
using System.Linq;
using Microsoft.Practices.Prism.ViewModel;
using System.Xml.Serialization;
using System.Globalization;
using System.Xml.Schema;
using System.Xml;
using Agilent.AriaMx.Util;
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{
    public class ChartAxisSetting : NotificationObject, IXmlSerializable
    {
        #region data member
        /// <summary>
        /// Source tag passed to every ReadXmlError call so logged read problems name this file.
        /// </summary>
        private const string CHART_AXIS_SETTING_CS = "ChartAxisSetting.cs";

        private const string AXIS_SETTING = "AxisSetting";
        private const string AXIS_NAME = "AxisName";

        /// <summary>
        /// These public names serve as both property-change names and XML element names, so
        /// renaming one changes the bindings and the stored file format together.
        /// </summary>
        public const string MIN = "Min";
        public const string MAX = "Max";
        public const string IS_AUTO_LIMIT = "IsAutoLimit";
        /// <summary>
        /// Used both as the change-notification name for AxisMarker and as the wrapper element name
        /// for the marker list.
        /// </summary>
        private const string AXIS_MARKER = "AxisMarker";
        public const string IS_LOGARITHMIC = "IsLogarithmic";
        public const string IS_YAXIS_NOISE_CUTOFF = "IsYAxisNoiseCutoff";
        private const string IS_REVERSED = "IsReversed";
        /// <summary>
        /// Name of each per-marker child element inside the AxisMarker wrapper.
        /// </summary>
        private const string MARKER_SETTING = "MarkerSetting";

        private double m_axisMin;
        private double m_axisMax;
        private bool m_isAutoLimit;
        private bool m_isLogarithmic;
        private bool m_isYAxisNoiseCutoff;
        private bool m_isReversed;

        /// <summary>
        /// Stays null until assigned or read; WriteXml omits the marker section entirely while it
        /// is null.
        /// </summary>
        private ObservableCollection<MarkerData> m_AxisMarker;
        #endregion data member

        #region constructor
        public ChartAxisSetting(string axisName)
        {
            AxisName = axisName;
            // Auto-limit starts on; the other flags start false and the limits start at 0 until
            // set or read from XML.
            m_isAutoLimit = true;
        }
        #endregion constructor

        #region public properties
        public string AxisName
        {
            get;
            private set;
        }

        public double Min
        {
            get
            {
                return m_axisMin;
            }

            // Unlike the flag setters, this setter raises a notification even when the value is
            // unchanged.
            set
            {
                m_axisMin = value;
                RaisePropertyChanged(MIN);
            }
        }

        public double Max
        {
            get
            {
                return m_axisMax;
            }

            set
            {
                m_axisMax = value;
                RaisePropertyChanged(MAX);
            }
        }

        public bool IsAutoLimit
        {
            get
            {
                return m_isAutoLimit;
            }
            set
            {
                m_isAutoLimit = value;
                RaisePropertyChanged(IS_AUTO_LIMIT);
            }
        }

        public bool IsReversed
        {
            get
            {
                return m_isReversed;
            }
            set
            {
                // Skips the notification when nothing changed, so bindings are not refreshed
                // needlessly.
                if (m_isReversed == value)
                    return;
                m_isReversed = value;
                RaisePropertyChanged(IS_REVERSED);
            }
        }
        /// <summary>
        /// Derived from IsReversed; no change notification is raised under this name when
        /// IsReversed changes.
        /// </summary>
        public bool IsLoHi
        {
            get
            {
                return !IsReversed;
            }
        }
        public bool IsLogarithmic
        {
            get
            {
                return m_isLogarithmic;
            }
            set
            {
                if (m_isLogarithmic == value)
                    return;
                m_isLogarithmic = value;
                RaisePropertyChanged(IS_LOGARITHMIC);
            }
        }
        /// <summary>
        /// Derived from IsLogarithmic; no change notification is raised under this name when
        /// IsLogarithmic changes.
        /// </summary>
        public bool IsLinear
        {
            get
            {
                return !IsLogarithmic;
            }
        }
        public bool IsYAxisNoiseCutoff
        {
            get
            {
                return m_isYAxisNoiseCutoff;
            }
            set
            {
                if (m_isYAxisNoiseCutoff == value)
                    return;
                m_isYAxisNoiseCutoff = value;
                RaisePropertyChanged(IS_YAXIS_NOISE_CUTOFF);
            }
        }

        public ObservableCollection<MarkerData> AxisMarker
        {
            get
            {
                return m_AxisMarker;
            }
            set
            {
                // Only replacing the whole collection raises this notification; adds and removes
                // are reported by the collection itself.
                if (m_AxisMarker == value)
                    return;
                m_AxisMarker = value;
                RaisePropertyChanged(AXIS_MARKER);
            }
        }

        #endregion public properties

        #region Implementation of IXmlSerializable
        /// <summary>
        /// This method is reserved and should not be used. When implementing the IXmlSerializable interface, you should return null (Nothing in Visual Basic) from this method, and instead, if specifying a custom schema is required, apply the XmlSchemaProviderAttribute to the class.
        /// </summary>
        /// <returns>An System.Xml.Schema.XmlSchema that describes the XML representation of the object that is produced by the System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter) method and consumed by the System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader) method.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The System.Xml.XmlReader stream from which the object is deserialized.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // MoveToContent skips whitespace and comments first. If the reader is not on an
            // AxisSetting element, nothing is read and the object keeps its current values.
            if (reader.MoveToContent() != XmlNodeType.Element ||
                reader.LocalName != AXIS_SETTING)
            {
                return;
            }

            // GetAttribute yields null when the attribute is absent, which replaces the name given
            // to the constructor.
            AxisName = reader.GetAttribute(AXIS_NAME);

            // The subtree reader stops at this element's end tag, so the loop cannot run into
            // sibling elements.
            XmlReader innerReader = reader.ReadSubtree();
            while (innerReader.Read())
            {
                // Only element nodes are handled; text, end tags and other nodes left after
                // MoveToContent fall through.
                switch (innerReader.MoveToContent())
                {
                    case XmlNodeType.Element:
                        switch (innerReader.LocalName)
                        {
                            default:
                                // Unknown elements are logged and skipped; the loop still visits
                                // their nested nodes one by one.
                                ReadXmlError.LogUnexpectedNode(CHART_AXIS_SETTING_CS, innerReader.Name);
                                break;

                            // The subtree reader's first node is the AxisSetting element itself,
                            // so it is ignored here.
                            case AXIS_SETTING:
                                break;

                            case IS_AUTO_LIMIT:
                                // Steps onto the element's content. An empty element has no text
                                // node, so the field keeps its value and nothing is logged.
                                innerReader.Read();
                                // On bad text TryParse still writes its out value, so for example
                                // "yes" sets m_isAutoLimit to false and logs a parse error.
                                if (innerReader.NodeType == XmlNodeType.Text &&
                                    !Boolean.TryParse(innerReader.Value, out m_isAutoLimit))
                                {
                                    ReadXmlError.LogParseError(CHART_AXIS_SETTING_CS, IS_AUTO_LIMIT);
                                }
                                break;

                            case IS_LOGARITHMIC:
                                innerReader.Read();
                                if (innerReader.NodeType == XmlNodeType.Text &&
                                    !Boolean.TryParse(innerReader.Value, out m_isLogarithmic))
                                {
                                    ReadXmlError.LogParseError(CHART_AXIS_SETTING_CS, IS_LOGARITHMIC);
                                }
                                break;

                            case IS_YAXIS_NOISE_CUTOFF:
                                innerReader.Read();
                                if (innerReader.NodeType == XmlNodeType.Text &&
                                    !Boolean.TryParse(innerReader.Value, out m_isYAxisNoiseCutoff))
                                {
                                    ReadXmlError.LogParseError(CHART_AXIS_SETTING_CS, IS_YAXIS_NOISE_CUTOFF);
                                }
                                break;

                            case IS_REVERSED:
                                innerReader.Read();
                                if (innerReader.NodeType == XmlNodeType.Text &&
                                    !Boolean.TryParse(innerReader.Value, out m_isReversed))
                                {
                                    ReadXmlError.LogParseError(CHART_AXIS_SETTING_CS, IS_REVERSED);
                                }
                                break;

                            case MIN:
                                innerReader.Read();
                                // Parsing uses the invariant culture so "1.5" reads the same on
                                // any machine locale. NumberStyles.Any also accepts forms like
                                // "1e3" (giving 1000). Unparsable text leaves the field at 0 and
                                // logs an error.
                                if (innerReader.NodeType == XmlNodeType.Text &&
                                    !Double.TryParse(innerReader.Value,
                                                   NumberStyles.Any,
                                                   CultureInfo.InvariantCulture,
                                                   out m_axisMin))
                                {
                                    ReadXmlError.LogParseError(CHART_AXIS_SETTING_CS, MIN);
                                }
                                break;

                            case MAX:
                                innerReader.Read();
                                if (innerReader.NodeType == XmlNodeType.Text &&
                                    !Double.TryParse(innerReader.Value,
                                                    NumberStyles.Any,
                                                    CultureInfo.InvariantCulture,
                                                    out m_axisMax))
                                {
                                    ReadXmlError.LogParseError(CHART_AXIS_SETTING_CS, MAX);
                                }
                                break;

                            case AXIS_MARKER:
                                {
                                    ObservableCollection<MarkerData> markData = new ObservableCollection<MarkerData>();
                                    // The IsEmptyElement check stops a self-closing <AxisMarker/>
                                    // from searching past its own end. ReadToDescendant moves to
                                    // the first MarkerSetting child if one exists.
                                    if (!innerReader.IsEmptyElement && innerReader.ReadToDescendant(MARKER_SETTING))
                                    {
                                        do
                                        {
                                            var markerData = new MarkerData();
                                            markerData.ReadXml(innerReader);                                            
                                            markData.Add(markerData);
                                        }
                                        while (innerReader.ReadToNextSibling(MARKER_SETTING));
                                        // The collection is assigned only when at least one marker
                                        // was found. An AxisMarker element with no MarkerSetting
                                        // children leaves the previous collection in place.
                                        AxisMarker = markData;

                                    }
                                }
                                break;

                        }
                        break;
                }
            }
            // Closing the subtree reader leaves the outer reader on this element's end tag, ready
            // for its caller to continue.
            innerReader.Close();
        }

        /// <summary>
        /// Converts an object into its XML representation.
        /// </summary>
        /// <param name="writer">The System.Xml.XmlWriter stream to which the object is serialized.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Writes its own AxisSetting wrapper and name attribute, which is exactly what ReadXml
            // checks for before reading.
            writer.WriteStartElement(AXIS_SETTING);
            writer.WriteAttributeString(AXIS_NAME, AxisName);

            writer.WriteStartElement(IS_AUTO_LIMIT);
            writer.WriteValue(IsAutoLimit);
            writer.WriteEndElement();

            writer.WriteStartElement(IS_LOGARITHMIC);
            writer.WriteValue(IsLogarithmic);
            writer.WriteEndElement();

            writer.WriteStartElement(IS_REVERSED);
            writer.WriteValue(IsReversed);
            writer.WriteEndElement();

            writer.WriteStartElement(MIN);
            // Written with the invariant culture so the decimal separator is always a dot,
            // matching the invariant parse in ReadXml.
            writer.WriteValue(Min.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement(MAX);
            writer.WriteValue(Max.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // A null collection writes no marker section. An empty collection writes an empty
            // AxisMarker element, which ReadXml treats as no markers found, so a fresh instance
            // reads it back as null.
            if (AxisMarker != null)
            {
                writer.WriteStartElement(AXIS_MARKER);
                foreach (MarkerData mData in AxisMarker)
                {
                    mData.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            // Written after the markers; ReadXml matches this element by name, so its position
            // does not affect reading.
            writer.WriteStartElement(IS_YAXIS_NOISE_CUTOFF);
            writer.WriteValue(IsYAxisNoiseCutoff);
            writer.WriteEndElement();

            // Closes the AxisSetting element opened at the start of the method.
            writer.WriteEndElement();
        }
        #endregion Implementation of IXmlSerializable
    }
}
