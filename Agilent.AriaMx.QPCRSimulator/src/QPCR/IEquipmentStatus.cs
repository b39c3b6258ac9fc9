/*
 * Declares instrument-wide status as a server IP address plus boolean flags for availability, door
 * and positioning, capture and monitor state, initialization, temperature, fan and general faults,
 * and readiness. Every member has a setter, so any holder of this interface can change the
 * reported state.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public interface IEquipmentStatus
   {
      string ServerIPAddress { get; set; }

      bool InstrumentAvailable { get; set; }

      bool DataAvailable { get; set; }

      bool AccessDoorClosed { get; set; }

      bool HomePosition { get; set; }

      bool DetectorAccessPosition { get; set; }

      bool ExperimentInProgress { get; set; }

      bool Captured { get; set; }

      bool AssayDefined { get; set; }

      bool Ready { get; set; }

      bool TemperatureAlarmDetected { get; set; }

      bool TemperatureSensingCircuitFault { get; set; }

      bool InstrumentInitializing { get; set; }

      bool InstrumentInitFault { get; set; }

      bool ThermalCoolingFanFault { get; set; }

      bool PrimedClient { get; set; }

      bool MonitorAvailable { get; set; }

      bool MonitoredClient { get; set; }

      bool MonitoredAllow { get; set; }

      bool HardwareTestCalibrateInProgress { get; set; }

      bool InstrumentFault { get; set; }
   }
}
