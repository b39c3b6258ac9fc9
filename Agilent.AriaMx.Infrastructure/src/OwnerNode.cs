/*
 * Groups DatabaseExperimentNode items under a named, expandable node and exposes them through an
 * ICollectionView for sorting. The constructor creates the collection and takes its default view
 * from CollectionViewSource, so Items starts out as the view of ExperimentItems and SortItems
 * reorders what a view bound to Items displays.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using Microsoft.Practices.Prism.ViewModel;
using System.Linq.Expressions;

namespace Agilent.AriaMx.Infrastructure
{
    public class OwnerNode : NotificationObject
    {
        private ObservableCollection<DatabaseExperimentNode> m_experimentItems;
        private ICollectionView m_items;
        private bool m_isExpanded;

        public bool IsExpanded
        {
            get
            {
                return m_isExpanded;
            }
            set
            {
                if (m_isExpanded != value)
                {
                    m_isExpanded = value;
                    RaisePropertyChanged(() => IsExpanded);
                }
            }
        }

        public ObservableCollection<DatabaseExperimentNode> ExperimentItems
        {
            get
            {
                return m_experimentItems;
            }

            // Assigning a new collection does not rebuild Items, which stays the view of the
            // collection made in the constructor; replace Items as well to keep the two linked.
            set
            {
                m_experimentItems = value;
                RaisePropertyChanged(() => ExperimentItems);
            }
        }

        public string Name { get; set; }

        public ICollectionView Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public OwnerNode()
        {
            this.ExperimentItems = new ObservableCollection<DatabaseExperimentNode>();
            this.Items = CollectionViewSource.GetDefaultView(ExperimentItems);
        }

        /// <summary>
        /// Clears any previous sort so only propName orders the items, then refreshes the view to
        /// reapply it; propName is resolved as a property path on each item.
        /// </summary>
        public void SortItems(string propName, ListSortDirection sortDirection)
        {
            this.Items.SortDescriptions.Clear();
            this.Items.SortDescriptions.Add(new SortDescription(propName, sortDirection));
            this.Items.Refresh();
        }

    }
}
