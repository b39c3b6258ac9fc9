/*
 * Code-behind for the view exported to the "Sample" region, holding its SampleInformationViewModel
 * as DataContext. Setting the view model hooks this view's Cleanup into the model's CleanupAction.
 * When the model invokes that action, the view releases the model and clears the validation error
 * flags on six text boxes. Text changes in the two quality-method boxes enable or disable their
 * validators based on the selected sample's quality result, then push the text to the binding
 * source.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports.Rdml
{
    /// <summary>
    /// Interaction logic for SampleInformationView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "Sample")]
    public partial class SampleInformationView : UserControl
    {
        public SampleInformationView()
        {
            InitializeComponent();
        }

        [Import]
        public SampleInformationViewModel ViewModel
        {
            get { return DataContext as SampleInformationViewModel; }
            set
            {
                // Unhook the outgoing model first so it can no longer call back into this view
                // after it is replaced.
                if (ViewModel != null)
                {
                    ViewModel.CleanupAction = null;
                }

                DataContext = value;

                if (ViewModel != null)
                {
                    ViewModel.CleanupAction = Cleanup;
                }
            }
        }

        private void Cleanup()
        {
            // Assigning null goes through the setter, which detaches CleanupAction before
            // DataContext is cleared.
            ViewModel = null;
            ValidationBehavior.ClearHasErrorProperty(rNAQualityMethodTextBox);
            ValidationBehavior.ClearHasErrorProperty(rNAResultTextBox);
            ValidationBehavior.ClearHasErrorProperty(templateRnaQuantityTextBox);
            ValidationBehavior.ClearHasErrorProperty(dNAQualityMethodTextBox);
            ValidationBehavior.ClearHasErrorProperty(dNAQualityResultTextBox);
            ValidationBehavior.ClearHasErrorProperty(dNAQuantityTextBox);
        }

        private void RNAQualityMethod_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel != null && ViewModel.SelectedSample != null)
            {
                // The method validator is enabled only when the RNA quality result is above zero,
                // so a result of 0 leaves the method box unvalidated. UpdateSource then re-runs
                // validation with the new enabled state.
                RNAQualityMethodValidator.IsEnabled = ViewModel.SelectedSample.TemplateRNAQuality.Result > 0;
                rNAQualityMethodTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        private void DNAQualityMethod_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel != null && ViewModel.SelectedSample != null)
            {
                // Same rule as for RNA: the method is validated only when the DNA quality result
                // is greater than zero.
                DNAQualityMethodValidator.IsEnabled = ViewModel.SelectedSample.TemplateDNAQuality.Result > 0;
                dNAQualityMethodTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
    }
}
