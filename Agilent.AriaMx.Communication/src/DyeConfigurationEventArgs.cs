/*
 * Event data handing out the dye list of a dye configuration status; Dyes returns whatever list
 * the wrapped status gives, with no copy made here.
 */
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Communication {
    public class DyeConfigurationEventArgs : EventArgs {
        private IDyeConfigurationStatus dyeconfig;

        public DyeConfigurationEventArgs(IDyeConfigurationStatus dyecfg) {
            dyeconfig = dyecfg;
        }
        public  List<int> Dyes {
            get {
                return dyeconfig.Dyes;
            }
        }
    }
}
