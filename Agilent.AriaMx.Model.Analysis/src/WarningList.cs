/*
 * One warning entry, serialized as id and description XML attributes.
 */
using System.Xml.Serialization;

namespace Agilent.AriaMx.Model.Analysis
{
    public class WarningList
    {
        [XmlAttribute("id")]
        public string ID { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }
    }
}
