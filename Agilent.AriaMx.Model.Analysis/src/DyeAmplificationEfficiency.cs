/*
 * Keeps a dye's amplification efficiency and slope consistent: setting either one recomputes the
 * other through efficiency = 10^(-1/slope) - 1 and raises change notifications for both names. For
 * example, efficiency 1 gives slope 1/log10(0.5) ≈ -3.322, and slope -3.1 gives efficiency ≈
 * 1.102. The slope is rounded to three decimals when read, and also when stored after being
 * derived from efficiency.
 */
using Microsoft.Practices.Prism.ViewModel;
using System;

namespace Agilent.AriaMx.Model.Analysis
{
    /// <summary>
    /// Class representing the amplification efficiency for a given dye. 
    /// </summary>
    public class DyeAmplificationEfficiency : NotificationObject
    {
        #region Constants

        public const string EFFICIENCY = "Efficiency";
        public const string SLOPE = "Slope";
        public const string DYE_NAME = "DyeName";

        #endregion

        #region Member variables

        private string m_dyeName;
        private double m_slope;
        private double m_efficiency;

        #endregion

        #region Properties

        public double Slope 
        {
            get
            {
                return System.Math.Round(m_slope, 3);
            }
            set
            {
                if(value != m_slope)
                {
                    m_slope = value;
                    m_efficiency = GetEfficiency();
                    RaisePropertyChanged(EFFICIENCY, SLOPE);
                }
            }
        }

        public double Efficiency
        {
            get
            {
                return m_efficiency;
            }
            set
            {
                if(value != m_efficiency)
                {
                    m_efficiency = value;
                    m_slope = System.Math.Round(GetSlope(), 3);
                    RaisePropertyChanged(EFFICIENCY, SLOPE);
                }
            }
        }

        public string DyeName
        {
            get
            {
                return m_dyeName;
            }
            set
            {
                if(value != m_dyeName)
                {
                    m_dyeName = value;
                    RaisePropertyChanged(DYE_NAME);
                }
            }
        }
        #endregion

        #region Constructors

        public DyeAmplificationEfficiency(string dyeName)
        {
            m_dyeName = dyeName;
            // Set through the property so that the slope is derived; the field starts at 0, so the
            // inequality check passes.
            Efficiency = 1;
        }
        #endregion

        #region Methods


        #region Private

        private double GetSlope()
        {
            return 1.0 / System.Math.Log10(1 / (m_efficiency + 1));
        }

        /// <summary>
        /// A slope of 0 gives -1/0, which is negative infinity, and so efficiency -1; efficiency -1
        /// likewise maps back to slope 0.
        /// </summary>
        private double GetEfficiency()
        {
            return System.Math.Pow(10, -1 / m_slope) - 1;
        }
        #endregion

        #region Public

        /// <summary>
        /// Copies the fields directly, bypassing the setters, so listeners receive no change
        /// notifications.
        /// </summary>
        public void CopyFrom(DyeAmplificationEfficiency sourceData)
        {
            if (sourceData == null)
            {
                throw new ArgumentNullException("The source data cannot be null.");
            }

            m_dyeName = sourceData.m_dyeName;
            m_slope = sourceData.m_slope;
            m_efficiency = sourceData.m_efficiency;
        }
        #endregion
        #endregion
    }
}
