/*
 * Data holders for remembering previously connected instruments. Each entry keeps an ID, IP
 * address, TCP port and serial number as strings, and the configuration class wraps a list of
 * entries.
 */
using Agilent.AriaMx.Storage;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Communication
{
    public class LastConnectedInstrument
    {
        public LastConnectedInstrument() { }

        public string InstrumentID { get; set; }

        public string IPAddress { get; set; }

        public string TCPPort { get; set; }

        public string SerialNumber { get; set; }
    }

    public class LastConnectedInstrumentConfiguration
    {
        private List<LastConnectedInstrument> m_lastConnectedInstruments;

        public LastConnectedInstrumentConfiguration()
        {
            m_lastConnectedInstruments = new List<LastConnectedInstrument>();
        }

        /// <summary>
        /// Get-only, and the list is created in the constructor, so it is never null. Callers edit
        /// the returned list directly.
        /// </summary>
        public List<LastConnectedInstrument> LastConnectedInstruments
        {
            get
            {
                return m_lastConnectedInstruments;
            }
        }
    }
}
