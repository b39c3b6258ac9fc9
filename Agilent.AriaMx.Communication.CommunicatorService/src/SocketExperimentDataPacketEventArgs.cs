using System;
using System.Linq;

namespace Agilent.AriaMx.Communication.CommunicatorService
{
    /// <summary>
    /// To receive the Data packet Notification received on experiment run
    /// </summary>

    public class SocketExperimentDataPacketEventArgs : EventArgs
    {
        /// <summary>
        /// The array is allocated dye-first and starts zeroed. For example, wellCount 96 and
        /// dyeCount 4 give a [4, 96] array, indexed as [dye, well]. All other properties keep their
        /// defaults: zero, false, or null for Data.
        /// </summary>
        public SocketExperimentDataPacketEventArgs(int wellCount, int dyeCount)
        {
            // [dye count, WellCount]
            FluorescenceData = new ushort[dyeCount, wellCount];
        }


        /// <summary>
        /// The temperature parameters come in a different order from the properties (leftTemp,
        /// leftTemp2, leftTemp1, then rightTemp1, rightTemp2, rightTemp). Callers must follow the
        /// parameter order, not the property order.
        /// </summary>
        public SocketExperimentDataPacketEventArgs(
            int packetNumber,
            int segmentNumber,
            int cycleNumber,
            double leftTemp,
            double leftTemp2,
            double leftTemp1,
            double rightTemp1,
            double rightTemp2,
            double rightTemp,
            bool isRamp,
            int plateauNumber,
            ushort[,] fluorescenceData,
            Array data,
            bool isRecoveredData
        )
        {
            PacketNumber = packetNumber;
            SegmentNumber = segmentNumber;
            CycleNumber = cycleNumber;
            LeftTemperature = leftTemp;
            LeftTemperature1 = leftTemp1;
            LeftTemperature2 = leftTemp2;
            RightTemperature = rightTemp;
            RightTemperature1 = rightTemp1;
            RightTemperature2 = rightTemp2;
            IsRamp = isRamp;
            PlateauNumber = plateauNumber;
            // Arrays are reference types, so this stores the caller's array itself. Changes made
            // by a handler are seen by everyone holding it.
            FluorescenceData = fluorescenceData;
            // Holds the same kind of reference as FluorescenceData, not a copy of the buffer.
            Data = data;
            IsRecoveredData = isRecoveredData;
        }

        /// <summary>
        /// Packet number
        /// </summary>
        public int PacketNumber { get; set; }

        /// <summary>
        /// Segment lnumber from the Data Packet
        /// </summary>
        public int SegmentNumber { get; set; }

        /// <summary>
        /// Cycle number from the Data Packet
        /// </summary>
        public int CycleNumber { get; set; }

        public double LeftTemperature { get; set; }

        /// <summary>
        /// Left peltier temperature 1
        /// </summary>
        public double LeftTemperature1 { get; set; }

        /// <summary>
        /// Left peltier temperature 2
        /// </summary>
        public double LeftTemperature2 { get; set; }

        public double RightTemperature { get; set; }

        /// <summary>
        /// Right peltier temperature 1
        /// </summary>
        public double RightTemperature1 { get; set; }

        /// <summary>
        /// Right peltier temperature 2
        /// </summary>
        public double RightTemperature2 { get; set; }

        /// <summary>
        /// Plateau number in the reads collection
        /// </summary>
        public int PlateauNumber { get; set; }

        /// <summary>
        /// collection of Dyes * Wells Reads
        /// </summary>
        public ushort[,] FluorescenceData { get; set; }

        /// <summary>
        /// whether the temperature in Ramp or not. used for graph for plotting
        /// </summary>
        public bool IsRamp { get; set; }

        /// <summary>
        /// Actual data Bytes from the tcp/ip Data buffer
        /// </summary>
        public Array Data { get; set; }

        /// <summary>
        /// To determine weather the datapacket is recovered packet or regular packet flow
        /// </summary>
        public bool IsRecoveredData { get; set; }
    }
}
