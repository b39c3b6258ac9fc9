using System.Windows;
using System.Windows.Input;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Module.Reports;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports
{    
    /// <summary>
    /// Interaction logic for ColumnOptionView.xaml
    /// </summary>
    [Export(typeof(ColumnOptionView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ColumnOptionView : Window
    {
        public ColumnOptionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds its view model directly instead of through composition.
        /// </summary>
        public ColumnOptionView(
            IEventAggregator eventAggregator,
            IExperimentService service,
            IExperimentsContainer container)
        {
            InitializeComponent();
            ViewModel = new ColumnOptionViewModel(eventAggregator, service, container);
        }

        /// <summary>
        /// When composed through MEF, this import replaces any view model set earlier.
        /// </summary>
        [Import]
        public ColumnOptionViewModel ViewModel
        {
            get { return this.DataContext as ColumnOptionViewModel; }
            set
            {
                this.DataContext = value;
            }
        }
        private void MainBorder_mouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left mouse button is down, which the XAML handler
            // guarantees.
            this.DragMove();
        }

        public void CloseWindow(bool result)
        {
            // Closes the dialog with this result; valid only when the window was opened with
            // ShowDialog.
            DialogResult = result;
        }
    }
}
