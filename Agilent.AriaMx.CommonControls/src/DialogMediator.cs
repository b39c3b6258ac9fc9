using System;
using System.Windows;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Base of a dialog host: holds the dialog window (set by the derived class's constructor),
    /// shows it modally and closes it when its view model asks to close.
    /// </summary>
    /// <typeparam name="TViewModel">The view model the window takes as its DataContext.</typeparam>
    public abstract class DialogMediator<TViewModel> : IDisposable where TViewModel : class, IDialogViewModel
    {
        private Window m_dialog;
        private TViewModel m_subscribedViewModel;

        /// <summary>
        /// Gets or sets the dialog window.
        /// </summary>
        public Window Dialog
        {
            get { return m_dialog; }
            protected set { m_dialog = value; }
        }

        /// <summary>
        /// Gets the dialog's view model (its DataContext), which holds the answer after the dialog closed.
        /// </summary>
        public TViewModel Result
        {
            get { return m_dialog == null ? null : m_dialog.DataContext as TViewModel; }
        }

        /// <summary>
        /// Shows the dialog modally; it closes when the view model raises RequestClose.
        /// </summary>
        /// <returns>The window's dialog result.</returns>
        public bool? ShowDialog()
        {
            m_subscribedViewModel = Result;
            if (m_subscribedViewModel != null)
            {
                m_subscribedViewModel.RequestClose += OnRequestClose;
            }
            return m_dialog.ShowDialog();
        }

        /// <summary>
        /// Stops listening to the view model; the window and its view model stay readable.
        /// </summary>
        public void Dispose()
        {
            if (m_subscribedViewModel != null)
            {
                m_subscribedViewModel.RequestClose -= OnRequestClose;
                m_subscribedViewModel = null;
            }
        }

        private void OnRequestClose(object sender, EventArgs e)
        {
            m_dialog.DialogResult = m_subscribedViewModel.YesToCloseDialog;
        }
    }
}
