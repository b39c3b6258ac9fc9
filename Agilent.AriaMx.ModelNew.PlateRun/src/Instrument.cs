/*
 * Describes the instrument used for a run: serial numbers, IP address, name and its cartridges,
 * which are serialized as a CartridgeList element of Cartridge items. With no constructor, members
 * stay null unless set, as ExperimentInfo's constructor does.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class Instrument
    {
        #region Properties
        public string SerialNo { get; set; }
        public string IPAddress { get; set; }
        public string ThermalBlockSerialNo { get; set; }
        public string Name { get; set; }
        [XmlArray("CartridgeList"), XmlArrayItem("Cartridge")]
        public Collection<CartridgeList> CartridgeList { get; set; }
        #endregion
    }
}
