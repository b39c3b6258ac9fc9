using System;

using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Model.Analysis
{
    public class BaselineCorrectionData : NotificationObject, IAnalysisCriteriaBaselineCorrectionData, ICloneable, IElement, IKeyAccessibleElement
    {
        #region Member Variables
        public const string START_CYCLE = "StartCycle";
        public const string END_CYCLE = "EndCycle";
        public const string ADAPTIVE_START_CYCLE = "AdaptiveStartCycle";
        public const string ADAPTIVE_END_CYCLE = "AdaptiveEndCycle";
        /// <summary>
        /// Default minimum start cycle.
        /// </summary>
        public const int DEFAULT_START_CYCLE = 2;
        /// <summary>
        /// Default minimum end cycle.
        /// </summary>
        public const int DEFAULT_END_CYCLE = 14;
        private int m_startCycle;
        private int m_endCycle;
        private int m_adaptiveStartCycle;
        private int m_adaptiveEndCycle;
        #endregion Member Variables

        #region Events
        /// <summary>
        /// Notifies clients that the element has changed.
        /// </summary>
        public event EventHandler<ElementChangedEventArgs> ElementChanged;

        #endregion Events

        #region Member Functions
        public BaselineCorrectionData()
        {
            // User and adaptive ranges start equal (2 to 14), so the first adaptive change is
            // followed by the user range unless a template flag is set.
            m_startCycle = DEFAULT_START_CYCLE;
            m_endCycle = DEFAULT_END_CYCLE;
            m_adaptiveStartCycle = DEFAULT_START_CYCLE;
            m_adaptiveEndCycle = DEFAULT_END_CYCLE;
        }

        /// <summary>
        /// Gets a value indicating whether [automatic baseline].
        /// </summary>
        public bool IsComputed { get; private set; }

        /// <summary>
        /// Gets or sets the start cycle.
        /// </summary>
        /// <value>The start cycle.</value>
        public int StartCycle
        {
            get { return m_startCycle; }
            set
            {
                // No equality check here, so assigning the same value still notifies bound views.
                m_startCycle = value;
                RaisePropertyChanged(START_CYCLE);
            }
        }

        /// <summary>
        /// Gets or sets the end cycle.
        /// </summary>
        /// <value>The end cycle.</value>
        public int EndCycle
        {
            get { return m_endCycle; }
            set
            {
                m_endCycle = value;
                RaisePropertyChanged(END_CYCLE);
            }
        }

        /// <summary>
        /// Gets or sets the adaptive start cycle.
        /// </summary>
        /// <value>The adaptive start cycle.</value>
        public int AdaptiveStartCycle
        {
            get { return m_adaptiveStartCycle; }
            set
            {
                // Firing PropertyChanged event of adaptive start cycle within 
                // the change check, so that an unchanged value does not notify.
                if (m_adaptiveStartCycle != value)
                {
                    // Any real change marks the range as computed; an equal value returns early
                    // and leaves the flag and notifications untouched.
                    IsComputed = true;
                    // The user range follows the adaptive one only while both still match exactly,
                    // so a user edit to either cycle stops all later syncing. The check reads the
                    // old adaptive values, so it must run before the field is assigned.
                    if (!IsFromAnalysisTemplate && (m_endCycle == m_adaptiveEndCycle && m_startCycle == m_adaptiveStartCycle))
                    {
                        // Goes through the property so views bound to StartCycle are notified.
                        StartCycle = value;
                    }

                    // Assigned after the sync check; moving this above it would compare against
                    // the new value and the user start cycle would never follow.
                    m_adaptiveStartCycle = value;
                    RaisePropertyChanged(ADAPTIVE_START_CYCLE);
                }
            }
        }

        /// <summary>
        /// Gets or sets the adaptive end cycle.
        /// </summary>
        /// <value>The adaptive end cycle.</value>
        public int AdaptiveEndCycle
        {
            get { return m_adaptiveEndCycle; }
            set
            {
                if (m_adaptiveEndCycle != value)
                {
                    IsComputed = true;

                    // Updating baseline cycles
                    if (!IsFromAnalysisTemplate
                        && (m_endCycle == m_adaptiveEndCycle && m_startCycle == m_adaptiveStartCycle))
                    {
                        // Goes through the property so views bound to EndCycle are notified.
                        EndCycle = value;
                    }

                    // Assigned after the sync check so the comparison still sees the previous
                    // adaptive end cycle.
                    m_adaptiveEndCycle = value;
                    RaisePropertyChanged(ADAPTIVE_END_CYCLE);
                }
            }
        }

        /// <summary>
        /// Flag for checking whether Cycles values are being set or not
        /// </summary>
        public bool IsFromAnalysisTemplate { get; set; }

        /// <summary>
        /// Raises the ElementChanged event.
        /// </summary>
        protected void OnElementChanged
            (object sender, ElementChangedEventArgs e)
        {
            if (ElementChanged != null)
                ElementChanged(sender, e);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A new instance of BaselineCorrectionData which is identical to this instance.</returns>
        public BaselineCorrectionData Clone()
        {
            // A fresh instance starts with the defaults, and CopyFrom then overwrites every copied
            // field, so the clone's IsFromAnalysisTemplate is always false.
            var copy = new BaselineCorrectionData();
            copy.CopyFrom(this);
            return copy;
        }

        /// <summary>
		/// Copies the source data and populates it to this.
		/// </summary>
		/// <param name="sourceData"></param>
        public void CopyFrom(IAnalysisCriteriaBaselineCorrectionData sourceData)
        {
            // The null check runs before any field is written, so a failed call leaves this
            // instance unchanged.
            if (sourceData == null)
            {
                throw new System.ArgumentNullException("The source data cannot be null.");
            }

            // Fields are written directly, bypassing the setters, so no PropertyChanged fires, the
            // adaptive sync rule is not applied and IsComputed is taken as is.
            // IsFromAnalysisTemplate is not copied and stays at its current value.
            IsComputed = sourceData.IsComputed;
            m_adaptiveEndCycle = sourceData.AdaptiveEndCycle;
            m_adaptiveStartCycle = sourceData.AdaptiveStartCycle;
            m_endCycle = sourceData.EndCycle;
            m_startCycle = sourceData.StartCycle;
        }
        #endregion Member Functions

        #region IKeyAccessibleElement
        /// <summary>
        /// This array defines all the keys that this element implements.  It
        /// is an array of arrays.  The outer array is index by the level for
        /// that property key, with the 0th level being the most generic and
        /// the 2nd level being the most specific.
        /// This element defines no property keys.
        /// </summary>
        public string[][] AllPropertyKeys
        {
            get
            {
                // Returns null rather than an empty array; callers must handle null.
                return null;
            }
        }

        /// <summary>
        /// Retrieves the value for the given property key.
        /// This element defines no property keys and always returns null.
        /// </summary>
        /// <param name="key">The property key value that is to be retrieved.</param>
        /// <returns>Always null.</returns>
        public object GetColumnarDataForPropertyKey(string key)
        {
            return null;
        }

        /// <summary>
        /// Retrieves the values for the given property keys.
        /// This element defines no property keys and always returns null.
        /// </summary>
        /// <param name="keys">The property key values that are to be retrieved.</param>
        /// <returns>Always null.</returns>
        public object[] GetColumnarDataForPropertyKeys(string[] keys)
        {
            return null;
        }
        #endregion IKeyAccessibleElement
    }
}
