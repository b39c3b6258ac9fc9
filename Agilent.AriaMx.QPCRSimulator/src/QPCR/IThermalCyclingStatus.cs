/*
 * Tracks where a run is in the profile: segment, cycle, plateau, ramp flag, both temperatures and
 * remaining run time, with a reset operation.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public interface IThermalCyclingStatus
   {
      int SegmentNumber { get; set; }

      int CycleNumber { get; set; }

      double RightTemperature { get; set; }

      double LeftTemperature { get; set; }

      long RemainingRunTime { get; set; }

      int PlateauNum { get; set; }

      bool Ramp { get; set; }

      void ResetThermalCyclingStatus();
   }
}
