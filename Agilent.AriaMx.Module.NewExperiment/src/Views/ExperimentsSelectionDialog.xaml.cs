/*
 * Modal window wrapping an experiments selection panel. Every property reads or writes through the
 * panel's view model, which the constructor obtains from the service locator. Experiments can be
 * set before the window is shown and read back after OK has set DialogResult to true.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Module.NewExperiment.ViewModels;

namespace Agilent.AriaMx.Module.NewExperiment.Views
{
    /// <summary>
    /// Interaction logic for ExperimentsSelectionDialog.xaml
    /// </summary>
    public partial class ExperimentsSelectionDialog : Window
    {
        public ExperimentsSelectionDialog()
        {
            // Must run first: it creates experimentsSelectionPanel, which the next line
            // dereferences.
            InitializeComponent();
            // The panel in the XAML is not composed by MEF, so it gets its view model here.
            experimentsSelectionPanel.ViewModel = ServiceLocator.Current.GetInstance<ExperimentsSelectionPanelViewModel>();
        }

        /// <summary>
        /// Gets or sets the experiments.
        /// </summary>
        /// <value>
        /// The experiments.
        /// </value>
        public List<ProjectItemData> Experiments
        {
            // Returns a new list on each read, so changing it does not touch the panel; assign
            // Experiments again to apply changes.
            get { return experimentsSelectionPanel.ViewModel.Experiments.ToList(); }
            set
            {
                // Replaces the view model's collection with a copy of the given list; passing null
                // throws from the ObservableCollection constructor.
                experimentsSelectionPanel.ViewModel.Experiments = new ObservableCollection<ProjectItemData>(value);
            }
        }

        public IStorage StorageManager
        {
            get { return experimentsSelectionPanel.ViewModel.StorageManager; }
            set { experimentsSelectionPanel.ViewModel.StorageManager = value; }
        }

        public IEventAggregator EventAggregator
        {
            get { return experimentsSelectionPanel.ViewModel.EventAggregator; }
            set { experimentsSelectionPanel.ViewModel.EventAggregator = value; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
