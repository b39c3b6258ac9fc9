/*
 * Holds two values and derives RQC as RQN divided by RQNC, returning 0 when RQNC is within 1e-14
 * of zero.
 */
using System;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class RQData
    {
        public double RQN { get; set; }
        public double RQNC { get; set; }
        public double RQC
        {
            get
            {
                if (System.Math.Abs(RQNC) < 1e-14)
                    return 0;
                return RQN / RQNC;
            }
        }
    }
}
