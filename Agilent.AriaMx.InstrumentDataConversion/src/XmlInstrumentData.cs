/*
 * Gives the flat instrument XML a hand-written layout under a root named PlateRunInstrumentData.
 * The root holds child elements in a fixed sequence: elapsed time, run time, leftAverage1,
 * leftTemp1, DataPacketCollection, then tempZone1 to tempZone6. Each child has its own static
 * XmlSerializer whose root element name is that child's name, and all of them are built once in
 * the static constructor. ReadXml and WriteXml call these serializers in the same order, so a file
 * is readable only if its children appear in exactly that sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Agilent.AriaMx.InstrumentDataConversion
{
    /// <summary>
    /// XmlSerializer that translates XML data in instrument data files to/from .Net class structure
    /// </summary>
    [XmlRootAttribute(ElementName = "PlateRunInstrumentData")]//Required to use XmlSerializer on a class that implements IXmlSerializable
    public class XmlInstrumentData : IXmlSerializable
    {
        //Customizing serialization/deserialization requires 
        //XmlSerializer instance be created for each member instead of using the class (which seems to drop information)
        private static XmlSerializer s_experimentElapsedTimeSerializer;
        private static XmlSerializer s_experimentRunTimeSerializer;
        private static XmlSerializer s_leftAverage1Serializer;
        private static XmlSerializer s_leftTemp1Serializer;
        private static XmlSerializer s_dataPacketCollectionSerializer;
        private static XmlSerializer s_tempZone1Serializer;
        private static XmlSerializer s_tempZone2Serializer;
        private static XmlSerializer s_tempZone3Serializer;
        private static XmlSerializer s_tempZone4Serializer;
        private static XmlSerializer s_tempZone5Serializer;
        private static XmlSerializer s_tempZone6Serializer;

        /// <summary>
        /// One attribute object is shared and renamed before each serializer is built. Each
        /// XmlSerializer builds its mapping at construction, so a later rename does not affect
        /// serializers built earlier.
        /// </summary>
        private static XmlRootAttribute s_xmlRootAttribute;

        //Change the default namespace behavior so "xmlns:xsi:; xmlns:xsd" are not present in XML of resulting stream
        private static XmlSerializerNamespaces s_xmlSerializerNamespaces;
        
        static XmlInstrumentData()
        {
            s_xmlRootAttribute = new XmlRootAttribute();
            // Empty namespace and not nullable, so each child element is written unqualified and
            // without an xsi:nil marker.
            s_xmlRootAttribute.Namespace = String.Empty;
            s_xmlRootAttribute.IsNullable = false;

            s_xmlRootAttribute.ElementName = "ExperimentElapsedTime";
            s_experimentElapsedTimeSerializer = new XmlSerializer(typeof(int), s_xmlRootAttribute);

            s_xmlRootAttribute.ElementName = "ExperimentRunTime";
            // DateTime is written and read back in the XmlSerializer's standard date-time text
            // form.
            s_experimentRunTimeSerializer = new XmlSerializer(typeof(DateTime), s_xmlRootAttribute);
            
            s_xmlRootAttribute.ElementName = "leftAverage1";
            s_leftAverage1Serializer = new XmlSerializer(typeof(double[]), s_xmlRootAttribute);
            
            s_xmlRootAttribute.ElementName = "leftTemp1";
            s_leftTemp1Serializer = new XmlSerializer(typeof(List<double>), s_xmlRootAttribute);

            s_xmlRootAttribute.ElementName = "DataPacketCollection";
            s_dataPacketCollectionSerializer = new XmlSerializer(typeof(DataPacketCollection), s_xmlRootAttribute);
           
            s_xmlRootAttribute.ElementName = "tempZone1";
            s_tempZone1Serializer = new XmlSerializer(typeof(List<int>), s_xmlRootAttribute);

            s_xmlRootAttribute.ElementName = "tempZone2";
            s_tempZone2Serializer = new XmlSerializer(typeof(List<int>), s_xmlRootAttribute);

            s_xmlRootAttribute.ElementName = "tempZone3";
            s_tempZone3Serializer = new XmlSerializer(typeof(List<int>), s_xmlRootAttribute);

            s_xmlRootAttribute.ElementName = "tempZone4";
            s_tempZone4Serializer = new XmlSerializer(typeof(List<int>), s_xmlRootAttribute);

            s_xmlRootAttribute.ElementName = "tempZone5";
            s_tempZone5Serializer = new XmlSerializer(typeof(List<int>), s_xmlRootAttribute);

            s_xmlRootAttribute.ElementName = "tempZone6";
            s_tempZone6Serializer = new XmlSerializer(typeof(List<int>), s_xmlRootAttribute);

            s_xmlSerializerNamespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace is what suppresses the xsi and xsd
            // declarations on the Serialize calls that pass this object.
            s_xmlSerializerNamespaces.Add(string.Empty, String.Empty);
        }

        public XmlInstrumentData()
        {
            // Starting with an empty packet list lets ParseStructureData append packets to it
            // directly.
            DataPacketList = new DataPacketCollection();
        }

        public int ExperimentElapsedTime { get; set; }
        public DateTime ExperimentRunTime { get; set; }
        /// <summary>
        /// Holds forty zeros until ReadXml replaces the whole array with whatever length the file
        /// holds.
        /// </summary>
        public double[] LeftAverage1 = new double[40];
        public List<double> LeftTemp1 = new List<double>();
        public List<int> TempZone1 = new List<int>();
        public List<int> TempZone2 = new List<int>();
        public List<int> TempZone3 = new List<int>();
        public List<int> TempZone4 = new List<int>();
        public List<int> TempZone5 = new List<int>();
        public List<int> TempZone6 = new List<int>();
        public DataPacketCollection DataPacketList;

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returns null, so no schema is offered for this type.
            return (null);
        }

        /// <summary>
        /// Custom method used to read properties from XML files
        /// </summary>
        /// <param name="reader">XmlReader to read from</param>
        public void ReadXml(XmlReader reader)
        {
            //Assumes the root node has already been read
            reader.Read();

            // Each Deserialize call consumes one child element and expects that element's name to
            // match the root name given to its serializer. A missing or out-of-order child makes
            // the call throw InvalidOperationException.
            ExperimentElapsedTime = (int)s_experimentElapsedTimeSerializer.Deserialize(reader);
            ExperimentRunTime = (DateTime)s_experimentRunTimeSerializer.Deserialize(reader);
            LeftAverage1 = (double[])s_leftAverage1Serializer.Deserialize(reader);
            LeftTemp1 = (List<double>)s_leftTemp1Serializer.Deserialize(reader);
            // Packets are read into this collection here, but InstrumentData's read path takes its
            // packets from the raw XML nodes instead.
            DataPacketList = (DataPacketCollection)s_dataPacketCollectionSerializer.Deserialize(reader);
            TempZone1 = (List<int>)s_tempZone1Serializer.Deserialize(reader);
            TempZone2 = (List<int>)s_tempZone2Serializer.Deserialize(reader);
            TempZone3 = (List<int>)s_tempZone3Serializer.Deserialize(reader);
            TempZone4 = (List<int>)s_tempZone4Serializer.Deserialize(reader);
            TempZone5 = (List<int>)s_tempZone5Serializer.Deserialize(reader);
            TempZone6 = (List<int>)s_tempZone6Serializer.Deserialize(reader);
        }

        /// <summary>
        /// Custom method used to write XML given a XmlWriter
        /// </summary>
        /// <param name="writer">XmlWriter to write to</param>
        public void WriteXml(XmlWriter writer)
        {

            // XmlSerializer has already written the PlateRunInstrumentData start tag before
            // calling this method, so only the children are written here, in the order ReadXml
            // expects.
            s_experimentElapsedTimeSerializer.Serialize(writer, ExperimentElapsedTime);
            s_experimentRunTimeSerializer.Serialize(writer, ExperimentRunTime);
            s_leftAverage1Serializer.Serialize(writer, LeftAverage1, s_xmlSerializerNamespaces);
            s_leftTemp1Serializer.Serialize(writer, LeftTemp1, s_xmlSerializerNamespaces);
            s_dataPacketCollectionSerializer.Serialize(writer, DataPacketList);
            s_tempZone1Serializer.Serialize(writer, TempZone1, s_xmlSerializerNamespaces);
            s_tempZone2Serializer.Serialize(writer, TempZone2, s_xmlSerializerNamespaces);
            s_tempZone3Serializer.Serialize(writer, TempZone3, s_xmlSerializerNamespaces);
            s_tempZone4Serializer.Serialize(writer, TempZone4, s_xmlSerializerNamespaces);
            s_tempZone5Serializer.Serialize(writer, TempZone5, s_xmlSerializerNamespaces);
            s_tempZone6Serializer.Serialize(writer, TempZone6, s_xmlSerializerNamespaces);


        }
    }
}
