using System;
using System.Diagnostics.CodeAnalysis;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;


namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    /// <summary>
    /// A ramp interval of a thermal profile protocol segment.
    /// </summary>
    public class ThermalProfileProtocolRamp : ThermalProfileProtocolInterval, IThermalProfileProtocolRamp, IXmlSerializable
    {
        /// <summary>
        /// Element and attribute names must match those already in stored files.
        /// </summary>
        private const string ThermalProfileRampNode = "ThermalProfileRamp";
        private const string CollectionTypeNode = "CollectionType";
        private const string EndpointCountNode = "EndpointCountNode";

        public ThermalProfileProtocolRamp()
        {
        }

        public ThermalProfileProtocolRamp(CollectionType dataCollectionType)
            : base(dataCollectionType)
        {
        }
        
        #region IElementNew and IElementList Members

        /// <summary>
        /// Gets a value indicating the number of Thermal Profile steps that refer
        /// to the interval.
        /// </summary>
        public override int StepCount
        {
            get { return 1; }
        }

        #region columnar format support

        /// <summary>
        /// The ramp has no duration or temperature, so those columns are left blank, keeping rows
        /// aligned with plateau rows.
        /// </summary>
        public override object GetColumnarDataForPropertyKey(string key)
        {
            switch (key)
            {
                case ThermalProfileProtocolPlateau.DURATION_IN_SECONDS_KEY:
                case ThermalProfileProtocolPlateau.LEFT_TEMPERATURE_IN_DEGREES_KEY:
                case ThermalProfileProtocolPlateau.RIGHT_TEMPERATURE_IN_DEGREES_KEY:
                case ThermalProfileProtocolPlateau.TIME_STEP_KEY:
                case ThermalProfileProtocolPlateau.TEMPERATURE_STEP_KEY:
                    return  null;
                default:
                    return base.GetColumnarDataForPropertyKey(key);
            }
        }

        #endregion
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// This internal method is used to support the object model serialization of the experiment setup object model.
        /// Schema information is used in cases when XmlSerialization is used for the whole object model. Not used here since
        /// immediate derived classes will have common use of this method.
        /// </summary>
        public override XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// Reads the attributes and inner markup for the receiving object from 
        /// the given XmlReader stream.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            // Get node
            reader.Read();
            if (reader.MoveToContent() == XmlNodeType.Element
                && reader.LocalName == ThermalProfileRampNode)
            {
                // Parsed in the current culture, unlike the plateau; missing attributes become
                // zero.
                endpointCount = Convert.ToInt32(reader[EndpointCountNode]);
                collectionType = (CollectionType) Convert.ToInt32(reader[CollectionTypeNode]);
            }
        }

        /// <summary>
        /// Writes the ramp to the given XmlWriter stream.
        /// </summary>
        /// <param name="writer">The XmlWriter stream to which the object is serialized</param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(ThermalProfileRampNode);

            // Write EndpointCount Attribute
            writer.WriteAttributeString(EndpointCountNode, endpointCount.ToString());

            // Write CollectionType
            writer.WriteAttributeString(CollectionTypeNode, ((int) collectionType).ToString());

            writer.WriteEndElement();
        }

        #endregion
    }

}
