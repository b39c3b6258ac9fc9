namespace Agilent.AriaMx.Module.Reports
{
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Interaction logic for ResultsConfigurationPanel.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class ResultsConfigurationPanel : UserControl
    {
        /// <summary>
        /// Default constructor for the ResultsConfigurationPanel class.
        ///  Initializes a new instance of the ResultsConfigurationPanel class.
        /// </summary>
        public ResultsConfigurationPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the DataContext for this View.
        /// </summary>
        [Import]
        public ResultsConfigurationViewModel ViewModel
        {
            get
            {
                // Returns null when the DataContext is not a ResultsConfigurationViewModel.
                return this.DataContext as ResultsConfigurationViewModel;
            }

            set
            {
                // Setting null, as GenerateReportView cleanup does, unbinds the panel from its
                // view model.
                this.DataContext = value;
            }
        }
    }
}
