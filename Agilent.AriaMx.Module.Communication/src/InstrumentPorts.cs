/*
 * Loads the instrument discovery port list from user configuration. The static GetInstrumentPorts
 * resolves the storage service, loads a DiscoveryPortConfiguration and, when none is stored,
 * builds a one-entry default list with port 60710 in use. The instance collection is separate and
 * is only emptied by CleanUp.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.ServiceLocation;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Agilent.AriaMx.Module.Communication
{
    [XmlRootAttribute("Ports")]
    public class InstrumentPorts:ICleanable
    {
        private static IUserConfigStorage m_userConfigManager;
        private static DiscoveryPortConfiguration m_discoveryPortConfiguration;

        /// <summary>
        /// This instance collection is not the list GetInstrumentPorts returns.
        /// </summary>
        public ObservableCollection<InstrumentPortPreference> m_instrumentPorts = new ObservableCollection<InstrumentPortPreference>();

        /// <summary>
        /// Clear the instrument port collection.
        /// </summary>
        public void CleanUp()
        {
            m_instrumentPorts.Clear();
            // After CleanUp the field is null, so it has to be the last call made on this
            // instance's collection.
            m_instrumentPorts = null;
        }

        /// <summary>
        /// Filling the instrument port list.
        /// </summary>
        /// <returns>The port collections.</returns>
        public static ObservableCollection<InstrumentPortPreference> GetInstrumentPorts()
        {
            // The service is resolved again and the configuration is reloaded on every call, so
            // the static fields hold only the latest result.
            m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();
            m_discoveryPortConfiguration = m_userConfigManager.LoadConfig<DiscoveryPortConfiguration>();
            // A null result means no configuration is stored. The default built here is not saved
            // back by this method.
            if (m_discoveryPortConfiguration == null)
            {
                m_discoveryPortConfiguration = new DiscoveryPortConfiguration();
                m_discoveryPortConfiguration.DiscoveryPortList = new ObservableCollection<InstrumentPortPreference>();
                m_discoveryPortConfiguration.DiscoveryPortList.Add(new InstrumentPortPreference()
                { Name = "DefaultPortNumber", DiscoveryPort = "60710", Use = true });
            }
            // Returns the configuration's own collection, so a caller's edits change the object
            // held in the static field.
            return m_discoveryPortConfiguration.DiscoveryPortList;
        }
    }
}
