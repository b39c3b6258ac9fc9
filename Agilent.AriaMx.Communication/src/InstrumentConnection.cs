/*
 * Mutable per-instrument connection state kept inside this library: connection, availability and
 * running states, network identity, communicator type, equipment errors and status, plus two
 * UserInfo records. Every property is a plain get and set over its field, with no checks or side
 * effects, so callers must keep the values consistent themselves. Before anything is set, the
 * server address and port hold fixed defaults, MAC and name are empty, the error list is empty,
 * EquipmentStatus is null and the three InstrumentState fields hold that enum's zero value.
 */
using System.Collections.Generic;

namespace Agilent.AriaMx.Communication {
    internal class InstrumentConnection {
        
        private InstrumentState m_connected;
        private InstrumentState m_instrumentavailable;
        private InstrumentState m_isrunning;
        private CommunicatorServiceType m_communicatorServiceType = CommunicatorServiceType.CPlusPlus_COM;
        private string m_serverip = "192.168.0.16";
        private ushort m_serverport = 52603;
        private string m_servermac = "";
        private string m_serverName = "";
        private List<IEquipmentErrorStatus> m_equipmentErrorList = new List<IEquipmentErrorStatus>();
        private EquipmentStatus m_equipmentStatus;
        private bool m_isIQTExperiment;
        private bool m_isPendingDisconnect;

        /// <summary>
        /// Public fields, not properties; the constructor starts them as two separate new UserInfo
        /// instances.
        /// </summary>
        public UserInfo PrimedUserInfo;
        public UserInfo MonitoredUserInfo;

        public InstrumentConnection() {
            PrimedUserInfo = new UserInfo();
            MonitoredUserInfo = new UserInfo();
            // Sets the flag false, the same as its default, so a new connection does not start out
            // pending a disconnect.
            m_isPendingDisconnect = false;
        }

        public bool IsPendingDisconnect {
            get {
                return m_isPendingDisconnect;
            }
            set {
                m_isPendingDisconnect = value;
            }
        }

        public string ServerName {
            get {
                return m_serverName;
            }
            set {
                m_serverName = value;
            }
        }

        public InstrumentState Connected {
            get {
                return m_connected;
            }
            set {
                m_connected = value;
            }
        }

        public InstrumentState InstrumentAvailable {
            get {
                return m_instrumentavailable;
            }
            set {
                m_instrumentavailable = value;
            }
        }

        public string ServerIP {
            get {
                return m_serverip;
            }
            set {
                m_serverip = value;
            }
        }
        

        public string ServerMAC {
            get {
                return m_servermac;
            }
            set {
                m_servermac = value;
            }
        }

        public ushort ServerPort {
            get {
                return m_serverport;
            }
            set {
                m_serverport = value;
            }
        }

        public InstrumentState IsRunning {
            get {
                return m_isrunning;
            }
            set {
                m_isrunning = value;
            }
        }

        public List<IEquipmentErrorStatus> EquipmentErrorList {
            get {
                return m_equipmentErrorList;
            }
            // Replaces the whole list; the setter accepts null, after which readers of
            // EquipmentErrorList get null instead of an empty list.
            set {
                m_equipmentErrorList = value;
            }
        }

        public EquipmentStatus EquipmentStatus {
            get {
                return m_equipmentStatus;
            }
            set {
                m_equipmentStatus = value;
            }
        }

        public CommunicatorServiceType CommunicatorType {
            get {
                return m_communicatorServiceType;
            }
            set {
                m_communicatorServiceType = value;
            }
        }

        /// <summary>
        /// Whether an IQT experiment started the data collection.
        /// </summary>
        public bool IsIQTExperiment {
            get {
                return m_isIQTExperiment;
            }
            set {
                m_isIQTExperiment = value;
            }
        }        
    }
}
