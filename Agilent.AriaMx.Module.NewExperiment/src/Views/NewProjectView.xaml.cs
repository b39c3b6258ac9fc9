/*
 * Code-behind for the new-project view. MEF imports its view model, which becomes the DataContext
 * and gets this view's message box callbacks. MEF also imports an ExperimentsSelectionPanel, which
 * is placed in a content control. On Loaded, the view model is handed the panel view model's
 * Experiments. Name box edits set the text colour and pass at most 90 characters to
 * ExperimentName.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.NewExperiment.ViewModels;

namespace Agilent.AriaMx.Module.NewExperiment.Views
{
    [PartCreationPolicy(CreationPolicy.NonShared), ViewExport(RegionName = "NewProjectRegion")]
    public partial class NewProjectView : UserControl
    {
        /// <summary>
        /// Only the getter is private; the view model arrives as DataContext through the import, and
        /// the setter hands it the message boxes of this view.
        /// </summary>
        [Import]
        public NewProjectViewModel ViewModel
        {
            private get
            {
                return DataContext as NewProjectViewModel;
            }
            set
            {
                DataContext = value;
                value.ShowMessageBoxFunc = (message, caption, button, icon) => this.ShowMessageBox(message, caption, button, icon);
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
            }
        }

        [Import]
        public ExperimentsSelectionPanel ExperimentsSelectionPanel
        {
            // Returns null if the content control holds anything other than an
            // ExperimentsSelectionPanel.
            private get
            {
                return experimentsPanelContentControl.Content as ExperimentsSelectionPanel;
            }
            set
            {
                experimentsPanelContentControl.Content = value;
            }
        }

        public NewProjectView()
        {
            InitializeComponent();
        }

        private void ExperimentName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel.IsPreferenceExperimentName == false)
            {
                // Black is set for any length other than 12; at exactly 12 characters the previous
                // colour stays.
                if (ExperimentName.Text.Length < 12 || ExperimentName.Text.Length > 12)
                {
                    ExperimentName.Foreground = Brushes.Black;
                }
            }
            if (ViewModel.IsPreferenceExperimentName == true)
            {
                ExperimentName.Foreground = Brushes.Gray;
            }
            // Example: 100 characters give the view model the first 90, with the caret placed at
            // position 90.
            if ((ExperimentName.Text.Length) > 90)
            {
                ViewModel.ExperimentName = ExperimentName.Text.Substring(0, 90);
                ExperimentName.Select(90, 0);
            }
            else
            {
                ViewModel.ExperimentName = ExperimentName.Text;
            }
        }

        private void ExperimentName_GotMouseCapture(object sender, MouseEventArgs e)
        {
            ExperimentName.SelectAll();
            // Clicking into the box selects its text and clears the flag, so later edits are
            // painted black rather than gray.
            ViewModel.IsPreferenceExperimentName = false;
        }

        private void NewProjectView_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, so it relies on both the view model and the panel imports having
            // been set by then.
            ViewModel.Experiments = this.ExperimentsSelectionPanel.ViewModel.Experiments;
        }

    }
}
