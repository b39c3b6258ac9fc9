/*
 * A modal preferences window whose view model is built from the experiment type given to the
 * constructor and used as the DataContext. Assigning the view model hands it callbacks into the
 * window for refreshing the template combo box, closing, and showing message boxes. It then asks
 * the view model to report loading errors, so those callbacks must already be set. The OK button
 * and the view model's close callback both close with a true result only when CanClose allows it.
 * Every close restores the previous help state and disposes the view model.
 */
using System;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for UserPreferenceDialog.xaml
    /// </summary>
    public partial class UserPreferenceDialog : Window
    {
        private MessageBoxCustom m_messageBoxCustom;

        public UserPreferenceDialog(string experimentType)
        {
            InitializeComponent();          
            ViewModel = new UserPreferenceViewModel(experimentType);
        }

        [Import]
        public UserPreferenceViewModel ViewModel
        {
            // Yields null when the DataContext holds some other type.
            get { return DataContext as UserPreferenceViewModel; }
            set
            {
                DataContext = value;
                value.RefreshComboBoxItem = RefreshComboBoxItem;
                value.CloseDialog = CloseForm;
                value.ShowMessageBoxFunc = ShowDialogMessage;
                value.ShowErrorMessageAction = this.ShowErrorMessageBox;
                value.ShowLoadingErrors();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if(ViewModel.CanClose)
            {
                DialogResult = true;
                Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
            // The stored previous help state is parsed case-insensitively into Pages; a name that
            // is not a Pages member makes Enum.Parse throw.
            Pages prevState = (Pages)Enum.Parse(typeof(Pages), HelpProvider.GetPreviousState(), true);
            HelpProvider.SetState(prevState); 
            // This runs on cancel as well as on OK.
            ViewModel.Dispose();
        }

        private void CloseForm()
        {
            if (ViewModel.CanClose)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private MessageDialogViewModel ShowDialogMessage(string message, MessageBoxCustomButton messageBoxCustomButton, MessageBoxCustomIcon messageBoxCustomIcon)
        {
            m_messageBoxCustom = new MessageBoxCustom(message, LocalizationManager.GetLocalizedString(LocalizationManager.NotificationMsg), messageBoxCustomButton, messageBoxCustomIcon);
            m_messageBoxCustom.Dialog.Owner = Application.Current.MainWindow;
            m_messageBoxCustom.ShowDialog();
            // ShowDialog blocks until the box closes, so Result holds the button the user picked.
            return m_messageBoxCustom.Result;
        }

        private void RefreshComboBoxItem()
        {
            comboBoxTemplate.Items.Refresh();
        }

        private void ComboBoxTemplate_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any character other than an ASCII letter, digit or space is rejected; typing "-"
            // sets Handled, so it never reaches the combo box text.
            Regex regex = new Regex("[^0-9a-zA-Z ]"); 
            e.Handled = regex.IsMatch(e.Text);
        }

        private void ComboBoxTemplate_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.UpdateWhenComboBoxTextChanged();
        }
    }
}
