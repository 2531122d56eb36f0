using System.Runtime.InteropServices;

namespace EldaBex.Win
{
    /// <summary>
    /// Win32 key message ids (WinUser.h).
    /// </summary>
    [ComVisible(false)]
    public enum Messages
    {
        WM_KEYDOWN = 0x100,
        WM_KEYUP = 0x101,
        WM_CHAR = 0x102,
        WM_SYSKEYDOWN = 0x104,
        WM_SYSKEYUP = 0x105,
        WM_SYSCHAR = 0x106
    }
}
