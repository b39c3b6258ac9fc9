/*
 * Holds threshold values for one analysis term in a Hashtable keyed by plate index and target
 * name, and raises ThresholdFluorescenceChanged after each stored write. Reading an unknown key or
 * invalid arguments returns NaN, which stands for no stored threshold.
 */
using System;
using System.Collections;

namespace Agilent.AriaMx.Model.Analysis
{
    public class ThresholdFluorescenceData
    {
        private Hashtable m_thresholdValues;
        private AnalysisTerm m_rType;

        public event EventHandler<ThresholdFluorescenceEventArgs> ThresholdFluorescenceChanged;

        public ThresholdFluorescenceData(AnalysisTerm rType)
        {
            m_rType = rType;
            m_thresholdValues = new Hashtable();
        }

        public double this[int plateIndex, string targetName]
        {
            get
            {
                // A negative index or an empty name reads as NaN and is never stored, so the
                // indexer never reaches GetKey's empty-key branch.
                if (plateIndex < 0 || string.IsNullOrEmpty(targetName))
                {
                    return double.NaN;
                }

                string key = this.GetKey(plateIndex, targetName);
                if (m_thresholdValues.ContainsKey(key))
                {
                    return (double)m_thresholdValues[key];
                }

                return double.NaN;
            }

            set
            {
                if (plateIndex < 0 || string.IsNullOrEmpty(targetName))
                {
                    return;
                }

                string key = this.GetKey(plateIndex, targetName);
                if (m_thresholdValues.ContainsKey(key))
                {
                    m_thresholdValues[key] = value;
                }
                else
                {
                    m_thresholdValues.Add(key, value);
                }

                // Raised even when the new value equals the stored one; writes with invalid
                // arguments raise nothing.
                this.OnThresholdFluorescenceChanged(plateIndex, targetName, value);
            }
        }

        private string GetKey(int plateIndex, string dyeName)
        {
            if (plateIndex < 0 || string.IsNullOrEmpty(dyeName))
            {
                return string.Empty;
            }

            // Example: plate index 3 and target "Tgt" give the key "3#Tgt"; the index holds no
            // '#', so the first '#' always separates the two parts.
            return String.Format("{0}#{1}", plateIndex.ToString(), dyeName);
        }

        private void OnThresholdFluorescenceChanged(int plateIndex, string targetName, double thresholdValue)
        {
            if (this.ThresholdFluorescenceChanged != null)
            {
                this.ThresholdFluorescenceChanged(this, new ThresholdFluorescenceEventArgs(plateIndex, targetName, m_rType, thresholdValue));
            }
        }
    }
}
