/*
 * Holds quadratic coefficients, rejecting NaN, and evaluates a·index² + b·index + c at integer
 * indices; e.g. a=1, b=2, c=3 gives 11 at index 2.
 */
using System;

namespace Agilent.AriaMx.Math
{
  public class QuadraticProvider
  {
    private double m_a;
    private double m_b;
    private double m_c; 

    public QuadraticProvider(double a, double b, double c)
    {
      if (double.IsNaN(a) || double.IsNaN(b) || double.IsNaN(c))
      {
        throw new ArgumentOutOfRangeException("The quadratic parameter must be a valid number.");
      }
      m_a = a;
      m_b = b;
      m_c = c;
    }

    public double GetAt(int index)
    {
      return ((m_a) * (System.Math.Pow(index, 2)) + (m_b) * index + (m_c));
    }
  }
}
