/*
 * Holds one cartridge's number and serial number as XML attributes; both start empty so the
 * serializer writes them rather than dropping null attributes.
 */
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class CartridgeList
    {
        [XmlAttribute(AttributeName = "Number")]
        public string CartridgeNo { get; set; }

        [XmlAttribute(AttributeName = "SerialNo")]
        public string SerialNo { get; set; }

        public CartridgeList()
        {
            CartridgeNo = string.Empty;
            SerialNo = string.Empty;
        }
    }
}
