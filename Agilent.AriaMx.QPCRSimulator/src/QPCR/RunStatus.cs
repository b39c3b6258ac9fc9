/*
 * Run lifecycle codes that tell apart aborts started from the PC and from the instrument.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public enum RunStatus
   {
      Idle = 0,
      RunStarted = 1,
      RunCompleted = 2,
      RunAbortedFromPC = 3,
      RunAbortedFromInstrument = 4
   }
}
