using System.Windows;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// The Selected... members return strings, the port number too, so callers parse it if they
    /// need a number.
    /// </summary>
    public interface IInstrumentExplorerDialog
    {
        /// <summary>
        /// Instrument Explorer mode.
        /// </summary>
        InstrumentExplorerMode Mode { get; set; }

        /// <summary>
        /// Parent window.
        /// </summary>
        Window Owner { get; set; }

        /// <summary>
        /// Gets selected instrument IP Address.
        /// </summary>
        string SelectedInstrumentIPAddress { get;  }

        /// <summary>
        /// Gets selected instrument name.
        /// </summary>
        string SelectedInstrumentName { get; }

        /// <summary>
        /// Gets selected instrument serial number.
        /// </summary>
        string SelectedInstrumentSerialNumber { get;  }

        /// <summary>
        /// Gets selected instrument port number.
        /// </summary>
        string SelectedInstrumentPortNumber { get; }
        /// <summary>
        /// Returns a Window, separate from the settable Owner.
        /// </summary>
        Window GetWindow();

        /// <summary>
        /// The includeConnected flag selects whether instruments that are currently connected are
        /// disconnected too.
        /// </summary>
        void DisconnectInstrument(bool includeConnected);

        /// <summary>
        /// Shows dialog.
        /// </summary>
        /// <returns>returns true for success and false for failure; return null on close and cancel</returns>
        bool? ShowDialog();

        /// <summary>
        /// accepts the dialog input and closes
        /// </summary>
        void CloseDialog();
    }
}
