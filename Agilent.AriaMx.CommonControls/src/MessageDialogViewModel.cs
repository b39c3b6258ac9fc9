/*
 * Drives a custom message box. A caller fills it through InitializeMessageDialog or
 * InitializeMessageDialogWithCheckBox. Both set the text, caption and icon name, then call
 * InitializeButtonVisibility. That method rebuilds the button list, pairing each localized label
 * with one of the commands made in the constructor and a default flag. Any bound command stores a
 * MessageBoxCustomResult in DialogResult and then raises RequestClose, so the listener can close
 * the view and read DialogResult and IsChecked. Button setup and the Cancel and Escape commands
 * share one field, m_isExitWithoutSaveCancelButtonVisible, which decides which result those two
 * report.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Every settable property below raises a change notification through the inherited
    /// RaisePropertyChanged, and only when its value really changes.
    /// </summary>
    public class MessageDialogViewModel : NotificationObject, IDialogViewModel
    {
        /// <summary>
        /// Builds every command once, so InitializeButtonVisibility can hand the same instances to
        /// button descriptors on each call. Each handler sets DialogResult before raising
        /// RequestClose, so a RequestClose listener already sees the new result. Every can-execute
        /// predicate returns true; EscapeKeyCommand is built without one.
        /// </summary>
        public MessageDialogViewModel()
        {
            YesCommand = new RelayCommand(n =>
                                              {
                                                  // The result must be stored before OnRequestClose; a
                                                  // listener that reads DialogResult inside the event
                                                  // would otherwise get the previous value.
                                                  DialogResult = MessageBoxCustomResult.Yes;
                                                  OnRequestClose();                                                  
                                              },
                                          n => true);
            NoCommand = new RelayCommand(n =>
                                             {
                                                 DialogResult = MessageBoxCustomResult.No;
                                                 OnRequestClose();                        
                                             },n=>true);
            OKCommand = new RelayCommand(n =>
                                             {
                                                 DialogResult = MessageBoxCustomResult.OK;
                                                 OnRequestClose();                        
                                             },n=>true);
            // Save reports Yes, the same value as YesCommand, so the caller can only tell the two
            // apart by the button set it asked for.
            SaveCommand = new RelayCommand(n =>
                                               {
                                                   DialogResult = MessageBoxCustomResult.Yes;
                                                   OnRequestClose();                        
                                               },
                                               n => true);
            // Don't Save reports No, like NoCommand.
            DontSaveCommand = new RelayCommand(n =>
                                                   {
                                                       DialogResult = MessageBoxCustomResult.No;
                                                       OnRequestClose();                        
                                                   },n=>true);
            // Exit Without Save reports Yes, and its paired Cancel (next command) reports No
            // rather than Cancel.
            ExitWithoutSaveCommand = new RelayCommand(n =>
                {
                    DialogResult = MessageBoxCustomResult.Yes;
                    OnRequestClose();
                }, n => true);
            ExitWithoutSaveCancelCommand = new RelayCommand(n =>
            {
                DialogResult = MessageBoxCustomResult.No;
                OnRequestClose();
            }, n => true);
            // The result depends on the last button set. After
            // InitializeButtonVisibility(ExitWithoutSaveCancel) the flag is true and this reports
            // No. After YesNoCancel or SaveDontSaveCancel it is false and this reports Cancel.
            CancelCommand = new RelayCommand(n =>
                                                 {
                                                     if (m_isExitWithoutSaveCancelButtonVisible)
                                                         DialogResult = MessageBoxCustomResult.No;
                                                     else
                                                         DialogResult = MessageBoxCustomResult.Cancel;
                                                     OnRequestClose();                        
                                                 },
                                             n => true);

            // Uses the same flag rule as CancelCommand, whatever buttons are shown. For example,
            // Escape on a YesNo dialog reports Cancel, which neither of its buttons can produce.
            // Escape on an ExitWithoutSaveCancel dialog reports No.
            EscapeKeyCommand = new RelayCommand(n =>
            {
                if (m_isExitWithoutSaveCancelButtonVisible)
                    DialogResult = MessageBoxCustomResult.No;
                else
                    DialogResult = MessageBoxCustomResult.Cancel;
                OnRequestClose();
            });
            // Add, Remove and Change Melt Segment each report Yes; their Cancel button reports
            // Cancel through CancelCommand.
            AddMeltSegmentCommand = new RelayCommand(n =>
                {
                    DialogResult = MessageBoxCustomResult.Yes;
                    OnRequestClose();
                },
                                          n => true);
            RemoveMeltSegmentCommand = new RelayCommand(n =>
                {
                    DialogResult = MessageBoxCustomResult.Yes;
                    OnRequestClose();
                }, n => true);
            ChangeMeltSegmentCommand = new RelayCommand(n =>
            {
                DialogResult = MessageBoxCustomResult.Yes;
                OnRequestClose();
            }, n => true);
            // Transfer reports Yes and Do Not Transfer reports No; this set has no Cancel button.
            TransferCommand = new RelayCommand(n =>
                                                   {
                                                       DialogResult = MessageBoxCustomResult.Yes;
                                                       OnRequestClose();                        
                                                   },
                                               n => true);
            DoNotTransferCommand = new RelayCommand(n =>
                                                        {
                                                            DialogResult = MessageBoxCustomResult.No;
                                                            OnRequestClose();                        
                                                        },n=>true);


            // Bound to the Import button in InitializeButtonVisibility and reports Yes; the Cancel
            // next to it uses CancelCommand.
            ImportCancelCommand = new RelayCommand(n =>
                {
                    DialogResult = MessageBoxCustomResult.Yes;
                    OnRequestClose();
                },
                                          n => true);
        }

        /// <summary>
        /// Explicit add and remove accessors forward subscriptions to this private delegate;
        /// OnRequestClose is the only place it is raised.
        /// </summary>
        private event EventHandler m_requestClose;
        public event EventHandler RequestClose
        {
            add { m_requestClose += value; }
            remove { m_requestClose -= value; }
        }

        /// <summary>
        /// Holds default(MessageBoxCustomResult) until the first command runs. Nothing resets it
        /// when the dialog is initialized again.
        /// </summary>
        MessageBoxCustomResult m_result;

        /// <summary>
        /// The setter is private, so only the command handlers in the constructor change the
        /// result.
        /// </summary>
        public MessageBoxCustomResult DialogResult
        {
            get { return m_result; }
            private set { m_result = value; }
        }

        /// <summary>
        /// Set once in the constructor and never replaced, so these properties raise no change
        /// notification.
        /// </summary>
        public ICommand YesCommand { get; private set; }
        public ICommand NoCommand { get; private set; }
        public ICommand OKCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand DontSaveCommand { get; private set; }
        public ICommand ExitWithoutSaveCommand { get; private set; }
        public ICommand ExitWithoutSaveCancelCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand EscapeKeyCommand { get; private set; }
        public ICommand AddMeltSegmentCommand { get; private set; }
        public ICommand RemoveMeltSegmentCommand { get; private set; }
        public ICommand ChangeMeltSegmentCommand { get; private set; }
        public ICommand TransferCommand { get; private set; }
        public ICommand DoNotTransferCommand { get; private set; }
        public ICommand ImportCancelCommand { get; private set; }

        /// <summary>
        /// Constant true; it never changes, so it has no backing field and raises no notification.
        /// </summary>
        public bool YesToCloseDialog
        {
            get { return true; }
        }

        private string m_message;
        /// <summary>
        /// Uses string equality, so assigning an equal string, or null over null, raises no
        /// notification.
        /// </summary>
        public string Message
        {
            get
            {
                return m_message;
            }
            set
            {
                if (m_message == value)
                    return;
                m_message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        private string m_caption;
        public string Caption
        {
            get
            {
                return m_caption;
            }
            set
            {
                if (m_caption == value)
                    return;
                m_caption = value;
                RaisePropertyChanged(() => Caption);
            }
        }

        /// <summary>
        /// Stored and announced only; no method in this class reads it.
        /// </summary>
        private bool m_isLostFocus;
        public bool IsLostFocus
        {
            get
            {
                return m_isLostFocus;
            }
            set
            {
                if (m_isLostFocus == value)
                    return;
                m_isLostFocus = value;
                RaisePropertyChanged(() => IsLostFocus);
            }
        }

        private string m_checkBoxContent;
        public string CheckBoxContent
        {
            get
            {
                return m_checkBoxContent;
            }
            set
            {
                if (m_checkBoxContent == value)
                    return;
                m_checkBoxContent = value;
                RaisePropertyChanged(() => CheckBoxContent);
            }
        }

        /// <summary>
        /// No method in this class writes it, and neither initializer resets it. A dialog object
        /// reused for a second message keeps the previous checked state.
        /// </summary>
        private bool m_isChecked;
        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                if (m_isChecked == value)
                    return;
                m_isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        private bool m_isCheckedBoxShow;
        /// <summary>
        /// Only InitializeMessageDialogWithCheckBox sets it. InitializeMessageDialog leaves
        /// whatever value was there before.
        /// </summary>
        public bool IsCheckedBoxShow
        {
            get
            {
                return m_isCheckedBoxShow;
            }
            set
            {
                if (m_isCheckedBoxShow == value)
                    return;
                m_isCheckedBoxShow = value;
                RaisePropertyChanged(() => IsCheckedBoxShow);
            }
        }

        private List<MessaveBoxButtonDataInfo> m_messageBoxButtonDataList;
        /// <summary>
        /// The setter compares by reference. InitializeButtonVisibility assigns a new empty list,
        /// which raises the notification, and only then adds items. List&lt;T&gt; raises no change
        /// events, so the view sees the buttons only if it reads the list after they are added.
        /// </summary>
        public  List<MessaveBoxButtonDataInfo> MessageBoxButtonDataList
        {
            get
            {
                return m_messageBoxButtonDataList;
            }
            set
            {
                if (m_messageBoxButtonDataList == value)
                    return;
                m_messageBoxButtonDataList = value;
                RaisePropertyChanged(() => MessageBoxButtonDataList);
            }
        }

        private string m_messageIcon;

        /// <summary>
        /// Holds the enum member's name as text, as produced by ToString in the initializers, not
        /// an image or path.
        /// </summary>
        public string MessageIcon
        {
            get
            {
                return m_messageIcon;
            }
            set
            {
                if (m_messageIcon == value)
                    return;
                m_messageIcon = value;
                RaisePropertyChanged(() => MessageIcon);
            }
        }

        /// <summary>
        /// Copies the delegate to a local before the null check. If the last handler unsubscribes
        /// between the check and the call, the invocation still uses the copy and never hits null.
        /// </summary>
        private void OnRequestClose()
        {
            var handler = m_requestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Leaves IsCheckedBoxShow, CheckBoxContent and IsChecked unchanged. It sets the text first
        /// and the buttons last, so the button flag is reset here too.
        /// </summary>
        public void InitializeMessageDialog(string message, string caption, MessageBoxCustomButton messageDialogButton, MessageBoxCustomIcon messageDialogIcon)
        {
            Message = message;
            Caption = caption;
            // For a defined member ToString gives its name; a value outside the enum gives its
            // number as text.
            MessageIcon = messageDialogIcon.ToString();
            InitializeButtonVisibility(messageDialogButton);
        }

        /// <summary>
        /// ShowCheckBox and CheckboxContent go straight to IsCheckedBoxShow and CheckBoxContent.
        /// The rest matches InitializeMessageDialog, including the button setup last.
        /// </summary>
        public void InitializeMessageDialogWithCheckBox(string message, string caption, MessageBoxCustomButton messageDialogButton, MessageBoxCustomIcon messageDialogIcon, bool ShowCheckBox, string CheckboxContent)
        {
            Message = message;
            Caption = caption;
            MessageIcon = messageDialogIcon.ToString();
            IsCheckedBoxShow = ShowCheckBox;
            CheckBoxContent = CheckboxContent;
            InitializeButtonVisibility(messageDialogButton);
        }

        /// <summary>
        /// Reset to false at the start of every InitializeButtonVisibility call and set true only
        /// by the ExitWithoutSaveCancel branch. CancelCommand and EscapeKeyCommand read it when
        /// they run, not when they are bound.
        /// </summary>
        private bool m_isExitWithoutSaveCancelButtonVisible = false;

        /// <summary>
        /// Public, so it can be called alone to swap the buttons without touching the text. The
        /// values are tested in order. Any value not matched, including one outside the enum, falls
        /// to the final else, which shows a single default OK button reporting OK.
        /// </summary>
        public void InitializeButtonVisibility(MessageBoxCustomButton messageDialogButton)
        {
            // Replaces the list instead of clearing it, so a view holding the old list keeps the
            // old buttons until it reacts to the notification.
            MessageBoxButtonDataList = new List<MessaveBoxButtonDataInfo>();
            // Clears the flag so a Cancel or Escape after switching away from
            // ExitWithoutSaveCancel reports Cancel again instead of No.
            m_isExitWithoutSaveCancelButtonVisible = false;
            if (messageDialogButton == MessageBoxCustomButton.OKCancel)
            {
                // In every set but YesNoDefaultNo the first button is the default (IsDefault = true) and the rest are
                // not. List order is the order the buttons are bound in.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogOk"), Command = OKCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.YesNo)
            {
                // Yes reports Yes and No reports No; Escape still reports Cancel.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("Yes"), Command = YesCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("No"), Command = NoCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.YesNoDefaultNo)
            {
                // Same commands as YesNo; only the default moves to No, so Enter on a default
                // button would trigger No instead of Yes.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("Yes"), Command = YesCommand, IsDefault = false });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("No"), Command = NoCommand, IsDefault = true });
            }
            else if (messageDialogButton == MessageBoxCustomButton.YesNoCancel)
            {
                // Three outcomes: Yes, No, or Cancel from the third button and from Escape.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("Yes"), Command = YesCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("No"), Command = NoCommand, IsDefault = false });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.SaveDontSaveCancel)
            {
                // Save reports Yes, Don't Save reports No, and Cancel reports Cancel.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("Save"), Command = SaveCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DontSave"), Command = DontSaveCommand, IsDefault = false });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.SaveCancel)
            {
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("Save"), Command = SaveCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.ExitWithoutSaveCancel)
            {
                // Set before the buttons are added. The flag is read only when a command runs, but
                // it must be true by then for Cancel and Escape to report No.
                m_isExitWithoutSaveCancelButtonVisible = true;
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("ExitWithoutSave"), Command = ExitWithoutSaveCommand, IsDefault = true });
                // The Cancel label is bound to ExitWithoutSaveCancelCommand, not CancelCommand, so
                // it reports No. With the flag set, CancelCommand and Escape also report No, so
                // this dialog only ever reports Yes or No.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = ExitWithoutSaveCancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.AddMeltSegmentCancel)
            {
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("AddMeltSegment"), Command = AddMeltSegmentCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.RemoveMeltSegmentCancel)
            {
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("RemoveMeltSegment"), Command = RemoveMeltSegmentCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.RemoveHRMMeltSegmentCancel)
            {
                // Same command and result as RemoveMeltSegmentCancel; only the localized label
                // differs.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("RemoveHRMMeltSegment"), Command = RemoveMeltSegmentCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.ChangeMeltSegmentCancel)
            {
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("ChangeMeltSegment"), Command = ChangeMeltSegmentCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.TransferDoNotTransfer)
            {
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("Transfer"), Command = TransferCommand, IsDefault = true });
                // The second label comes from the key DoNotTransferProceed, and the button reports
                // No.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DoNotTransferProceed"), Command = DoNotTransferCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.ImportCancel)
            {
                // Import reports Yes through ImportCancelCommand; Cancel reports Cancel.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("Import"), Command = ImportCancelCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = CancelCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.PauseRunCancel)
            {
                // This set and the two below reuse YesCommand and NoCommand. The Cancel-labelled
                // button reports No, while Escape reports Cancel. For example, on
                // AbortExperimentCancel, clicking Cancel gives No but pressing Escape gives
                // Cancel.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("PauseRun"), Command = YesCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = NoCommand, IsDefault = false });
            }
            else if (messageDialogButton == MessageBoxCustomButton.AbortExperimentCancel)
            {
                // Abort Experiment reports Yes; its Cancel button reports No.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("AbortExperiment"), Command = YesCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = NoCommand, IsDefault = false });

            }
            else if (messageDialogButton == MessageBoxCustomButton.AddExperimentCancel)
            {
                // Add Experiment reports Yes; its Cancel button reports No.
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("AddExperiment"), Command = YesCommand, IsDefault = true });
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogCancel"), Command = NoCommand, IsDefault = false });
            }
            else
                MessageBoxButtonDataList.Add(new MessaveBoxButtonDataInfo() { Content = LocalizationManager.GetLocalizedString("DialogOk"), Command = OKCommand, IsDefault = true });                     
        }
    }
}
