/*
 * Code-behind for the view exported to the "Target" region, using the same view-model wiring as
 * the sample view. The model's CleanupAction releases the model and clears the error flags on five
 * text boxes. The text-change handlers tie validators together: company and order number each
 * become required once the other is filled, and the sequence is validated only while a three-prime
 * or five-prime tag is present. After changing a validator's state, each handler forces the
 * partner box's binding to update so its validation re-runs at once.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Reports.ViewModels;

namespace Agilent.AriaMx.Module.Reports.Rdml
{
    /// <summary>
    /// Interaction logic for TargetInformationView.xaml
    /// </summary>
    [ViewExport(RegionName = "Target")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TargetInformationView : UserControl
    {
        public TargetInformationView()
        {
            InitializeComponent();
        }

        [Import]
        public TargetInformationViewModel ViewModel
        {
            get { return DataContext as TargetInformationViewModel; }
            set
            {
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
            // Assigning null detaches CleanupAction through the setter before the error flags are
            // reset.
            ViewModel = null;
            ValidationBehavior.ClearHasErrorProperty(threePrimeTagTextBox);
            ValidationBehavior.ClearHasErrorProperty(fivePrimeTagTextBox);
            ValidationBehavior.ClearHasErrorProperty(sequenceTextBox);
            ValidationBehavior.ClearHasErrorProperty(companyTextBox);
            ValidationBehavior.ClearHasErrorProperty(orderNumberTextBox);
        }

        private void CompanyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing a company while the order number is empty enables and re-runs the
            // order-number validator, which flags the empty box. The company validator is then
            // recomputed from the order number text, so both rules reflect the current pair.
            OrderNumberValidator.IsEnabled = !string.IsNullOrEmpty(companyTextBox.Text);
            orderNumberTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            CompanyValidator.IsEnabled = !string.IsNullOrEmpty(orderNumberTextBox.Text);

        }

        private void OrderNumberTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Mirror of the company handler. Filling the order number makes company required and
            // re-validates the company box at once.
            CompanyValidator.IsEnabled = !string.IsNullOrEmpty(orderNumberTextBox.Text);
            companyTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            OrderNumberValidator.IsEnabled = !string.IsNullOrEmpty(companyTextBox.Text);
        }

        private void ThreePrimeTagTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Either tag being non-empty enables sequence validation, and clearing both tags turns
            // it off. Updating the sequence source then raises or clears its error to match.
            SequenceValidator.IsEnabled = !string.IsNullOrEmpty(threePrimeTagTextBox.Text) || !string.IsNullOrEmpty(fivePrimeTagTextBox.Text);
            sequenceTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void FivePrimeTagTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SequenceValidator.IsEnabled = !string.IsNullOrEmpty(fivePrimeTagTextBox.Text) || !string.IsNullOrEmpty(threePrimeTagTextBox.Text);
            sequenceTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

    }
}
