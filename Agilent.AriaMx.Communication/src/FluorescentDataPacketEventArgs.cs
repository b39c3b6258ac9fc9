/*
 * Event data for one packet of fluorescence readings: the protocol position (segment, cycle,
 * plateau and end point or ramp step), the two measured temperatures, a ramp flag, the plate data
 * matrices and whether the packet came from recovered data. The constructor only stores its
 * arguments and the getters return them; byte and ushort inputs are widened to int on the way out.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class FluorescentDataPacketEventArgs : EventArgs {

        private byte segmentNumber;
        private byte cycleNumber;
        private double leftTemp;
        private double rightTemp;
        private bool isRamp;
        private byte plateauNumber;
        private ushort endPointNumber;
        /// <summary>
        /// Held by reference, so PlateData returns the same array and matrices the caller passed,
        /// with no copy.
        /// </summary>
        private FluorescentDataMatrix[] fluorescentDataMatrix;
        private bool isRecoveredData;

        public FluorescentDataPacketEventArgs(byte SegmentNumber, byte CycleNumber, double LeftTemp, double RightTemp, bool bIsRamp, byte PlateauNumber, ushort EndPointNumber, FluorescentDataMatrix[] fluorescentDataMatrix, bool IsRecoveredData) {
			segmentNumber = SegmentNumber;
			cycleNumber = CycleNumber;
            leftTemp = LeftTemp;
            rightTemp = RightTemp;
            isRamp = bIsRamp;
			endPointNumber = EndPointNumber;
			plateauNumber = PlateauNumber;
			this.fluorescentDataMatrix = fluorescentDataMatrix;
			
            isRecoveredData = IsRecoveredData;
        }

        public int SegmentNumber {
            get {
                return segmentNumber;
            }
        }

        public int CycleNumber {
            get {
                return cycleNumber;
            }
        }

        public double LeftTemperature {
            get {
                return leftTemp;
            }
        }

        public double RightTemperature {
            get {
                return rightTemp;
            }
        }

        public bool IsRamp {
            get {
                return isRamp;
            }
        }

        public int PlateauNumber {
            get {
                return plateauNumber;
            }
        }

        public FluorescentDataMatrix[] PlateData {

            get {
                return fluorescentDataMatrix;
            }
        }

        /// <summary>
        /// PlateauEndPoint and RampStepIndex both return this one stored number, so for any packet
        /// the two always give the same value, in the range 0 to 65535.
        /// </summary>
        public int PlateauEndPoint {
            get {
                return endPointNumber;
            }
        }
        public int RampStepIndex {
            get {
                return endPointNumber;
            }
        }

		public bool IsRecoveredData {
			get {
				return isRecoveredData;
			}
		}
    }
}
