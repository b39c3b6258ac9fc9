/*
 * Modal window, exported through MEF as IFileOpenDialog, that lets the user pick one experiment
 * from a hierarchical grid and reports the choice through DialogResult and SelectedExperimentInfo.
 * Callers hand in experiments via ExperimentInfoCollection, which goes straight to the imported
 * OpenFileViewModel. That view model flattens the experiments into grid rows, runs keyword
 * searches and decides whether opening is allowed. The Open button closes with true, and so does a
 * double-click when the view model allows opening; Cancel closes with false.
 */
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Windows;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.MainMenu
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IFileOpenDialog))]
    /// <summary>
    /// Interaction logic for FileOpenDialog.xaml
    /// </summary>
    public partial class FileOpenDialog : Window, IFileOpenDialog
    {
        #region Properties ////////////////////////////////////////////////////

        /// <summary>
        /// The IFileOpenDialog members all read this property, which only casts DataContext, so the
        /// import must have run before they are used.
        /// </summary>
        [Import]
        public OpenFileViewModel ViewModel
        {
            get
            {
                return DataContext as OpenFileViewModel;
            }

            set
            {
                DataContext = value;
            }
        }

        #endregion Properties /////////////////////////////////////////////////

        #region Constructors //////////////////////////////////////////////////

        /// <summary>
        /// Initializes a new instance of the <see cref="FileOpenDialog"/> class.
        /// </summary>
        public FileOpenDialog()
        {
            InitializeComponent();
            // Keywords from the search box go to the view model's search, which sets the no-result
            // message, and the event is then marked handled.
            this.searchTxtBox.OnSearch += (s, e) =>
            {
                SearchTextEventArgs eventArgs = e as SearchTextEventArgs;
                ViewModel.SearchFiles(eventArgs.Keyword);
                e.Handled = true;
            };
        }

        #endregion //Constructors

        #region Event Handlers ////////////////////////////////////////////////
        private void openBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ExperimentTreeListView_ItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            // A double-click only closes the window while the view model has a selected
            // experiment, so double-clicking without a selection leaves the dialog open.
            if (ViewModel.IsOpenEnabled)
            {
                DialogResult = true;
                Close();
            }
        }
        #endregion Event Handlers /////////////////////////////////////////////

        #region IFileOpenDialog Members ///////////////////////////////////////

        public ObservableCollection<Infrastructure.ComplianceExperimentInfo> ExperimentInfoCollection
        {
            get
            {
                return ViewModel.ExperimentInfoCollection;
            }
            set
            {
                // Assigning a different collection instance makes the view model rebuild its
                // flattened grid rows, while reassigning the same instance changes nothing.
                ViewModel.ExperimentInfoCollection = value;
            }
        }

        public Infrastructure.ComplianceExperimentInfo SelectedExperimentInfo
        {
            get
            {
                // Read-only here. It is null when nothing is selected, which is exactly when
                // IsOpenEnabled is false.
                return ViewModel.SelectedExperimentInfo;
            }
        }

        #endregion IFileOpenDialog Members
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Apply default sort
            hierarchicalExperimentDataGrid.ApplyDefaultSort();
        }

        private void HierarchicalExperimentDataGrid_ItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            // This follows the same rule as the tree list view's double-click: the window closes
            // with true only while opening is enabled.
            if (ViewModel.IsOpenEnabled)
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
