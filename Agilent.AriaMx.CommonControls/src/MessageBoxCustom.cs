/*
 * Creates a MessageDialog window and initializes the view model held in its DataContext with the
 * message, caption, buttons and icon; the second constructor also configures an optional checkbox
 * and its content.
 */
using System.Windows;

namespace Agilent.AriaMx.CommonControls
{
    public class MessageBoxCustom : DialogMediator<MessageDialogViewModel>
    {
        public MessageBoxCustom(string message, string caption, MessageBoxCustomButton messageDialogButton, MessageBoxCustomIcon messageDialogIcon)
        {
            base.Dialog = new MessageDialog(this);
            // The dialog must have set a MessageDialogViewModel as its DataContext by the time its
            // constructor returns; if not, the as-cast yields null and the next line throws.
            MessageDialogViewModel dialogViewmModel = Dialog.DataContext as MessageDialogViewModel;
            dialogViewmModel.InitializeMessageDialog(message, caption, messageDialogButton, messageDialogIcon);
        }

        public MessageBoxCustom(string message, string caption, MessageBoxCustomButton messageDialogButton, MessageBoxCustomIcon messageDialogIcon, bool ShowCheckBox, string CheckboxContent)
        {
            Dialog = new MessageDialog(this);
            MessageDialogViewModel dialogViewModel = Dialog.DataContext as MessageDialogViewModel;
            dialogViewModel.InitializeMessageDialogWithCheckBox(message, caption, messageDialogButton, messageDialogIcon, ShowCheckBox, CheckboxContent);
        }
    }
}
