/*
 * Declares a reports module type whose constructor does no work.
 */
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Module.Reports.CustomControls;

namespace Agilent.AriaMx.Module.Reports
{
    public class ReportsModule 
    {

        #region Constructor
        public ReportsModule()
        {
         }
        #endregion
    }
}
