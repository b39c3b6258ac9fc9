using System;
using System.Runtime.InteropServices;

namespace Agilent.AriaMx.Infrastructure
{
    public static class Win32API
    {
        /// <summary>
        /// Command identifier of Close in the window menu. MF_BYCOMMAND is 0, so the flags below
        /// treat SC_CLOSE as an identifier, not a position.
        /// </summary>
        internal const int SC_CLOSE = 0xF060;
        /// <summary>
        /// Greys the item and also disables it.
        /// </summary>
        internal const int MF_GRAYED = 0x00000001;
        internal const int MF_ENABLED = 0x00000000;
        internal const int MF_DISABLED = 0x00000002;

        /// <summary>
        /// Function GetSystemMenu for a given window handle.
        /// </summary>
        /// <param name="HWNDValue">Handle to a given Window.</param>
        /// <param name="Revert">Set to true if to revert all changes to the menu items of the indicated window.</param>
        /// <returns>Returns the menu handle in IntPtr.</returns>
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr HWNDValue, bool Revert);

        /// <summary>
        /// Enable or disable one or more items in the window menu (formerly known as the system menu). To specify whether the item is to be enabled or disabled or is to be dimmed, use the uEnable parameter.
        /// </summary>
        /// <param name="tMenu">Specifies the windows menu the menu item belongs to, as returned from the GetSystemMenu function.</param>
        /// <param name="targetItem">Specifies the menu item to be enabled or disabled, as determined by the uEnable parameter.</param>
        /// <param name="targetStatus">Controls the interpretation of the uIDEnableItem parameter. This parameter must be some combination of the following values: MF_BYCOMMAND (0x00000000 - default) Indicates that uIDEnableItem gives the identifier of the menu item. If neither the MF_BYCOMMAND nor MF_BYPOSITION flag is specified, the MF_BYCOMMAND flag is the default flag. MF_BYPOSITION (0x00000400) Indicates that uIDEnableItem gives the zero-based relative position of the menu item.</param>
        /// <returns>EnableMenuItem returns the previous state of the menu item (that is, MF_DISABLED, MF_ENABLED, or MF_GRAYED) if the menu item was previously present. If the MF_BYPOSITION flag is set, it returns -1 when the menu item does not exist. If the MF_BYCOMMAND is set, it returns -1 when the menu item does not exist.</returns>
        [DllImport("user32.dll")]
        static extern int EnableMenuItem(IntPtr tMenu, int targetItem, int targetStatus);

        /// <summary>
        /// Enables or disables close window button.
        /// </summary>
        /// <param name="windowHandle">Handle to the window passed in.</param>
        /// <param name="enable">Indicaates if to enable the close window control.</param>
        public static void EnableCloseWindowButton(IntPtr windowHandle, bool enable)
        {
            // Revert false returns the window's own menu for changes. true would reset that menu
            // instead. windowHandle must be an existing window: with no menu handle,
            // EnableMenuItem returns -1, which is not checked here, so the call does nothing.
            if (enable)
                EnableMenuItem(GetSystemMenu(windowHandle, false), SC_CLOSE, MF_ENABLED);
            else
                EnableMenuItem(GetSystemMenu(windowHandle, false), SC_CLOSE, MF_GRAYED);
        }
    }
}
