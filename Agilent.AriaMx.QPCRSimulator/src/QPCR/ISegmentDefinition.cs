/*
 * One segment of a profile: cycle count and plateau definitions, bounded by MAX_PLATEAUS.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public interface ISegmentDefinition
   {
      int MAX_PLATEAUS { get; }

      bool Assigned { get; set; }

      int NumOfCycles { get; set; }

      int TotalAssignedPlateaus { get; set; }

      IPlateauDefinition[] PlateauDefinitions { get; set; }
   }
}
