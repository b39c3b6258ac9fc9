/*
 * Runs the window behind the custom message box: a left-button press drags it, Ctrl+C copies the
 * mediator's result message, and closing it disposes the mediator. Once the native window exists,
 * a message hook starts a blink storyboard on the drop-shadow border when message 0x0086 arrives
 * with wParam 1 while the window is active, and stops it about 1.1 seconds later.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Controls;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : Window
    {
        MessageBoxCustom m_mediator;
        /// <summary>
        /// Set while a blink is running so that repeated messages do not restart it; it is cleared
        /// only on the UI thread.
        /// </summary>
        Boolean m_isFlashing;

        public MessageDialog(MessageBoxCustom mediator)
        {
            InitializeComponent();

            m_mediator = mediator;
            // The hook cannot be added in the constructor because the HwndSource exists only once
            // SourceInitialized fires.
            this.SourceInitialized += MessageDialog_SourceInitialized;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void MessageDialog_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Clipboard.SetText(m_mediator.Result.Message);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.SourceInitialized -= MessageDialog_SourceInitialized;
            m_mediator.Dispose();
        }

        #region flash animation method

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Blinks only when message 0x0086 arrives with wParam 1, the window is active and no
            // blink is already running.
            if (msg == 0x0086 && wParam.ToInt32() == 1 && this.IsActive && !m_isFlashing)
            {
                m_isFlashing = true;
                this.StartFlashingAnimation();

                new Thread(() =>
                {
                    Thread.Sleep(1100);

                    // After the 1100 ms sleep on the background thread, the reset is queued to the
                    // dispatcher so that the flag and the storyboard are changed only on the UI
                    // thread.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        m_isFlashing = false;
                        this.StopFlashingAnimation();
                    }));
                }).Start();
            }

            // Returns zero and leaves handled false, so WPF still processes the message normally.
            return IntPtr.Zero;
        }

        private void StartFlashingAnimation()
        {
            Storyboard blinkStoryboard = (Storyboard)this.FindResource("BlinkStoryboard");
            // Begin and Stop both set the same target, so Stop acts on the storyboard that Begin
            // started; FindResource throws if the resource is missing.
            Storyboard.SetTarget(blinkStoryboard, this.dropShadowEffectBorder);
            blinkStoryboard.Begin();
        }
        private void StopFlashingAnimation()
        {
            Storyboard blinkStoryboard = (Storyboard)this.FindResource("BlinkStoryboard");
            Storyboard.SetTarget(blinkStoryboard, this.dropShadowEffectBorder);
            blinkStoryboard.Stop();
        }

        #endregion
    }
}
