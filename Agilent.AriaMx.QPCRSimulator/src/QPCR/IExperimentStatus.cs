/*
 * Describes the state of a run: an ExperimentRunStatus value, fault and acquisition flags, pause
 * flags and the current thermal cycling position.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   /// <summary>
   /// Values are explicit, so their integer codes stay fixed even if members are reordered.
   /// </summary>
   public enum ExperimentRunStatus
   {
      Idle = 0,
      RunInProgress = 1,
      WarmingUp = 2,
      RunPaused = 3,
      Incubate = 4,
      Storage = 5
   };

   public interface IExperimentStatus
   {
      ExperimentRunStatus RunStatus { get; set; }

      bool ThermalProfileFault { get; set; }

      bool MotionControlFault { get; set; }

      bool LEDFault { get; set; }

      bool DataRangeFault { get; set; }

      bool FileStorageFault { get; set; }

      bool AcquiringData { get; set; }

      bool PauseRunCommanded { get; set; }

      bool PreRunWaiting { get; set; }

      bool Paused { get; set; }

      IThermalCyclingStatus ThermalCyclingStatus { get; set; }
   }
}
