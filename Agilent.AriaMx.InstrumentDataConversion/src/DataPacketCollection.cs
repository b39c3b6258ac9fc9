/*
 * Collects DataPacket XML fragments into one string and writes them out verbatim. Add numbers
 * consecutive ramp packets within the same segment and element, then serializes each packet
 * through XmlSerializer. It keeps only the Ramp or Plateau element inside the wrapper root and
 * appends it to a shared StringBuilder. ReadXml and WriteXml move that text in and out as raw XML
 * without parsing packets.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Agilent.AriaMx.InstrumentDataConversion
{
    public class DataPacketCollection : IXmlSerializable
    {
        private static XmlWriterSettings s_xmlWriterSettings;
        private static XmlSerializer s_xmlSerializer;

        static DataPacketCollection()
        {
            s_xmlWriterSettings = new XmlWriterSettings();
            s_xmlWriterSettings.OmitXmlDeclaration = true;
            s_xmlSerializer = new XmlSerializer(typeof(DataPacket));
        }

        public DataPacketCollection()
        {
            DataPacketStringBuilder = new StringBuilder();
        }

        private byte m_prevSegmentNumber;
        private byte m_prevElementNumber;
        private ushort m_rampStepCount;

        private ushort RampStepCount
        {
            get { return m_rampStepCount; }
            set { m_rampStepCount = value; }
        }

        /// <summary>
        /// Changing the segment resets the ramp counter, and the element setter below does the
        /// same, so numbering restarts for each segment and element pair.
        /// </summary>
        private byte PrevSegmentNumber
        {
            get { return m_prevSegmentNumber; }
            set
            {
                if (m_prevSegmentNumber != value)
                {
                    RampStepCount = 0;

                    m_prevSegmentNumber = value;
                }
            }
        }

        private byte PrevElementNumber
        {
            get { return m_prevElementNumber; }
            set
            {
                if (m_prevElementNumber != value)
                {
                    RampStepCount = 0;

                    m_prevElementNumber = value;
                }
            }
        }

        private StringBuilder DataPacketStringBuilder { get; set; }

        public void Add(DataPacket dataPacket)
        {
            PrevSegmentNumber = dataPacket.SegmentNumber;
            PrevElementNumber = dataPacket.ElementNumber;
            
            // Ramp packets get a zero-based index within their run, and the passed packet itself
            // is changed. Three ramp packets for segment 2, element 1 receive 0, 1 and 2, and a
            // following one for element 2 receives 0 again. Plateau packets neither advance the
            // count nor get an index.
            if (dataPacket.PlateauMask == 128)
            {
                RampStepCount += 1;
                dataPacket.RampStepIndex = (ushort)(RampStepCount - 1); 
            }

            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, s_xmlWriterSettings))
                {
                    // XmlSerializer wraps the IXmlSerializable output in a root element named
                    // after the type. Stepping into that root and taking its inner XML drops the
                    // wrapper.
                    s_xmlSerializer.Serialize(xmlWriter, dataPacket);
                }

                using (var stringReader = new StringReader(stringWriter.ToString()))
                {
                    using (var xmlReader = XmlReader.Create(stringReader))
                    {
                        //Move into the root
                        xmlReader.Read();

                        DataPacketStringBuilder.Append(xmlReader.ReadInnerXml());
                    }
                }
            }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Replaces everything collected so far with the reader's inner XML, kept as unparsed
            // text.
            DataPacketStringBuilder = new StringBuilder(reader.ReadInnerXml());
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteRaw(DataPacketStringBuilder.ToString());
        }
    }
}
