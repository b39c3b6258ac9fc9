/*
 * Wraps a ComplianceExperimentInfo as a checkable node, exposing its experiment name and a
 * formatted date, both null when no info was given. Setting IsChecked runs
 * VerifyParentCheckStateAction, if one is assigned, before raising PropertyChanged. The internal
 * SetIsChecked lets code in the same assembly change the check state with that callback skipped.
 */
using System;
using System.Linq.Expressions;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Infrastructure
{
    public class SnapshotNode : NotificationObject
    {
        private bool m_isChecked;

        public Action VerifyParentCheckStateAction { get; set; }

        /// <summary>
        /// Whether the node is checked.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                SetIsChecked(value, true);
            }
        }

        /// <summary>
        /// Returns early on an unchanged value, so neither the callback nor PropertyChanged fires;
        /// with updateParent false only the notification is raised.
        /// </summary>
        internal void SetIsChecked(bool value, bool updateParent)
        {
            if (value == m_isChecked)
            {
                return;
            }

            m_isChecked = value;
            if (updateParent && VerifyParentCheckStateAction != null)
            {
                VerifyParentCheckStateAction();
            }

            RaisePropertyChanged(() => IsChecked);
        }

        public string Name
        {
            get
            {
                if (ComplianceExperimentInfo != null)
                {
                    return ComplianceExperimentInfo.ExperimentName;
                }
                else
                {
                    return null;
                }
            }
        }

        public string DateTime
        {
            get
            {
                if (ComplianceExperimentInfo != null)
                {
                    // Formats as two-digit day, abbreviated en-US month name, four-digit year, two
                    // spaces, then 24-hour time with seconds.
                    return ComplianceExperimentInfo.Date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The compliance experiment information.
        /// </summary>
        public ComplianceExperimentInfo ComplianceExperimentInfo { get; private set; }

        public SnapshotNode(ComplianceExperimentInfo expInfo)
        {
            this.ComplianceExperimentInfo = expInfo;
        }
    }
}
