using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using Microsoft.Win32;
using System.IO;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.CommonControls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for GettingStartedPage.xaml
    /// </summary>
    [ViewExport(RegionName = "GettingStartedPanelRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class GettingStartedPage : UserControl
    {
        /// <summary>
        /// Group names are set right after InitializeComponent, so the radio buttons exist and are
        /// grouped before any Checked trigger can fire.
        /// </summary>
        public GettingStartedPage()
        {
            this.InitializeComponent();
            InitializeGroupName();
        }

        [Import]
        public GettingStartedPageViewModel ViewModel
        {
            private get { return this.DataContext as GettingStartedPageViewModel; }
            set
            {
                DataContext = value;
                // The view model can only reach the dialogs through these delegates, since it
                // holds no reference to the view.
                value.OpenExperimentFunction = ShowOpenExperimentDialog;
                value.OpenDatabaseExperiment = ShowOpenDatabaseDialog;
                // The dispose action clears the delegates and itself, so the view model stops
                // holding references back into this page once it is disposed.
                value.DisposeAction = () => 
                    {
                        ViewModel.OpenExperimentFunction = null;
                        ViewModel.OpenDatabaseExperiment = null;
                        ViewModel.DisposeAction = null;
                    };
            }
        }

        double PreviousPageSize { get; set; }

        /// <summary>
        /// Display open experiment dialog and returns selected experiment id
        /// </summary>
        string ShowOpenExperimentDialog()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = false;
            fileDialog.Filter = StorageData.s_fileDialogExperimentFilter;
            fileDialog.DefaultExt = StorageData.EXPERIMENT_EXT;
            // FilterIndex is 1-based, so this preselects the third entry of the experiment filter
            // string.
            fileDialog.FilterIndex = 3;

            if (fileDialog.ShowDialog() == true)
            {
                string experimentId = fileDialog.FileName;
                // The extension is lowered before comparing, so a name ending in upper case still
                // matches, assuming the constants are lower case.
                string ext = System.IO.Path.GetExtension(experimentId).ToLower();
                if (ext == StorageData.EXPERIMENT_EXT || ext == StorageData.PROJECT_EXT)
                {
                    return experimentId;
                }
                else
                {
                    this.ShowErrorMessageBox(LocalizationManager.GetLocalizedString("FileTypeNotRecognized"));
                }
            }
            // Null means either that the dialog was cancelled or that the file type was rejected;
            // callers cannot tell which.
            return null;
        }

        /// <summary>
        /// Display open database dialog and returns selected experiment id
        /// </summary>
        string ShowOpenDatabaseDialog()
        {
            // The cast relies on the registered IFileOpenDialog being a Window; if it is not,
            // fileDialog is null and the next line throws.
            Window fileDialog = ServiceLocator.Current.GetInstance<IFileOpenDialog>() as Window;
            fileDialog.Owner = Application.Current.MainWindow;
            fileDialog.Title = LocalizationManager.BrowseDatabaseTitle;
            IFileOpenDialog openDialog = (IFileOpenDialog)fileDialog;
            openDialog.ExperimentInfoCollection = ViewModel.ExperimentInfoCollection;
            fileDialog.ShowDialog();
            if (fileDialog.DialogResult == true)
            {
                // A dialog accepted with nothing selected still returns null, just as a cancel
                // does.
                if (openDialog.SelectedExperimentInfo != null)
                {
                    ViewModel.SelectedExperimentInfo = openDialog.SelectedExperimentInfo;
                    return openDialog.SelectedExperimentInfo.ExperimentId;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the corrected gettingStartedRightPanelGrid hight.
        /// </summary>
        private double GetAdjustedGridHeight()
        {
            return gettingStartedRightPanelGrid.ActualHeight + 30; //30 for top margin padding
        }

        /// <summary>
        /// Sets the name of the group.
        /// </summary>
        private void InitializeGroupName()
        {
            // The experiment key is added to each group name so that radio buttons on pages for
            // different experiments never join the same group.
            IExperimentService expService = ServiceLocator.Current.GetInstance<IExperimentService>();

            // HeaderGroup is for gathering Header Options controls in a group for left panel.
            // ContentGroup is for getting Content Options controls in a group for left panel.

            // HeaderGroup corresponds to Experiment Information header text
            string groupName = string.Format("GettingStartedHeaderGroup_{0}", expService.SelectedExperimentKey);
            newExperimentRadioButton.GroupName = groupName;
            newProjectRadioButton.GroupName = groupName;
            savedExperimentRadioButton.GroupName = groupName;

            // ContentGroup corresponds to Experiment Information Content
            groupName = string.Format("GettingStartedContentGroup_{0}", expService.SelectedExperimentKey);
            experimentTypesRadioButton.GroupName = groupName;
            myTemplatesRadioButton.GroupName = groupName;
            meaRadioButton.GroupName = groupName;
            recentlyOpenedRadioButton.GroupName = groupName;
            importFromLimsFileRadioButton.GroupName = groupName;
        }

        /// <summary>
        /// Focuses on selected radio button.
        /// </summary>
        void SetFocusOnSelectedRadioButton()
        {
            // The checks stop at the first checked button; if none of the four is checked, focus
            // stays where it was.
            if (experimentTypesRadioButton.IsChecked == true)
            {
                experimentTypesRadioButton.Focus();
            }
            else if (myTemplatesRadioButton.IsChecked == true)
            {
                myTemplatesRadioButton.Focus();
            }
            else if (meaRadioButton.IsChecked == true)
            {
                meaRadioButton.Focus();
            }
            else if (recentlyOpenedRadioButton.IsChecked == true)
            {
                recentlyOpenedRadioButton.Focus();
            }
        }

        /// <summary>
        /// Grid_SizeChanged event handler.
        /// To adjust rightInnerPanelGridTranslateTransform while resizing the getting GettingStartedPage.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 'y' axis ratio of rightInnerPanelGridTranslateTransform and previously rendered GettingStartedPage
            double previousRenderedRatio = rightInnerPanelGridTranslateTransform.Y / PreviousPageSize;

            // The ratio is computed before PreviousPageSize is updated below. While Y is zero the
            // page is still on the first section, or in the first layout pass where
            // PreviousPageSize is 0 and the ratio is NaN, so no animation runs.
            if(rightInnerPanelGridTranslateTransform.Y != 0)
            {
                // To avoid the animation on the first rendering
                Storyboard animationSB = (Storyboard)Resources["animationStoryBoard"];
                DoubleAnimationUsingKeyFrames anim = (DoubleAnimationUsingKeyFrames)animationSB.Children[0];
                // Adjust the offset of the inner panel based on current height of Getting started page
                anim.KeyFrames[0].Value = previousRenderedRatio * GetAdjustedGridHeight();
                animationSB.Begin();
            }

            // rightInnerPanelGridTranslateTransform adjusted based on state header group and corrected size of parent Grid i.e., gettingStartedRightPanelGrid
            templateContentControlTranslateTransform.Y = GetAdjustedGridHeight();
            // Each content section sits one adjusted height below the last, so section n is n
            // heights down. Its matching Nav key frame below must be the negative of that offset
            // so the section lands at the top.
            newProjectContentControlTranslateTransform.Y = GetAdjustedGridHeight() * 2;
            recentlyOpenedContentControlTranslateTransform.Y = GetAdjustedGridHeight() * 3;
            importFromLimsFileControlTranslateTransform.Y = GetAdjustedGridHeight() * 4;

            // Translate coordinates of state header groups based on corrected height of parent Grid i.e., gettingStartedRightPanelGrid
            NavToTemplateOrigin.Value = -GetAdjustedGridHeight();
            NavToComponentOrigin.Value = -(GetAdjustedGridHeight() * 2);
            NavToRecentlyOpenedOrigin.Value = -(GetAdjustedGridHeight() * 3);
            NavToImportFromLimsFileOrigin.Value = -(GetAdjustedGridHeight() * 4);

            // This stores the adjusted height, which includes the 30 margin, so the next ratio is
            // computed in the same units as the offsets.
            PreviousPageSize = GetAdjustedGridHeight();
        }

        /// <summary>
        /// Loaded event handler.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocusOnSelectedRadioButton();
            // The help state changes only when the previous state was the home page string and the
            // home page is visible.
            if (ViewModel.IsHomePageVisible && HelpProvider.GetPreviousState() == "HomePage")
            {
                HelpProvider.SetState(Pages.GettingStarted);
            }
        }

        /// <summary>
        /// VisibleChanged event handler.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This keeps the view model's visibility flag in step with the control, including when
            // it is hidden.
            ViewModel.IsViewVisible = (bool)e.NewValue;
        }
    }
}
