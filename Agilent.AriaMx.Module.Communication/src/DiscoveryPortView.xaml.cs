using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;


namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// DiscoveryPortView.xaml の相互作用ロジック
    /// </summary>    
    public partial class DiscoveryPortView : Window
    {
        /// <summary>
        /// The view model is created before InitializeComponent so the XAML bindings to List
        /// resolve against it on first load.
        /// </summary>
        public DiscoveryPortView()
        {
            ViewModel = new DiscoveryPortViewModel();           
            InitializeComponent();

            // A single remaining port can never be deleted, and nothing is selected yet at
            // construction, so Delete starts disabled.
            if (ViewModel.List.Count == 1 || DiscoveryList.SelectedIndex < 0)
            {
                DeleteButton.IsEnabled = false;
                DeleteCommand.IsEnabled = false;
            }
            // Five ports is the upper limit; Add stays disabled while the list is full.
            if (ViewModel.List.Count >= 5)
            {
                AddButton.IsEnabled = false;
            }
            // Zero means no port text box has had focus yet; TextBoxGotFocus sets the real value.
            currentPortNumber = 0;
            selectedIndex = -1;                      
        }
        
        /// <summary>
        /// Port value captured on focus, written back whenever an edit fails validation.
        /// </summary>
        int currentPortNumber;
        /// <summary>
        /// Row being edited; the duplicate check skips this index so a port never matches itself.
        /// </summary>
        int selectedIndex;

        public DiscoveryPortViewModel ViewModel
        {
            get
            {
                return this.DataContext as DiscoveryPortViewModel;

            }
            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Check input is Number or not when keydown in port number box
        /// </summary>
        /// <param name="inputKey"></param>
        /// <returns></returns>
        public static bool CheckInt(Key inputKey)
        {
            // Returns true when the key should be blocked. Any modifier returns false here,
            // leaving modifier handling to the caller.
            if (Keyboard.Modifiers > 0)
            {
                return false;
            }
            // Top-row and keypad digits are the only keys allowed through.
            if ((inputKey >= Key.D0 && inputKey <= Key.D9) || (inputKey >= Key.NumPad0 && inputKey <= Key.NumPad9))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Input: Add button button is clicked
        /// Output: Adds new port number to GUI and underlying data structure
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void AddPortButton(object sender, RoutedEventArgs e)
        {                        
            ViewModel.AddPort();
            // UpdateLayout refreshes the grid before SelectedIndex is read for the Delete state.
            DiscoveryList.UpdateLayout();
            if (ViewModel.List.Count >= 5)
            {
                AddButton.IsEnabled = false;
            }
            // Delete is enabled only with at least two ports and a selected row.
            if (ViewModel.List.Count > 1 && DiscoveryList.SelectedIndex >= 0)
            {
                DeleteButton.IsEnabled = true;
                DeleteCommand.IsEnabled = true;
            }
        }

        /// <summary>
        /// Input: Delete button button is clicked
        /// Output: Deletes selected port number from GUI and underlying data structure
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DeletePortButton(object sender, RoutedEventArgs e)
        {                       
            int deletedIndex = DiscoveryList.SelectedIndex;
            // Stored before deletion because DeletePort changes the list and may clear the
            // selection.
            selectedIndex = deletedIndex;
            ViewModel.DeletePort(deletedIndex);
            DiscoveryList.UpdateLayout();
            // Deleting always frees a slot, so Add is re-enabled below five.
            if (ViewModel.List.Count < 5)
            {
                AddButton.IsEnabled = true;
            }
            if (ViewModel.List.Count == 1 && DiscoveryList.SelectedIndex >= 0)
            {
                DeleteButton.IsEnabled = false;
                DeleteCommand.IsEnabled = false;
            }
        }
        /// <summary>
        /// Input: Keydown event triggered on port number textbox
        /// Output: Checks a series of events that define what keys can be pressed on the textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DiscoveryPortNumber_KeyDown(object sender, KeyEventArgs e)
        {                 
            // Shift is blocked so shifted digit keys cannot insert symbols.
            if (Keyboard.Modifiers == ModifierKeys.Shift)            
            {
                e.Handled = true;
            }   
            else if ((e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl))            
            {
                e.Handled = true;
            }
            else if ((e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl) && e.Key == Key.V)
            {
                e.Handled = true;
            }      
            else if (CheckInt(e.Key)
                || (Keyboard.Modifiers == ModifierKeys.Shift) && (e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Input: GUI textbox loses focus to another textbox or outside the window
        /// Output: Checks to see if entered/pasted value is valid (ie. between 49152 and 65535, no duplicates) before saving, ohterwise shows an error message. Repeat this process until the user cancels or saves to a valid port number. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            // The text box stays transparent except while focused, leaving the TextBlock beneath
            // it visible.
            txtBox.Opacity = 0;
            string currentDiscoveryPortNumber = txtBox.Text;
            
            selectedIndex = DiscoveryList.SelectedIndex;

            // An empty entry skips validation and goes to the else branch, which restores the
            // previous port.
            if (!currentDiscoveryPortNumber.Equals(""))
            {
                int newPortNumber;
                try
                {
                    // string to int conversion should result with no exception
                    newPortNumber = Convert.ToInt32(currentDiscoveryPortNumber);                      
                 
                    // port number must be between 49152 and 65535
                    if (newPortNumber < 49152 || newPortNumber > 65535)
                    {                                     
                        this.ShowErrorMessageBox(LocalizationManager.InvalidDiscoveryPortNumber);
                        // Return back the value to old state.
                        e.Handled = true;
                        txtBox.Text = currentPortNumber.ToString();
                        return;
                    }
                }
                catch
                {                    
                    this.ShowErrorMessageBox(LocalizationManager.InvalidDiscoveryPort);
                    // Return back the value to old state.
                    e.Handled = true;
                    txtBox.Text = currentPortNumber.ToString();

                    return;
                }
                // When the value is unchanged, the duplicate scan is skipped.
                if(currentPortNumber != newPortNumber)
                {
                    // Starts at -1 so the first increment gives index 0, matching the list
                    // positions.
                    int counter = -1;
                    // Now check duplicates and I need to loop to the
                    // data context list to see if its the same or not.
                    foreach (InstrumentPortPreference port in ViewModel.List)
                    {                    
                        counter = counter + 1;                                        
                        // Check the port number compare with discovery port number except
                        // this changed one
                        if (counter != selectedIndex)
                        {                           
                            // Each stored DiscoveryPort is converted to int so it can be compared
                            // with the new value.
                            if (Convert.ToInt32(port.DiscoveryPort) == newPortNumber)
                            {
                                this.ShowErrorMessageBox(LocalizationManager.DuplicatePortNumber);                            
                                // Return back the value to old state.
                                e.Handled = true;                                
                                txtBox.Text = currentPortNumber.ToString();
                                // The first duplicate is enough; the text is already restored.
                                break;
                            }
                        }
                    }                            
                }
            }
            // this event happens when empty vaule is entered.
            else
            {                
                e.Handled = true;

                // Return back the value to old state.
                txtBox.Text = currentPortNumber.ToString();



            }
        }
        /// <summary>
        /// Input: sender textbox selects a specific port number
        /// Output: Stores the currently selected port number
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            txtBox.Opacity = 1;
            // Remembers the value before editing so a failed validation can restore it. This
            // assumes the box already holds numeric text.
            currentPortNumber = Convert.ToInt32(txtBox.Text);
        }
        /// <summary>
        /// Input: GUI port number list box has been changed
        /// Output: Port number list box is changed, Add/Delete button are enabled/disabled accordingly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete and Add are recalculated from the item count on every selection change, using
            // the same limits as Add and Delete.
            int size = DiscoveryList.Items.Count;
            if (DiscoveryList.SelectedIndex >= 0 && size > 1)
            {
                DeleteButton.IsEnabled = true;
                DeleteCommand.IsEnabled = true;
            }
            else
            {
                DeleteButton.IsEnabled = false;
                DeleteCommand.IsEnabled = false;
            }
            if (size < 5)
            {
                AddButton.IsEnabled = true;
            }
            else
            {
                AddButton.IsEnabled = false;
            }
        }
        
        private void OkButtonClicked(object sender, RoutedEventArgs e)
        {
            // Ports are saved only on OK; Cancel closes without calling SavePortNumbers.
            ViewModel.SavePortNumbers();
            DialogResult = true;
            this.Close();
 
        }
        /// <summary>
        /// Input: GUI Cancel button is clicked
        /// Output: Closes Port pref window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // Set return values of Port pref window to indicate proper operation without saving
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Input: Typing on Port number textbox, Checks to see if inputted key is not accepted
        /// Output: disabale inputting unwanted value to GUI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DiscoveryPortNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown runs before the text box handles the key, so a space is rejected
            // before it is inserted.
            if (e.Key == Key.Space)
            {
                if (((TextBox)sender).IsFocused)
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                if (((TextBox)sender).IsFocused)
                {
                    e.Handled = true;
                }
            }
            else if ((e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl) && e.Key == Key.V)
            {
                if (((TextBox)sender).IsFocused)
                {
                    e.Handled = true;
                }
            }

        }

    }
}
