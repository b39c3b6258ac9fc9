/*
 * Evaluates the line slope · index + offset at integer indices; with offset 1 and slope 2,
 * GetAt(3) gives 7. NaN parameters are rejected.
 */
using System;

namespace Agilent.AriaMx.Math
{
	public class LinearProvider
	{
		private double m_offset;
		private double m_slope;
		public LinearProvider(double offset, double slope)
		{
			if (double.IsNaN(offset) || double.IsNaN(slope))
			{
				throw new ArgumentOutOfRangeException("The offset or slope must be a valid number.");
			}

			m_offset = offset;
			m_slope = slope;
		}

		public double GetAt(int index)
		{
			return m_slope * index + m_offset;
		}
	}
}
