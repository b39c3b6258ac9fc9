namespace Agilent.AriaMx
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Brings windows to the front and flashes them through the Windows API.
    /// </summary>
    public static class WindowHelper
    {
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        /// <summary>
        /// The FLASHWINFO structure of FlashWindowEx.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        /// <summary>
        /// Brings the thread that made the window to the foreground and activates the window.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <returns>true if the window was brought to the foreground</returns>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeSystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        /// <summary>
        /// Sets a system-wide parameter whose value is passed in place of the pointer (for example
        /// 0x2001, the foreground lock timeout).
        /// </summary>
        /// <param name="action">The parameter to set.</param>
        /// <param name="param">The parameter's first value.</param>
        /// <param name="value">The value passed in place of the pointer.</param>
        /// <param name="winIni">Whether to write the user profile and broadcast the change.</param>
        /// <returns>true if succeeded</returns>
        public static bool SystemParametersInfo(uint action, uint param, uint value, uint winIni)
        {
            return NativeSystemParametersInfo(action, param, new IntPtr(value), winIni);
        }

        /// <summary>
        /// Flashes the window's caption and taskbar button the given number of times, or until
        /// the window comes to the front.
        /// </summary>
        /// <param name="hWnd">The window handle.</param>
        /// <param name="count">How many times to flash.</param>
        /// <returns>true if the window was active before the call</returns>
        public static bool Flash(IntPtr hWnd, uint count)
        {
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = hWnd;
            info.dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG;
            info.uCount = count;
            info.dwTimeout = 0;
            return FlashWindowEx(ref info);
        }

        /// <summary>
        /// Pulls a window to the top: it is kept topmost for the given time while its process's
        /// main window is brought to the foreground.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="hWnd">The handle to bring to the foreground.</param>
        /// <param name="milliseconds">How long the window stays topmost.</param>
        public static void SetForegroundWindow(Window window, IntPtr hWnd, int milliseconds)
        {
            window.Topmost = true;
            SetForegroundWindow(hWnd);
            window.Activate();
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                window.Topmost = false;
            };
            timer.Start();
        }
    }
}
