/*
 * Exposes dissociation graph data as a settable dictionary with integer keys, where each value is
 * a plate of optical path lists.
 */
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.Generic.Plate;

namespace Agilent.AriaMx.Module.Analysis
{
   public interface IDissociationPlotsData
   {
      Dictionary<int, Plate<OpticalPathList<DissociationPlotsGraphData>>> PlateGraphData { get; set; }
   }
}
