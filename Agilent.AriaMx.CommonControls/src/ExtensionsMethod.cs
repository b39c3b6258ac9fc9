using System.Windows;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Extension methods that let views and windows show the custom message box.
    /// </summary>
    public static class ExtensionsMethod
    {
        /// <summary>
        /// Shows a modal MessageBoxCustom owned by the window that holds the element (else the main
        /// window) and returns the answer.
        /// </summary>
        /// <param name="element">The calling view or window; may be null.</param>
        /// <param name="message">The message text.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="button">The button set.</param>
        /// <param name="icon">The icon.</param>
        /// <returns>The button the user chose.</returns>
        public static MessageBoxCustomResult ShowMessageBox(this DependencyObject element, string message, string caption, MessageBoxCustomButton button, MessageBoxCustomIcon icon)
        {
            MessageBoxCustom messageBox = new MessageBoxCustom(message, caption, button, icon);
            Window owner = element != null ? Window.GetWindow(element) : null;
            if (owner == null && Application.Current != null)
            {
                owner = Application.Current.MainWindow;
            }
            // A window can own the box only once it has been shown, and never itself.
            if (owner != null && owner != messageBox.Dialog && owner.IsVisible)
            {
                messageBox.Dialog.Owner = owner;
            }
            messageBox.ShowDialog();
            return messageBox.Result.DialogResult;
        }

        /// <summary>
        /// Shows the message in an error box with an OK button.
        /// </summary>
        /// <param name="element">The calling view or window; may be null.</param>
        /// <param name="message">The error text.</param>
        public static void ShowErrorMessageBox(this DependencyObject element, string message)
        {
            ShowMessageBox(element, message, LocalizationManager.Error, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
        }
    }
}
