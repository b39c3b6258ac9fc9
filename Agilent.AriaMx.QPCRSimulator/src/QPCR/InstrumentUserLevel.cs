/*
 * Access levels with fixed integer codes, None being zero.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public enum InstrumentUserLevel
   {
      None = 0,
      Administrator = 1,
      User = 2,
      Guest = 3
   }
}
