/*
 * Registers and unregisters Win32 hot keys through user32. KeyModifiers are flags combined with |,
 * so Control | Shift passes 6. Because SetLastError is set, the cause of a false result can be
 * read with Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dorvitec.TCommons
{
    public class WinHotKey
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers fsModifiers, Keys vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [Flags]
        public enum KeyModifiers
        {
            None = 0,
            Alt = 1,
            Control = 2,
            Shift = 4,
            Windows = 8
        }
    }
}
