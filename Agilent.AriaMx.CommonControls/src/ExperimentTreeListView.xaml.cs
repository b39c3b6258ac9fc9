using System.Windows;
using System.ComponentModel;
using System;
using System.Windows.Input;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Interaction logic for ExperimentTreeListView.xaml
    /// </summary>
    public partial class ExperimentTreeListView : UserControl
    {
        #region CONSTANTS

        /// <summary>
        /// The same key strings are typed as literals in DateItemTemplateSelector and
        /// SortItemsSourceBehavior, so rename them together.
        /// </summary>
        public const string SNAPSHOT_DATETIME_DATATEMPLATE = "SnapshotDateTimeDataTemplate";
        public const string BLANK_DATETIME_DATATEMPLATE = "BlankDateTimeDataTemplate";
        public const string HEADERTEMPLATE_ARROWDOWN = "HeaderTemplateArrowDown";
        public const string HEADERTEMPLATE_ARROWUP = "HeaderTemplateArrowUp";
        public const string HEADERTEMPLATE_NO_ARROW = "HeaderTemplateNoArrow";

        #endregion

        #region DEPENDENCY OBJECTS

        public static readonly DependencyProperty SearchResultMessageProperty =
            DependencyProperty.Register("SearchResultMessage", typeof(string), typeof(ExperimentTreeListView),
                new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Both bool properties below default to false.
        /// </summary>
        public static readonly DependencyProperty ShowZeroSearchResultMessageProperty =
            DependencyProperty.Register("ShowZeroSearchResultMessage", typeof(bool), typeof(ExperimentTreeListView));

        public static readonly DependencyProperty EnableCheckBoxSelectionProperty =
            DependencyProperty.Register("EnableCheckBoxSelection", typeof(bool), typeof(ExperimentTreeListView));

        public static readonly RoutedEvent ItemDoubleClickedEvent =
        EventManager.RegisterRoutedEvent("ItemDoubleClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExperimentTreeListView));

        public static readonly DependencyProperty SelectedNodeProperty =
            DependencyProperty.Register("SelectedNode", typeof(object), typeof(ExperimentTreeListView),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectedExperimentProperty =
            DependencyProperty.Register("SelectedExperiment", typeof(object), typeof(ExperimentTreeListView),
                new UIPropertyMetadata(null));

        /// <summary>
        /// OwnerNodes to display. Should be each type of root node containing the experiment tree (User node for current folder, database node for lab).
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            ItemsControl.ItemsSourceProperty.AddOwner(typeof(ExperimentTreeListView));

        #endregion

        #region RESIZING COLUMN

        /// <summary>
        /// Assigning a column subscribes to its PropertyChanged, so the date column follows resizes
        /// of the name column.
        /// </summary>
        public GridViewColumn NameColumn
        {
            get { return m_nameColumn; }
            private set
            {
                m_nameColumn = value;
                ((INotifyPropertyChanged)m_nameColumn).PropertyChanged +=
                    new PropertyChangedEventHandler(
                        (s, e) => { NameColumn_PropertyChanged(s, e); });
            }
        }
        private GridViewColumn m_nameColumn;

        public GridViewColumn DateColumn
        {
            get { return m_dateColumn; }
            private set { m_dateColumn = value; }
        }
        private GridViewColumn m_dateColumn;


        /// <summary>
        /// Stretches the date column to fill the rest of the control. For example, a control 400
        /// wide with a 250 name column gives a 150 date column. Nothing changes if the two columns
        /// already exceed the control width. A NaN (auto) name width makes the result NaN, and the
        /// &gt;= test skips it.
        /// </summary>
        private void ResizeLastColumn()
        {
            if (m_dateColumn != null)
            {
                if (this.ActualWidth < m_nameColumn.Width + m_dateColumn.Width)
                {
                    return;
                }

                double dateColumnWidth = this.ActualWidth - m_nameColumn.Width;
                if (dateColumnWidth >= 0)
                {
                    m_dateColumn.Width = dateColumnWidth;
                }
            }
        }

        /// <summary>
        /// Uses the rendered ActualWidth of the name column. If that is wider than the control, the
        /// name column shrinks to the control width minus 20. For example, a control 300 wide with
        /// a 320 name column gets a name width of 280.
        /// </summary>
        private void NameColumn_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (sender is GridViewColumn && e.PropertyName.Equals("ActualWidth"))
            {
                GridViewColumn nameColumn = sender as GridViewColumn;
                double dateWidth = this.ActualWidth - nameColumn.ActualWidth;
                if (dateWidth >= 0)
                {
                    m_dateColumn.Width = dateWidth;
                }
                else
                {
                    m_nameColumn.Width = this.ActualWidth - 20;
                }

                // Maintain a minimum column width
                if (nameColumn.ActualWidth < 20)
                {
                    // The floor of 20 is applied after the date width is set.
                    m_nameColumn.Width = 20;       // Minimum width for name column
                }
            }
        }
        #endregion

        #region EVENTS HANDLER


        /// <summary>
        /// List/Grid view item double click event.
        /// </summary>
        /// <param name="sender">List item</param>
        /// <param name="args">Event args</param>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            // Only listen for, and trigger, this event if the item is a TreeListViewItem
            if (sender is TreeListViewItem)
            {
                // The event carries no item, so handlers read SelectedNode or SelectedExperiment
                // to find what was double-clicked.
                this.RaiseItemDoubleClickedEvent();
            }
        }

        /// <summary>
        /// Raise ItemDoubleClicked event to the client.
        /// </summary>
        private void RaiseItemDoubleClickedEvent()
        {
            // The source is this control, not the clicked item.
            RoutedEventArgs args = new RoutedEventArgs(ItemDoubleClickedEvent);

            // Raising the event which will be handled  by the Client control
            this.RaiseEvent(args);
        }

        #endregion

    #region PROPERTIES

        /// <summary>
        /// Sets the text to be displayed when showing search results.
        /// </summary>
        public string SearchResultMessage
        {
            get { return (string)this.GetValue(SearchResultMessageProperty); }
            set { this.SetValue(SearchResultMessageProperty, value); }
        }

        /// <summary>
        /// Determines if showing the SearchResultMessage should be shown when there are zero results.
        /// </summary>
        public bool ShowZeroSearchResultMessage
        {
            get { return (bool)this.GetValue(ShowZeroSearchResultMessageProperty); }
            set { this.SetValue(ShowZeroSearchResultMessageProperty, value); }
        }

        /// <summary>
        /// Allows user to select the all node. 
        /// </summary>
        public bool EnableCheckBoxSelection
        {
            get { return (bool)this.GetValue(EnableCheckBoxSelectionProperty); }
            set { this.SetValue(EnableCheckBoxSelectionProperty, value); }
        }


        /// <summary>
        /// ItemDoubleClicked event.
        /// </summary>
        public event RoutedEventHandler ItemDoubleClicked
        {
            add { this.AddHandler(ItemDoubleClickedEvent, value); }
            remove { this.RemoveHandler(ItemDoubleClickedEvent, value); }
        }

        /// <summary>
        /// Property for selected treeview node.
        /// </summary>
        public object SelectedNode
        {
            get { return this.GetValue(SelectedNodeProperty); }
            set { this.SetValue(SelectedNodeProperty, value); }
        }

        /// <summary>
        /// Property for selected treeview Experiment.
        /// </summary>
        public object SelectedExperiment
        {
            get { return this.GetValue(SelectedExperimentProperty); }
            set { this.SetValue(SelectedExperimentProperty, value); }
        }


        /// <summary>
        /// OwnerNodes to display. Should be each type of root node containing the experiment tree (User node for current folder, database node for lab).
        /// </summary>
        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        #endregion

        /// <summary>
        ///     Constructor. Hooks selection, size and load handlers of the contained TreeView.
        /// </summary>
        public ExperimentTreeListView()
        {
            InitializeComponent();

            // SelectedNode takes any selected item. SelectedExperiment comes from the latest
            // snapshot for an experiment node, from the snapshot itself for a snapshot node, and
            // is null otherwise. LatestSnapshotNode must not be null for a DatabaseExperimentNode,
            // or this handler throws.
            this.treeListView.SelectedItemChanged += (s, e) =>
            {
                this.SelectedNode = e.NewValue;
                if (e.NewValue is DatabaseExperimentNode)
                {
                    this.SelectedExperiment = ((DatabaseExperimentNode)e.NewValue).LatestSnapshotNode.ComplianceExperimentInfo;
                }
                else if (e.NewValue is SnapshotNode)
                {
                    this.SelectedExperiment = ((SnapshotNode)e.NewValue).ComplianceExperimentInfo;
                }
                else
                {
                    this.SelectedExperiment = null;
                }
            };

            // Refills the date column on every resize of the control.
            this.SizeChanged += (s, e) => { ResizeLastColumn(); };

            this.Loaded += (s, e) =>
                               {
                                   {
                                       // The template must contain a DockPanel named
                                       // "treeListView_DocKPanel". Without it both columns stay
                                       // null and resizing does nothing.
                                       System.Windows.Controls.DockPanel docPaneltreeListView = treeListView.Template.FindName("treeListView_DocKPanel", treeListView) as DockPanel;
                                       if (docPaneltreeListView != null)
                                       {
                                           // Columns for Name and LastSavedDate
                                           NameColumn = (docPaneltreeListView.Children[0] as GridViewHeaderRowPresenter).Columns[0];
                                           DateColumn = (docPaneltreeListView.Children[0] as GridViewHeaderRowPresenter).Columns[1];
                                       }
                                   }

                                   // Gives the initial fit once the columns are known.
                                   ResizeLastColumn();
                               };
        }
        }
    }
