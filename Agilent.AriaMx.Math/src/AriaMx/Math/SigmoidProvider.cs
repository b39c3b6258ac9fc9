/*
 * Evaluates the logistic curve yScale / (1 + e^(xRightShift − index)) at integer indices after
 * rejecting NaN parameters; where index equals xRightShift, the value is half of yScale.
 */
using System;

namespace Agilent.AriaMx.Math
{
  public class SigmoidProvider
  {
    private double m_yScale; //amplitude 
    private double m_xRightShift; // v

    public SigmoidProvider(double yScale, double xRightShift)
    {
      if (double.IsNaN(yScale) || double.IsNaN(xRightShift))
      {
        throw new ArgumentOutOfRangeException("The sigmoid parameter must be a valid number.");
      }
      m_yScale = yScale;
      m_xRightShift = xRightShift;
    }

    public double GetAt(int index)
    {
      return m_yScale / (1 + System.Math.Exp(m_xRightShift - index));
    }
  }
}
