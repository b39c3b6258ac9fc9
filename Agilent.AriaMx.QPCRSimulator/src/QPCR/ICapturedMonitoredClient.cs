/*
 * Identity of the connected client (IP, process ID, MAC), a capture flag, and a reset operation.
 */
namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public interface ICapturedMonitoredClient
   {
      bool IsCapturedClient { get; set; }
      string ClientIPAddress { get; set; }
      ushort ClientProcessID { get; set; }
      string ClientMacAddress { get; set; }

      void ResetClient();
   }
}
