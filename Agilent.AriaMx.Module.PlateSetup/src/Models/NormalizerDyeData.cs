/*
 * Holds a target name, display text and two flags, raising change notification from every setter
 * except IsEditable's. IsEditable, set true by the constructor, gates only IsNormalizerDye: while
 * it is false, writes to that flag are dropped without notice. IsEnabled, Target and Display stay
 * writable either way, so setting IsEditable to false freezes just the normalizer choice at its
 * current value.
 */
using Microsoft.Practices.Prism.ViewModel;
using System.Linq.Expressions;

namespace Agilent.AriaMx.Module.PlateSetup.Models
{
    public class NormalizerDyeData : NotificationObject
    {
        #region Member Data
        private bool m_isNormalizerDye;
        private string m_target;
        private string m_display;
        /// <summary>
        /// Starts true, so a new instance is enabled without the setter running or a notification
        /// being raised.
        /// </summary>
        private bool m_isEnabled = true;
        #endregion

        #region Constructor

        public NormalizerDyeData()
        {
            IsEditable = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// A plain auto-property, so changing it raises no notification and bound views are not
        /// told of the change.
        /// </summary>
        public bool IsEditable { get; set; }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                if (m_isEnabled == value)
                    return;

                m_isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }
        public bool IsNormalizerDye
        {
            get
            {
                return m_isNormalizerDye;
            }
            set
            {
                // Checked before the equality test, so a non-editable instance ignores every write
                // and raises nothing, even for a changed value.
                if (!IsEditable)
                    return;

                if (m_isNormalizerDye == value)
                    return;

                m_isNormalizerDye = value;
                RaisePropertyChanged(() => IsNormalizerDye);
            }
        }
        public string Target
        {
            get
            {
                return m_target;
            }
            set
            {
                if (m_target == value)
                    return;

                m_target = value;
                RaisePropertyChanged(() => Target);
            }
        }

        public string Display 
        {
            get
            {
                return m_display;
            }
            set
            {
                if (m_display == value)
                    return;

                m_display = value;
                RaisePropertyChanged(() => Display);
            }
        }
        #endregion

    }
}
