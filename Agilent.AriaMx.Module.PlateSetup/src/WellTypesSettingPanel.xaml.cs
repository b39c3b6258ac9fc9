/*
 * Backs the well settings panel view. Setting ViewModel makes it the DataContext and gives it
 * delegates for message boxes, overwrite questions and the well-name file dialog, so it can ask
 * the UI without holding the view. Setting EventAggregator subscribes to two events filtered on
 * the view model's Key: a well selection that refocuses the sample name box during batch input,
 * and an unsubscribe request that drops those delegates, the text-box bindings and both
 * subscriptions. Other handlers commit text on Enter or lost focus, strip dashes, audit target
 * name edits in compliance mode and let reselecting the current well type reach the view model.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls.Primitives;
using Agilent.AriaMx.ModelNew.PlateSetup;
using System.Windows.Data;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Storage;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// This Panel allows the user to set information about experiment plate an individual well.
    /// </summary>
    [ViewExport(RegionName = "WellTypeSetttingsPanelRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WellTypesSettingPanel : IPartImportsSatisfiedNotification
    {
        // private field set when the dropdown opens
        private QpcrWellType m_selectedWellType;
        /// <summary>
        /// Drop-down popup taken from the combo box template on Loaded, kept so that Unloaded can
        /// detach the same handler.
        /// </summary>
        private Popup m_popup;
        /// <summary>
        /// When true, the next drop-down close resets both flags and skips the reselection check.
        /// </summary>
        private bool m_dontFireSelectionChangedOnClose;
        /// <summary>
        /// Set by a mouse release inside the drop-down popup and cleared on close, so only a close
        /// that follows a mouse release counts as a deliberate pick.
        /// </summary>
        bool m_validChange;

        /// <summary>
        /// Main constructor of the panel.
        /// </summary>
        public WellTypesSettingPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets setter for the event aggregator.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator
        {
            set
            {
                m_eventAggregator = value;
                // The true argument is keepSubscriberReferenceAlive, so Prism holds a strong
                // reference to this view and the handler must remove itself by token. The filter
                // compares the payload with this view model's Key when the event is published, so
                // ViewModel must be set by then.
                m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>()
                    .Subscribe(n =>
                    {
                        if (this.ViewModel != null)
                        {
                            // Remove UI related actions (for callback service) that tights to the View Model
                            this.ViewModel.ShowErrorMessageAction = null;
                            this.ViewModel.ShowInformationMessageAction = null;
                            this.ViewModel.OverwriteTargetConfirmation = null;
                            this.ViewModel.OpenWellNameFileFunction = null;

                            // Need to clean up all the looping controls (like textbox) bindings to avoid memory leak
                            CleanUpTextBox(this.sampleNameTextboxContainer);
                            this.sampleNameTextboxContainer.Content = null;
                            CleanUpTextBox(this.wellNameTextboxContainer);
                            this.wellNameTextboxContainer.Content = null;
                            CleanUpTextBox(this.biologicalReplicateIdTextBoxContainer);
                            this.biologicalReplicateIdTextBoxContainer.Content = null;
                        }
                        // Both tokens are set to null after use, so the subscriptions read as gone
                        // afterwards.
                        m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);    // Unsubscribe with token    
                        m_unsubscribeEventAggregatorToken = null;

                        if (m_wellSelectedToken != null)
                        {
                            m_eventAggregator.GetEvent<WellSelectedEvent>().Unsubscribe(m_wellSelectedToken);
                            m_wellSelectedToken = null;
                        }
                    },
                     ThreadOption.UIThread,
                     true,
                     n => n == this.ViewModel.Key);

                // Runs on the UI thread for selections whose payload Key matches this view model.
                // In sample name batch input it makes sure the sample option is selected, then
                // focuses the sample name box and selects its text so that typing replaces the old
                // name.
                m_wellSelectedToken = m_eventAggregator.GetEvent<WellSelectedEvent>()
                    .Subscribe(n =>
                        {
                            if (this.ViewModel.IsInSampleNameBatchInputMode)
                            {
                                if (!this.ViewModel.IsSampleSelected)
                                {
                                    this.ViewModel.IsSampleSelected = true;
                                }
                                this.sampleNameTextbox.Focus();
                                this.sampleNameTextbox.SelectAll();
                            }
                        },
                      ThreadOption.UIThread,
                      true,
                      n => n.Key == this.ViewModel.Key);
            }
        }

        /// <summary>
        /// Gets the well settings view model.
        /// </summary>
        [Import]
        public WellTypesSettingPanelViewModel ViewModel
        {
            // Gives null when DataContext is unset or holds another type, which the null checks in
            // this class rely on.
            get { return this.DataContext as WellTypesSettingPanelViewModel; }
            set
            {
                // These delegates let the view model open dialogs through the view; the
                // unsubscribe handler sets them back to null.
                DataContext = value;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                value.ShowInformationMessageAction = ShowMessageSync;
                value.OverwriteTargetConfirmation = ShowOverwriteQuestion;
                value.OpenWellNameFileFunction = ShowOpenWellNameFile;
            }
        }

        private IEventAggregator m_eventAggregator;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_wellSelectedToken;

        /// <summary>
        /// Call this function after all the import parts have been imported and this import part instance is populated.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // MEF calls this after all imports are set, so filter set syncing runs with the
            // imported view model; the null check skips it when no view model is attached.
            if (this.ViewModel != null)
            {
                this.ViewModel.CheckAndSyncFilterSet();
            }
        }
        private TextBox CleanUpTextBox(ContentControl control)
        {
            // Gives null and does nothing when the container holds no TextBox. Otherwise it
            // removes the Text and IsEnabled bindings and the minus-key handler before the caller
            // empties the container.
            var textBox = control.Content as TextBox;
            if (textBox != null)
            {
                BindingOperations.ClearBinding(textBox, TextBox.TextProperty);
                BindingOperations.ClearBinding(textBox, IsEnabledProperty);
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            }
            return textBox;
        }

        /// <summary>
        /// Show File dialog to let the user select a well name File and return back the file
        /// </summary>
        /// <returns>Return well name file name, or null if user cancel</returns>
        private string ShowOpenWellNameFile()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = false,
                Filter = Agilent.AriaMx.Storage.StorageData.s_fileDialogWellNameFilter,
                DefaultExt = ".txt"
            };
            // ShowDialog returns a nullable bool: only true, an accepted selection, yields the
            // path, while false and null both give null.
            bool? result = openFileDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                return openFileDialog.FileName;
            }
            return null;
        }

        // Suppresses the minus key so that no dash can be typed
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Covers both the main-row minus key and the numeric keypad subtract key; dashes that
            // arrive another way, such as by pasting, are removed in Textbox_TextChanged.
            if ((e.Key == Key.OemMinus) || (e.Key == Key.Subtract))
                e.Handled = true;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            // Enter pushes the current text to the bound source at once. In batch input mode it
            // then moves focus back to the sample name box with its text selected for the next
            // entry.
            if (e.Key == Key.Return)
            {
                var expression = textBox.GetBindingExpression(TextBox.TextProperty);
                expression.UpdateSource();
                if (this.ViewModel.IsInSampleNameBatchInputMode)
                {
                    this.sampleNameTextbox.Focus();
                    this.sampleNameTextbox.SelectAll();
                }
            }
        }

        #region WellTypesComboBox Events

        // the idea is to avoid automatic selection of drop down, to do that we store the current value 
        private void WellTypesComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // A flagged close resets both flags and ignores any pending mouse release, so that
            // release is not carried into the next open.
            if (m_dontFireSelectionChangedOnClose)
            {
                m_dontFireSelectionChangedOnClose = false;
                m_validChange = false;
                return;
            }
            // if true, then it means Popup_PreviewMouseUp fired
            if (m_validChange)
            {
                // if selection didn't change
                if (m_selectedWellType == (QpcrWellType)wellTypesComboBox.SelectedItem)
                {
                    // Only a close after a mouse release that left the item unchanged gets here.
                    // Picking well type X while X is already selected raises no selection change
                    // in the combo box, so X is assigned to the view model again here.
                    this.ViewModel.SelectedWellType = m_selectedWellType;
                }
                // Cleared whether or not the item changed, so a release in one drop-down session
                // never counts in the next.
                m_validChange = false;
            }
        }

        // the idea is to avoid automatic selection of drop down, to do that we store the current value 
        private void WellTypesComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Records the item selected when the list opens; DropDownClosed compares against it to
            // detect that the same item was picked again.
            m_selectedWellType = (QpcrWellType)wellTypesComboBox.SelectedItem;
        }

        // in order to implement this idea, we need reference to PART_Popup so we can use it PreviewMouseUp event
        private void WellTypesComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // FindName needs the template applied, which it is by Loaded. A template without
            // PART_Popup gives null, and reselection tracking then stays off. Loaded can fire
            // again after Unloaded, which re-adds the handler that Unloaded removed.
            m_popup = (Popup)wellTypesComboBox.Template.FindName("PART_Popup", wellTypesComboBox);
            if (m_popup != null)
            {
                m_popup.AddHandler(PreviewMouseUpEvent, new MouseButtonEventHandler(Popup_PreviewMouseUp));
            }
        }

        // if the selection changes either by user interaction or by keydown up/down and the user closed the drop down then this event will get fired
        private void Popup_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            m_validChange = true;
        }

        /// <summary>
        /// Removes the popup mouse handler when the combo box unloads
        /// </summary>
        private void WellTypesComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_popup != null)
            {
                // A new delegate instance still removes the one added on Loaded, because delegates
                // for the same method and target compare equal.
                m_popup.RemoveHandler(PreviewMouseUpEvent, new MouseButtonEventHandler(Popup_PreviewMouseUp));
            }
        }
        #endregion

        private void TargetNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var currentTextBox = sender as TextBox;
                var expression = currentTextBox.GetBindingExpression(TextBox.TextProperty);
                // In compliance mode with an audit service, the target name is read before and
                // after the push. A real change, for example T1 to T2, is composed into one audit
                // trail entry, while an unchanged name adds none.
                if (ApplicationConfigurations.InComplianceMode && ViewModel.AuditTrailService != null)
                {
                    var currentItem = (DyeSettingInfo)expression.DataItem;
                    var oldText = currentItem.TargetName;

                    expression.UpdateSource();
                    var newTarget = (DyeSettingInfo)expression.DataItem;
                    var newText = newTarget.TargetName;
                    if (!oldText.Equals(newText))
                    {
                        var str = AuditTrailStringBuilder.Compose(AuditComponent.PlateSetupWellSetting, AuditPropertyType.TargetName, oldText, newText);
                        ViewModel.AddAuditTrail(str);
                    }
                    // Returning here keeps the source from being updated a second time below.
                    return;
                }
                expression.UpdateSource();
            }
        }

        private void TargetNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var expression = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
            // Commits the typed target name when focus leaves without Enter; this path adds no
            // audit trail entry.
            expression.UpdateSource();
        }

        /// <summary>
        /// When normalizing dye gets selected, it changes the color of reference dye text and in all target to match the same color
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.UpdateSelectedNormalizerDye();
            }
        }

        private void CheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A checkbox made non-focusable swallows the mouse press, so a click cannot toggle it.
            if (((CheckBox)sender).Focusable == false)
            {
                e.Handled = true;
            }
        }

        private void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var currentTextBox = sender as TextBox;
            // Removes every dash, so A-1-2 becomes A12, and puts the caret at the end, since
            // replacing Text would otherwise move it. Setting Text raises TextChanged again, which
            // then finds no dash and stops.
            if (currentTextBox.Text.Contains("-"))
            {
                currentTextBox.Text = currentTextBox.Text.Replace("-", String.Empty);
                currentTextBox.CaretIndex = currentTextBox.Text.Length;
            }
        }

        /// <summary>
        /// Shows an information message owned by the main window
        /// </summary>
        /// <param name="message">Text message to show on form</param>
        private static void ShowMessageSync(string message)
        {

            MessageBoxCustom messageDlg = new MessageBoxCustom(message, LocalizationManager.Title
                , MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
            // The dialog is queued with BeginInvoke on the application dispatcher, so this method
            // returns before the message is shown or dismissed.
            messageDlg.Dialog.Owner = Application.Current.MainWindow;
            // force it to the application main thread (unclear if it's from dispatcher thread)
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                messageDlg.ShowDialog();
            }));
        }

        /// <summary>
        /// Asks to overwrite the target
        /// </summary>
        /// <param name="message">Text message to show on form</param>
        private bool ShowOverwriteQuestion(string message)
        {
            // Returns true only for Yes; any other result counts as declining the overwrite.
            return this.ShowMessageBox(message, LocalizationManager.Title,
                MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes;
        }
    }
}
