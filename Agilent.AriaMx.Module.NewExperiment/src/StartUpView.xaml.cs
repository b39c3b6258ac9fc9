/*
 * Code-behind for the start-up view of a new experiment, with the imported view model as
 * DataContext. Double-clicking an experiment type runs the view model's create command. If the
 * command can't run, it reports a blank name and puts focus back in the name box. Edits in the
 * name box set the text colour and pass at most 90 characters to ExperimentName.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.NewExperiment
{
    [PartCreationPolicy(CreationPolicy.NonShared), ViewExport(RegionName = "NewExperimentRegion")]
    public partial class StartUpView : UserControl
    {
        [Import]
        public StartUpViewModel ViewModel
        {
            // Reads back whatever DataContext holds, which is null if the DataContext is not a
            // StartUpViewModel.
            private get
            {
                return DataContext as StartUpViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        public StartUpView()
        {
            InitializeComponent();
        }

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a click whose original element carries an ExperimentType as DataContext creates
            // an experiment; clicks on other parts of the list do nothing.
            var expType = (e.OriginalSource as FrameworkElement).DataContext as ExperimentType;

            if (expType != null)
            {
                // CanExecute and Execute both get null, so the command works from view model state
                // and not from the clicked type.
                if (ViewModel.CreateExperimentCommand.CanExecute(null))
                {
                    ViewModel.CreateExperimentCommand.Execute(null);
                }
                else
                {
                    this.ShowMessageBox(LocalizationManager.GetLocalizedString("BlankExperimentNameError"), LocalizationManager.Title, 
                        MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    newExperimentNameTextBox.Focus();
                }
            }
        }


        #region Prevent ListBox drag and drop

        private void ListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button press as handled keeps the ListBox from starting a drag.
            e.Handled = true;
        }
        #endregion

        private void ExperimentName_GotMouseCapture(object sender, MouseEventArgs e)
        {
            newExperimentNameTextBox.SelectAll();
            // After the user clicks into the box the flag is false, so later edits are no longer
            // painted gray.
            ViewModel.IsPreferenceExperimentName = false;
        }

        private void ExperimentName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel.IsPreferenceExperimentName == false)
            {
                // Black is set for any length except 12 and 13; at those two lengths the previous
                // colour stays.
                if(newExperimentNameTextBox.Text.Length < 12 || newExperimentNameTextBox.Text.Length > 13)
                {
                    newExperimentNameTextBox.Foreground = Brushes.Black;
                }
            }
            if (ViewModel.IsPreferenceExperimentName == true)
            {
                    newExperimentNameTextBox.Foreground = Brushes.Gray;
            }
            // Example: 95 typed characters give the view model the first 90 and put the caret at
            // position 90.
            if ((newExperimentNameTextBox.Text.Length) > 90)
            {
                ViewModel.ExperimentName = newExperimentNameTextBox.Text.Substring(0, 90);
                newExperimentNameTextBox.Select(90, 0);
            }
            else
            {
                ViewModel.ExperimentName = newExperimentNameTextBox.Text;
            }
        }

    }
}
