/*
 * Plain value types carrying reply data. ExperimentDataPacketReply holds one acquisition packet,
 * tagged with its packet number, assay ID, segment, cycle, plateau, ramp flag and left and right
 * temperatures. RunTimeStatusReply gathers fault flags, run and pause state, door and data flags
 * and the current thermal position into one status snapshot.
 */
using System.Net.Sockets;
using System.Xml.Serialization;
using Agilent.AriaMx.QPCRSimulator.Communication;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   public struct ExperimentDataPacketReply
   {
      public int DataPacketNum;
      /// <summary>
      /// Copying the struct copies only the array references, so copies share the same AssayID and
      /// fluorescentData contents.
      /// </summary>
      public byte[] AssayID;
      public int CurrentSegment;
      public int CurrentCycle;
      public int CurrentPlateauNum;
      public bool isRamp;
      public double LeftTemp;
      public double RightTemp;
      public ushort[,] fluorescentData;
   };
   //****************************************************************
   // RunTime Status Reply
   public struct RunTimeStatusReply
   {
      public byte[] AssayID;
      public bool PreRunWaiting;
      public bool RunPaused;
      public bool ThermalProfileFault;
      public bool MotionControlFault;
      public bool LEDFault;
      public bool DataFault;
      public bool FileStorageFault;
      public bool InstInitFault;
      public bool CoolingFanFault;
      public bool TempAlarmSensed;
      public bool TempSensingCircuitFault;
      public int RunPauseStatus;
      public bool InstrumentFault;
      public string serverIPAddress;
      public int RemainingRunTime;  // seconds
      public bool AcquiringData;
      public bool DataAvailable;
      public bool AccessDoorClosed;
      public bool PauseCommanded;
      public int CurrentSegment;
      public int CurrentCycle;
      public int CurrentPlateauNum;
      public bool isRamp;
      public double LeftTemp;
      public double RightTemp;
      public double DataByte;
   };
}
