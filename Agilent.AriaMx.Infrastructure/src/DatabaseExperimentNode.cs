/*
 * Groups the saved snapshots of one experiment under a tree node with a three-state check box. The
 * constructor wraps each snapshot in a SnapshotNode, passes VerifyCheckState to it as a callback,
 * and treats the last snapshot as the latest one. Name and LastSavedDate are read from that latest
 * snapshot. Checking this node pushes a true or false state down to every snapshot, while a
 * snapshot change calls back so the node recomputes a common state, or null for a mix. Every
 * change of state also runs ExperimentSelectedNotificationAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Infrastructure
{
    public class DatabaseExperimentNode : NotificationObject
    {
        /// <summary>
        /// These strings equal the Name and LastSavedDate property names.
        /// </summary>
        public const string SORT_COLUMN_NAME = "Name";
        public const string SORT_COLUMN_LASTSAVEDDATE = "LastSavedDate";

        private ObservableCollection<SnapshotNode> m_snapshotItems;

        private bool m_isExpanded;
        public bool IsExpanded
        {
            get { return m_isExpanded; }

            set
            {
                if (m_isExpanded != value)
                {
                    m_isExpanded = value;
                    RaisePropertyChanged(() => IsExpanded);
                }
            }
        }

        private bool? m_isChecked = false;
        private bool m_isVisible = true;

        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
               if (m_isVisible != value)
                {
                    m_isVisible = value;
                    RaisePropertyChanged(() => IsVisible);
                }
            }
        }

        public Action ExperimentSelectedNotificationAction { get; set; }

        public bool? IsChecked
        {
            get { return m_isChecked; }
            set { SetIsChecked(value, true); }
        }

        public ObservableCollection<SnapshotNode> SnapshotNodeItems
        {
            get { return m_snapshotItems; }
            set
            {
                m_snapshotItems = value;
                RaisePropertyChanged(() => SnapshotNodeItems);
            }
        }

        public string SnapshotCount
        {
            get
            {
                // Returns an empty string when there are no snapshots; otherwise one gives "[1
                // Item]" and three give "[3 Items]".
                if (m_snapshotItems.Count == 0)
                {
                    return string.Empty;
                }
                else if (m_snapshotItems.Count == 1)
                {
                    return string.Format("[{0} Item]", m_snapshotItems.Count);
                }
                else
                {
                    return string.Format("[{0} Items]", m_snapshotItems.Count);
                }
            }
        }

        public string Name
        {
            get
            {
                if (LatestSnapshotNode != null && LatestSnapshotNode.ComplianceExperimentInfo != null)
                {
                    return LatestSnapshotNode.ComplianceExperimentInfo.ExperimentName;
                }
                return null;
            }
        }

        public DateTime LastSavedDate
        {
            // Requires LatestSnapshotNode and its ComplianceExperimentInfo to be set; the
            // constructor sets the node only when at least one snapshot is given.
            get { return LatestSnapshotNode.ComplianceExperimentInfo.Date; }
        }

        public SnapshotNode LatestSnapshotNode { get; set; }

        public ICollectionView Items { get; set; }

        /// <summary>
        /// An equal value returns at once, which also stops repeated callbacks. The selection
        /// action runs before the snapshots are updated and before IsChecked is raised, and a null
        /// (mixed) state is never pushed down to the snapshots.
        /// </summary>
        private void SetIsChecked(bool? value, bool updateChildren)
        {
            if (value == m_isChecked)
                return;

            m_isChecked = value;

            if (ExperimentSelectedNotificationAction != null)
            {
                ExperimentSelectedNotificationAction();
            }

            if (updateChildren && m_isChecked.HasValue)
            {
                foreach (SnapshotNode child in m_snapshotItems)
                    child.SetIsChecked(m_isChecked.Value, false);
            }

            RaisePropertyChanged(() => IsChecked);
        }         

        /// <summary>
        /// Works out the snapshots' common state: [true, true] gives true, [true, false] gives null
        /// at the second item, and an empty list gives null. Passing false keeps the result from
        /// being pushed back down to the snapshots.
        /// </summary>
        private void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < m_snapshotItems.Count; ++i)
            {
                bool? current = m_snapshotItems[i].IsChecked;
                if (i == 0)
                    state = current;
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            SetIsChecked(state, false);
        }

        public DatabaseExperimentNode(IEnumerable<ComplianceExperimentInfo> snapshots)
        {
            ObservableCollection<SnapshotNode> snapshotItems = new ObservableCollection<SnapshotNode>();

            foreach (var snapshot in snapshots)
            {                
                snapshotItems.Add(new SnapshotNode(snapshot) { VerifyParentCheckStateAction = VerifyCheckState});                
            }

            if (snapshotItems.Count > 0)
            {
                // The last snapshot enumerated becomes the latest, so the order the caller
                // supplies decides which one that is.
                LatestSnapshotNode = snapshotItems[snapshotItems.Count - 1];
            }

            SnapshotNodeItems = snapshotItems;

            // The default view is shared by every user of this collection's default view, so
            // sorting or filtering it affects them all.
            Items = CollectionViewSource.GetDefaultView(SnapshotNodeItems);
        }
    }
}
