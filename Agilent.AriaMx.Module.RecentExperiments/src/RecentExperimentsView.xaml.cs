/*
 * Builds the recent-experiment lists for the view and links them to the imported view model. When
 * MEF assigns ViewModel, the setter makes it the DataContext, hands it three callbacks (error box,
 * list refresh, event unsubscribe) and creates the list controls. In compliance mode two
 * RecentExperimentsViewControl instances are placed in the file-system and database borders.
 * Otherwise a single control goes into mainGrid. Double-clicks on any list run the view model's
 * open command, and radio-button clicks rearrange the rows so one or both compliance lists are
 * shown.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.RecentExperiments
{
    /// <summary>
    /// Interaction logic for RecentExperimentsView
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), ViewExport(RegionName = "RecentExperimentsRegion")]
    public partial class RecentExperimentsView : UserControl
    {
        /// <summary>
        /// In compliance mode only the two cfr controls are created and recentExpViewControl stays
        /// null; otherwise only recentExpViewControl exists. The methods below pick which fields to
        /// use by the same compliance flag, so they never touch the null ones.
        /// </summary>
        RecentExperimentsViewControl cfrFilesystemControl;
        RecentExperimentsViewControl cfrDatabaseControl;
        RecentExperimentsViewControl recentExpViewControl;

        #region Con'tor

        public RecentExperimentsView()
        {
            InitializeComponent();
        }

        #endregion Con'tor

        #region Prop

        /// <summary>
        /// Gets or sets the imported view model, kept as DataContext; setting it builds the lists.
        /// </summary>
        [Import]
        public RecentExperimentsViewModel ViewModel
        {
            // Yields null until the import has set a RecentExperimentsViewModel as DataContext.
            get { return this.DataContext as RecentExperimentsViewModel; }
            set
            {
                // DataContext must be set before the grids are built, because the compliance
                // controls copy DataContext when they are created. The value must be non-null,
                // since the next lines dereference it.
                DataContext = value;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                value.RefreshListViewAction = RefreshListView;
                value.UnsubscribeViewEvents = UnsubscribeDataGridWidthChangeEvents;
                // InitializeComponent has already run in the constructor, so fileSystemBorder,
                // databaseBorder and mainGrid exist by the time the lists are attached to them.
                CreateRecentExperimentDataGrid();
            }
        } 

        #endregion Prop

        #region Methods

        /// <summary>
        /// Invoked by the view model through its UnsubscribeViewEvents delegate during teardown; it
        /// forwards to whichever controls were built for the current mode.
        /// </summary>
        private void UnsubscribeDataGridWidthChangeEvents()
        {
            if (ViewModel.IsComplianceMode)
            {
                cfrFilesystemControl.UnsubscribeDataGridWidthChangeEvents();
                cfrDatabaseControl.UnsubscribeDataGridWidthChangeEvents();
            }
            else
            {
                recentExpViewControl.UnsubscribeDataGridWidthChangeEvents();
            }
        }

        /// <summary>
        /// Invoked by the view model through RefreshListViewAction; in compliance mode both lists
        /// are refreshed, whatever ViewMode currently hides.
        /// </summary>
        private void RefreshListView()
        {
            if(ViewModel.IsComplianceMode)
            {
                cfrFilesystemControl.RefreshListView();
                cfrDatabaseControl.RefreshListView();
            }
            else
            {
                recentExpViewControl.RefreshListView();
            }
            
        }

        /// <summary>
        /// Acts only when the element under the click carries an ExperimentFileInfo, so clicks on
        /// headers or empty space do nothing. The command gets no parameter and reads the selection
        /// from the view model, which the TwoWay selection binding has already updated.
        /// </summary>
        private void recentlyOpenedDataGrid_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            ExperimentFileInfo experimentFileInfo = ((FrameworkElement)e.OriginalSource).DataContext as ExperimentFileInfo;
            if (experimentFileInfo != null)
            {
                ViewModel.OpenRecentExperimentCommand.Execute(null);
            }
        }

        #endregion Methods

        /// <summary>
        /// Reads ViewModel.ViewMode rather than the sender, so it relies on the view model's
        /// ViewMode already matching the clicked button.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            UpdateViewMode();
        }

        /// <summary>
        /// Rows 0 and 2 hold the file-system and database lists, and row 1 holds the splitter. For
        /// Both, each list row gets 1* with a 50-pixel minimum so the splitter cannot squeeze
        /// either list away. For a single list, the hidden row becomes Auto with MinHeight 0 so its
        /// collapsed border takes no space, and the other row gets all the height. An unknown mode
        /// leaves the layout untouched.
        /// </summary>
        private void UpdateViewMode()
        {
            switch (ViewModel.ViewMode)
            {
                case ViewMode.Both:
                    cfrGridPanel.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    cfrGridPanel.RowDefinitions[1].Height = GridLength.Auto;
                    cfrGridPanel.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
                    cfrGridPanel.RowDefinitions[0].MinHeight = 50;
                    cfrGridPanel.RowDefinitions[2].MinHeight = 50;
                    databaseBorder.Visibility = Visibility.Visible;
                    gridSplitter.Visibility = Visibility.Visible;
                    fileSystemBorder.Visibility = Visibility.Visible;
                    break;
                case ViewMode.Database:
                    cfrGridPanel.RowDefinitions[0].Height = GridLength.Auto;
                    cfrGridPanel.RowDefinitions[1].Height = GridLength.Auto;
                    cfrGridPanel.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
                    cfrGridPanel.RowDefinitions[0].MinHeight = 0;
                    cfrGridPanel.RowDefinitions[2].MinHeight = 0;
                    fileSystemBorder.Visibility = Visibility.Collapsed;
                    gridSplitter.Visibility = Visibility.Collapsed;
                    databaseBorder.Visibility = Visibility.Visible;
                    break;
                case ViewMode.FileSystem:
                    cfrGridPanel.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    cfrGridPanel.RowDefinitions[1].Height = GridLength.Auto;
                    cfrGridPanel.RowDefinitions[2].Height = GridLength.Auto;
                    cfrGridPanel.RowDefinitions[0].MinHeight = 0;
                    cfrGridPanel.RowDefinitions[2].MinHeight = 0;
                    fileSystemBorder.Visibility = Visibility.Visible;
                    gridSplitter.Visibility = Visibility.Collapsed;
                    databaseBorder.Visibility = Visibility.Collapsed;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Compliance mode creates two lists. The file-system list is bound to RecentExperiments
        /// and SelectedExperiment, and the database list to DatabaseRecentExperiments and
        /// SelectedDatabaseExperiment. Any other mode creates one list bound to the file-system
        /// properties.
        /// </summary>
        private void CreateRecentExperimentDataGrid()
        {
            if(ApplicationConfigurations.InComplianceMode)
            {
                cfrFilesystemControl = new RecentExperimentsViewControl();
                fileSystemBorder.Child = cfrFilesystemControl;
                cfrFilesystemControl.RecentExperimentViewHeader = LocalizationManager.FileSystemButton;
                cfrFilesystemControl.DataContext = DataContext;
                cfrFilesystemControl.VerticalAlignment = VerticalAlignment.Stretch;
                cfrFilesystemControl.ExperimentDoubleClicked += recentlyOpenedDataGrid_MouseDoubleClick;

                // TwoWay with PropertyChanged pushes a row selection into the view model at once;
                // the view model then clears the other list's selection, so at most one list shows
                // a selected row.
                System.Windows.Data.Binding selectedExperimentBinding = new System.Windows.Data.Binding("SelectedExperiment");
                selectedExperimentBinding.Mode = BindingMode.TwoWay;
                selectedExperimentBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                cfrFilesystemControl.SetBinding(RecentExperimentsViewControl.SelectedExperimentProperty, selectedExperimentBinding);

                System.Windows.Data.Binding recentExperimentsBinding = new System.Windows.Data.Binding("RecentExperiments");
                // IsAsync reads the property off the UI thread; RecentExperiments builds a new
                // read-only wrapper on each read.
                recentExperimentsBinding.IsAsync = true;
                cfrFilesystemControl.SetBinding(RecentExperimentsViewControl.ItemsSourceProperty, recentExperimentsBinding);

                cfrDatabaseControl = new RecentExperimentsViewControl();
                cfrDatabaseControl.RecentExperimentViewHeader = LocalizationManager.DatabaseButton;
                databaseBorder.Child = cfrDatabaseControl;
                cfrDatabaseControl.DataContext = DataContext;
                cfrDatabaseControl.VerticalAlignment = VerticalAlignment.Stretch;
                cfrDatabaseControl.ExperimentDoubleClicked += recentlyOpenedDataGrid_MouseDoubleClick;

                System.Windows.Data.Binding selectedDatabaseExperimentBinding = new System.Windows.Data.Binding("SelectedDatabaseExperiment");
                selectedDatabaseExperimentBinding.Mode = BindingMode.TwoWay;
                selectedDatabaseExperimentBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                cfrDatabaseControl.SetBinding(RecentExperimentsViewControl.SelectedExperimentProperty, selectedDatabaseExperimentBinding);

                System.Windows.Data.Binding DatabaseRecentExperimentsBinding = new System.Windows.Data.Binding("DatabaseRecentExperiments");
                // The database list gets the same asynchronous read for DatabaseRecentExperiments,
                // whose whole collection is replaced on reload.
                DatabaseRecentExperimentsBinding.IsAsync=true;
                DatabaseRecentExperimentsBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                cfrDatabaseControl.SetBinding(RecentExperimentsViewControl.ItemsSourceProperty, DatabaseRecentExperimentsBinding);

            }
            else
            {
                recentExpViewControl = new RecentExperimentsViewControl();
                // Unlike the compliance lists, this control sits directly in mainGrid (row 1,
                // spanning three columns) and inherits the view's DataContext through the tree
                // instead of being given one.
                mainGrid.Children.Add(recentExpViewControl);
                Grid.SetRow(recentExpViewControl, 1);
                Grid.SetColumnSpan(recentExpViewControl, 3);
                recentExpViewControl.VerticalAlignment = VerticalAlignment.Stretch;
                recentExpViewControl.ExperimentDoubleClicked += recentlyOpenedDataGrid_MouseDoubleClick;

                System.Windows.Data.Binding selectedExperimentBinding = new System.Windows.Data.Binding("SelectedExperiment");
                selectedExperimentBinding.Mode = BindingMode.TwoWay;
                selectedExperimentBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                recentExpViewControl.SetBinding(RecentExperimentsViewControl.SelectedExperimentProperty, selectedExperimentBinding);

                System.Windows.Data.Binding recentExperimentsBinding = new System.Windows.Data.Binding("RecentExperiments");
                recentExperimentsBinding.IsAsync = true;
                recentExpViewControl.SetBinding(RecentExperimentsViewControl.ItemsSourceProperty, recentExperimentsBinding);
            }
        }
    }
}
