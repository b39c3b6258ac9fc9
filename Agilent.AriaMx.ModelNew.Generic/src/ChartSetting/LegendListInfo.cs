/*
 * Holds the settings of one chart legend entry (colors, labels, selection state and a nested
 * SeriesInfo) and saves them to and loads them from a LegendList XML element. WriteXml writes each
 * value as a child element in a fixed order, and SeriesInfo writes its own content inside a
 * Series_Info wrapper. ReadXml matches children by local name, so their order does not matter, and
 * hands the Series_Info element to SeriesInfo.ReadXml. Only Label and DataSeriesColor raise change
 * notifications, through the Prism NotificationObject base.
 */
using System.Windows.Media;
using System.Xml;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{
    public class LegendListInfo : NotificationObject
    {
        /// <summary>
        /// Source name passed to ReadXmlError so that logged read problems point at this class.
        /// </summary>
        public const string LEGEND_LIST_INFO_CS = "LegendListInfo.cs";

        /// <summary>
        /// Element names shared by ReadXml and WriteXml; renaming one makes ReadXml log elements
        /// that carry the old name as unexpected and leave that property unset.
        /// </summary>
        public const string LEGEND_LIST = "LegendList";
        public const string DATA_SERIES_BRUSH = "DataSeriesBrush";
        public const string DATA_SERIES_COLOR = "DataSeriesColor";
        public const string LABEL = "Label";
        public const string TAG = "Tag";
        public const string IS_SELECTED = "IsSelected";
        public const string LABEL_USEREPLICATE = "Label_UseReplicate";
        public const string LABEL_NOTUSEREPLICATE = "Label_NotUseReplicate";
        public const string DEFAULT_DATA_SERIES_COLOR = "DefaultDataSeriesColor";
        public const string DEFAULT_LABEL_USE_REPLICATE = "DefaultLabel_UseReplicate";
        public const string DEFAULT_LABEL_NOT_USE_REPLICATE = "DefaultLabel_NotUseReplicate";


        public const string SERIES_INFO = "Series_Info";

        public const string ORIGINAL_DATA_SERIES_COLOR = "OriginalDataSeriesColor";

        // For now we don't persist the DataSeriesBrush property. It is only used internally.
        private string m_dataSeriesColor;
        private string m_label;

        /// <summary>
        /// ReadXml and WriteXml call into SeriesInfo without a null check, so they depend on an
        /// instance being present here or assigned later.
        /// </summary>
        public LegendListInfo()
        {
            // Create subordinate objects
            SeriesInfo = new SeriesInfo();
        }

        #region Properties

        /// <summary>
        /// Every property except DataSeriesColor and Label is an auto-property that raises no
        /// PropertyChanged, so bound views do not refresh when they change; SeriesIndex and Tag are
        /// also never read or written by ReadXml/WriteXml.
        /// </summary>
        public int SeriesIndex { get; set; }

        public SolidColorBrush DataSeriesBrush { get; set; }

        public string DataSeriesColor
        {
            get { return m_dataSeriesColor; }
            set
            {
                // Assigning the current value returns early, so listeners only hear of real
                // changes; ReadXml goes through this setter, so loading a different value raises
                // PropertyChanged.
                if (m_dataSeriesColor == value)
                {
                    return;
                }
                m_dataSeriesColor = value;
                this.RaisePropertyChanged(() => this.DataSeriesColor);
            }
        }

        public string Label
        {
            get { return m_label; }
            set
            {
                if (m_label == value)
                {
                    return;
                }

                m_label = value;
                this.RaisePropertyChanged(() => this.Label);
            }
        }

        public string Tag { get; set; }

        public SeriesInfo SeriesInfo { get; set; }
        public bool IsSelected { get; set; }

        public string Label_UseReplicate { get; set; }
        public string Label_NotUseReplicate { get; set; }

        public string DefaultDataSeriesColor { get; set; }
        public string DefaultLabel_UseReplicate { get; set; }
        public string DefaultLabel_NotUseReplicate { get; set; }

        public string OriginalDataSeriesColor { get; set; }
        #endregion

        public void ReadXml(XmlReader reader)
        {
            // Unless the reader, after MoveToContent, is on a LegendList element, nothing is read
            // and every property keeps its value.
            if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != LegendListInfo.LEGEND_LIST)
            {
                return;
            }

            // ReadSubtree confines the loop to this element; its first Read lands on the
            // LegendList start tag itself, which the LEGEND_LIST case skips.
            XmlReader xmlReader = reader.ReadSubtree();

            while (xmlReader.Read())
            {
                if (xmlReader.MoveToContent() != XmlNodeType.Element)
                {
                    continue;
                }

                switch (xmlReader.LocalName)
                {
                    case LEGEND_LIST:
                        continue;
                    case DATA_SERIES_COLOR:
                        // Read moves onto the element's text node, and Value is that text. An
                        // empty element is not read into, and its Value is empty.
                        if (!xmlReader.IsEmptyElement) xmlReader.Read();
                        DataSeriesColor = xmlReader.Value;
                        continue;
                    case LABEL:
                        if (!xmlReader.IsEmptyElement) xmlReader.Read();
                        Label = xmlReader.Value;
                        continue;
                    case LegendListInfo.IS_SELECTED:
                        // Unlike the string cases, this Read runs even for an empty element.
                        // bool.TryParse ignores letter case, so WriteValue(bool)'s lowercase
                        // true/false reads back; on failure isSel is false, so text such as "1" is
                        // logged and IsSelected becomes false.
                        xmlReader.Read();
                        bool isSel;
                        if (!bool.TryParse(xmlReader.Value, out isSel))
                        {
                            ReadXmlError.LogParseError(LegendListInfo.LEGEND_LIST_INFO_CS, LegendListInfo.IS_SELECTED);
                        }
                        IsSelected = isSel;
                        continue;
                    case LegendListInfo.LABEL_USEREPLICATE:
                        if (!xmlReader.IsEmptyElement) xmlReader.Read();
                        Label_UseReplicate = xmlReader.Value;
                        continue;
                    case LegendListInfo.LABEL_NOTUSEREPLICATE:
                        if (!xmlReader.IsEmptyElement) xmlReader.Read();
                        Label_NotUseReplicate = xmlReader.Value;
                        continue;

                    case (LegendListInfo.DEFAULT_DATA_SERIES_COLOR):
                        if (!xmlReader.IsEmptyElement) xmlReader.Read();
                        DefaultDataSeriesColor = xmlReader.Value;
                        continue;
                    case (LegendListInfo.DEFAULT_LABEL_USE_REPLICATE):
                        if (!xmlReader.IsEmptyElement) xmlReader.Read();
                        DefaultLabel_UseReplicate = xmlReader.Value;
                        continue;
                    case (LegendListInfo.DEFAULT_LABEL_NOT_USE_REPLICATE):
                        if (!xmlReader.IsEmptyElement) xmlReader.Read();
                        DefaultLabel_NotUseReplicate = xmlReader.Value;
                        continue;
                    case (LegendListInfo.ORIGINAL_DATA_SERIES_COLOR):
                        if (!xmlReader.IsEmptyElement) xmlReader.Read();
                        OriginalDataSeriesColor = xmlReader.Value;
                        continue;

                    // The reader is handed over positioned on the Series_Info element that
                    // WriteXml wraps around SeriesInfo's own output.
                    case (LegendListInfo.SERIES_INFO):
                        SeriesInfo.ReadXml(xmlReader);
                        continue;

                    // Unknown elements are logged and the loop moves on to the next node, so any
                    // elements nested inside them are visited and matched by name as well.
                    default:
                        ReadXmlError.LogUnexpectedNode(LegendListInfo.LEGEND_LIST_INFO_CS, xmlReader.Name);
                        continue;
                }
            }
            // Closing the subtree reader leaves the outer reader on the LegendList end tag, ready
            // for the caller's next read.
            xmlReader.Close();

            // When the document had no OriginalDataSeriesColor or an empty one, the
            // DataSeriesColor just loaded is copied into it, so both hold the same string
            // afterwards.
            if (string.IsNullOrEmpty(OriginalDataSeriesColor))
            {
                OriginalDataSeriesColor = DataSeriesColor;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Elements are written in a fixed order, but ReadXml matches by name, so reordering
            // them here does not affect reading as long as each name has a case there.
            writer.WriteStartElement(LEGEND_LIST);

            writer.WriteStartElement(DATA_SERIES_COLOR);
            writer.WriteValue(DataSeriesColor);
            writer.WriteEndElement();

            writer.WriteStartElement(LABEL);
            writer.WriteValue(Label);
            writer.WriteEndElement();

            writer.WriteStartElement(LegendListInfo.IS_SELECTED);
            writer.WriteValue(IsSelected);
            writer.WriteEndElement();

            writer.WriteStartElement(LegendListInfo.LABEL_USEREPLICATE);
            writer.WriteValue(Label_UseReplicate);
            writer.WriteEndElement();

            writer.WriteStartElement(LegendListInfo.LABEL_NOTUSEREPLICATE);
            writer.WriteValue(Label_NotUseReplicate);
            writer.WriteEndElement();

            writer.WriteStartElement(LegendListInfo.DEFAULT_DATA_SERIES_COLOR);
            writer.WriteValue(DefaultDataSeriesColor);
            writer.WriteEndElement();

            writer.WriteStartElement(LegendListInfo.DEFAULT_LABEL_USE_REPLICATE);
            writer.WriteValue(DefaultLabel_UseReplicate);
            writer.WriteEndElement();

            writer.WriteStartElement(LegendListInfo.DEFAULT_LABEL_NOT_USE_REPLICATE);
            writer.WriteValue(DefaultLabel_NotUseReplicate);
            writer.WriteEndElement();

            writer.WriteStartElement(LegendListInfo.ORIGINAL_DATA_SERIES_COLOR);
            writer.WriteValue(OriginalDataSeriesColor);
            writer.WriteEndElement();

            writer.WriteStartElement(SERIES_INFO);
            SeriesInfo.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement(); //LEGEND_LIST
        }
    }
}
