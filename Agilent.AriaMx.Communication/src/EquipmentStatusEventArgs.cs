/*
 * Event data that passes a whole IEquipmentStatus to handlers unchanged, so they see that object
 * itself rather than a snapshot.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class EquipmentStatusEventArgs : EventArgs {
        IEquipmentStatus equipmentStatus;

        public EquipmentStatusEventArgs(IEquipmentStatus equipmentStatus) {
            this.equipmentStatus = equipmentStatus;
        }

        public IEquipmentStatus EquipmentStatus {
            get {
                return equipmentStatus;
            }
        }
    }
}
