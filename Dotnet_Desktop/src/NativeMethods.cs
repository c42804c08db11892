using System;
using System.Runtime.InteropServices;

namespace SecurEmail
{
    /// <summary>
    /// The message a second copy broadcasts so that the running copy shows its window. WM_SHOWME is
    /// a constant in the application range, so reading it calls nothing in user32.
    /// </summary>
    internal static class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;
        public const int WM_SHOWME = 0x8000 + 1;

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
