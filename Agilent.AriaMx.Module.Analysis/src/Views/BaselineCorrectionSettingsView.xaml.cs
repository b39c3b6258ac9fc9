/*
 * Runs a modal WPF dialog for baseline correction settings, with its view model supplied by MEF
 * through the ViewModel property. That setter binds the view model as DataContext and gives it a
 * callback to CloseDialog, so the view model can close the dialog the same way the OK button does.
 * OK and CloseDialog detach the button handlers, apply the settings under a wait cursor, return
 * true and clean up the view model. Cancel does the same without applying, and Apply applies
 * without closing. Grid edits are committed row by row, and the grid's current item and selection
 * are passed on to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Module.Analysis.ViewModels;

namespace Agilent.AriaMx.Module.Analysis.Views
{
    public partial class BaselineCorrectionSettingsView : Window
    {
        #region data members

        /// <summary>
        /// Set while CycleDataGrid_CellEditEnding commits a row, because CommitEdit raises
        /// CellEditEnding again and the nested call must not commit a second time.
        /// </summary>
        private bool m_isManualEditCommit;

        #endregion

        #region constructor/destructor

        public BaselineCorrectionSettingsView()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter dereferences value, so assigning null throws.
        /// </summary>
        [Import]
        public BaselineCorrectionSettingsViewModel ViewModel
        {
            get
            {
                return DataContext as BaselineCorrectionSettingsViewModel;
            }
            set
            {
                this.DataContext = value;
                value.CloseBaselineCorrectionSettingsDialog = new Action(CloseDialog);
            }
        }

        /// <summary>
        /// Handlers are detached before applying so that further button clicks cannot reach the
        /// view model while it is being torn down.
        /// </summary>
        public void CloseDialog()
        {
            UnsubscribeEvents();
            Mouse.OverrideCursor = Cursors.Wait;
            ViewModel.ApplyAnalysisSettings();
            Mouse.OverrideCursor = null;

            // Setting DialogResult closes a window shown with ShowDialog and reports true to the
            // caller. The callback is cleared before CleanUp so the view model stops referencing
            // this view.
            DialogResult = true;
            ViewModel.CloseBaselineCorrectionSettingsDialog = null;
            ViewModel.CleanUp();
        }

        #endregion

        #region methods

        /// <summary>
        /// Detaches only the four button handlers; the grid and mouse handlers stay attached.
        /// </summary>
        private void UnsubscribeEvents()
        {
            okButton.Click -= new RoutedEventHandler(OKButton_Click);
            cancelButton.Click -= new RoutedEventHandler(CancelButton_Click);
            applyButton.Click -= new RoutedEventHandler(ApplyButton_Click);

            selectAllCycleDataGridRowButton.Click -= new RoutedEventHandler(SelectAllCycleDataGridRowButton_Click);
        }

        #endregion

        #region event subscribing methods

        /// <summary>
        /// Lets the borderless window be moved by dragging its border with the left button held.
        /// </summary>
        private void mainBorder_LeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            UnsubscribeEvents();

            // Skips ApplyAnalysisSettings, so pending edits are not applied here.
            DialogResult = false;
            ViewModel.CloseBaselineCorrectionSettingsDialog = null;
            ViewModel.CleanUp();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            UnsubscribeEvents();

            Mouse.OverrideCursor = Cursors.Wait;
            ViewModel.ApplyAnalysisSettings();
            Mouse.OverrideCursor = null;

            DialogResult = true;
            ViewModel.CloseBaselineCorrectionSettingsDialog = null;
            ViewModel.CleanUp();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike OK, this keeps the dialog open and its handlers attached, so it can be
            // pressed again.
            Mouse.OverrideCursor = Cursors.Wait;
            ViewModel.ApplyAnalysisSettings();
            Mouse.OverrideCursor = null;
        }

        private void CycleDataGrid_CellEditEnding(object sender,
                DataGridCellEditEndingEventArgs e)
        {
            // Only the outer CellEditEnding call commits. For example, a cell edit raises this
            // event with the flag false, and CommitEdit then raises it again with the flag true,
            // which does nothing.
            if (!m_isManualEditCommit)
            {
                m_isManualEditCommit = true;
                // Commits the whole row, so the edited value reaches the bound item at once
                // instead of when the user leaves the row.
                cycleDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
                m_isManualEditCommit = false;
            }
        }

        private void CycleDataGrid_CurrentCellChanged(object sender,
                EventArgs e)
        {
            // The cast throws if the selected item is not a BaselineCorrectionDataPresenter, while
            // a null selection passes null.
            ViewModel.CycleDataGridSelectedItem = 
                    (BaselineCorrectionDataPresenter)cycleDataGrid.SelectedItem;
        }

        private void AmplificationEffienciesListView_OnPreviewMouseLeftButtonDown(
                object sender, MouseButtonEventArgs e)
        {
            // Disable highlihting amplification efficiency list view item
            e.Handled = true;
        }

        /// <summary>
        /// Hands the grid's selected rows to the view model, which the baseline cycle spinners edit.
        /// </summary>
        private void CycleDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes every selected row, not just the current one.
            ViewModel.CycleDataGridSelectionChanged.Execute(cycleDataGrid.SelectedItems);
        }

        private void SelectAllCycleDataGridRowButton_Click(object sender, RoutedEventArgs e)
        {
            cycleDataGrid.SelectAll();
        }
        #endregion
    }
}
