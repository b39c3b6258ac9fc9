using System;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>The message box custom button.</summary>
    public enum MessageBoxCustomButton
    {
        /// <summary>The ok.</summary>
        OK, 

        /// <summary>The ok cancel.</summary>
        OKCancel, 

        /// <summary>The yes no.</summary>
        YesNo, 

        /// <summary>The yes no cancel.</summary>
        YesNoCancel, 

        /// <summary>The save dont save cancel.</summary>
        SaveDontSaveCancel,

        /// <summary>The exit without save cancel.</summary>
        ExitWithoutSaveCancel,

        /// <summary>The add meltsegment cancel.</summary>
        AddMeltSegmentCancel,

        /// <summary>The remove meltsegment cancel.</summary>
        RemoveMeltSegmentCancel,

        /// <summary>The remove hrm meltsegment cancel.</summary>
        RemoveHRMMeltSegmentCancel,

        /// <summary>The change meltsegment cancel.</summary>
        ChangeMeltSegmentCancel,

        /// <summary>The transfer_do not transfer.</summary>
        TransferDoNotTransfer,

        /// <summary>The import cancel.</summary>
        ImportCancel,

        /// <summary>The pause run.</summary>
        PauseRunCancel,

        /// <summary>The abort experiment.</summary>
        AbortExperimentCancel,

        /// <summary>The add experiment.</summary>
        AddExperimentCancel,

        /// <summary>The save cancel.</summary>
        SaveCancel,

        /// <summary>Yes and No, with No as the default button.</summary>
        YesNoDefaultNo

    }

    /// <summary>The message box custom icon.</summary>
    public enum MessageBoxCustomIcon
    {
        /// <summary>The none.</summary>
        None, 

        /// <summary>The error.</summary>
        Error, 

        /// <summary>The question.</summary>
        Question, 

        /// <summary>The warning.</summary>
        Warning, 

        /// <summary>The information.</summary>
        Information
    }

    /// <summary>The message box custom result.</summary>
    public enum MessageBoxCustomResult
    {
        /// <summary>The ok.</summary>
        OK, 

        /// <summary>The cancel.</summary>
        Cancel, 

        /// <summary>The yes.</summary>
        Yes, 

        /// <summary>The no.</summary>
        No,

        /// <summary>The none.</summary>
        None
    }
    /// <summary>
    /// Instant is the first member with no explicit value, so it is 0 and therefore the default of
    /// any unset SearchMode field. None of the enums in this file set explicit values, so
    /// reordering or inserting members changes the stored numbers.
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// The instant.
        /// </summary>
        Instant,

        /// <summary>
        /// The delayed.
        /// </summary>
        Delayed
    }
    /// <summary>
    /// The contract a dialog's logic follows to close itself. The view model raises RequestClose to
    /// ask whoever hosts it to close the dialog. The plain EventHandler carries no result, so any
    /// outcome must be read from the view model itself, such as YesToCloseDialog.
    /// </summary>
    public interface IDialogViewModel
    {
        /// <summary>
        /// Gets a value indicating whether [yes to close dialog].
        /// </summary>
        /// <value><c>true</c> if [yes to close dialog]; otherwise, <c>false</c>.</value>
        bool YesToCloseDialog
        {
            // This is read-only, so the host can only read it and never sets it. Only the
            // implementing view model decides its value.
            get;
        }

        /// <summary>
        /// Occurs when [request close].
        /// </summary>
        event EventHandler RequestClose;
    }
}
