/*
 * Service exposing the captured client, equipment status, thermal profile and experiment status
 * together through one registrable object.
 */
using Agilent.AriaMx.QPCRSimulator.QPCR;

namespace Agilent.AriaMx.QPCRSimulator
{
   public interface IQPCRController : IService
   {
      ICapturedMonitoredClient capturedClient { get; }

      IEquipmentStatus equipmentStatus { get; }

      IThermalProfileDefinition thermalProfile { get; }

      IExperimentStatus experimentRunStatus { get; }
   }
}
