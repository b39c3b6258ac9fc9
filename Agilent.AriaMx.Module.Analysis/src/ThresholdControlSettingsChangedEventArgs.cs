using System;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Carries the threshold fluorescence data of the target whose threshold settings changed.
    /// </summary>
    public class ThresholdControlSettingsChangedEventArgs : EventArgs
    {
        private ThresholdFluorescenceControlData m_targetThresholdFluorescenceData;

        /// <summary>
        /// Makes the event args for the changed threshold fluorescence data.
        /// </summary>
        /// <param name="targetThresholdFluorescenceData">changed threshold fluorescence data</param>
        public ThresholdControlSettingsChangedEventArgs(ThresholdFluorescenceControlData targetThresholdFluorescenceData)
        {
            m_targetThresholdFluorescenceData = targetThresholdFluorescenceData;
        }

        /// <summary>
        /// Gets the changed threshold fluorescence data.
        /// </summary>
        public ThresholdFluorescenceControlData TargetThresholdFluorescenceData
        {
            get { return m_targetThresholdFluorescenceData; }
        }
    }
}
