/*
 * Holds one copied well as its number, row and column plus an optional protocol well, and
 * round-trips it through XML as one element. The three attributes carry the position, and the
 * element's content is written and read by the protocol well itself.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Module.PlateSetup.Behaviours
{
    public class ClipboardWell : IXmlSerializable
    {
        public const string CLIPBOARD_WELL = "ClipboardWell";
        public const string WELL_NO = "WellNo";
        public const string WELL_ROW = "WellRow";
        public const string WELL_COLUMN = "WellColumn";

        public int WellNo { get; set; }

        public int WellColumn { get; set; }

        public int WellRow { get; set; }


        public IPlateProtocolWell Well { get; set; }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == CLIPBOARD_WELL)
            {
                // A missing attribute yields null, which Convert.ToInt32 turns into 0.
                this.WellNo = Convert.ToInt32(reader[WELL_NO]);
                this.WellRow = Convert.ToInt32(reader[WELL_ROW]);
                this.WellColumn = Convert.ToInt32(reader[WELL_COLUMN]);
                // A fresh well from the shared default factory parses the content while the reader
                // still sits on the ClipboardWell element.
                this.Well = PlateProtocolWell.DefaultGenerateAction.Invoke();
                this.Well.ReadXml(reader);
            }
            // This Read runs even when the element does not match, so the reader always moves
            // forward by one node.
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(CLIPBOARD_WELL);
            writer.WriteAttributeString(WELL_NO, this.WellNo.ToString());
            writer.WriteAttributeString(WELL_ROW, this.WellRow.ToString());
            writer.WriteAttributeString(WELL_COLUMN, this.WellColumn.ToString());
            
            if (this.Well != null)
            {
                this.Well.WriteXml(writer);
            }
            
            writer.WriteEndElement();
        }
    }
}
