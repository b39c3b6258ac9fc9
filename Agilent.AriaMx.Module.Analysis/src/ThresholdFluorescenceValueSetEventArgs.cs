/*
 * Event data that carries the index of the plate whose threshold fluorescence value was set.
 */
using System;

namespace Agilent.AriaMx.Module.Analysis
{
  public class ThresholdFluorescenceValueSetEventArgs:EventArgs
  {
     private int m_plateIndex;
    
     public ThresholdFluorescenceValueSetEventArgs(int plateIndex)
        {
            m_plateIndex = plateIndex;
        }
    
       public int PlateIndex
        {
            get { return m_plateIndex; }
        }
   }
}
