using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Interaction logic for StandardQuantitiesPanel.xaml
    /// </summary>
    [ViewExport(RegionName = "StandardQuantitySetttingsPanelRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class StandardQuantitiesPanel : UserControl
    {
        public StandardQuantitiesPanel()
        {
            InitializeComponent();
        }

        [Import]
        public StandardQuantitiesSettingPanelViewModel ViewModel
        {
            get
            {
                return DataContext as StandardQuantitiesSettingPanelViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        [Import]
        public IExperimentService ExperimentService { get; set; }

        private void StandardQtyWatermarkTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // if the text contains invalid characters those char should be removed
            CheckSpecialChars(sender as TextBox);
        }

        /// <summary>
        /// Filters keys so that the text can only form a number with an optional single exponent,
        /// e.g. 1.5E-3; digits and editing or navigation keys always pass.
        /// </summary>
        private void StandardQtyWatermarkTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // prevent the alphabets beside E unless selected as user can type 'E' for exponential
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                e.Key == Key.Back || e.Key == Key.Delete ||
                e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right ||
                e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Tab)
            {
                return;
            }

            if (e.Key == Key.E)
            {
                var newCharacter = standardQuantityWatermarkTextBox.Text.ToUpper();
                // A second 'E' is accepted only if the selection being overwritten contains the
                // existing one.
                if (newCharacter.Contains('E'))
                {
                    // allow 'E' again if it is selected to be over written
                    if (string.IsNullOrEmpty(standardQuantityWatermarkTextBox.SelectedText))
                    {
                        e.Handled = true;
                        return;
                    }

                    // Removes the selected text and checks what remains, so replacing a selection
                    // that holds the 'E' is allowed.
                    if (standardQuantityWatermarkTextBox.Text.Replace(standardQuantityWatermarkTextBox.SelectedText, string.Empty).ToUpper().Contains('E'))
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            // remove repeated dot
            else if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
            {
                var dotCharacter = standardQuantityWatermarkTextBox.Text;
                // A second dot is accepted only when the selection being typed over contains the
                // existing dot.
                if (dotCharacter.Contains('.'))
                {
                    if (string.IsNullOrEmpty(standardQuantityWatermarkTextBox.SelectedText))
                    {
                        e.Handled = true;
                    }
                    else if (standardQuantityWatermarkTextBox.Text.Replace(standardQuantityWatermarkTextBox.SelectedText, string.Empty).Contains('.'))
                    {
                        e.Handled = true;
                    }
                }
                // The numpad decimal key is always swallowed and a culture-independent decimal
                // point is inserted instead, matching the invariant-culture parse in
                // IsStandardQtyValid.
                if (e.Key == Key.Decimal)
                {
                    // allow double and convert it to invariant format
                    e.Handled = true;
                    ExtensionMethods.ReplaceInvariantFormatDecimalPoint(standardQuantityWatermarkTextBox);
                    return;
                }
            }
            // don't allow repeated '+' and '-' 
            else if (e.Key == Key.Add || e.Key == Key.OemPlus || e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                // Signs are accepted only after an 'E' is present and only once, so a sign can
                // only belong to the exponent; a leading minus is also removed in TruncateText.
                var plusMinusCharacter = standardQuantityWatermarkTextBox.Text.ToUpper();
                // check input between 'E+ (or E-)
                if (!plusMinusCharacter.Contains('E'))
                {
                    e.Handled = true;
                    return;
                }
                else if (plusMinusCharacter.Contains('+') || plusMinusCharacter.Contains('-'))
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    // the same code needs to execute when clicking on another control                                      
                    TextBox textBox = standardQuantityWatermarkTextBox;
                    // The binding is explicit, so the view model sees the typed text only when
                    // UpdateSource is called here or on focus loss.
                    BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                    bindingExpression.UpdateSource();

                    // if the viewmoel standardqty and textbox.Text is valid the get standardqty else empty string
                    if (IsStandardQtyValid() == false || this.ViewModel.StandardQty == this.ViewModel.DefaultStandardQtyWatermark)
                    {
                        // default value is empty string, so textbox will show default text of watermark
                        ViewModel.StandardQty = string.Empty;
                    }
                    else
                    {
                        // set the standard qty to with typed value
                        ViewModel.StandardQtyText = ViewModel.StandardQty;
                    }

                    // Set focus on the container so that the lost focus logic can work.
                    Keyboard.Focus(Container);
                    return;
                }
                // Any other key, including letters other than 'E', is rejected.
                e.Handled = true;
            }
        }

        private void StandardQtyWatermarkTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = standardQuantityWatermarkTextBox;

            // update the standardqty with the textbox.text
            BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            bindingExpression.UpdateSource();

            // if the viewmoel standardqty and textbox.Text is valid the get standardqty else empty string
            if (IsStandardQtyValid() == false || this.ViewModel.StandardQty == this.ViewModel.DefaultStandardQtyWatermark)
            {
                // default value is empty string, so textbox will show default text of watermark
                ViewModel.StandardQty = string.Empty;
            }
            else
            {
                // set the standard qty to with typed value
                ViewModel.StandardQtyText = ViewModel.StandardQty;
            }
        }

        private void StandardQtyWatermarkTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // this function truncates the contents to be within the permissible text format
            string truncatedText = TruncateText(standardQuantityWatermarkTextBox.Text);

            // set the textbox with truncated value
            if (standardQuantityWatermarkTextBox.Text != truncatedText)
            {
                standardQuantityWatermarkTextBox.Text = truncatedText;
            }                    
        }
        
        /// <summary>
        /// Only the final character is removed, which assumes the disallowed symbol was the one
        /// just typed.
        /// </summary>
        public static void CheckSpecialChars(TextBox textBox)
        {
            if (IsNonAlphaNumeric(textBox.Text.ToUpper()))
            {
                int lastChar = textBox.Text.Length;
                textBox.Text = textBox.Text.Remove(lastChar - 1, 1);
            }
        }

        public static bool IsNonAlphaNumeric(string checkString)
        {
            var newCharacter = checkString.ToUpper();
            return (newCharacter.Contains('!') ||
                         newCharacter.Contains('@') ||
                         newCharacter.Contains('#') ||
                         newCharacter.Contains('$') ||
                         newCharacter.Contains('%') ||
                         newCharacter.Contains('^') ||
                         newCharacter.Contains('&') ||
                         newCharacter.Contains('*') ||
                         newCharacter.Contains('(') ||
                         newCharacter.Contains(')'));
        }

        private bool IsStandardQtyValid()
        {
            double standardQty = 0;
            // NumberStyles.Any with the invariant culture accepts exponent notation and a '.'
            // decimal point regardless of the user's locale.
            bool isValid = double.TryParse(standardQuantityWatermarkTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out standardQty);

            // if standardQtyTextBox.Text is not a number, we should clear all standard quantities values
            if (isValid == false)
            {
                ClearStdQuantityAssignment();
            }
            return isValid;
        }

        private void ClearStdQuantityAssignment()
        {
            try
            {
                // The experiment key is read again in finally so EndAction always pairs with the
                // StartAction on the same manager, even when clearing throws.
                var setKey = ExperimentService.SelectedExperimentKey;
                ExperimentService.GetUndoRedoManager(setKey, "PlateSetup").StartAction();
                // Clears the quantities only for the target currently selected in the combo box.
                ViewModel.ClearStandardQuantities(standardQtyTargetNameComboBox.SelectedItem.ToString());
            }
            finally
            {
                var setKey = ExperimentService.SelectedExperimentKey;
                ExperimentService.GetUndoRedoManager(setKey, "PlateSetup").EndAction();
            }
        }

        private string TruncateText(string value)
        {
            // Cleaning order matters: symbols first, then letters other than e, then leading minus
            // signs, then duplicates; e.g. " -1.2.3ee5x" becomes "1.23e5".
            value = value.Trim();

            // Remove any special characters
            value = Regex.Replace(value, @"[\W_-[-.+]]+", string.Empty);

            // Remove alphabets besides 'e'
            value = Regex.Replace(value, @"[a-df-zA-DF-Z]", string.Empty);

            // remove the first few '-' character
            while (value.StartsWith("-"))
                value = Regex.Replace(value, "^-", string.Empty);

            // remove repeating 'e' ,'-' ,'.' , '+' 
            return RemoveRepeatedCharacter(value, 'e', '-', '.', '+');
        }

        /// <summary>
        /// Keeps the first occurrence of each listed character and removes later ones; "1e5e6"
        /// becomes "1e56". Matching is case-sensitive, so 'e' and 'E' are counted separately.
        /// </summary>
        private string RemoveRepeatedCharacter(string value, params char[] characters)
        {
            foreach (var character in characters)
            {
                while (value.Count(n => n == character) > 1)
                {
                    var index = value.IndexOf(character);
                    var index2 = value.IndexOf(character, index + 1);
                    value = value.Remove(index2, 1);
                }
            }
            return value;
        }
    }
}
