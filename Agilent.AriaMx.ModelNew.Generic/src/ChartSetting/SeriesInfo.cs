/*
 * Holds the identity of one plotted data series: well name, target, replicate number, well index
 * and plate index, with change notification, equality, and XML reading and writing. Each notifying
 * setter compares the new value with the old one first and raises PropertyChanged only on a real
 * change. ReadXml expects the reader on a Series_Info element and fills the fields from its child
 * elements. WriteXml writes those same children but no enclosing element, so the caller must write
 * the Series_Info wrapper for ReadXml to accept the output. DyeIndex takes no part in
 * notification, equality or XML.
 */
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Xml;

namespace Agilent.AriaMx.ModelNew.Generic.ChartSetting
{
    /// <summary>
    /// Wraps up some information about the data series, e.g. the given Well + Target, being shown in the Plot.
    /// </summary>
    public class SeriesInfo : NotificationObject, IEquatable<SeriesInfo>
    {
        /// <summary>
        /// Source name passed as the first argument to every ReadXmlError call in ReadXml.
        /// </summary>
        public const string SERIES_INFO_CS = "SeriesInfo.cs";

        // starting element name string
        public const string SERIES_INFO = "Series_Info";

        // member variables
        public const string WELL = "Well";
        public const string TARGET = "Target";
        /// <summary>
        /// Replicate is written and read under the element name Label, not Replicate.
        /// </summary>
        public const string REPLICATE = "Label";
        public const string WELL_INDEX = "WellIndex";
        public const string PLATE_INDEX = "PlateIndex";

        private int m_replicate;
        private int m_wellIndex;
        private string m_well;
        private string m_target;
        private int m_plateIndex;

        public string Well
        {
            get { return m_well;}
            set
            {
                if(m_well == value) return;
                m_well = value;
                RaisePropertyChanged(() => Well);
            }
        }

        public string Target
        {
            get { return m_target; }
            set
            {
                if (m_target == value) return;
                m_target = value;
                RaisePropertyChanged(() => Target);
            }
        }

        public  int Replicate
        {
            get { return m_replicate; }
            set
            {
                if (m_replicate == value) return;
                m_replicate = value;
                RaisePropertyChanged(() => Replicate);
            }
        }

        public int WellIndex
        {
            get { return m_wellIndex; }
            set
            {
                if (m_wellIndex == value) return;
                m_wellIndex = value;
                RaisePropertyChanged(() => WellIndex);
            }
        }

        /// <summary>
        /// Plain auto-property: it raises no change notification and is left out of Equals, ReadXml
        /// and WriteXml.
        /// </summary>
        public int DyeIndex { get; set; }

        public int PlateIndex
        {
            get { return m_plateIndex; }
            set
            {
                if (m_plateIndex == value) return;
                m_plateIndex = value;
                RaisePropertyChanged(() => PlateIndex);
            }
        }

        /// <summary>
        /// Compares Well, Target, Replicate, WellIndex and PlateIndex; two series that differ only
        /// in DyeIndex are equal. other must be non-null because its members are read directly.
        /// </summary>
        public bool Equals(SeriesInfo other)
        {
            if (this.Well == other.Well && this.Target == other.Target && 
                this.Replicate == other.Replicate && this.WellIndex == other.WellIndex && 
                this.PlateIndex == other.PlateIndex)
                return true;

            return false;
        }

        public void ReadXml(XmlReader reader)
        {
            // MoveToContent skips whitespace and comments before the check. Any node other than a
            // Series_Info element is logged, and no fields are changed.
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == SERIES_INFO)
            {
                // ReadSubtree limits reading to this element and its descendants. The first Read
                // lands on the Series_Info start element itself, which the first switch case
                // passes over.
                XmlReader dictionaryReader = reader.ReadSubtree();
                while (dictionaryReader.Read())
                {
                    if (dictionaryReader.MoveToContent() == XmlNodeType.Element)
                    {
                        switch (dictionaryReader.LocalName)
                        {
                            case SERIES_INFO:
                                break;
                            case WELL:
                                // For an empty element such as <Well/>, the reader stays on the
                                // element node, whose Value is empty, so Well becomes an empty
                                // string. For <Well>A1</Well>, Read moves to the text node and
                                // Well becomes "A1".
                                if (!dictionaryReader.IsEmptyElement)
                                    dictionaryReader.Read();
                                this.Well = dictionaryReader.Value;
                                break;
                            case TARGET:
                                dictionaryReader.Read();
                                this.Target = dictionaryReader.Value;
                                break;
                            case REPLICATE:
                                dictionaryReader.Read();
                                // TryParse writes the backing field directly, bypassing the
                                // setter, so values read from XML raise no PropertyChanged. If
                                // parsing fails, the field is set to 0 and the error is logged.
                                if (!Int32.TryParse(dictionaryReader.Value, out m_replicate))
                                {
                                    ReadXmlError.LogParseError(SERIES_INFO_CS, REPLICATE);
                                }
                                break;
                            case WELL_INDEX:
                                dictionaryReader.Read();
                                if (!Int32.TryParse(dictionaryReader.Value, out m_wellIndex))
                                {
                                    ReadXmlError.LogParseError(SERIES_INFO_CS, WELL_INDEX);
                                }
                                break;
                            case PLATE_INDEX:
                                dictionaryReader.Read();
                                if (!Int32.TryParse(dictionaryReader.Value, out m_plateIndex))
                                {
                                    ReadXmlError.LogParseError(SERIES_INFO_CS, PLATE_INDEX);
                                }
                                break;
                            // Any other element name in the subtree is logged as unexpected and
                            // otherwise ignored.
                            default:
                                ReadXmlError.LogUnexpectedNode(SERIES_INFO_CS, dictionaryReader.Name);
                                break;
                        }
                    }
                }
                // Closing the subtree reader leaves the outer reader positioned on the Series_Info
                // end element.
                dictionaryReader.Close();
            }
            else
                ReadXmlError.LogWrongXmlReaderPosition(SERIES_INFO_CS, reader.NodeType.ToString(), reader.LocalName);
        }

        public void WriteXml(XmlWriter writer)
        {
            // The children are written in the same order ReadXml lists them, although ReadXml
            // matches them by name, not by position.
            writer.WriteStartElement(WELL);
            writer.WriteValue(this.Well);
            writer.WriteEndElement();

            writer.WriteStartElement(TARGET);
            writer.WriteValue(this.Target);
            writer.WriteEndElement();

            writer.WriteStartElement(REPLICATE);
            writer.WriteValue(this.Replicate);
            writer.WriteEndElement();

            writer.WriteStartElement(WELL_INDEX);
            writer.WriteValue(this.WellIndex);
            writer.WriteEndElement();

            writer.WriteStartElement(PLATE_INDEX);
            writer.WriteValue(this.PlateIndex);
            writer.WriteEndElement();
        }
    }
}
