/*
 * Enumerates an IReadableDoubleVector by index. The cursor starts at -1, MoveNext advances it and
 * reports whether it is still below Length, and both Current properties read the vector at the
 * cursor. Dispose does nothing.
 */
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Math
{
  public class ReadableDoubleVectorEnumerator : IEnumerator<Double>
  {
    private IReadableDoubleVector m_vector;
    private int m_index;
    public ReadableDoubleVectorEnumerator(IReadableDoubleVector vector)
    {
      m_vector = vector;
      m_index = -1;
    }

    public void Reset()
    {
      m_index = -1;
    }

    public bool MoveNext()
    {
      return (++m_index < m_vector.Length);
    }

    Double IEnumerator<double>.Current
    {
      get { return m_vector[m_index]; }
    }

    public object Current
    {
      get { return m_vector[m_index]; }
    }

    public void Dispose()
    {
    }    
  }
}
