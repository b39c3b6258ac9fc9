/*
 * Event data naming a server IP address and the list of equipment errors reported for it.
 */
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Communication {
    public class InstrumentErrorNotificationEventArgs : EventArgs {
        private string m_serverIPAddress;
        private List<IEquipmentErrorStatus> m_equipmentErrorList = new List<IEquipmentErrorStatus>();

        public InstrumentErrorNotificationEventArgs(string serverIPAddress, List<IEquipmentErrorStatus> equipmentErrorList) {
            m_serverIPAddress = serverIPAddress;
            // EquipmentErrorList returns this very list, so a null argument yields null and later
            // changes the caller makes to the list show through.
            m_equipmentErrorList = equipmentErrorList;
        }

        public string ServerIPAddress {
            get {
                return m_serverIPAddress;
            }
        }

        public List<IEquipmentErrorStatus> EquipmentErrorList {
            get {
                return m_equipmentErrorList;
            }
        }
    }
}
