    /*
     * DyeDataList maps integer keys to OpticPathData entries, read-only here.
     */
    using System.Collections.Generic;
using Agilent.AriaMx.QPCRSimulator.Communication;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
    interface IWellData
    {
        IDictionary<int, OpticPathData> DyeDataList { get; }
    }
}
