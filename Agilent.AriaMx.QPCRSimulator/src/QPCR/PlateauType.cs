using System.Net.Sockets;

namespace Agilent.AriaMx.QPCRSimulator.QPCR
{
   //****************************************************************
   // Defines the plateau types in micro steps.
   // Each segment can have one to five plateau steps.
   struct PlateauType
   {
      public bool Assigned;         // Plateau is Assigned (if false ignored)
      public double LeftSetTemp;     // Left Cooler's left side set point (-20 to 100 Deg C)
      public double RightSetTemp;    // Right Cooler's right side set point (-20 to 100 Deg C)
      /// <summary>
      /// A double here, while IPlateauDefinition uses int seconds.
      /// </summary>
      public double HoldTime;        // Time Hold (1 to 5999 Seconds)
      public bool DaqFlag;          // Data Aquisition Flag True or false
      public bool MeltRamp;          // Meled Ramp Flag True or False
   }
}
