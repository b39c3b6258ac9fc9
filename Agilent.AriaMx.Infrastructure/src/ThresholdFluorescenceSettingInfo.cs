using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Threshold setting for one target and term. A new instance starts selected, enabled and
    /// unlocked, with Value 0 and empty names rather than null. Setters only store changed values
    /// and raise no change notification.
    /// </summary>
    public class ThresholdFluorescenceSettingInfo
    {
        #region Member Variables (7)

        /// <summary>
        /// Empty is only the starting value; the setter still accepts null.
        /// </summary>
        private string m_targetName = string.Empty;
        private string m_term = string.Empty;
        private double m_value;
        private bool m_isLocked;
        private bool m_isSelected = true;
        private bool m_enabled = true;
        private AnalysisTerm m_termType;

        #endregion Member Variables
        #region Properties (7)

        /// <summary>
        /// Gets or sets the name of the target.
        /// </summary>
        /// <value>The name of the target.</value>
        public string TargetName
        {
            get { return m_targetName; }
            set
            {
                if (m_targetName == value) return;
                m_targetName = value;
            }
        }

        /// <summary>
        /// Gets or sets the term.
        /// </summary>
        /// <value>The term.</value>
        public string Term
        {
            get { return m_term; }
            set
            {
                if (m_term == value) return;
                m_term = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the term.
        /// </summary>
        /// <value>The type of the term.</value>
        public AnalysisTerm TermType
        {
            get { return m_termType; }
            set
            {
                if (m_termType == value) return;
                m_termType = value;
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            get { return m_value; }
            set
            {
                // This is an exact double comparison. NaN never equals itself, so assigning NaN
                // always stores it.
                if (m_value == value) return;
                m_value = value;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is locked.
        /// </summary>
        /// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
        public bool IsLocked
        {
            get { return m_isLocked; }
            set
            {
                if (m_isLocked == value) return;
                m_isLocked = value;
            }
        }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                if (m_isSelected == value) return;
                m_isSelected = value;
            }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
            }
        }

        #endregion Properties
    }
}
