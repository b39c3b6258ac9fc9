/*
 * Provides the baseline-correction settings window, exported through MEF as
 * IAnalysisTermSettingDialog with a new instance for each import. The injected view model becomes
 * the data context, and its error messages are routed to a modal message box. Grid events pass the
 * current and selected cycle rows to the view model, and Apply saves the settings into the current
 * template. Every close unsubscribes the button handlers and calls the view model's CleanUp.
 * CloseDialog ends the dialog with a true result and Cancel with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.MainExperiment.Views
{
    /// <summary>
    /// Interaction logic for AnalysisTermSettingDialog.xaml
    /// </summary>

    [Export(typeof(IAnalysisTermSettingDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AnalysisTermSettingDialog : Window, IAnalysisTermSettingDialog
    {

        private AnalysisTermSettingViewModel m_viewModel;
        /// <summary>
        /// Guards CycleDataGrid_CellEditEnding against re-entry, because committing the row from
        /// inside that handler raises CellEditEnding again.
        /// </summary>
        private bool m_isManualEditCommit = false;
        private MessageBoxCustom m_messageBoxCustom;

        public AnalysisTermSettingDialog()
        {
            InitializeComponent();
            HelpProvider.SetState(Pages.BaselineCorrectionSettings);
        }

        [Import]
        public AnalysisTermSettingViewModel ViewModel
        {
            get { return m_viewModel; }
            set
            {
                // Assigning the same instance again does nothing, so the error callback is not
                // wired a second time.
                if (value == m_viewModel) { return; }
                m_viewModel = value;
                this.DataContext = value;
                value.ShowErrorMessageAction = (message) => ShowErrorMessageAction(message);
            }
        }


        private void MainBorder_LeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Cursor defaultCursor = null;
            ViewModel.SaveAnalysisSettingToCurrentTemplate();

            Mouse.OverrideCursor = Cursors.Wait;

            Mouse.OverrideCursor = defaultCursor;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            UnsubscribeEvents();
            // Setting DialogResult closes a window shown with ShowDialog, which raises
            // Window_Closing and runs UnsubscribeEvents again. Removing an already-removed handler
            // has no further effect.
            DialogResult = false;
        }

        private void CycleDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Commits the whole row as soon as a cell edit ends, so each edited value reaches the
            // bound item immediately instead of when the row loses focus.
            if (false == m_isManualEditCommit)
            {
                m_isManualEditCommit = true;
                cycleDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                m_isManualEditCommit = false;
            }
        }

        private void CycleDataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            // The cast throws if the selected item is not a BaselineCorrectionDataPresenter. A
            // null selection passes through as null.
            ViewModel.CycleDataGridSelectedItem = (BaselineCorrectionDataPresenter)cycleDataGrid.SelectedItem;
        }

        /// <summary>
        /// Hands the grid's selected rows to the view model, which the baseline cycle spinners edit.
        /// </summary>
        private void CycleDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the whole multi-row selection, not just the current row, so edits made in the
            // view model can apply to every selected cycle row.
            ViewModel.CycleDataGridSelectionChanged.Execute(cycleDataGrid.SelectedItems);
        }

        private void SelectAllCycleDataGridRowButton_Click(object sender, RoutedEventArgs e)
        {
            cycleDataGrid.SelectAll();
        }

        public void CloseDialog()
        {
            UnsubscribeEvents();
            Cursor defaultCursor = null;

            Mouse.OverrideCursor = Cursors.Wait;

            Mouse.OverrideCursor = defaultCursor;
            DialogResult = true;
        }

        private void UnsubscribeEvents()
        {
            applyButton.Click -= ApplyButton_Click;
            selectAllCycleDataGridRowButton.Click -= SelectAllCycleDataGridRowButton_Click;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UnsubscribeEvents();
            // Runs on every close, whether through Cancel, CloseDialog or the window frame, so the
            // view model is cleaned up exactly once per dialog.
            ViewModel.CleanUp();
        }

        private void ShowErrorMessageAction(string message)
        {
            m_messageBoxCustom = new MessageBoxCustom(message, LocalizationManager.NotificationMsg, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
            // The message box is owned by the application's main window, not by this dialog.
            m_messageBoxCustom.Dialog.Owner = Application.Current.MainWindow;
            m_messageBoxCustom.ShowDialog();
        }
    }
}
