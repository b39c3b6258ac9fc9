/*
 * Immutable event payload with thermal readings for seven channels: six numbered channels and one
 * tube channel. Each channel holds three integers, a set temperature, a measured temperature and a
 * control value, for twenty-one values in all. The constructor copies them in fixed triples, and
 * each value has its own getter-only property. No units or scaling are applied here; the integers
 * are stored exactly as received.
 */
using System;

namespace Agilent.AriaMx.Communication.CommunicatorService
{

    public class SocketThermalVerificationStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Each triple follows the pattern iSetTempN, iTempN and iCtrlValueN, where N is the
        /// channel number.
        /// </summary>
        private int iSetTemp1;
        private int iTemp1;
        private int iCtrlValue1;
        private int iSetTemp2;
        private int iTemp2;
        private int iCtrlValue2;
        private int iSetTemp3;
        private int iTemp3;
        private int iCtrlValue3;
        private int iSetTemp4;
        private int iTemp4;
        private int iCtrlValue4;
        private int iSetTemp5;
        private int iTemp5;
        private int iCtrlValue5;
        private int iSetTemp6;
        private int iTemp6;
        private int iCtrlValue6;
        /// <summary>
        /// The tube channel is the seventh triple, stored separately from the six numbered
        /// channels.
        /// </summary>
        private int iSetTempTube;
        private int iTempTube;
        private int iCtrlValueTube;

        /// <summary>
        /// The twenty-one int arguments are grouped per channel as set, measured and control. For
        /// channel N, SetTempN is argument 3N-2, TempN is 3N-1 and ControlValueN is 3N. For
        /// example, argument 4 is SetTemp2, argument 18 is ControlValue6, and arguments 19 to 21
        /// belong to the tube. Every argument is an int, so a shifted call still compiles.
        /// </summary>
        public SocketThermalVerificationStatusEventArgs(int SetTemp1, int Temp1, int ControlValue1, int SetTemp2, int Temp2, int ControlValue2, int SetTemp3, int Temp3, int ControlValue3,
            int SetTemp4, int Temp4, int ControlValue4, int SetTemp5, int Temp5, int ControlValue5, int SetTemp6, int Temp6, int ControlValue6, int SetTempTube, int TempTube, int ControlValueTube)
        {
            iSetTemp1 = SetTemp1;
            iTemp1 = Temp1;
            iCtrlValue1 = ControlValue1;

            iSetTemp2 = SetTemp2;
            iTemp2 = Temp2;
            iCtrlValue2 = ControlValue2;

            iSetTemp3 = SetTemp3;
            iTemp3 = Temp3;
            iCtrlValue3 = ControlValue3;

            iSetTemp4 = SetTemp4;
            iTemp4 = Temp4;
            iCtrlValue4 = ControlValue4;

            iSetTemp5 = SetTemp5;
            iTemp5 = Temp5;
            iCtrlValue5 = ControlValue5;

            iSetTemp6 = SetTemp6;
            iTemp6 = Temp6;
            iCtrlValue6 = ControlValue6;

            iSetTempTube = SetTempTube;
            iTempTube = TempTube;
            iCtrlValueTube = ControlValueTube;
        }

        public int SetTemp1
        {
            get { return iSetTemp1; }
        }

        public int Temp1
        {
            get { return iTemp1; }
        }

        /// <summary>
        /// Returns iCtrlValue1; the field uses the short "Ctrl" form of the property name.
        /// </summary>
        public int ControlValue1
        {
            get { return iCtrlValue1; }
        }

        public int SetTemp2
        {
            get { return iSetTemp2; }
        }

        public int Temp2
        {
            get { return iTemp2; }
        }

        public int ControlValue2
        {
            get { return iCtrlValue2; }
        }

        public int SetTemp3
        {
            get { return iSetTemp3; }
        }

        public int Temp3
        {
            get { return iTemp3; }
        }

        public int ControlValue3
        {
            get { return iCtrlValue3; }
        }

        public int SetTemp4
        {
            get { return iSetTemp4; }
        }

        public int Temp4
        {
            get { return iTemp4; }
        }

        public int ControlValue4
        {
            get { return iCtrlValue4; }
        }

        public int SetTemp5
        {
            get { return iSetTemp5; }
        }

        public int Temp5
        {
            get { return iTemp5; }
        }

        public int ControlValue5
        {
            get { return iCtrlValue5; }
        }

        public int SetTemp6
        {
            get { return iSetTemp6; }
        }

        public int Temp6
        {
            get { return iTemp6; }
        }

        public int ControlValue6
        {
            get { return iCtrlValue6; }
        }

        /// <summary>
        /// The tube triple's properties follow the same set, measured and control order as the
        /// numbered channels.
        /// </summary>
        public int SetTempTube
        {
            get { return iSetTempTube; }
        }

        public int TempTube
        {
            get { return iTempTube; }
        }

        public int ControlValueTube
        {
            get { return iCtrlValueTube; }
        }
    }
}
