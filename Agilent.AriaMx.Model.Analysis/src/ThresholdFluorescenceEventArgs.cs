using System;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis
{
	/// <summary>
	/// Args for threshold fluorescence event 
	/// </summary>
	public class ThresholdFluorescenceEventArgs : EventArgs
	{
		#region Private Variables
		private AnalysisTerm m_rType;
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="plateIndex">Index of the plate for which threshold is calculated</param>
		/// <param name="targetName">Name of the target for which threshold has been calculated</param>
		/// <param name="rType">dR or dRn of threshold</param>
		/// <param name="value">threshold value</param>
		public ThresholdFluorescenceEventArgs(int plateIndex, string targetName, AnalysisTerm rType, double value)
		{
            // Only dR and dRn are accepted as threshold terms. The RType setter enforces the same
            // rule, so the value stays one of the two after construction as well.
            AssertOps.IsTrue(rType.Equals(AnalysisTerm.dR) || rType.Equals(AnalysisTerm.dRn));
			PlateIndex = plateIndex;
			TargetName = targetName;
            m_rType = rType;
			Value = value;
		}

		/// <summary>
		/// Get Set Plate index
		/// </summary>
		public int PlateIndex { get; set; }

		/// <summary>
		/// Get Set Target 
		/// </summary>
		public string TargetName { get; set; }
	
		/// <summary>
		/// Get Set Threshold Value
		/// </summary>
		public double Value { get; set; }

        /// <summary>
        /// Get Set dR or dRn
        /// </summary>
		public AnalysisTerm RType
		{
			get
			{
				return m_rType;
			}

            set
            {
                // This is the same check as in the constructor. Any other AnalysisTerm fails the
                // assertion.
                AssertOps.IsTrue(value.Equals(AnalysisTerm.dR) || value.Equals(AnalysisTerm.dRn));
                m_rType = value;
            }
		}
	}
}
