/*
 * Read-only equipment error report: fault flags plus a numeric error type and an InstrumentError
 * code.
 */
namespace Agilent.AriaMx.Communication
{
    public interface IEquipmentErrorStatus
    {
        bool InstrumentInitFault { get; }
        bool ThermalCoolingFanFault { get; }
        bool TemperatureAlarmDetected { get; }
        bool TemperatureSensingCircuitFault { get; }
        int ErrorType { get; }
        InstrumentError ErrorCode { get; }
    }
}
