/*
 * Holds one rectangular zone, given by MinX to MaxX and MinY to MaxY plus a size, name, color and
 * AlleleGroup, and reads or writes it as XML with one child element per value. WriteXml emits a
 * RectangleZoneData element that carries the name as an attribute and has a child element for
 * every property. ReadXml walks the children of the element the reader is on, matches each by
 * local name and never reads the attribute. Numbers are written and parsed with the invariant
 * culture, so a saved zone reads back the same under any locale. Only Name raises a change
 * notification.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.Practices.Prism.ViewModel;

using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
    public class RectangleZoneData : NotificationObject
    {
        /// <summary>
        /// Passed to ReadXmlError as the source label of logged read problems.
        /// </summary>
        const string RECTANGLE_ZONE_DATA_CS = "RectangleZoneData.cs";
        const string RECTANGLE_ZONE_DATA = "RectangleZoneData";
        /// <summary>
        /// Attribute name for the zone name on the outer element; ReadXml does not read this
        /// attribute back.
        /// </summary>
        const string RECTANGLE_ZONE_NAME = "RectangleZoneName";
        const string NAME = "Name";
        const string COLOR = "Color";
        const string MAXX = "MaxX";
        const string MINX = "MinX";
        const string MINY = "MinY";
        const string MAXY = "MaxY";
        const string HEIGHT = "Height";
        const string WIDTH = "Width";
        const string ALLELE_GROUP = "AlleleGroup";
        private string m_name;

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                // Equal assignments return early, so listeners get no PropertyChanged for a no-op.
                if (this.m_name == value)
                {
                    return;
                }
                this.m_name = value;
                this.RaisePropertyChanged(() => this.Name);
            }
        }

        public string Color { get; set; }
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
       
#region AlleleGroup Options


        public AlleleGroup AlleleGroup { get; set; }


#endregion

        public void ReadXml(XmlReader reader)
        {
            // ReadSubtree limits reading to the current element and its descendants, and the first
            // Read lands on that element itself, so the loop starts at its children.
            XmlReader subtree = reader.ReadSubtree();
            subtree.Read();

            String tempName = String.Empty;

            while (subtree.Read())
            {
                // MoveToContent skips whitespace and comments; only element starts are handled, so
                // end tags fall through.
                if (subtree.MoveToContent() == XmlNodeType.Element)
                {
                    tempName = subtree.LocalName;

                    // A non-empty element steps onto its content, while an empty element such as
                    // <Color/> leaves the reader on the element itself.
                    if (!subtree.IsEmptyElement)
                    {
                        subtree.Read();
                    }
                    
                    // Anything but plain text, such as an empty element, a nested element or
                    // CDATA, is logged and the property keeps its current value.
                    if (XmlNodeType.Text != subtree.NodeType)
                    {
                        ReadXmlError.LogUnexpectedNodeType(RECTANGLE_ZONE_DATA_CS, Convert.ToString(subtree.NodeType));
                        continue;
                    }
                    
                    // Matching uses the local name, so namespace prefixes do not matter and
                    // element order is free.
                    switch (tempName)
                    {
                        case RectangleZoneData.NAME:
                            Name = subtree.Value;
                            break;

                        case RectangleZoneData.COLOR:
                            Color = subtree.Value;
                            break;

                        case RectangleZoneData.MAXX:
                            // Invariant parsing reads "0.25" the same under every locale; text
                            // that is not a number throws FormatException out of ReadXml.
                            MaxX = Convert.ToDouble(subtree.Value, CultureInfo.InvariantCulture);
                            break;

                        case RectangleZoneData.MINX:
                            MinX = Convert.ToDouble(subtree.Value, CultureInfo.InvariantCulture);
                            break;

                        case RectangleZoneData.MINY:
                            MinY = Convert.ToDouble(subtree.Value, CultureInfo.InvariantCulture);
                            break;

                        case RectangleZoneData.MAXY:
                            MaxY = Convert.ToDouble(subtree.Value, CultureInfo.InvariantCulture);
                            break;

                        case RectangleZoneData.HEIGHT:
                            Height = Convert.ToDouble(subtree.Value, CultureInfo.InvariantCulture);
                            break;

                        case RectangleZoneData.WIDTH:
                            Width = Convert.ToDouble(subtree.Value, CultureInfo.InvariantCulture);
                            break;

                        case RectangleZoneData.ALLELE_GROUP:
                            if (subtree.Value != null)
                            {
                                // Enum.Parse is case-sensitive here and throws ArgumentException
                                // for a name outside AlleleGroup, e.g. "AlleleC", while a numeric
                                // string such as "1" parses to AlleleB.
                                AlleleGroup = (AlleleGroup)Enum.Parse(typeof(AlleleGroup), subtree.Value);
                            }
                            break;

                        default:
                            // subtree.Name includes any prefix, unlike the local name used for
                            // matching.
                            ReadXmlError.LogUnexpectedNode(RECTANGLE_ZONE_DATA_CS, subtree.Name);
                            break;
                    }
                }
            }
            // After Close, the outer reader sits on the zone's end tag, or on the element itself
            // if it was empty, and the caller continues from there.
            subtree.Close();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(RectangleZoneData.RECTANGLE_ZONE_DATA);
            // Name must be non-null here, because calling ToString on null throws.
            writer.WriteAttributeString(RectangleZoneData.RECTANGLE_ZONE_NAME, Name.ToString());

            // Writes the Name element with the value of Name
            writer.WriteStartElement(RectangleZoneData.NAME);
            writer.WriteValue(Name);
            writer.WriteEndElement();

            // Writes the Color element with value of Color
            writer.WriteStartElement(RectangleZoneData.COLOR);
            writer.WriteValue(Color);
            writer.WriteEndElement();

            // Writes the MaxX element with the value of MaxX
            writer.WriteStartElement(RectangleZoneData.MAXX);
            // Doubles are written as invariant strings, e.g. 0.25 becomes "0.25" even where the
            // locale uses a comma, matching the parsing in ReadXml.
            writer.WriteValue(MaxX.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Writes the MinX element with the value of MinX
            writer.WriteStartElement(RectangleZoneData.MINX);
            writer.WriteValue(MinX.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Writes the MinY element with the value of MinY
            writer.WriteStartElement(RectangleZoneData.MINY);
            writer.WriteValue(MinY.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Writes the MaxY element with the value of MaxY
            writer.WriteStartElement(RectangleZoneData.MAXY);
            writer.WriteValue(MaxY.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Writes the Height element with the value of Height
            writer.WriteStartElement(RectangleZoneData.HEIGHT);
            writer.WriteValue(Height.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Writes the Width element with the value of Width
            writer.WriteStartElement(RectangleZoneData.WIDTH);
            writer.WriteValue(Width.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            // Writes the AlleleGroup
            writer.WriteStartElement(RectangleZoneData.ALLELE_GROUP);
            // Written by name, e.g. "AlleleBoth", which Enum.Parse in ReadXml turns back into the
            // same value.
            writer.WriteValue(AlleleGroup.ToString());
            writer.WriteEndElement();

            // Closes the outer RectangleZoneData element opened at the start.
            writer.WriteEndElement();
        }
    }
}
