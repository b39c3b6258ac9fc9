/*
 * Code-behind for a WPF view that hosts the open experiments as tabs, along with the home page,
 * notifications and help. When the view model is imported, its setter hands the view model
 * delegates, so view-model commands can open dialogs, pick files and keep the tab order in step.
 * Dragging a tab onto another reorders them. Once that happens, m_tabIndexKey holds experiment
 * keys in displayed order and isSwapTab stays set, and adding or closing experiments updates that
 * list. Dropping on the close button maps the drop's X position to a tab slot and closes that
 * experiment. Files dropped on a tab load the first file, as does a file path passed on the
 * command line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using System.Windows.Input;
using System.Collections.Generic;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.ServiceLocation;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;

using Agilent.AriaMx.Module.Communication.Views;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for Experiments.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "MainContentRegion")]
    public partial class Experiments : UserControl
    {
        /// <summary>
        /// True only while DoDragDrop runs for a dragged tab; CloseButton_Drop ignores drops while
        /// it is set, so a tab drag that ends on the close button does not close anything.
        /// </summary>
        private bool m_dragging = false;
        /// <summary>
        /// Set after the first drag reorder; from then on the tab display order can differ from
        /// ViewModel.Experiments order, and m_tabIndexKey is the only record of it. Cleared when a
        /// close leaves at most one experiment.
        /// </summary>
        private bool isSwapTab = false;
        /// <summary>
        /// Captured when the tab control loads and used to push the selected experiment back into
        /// it; null before that.
        /// </summary>
        private TabControl m_control = null;
        /// <summary>
        /// Experiment keys in displayed tab order, so entry i names the experiment in tab i. It is
        /// only kept current while isSwapTab is set, and is otherwise rebuilt from the view model
        /// on demand.
        /// </summary>
        private List<string> m_tabIndexKey = new List<string>();

        public Experiments()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Besides setting the DataContext, the setter wires every view-model action and function
        /// to a method here, so it must run before any of those commands fire. A null value would
        /// throw at the first delegate assignment.
        /// </summary>
        [Import]
        public ExperimentsViewModel ViewModel
        {
            get
            {
                return this.DataContext as ExperimentsViewModel;
            }
            set
            {
                this.DataContext = value;
                value.OpenInstrumentExplorerAction = OpenInstrumentExplorer;
                value.OpenOpticsConfigurationAction = OpenOpticsConfiguration;
                value.OpenPreferenceAction = OpenPreferenceDialog;
                value.OpenQualificationAction = OpenQualificationDialog;
                value.OpenAnalysisTermSettingAction = OpenAnalysisTermSettingDialog;
                value.DropFilesAction = DropFiles;
                value.SelectedExperimentChangedAction = SelectedExperimentChanged;
                value.AddExperimentAction = AddExperiment;
                value.CloseExperimentAction = CloseExperiment;
                value.SelectExperimentFileFunc = SelectExperimentFile;
                value.ShowErrorMessageAction = message => ExtensionsMethod.ShowErrorMessageBox(this, message);
                // The home page is the view registered for HomePageRegion, placed directly into
                // the content control rather than into a region.
                homePageContentControl.Content = ServiceLocator.Current.GetInstance<AutoPopulateExportedViewsBehavior>().GetRegisteredView("HomePageRegion");
                // The home page opens at start when its configuration asks for it.
                var homePage = homePageContentControl.Content as HomePage;
                if (homePage != null && homePage.ViewModel.IsHomePageShowOnStartUp)
                {
                    value.OpenHomePageCommand.Execute(null);
                }
            }
        }

        [Import]
        public IInstrumentExplorerDialog InstrumentExplorerDialog { get; set; }

        /// <summary>
        /// Maps an X coordinate to a tab slot. The first slot runs up to 350, and each later slot
        /// is 120 wide, for five slots in all. For example, X = 500 falls in the 470–590 band and
        /// gives 2; X = 900 gives -1, meaning no tab.
        /// </summary>
        public int CheckTabIndex(Point MousePosition)
        {
            if (MousePosition.X <= 350)
            {
                return 0;
            }
            else if (MousePosition.X <= 470)
            {
                return 1;
            }
            else if (MousePosition.X <= 590)
            {
                return 2;
            }
            else if (MousePosition.X <= 710)
            {
                return 3;
            }
            else if (MousePosition.X <= 830)
            {
                return 4;
            }
            return -1;
        }

        #region methods

        /// <summary>
        /// Mode is set before showing because the same imported dialog instance is reused for every
        /// mode. The owner is assigned only on first use.
        /// </summary>
        private void OpenInstrumentExplorerDialog(InstrumentExplorerMode mode)
        {
            InstrumentExplorerDialog.Mode = mode;
            if (InstrumentExplorerDialog.Owner == null)
            {
                InstrumentExplorerDialog.Owner = System.Windows.Application.Current.MainWindow;
            }
            InstrumentExplorerDialog.ShowDialog();
        }

        private void OpenOpticsConfigurationDialog()
        {
            var dialog = new OpticsConfigurationView();
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.ShowDialog();
        }
        private void OpenQualificationDialog()
        {
            // The implementation registered for the interface is shown only if it is a Window;
            // otherwise the call does nothing.
            var dialog = ServiceLocator.Current.GetInstance<IQualificationDialog>() as Window;
            if (dialog == null)
                return;
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        private void OpenAnalysisTermSettingDialog()
        {
            var dialog = ServiceLocator.Current.GetInstance<IAnalysisTermSettingDialog>() as Window;
            if (dialog == null)
                return;
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.ShowDialog();
        }
        /// <summary>
        /// Returns true only when the drag carries a non-empty file list and the first file has
        /// been handed to LoadExperimentFile. Any further files are ignored. If the drop landed
        /// inside a tab, that tab is selected before loading.
        /// </summary>
        private bool OpenDragFiles(DragEventArgs e)
        {
            if (!e.Data.GetFormats().Contains(DataFormats.FileDrop))
                return false;
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null || files.Length < 1)
                return false;

            //drag & drop a file on a tab will switch to the tab
            var contentControl = e.Source as ContentControl;
            if (contentControl != null)
            {
                //the drop target is the content control
                var tabItem = contentControl.Parent as TabItem;
                TabControl tabControl;
                // When the content control's parent is not a TabItem, the drop hit a tab caption,
                // so the event source is the tab and the content control's parent is the tab
                // control.
                if (tabItem == null)
                {
                    tabItem = e.Source as TabItem; //drop on the caption
                    tabControl = contentControl.Parent as TabControl;
                }
                else
                    tabControl = tabItem.Parent as TabControl;

                if (tabControl == null || tabItem == null)
                    return false;

                //we have to set the tab selection when the drop happens, if the user wants to drop on anoterh tab this will fix the wrong selection
                tabControl.SelectedIndex = tabControl.Items.IndexOf(tabItem);
            }
            ViewModel.LoadExperimentFile(files[0]);
            return true;
        }

        private void OpenPreferenceDialog()
        {
            // Builds the preference dialog for the experiment type of the selected experiment's
            // protocol, so an experiment must be selected.
            var curExpType = ViewModel.SelectedExperiment.CurrentExperimentType(ViewModel.SelectedExperiment.Protocol, false);
            var dialog = new UserPreferenceDialog(curExpType);
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        private void OpenInstrumentExplorer(InstrumentExplorerMode mode)
        {
            OpenInstrumentExplorerDialog(mode);
        }

        private void OpenOpticsConfiguration()
        {
            OpenOpticsConfigurationDialog();
        }

        private void DropFiles(DragEventArgs e)
        {
            OpenDragFiles(e);
        }

        /// <summary>
        /// Returns the chosen path, or null on cancel. The extension is lower-cased and must equal
        /// either the template or the experiment extension. Any other file type shows an error and
        /// also returns null.
        /// </summary>
        private string SelectExperimentFile()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Filter = StorageData.s_fileDialogExperimentTemplateFilter;
            dialog.DefaultExt = LocalizationManager.ExperimentExt;
            if (dialog.ShowDialog() == true)
            {
                var fileName = dialog.FileName;
                var extension = Path.GetExtension(fileName).ToLower();
                if (extension == LocalizationManager.TemplateExt || extension == LocalizationManager.ExperimentExt)
                    return fileName;
                ExtensionsMethod.ShowErrorMessageBox(this, LocalizationManager.GetLocalizedString("FileTypeNotRecognized"));
            }
            return null;
        }

        /// <summary>
        /// Selection comes from ViewModel.SelectedExperiment and is applied to the captured tab
        /// control through PersistTabBehavior.
        /// </summary>
        private void SelectedExperimentChanged(int index)
        {
            PersistTabBehavior.SetSelectedItem(m_control, ViewModel.SelectedExperiment);
        }

        private void CloseExperiment(string key)
        {
            CloseExperimentRearrange(key);
        }

        private void AddExperiment(string key)
        {
            AddExperimentArrangeTab(key);
        }
        #endregion
        #region drag and drop feature
        /// <summary>
        /// Keys are only appended while in reorder mode, and duplicates are skipped. Outside that
        /// mode the list is rebuilt from the view model when next needed, so appending would be
        /// pointless.
        /// </summary>
        private void AddExperimentArrangeTab(string key)
        {
            if(isSwapTab && !m_tabIndexKey.Contains(key))
                m_tabIndexKey.Add(key);
        }
        private void CloseExperimentRearrange(string key)
        {
            if(isSwapTab)
            {
                // close experiment tab
                for (int i = 0; i < 5; i++)
                {
                    if (m_tabIndexKey[i] == key)
                        break;
                }
            }
            // Removing a key that is absent leaves the list unchanged.
            m_tabIndexKey.Remove(key);
            // With one or no experiments left, display order equals view-model order again, so
            // reorder mode ends and the next drag takes a fresh snapshot.
            if (ViewModel.Experiments.Count <= 1)
                isSwapTab = false;
        }        
        #endregion

        #region event handlers
        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            m_control = sender as TabControl;
        }

        /// <summary>
        /// DoDragDrop blocks until the drop completes, so m_dragging stays true for the whole drag.
        /// The TabItem itself is the drag data, which TabItem_Drop reads back by type. Exceptions
        /// from the drag are swallowed.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try {
                // Get the dragged TabItem.
                TabItem tabItem = e.Source as TabItem;
                if (tabItem != null && Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
                {
                    m_dragging = true;
                    // Initialize the drag & drop operation.
                    DragDrop.DoDragDrop(tabItem, tabItem, DragDropEffects.Move);
                    m_dragging = false;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Any press on a tab hides the home page so that the tab content becomes visible.
        /// </summary>
        private void TabItem_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            if (ViewModel.IsHomePageVisible)
            {
                ViewModel.CloseHomePageCommand.Execute(null);
            }
        }

        private void TabItem_Drop(object sender, DragEventArgs e)
        {
            TabItem tabItemTarget = e.Source as TabItem;
            // A drop whose source is not a tab is first tried as a file drop; marking it handled
            // stops it from routing further.
            if (tabItemTarget == null && OpenDragFiles(e))
            {
                e.Handled = true;
                return;
            }

            // Check whether the target item is meeting your condition
            if (tabItemTarget != null)
            {
                TabControl tabControl = tabItemTarget.Parent as TabControl;
                // Only tab drags started in TabItem_PreviewMouseMove carry a TabItem; anything
                // else is tried as a file drop onto the target tab.
                TabItem tabItemSource = e.Data.GetData(typeof(TabItem)) as TabItem;

                if (tabItemSource == null && OpenDragFiles(e))
                {
                    return;
                }
                if (!tabItemTarget.Equals(tabItemSource))
                {
                    var sourceIndex = tabControl.Items.IndexOf(tabItemSource);
                    var targetIndex = tabControl.Items.IndexOf(tabItemTarget);
                    // A source tab not found in this tab control (index -1) is ignored.
                    if (sourceIndex < 0 || targetIndex < 0)
                        return;
                    // The first reorder snapshots keys in view-model order, which matches the tab
                    // order until a swap has happened.
                    if(!isSwapTab)
                    {
                        m_tabIndexKey.Clear();
                        foreach (var viewModel in ViewModel.Experiments)
                        {
                            m_tabIndexKey.Add(viewModel.Key);
                        }
                        isSwapTab = true;
                    }
                    // Get key of index of tabs
                    // move as key
                    var sourceKey = m_tabIndexKey[sourceIndex];
                    // move another tabs
                    if (sourceIndex < targetIndex)
                    {
                        for (int i = sourceIndex; i < targetIndex; i++)
                        {
                            m_tabIndexKey[i] = m_tabIndexKey[i+1];
                        }
                    }
                    else if (sourceIndex > targetIndex)
                    {
                        for (int i = sourceIndex; i > targetIndex; i--)
                        {
                            m_tabIndexKey[i] = m_tabIndexKey[i-1];
                        }
                    }
                    m_tabIndexKey[targetIndex] = sourceKey;
                    // After removal, inserting at targetIndex still puts the tab at the target
                    // slot in both directions, matching the key list. The moved tab is then
                    // selected.
                    tabControl.Items.Remove(tabItemSource);
                    tabControl.Items.Insert(targetIndex, tabItemSource);
                    tabControl.SelectedIndex = targetIndex;
                }
            }
        }

        private void CloseButton_Drop(object sender, DragEventArgs e)
        {
            // Drag close button in the current experiment.
            if (ViewModel.Experiments.Count > 0 && m_dragging == false)
            {
                // The drop position is taken relative to this control and converted to a slot by
                // CheckTabIndex.
                int selectTabIndex = CheckTabIndex(e.GetPosition(this));
                if (selectTabIndex != -1)
                {
                    // Without a prior reorder the keys are re-read on every drop, so slot i is the
                    // i-th experiment in the view model.
                    if (isSwapTab == false)
                    {
                        m_tabIndexKey.Clear();
                        foreach (var viewModel in ViewModel.Experiments)
                        {
                            m_tabIndexKey.Add(viewModel.Key);
                        }
                    }
                    // Check the experiments order using Tab close with key value.
                    string key = m_tabIndexKey[selectTabIndex];
                    // Check tab index equal experiment key value.
                    for (int i = 0; i < ViewModel.Experiments.Count; i++)
                    {
                        if (ViewModel.Experiments[i].Key == key)
                        {
                            // Activate inner operation tab after close this experiment.
                            // If inner operation tab in the other experiments, only change this experiment active
                            // Else active inner operataion tab
                            Dictionary<string, IActionManager> managers = ViewModel.ExperimentService.GetUndoRedoManagers(key);
                            // The experiment is made the selected one before closing when it is
                            // already selected or when any of its undo/redo managers reports
                            // changes. If no managers are found, the selection is left alone.
                            if (managers != null)
                                if (key == ViewModel.SelectedExperiment.Key ||
                                    managers.Any(m => m.Value.IsChanged))
                                {
                                    ViewModel.SelectedExperiment = ViewModel.Experiments[i];
                                }

                            ViewModel.Experiments[i].CloseCommand.Execute(null);
                            return;
                        }
                    }
                }
            }
        }

        private void AddExperimentButton_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            ViewModel.AddExperimentCommand.Execute(null);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // check command line arguments
            string[] args = Environment.GetCommandLineArgs();
            // The first element of the command-line arguments is the program itself, so args[1] is
            // the first user argument. Only an existing file is opened.
            if (args.Length > 1)
            {
                var filename = args[1];
                if (File.Exists(filename))
                {
                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        //service is not set yet and command line file should not be loaded as template
                        ViewModel.ImportFileAfterLoginInComplianceMode(filename);
                    }
                    else
                    {
                        // The flag is set before loading so the view model can tell the load came
                        // from the command line.
                        ViewModel.IsOpenExperimentFromCommandArgs = true;
                        ViewModel.LoadExperimentFile(filename);
                    }
                }
            }
            // Dyes are loaded on every load of this control, whether or not a file argument was
            // given.
            DyeConfiguration.AriaMxDyeConfiguration.LoadDyes();
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the home page between shown and hidden.
            if (!ViewModel.IsHomePageVisible)
                ViewModel.OpenHomePageCommand.Execute(null);
            else
                ViewModel.CloseHomePageCommand.Execute(null);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // A notification with a command and no URL runs that command with its Tag. Otherwise
            // its URL is opened through the shell, which uses the handler the system associates
            // with it.
            if(ViewModel.NewNotification.Command!= null && string.IsNullOrEmpty(ViewModel.NewNotification.Url))
            {
                ViewModel.NewNotification.Command(ViewModel.NewNotification.Tag);
            }
            else
            {
                var psi = new ProcessStartInfo
                {
                    FileName = ViewModel.NewNotification.Url,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
        }

        /// <summary>
        /// This will lock the popup once it opens and will toggle it on second press because of PopUp Behavior StaysOpen = true
        /// and we are handling closing the popup manually 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotificationButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel.IsNotificationDialogVisible)
            {
                ViewModel.IsNotificationDialogVisible = false;
            }
            else
            {
                ViewModel.IsNotificationDialogVisible = true;
                // Opening the panel also clears the new-notification indicator.
                ViewModel.IsNewNotification = false;
                ViewModel.IsNotificationPanelStaysOpen = true;
            }
        }

        /// <summary>
        /// We are doing this because we want to control when to trigger opening of popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotificationButton_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ViewModel.IsNotificationPanelStaysOpen = false;
        }

        /// <summary>
        /// when System closes the popup make sure the VM updates too 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotificationPopUpPanel_Closed(object sender, EventArgs e)
        {
            ViewModel.IsNotificationDialogVisible = false;
        }

        private void PopUpNotificationCloseButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.IsNewNotification = false;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // The help file name comes from the HelpFileName app setting, falling back to a
            // default name, and is resolved in the application's own directory.
            String helpFile = AriaMxConfigurationManager.Current.GetAppSetting("HelpFileName") ?? "AriaMx_Help.chm";

            String appLocation = Path.GetDirectoryName(Application.ResourceAssembly.Location);
            String helpFilePath = Path.Combine(appLocation, helpFile);

            // Help opens only if the file exists, at the topic looked up from the current help
            // state.
            if (File.Exists(helpFilePath))
            {
                var state = HelpProvider.GetCurrentState();
                var id = HelpProvider.LookupHTMLHelpPathFromID(HelpProvider.GetCurrentState());
                HelpProvider.ShowHelpFromHelpButton(null, helpFilePath, id);
            }
        }

        private void AddNewExperimentButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsHomePageVisible || !ViewModel.IsHomePageVisible)
                HelpProvider.SetState(Pages.NewExperimentTab);
        }

        private void ExperimentsContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The experiment collection becomes the content once the control has loaded.
            experimentsContentControl.Content = ViewModel.Experiments;
        }

        #endregion

        
        

        private void TabItemToolTip_Opened(object sender, RoutedEventArgs e)
        {
           var tooltip = (ToolTip) sender;
            var target = tooltip.PlacementTarget;
            // Finds the point 10 units left of the placement target's origin, in tooltip
            // coordinates. Its X is stored in Tag as the left of a Thickness whose bottom is -1.
            var pos = target.TranslatePoint(new Point(-10, 0), tooltip);
            tooltip.Tag = new Thickness(pos.X, 0, 0, -1);
        }
    }
}
