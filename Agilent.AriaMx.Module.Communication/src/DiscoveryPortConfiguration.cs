/*
 * Configuration object whose only content is the list of instrument discovery port preferences.
 */
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Module.Communication
{
    public class DiscoveryPortConfiguration
    {
        public ObservableCollection<InstrumentPortPreference> DiscoveryPortList { get; set; }
    }
}
