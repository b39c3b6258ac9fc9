/*
 * One plateau step: left and right set temperatures, an integer hold time, and plateau and ramp
 * DAQ flags.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public interface IPlateauDefinition
   {
      double LeftTemperature { get; set; }

      double RightTemperature { get; set; }

      int HoldTime { get; set; }

      bool PlateauDAQ { get; set; }

      bool RampDAQ { get; set; }

      bool Assigned { get; set; }
   }
}
